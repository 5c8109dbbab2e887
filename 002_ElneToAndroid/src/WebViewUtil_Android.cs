/*
 * Clears all WebView cookies and the WebView cache. A throwaway WebView is created because
 * ClearCache is an instance method, and passing true also removes disk-cached files.
 */
using Android.Webkit;
using Xamarin.Forms;
using static ElneTo.Common;

[assembly: Dependency(typeof(ElneTo.Android.WebViewUtil_Android))]
namespace ElneTo.Android
{
	public class WebViewUtil_Android : IWebViewUtil
	{
		public WebViewUtil_Android()
		{

		}

		public void ClearWebViewCache()
		{
			var wv = new global::Android.Webkit.WebView(Forms.Context);

			var cookieManager = CookieManager.Instance;
			if (cookieManager != null)
				cookieManager.RemoveAllCookie();

			wv.ClearCache(true);
		}
	}
}
