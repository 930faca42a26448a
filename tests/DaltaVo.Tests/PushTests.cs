/*
 * Pushes service messages into a logged-in app with AppSession.Send, then waits with Until for the
 * screen or the local database to change. Covers group changes, deleted conversations, mute
 * toggles, a login from another device, reconnecting after a restart and failure replies. Online
 * waits for the socket's history to be stored before a test starts. Tips and the JSON builders
 * work on user 101's database and a fixed group.
 */
using System;
using System.Net.Sockets;
using System.Text;
using ChatService;
using SELBENOR.Controller;
using Xunit;

namespace DaltaVo.Tests
{
    public class PushTests
    {
        /// <summary>
        /// A group and a friend that the service already holds, addressed by their GUIDs.
        /// </summary>
        const string Group = "85adf76c-42f8-4289-bf09-dd5f1e581c39", Lina = "6f5020ef-36c0-48d8-8031-bf470d95aa10";

        /// <summary>Logged in with the socket's history stored: pushes from now on reach the app.</summary>
        static AppSession Online()
        {
            var app = new AppSession();
            // Polls at most 40 times, 0.2 s apart (about eight seconds), for a message from the
            // login history to appear in user 101's database. It returns the session even if that
            // message never arrives.
            for (int i = 0; i < 40 && !new SELBENOR.BLL.ConversationMessage(101).Exists("10bcc89f-5a23-4e62-b4da-04fc29b4dd26"); i++)
            {
                app.Do("wait 0.2");
            }
            return app;
        }

        static string Tips()
        {
            string tips = string.Empty;
            // Each stored message of the group adds its contents and a newline, so n tips give n
            // newlines.
            new SELBENOR.BLL.ConversationMessage(101).Query("SELECT * FROM ConversationMessage WHERE Relation_GUID=?", Group).ForEach(m => tips += m.Contents + "\n");
            return tips;
        }

        /// <summary>
        /// Builds a group push sent as user 102 about the fixed group, with the given items as its
        /// data array.
        /// </summary>
        static string GroupOp(string op, string data) => "{\"user_guid\":102,\"operate\":\"" + op + "\",\"group_guid\":\"" + Group + "\",\"data\":[" + data + "]}";

        /// <summary>
        /// Builds a chat message from user 102 with the given message type, relation and contents.
        /// </summary>
        static string LinaSays(int type, string relation, string contents) => "{\"user_guid\":102,\"operate\":\"sendmessage\",\"messagetype\":" + type + ",\"data\":{\"relation_guid\":\"" + relation + "\",\"contents\":\"" + contents + "\"}}";

        [Fact]
        public void GroupPushesListGroupsAndStoreTips()
        {
            using (var app = Online())
            {
                app.Send("{\"user_guid\":102,\"operate\":\"groupcreate\",\"data\":{\"group_name\":\"项目组\",\"users\":[101]}}");
                Assert.Contains("\"项目组\"", app.Until(s => s.Contains("\"项目组\"")));
                // Each push fetches the group as it is then, so the next change waits for its tip.
                string[] pushes = { GroupOp("groupuserdel", "{\"groupperson_guid\":\"10ecf7b6-e8d5-460f-89d9-43fdb8526101\"}"), GroupOp("groupuseradd", "{\"user_guid\":103}"), GroupOp("groupuserdel", "{\"groupperson_guid\":\"b2ad088c-8d0e-45a3-96d5-4ccb59581d69\"}") };
                for (int i = 0; i < pushes.Length; i++)
                {
                    app.Send(pushes[i]);
                    // Waits for each push's tip before sending the next: after the first push,
                    // "tip\n" splits into 2 pieces, which is more than i + 1 = 1.
                    app.Until(s => Tips().Split('\n').Length > i + 1);
                }
                // The third removal takes out this user, after which the group leaves the main
                // list.
                Assert.Equal("\"李娜\" 已将 \"王芳\" 移除群\n\"李娜\" 邀请 \"王芳\" 加入到群聊\n你被 \"李娜\" 移除群聊\n", Tips());
                Assert.DoesNotContain("\"市场部\"", app.Until(s => !s.Contains("\"市场部\"")));
                // With a bad token, fetching the new group fails and the app shows a toast
                // instead.
                DataSouse.Token = "expired";
                app.Send("{\"user_guid\":102,\"operate\":\"groupcreate\",\"data\":{\"users\":[101]}}");
                Assert.Contains("toast: 网络故障，群更新失败", app.Until(s => s.Contains("toast:")));
            }
        }

