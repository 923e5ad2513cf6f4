using System.Collections.Generic;
using System.Web.Mvc;
using selnoNia.AccessToken;

namespace selnoNia.Sample.MVC.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// A sign-in link for each provider, to its authorize page, which sends the code back to that provider's controller.
        /// </summary>
        public ActionResult Index()
        {
            var links = new Dictionary<string, string>();
            foreach (var provider in new[] { "Sina", "Tencent", "NetEase", "RenRen" })
            {
                var callBackUrl = AccessTokenToolkit.GenerateHostPath(Request.Url) + Url.Action("Index", provider);
                links.Add(provider, AccessTokenFactory.Create(provider.ToLower()).GenerateAuthorizeUrl(callBackUrl));
            }
            return View(links);
        }
    }
}
