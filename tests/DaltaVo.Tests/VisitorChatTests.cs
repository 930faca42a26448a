/*
 * Tests the chat with a visitor, row 0 of the conversation list, and its details screen. Covers
 * message order and sides, sending text and emoji, live messages and notifications, the visitor's
 * profile and user-agent parsing, and muting. VisitorSays pushes a visitor line through
 * AppSession.Send, Save seeds messages into user 101's database, and Ordered checks that pieces
 * appear in the screen dump in sequence.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Widget;
using Newtonsoft.Json;
using SELBENOR.Controller;
using SELBENOR.Data;
using SELBENOR.Model;
using Xunit;

namespace DaltaVo.Tests
{
    /// <summary>zhangwei chats with the visitor 刘先生 (row 0); the visitor's lines go to the service.</summary>
    public class VisitorChatTests
    {
        const string V = AppSession.Visitor;

        static void VisitorSays(AppSession app, string text)
        {
            app.Send("{\"user_guid\":\"" + V + "\",\"operate\":\"sendmessage\",\"messagetype\":2,\"data\":{\"relation_guid\":\"" + V + "\",\"contents\":\"" + text + "\"}}");
        }

        /// <summary>
        /// Searches for each part from the end of the previous match, so a repeated part must
        /// appear again later. A failure prints the whole screen.
        /// </summary>
        static void Ordered(string screen, params string[] parts)
        {
            int from = 0;
            foreach (string part in parts)
            {
                int at = screen.IndexOf(part, from);
                Assert.True(at >= 0, part + " not in order in:\n" + screen);
                from = at + part.Length;
            }
        }

        /// <summary>
        /// Opens the given row of the list, then its details screen.
        /// </summary>
        static string Details(AppSession app, int row) => app.Do("row listViewConversation " + row, "tap imageButtonPersonalInfo");

        static void Save(string guid, string user, string text, DateTime time)
        {
            // Messages are stored under user 101 as type 2, the visitor type, in the visitor's
            // conversation.
            new SELBENOR.BLL.ConversationMessage(101).Insert(new ConversationMessage { MessageReceive_GUID = guid, Relation_GUID = V, User_GUID = user, MessageType = 2, Contents = text, Time = time });
        }

        [Fact]
        public void ChatShowsEarlierMessagesInTimeOrder()
        {
            // Stored out of time order; the history message (2025) is stored last, at login.
            DateTime day = DateTime.Today.AddDays(-1);
            // m2 is saved before m1 but is half an hour later.
            using (var app = new AppSession(true, () => { new SELBENOR.DAL.ICreateUser(101).AddAll(); Save("m2", "101", "稍等", day.AddHours(9.5)); Save("m1", V, "在吗", day.AddHours(9)); }))
            {
                // Messages show oldest first whatever their storage order. The visitor's line sits
                // on the left with the men's avatar, the user's own on the right.
                Ordered(app.Do("wait 1", "row listViewConversation 0"), "\"访客 刘先生\"", "\"2025-06-03 10:03\"", "\"你好，请问这款产品现在有优惠吗？\"",
                    "\"昨天 09:00\"", "imageView_Head_left2 ImageView image=im_avatar_men", "textView_Message_Reader TextView \"在吗\"",
                    "\"昨天 09:30\"", "imageView_Head_right ImageView image=im_avatar_unknow", "textView_Message_Send TextView \"稍等\"");
            }
        }

        [Fact]
        public void SendTextShowsOnceAndInputGrows()
        {
            using (var app = new AppSession())
            {
                // After sending, the input is cleared.
                Assert.Contains("editText_Message EditText \"\"", app.Do("row listViewConversation 0", "type editText_Message 有的", "tap imageButtonSend", "wait 1"));
                Assert.Single(Regex.Matches(app.Do("screen"), "textView_Message_Send TextView \"有的\""));
                // Input made only of a newline and spaces sends nothing new.
                Assert.DoesNotContain("[2]", app.Do("type editText_Message \\n   ", "tap imageButtonSend", "wait 1"));
                // The height is read from the open activity's EditText itself.
                EditText input = DataSouse.listActivity.OfType<ConversationDetailTempActivity>().Single().FindViewById<EditText>(Resource.Id.editText_Message);
                app.Do("type editText_Message a\\nb");
                // Two lines give a height of 100, and four lines give 140.
                Assert.Equal(100, input.Height);
                app.Do("type editText_Message a\\nb\\nc\\nd");
                Assert.Equal(140, input.Height);
            }
        }

        [Fact]
        public void EmojiGridTogglesWithKeyboardAndSendsToken()
        {
            using (var app = new AppSession())
            {
                // With the keyboard up, the emoji button hides it, shows the grid and turns its
                // icon into a keyboard.
                Ordered(app.Do("row listViewConversation 0", "focus editText_Message", "tap imageButtonEmogi001"),
                    "keyboard: shown", "image=ym_footbar_ioc_keyboard", "gridViewEmogi GridView", "keyboard: hidden");
                string keys = app.Do("tap imageButtonEmogi001");
                Assert.DoesNotContain("gridViewEmogi", keys);
                // A second tap closes the grid, restores the expression icon and brings the
                // keyboard back.
                Ordered(keys, "image=ym_footbar_ioc_expression", "keyboard: shown");
                Assert.Contains("imageView_Head ImageView image=im_avatar_unknow\n    imageView_Emogi ImageView image=emoji_weixiao\n",
                    app.Do("tap imageButtonEmogi001", "tap linearLayoutEmogi 25", "wait 1"));
                // Cell 25 sends the token {emoji_weixiao.png}, stored as a message from user
                // "101".
                Assert.Equal("101", new SELBENOR.BLL.ConversationMessage(101).Query("SELECT * FROM ConversationMessage WHERE Contents=?", "{emoji_weixiao.png}").Single().User_GUID);
            }
        }

        [Fact]
        public void VisitorMessageLiveOrAsNotification()
        {
            using (var app = new AppSession())
            {
                app.Do("row listViewConversation 0");
                VisitorSays(app, "那我买两件");
                // With the chat open, the line appears in it directly.
                Assert.Contains("textView_Message_Reader TextView \"那我买两件\"", app.Do("wait 1"));
                app.Do("back");
                VisitorSays(app, "{emoji_weixiao.png}");
                // Away from the chat, an emoji line raises a notification whose text shows the
                // emoji's name rather than the token. Its id is taken from the dump.
                string id = Regex.Match(app.Do("wait 1"), @"notification (\d+): 访客 刘先生 \| 微笑").Groups[1].Value;
                Assert.NotEqual("", id);
                // MainActivity, opened by the notification, opens the chat.
                Assert.Contains("imageView_Head_left ImageView image=im_avatar_men\n    imageView_Emogi_left ImageView image=emoji_weixiao\n",
                    app.Do("notification " + id, "wait 0.5"));
            }
        }

        [Fact]
        public void VisitorDetailsShowProfileAndAgent()
        {
            using (var app = new AppSession())
            {
                // Row 0's details list the visitor's profile, location, network address, page,
                // screen size, and the parsed browser, device and system.
                Ordered(Details(app, 0), "== ConversationDetailTempDetailActivity", "image=im_avatar_men", "\"刘先生\"", "\"2025-06-03 10:02\"", "\"男\"",
                    "\"liu.customer@example.net\"", "\"13912345678\"", "\"中国 上海\"", "\"203.0.113.25\"", "\"产品价格 - 示例商城\"", "\"1080 x 1920\"",
                    "\"chrome\"", "\"pc\"", "\"windows\"", "\"https://search.example.org/s?wd=%E4", "\"https://shop.example.com/products/price.html\"");
                app.Do("back", "back");
                // Row 3 shows the women's avatar and "-" where no referrer is known.
                Ordered(Details(app, 3), "image=im_avatar_women", "\"赵女士\"", "\"女\"", "\"chrome\"", "\"android phone\"", "\"android\"", "Refferer TextView \"-\"");
            }
        }

        [Theory]
        [InlineData("Mozilla/5.0 (iPhone; CPU iPhone OS 17_0 like Mac OS X) Safari/604.1", "safari", "iphone", "mac os")]
        [InlineData("Mozilla/5.0 (iPad; CPU OS 17_0 like Mac OS X) Safari/604.1", "safari", "ipad", "mac os")]
        [InlineData("Mozilla/5.0 (X11; Linux x86_64) Firefox/125.0", "firefox", "pc", "linux")]
        public void VisitorAgentParsed(string agent, string browser, string equipment, string system)
        {
            using (var app = new AppSession())
            {
                // Only the visitor's entry is kept, with its UG replaced by the test's agent
                // string.
                Temp temp = new ITemp(DataSouse.ListTemp).Items.Find(t => t.Temp_GUID == V);
                temp.BaseInfo.UG = agent;
                DataSouse.ListTemp = JsonConvert.SerializeObject(new[] { temp });
                // The queue is locked while adding because GetActivityMessage is shared with the
                // app. The reload message makes the list pick up the new ListTemp.
                lock (DataSouse.GetActivityMessage)
                {
                    DataSouse.GetActivityMessage.Add(new ActivityMessage { Type = ActivityType.Activity_Message_Temp_TempListReload });
                }
                app.Do("wait 0.5");
                // Browser, device and system come from the agent: an iPad agent gives safari, ipad
                // and mac os, and an X11 Linux agent with Firefox gives firefox, pc and linux.
                Ordered(Details(app, 0), "Browser TextView \"" + browser, "Equipment TextView \"" + equipment, "System TextView \"" + system + "\"");
            }
        }

        [Fact]
        public void MuteToggleStopsAndRestoresNotifications()
        {
            using (var app = new AppSession())
            {
                Details(app, 0);
                // The toggle shows as checked once muted.
                Assert.Contains("toggleButtonWarnTemp ToggleButton \"\" checked", app.Do("tap toggleButtonWarnTemp", "wait 1"));
                app.Do("back", "back");
                VisitorSays(app, "静音");
                // A muted visitor's line raises no notification.
                Assert.DoesNotContain("| 静音", app.Do("wait 1"));
                // Reopened from the list, the details read the config IRecord.MessageWarnState wrote.
                Assert.Contains("toggleButtonWarnTemp ToggleButton \"\" checked", Details(app, 0));
                // A line ending right after the empty text means the toggle is no longer checked.
                Assert.Contains("toggleButtonWarnTemp ToggleButton \"\"\n", app.Do("tap toggleButtonWarnTemp", "wait 1", "back", "back"));
                VisitorSays(app, "取消静音");
                // Once unmuted, the next line notifies again.
                Assert.Contains("访客 刘先生 | 取消静音", app.Do("wait 1"));
            }
        }
    }
}
