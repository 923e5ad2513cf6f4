/*
 * Tencent's calls share one TencentOAuth2Api, which puts the app key and OAuth version beside the
 * access token in every query. The static helpers also add the user's openid to each query.
 * HasError copies ret, errcode and msg into a TencentError, shown as "ret: 3, errcode: 1, msg:
 * invalid access_token".
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace selnoNia.APIs.Providers.Tencent
{
    public static class TencentApi
    {
        public static readonly OAuth2Api Api = new TencentOAuth2Api();

        public static dynamic CallGet(string url, string accessToken, string openid)
        {
            return Api.Call(url, "GET", accessToken, null, new Dictionary<string, object> { { "openid", openid } });
        }

        public static dynamic CallPost(string url, string accessToken, string openid, Dictionary<string, string> formData)
        {
            return Api.Call(url, "POST", accessToken, formData, new Dictionary<string, object> { { "openid", openid } });
        }

        public static bool HasError(dynamic result, out TencentError outputErr)
        {
            outputErr = Api.HasError(result) ? new TencentError { ret = result.ret, errcode = result.errcode, msg = result.msg } : null;
            return outputErr != null;
        }
    }

    /// <summary>
    /// Tencent's API: a call carries its OAuth2 parameters, an error is told by <c>ret</c> not 0,
    /// and <see cref="CallPost"/> takes raw values.
    /// </summary>
    public class TencentOAuth2Api : OAuth2Api
    {
        public TencentOAuth2Api() : base("tencent")
        {
        }

        public override bool HasError(dynamic result)
        {
            // ret is read from the answer's JSON; a ret other than 0, such as the tests' 3, marks
            // an error.
            return result.ret != 0;
        }

        public override string CallPost(string url, string accessToken, IDictionary<string, string> dicEntity = null, bool autoMergeDicHeader = false, IDictionary<string, object> dicHeader = null)
        {
            // Keys and values are escaped here because ClientRequest sends form data as given. For
            // example, "a&b" becomes "a%26b", so its ampersand does not split the body.
            var encoded = dicEntity == null ? null : dicEntity.ToDictionary(p => Uri.EscapeDataString(p.Key), p => Uri.EscapeDataString(p.Value));
            return base.CallPost(url, accessToken, encoded, autoMergeDicHeader, dicHeader);
        }

        protected override IDictionary<string, object> Parameters(string accessToken)
        {
            var parameters = base.Parameters(accessToken);
            // base.Parameters builds a new dictionary on each call, so these Adds never meet an
            // existing key; OAuth2Api.Call merges openid and other parameters in afterwards.
            parameters.Add("oauth_consumer_key", ConfigurationManager.AppSettings["tencent.appKey"]);
            parameters.Add("oauth_version", "2.a");
            return parameters;
        }
    }

    public class TencentError : ApiError
    {
        public string ret { get; set; }
        public string errcode { get; set; }
        public string msg { get; set; }
    }
}
