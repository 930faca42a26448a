/*
 * Exposes OpenUrl to page JavaScript so a page can open another screen. The one recognised target
 * name starts BrowserOpenActivity with the title, URL and arguments under the extra keys that
 * activity reads, and any other name shows a toast and returns false.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Webkit;
using Java.Interop;

namespace DaltaVo
{
    public class IWebViewClient : WebViewClient
    {
        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            view.LoadUrl(request.Url.ToString());
            return true;
        }
    }

    public class JQInterface : Java.Lang.Object
    {
        readonly Context context;

        public JQInterface(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Lets the runtime wrap an existing Java-side instance.
        /// </summary>
        public JQInterface(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        [JavascriptInterface]
        [Export("OpenUrl")]
        public bool OpenUrl(string active, string pagetitle, string url, string args)
        {
            switch (active)
            {
                case "BrowserOpenActivity":
                    // The intent is built from the application context but started through the
                    // stored context.
                    var intent = new Intent(Application.Context, typeof(BrowserOpenActivity));
                    intent.PutExtra("PageTitle", pagetitle);
                    intent.PutExtra("Url", url);
                    intent.PutExtra("Args", args);
                    context.StartActivity(intent);
                    return true;
                default:
                    Toast.MakeText(context, "Activity not exist or interface not found", ToastLength.Long).Show();
                    return false;
            }
        }
    }
}
