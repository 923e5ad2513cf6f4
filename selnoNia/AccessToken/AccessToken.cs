using System;
using System.Collections.Generic;
using System.Configuration;
using System.Dynamic;
using Newtonsoft.Json;
using selnoNia.Net;

namespace selnoNia.AccessToken
{
    /// <summary>
    /// The OAuth2 authorization-code flow of a provider.
    /// </summary>
    public interface IAuthorizationCodeBase
    {
        /// <summary>
        /// The provider's authorize page, which sends the user back to <paramref name="redirectUri"/> with a code.
        /// </summary>
        string GenerateAuthorizeUrl(string redirectUri);
        /// <summary>
        /// The provider's access-token URL that trades the code for a token.
        /// </summary>
        string GenerateAccessTokenUrl(string redirectUri, string code);
        /// <summary>
        /// Asks the access-token URL for the token.
        /// </summary>
        dynamic GetResult(string url);
    }

    /// <summary>
    /// The authorization-code flow of one provider, from its settings (appSettings "{provider}.appKey",
    /// ".appSecret", ".authorizeUrl", ".accessTokenUrl").
    /// </summary>
    public class AuthorizationCode : IAuthorizationCodeBase
    {
        private readonly string _provider;

        public AuthorizationCode(string provider)
        {
            _provider = provider;
        }

        public string GenerateAuthorizeUrl(string redirectUri)
        {
            return Url("authorizeUrl", redirectUri) + "&response_type=code";
        }

        public string GenerateAccessTokenUrl(string redirectUri, string code)
        {
            return Url("accessTokenUrl", redirectUri) + "&client_secret=" + Uri.EscapeDataString(Setting("appSecret"))
                + "&grant_type=authorization_code&code=" + Uri.EscapeDataString(code);
        }

        public dynamic GetResult(string url)
        {
            var req = new ClientRequest(url);
            req.HttpMethod = "POST";
            return new AccessTokenResult(JsonConvert.DeserializeObject<Dictionary<string, object>>(req.GetResponse()));
        }

        private string Url(string urlSetting, string redirectUri)
        {
            return Setting(urlSetting) + "?client_id=" + Uri.EscapeDataString(Setting("appKey"))
                + "&redirect_uri=" + Uri.EscapeDataString(redirectUri);
        }

        private string Setting(string name)
        {
            return ConfigurationManager.AppSettings[_provider + "." + name];
        }
    }

    /// <summary>
    /// A provider's token answer: its members read as plain values (a missing one as null) and can be set.
    /// </summary>
    public class AccessTokenResult : DynamicObject
    {
        private readonly IDictionary<string, object> _values;

        public AccessTokenResult(IDictionary<string, object> values)
        {
            _values = values;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            _values.TryGetValue(binder.Name, out result);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _values[binder.Name] = value;
            return true;
        }
    }

    public static class AccessTokenFactory
    {
        /// <summary>
        /// The flow of a provider: "sina", "tencent", "netease" or "renren".
        /// </summary>
        public static IAuthorizationCodeBase Create(string provider)
        {
            return new AuthorizationCode(provider);
        }
    }

    public static class AccessTokenToolkit
    {
        /// <summary>
        /// The scheme, host and port of a request's URL.
        /// </summary>
        public static string GenerateHostPath(Uri url)
        {
            return url.GetLeftPart(UriPartial.Authority);
        }
    }
}
