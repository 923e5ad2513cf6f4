/*
 * Posts calls to RenRen's single API URL and turns an error answer into a RenRenError, whose
 * ToString reads as "error_code: …, error_msg: …".
 */
using System.Collections.Generic;
using System.Configuration;
using Newtonsoft.Json.Linq;
using selnoNia.Net;

namespace selnoNia.APIs.Providers.RenRen
{
    /// <summary>
    /// RenRen's REST API: the method and the access token are posted with the form to its one URL ("renren.apiBaseUrl").
    /// </summary>
    public static class RenRenApi
    {
        public static dynamic CallPost(string method, string accessToken, Dictionary<string, string> formData)
        {
            var req = new ClientRequest(ConfigurationManager.AppSettings["renren.apiBaseUrl"]);
            req.HttpMethod = "POST";
            // The added keys go into a copy, so the caller's dictionary is left unchanged. A form
            // that already has method, v, format or access_token makes Add throw, and a null form
            // fails in the copy.
            req.FormData = new Dictionary<string, string>(formData) { { "method", method }, { "v", "1.0" }, { "format", "JSON" }, { "access_token", accessToken } };
            return req.GetResponseForDynamic();
        }

        public static bool HasError(dynamic result, out RenRenError outputErr)
        {
            // The JObject check comes first because an answer can be another JSON shape, such as
            // an array; for such an answer no error is reported.
            outputErr = result is JObject && result.error_code != null ? new RenRenError { error_code = result.error_code, error_msg = result.error_msg } : null;
            return outputErr != null;
        }
    }

    public class RenRenError : ApiError
    {
        public string error_code { get; set; }
        public string error_msg { get; set; }
    }
}
