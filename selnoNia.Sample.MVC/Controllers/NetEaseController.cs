/*
 * Runs a NetEase OAuth authorization-code flow and two sample API calls in an MVC controller.
 * Index trades the returned code for a token and keeps it in session under "accessToken";
 * ShowUserInfo and PublishMsg read that token, call the API, and on an API error put the error in
 * session "err" and redirect to Error, which shows it. Without a stored token, every call except
 * Error sends the user to Home/Index, so Index with a code has to run first.
 */
using System.Web.Mvc;
using selnoNia.APIs.Providers.NetEase;
using selnoNia.AccessToken;

namespace selnoNia.Sample.MVC.Controllers
{
    public class NetEaseController : Controller
    {
        private IAuthorizationCodeBase _authCode = AccessTokenFactory.Create("netease");

        public ActionResult Index(string code)
        {
            // A supplied code always replaces any stored token, even if one already exists.
            if (Session["accessToken"] == null || !string.IsNullOrEmpty(code))
            {
                // With no token and no code there is nothing to exchange, so the user goes back to
                // Home.
                if (string.IsNullOrEmpty(code))
                    return GotoIndex();

                // The callback URL is the current host plus this action's path. It is passed with
                // the code to build the token request URL.
                var callBackUrl = AccessTokenToolkit.GenerateHostPath(Request.Url) + Url.Action("Index");

                //Token
                var token = _authCode.GetResult(_authCode.GenerateAccessTokenUrl(callBackUrl, code));

                if (Session["accessToken"] != null)
                {
                    Session.Remove("accessToken");
                }
                Session.Add("accessToken", token);

                return View(new object());
            }
            return View(new object());
        }

        public ActionResult ShowUserInfo()
        {
            #region 获得accessToken
            if (Session["accessToken"] == null)
                return GotoIndex();

            // The members are bound at run time, so the stored token object must expose uid and
            // access_token or the call throws.
            dynamic accessToken = Session["accessToken"];
            var uid = accessToken.uid;
            var access_token = accessToken.access_token;
            #endregion

            #region 调用接口

            var jsonData = NetEaseApi.CallGet("users/show.json?user_id=" + uid, access_token);

            NetEaseError netEaseError;
            var hasError = NetEaseApi.HasError(jsonData, out netEaseError);
            if (!hasError)
            {
                return View(jsonData);
            }
            #endregion

            Session["err"] = netEaseError;
            return RedirectToAction("Error");
        }

        public ActionResult PublishMsg()
        {
            #region 获得accessToken
            if (Session["accessToken"] == null)
                return GotoIndex();

            dynamic accessToken = Session["accessToken"];
            var access_token = accessToken.access_token;
            #endregion

            #region 调用相关接口
            var status = "Time: " + System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fffff") + ": 这是一条来自selnoNia组件发出的1条测试微博信息！";

            var param = new System.Collections.Generic.Dictionary<string, string>();
            // The status text is URL-encoded here before CallPost receives it.
            param.Add("status", Server.UrlEncode(status));

            var jsonData = NetEaseApi.CallPost("statuses/update.json", access_token, param);

            NetEaseError netEaseError;
            var hasError = NetEaseApi.HasError(jsonData, out netEaseError);
            if (!hasError)
            {
                return View();
            }
            #endregion

            Session["err"] = netEaseError;
            return RedirectToAction("Error");
        }

        public ActionResult Error()
        {
            // The "as" cast gives null when no error is stored, so the view can receive null.
            var netEaseError = Session["err"] as NetEaseError;
            return View(netEaseError);
        }

        [NonAction]
        private ActionResult GotoIndex()
        {
            return RedirectToAction("Index", "Home");
        }
    }
}