        [Fact]
        public void DelConversationRemovesRows()
        {
            using (var app = Online())
            {
                app.Send("{\"user_guid\":101,\"operate\":\"delconversation\",\"messagetype\":2,\"relation_guid\":\"" + AppSession.Visitor + "\"}");
                app.Send("{\"user_guid\":101,\"operate\":\"delconversation\",\"messagetype\":0,\"relation_guid\":\"" + Lina + "\"}");
                // One push removes a visitor conversation (type 2) and the other a friend
                // conversation (type 0); the group row stays.
                string main = app.Until(s => !s.Contains("\"访客 刘先生\"") && !s.Contains("\"李娜\""));
                Assert.DoesNotContain("\"访客 刘先生\"", main);
                Assert.DoesNotContain("\"李娜\"", main);
                Assert.Contains("\"市场部\"", main);
            }
        }

        [Fact]
        public void WarnStopsAndResumesNotifications()
        {
            using (var app = Online())
            {
                // Each pass sends warn, a message, warn again and another message. The first warn
                // mutes and the second unmutes, so only the second message notifies. For a group,
                // warn names a group-person GUID while the message names the group.
                foreach (var (type, warn, relation, title) in new[] { (0, Lina, Lina, "李娜"), (1, "b2ad088c-8d0e-45a3-96d5-4ccb59581d69", Group, "市场部") })
                {
                    app.Send("{\"user_guid\":101,\"operate\":\"warn\",\"messagetype\":" + type + ",\"relation_guid\":\"" + warn + "\"}");
                    app.Send(LinaSays(type, relation, "静音"));
                    app.Send("{\"user_guid\":101,\"operate\":\"warn\",\"messagetype\":" + type + ",\"relation_guid\":\"" + warn + "\"}");
                    app.Send(LinaSays(type, relation, "响铃"));
                    string main = app.Until(s => s.Contains(title + " | 响铃"));
                    Assert.DoesNotContain(title + " | 静音", main);
                    Assert.Contains(title + " | 响铃", main);
                }
            }
        }

        [Fact]
        public void ExitOnOtherDeviceQuitsToLoginWithoutReconnect()
        {
            using (var app = Online())
            using (var other = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // A second connection on port 10001 says conn as the same user, as another device
                // would.
                other.Connect("127.0.0.1", 10001);
                other.Send(Encoding.UTF8.GetBytes("{\"user_guid\":101,\"operate\":\"conn\"}"));
                byte[] buffer = new byte[1024];
                Assert.Contains("\"conn\"", Encoding.UTF8.GetString(buffer, 0, other.Receive(buffer)));
                string login = app.Until(s => s.Contains("toast:"));
                Assert.Contains("== LoginActivity", login);
                Assert.Contains("toast: 账号在其他设备登录", login);
                // The app leaves for the login screen and shows no notification 1100.
                Assert.DoesNotContain("notification 1100", login);
                // Were the first device to reconnect, the service would send this one exit.
                app.Do("wait 3");
                other.ReceiveTimeout = 500;
                Assert.Throws<SocketException>(() => other.Receive(buffer));
            }
        }

        [Fact]
        public void ReconnectsAfterServiceRestart()
        {
            using (var app = Online())
            {
                app.Server.Stop();
                ChatServer server = null;
                try
                {
                    // Once the first retry is due, no title claims the link while it is down.
                    app.Until(s => s.Contains("\"等待重连\""));
                    for (int i = 0; i < 4; i++)
                    {
                        // While the service is down, the title moves only between the waiting and
                        // connecting labels.
                        Assert.Matches("textViewTitle TextView \"(等待重连|正在连接)\"", app.Do("wait 0.7"));
                    }
                    // A fresh service is started, and the app must find it through its own
                    // retries.
                    server = ChatServer.Start();
                    Assert.Contains("textViewTitle TextView \"小蜜蜂数字渔塘\"", app.Until(s => s.Contains("\"小蜜蜂数字渔塘\"")));
                    // Handle injects a visitor message into the new service; its arrival in the
                    // app shows the link is back.
                    server.Handle("{\"user_guid\":\"" + AppSession.Visitor + "\",\"operate\":\"sendmessage\",\"messagetype\":2,\"data\":{\"relation_guid\":\"" + AppSession.Visitor + "\",\"contents\":\"又在线了\"}}");
                    Assert.Contains("访客 刘先生 | 又在线了", app.Until(s => s.Contains("又在线了")));
                }
                finally
                {
                    // Closed first, or the app's reconnect loop would outlive this session.
                    DataSouse.socketClose = true;
                    server?.Stop();
                }
            }
        }

        [Fact]
        public void FailureReplyShowsMsgInTitle()
        {
            using (var app = Online())
            {
                // A random relation GUID names no conversation, so the service answers with a
                // failure whose message shows in the title.
                DataSouse.SendMessage(101, 2, Guid.NewGuid().ToString(), "你好");
                Assert.Contains("textViewTitle TextView \"会话不存在或无权发送\"", app.Until(s => s.Contains("会话不存在")));
            }
        }
    }
}
