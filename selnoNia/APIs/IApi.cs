using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using selnoNia.APIs.Providers.Sina;
using selnoNia.APIs.Providers.Tencent;

namespace selnoNia.APIs
{
    /// <summary>
    /// Calls any API of a provider by its URL, relative to the provider's API base URL, and returns the answer's text.
    /// </summary>
    public interface IApi
    {
        /// <param name="autoMergeDicHeader">Whether <paramref name="dicHeader"/> is merged into the call's parameters.</param>
        string CallGet(string url, string accessToken, bool autoMergeDicHeader = false, IDictionary<string, object> dicHeader = null);
        /// <param name="dicEntity">The form data.</param>
        /// <param name="autoMergeDicHeader">Whether <paramref name="dicHeader"/> is merged into the call's parameters.</param>
        string CallPost(string url, string accessToken, IDictionary<string, string> dicEntity = null, bool autoMergeDicHeader = false, IDictionary<string, object> dicHeader = null);
        /// <summary>
        /// The provider's error that a failed call was refused with.
        /// </summary>
        T HandlerException<T>(Exception ex, HttpContextBase context);
    }

    public enum CtorApi
    {
        Sina,
        Tencent
    }

    public static class HandlerHelper
    {
        public static T GetApi<T>(CtorApi api)
        {
            return (T)(object)(api == CtorApi.Sina ? SinaApi.Api : TencentApi.Api);
        }
    }

    /// <summary>
    /// A provider's error: <see cref="ToString"/> lists its fields.
    /// </summary>
    public abstract class ApiError
    {
        public override string ToString()
        {
            return string.Join(", ", GetType().GetProperties().Select(p => p.Name + ": " + p.GetValue(this, null)));
        }
    }
}
