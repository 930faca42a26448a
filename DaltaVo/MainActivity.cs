/*
 * The main screen shows the conversation list from souse, a web workbench page, and a title set by
 * events. While it is visible, a background task polls the shared DataSouse.GetActivityMessage
 * queue every 200 ms and hands each batch to the UI thread. There, messages set the title, show
 * toasts, force a logout or trigger a rebuild of the list. OnStart starts the polling and OnStop
 * ends it through runTask.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using FFImageLoading;
using SELBENOR.Controller;
using SELBENOR.Model;
using Newtonsoft.Json;

namespace DaltaVo
{
    /// <summary>
    /// 主界面：会话列表、状态标题和工作台网页；显示期间处理 DataSouse.GetActivityMessage
    /// </summary>
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : BaseActivity
    {
        TextView textViewTitle;
        ListView listViewConversation;
        /// <summary>
        /// The polling loop checks this flag after each pass; OnStart sets it and OnStop clears it.
        /// </summary>
        private bool runTask = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);
            textViewTitle = FindViewById<TextView>(Resource.Id.textViewTitle);

            ImageButton imageButtonUserInfomation = FindViewById<ImageButton>(Resource.Id.imageButtonUserInfomation);
            imageButtonUserInfomation.Click += delegate
            {
                StartActivity(new Intent(Application.Context, typeof(UserInfomationActivity)));
            };
            ImageButton imageButtonFriendPlus = FindViewById<ImageButton>(Resource.Id.imageButtonFriendPlus);
            imageButtonFriendPlus.Click += delegate
            {
                StartActivity(new Intent(Application.Context, typeof(FriendPlusActivity)));
            };

            listViewConversation = FindViewById<ListView>(Resource.Id.listViewConversation);
            listViewConversation.ItemClick += (o, e) =>
            {
                // 只有访客会话有聊天界面
                Conversation conversation = souse.ConversationItems[e.Position];
                // A matching visitor is found by Temp_GUID equal to KeyGUID and passed as JSON in
                // the ModelTemp extra.
                if (conversation.MessageType == 2)
                {
                    OpenTemp(JsonConvert.SerializeObject(souse.TempItems.Find(temp => temp.Temp_GUID == conversation.KeyGUID)));
                }
            };
            BindConversation();

            WebView webViewWork = FindViewById<WebView>(Resource.Id.webViewWork);
            webViewWork.Settings.JavaScriptEnabled = true;
            webViewWork.SetWebViewClient(new IWebViewClient());
            webViewWork.AddJavascriptInterface(new JQInterface(this), "JQInterface");
            webViewWork.LoadUrl("https://api.chatservice.example/workbench?appkey=YOUR_APP_KEY&token=" + DataSouse.Token);

            // 访客消息通知打开时带着该访客
            string modelTemp = Intent.GetStringExtra("ModelTemp");
            // The extra carries the same JSON that OpenTemp sends, so the visitor's chat opens
            // straight after the main screen.
            if (modelTemp != null)
            {
                OpenTemp(modelTemp);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            runTask = true;
            // Each start launches a new polling task, which runs until runTask is false at the end
            // of a pass.
            new Task(MonitorActivityMessages).Start();
        }

        protected override void OnStop()
        {
            // Clearing the flag stops the loop after at most one more 200 ms pass.
            runTask = false;
            base.OnStop();
        }

        private void OpenTemp(string modelTemp)
        {
            Intent intent = new Intent(Application.Context, typeof(ConversationDetailTempActivity));
            intent.PutExtra("ModelTemp", modelTemp);
            StartActivity(intent);
        }

        private void BindConversation()
        {
            // Each call builds a new adapter over whatever list souse.ConversationItems returns at
            // that moment.
            listViewConversation.Adapter = new IAdapter<Conversation>(this, souse.ConversationItems, Resource.Layout.conversation_item, (View view, Conversation item) =>
            {
                view.FindViewById<TextView>(Resource.Id.textViewConversationName).Text = item.Name;
                view.FindViewById<TextView>(Resource.Id.textViewConversationContents).Text = item.LastConversationContents;
                view.FindViewById<TextView>(Resource.Id.textViewConversationTime).Text = item.LastConversationTime.ToString("MM-dd HH:mm");
                ImageView imageViewPhoto = view.FindViewById<ImageView>(Resource.Id.imageViewConversationPhoto);
                // Only the first photo is used. An empty path gives the default avatar, an
                // @drawable/ path loads a bundled image, and anything else is treated as a URL.
                string photoSrc = item.PhotoSrcs.Count > 0 ? item.PhotoSrcs[0].PhotoSrc : string.Empty;
                if (photoSrc == string.Empty)
                {
                    ImageService.Instance.LoadCompiledResource("@drawable/im_avatar_unknow").Into(imageViewPhoto);
                }
                else if (photoSrc.StartsWith("@drawable/"))
                {
                    ImageService.Instance.LoadCompiledResource(photoSrc).Into(imageViewPhoto);
                }
                else
                {
                    ImageService.Instance.LoadUrl(photoSrc).Into(imageViewPhoto);
                }
            });
        }

        /// <summary>
        /// 每200毫秒取一次界面消息，界面不可见时停止
        /// </summary>
        private async void MonitorActivityMessages()
        {
            try
            {
                do
                {
                    await Task.Delay(200);
                    List<ActivityMessage> messages;
                    lock (DataSouse.GetActivityMessage)
                    {
                        // The queue is copied and cleared under the lock, so producers wait only
                        // for the copy and not for UI work.
                        messages = new List<ActivityMessage>(DataSouse.GetActivityMessage);
                        DataSouse.GetActivityMessage.Clear();
                    }
                    if (messages.Count > 0)
                    {
                        // The loop runs on a pool thread, and views may only be touched on the UI
                        // thread.
                        RunOnUiThread(() => OnActivityMessages(messages));
                    }
                }
                while (runTask);
            }
            catch { }
        }

        private void OnActivityMessages(List<ActivityMessage> messages)
        {
            // Several messages in one batch still cause at most one rebuild.
            bool reload = false;
            foreach (ActivityMessage message in messages)
            {
                switch (message.Type)
                {
                    case ActivityType.TextViewName:
                        textViewTitle.Text = message.Message;
                        break;
                    case ActivityType.Activity_Message_Tips:
                        Toast.MakeText(this, message.Message, ToastLength.Short).Show();
                        break;
                    case ActivityType.Activity_Quit_UserAccountLoginOut:
                        Quit(message.Message);
                        // The return skips the rest of the batch and any rebuild, since every
                        // screen is being closed.
                        return;
                    default:
                        // Every type not listed above marks the list for one rebuild after the
                        // loop.
                        reload = true;
                        break;
                }
            }
            if (reload)
            {
                // The four collections on souse are reset to null before the list is rebound from
                // souse.ConversationItems.
                souse.FriendItems = null;
                souse.GroupItems = null;
                souse.TempItems = null;
                souse.ConversationItems = null;
                BindConversation();
            }
        }

        /// <summary>
        /// 账号在别处登录：关闭连接和服务，关掉所有界面，回到登录
        /// </summary>
        private void Quit(string msg)
        {
            Toast.MakeText(this, msg, ToastLength.Long).Show();
            // The flag is set before the socket is closed and the service stopped.
            DataSouse.socketClose = true;
            if (DataSouse.socket != null)
            {
                DataSouse.socket.Close();
            }
            StopService(new Intent(this, typeof(ISocketService)));
            // A copy is walked because each screen removes itself from listActivity in OnDestroy;
            // this screen is in the list as well.
            foreach (IActivity activity in DataSouse.listActivity.ToArray())
            {
                activity.Finish();
            }
            // The login screen starts after every registered screen, this one included, has been
            // asked to finish.
            StartActivity(new Intent(Application.Context, typeof(LoginActivity)));
        }
    }
}
