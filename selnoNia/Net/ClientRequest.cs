using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace selnoNia.Net
{
    /// <summary>
    /// An HTTP request to a provider. The answer is read also when the provider refuses with an error status,
    /// since the providers tell their errors in that answer.
    /// </summary>
    public class ClientRequest
    {
        public ClientRequest(string url)
        {
            Url = url;
            HttpMethod = "GET";
            ContentType = "application/x-www-form-urlencoded";
        }

        public string Url { get; private set; }
        public string HttpMethod { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// The form data, sent as given: the callers URL-encode its values.
        /// </summary>
        public IDictionary<string, string> FormData { get; set; }

        /// <summary>
        /// Sends the request and returns the answer's text.
        /// </summary>
        public string GetResponse()
        {
            var req = WebRequest.Create(Url);
            req.Method = HttpMethod;
            if (FormData != null)
            {
                var body = Encoding.UTF8.GetBytes(string.Join("&", FormData.Select(p => p.Key + "=" + p.Value)));
                req.ContentType = ContentType;
                using (var stream = req.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            WebResponse res;
            try
            {
                res = req.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                res = ex.Response;
            }
            using (res)
            using (var reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Sends the request and returns the answer's JSON as <c>dynamic</c>: a missing member reads as null.
        /// </summary>
        public dynamic GetResponseForDynamic()
        {
            return JsonConvert.DeserializeObject(GetResponse());
        }
    }

    /// <summary>
    /// Binary data of a form (a file to upload); nothing reads its members yet.
    /// </summary>
    public class BinaryData
    {
    }
}
