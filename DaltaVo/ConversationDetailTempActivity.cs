/*
 * Runs a chat screen with one visitor, whose record arrives as a JSON string in the launching
 * intent's "ModelTemp" extra. Stored messages for that visitor are loaded once from the local
 * database, sorted by time and shown in a ListView. While the activity is started, a background
 * loop polls the shared DataSouse.GetMessage list every 200 ms. It copies this visitor's new
 * messages into the same list on the UI thread and prunes the shared list. Text typed in the box,
 * or an emoji tapped in the grid, is passed to DataSouse.SendMessage. The emoji grid and the soft
 * keyboard take turns: opening one closes the other through the edit box's focus handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using SELBENOR.Comm;
using SELBENOR.Controller;
using SELBENOR.Data;
using SELBENOR.Model;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace DaltaVo
{
    [Activity(Label = "ConversationDetailTempActivity", LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ConversationDetailTempActivity : BaseActivity
    {
        /// <summary>
        /// Message list container whose layout parameters are recomputed whenever the keyboard,
        /// emoji grid or edit box height changes.
        /// </summary>
        LinearLayout linearLayoutListTemp;
        EditText editTextMessage;
        GridView gridViewEmogi;
        /// <summary>
        /// Loop flag for MonitorMessages: set true in OnStart and false in OnStop or on Back. The
        /// loop reads it only after each pass, so one last pass may still run after it is cleared.
        /// </summary>
        private bool runTask = false;
        private List<ConversationMessage> _conversationMessageItems = null;
        /// <summary>
        /// Loaded on first read and then shared with the adapter, so later additions appear in the
        /// ListView after NotifyDataSetChanged. The query keeps rows whose Relation_GUID equals
        /// this visitor's Temp_GUID and sorts them by Time in ascending order. For example, times
        /// 5, 3, 9 become 3, 5, 9. The time labels are then generated over the sorted list.
        /// </summary>
        List<ConversationMessage> conversationMessageItems
        {
            get
            {
                if (_conversationMessageItems is null)
                {
                    var conversationMessage = new SELBENOR.BLL.ConversationMessage(souse.Uid);
                    // The "?" placeholder is bound to mm_Temp.Temp_GUID, so the visitor's GUID is
                    // passed as a parameter and not spliced into the SQL text.
                    _conversationMessageItems = conversationMessage.Query($"SELECT * FROM ConversationMessage WHERE Relation_GUID=?", mm_Temp.Temp_GUID);
                    _conversationMessageItems.Sort((L, R) => L.Time == R.Time ? 0 : L.Time < R.Time ? -1 : 1);
                    ITime.GenerateTimeString(_conversationMessageItems);
                }
                return _conversationMessageItems;
            }
            set { }
        }

        IAdapter<ConversationMessage> conversationMessageAdapter;

        #region 传值
        private string _ModelTemp = null;
        private Temp _mm_Temp = null;
        /// <summary>
        /// 模型临时端
        /// </summary>
        public string ModelTemp
        {
            get
            {
                // Cached after the first non-null read. If the extra is absent, the value stays
                // null and the intent is asked again on each access.
                if (_ModelTemp is null) _ModelTemp = Intent.GetStringExtra("ModelTemp");
                return _ModelTemp;
            }
        }
        /// <summary>
        /// 模型临时端
        /// </summary>
        public Temp mm_Temp
        {
            get
            {
                if (_mm_Temp is null)
                {
                    // Deserialized once from the intent's JSON and reused. Every later use of
                    // BaseInfo and Temp_GUID reads this same object.
                    _mm_Temp = JsonConvert.DeserializeObject<Temp>(ModelTemp);
                }
                return _mm_Temp;
            }
        }
        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.ConversationDetailTempLayout);

            // Fills the shared souse.dm with this display's metrics. Its Density scales the edit
            // box heights and the list layout parameters below.
            WindowManager.DefaultDisplay.GetMetrics(souse.dm);

            linearLayoutListTemp = FindViewById<LinearLayout>(Resource.Id.linearLayoutListTemp);

            gridViewEmogi = FindViewById<GridView>(Resource.Id.gridViewEmogi);

            var textViewNickName = FindViewById<TextView>(Resource.Id.textView_NickName);
            textViewNickName.Text = "访客 " + mm_Temp.BaseInfo.Name;

            var imageButtonSend = FindViewById<ImageButton>(Resource.Id.imageButtonSend);
            // The handler reads editTextMessage at click time, so the field being assigned a few
            // lines later is not a problem. Blank or whitespace-only input is ignored, and the box
            // is cleared before sending.
            imageButtonSend.Click += (o, e) =>
            {
                var msg = editTextMessage.Text.Trim();
                if (msg != string.Empty)
                {
                    editTextMessage.Text = "";
                    DataSouse.SendMessage(souse.Uid, 2, mm_Temp.Temp_GUID, msg);
                }
            };

            editTextMessage = FindViewById<EditText>(Resource.Id.editText_Message);
            editTextMessage.TextChanged += (o, e) =>
             {
                 // A reported LineCount of 0 is treated as one line. Height starts at 30 dp, grows
                 // 20 dp per extra line and stops at three lines. At density 2, this gives 60 px
                 // for one line, 100 px for two and 140 px for three or more.
                 var lineCount = editTextMessage.LineCount < 1 ? 1 : editTextMessage.LineCount;
                 int height = (int)(souse.dm.Density * 30);
                 if (lineCount < 3)
                 {
                     height = height + (lineCount - 1) * (int)(souse.dm.Density * 20);
                 }
                 else
                 {
                     height = height + 2 * (int)(souse.dm.Density * 20);
                 }
                 linearLayoutListTemp.LayoutParameters = IConversationDetail.GetRelativeLayoutParams(false, souse.dm, editTextMessage.LineCount);
                 editTextMessage.SetHeight(height);
             };

            // Gaining focus hides the emoji grid and opens the keyboard. Losing focus closes it.
            // The emoji button and the row clicks rely on this by calling ClearFocus or
            // RequestFocus.
            editTextMessage.FocusChange += (o, e) =>
             {
                 if (editTextMessage.HasFocus)
                 {
                     linearLayoutListTemp.LayoutParameters = IConversationDetail.GetRelativeLayoutParams(false, souse.dm, editTextMessage.LineCount);
                     gridViewEmogi.Visibility = ViewStates.Gone;
                     IMM.Open(this, editTextMessage);
                 }
                 else
                 {
                     IMM.Close(this);
                 }
             };

            var imageButtonBack = FindViewById<ImageButton>(Resource.Id.imageButtonBack);
            imageButtonBack.Click += (o, e) =>
            {
                // Stops the polling loop before Finish, so it does not keep touching this
                // activity's list and adapter.
                runTask = false;
                gridViewEmogi.Visibility = ViewStates.Gone;
                editTextMessage.ClearFocus();
                this.Finish();
            };

            var relativeLayoutTop = FindViewById<RelativeLayout>(Resource.Id.relativeLayout_Top);
            relativeLayoutTop.Click += (sender, e) =>
            {
                gridViewEmogi.Visibility = ViewStates.Gone;
                editTextMessage.ClearFocus();
            };

            var imageButtonPersonalInfo = FindViewById<ImageButton>(Resource.Id.imageButtonPersonalInfo);
            imageButtonPersonalInfo.Click += (o, e) =>
            {
                // Hands the same raw JSON string to the detail screen, so both screens work from
                // one visitor record.
                Intent intent = new Intent(Android.App.Application.Context, typeof(ConversationDetailTempDetailActivity));
                intent.PutExtra("ModelTemp", ModelTemp);
                StartActivity(intent);
            };

            BindEmogis();

            // Creates the message adapter. OnStart runs after OnCreate, so the adapter exists
            // before MonitorMessages first calls NotifyDataSetChanged.
            ConversationTemp();
        }

        protected override void OnStart()
        {
            base.OnStart();
            runTask = true;
            MessageMonitor();
        }

        /// <summary>
        /// Clears the loop flag and resets the input area, so the screen comes back with both the
        /// emoji grid and the keyboard closed.
        /// </summary>
        protected override void OnStop()
        {
            runTask = false;
            gridViewEmogi.Visibility = ViewStates.Gone;
            editTextMessage.ClearFocus();
            base.OnStop();
        }

        private void MessageMonitor()
        {
            // The task is started and not awaited. Because MonitorMessages is async void, the loop
            // continues through its awaited delays on its own, independent of this task's state.
            var task = new Task(MonitorMessages);
            task.Start();
        }

        /// <summary>
        /// Each pass waits 200 ms and acts only when the shared list holds anything. The catch ends
        /// the loop without reporting any exception raised on this thread.
        /// </summary>
        private async void MonitorMessages()
        {
            try
            {
                do
                {
                    await Task.Delay(200);
                    if (DataSouse.GetMessage.Count > 0)
                    {
                        List<ConversationMessage> messages;
                        // Takes a snapshot under the lock, so the UI-thread merge below works on
                        // its own list while other code keeps adding to the shared one.
                        lock (DataSouse.GetMessage) messages = DataSouse.GetMessage.FindAll(item => item.Relation_GUID == mm_Temp.Temp_GUID);

                        if (messages.Count > 0)
                        {
                            RunOnUiThread(() =>
                            {
                                foreach (var message in messages)
                                {
                                    // Deduplicates by MessageReceive_GUID. If the list already
                                    // holds A and the snapshot holds A and B, only B is appended.
                                    // New messages go to the end without re-sorting, and the time
                                    // labels are regenerated over the whole list.
                                    if (!conversationMessageItems.Exists(item => item.MessageReceive_GUID == message.MessageReceive_GUID))
                                    {
                                        conversationMessageItems.Add(message);
                                    }
                                }
                                ITime.GenerateTimeString(conversationMessageItems);
                                conversationMessageAdapter.NotifyDataSetChanged();
                            });
                        }

                        // Drops what was taken above and every other conversation's message (those
                        // are stored and load when their chat opens); this visitor's messages that
                        // arrived since the copy stay for the next pass.
                        lock (DataSouse.GetMessage)
                        {
                            DataSouse.GetMessage.RemoveAll(item => messages.Contains(item) || item.Relation_GUID != mm_Temp.Temp_GUID);
                        }
                    }
                }
                while (runTask);
            }
            catch { }
        }

        /// <summary>
        /// The binder callback fills one row per message. It shows the time label only when
        /// TimeString is non-empty, and it picks one of four layouts from two tests: whether the
        /// sender is this user, and whether the content is an emoji.
        /// </summary>
        private void ConversationTemp()
        {
            conversationMessageAdapter = new IAdapter<ConversationMessage>(this, conversationMessageItems, Resource.Layout.ConversationDetailTempItemLayout,
                (View view, ConversationMessage item) =>
                 {
                     var textViewTime = view.FindViewById<TextView>(Resource.Id.textView_Time);
                     if (item.TimeString == string.Empty)
                     {
                         textViewTime.Visibility = ViewStates.Gone;
                     }
                     else
                     {
                         textViewTime.Text = item.TimeString;
                     }

                     var relativeLayoutBaseMessageSender = view.FindViewById<RelativeLayout>(Resource.Id.relativeLayout_BaseMessageSender);
                     var relativeLayoutEmogiMessageSender = view.FindViewById<RelativeLayout>(Resource.Id.relativeLayout_EmogiMessageSender);

                     var relativeLayoutBaseMessageReader = view.FindViewById<RelativeLayout>(Resource.Id.relativeLayout_BaseMessageReader);
                     var relativeLayoutEmogiMessageReader = view.FindViewById<RelativeLayout>(Resource.Id.relativeLayout_EmogiMessageReader);

                     // All four variants are hidden first, so only the one made visible below
                     // shows in the row.
                     relativeLayoutBaseMessageSender.Visibility = ViewStates.Gone;
                     relativeLayoutEmogiMessageSender.Visibility = ViewStates.Gone;

                     relativeLayoutBaseMessageReader.Visibility = ViewStates.Gone;
                     relativeLayoutEmogiMessageReader.Visibility = ViewStates.Gone;

                     // A message is this user's own when User_GUID equals souse.Uid in string
                     // form. Any other sender is drawn on the visitor's side.
                     if (item.User_GUID == souse.Uid.ToString())//发送者是自己
                     {
                         // This user's profile is parsed from the JSON in
                         // DataSouse.DictUserInfomation, and its PhotoSrc picks the avatar.
                         var userInfomation = JsonConvert.DeserializeObject<UserInfomation>(DataSouse.DictUserInfomation);

                         // Content counts as an emoji only when it exactly matches some
                         // Emogi.Contents. The drawable name is that content with surrounding
                         // braces trimmed, so "{x1}" loads "@drawable/x1".
                         if (IEmogi.Items.Exists(emogi => emogi.Contents == item.Contents))
                         {
                             relativeLayoutEmogiMessageSender.Visibility = ViewStates.Visible;
                             var imageViewHead = view.FindViewById<ImageView>(Resource.Id.imageView_Head);
                             // An empty PhotoSrc falls back to the bundled unknown-avatar drawable
                             // instead of loading a URL.
                             if (userInfomation.PhotoSrc != string.Empty)
                             {
                                 ImageService.Instance.LoadUrl(userInfomation.PhotoSrc).Into(imageViewHead);
                             }
                             else
                             {
                                 ImageService.Instance.LoadCompiledResource("@drawable/im_avatar_unknow").Into(imageViewHead);
                             }
                             var imageViewEmogi = view.FindViewById<ImageView>(Resource.Id.imageView_Emogi);
                             ImageService.Instance.LoadCompiledResource("@drawable/" + item.Contents.Trim(new char[] { '{', '}' })).Into(imageViewEmogi);
                         }
                         else
                         {
                             relativeLayoutBaseMessageSender.Visibility = ViewStates.Visible;
                             var imageViewHead = view.FindViewById<ImageView>(Resource.Id.imageView_Head_right);
                             if (userInfomation.PhotoSrc != string.Empty)
                             {
                                 ImageService.Instance.LoadUrl(userInfomation.PhotoSrc).Into(imageViewHead);
                             }
                             else
                             {
                                 ImageService.Instance.LoadCompiledResource("@drawable/im_avatar_unknow").Into(imageViewHead);
                             }
                             var textViewMessage = view.FindViewById<TextView>(Resource.Id.textView_Message_Send);
                             textViewMessage.Text = item.Contents;
                         }
                     }
                     else
                     {
                         if (IEmogi.Items.Exists(emogi => emogi.Contents == item.Contents))
                         {
                             relativeLayoutEmogiMessageReader.Visibility = ViewStates.Visible;
                             var imageViewHead = view.FindViewById<ImageView>(Resource.Id.imageView_Head_left);
                             // Visitor avatars are never loaded from a URL. Sex 0 picks the women
                             // drawable, and any other value picks the men drawable.
                             ImageService.Instance.LoadCompiledResource(mm_Temp.BaseInfo.Sex == 0 ? "@drawable/im_avatar_women" : "@drawable/im_avatar_men").Into(imageViewHead);
                             var imageViewEmogi = view.FindViewById<ImageView>(Resource.Id.imageView_Emogi_left);
                             ImageService.Instance.LoadCompiledResource("@drawable/" + item.Contents.Trim(new char[] { '{', '}' })).Into(imageViewEmogi);
                         }
                         else
                         {
                             relativeLayoutBaseMessageReader.Visibility = ViewStates.Visible;
                             var imageViewHead = view.FindViewById<ImageView>(Resource.Id.imageView_Head_left2);
                             ImageService.Instance.LoadCompiledResource(mm_Temp.BaseInfo.Sex == 0 ? "@drawable/im_avatar_women" : "@drawable/im_avatar_men").Into(imageViewHead);
                             var textViewMessage = view.FindViewById<TextView>(Resource.Id.textView_Message_Reader);
                             textViewMessage.Text = item.Contents;
                         }
                     }

                     LinearLayout linearLayoutContents = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutContents);
                     // Tapping a message bubble hides the emoji grid and clears focus, which
                     // closes the keyboard through the focus handler.
                     linearLayoutContents.Click += (o, e) =>
                     {
                         linearLayoutListTemp.LayoutParameters = IConversationDetail.GetRelativeLayoutParams(false, souse.dm, editTextMessage.LineCount);
                         gridViewEmogi.Visibility = ViewStates.Gone;
                         editTextMessage.ClearFocus();
                     };
                 });
            var listView = FindViewById<ListView>(Resource.Id.listView);
            listView.Adapter = conversationMessageAdapter;
        }

        /// <summary>
        /// Fills the emoji grid from IEmogi.Items, showing each item's drawable and CnName. A
        /// tapped emoji sends item.Contents through the same SendMessage call as typed text, so it
        /// later matches the emoji test in the message rows.
        /// </summary>
        private void BindEmogis()
        {
            var emogiAdapter = new IAdapter<Emogi>(this, IEmogi.Items, Resource.Layout.ConversationDetailTempEmogiItemLayout,
                  (View view, Emogi item) =>
                 {
                     var imageViewEmogi = view.FindViewById<ImageView>(Resource.Id.imageView_Emogi);
                     ImageService.Instance.LoadCompiledResource("@drawable/" + item.Drawable).Into(imageViewEmogi);

                     var textViewEmogi = view.FindViewById<TextView>(Resource.Id.textView_Emogi);
                     textViewEmogi.Text = item.CnName;

                     var linearLayoutEmogi = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutEmogi);
                     linearLayoutEmogi.Click += (o, e) =>
                     {
                         linearLayoutListTemp.LayoutParameters = IConversationDetail.GetRelativeLayoutParams(false, souse.dm, editTextMessage.LineCount);
                         gridViewEmogi.Visibility = ViewStates.Gone;
                         editTextMessage.ClearFocus();
                         DataSouse.SendMessage(souse.Uid, 2, mm_Temp.Temp_GUID, item.Contents);
                     };
                 });

            gridViewEmogi.Adapter = emogiAdapter;

            var imageButtonEmogi = FindViewById<ImageButton>(Resource.Id.imageButtonEmogi001);

            imageButtonEmogi.Click += (o, e) =>
            {
                // The grid's visibility decides the direction. When opening the grid, the button
                // shows the keyboard icon and ClearFocus closes the keyboard. When closing it, the
                // button shows the expression icon and RequestFocus reopens the keyboard. The
                // first GetRelativeLayoutParams argument is true only while the grid is shown.
                if (gridViewEmogi.Visibility == ViewStates.Gone)
                {
                    ((ImageButton)o).SetImageResource(Resource.Drawable.ym_footbar_ioc_keyboard);
                    linearLayoutListTemp.LayoutParameters = IConversationDetail.GetRelativeLayoutParams(true, souse.dm, editTextMessage.LineCount);
                    gridViewEmogi.Visibility = ViewStates.Visible;
                    editTextMessage.ClearFocus();
                }
                else
                {
                    ((ImageButton)o).SetImageResource(Resource.Drawable.ym_footbar_ioc_expression);
                    linearLayoutListTemp.LayoutParameters = IConversationDetail.GetRelativeLayoutParams(false, souse.dm, editTextMessage.LineCount);
                    gridViewEmogi.Visibility = ViewStates.Gone;
                    editTextMessage.RequestFocus();
                }
            };
        }
    }
}
