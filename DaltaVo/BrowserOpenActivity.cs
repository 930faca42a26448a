/*
 * Shows a web page in a portrait WebView under a title bar with a back button. Lazy properties
 * read the title, base address and extra query text from intent extras on first use. OnCreate
 * appends an app key, the DataSouse token and those extras as query parameters, then loads the
 * result, and the nested client keeps every followed link inside the same WebView.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Webkit;
using Android.Graphics;

namespace DaltaVo
{
    [Activity(Label = "BrowserOpenActivity", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true, LaunchMode = LaunchMode.SingleTop)]
    public class BrowserOpenActivity : BaseActivity
    {
        /// <summary>
        /// Cached on first read; if the extra is absent it stays null and is read again on each
        /// access.
        /// </summary>
        string _PageTitle = null;
        public string PageTitle {
            get
            {
                if (_PageTitle == null)
                    _PageTitle = Intent.GetStringExtra("PageTitle");
                return _PageTitle;
            }
        }

        string _Url = null;
        public string Url
        {
            get
            {
                if (_Url == null)
                    _Url = Intent.GetStringExtra("Url");
                return _Url;
            }
        }

        string _Args = null;
        string Args
        {
            get
            {
                if (_Args == null)
                    _Args = Intent.GetStringExtra("Args");
                return _Args;
            }
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.layouthtml);

            var buttonBack = FindViewById<ImageButton>(Resource.Id.ImageButtonBack);
            buttonBack.Click += delegate {
                this.Finish();
            };
            TextView textViewT1 = FindViewById<TextView>(Resource.Id.TextViewT1);
            textViewT1.Text = PageTitle;
            var web = FindViewById<WebView>(Resource.Id.webView1);

            web.Settings.JavaScriptEnabled = true;
            web.Settings.AllowFileAccess = true;
            web.Settings.AllowFileAccessFromFileURLs = true;
            web.Settings.AllowContentAccess = true;
            web.Settings.DomStorageEnabled = true;
            // Resolves to the nested IWebViewClient, which shadows the namespace-level class of
            // the same name.
            web.SetWebViewClient(new IWebViewClient());
            web.LoadUrl(Url + "?appkey=YOUR_APP_KEY&token=" + SELBENOR.Controller.DataSouse.Token + "&" + Args);
        }

        public class IWebViewClient : WebViewClient
        {
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                // Reloads the link in this same view, and returning true tells the WebView this
                // navigation was handled here.
                view.LoadUrl(request.Url.ToString());
                return true;
            }
        }
    }
}
