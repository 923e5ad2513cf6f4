#!/usr/bin/env python3
"""Stand-in for the OAuth2 sign-in and API servers of Sina, Tencent, NetEase and RenRen, which can't be
reached from here. Not the providers' code: a small server written from the calls that the site makes.

    python3 stubs/providers.py selnoNia.Sample.MVC/Web.config

It takes the apps (key, secret) and its own address from the site's settings, and serves for each
provider /{provider}/authorize, /{provider}/access_token and the API calls under /{provider}/api/.
Users, codes, tokens and what is published live in its memory."""
import html
import json
import secrets
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlencode, urlsplit

settings = {e.get('key'): e.get('value') for e in ET.parse(sys.argv[1]).iter('add') if e.get('key')}
users, codes, tokens = {}, {}, {}  # (provider, name) -> user; code -> (provider, redirect_uri, user); (provider, token) -> user

REFUSALS = {  # each provider's error answer: HTTP status and body
    'sina': lambda path, msg: (400, {'error_code': 21332, 'error': msg, 'request': path}),
    'netease': lambda path, msg: (401, {'error_code': 401, 'error': msg, 'request': path, 'message_code': 'invalid_token'}),
    'tencent': lambda path, msg: (200, {'ret': 3, 'errcode': 1, 'msg': msg}),
    'renren': lambda path, msg: (200, {'error_code': 2002, 'error_msg': msg}),
}
USER_INFO = {'sina': 'users/show.json', 'netease': 'users/show.json', 'tencent': 'user/info', 'renren': 'users.getInfo'}
PUBLISH = {'sina': 'statuses/update.json', 'netease': 'statuses/update.json', 'tencent': 't/add', 'renren': 'blog.addBlog'}


class Provider(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def do_GET(self):
        self.serve({})

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0)).decode()
        self.serve(dict(parse_qsl(body, keep_blank_values=True)))

    def serve(self, form):
        url = urlsplit(self.path)
        args = dict(parse_qsl(url.query, keep_blank_values=True), **form)
        provider, _, step = url.path.strip('/').partition('/')
        if provider not in REFUSALS:
            return self.answer(404, {'error': 'unknown provider'})
        if step == 'authorize':
            return self.authorize(provider, args)
        if step == 'access_token':
            return self.access_token(provider, args)
        self.api(provider, args.get('method', '') if provider == 'renren' else step[len('api/'):], args)

    def authorize(self, provider, args):
        if args.get('client_id') != settings[provider + '.appKey'] or args.get('response_type') != 'code':
            return self.answer(400, {'error': 'invalid_client'})
        if not args.get('name'):
            fields = ''.join('<input type="hidden" name="%s" value="%s">' % (html.escape(k), html.escape(v)) for k, v in args.items())
            page = '<form>%s<p>%s sign-in. Your name: <input name="name"> <button>Approve</button></p></form>' % (fields, provider)
            return self.answer(200, page, 'text/html')
        user = users.setdefault((provider, args['name']), {'id': secrets.token_hex(4), 'name': args['name'], 'published': []})
        code = secrets.token_hex(8)
        codes[code] = (provider, args['redirect_uri'], user)
        back = {'code': code}
        if provider == 'tencent':
            back.update(openid=user['id'], openkey=secrets.token_hex(8))
        self.send_response(302)
        self.send_header('Location', args['redirect_uri'] + ('&' if '?' in args['redirect_uri'] else '?') + urlencode(back))
        self.send_header('Content-Length', '0')
        self.end_headers()

    def access_token(self, provider, args):
        grant = codes.pop(args.get('code'), None)  # a code works once
        app = (settings[provider + '.appKey'], settings[provider + '.appSecret'])
        if not grant or grant[:2] != (provider, args.get('redirect_uri')) or (args.get('client_id'), args.get('client_secret')) != app:
            return self.answer(400, {'error': 'invalid_grant'})
        user = grant[2]
        token = secrets.token_hex(16)
        tokens[provider, token] = user
        self.answer(200, {'access_token': token, 'uid': user['id'], 'expires_in': 86400, 'name': user['name']})

    def api(self, provider, path, args):
        user = tokens.get((provider, args.get('access_token')))
        if not user or provider == 'tencent' and (args.get('openid') != user['id'] or args.get('oauth_consumer_key') != settings['tencent.appKey']):
            return self.answer(*REFUSALS[provider]('/' + path, 'invalid access_token'))
        published = user['published']
        if path == USER_INFO[provider]:
            info = {'id': user['id'], 'name': user['name'], 'published_count': len(published), 'last_published': published[-1] if published else None}
            return self.answer(200, {'ret': 0, 'data': info} if provider == 'tencent' else [info] if provider == 'renren' else info)
        text = args.get('content' if provider in ('tencent', 'renren') else 'status')
        if path == PUBLISH[provider] and text:
            item = {'id': len(published) + 1, 'text': text}
            if provider == 'renren':
                item['title'] = args.get('title')
            published.append(item)
            return self.answer(200, {'ret': 0, 'data': item} if provider == 'tencent' else item)
        self.answer(*REFUSALS[provider]('/' + path, 'unknown api or missing parameter'))

    def answer(self, status, body, content_type='application/json'):
        data = (body if isinstance(body, str) else json.dumps(body, ensure_ascii=False)).encode()
        self.send_response(status)
        self.send_header('Content-Type', content_type + '; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == '__main__':
    ThreadingHTTPServer(('127.0.0.1', urlsplit(settings['sina.authorizeUrl']).port), Provider).serve_forever()
