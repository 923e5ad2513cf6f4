using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using selnoNia.Net;

namespace selnoNia.APIs
{
    /// <summary>
    /// The API of an OAuth2 provider, at its API base URL setting ("{provider}.apiBaseUrl"):
    /// each call carries the access token, and a provider's error is answered with <c>error_code</c>.
    /// </summary>
    public class OAuth2Api : IApi
    {
        private readonly string _provider;

        public OAuth2Api(string provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Calls the API; <paramref name="formData"/> is sent as given, the parameters are URL-encoded.
        /// </summary>
        public dynamic Call(string url, string httpMethod, string accessToken, IDictionary<string, string> formData, IDictionary<string, object> parameters)
        {
            var query = Parameters(accessToken);
            if (parameters != null)
            {
                foreach (var p in parameters)
                {
                    query[p.Key] = p.Value;
                }
            }
            var queryChar = url.IndexOf('?') > 0 ? "&" : "?";
            var req = new ClientRequest(ConfigurationManager.AppSettings[_provider + ".apiBaseUrl"] + url + queryChar
                + string.Join("&", query.Select(p => p.Key + "=" + Uri.EscapeDataString(Convert.ToString(p.Value)))));
            req.HttpMethod = httpMethod;
            req.FormData = formData;
            return req.GetResponseForDynamic();
        }

        public virtual bool HasError(dynamic result)
        {
            return result.error_code != null;
        }

        public string CallGet(string url, string accessToken, bool autoMergeDicHeader = false, IDictionary<string, object> dicHeader = null)
        {
            return Text(Call(url, "GET", accessToken, null, autoMergeDicHeader ? dicHeader : null));
        }

        public virtual string CallPost(string url, string accessToken, IDictionary<string, string> dicEntity = null, bool autoMergeDicHeader = false, IDictionary<string, object> dicHeader = null)
        {
            return Text(Call(url, "POST", accessToken, dicEntity, autoMergeDicHeader ? dicHeader : null));
        }

        /// <summary>
        /// The error that <see cref="Text"/> threw, as the provider's error type.
        /// </summary>
        public T HandlerException<T>(Exception ex, HttpContextBase context)
        {
            return JsonConvert.DeserializeObject<T>(ex.Message);
        }

        protected virtual IDictionary<string, object> Parameters(string accessToken)
        {
            return new Dictionary<string, object> { { "access_token", accessToken } };
        }

        /// <summary>
        /// The answer's text; a provider's error is thrown with its text.
        /// </summary>
        private string Text(dynamic result)
        {
            string text = result.ToString();
            if (HasError(result))
            {
                throw new Exception(text);
            }
            return text;
        }
    }
}
