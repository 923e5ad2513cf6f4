/*
 * Serves a page and an Ajax call that forwards a form's API request to Sina or Tencent and returns
 * the answer's text as JSON. Call picks the provider by wbType and runs TencentCall or SinaCall.
 * If that throws, the same provider's IApi turns the exception into its error type, and that
 * error's ToString becomes the answer instead. For "get" the form pairs are appended to the URL's
 * query; otherwise they are posted as form data. TencentCall also reads the user's openid from the
 * session's token and merges it into the query.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

using selnoNia.Models;
using selnoNia.APIs;
using selnoNia.APIs.Providers.Sina;
using selnoNia.APIs.Providers.Tencent;

namespace selnoNia.Sample.MVC.Controllers
{
    public class DebugToolController : Controller
    {
        //
        // GET: /DebugTool/

        [AccessTokenRequired]
        public ActionResult Index()
        {
            return View();
        }

        [AjaxRequired()]
        public JsonResult Call(DebugToolFormModel model)
        {
            // A wbType other than exactly "tencent" or "sina" matches no case, since the match is
            // case-sensitive, and the answer's data stays empty.
            string data = string.Empty;
            switch (model.wbType)
            { 
                case "tencent":
                    try
                    {
                        data = TencentCall(model);
                    }
                    catch(Exception ex)
                    {
                        IApi api = HandlerHelper.GetApi<IApi>(CtorApi.Tencent);
                        // HandlerException reads the exception message as the provider's error
                        // JSON, which OAuth2Api throws with the answer's text. The data then
                        // becomes, for example, "ret: 3, errcode: 1, msg: invalid access_token".
                        var err = api.HandlerException<TencentError>(ex, this.HttpContext);
                        data = err.ToString();
                    }
                    break;
                case "sina":
                    try
                    {
                        data = SinaCall(model);
                    }
                    catch(Exception ex)
                    {
                        IApi api = HandlerHelper.GetApi<IApi>(CtorApi.Sina);
                        var err = api.HandlerException<SinaError>(ex, this.HttpContext);
                        data = err.ToString();
                    }
                    break;
            }

            model.Data = data;

            // The answer's JSON holds the text in its Data member, which the tests read.
            return Json(new JsonData<string>(data));
        }

        [NonAction()]
        public string TencentCall(DebugToolFormModel model)
        {
            // The session must hold, under "accessToken", an object with an openid member; a
            // failing dynamic read throws here, and Call's Tencent branch catches it.
            dynamic openid = ((dynamic)Session["accessToken"]).openid;

            IDictionary<string, object> header = new Dictionary<string, object>();
            header.Add("openid", openid);

            IApi api = HandlerHelper.GetApi<IApi>(CtorApi.Tencent);

            // Only the exact string "get" sends a GET; any other value, "GET" included, is posted.
            if (model.httpMethod == "get")
            {
                string httpArgs = string.Empty;
                string url = model.apiUrl;
                // kv must not be null, since its Count is read without a check.
                if (model.kv.Count > 0)
                {
                    foreach (var pm in model.kv)
                    {
                        httpArgs += string.Format("&{0}={1}", Url.Encode(pm.Key), Url.Encode(pm.Value));
                    }

                    // The first pair's '&' turns into '?' only when the URL has no query yet. For
                    // example, "user/info" with format=json becomes "user/info?format=json", while
                    // "a?x=1" becomes "a?x=1&format=json".
                    if (url.IndexOf('?') < 0)
                    {
                        httpArgs = httpArgs.Substring(1);
                        httpArgs = "?" + httpArgs;
                    }

                    url += httpArgs;
                }

                // autoMergeDicHeader makes OAuth2Api.Call put openid into the query beside
                // access_token.
                return api.CallGet(url, model.accessToken, autoMergeDicHeader: true, dicHeader: header);
            }
            else
            {
                if (model.kv.Count > 0)
                {
                    // The pairs go raw because TencentOAuth2Api.CallPost escapes them, and
                    // ClientRequest sends form data as given.
                    return api.CallPost(model.apiUrl, model.accessToken, dicEntity: model.kv, autoMergeDicHeader: true, dicHeader: header);
                }
                else
                {
                    return api.CallPost(model.apiUrl, model.accessToken, autoMergeDicHeader: true, dicHeader: header);
                }
            }
        }

        [NonAction()]
        public string SinaCall(DebugToolFormModel model)
        {
            IApi api = HandlerHelper.GetApi<IApi>(CtorApi.Sina);

            string data = string.Empty;
            if (model.httpMethod == "get")
            {
                string httpArgs = string.Empty;
                string url = model.apiUrl;
                if (model.kv.Count > 0)
                {
                    foreach (var pm in model.kv)
                    {
                        httpArgs += string.Format("&{0}={1}", Url.Encode(pm.Key), Url.Encode(pm.Value));
                    }

                    if (url.IndexOf('?') < 0)
                    {
                        httpArgs = httpArgs.Substring(1);
                        httpArgs = "?" + httpArgs;
                    }

                    url += httpArgs;
                }

                data = api.CallGet(url, model.accessToken);
            }
            else
            {
                if (model.kv.Count > 0)
                {
                    Dictionary<string, string> param = new Dictionary<string, string>();
                    foreach (var pm in model.kv)
                    {
                        // Sina's OAuth2Api posts the form as given, so keys and values are encoded
                        // here; otherwise a '&' or '=' inside a value would split the body.
                        param.Add(Url.Encode(pm.Key), Url.Encode(pm.Value));
                    }

                    data = api.CallPost(model.apiUrl, model.accessToken, param);
                }
                else
                {
                    data = api.CallPost(model.apiUrl, model.accessToken);
                }
            }

            return data;
        }
    }

    public class DebugToolFormModel
    {
        /// <summary>
        /// AccessToken
        /// </summary>
        public string accessToken { get; set; }
        /// <summary>
        /// 微博类型
        /// </summary>
        public string wbType { get; set; }
        /// <summary>
        /// http方法(GET,POST)
        /// </summary>
        public string httpMethod { get; set; }
        /// <summary>
        /// API地址 URL
        /// </summary>
        public string apiUrl { get; set; }
        /// <summary>
        /// 表单数据
        /// </summary>
        public Dictionary<string, string> kv { get; set; }
        /// <summary>
        /// 二进制数据
        /// </summary>
        public Dictionary<string, selnoNia.Net.BinaryData> bd { get; set; }
        /// <summary>
        /// 响应数据
        /// </summary>
        public string Data { get; set; }
    }
}
