/*
 * Sina's calls share one OAuth2Api on the "sina" settings, where an answer with error_code counts
 * as an error. HasError copies error_code, error and request into a SinaError, which shows as
 * "error_code: 21332, error: invalid access_token, request: /users/show.json".
 */
using System.Collections.Generic;

namespace selnoNia.APIs.Providers.Sina
{
    public static class SinaApi
    {
        public static readonly OAuth2Api Api = new OAuth2Api("sina");

        public static dynamic CallGet(string url, string accessToken)
        {
            // No query parameters are passed, so only access_token joins the URL's query.
            return Api.Call(url, "GET", accessToken, null, null);
        }

        public static dynamic CallPost(string url, string accessToken, Dictionary<string, string> formData)
        {
            return Api.Call(url, "POST", accessToken, formData, null);
        }

        public static bool HasError(dynamic result, out SinaError outputErr)
        {
            outputErr = Api.HasError(result) ? new SinaError { error_code = result.error_code, error = result.error, request = result.request } : null;
            return outputErr != null;
        }
    }

    public class SinaError : ApiError
    {
        public string error_code { get; set; }
        public string error { get; set; }
        public string request { get; set; }
    }
}
