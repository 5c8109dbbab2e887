/*
 * A WebView subclass that carries extra settings as plain properties and exposes a bindable,
 * one-way SourceURL plus two navigation events. PageStarted and PageLoaded are public so the code
 * that drives navigation can raise OnPageStarted and OnPageLoaded. Each does nothing when no
 * handler is attached.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace ElneTo {
    public class HybridWebView : WebView {
        public static readonly BindableProperty SourceURLProperty =  BindableProperty.Create(
            propertyName: "SourceURL",
            returnType: typeof(string),
            declaringType: typeof(HybridWebView),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay);

        public delegate void OnPageStartedHandler(string url);
        public event OnPageStartedHandler OnPageStarted;
        public delegate void OnPageLoadedHandler(string url);
        public event OnPageLoadedHandler OnPageLoaded;

        public bool IsLocal { get; set; }
        public bool NativeAppHeaderEnabled { get; set; } = true;
        public bool ScrollEnabled { get; set; }

        public string SourceURL {
            get { return (string)GetValue(SourceURLProperty); }
            set { SetValue(SourceURLProperty, value); }
        }

        public string JavascriptToRun { get; set; }

        /// <summary>
        /// Starts as an empty set rather than null, so callers can add URLs without creating one.
        /// </summary>
        public HashSet<string> ExternalUrls { get; set; } = new HashSet<string>();

        public void PageStarted(string url) {
            if (OnPageStarted != null) {
                OnPageStarted(url);
            }
        }

        public void PageLoaded(string url) {
            if (OnPageLoaded != null) {
                OnPageLoaded(url);
            }
        }
    }
}
