/*
 * Tests the sample site over HTTP in the way a browser uses it. They cover signing in through each
 * provider's authorize link, reading user info, publishing a status, the Error page when another
 * provider's token is used, DebugTool's Ajax calls, and redirects to the start page. SignIn
 * scrapes the start page's link and follows it with a name, so each test works from a real session
 * cookie. Get and Call return decoded text, so the asserts match plain quotes and Chinese
 * characters.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The site's jobs, run as a browser runs them (cookies kept, redirects followed) against the site
    /// and the providers' stand-in that run.sh starts.
    /// </summary>
    public class SiteTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts with its own empty cookie
        /// container and session.
        /// </summary>
        private readonly HttpClient _browser = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
        {
            BaseAddress = new Uri("http://127.0.0.1:8080")
        };

        [Theory]
        [InlineData("Sina", "RenRen")]
        [InlineData("Tencent", "Sina")]
        [InlineData("NetEase", "Tencent")]
        [InlineData("RenRen", "NetEase")]
        public async Task Signing_in_lands_on_the_providers_Index(string provider, string signedInBefore)
        {
            // Signing in with another provider first shows that a new sign-in replaces the
            // session. The landing page is then the provider's Index, which links to ShowUserInfo.
            await SignIn(signedInBefore, "bob");
            Assert.Contains("href=\"/" + provider + "/ShowUserInfo\"", await SignIn(provider, "alice"));
            Assert.Contains("\"name\": \"alice\"", await Get("/" + provider + "/ShowUserInfo"));
        }

        [Theory]
        [InlineData("Sina")]
        [InlineData("Tencent")]
        [InlineData("NetEase")]
        [InlineData("RenRen")]
        public async Task A_published_status_shows_in_the_user_info(string provider)
        {
            // A fresh name on each run keeps earlier runs' statuses from raising published_count
            // above 1.
            var name = "user-" + Guid.NewGuid().ToString("N");
            await SignIn(provider, name);
            Assert.Contains("\"name\": \"" + name + "\"", await Get("/" + provider + "/ShowUserInfo"));
            Assert.Contains("Published.", await Get("/" + provider + "/PublishMsg"));
            var info = await Get("/" + provider + "/ShowUserInfo");
            Assert.Contains("\"published_count\": 1", info);
            // The time stamp may hold digits, '-', spaces, ':' and '.'.
            Assert.Matches("\"text\": \"Time: [-0-9 :.]+: 这是一条来自selnoNia组件发出的1条测试微博信息！\"", info);
        }

        [Theory]
        [InlineData("NetEase", "Sina", "error_code: 21332, error: invalid access_token, request: /")]
        [InlineData("Sina", "NetEase", "error_code: 401, error: invalid access_token, request: /")]
        [InlineData("Sina", "Tencent", "ret: 3, errcode: 1, msg: invalid access_token")]
        [InlineData("Sina", "RenRen", "error_code: 2002, error_msg: invalid access_token")]
        public async Task Another_providers_token_ends_on_the_Error_page(string signedInWith, string provider, string error)
        {
            await SignIn(signedInWith, "alice");
            foreach (var action in new[] { "ShowUserInfo", "PublishMsg" })
            {
                // The token comes from signedInWith, so each action of the other provider is
                // refused. The browser follows the redirect, and the final path must be that
                // provider's Error page showing the error's fields.
                var res = await _browser.GetAsync("/" + provider + "/" + action);
                Assert.Equal("/" + provider + "/Error", res.RequestMessage.RequestUri.AbsolutePath);
                Assert.Contains(error, await res.Content.ReadAsStringAsync());
            }
        }

        [Theory]
        [InlineData("Sina", "sina", "statuses/update.json", "status", "users/show.json", "uid", "error_code: 21332, error: invalid access_token")]
        [InlineData("Tencent", "tencent", "t/add", "content", "user/info", "format", "ret: 3, errcode: 1, msg: invalid access_token")]
        public async Task DebugTool_calls_the_providers_api(string provider, string wbType, string postUrl, string textKey, string getUrl, string getKey, string error)
        {
            await SignIn(provider, "erin");
            // The token is scraped from the DebugTool page's accessToken input.
            var token = Regex.Match(await Get("/DebugTool"), "name=\"accessToken\" value=\"(\\w+)\"").Groups[1].Value;
            // The text holds '&', a space, '+', '=' and Chinese characters, so it checks that the
            // form encoding survives the round trip.
            Assert.Contains("\"text\": \"a&b +中文=1\"", await Call(token, wbType, "post", postUrl, textKey, "a&b +中文=1", "clientip", "127.0.0.1"));
            var info = await Call(token, wbType, "get", getUrl, getKey, "json");
            Assert.Contains("\"name\": \"erin\"", info);
            Assert.Contains("\"text\": \"a&b +中文=1\"", info);
            // A wrong token gives the error text exactly. Sina's text also carries the request
            // path, for example ", request: /users/show.json".
            Assert.Equal(error + (wbType == "sina" ? ", request: /" + getUrl : ""), await Call("wrong", wbType, "get", getUrl));
        }

        [Fact]
        public async Task Without_a_code_a_sign_in_or_Ajax_the_site_goes_to_the_start_page()
        {
            // Without a session, the provider page and DebugTool both redirect to "/".
            Assert.Equal("/", (await _browser.GetAsync("/Sina")).RequestMessage.RequestUri.AbsolutePath);
            Assert.Equal("/", (await _browser.GetAsync("/DebugTool")).RequestMessage.RequestUri.AbsolutePath);
            await SignIn("Sina", "alice");
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "accessToken", "x" }, { "wbType", "sina" }, { "httpMethod", "get" }, { "apiUrl", "users/show.json" } });
            // This post lacks the X-Requested-With header, so even after signing in, Call is not
            // reached and the browser lands on "/".
            Assert.Equal("/", (await _browser.PostAsync("/DebugTool/Call", form)).RequestMessage.RequestUri.AbsolutePath);
        }

        /// <summary>
        /// Follows the start page's link to the provider and types the name into the stand-in's form.
        /// </summary>
        private async Task<string> SignIn(string provider, string name)
        {
            // Picks the href of the start page's link whose text is the provider's name.
            var authorize = Regex.Match(await Get("/"), "href=\"([^\"]+)\">" + provider + "<").Groups[1].Value;
            Assert.Contains("<input name=\"name\">", await Get(authorize));
            // The authorize URL already has a query, built as "?client_id=…", so the name is
            // appended with '&'.
            return await Get(authorize + "&name=" + Uri.EscapeDataString(name));
        }

        private async Task<string> Get(string url)
        {
            // HTML-decoding lets the asserts match quotes and Chinese characters instead of
            // entities.
            return WebUtility.HtmlDecode(await _browser.GetStringAsync(url));
        }

        /// <summary>
        /// The DebugTool page's call: its form sent by XMLHttpRequest, and the data of the answer.
        /// </summary>
        private async Task<string> Call(string accessToken, string wbType, string httpMethod, string apiUrl, params string[] kv)
        {
            var form = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("accessToken", accessToken),
                new KeyValuePair<string, string>("wbType", wbType),
                new KeyValuePair<string, string>("httpMethod", httpMethod),
                new KeyValuePair<string, string>("apiUrl", apiUrl)
            };
            // kv is read in pairs, a key then a value, posted as repeated "k" and "v" fields; an
            // odd count would index past the end.
            for (var i = 0; i < kv.Length; i += 2)
            {
                form.Add(new KeyValuePair<string, string>("k", kv[i]));
                form.Add(new KeyValuePair<string, string>("v", kv[i + 1]));
            }
            var req = new HttpRequestMessage(HttpMethod.Post, "/DebugTool/Call") { Content = new FormUrlEncodedContent(form) };
            // This header marks the request as Ajax, which Call requires.
            req.Headers.Add("X-Requested-With", "XMLHttpRequest");
            var res = await _browser.SendAsync(req);
            // Returns the Data member of the JsonData answer.
            return JObject.Parse(await res.Content.ReadAsStringAsync()).Value<string>("Data");
        }
    }
}
