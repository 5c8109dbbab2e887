using Xamarin.Forms;
using System;
using Android.OS;
using Android.Text.Method;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Android.Webkit;
using System.Collections.Generic;

[assembly: ExportRenderer(typeof(ElneTo.HybridWebView), typeof(ElneTo.Android.HybridWebViewRenderer))]
namespace ElneTo.Android
{
    internal class RunLoadURL : Java.Lang.Object, Java.Lang.IRunnable
    {
        private HybridWebViewRenderer renderer = null;

        public RunLoadURL(HybridWebViewRenderer renderer)
        {
            this.renderer = renderer;
        }

        public void Run()
        {
            renderer.LoadURL();
        }
    }

    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, global::Android.Webkit.WebView>
    {
        global::Android.Webkit.WebView NativeWebView;
        HybridWebView FormsWebView;

        public HybridWebViewRenderer(global::Android.Content.Context c) : base(c)
        {

        }

        public void LoadURL()
        {
            NativeWebView.SetWebViewClient(new Client(this, FormsWebView, FormsWebView.JavascriptToRun));

            if (FormsWebView.SourceURL != null && FormsWebView.SourceURL.Length > 0)
            {
                var urlToLoad = "";

                if (FormsWebView.IsLocal)
                {
                    urlToLoad += "file" + ":///android" + "_asset/";
                }

                urlToLoad += FormsWebView.SourceURL;

                Dictionary<string, string> headers = new Dictionary<string, string>();

                if (FormsWebView.NativeAppHeaderEnabled)
                {
                    headers.Add("x-native-app", "true");
                }

                Util.Debug("ShouldStartLoad " + urlToLoad);

                NativeWebView.LoadUrl(urlToLoad, headers);
			}
		}

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            FormsWebView = e.NewElement;
            NativeWebView = new global::Android.Webkit.WebView(Context);
            NativeWebView.LayoutParameters = new global::Android.Widget.LinearLayout.LayoutParams(
                global::Android.Views.ViewGroup.LayoutParams.MatchParent, global::Android.Views.ViewGroup.LayoutParams.MatchParent, 1f);

            NativeWebView.Settings.JavaScriptEnabled = true;
#if DEBUG
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                global::Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
            }
#endif

            SetNativeControl(NativeWebView);

            LoadURL();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Element == null || Control == null)
            {
                return;
            }

            if (e.PropertyName == HybridWebView.SourceURLProperty.PropertyName)
            {
                new global::Android.OS.Handler(Context.MainLooper).Post(
                   new RunLoadURL(this));
            }
        }

        class Client : WebViewClient
        {
            string javascriptToRun;
            HybridWebView formsWebView;
            HybridWebViewRenderer renderer;

            public Client(HybridWebViewRenderer renderer, HybridWebView hybridWebView, string javascriptToRun)
            {
                formsWebView = hybridWebView;
                this.renderer = renderer;
                this.javascriptToRun = javascriptToRun;
            }

            public override void OnPageStarted(global::Android.Webkit.WebView view, string url, global::Android.Graphics.Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
                formsWebView.PageStarted(url);
            }

			public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
			{
                System.Uri uriUrl = new System.Uri(url);

                if (formsWebView.ExternalUrls.Contains(uriUrl.AbsolutePath) || formsWebView.ExternalUrls.Contains(url))
                {
                    var activity = (global::Android.App.Activity)renderer.Context;
                    Intent intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url));
                    activity.StartActivity(intent);

                    return true;
                }


                Dictionary<string, string> headers = new Dictionary<string, string>();

                if (formsWebView.NativeAppHeaderEnabled)
                {
                    headers.Add("x-native-app", "true");
                }

                Util.Debug("ShouldStartLoad " + url);

                view.LoadUrl(url, headers);

                return true;
            }

			public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
			{
				if (javascriptToRun != null)
					view.LoadUrl($"javascript:{javascriptToRun}");
			}

            protected class OnPreDrawListener : Java.Lang.Object, global::Android.Views.ViewTreeObserver.IOnPreDrawListener
            {
                global::Android.Webkit.WebView webView;

                public OnPreDrawListener(global::Android.Webkit.WebView webView)
                {
                    this.webView = webView;
                }

                public bool OnPreDraw()
                {
                    var height = webView.MeasuredHeight;
                    return true;
                }
            }
        }
    }
}
