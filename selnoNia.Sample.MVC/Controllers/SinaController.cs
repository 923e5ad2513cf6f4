using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using selnoNia.APIs.Providers.Sina;
using selnoNia.AccessToken;

namespace selnoNia.Sample.MVC.Controllers
{
    public class SinaController : Controller
    {
        /// <summary>
        /// One authorization-code helper is created per controller instance from the "sina" key.
        /// Index uses it to exchange a code for a token object, and the other actions read that
        /// object back from the session.
        /// </summary>
        private IAuthorizationCodeBase _authCode = AccessTokenFactory.Create("sina");
        public ActionResult Index(string code)
        {
            dynamic accessToken;
            // The exchange runs whenever a code arrives, even if a token is already stored, so a
            // fresh login replaces the old one; with no code and no stored token the user is sent
            // to the home page.
            if (this.Session["accessToken"] == null || !string.IsNullOrEmpty(code))
            {
                if (!string.IsNullOrEmpty(code))
                {

                    // The redirect URI is rebuilt as the host plus this action's path, because it
                    // is passed along with the code to build the token request URL.
                    var redirect_uri = AccessTokenToolkit.GenerateHostPath(Request.Url)
                        + Url.Action("Index");
                    accessToken = _authCode.GetResult(
                        _authCode.GenerateAccessTokenUrl(redirect_uri, code));
                    // Clears any earlier token so the session keeps only the newest result.
                    if (this.Session["accessToken"] != null) {
                        this.Session.Remove("accessToken");
                    }
                    this.Session.Add("accessToken", accessToken);
                    return View(new object());
                }
                else
                {
                    return this.GotoIndex();
                }
            }
            else
                return View(new object());
        }

        public ActionResult ShowUserInfo()
        {
            // These actions depend on the token stored by Index; without it they redirect to the
            // home page.
            if (Session["accessToken"] == null)
            {
                return this.GotoIndex();
            }
            dynamic accessToken = Session["accessToken"];
            // uid and access_token are read dynamically from the stored result, so a missing
            // member fails only at runtime.
            var uid = accessToken.uid;
            var access_token = accessToken.access_token;
            var result = SinaApi.CallGet("users/show.json?uid=" + uid,
                access_token);
            SinaError err;
            if (SinaApi.HasError(result, out err))
            {
                // The error is kept in the session because a redirect cannot carry a model; Error
                // reads it back.
                Session["err"] = err;
                return RedirectToAction("Error");
            }
            return View(result);
        }

        public ActionResult PublishMsg()
        {
            if (Session["accessToken"] == null)
            {
                return this.GotoIndex();
            }
            dynamic accessToken = Session["accessToken"];
            var access_token = accessToken.access_token;
            string msg = "Time: " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fffff") + ": 这是一条来自selnoNia组件发出的1条测试微博信息！";

            Dictionary<string, string> param = new Dictionary<string, string>();
            // The status text is URL-encoded here before it goes into the post parameters.
            param.Add("status", Server.UrlEncode(msg));
            var result = SinaApi.CallPost(
                "statuses/update.json", access_token, param);
            SinaError err;
            if (SinaApi.HasError(
                result, out err))
            {
                Session["err"] = err;
                return RedirectToAction("Error");
            }
            return View();
        }

        public ActionResult Error()
        {
            // The as cast yields null when the session holds no SinaError, so the view can receive
            // a null model.
            SinaError model = this.Session["err"] as SinaError;
            return View(model);
        }

        /// <summary>
        /// NonAction keeps this helper from being treated as a routable action.
        /// </summary>
        [NonAction]
        private ActionResult GotoIndex()
        {
            return RedirectToAction("Index", "Home");
        }
    }
}
