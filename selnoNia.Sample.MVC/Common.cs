/*
 * Provides helpers for the MVC sample: a message text stamped with the current time, two action
 * filters and a model binder. One filter sends requests that are not Ajax calls back to the site
 * root; the other does the same when the session holds no accessToken. Both filters act before the
 * action runs by setting a result. The binder builds a DebugToolFormModel from posted form fields,
 * or returns null when a required field is missing.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Collections.Specialized;

namespace selnoNia.Sample.MVC
{
    public class MsgConfig
    {
        public static string GetMsg()
        {
            return "OAutn2组件: " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fffff") + ": 微博测试党飘过，切勿乱at。后果自负！";
        }
    }
    public class AjaxRequiredAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (!filterContext.HttpContext.Request.IsAjaxRequest())
            {
                // Assigning Result short-circuits the request, so the action method itself never
                // runs.
                filterContext.Result = new RedirectResult("~/");
            }
        }
    }
    public class DebugToolFormModelBinder : IModelBinder
    {
        object IModelBinder.BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            NameValueCollection form = controllerContext.HttpContext.Request.Form;
            // If any of the four required fields is absent or empty, the binder yields null
            // instead of a partly filled model.
            if (HasNull(form["accessToken"], form["wbType"], form["httpMethod"], form["apiUrl"])) return null;

            var model = new Controllers.DebugToolFormModel();
            model.accessToken = form["accessToken"];
            model.wbType = form["wbType"];
            model.httpMethod = form["httpMethod"];
            model.apiUrl = form["apiUrl"];
            model.kv = new Dictionary<string, string>();
            // Repeated k and v fields are paired by position. For example, k=[a,b] with v=[1]
            // gives a→1 and b→empty. Blank keys are skipped, and a repeated key keeps its last
            // value.
            if (!string.IsNullOrEmpty(form["k"]))
            {
                var k = form.GetValues("k");
                var v = form.GetValues("v");
               for (int i = 0; i < k.Length; i++)
                {
                    if (!string.IsNullOrEmpty(k[i]))
                    {
                        model.kv[k[i]] = v != null && i < v.Length ? v[i] : string.Empty;
                    }
                }
            }
            return model;
        }
        /// <summary>
        /// Returns true as soon as any argument is null or empty.
        /// </summary>
        private bool HasNull(params string[] param)
        {
            foreach (string p in param)
            {
                if (string.IsNullOrEmpty(p)) return true;
            }
            return false;
        } 
    }
    public class AccessTokenRequiredAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Only the presence of a session value is checked, not its content.
            if (filterContext.HttpContext.Session["accessToken"] == null)
            {
                filterContext.Result = new RedirectResult("~/");
            }
        }
    }
}
