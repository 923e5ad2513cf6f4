using System;
using System.Collections.Generic;

using selnoNia.Net;

namespace selnoNia.APIs.Providers.NetEase
{
    public class NetEaseApi
    {
        /// <summary>
        /// The API base URL (setting "netease.apiBaseUrl")
        /// </summary>
        public static readonly string API_BASE_URL = System.Configuration.ConfigurationManager.AppSettings["netease.apiBaseUrl"];

        public static dynamic CallGet(string url, string accessToken)
        {

            return Call(API_BASE_URL + url, "GET", accessToken, null);
        }
        public static dynamic CallPost(string url, string accessToken)
        {
            return Call(API_BASE_URL + url, "POST", accessToken, null);
        }
        public static dynamic CallPost(string url, string accessToken, Dictionary<string, string> formData)
        {
            return Call(API_BASE_URL + url, "POST", accessToken, formData);
        }


        /// <summary>
        /// Determines whether the specified result has error.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>
        ///   <c>true</c> if the specificed result has error; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasError(dynamic result)
        {
            return result.error_code != null;
        }

        /// <summary>
        /// Determines whether the specified result has error.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="outputErr">The output err.</param>
        /// <returns>
        ///   <c>true</c> if the specificed result has error; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasError(dynamic result, out NetEaseError outputErr)
        {
            var hasError = HasError(result);
            if (hasError)
            {
                outputErr = new NetEaseError
                {
                    error_code = result.error_code,
                    error = result.error,
                    request = result.request,
                    message_code = result.message_code,
                };
            }
            else
            {
                outputErr = null;
            }

            return hasError;
        }

        #region private

        /// <summary>
        /// Calls the specified URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="httpMethod">The HTTP method.</param>
        /// <param name="accessToken">The access token.</param>
        /// <param name="formData">The form data.</param>
        /// <returns></returns>
        private static dynamic Call(string url, string httpMethod, string accessToken, Dictionary<string, string> formData)
        {
            var queryChar = url.IndexOf('?') > 0 ? "&" : "?";
            var appendQSChar = queryChar + "access_token=" + accessToken;
            var req = new ClientRequest(url + appendQSChar);
            req.HttpMethod = httpMethod;
            if (formData != null)
            {
                req.FormData = formData;
                req.ContentType = "application/x-www-form-urlencoded";
            }
            return req.GetResponseForDynamic();
        }

        #endregion
    }
}
