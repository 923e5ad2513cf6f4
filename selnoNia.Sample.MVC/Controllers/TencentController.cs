/*
 * An MVC controller that signs a user in to Tencent with an OAuth authorization code and then
 * calls two Tencent API endpoints with the stored token. Index exchanges the code for a token and
 * keeps it in Session["accessToken"]. ShowUserInfo and PublishMsg read that entry and send the
 * user to Home's Index when it is absent. API errors go into Session["err"], and the Error action
 * reads them back after a redirect.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using selnoNia.APIs;
using selnoNia.APIs.Providers.Tencent;
using selnoNia.AccessToken;

namespace selnoNia.Sample.MVC.Controllers
{
    public class TencentController : Controller
    {
        /// <summary>
        /// Used only by Index, to build the token-exchange URL and fetch the token.
        /// </summary>
        private IAuthorizationCodeBase _authCode = AccessTokenFactory.Create("tencent");

        public ActionResult Index(string code, string openid, string openkey)
        {
            // A new code is always exchanged, even when a token is already stored. With no code
            // and no stored token, the user is sent to Home.
            if (Session["accessToken"] == null || !string.IsNullOrEmpty(code))
            {
                if (!string.IsNullOrEmpty(code))
                {
                    // The redirect URI is rebuilt as the current host plus this action's path,
                    // then passed into the token-exchange URL.
                    string redirectUri = AccessTokenToolkit.GenerateHostPath(Request.Url) + Url.Action("Index");
                    dynamic accessToken = _authCode.GetResult(_authCode.GenerateAccessTokenUrl(redirectUri, code));
                    //session删除  实现登录、手动退出登录之后才清空accessToken，暂时不销毁accessToken
                    if (Session["accessToken"] != null)
                    {
                        Session.Remove("accessToken");
                    }
                    // openid and openkey come from the callback's query string, not from the token
                    // response, so they are attached to the dynamic token object for the later API
                    // calls.
                    accessToken.openid = openid;
                    accessToken.openkey = openkey;
                    //维护session
                    Session.Add("accessToken", accessToken);
                    return View(new object());
                }
                return GotoIndex();
            }
            else
                return View(new object());
        }


        /// <summary>
        /// 获取用户信息
        /// </summary>
        public ActionResult ShowUserInfo()
        {
            if (Session["accessToken"] == null)
            {
                return GotoIndex();
            }

            dynamic accessToken = Session["accessToken"];
            var access_token = accessToken.access_token;
            var openid = accessToken.openid;
           
            dynamic result = TencentApi.CallGet("user/info?format=json", access_token, openid);
            TencentError error;
            if (!TencentApi.HasError(result, out error))
            {
                return View(result.data);
            }
            else
            {
                // Error is reached by redirect, so the error object has to travel through the
                // session.
                Session["err"] = error;
                return RedirectToAction("Error");
            }
        }


        /// <summary>
        /// 发送一条微博
        /// </summary>
        public ActionResult PublishMsg()
        {
            if (Session["accessToken"] == null)
            {
                return GotoIndex();
            }
            dynamic accessToken = Session["accessToken"];
            var access_token = accessToken.access_token;
            var openid = accessToken.openid;

            // The timestamp makes each test post's text differ from the last one.
            string content = "Time: " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fffff") + ": 这是一条来自selnoNia组件发出的1条测试微博信息！";
            Dictionary<string, string> param = new Dictionary<string, string>();
            // The content is URL-encoded here, before it goes into the form parameters.
            param.Add("content", Server.UrlEncode(content));

            dynamic result = TencentApi.CallPost("t/add?format=json", access_token, openid, param);
            TencentError error;
            if (!TencentApi.HasError(result, out error))
            {
                return View();
            }
            else
            {
                Session["err"] = error;
                return RedirectToAction("Error");
            }
        }

        public ActionResult Error()
        {
            // The "as" cast yields null when no error is stored, and the view then receives null.
            TencentError tError = Session["err"] as TencentError;
            return View(tError);
        }

        [NonAction]
        private ActionResult GotoIndex()
        {
            return RedirectToAction("Index", "Home");
        }
    }
}
