/*
 * Authenticates a user through an authorization-code exchange and then calls two API methods with
 * the resulting token. Index stores the token object in the session under "accessToken".
 * ShowUserInfo and PublishMsg read that entry and send users without it to the Home index. On an
 * API error, both actions put the error object in Session["err"] and redirect to Error, which
 * reads it back for its view.
 */
using selnoNia.APIs.Providers.RenRen;
using selnoNia.AccessToken;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace selnoNia.Sample.MVC.Controllers
{
    /// <summary>
    /// 人人网
    /// </summary>
    public class RenRenController : Controller
    {
        /// <summary>
        /// 我们授权时侯，要用人人网得到精确的权限，
        /// 参考这里：http://open.renren.com/wiki/Requests_Format_and_Public_Parameters_and_Response_Format
        /// </summary>
        private IAuthorizationCodeBase _authCode = AccessTokenFactory.Create("renren");

        #region Action Method
        #region 人人网授权Demo
        /// <summary>
        /// 人人授权页面，点击按钮后，页面跳转到人人网的授权页面
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public ActionResult Index(string code)
        {
            // Runs when no token is stored or when a code has arrived, so an incoming code always
            // replaces any token already in the session.
            if (Session["accessToken"] == null || !string.IsNullOrEmpty(code))
            {
                if (!string.IsNullOrEmpty(code))
                {
                    // The host part plus the Index route gives this action's absolute URL, which
                    // is passed with the code to build the token request.
                    string hostPath = AccessTokenToolkit.GenerateHostPath(Request.Url);
                    string path = Url.Action("Index");
                    var accessToken = _authCode.GetResult(_authCode.GenerateAccessTokenUrl(hostPath + path, code));
                    // Any earlier token is removed before the new one is stored, so one session
                    // holds only the latest token.
                    if (Session["accessToken"] != null)
                    {
                        Session.Remove("accessToken");
                    }
                    Session.Add("accessToken", accessToken);
                    return View(new object());
                }
                else
                {
                    // With no code and no stored token, there is nothing to show, so the user goes
                    // to the Home index.
                    return GotoIndex();
                }
            }
            else
            {
                return View(new object());
            }
        }
        #endregion

        #region 显示用户
        /// <summary>
        /// 显示用户
        /// </summary>
        /// <returns></returns>
        public ActionResult ShowUserInfo()
        {
            if (Session["accessToken"] == null)
            {
                return GotoIndex();
            }
            else
            {
                // The token's type is not known here, so access_token is looked up at runtime; if
                // that member is missing, the lookup throws.
                dynamic accessToken = Session["accessToken"];
                var access_token = accessToken.access_token;
                // The empty dictionary means the call sends no parameters beyond the method name
                // and token.
                var userInfo = RenRenApi.CallPost("users.getInfo", access_token, new Dictionary<string, string>());
                RenRenError err;
                // HasError fills err when the response reports a failure.
                if (!RenRenApi.HasError(userInfo, out err))
                {
                    return View(userInfo);
                }
                else
                {
                    // The error goes through the session because the model would not survive the
                    // redirect.
                    Session["err"] = err;
                    return RedirectToAction("Error");
                }
            }
        }
        #endregion 显示用户

        #region 发布一条信息 Action Method

        /// <summary>
        /// 发一条信息信息
        /// <see cref="http://open.renren.com/wiki/PublishBlog"/>
        /// </summary>
        /// <returns></returns>
        public ActionResult PublishMsg()
        {
            if (Session["accessToken"] == null)
            {
                return GotoIndex();
            }
            else
            {
                dynamic accessToken = Session["accessToken"];
                var access_token = accessToken.access_token;
                // The current time makes each posted message and title different from earlier
                // ones.
                string msg = "Time: " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fffff") + ": 这是一条来自selnoNia组件发出的1条测试微博信息！";
                //POST参数
                Dictionary<string, string> aditional = new Dictionary<string, string>();
                // Values are URL-encoded here before CallPost receives them.
                aditional.Add("content", Server.UrlEncode(msg));
                aditional.Add("title", Server.UrlEncode(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fffff") + " selnoNia组件测试日志"));
                var result = RenRenApi.CallPost("blog.addBlog", access_token, aditional);
                RenRenError err;
                if (!RenRenApi.HasError(result, out err))
                {
                    return View();
                }
                else
                {
                    Session["err"] = err;
                    return RedirectToAction("Error");
                }
            }
        }
        #endregion 发布一条信息 Action Method
        #region 错误 Action Method
        /// <summary>
        /// 错误
        /// </summary>
        /// <returns></returns>
        public ActionResult Error()
        {
            // If nothing is stored under "err", or it is not a RenRenError, the cast yields null
            // and the view gets a null model.
            RenRenError err = Session["err"] as RenRenError;
            return View(err);
        }

        #endregion 错误 Action Method
        #endregion Action Method

        #region 终止的Action Method：无意义，但不保证绝对无意义
        /// <summary>
        /// 取消
        /// </summary>
        /// <returns></returns>
        [NonAction]
        private ActionResult GotoIndex()
        {
            // This is private and marked NonAction, so MVC never routes a request to it; it only
            // shortens the redirects above.
            return RedirectToAction("Index", "Home");
        }
        #endregion 结束Action Method
    }
}
