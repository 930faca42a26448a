/*
 * Covers the app from start to main screen: the splash screen, account prefill, login refusals,
 * the conversation list after login, and the history stored from the socket. SaveAccount seeds the
 * shared AllUser table through the callback AppSession takes.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using SELBENOR.Comm;
using Xunit;

namespace DaltaVo.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Creates the shared tables if needed and inserts one saved account with the given
        /// UpdateTime.
        /// </summary>
        static void SaveAccount(int uid, string userNo, DateTime updateTime)
        {
            new SELBENOR.DAL.ICreateComm().AddAll();
            new SELBENOR.BLL.AllUser().Insert(new SELBENOR.Model.AllUser { AllUser_GUID = uid, UserNo = userNo, Password = "pw", UpdateTime = updateTime });
        }

        [Fact]
        public void SplashOpensLoginWithNewestAccount()
        {
            // The two saved accounts differ only in UpdateTime, and the login screen must prefill
            // the newer one.
            using (var app = new AppSession(false, () => { SaveAccount(1, "older", DateTime.Now.AddDays(-1)); SaveAccount(2, "newer", DateTime.Now); }))
            {
                Assert.Contains("== SplashActivity", app.Do("screen"));
                string login = app.Until("== LoginActivity");
                Assert.Contains("== LoginActivity", login);
                Assert.Contains("editTextUserNo EditText \"newer\"", login);
            }
        }

        [Fact]
        public void SplashLeftWithBackOpensNothing()
        {
            using (var app = new AppSession(false))
            {
                // Leaving the splash screen with back must stop it from opening login after its
                // delay.
                app.Do("back", "wait 2.5");
                Assert.Contains("== (no screen)", app.Do("screen"));
            }
        }

        [Fact]
        public void LoginRefusesEmptyAndWrongPassword()
        {
            using (var app = new AppSession(false))
            {
                Assert.Contains("toast: 请输入账号和密码", app.Login("zhangwei", ""));
                string wrong = app.Login("zhangwei", "nope");
                Assert.Contains("toast: 账号或密码错误", wrong);
                Assert.Contains("== LoginActivity", wrong);
                // A refused login stores no account row for user 101.
                Assert.False(new SELBENOR.BLL.AllUser().Exists(101));
            }
        }

        [Fact]
        public void LoginShowsConversationList()
        {
            using (var app = new AppSession())
            {
                string main = app.Until("textViewTitle TextView \"小蜜蜂数字渔塘\"");
                Assert.Contains("== MainActivity", main);
                Assert.Contains("textViewTitle TextView \"小蜜蜂数字渔塘\"", main);
                Assert.Contains("notification 1100: 小蜜蜂数字渔塘 | 消息服务运行中", main);
                // Finds each row title's position in the dump; all must be present, in this order
                // from top to bottom.
                int[] rows = new[] { "访客 刘先生", "李娜", "市场部", "访客 赵女士" }.Select(name => main.IndexOf("\"" + name + "\"")).ToArray();
                Assert.All(rows, index => Assert.True(index > 0));
                Assert.Equal(rows.OrderBy(i => i), rows);
                // A successful login saves the account under its user id.
                Assert.Equal("zhangwei", new SELBENOR.BLL.AllUser().GetModel(101).UserNo);
            }
        }

        [Fact]
        public void SocketStoresHistoryAndSendsReceipt()
        {
            using (var app = new AppSession())
            {
                Assert.Contains("访客 刘先生 | 你好，请问这款产品现在有优惠吗？", app.Until("访客 刘先生 | 你好") + app.Do("wait 0.5"));
                var stored = new SELBENOR.BLL.ConversationMessage(101).GetModel("10bcc89f-5a23-4e62-b4da-04fc29b4dd26");
                Assert.Equal(AppSession.Visitor, stored.Relation_GUID);
                // Another connection of the same user asks for history: nothing is left unreceived.
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.Connect("127.0.0.1", 10001);
                    socket.ReceiveTimeout = 1000;
                    // Two objects go in one send: conn, then a request for friend history.
                    socket.Send(System.Text.Encoding.UTF8.GetBytes("{\"user_guid\":101,\"operate\":\"conn\"}{\"user_guid\":101,\"operate\":\"historymessagefriend\",\"messagetype\":0}"));
                    Assert.Equal("conn", JObject.Parse(IBuffer.Read(socket))["operate"].ToString());
                    // Only the conn reply comes back. With nothing more within the one-second
                    // timeout, the next Read throws.
                    Assert.ThrowsAny<Exception>(() => IBuffer.Read(socket));
                }
            }
        }
    }
}
