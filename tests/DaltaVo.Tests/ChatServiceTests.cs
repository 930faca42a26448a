/*
 * Exercises the chat service through the app's own HTTP client calls, without the phone: each test
 * logs in for a token, calls one or more IRead methods and parses the JSON text they return. xUnit
 * creates a new instance of the class for every test, so the constructor starts a fresh ChatServer
 * before each test and Dispose stops it afterwards. The helpers chain: Login reads the token field
 * through J, and Info turns the profile text into the app's UserInfomation model.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ChatService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SELBENOR.Comm;
using SELBENOR.Data;
using SELBENOR.Model;
using Xunit;

namespace DaltaVo.Tests
{
    /// <summary>The chat service in-process, reached through the app's own IRead over HTTPS on the phone's network.</summary>
    public class ChatServiceTests : IDisposable
    {
        readonly ChatServer server;

        public ChatServiceTests()
        {
            server = ChatServer.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// Awaits the raw response text and parses it; a body that is not a JSON object makes
        /// JObject.Parse throw, which fails the test.
        /// </summary>
        static async Task<JObject> J(Task<string> call)
        {
            return JObject.Parse(await call);
        }

        /// <summary>
        /// The defaults are the account most tests use; a reply without a token field gives null
        /// here rather than throwing.
        /// </summary>
        static async Task<string> Login(string userno = "zhangwei", string password = "zw123456")
        {
            return (string)(await J(IRead.TokenLogin(userno, password)))["token"];
        }

        static async Task<UserInfomation> Info(string token)
        {
            return JsonConvert.DeserializeObject<UserInfomation>(await IRead.GetUserInfomation(token));
        }

        /// <summary>
        /// A good password yields a token that both openid and getuserinfomation accept; a wrong
        /// one gives state false with a message instead of a token.
        /// </summary>
        [Fact]
        public async Task TokenLoginOpenidUserInfomation()
        {
            string token = await Login();
            JObject openid = await J(IRead.Openid(token));
            Assert.Equal(101, (int)openid["uid"]);
            Assert.Equal(8, (int)openid["cid"]);
            Assert.Equal("张伟", (await Info(token)).CnName);
            JObject wrong = await J(IRead.TokenLogin("zhangwei", "wrong"));
            Assert.False((bool)wrong["state"]);
            Assert.Equal("账号或密码错误", (string)wrong["msg"]);
        }

        /// <summary>
        /// Edits two profile fields on the model read back from the service, sends it with
        /// lower-cased keys through the app's ISerialization helper, then reads the profile again
        /// to see both saved.
        /// </summary>
        [Fact]
        public async Task OperateUserInfomationSavesProfile()
        {
            string token = await Login("lina", "ln123456");
            UserInfomation info = await Info(token);
            info.NickName = "娜娜";
            info.Signature = "新的签名";
            Assert.True((bool)(await J(IRead.OperateUserInfomation(token, ISerialization.JObjectUserInfomationToLower(info).ToString())))["state"]);
            UserInfomation saved = await Info(token);
            Assert.Equal("娜娜", saved.NickName);
            Assert.Equal("新的签名", saved.Signature);
        }

        /// <summary>
        /// Each Update call fetches one relation by GUID for the logged-in user; a friendship
        /// between two other users, or a GUID that matches nothing, comes back as null rather than
        /// as an error.
        /// </summary>
        [Fact]
        public async Task UpdateFriendGroupTempByGuid()
        {
            string token = await Login();
            Assert.Equal(102, (await IRead.UpdateFriendAsync(token, "6f5020ef-36c0-48d8-8031-bf470d95aa10")).AllUser_GUID);
            Assert.Equal("市场部", (await IRead.UpdateGroupAsync(token, "85adf76c-42f8-4289-bf09-dd5f1e581c39")).BaseInfo.Group_Name);
            Assert.Equal("刘先生", (await IRead.UpdateTempAsync(token, "71b0380f-6851-43cb-a551-c6aa5f2e5f3c")).BaseInfo.Name);
            // 2709a4a7-… is the friendship of the other two users.
            Assert.Null(await IRead.UpdateFriendAsync(token, "2709a4a7-69d5-4a26-8f8f-a0448e6f3bd4"));
            Assert.Null(await IRead.UpdateGroupAsync(token, Guid.NewGuid().ToString()));
            Assert.Null(await IRead.UpdateTempAsync(token, Guid.NewGuid().ToString()));
        }

        [Fact]
        public async Task SendCodeThenAddChildAccountOnce()
        {
            // The service prints the verification code to standard output, so Console.Out is
            // swapped for a StringWriter only around the send call and restored in finally, even
            // when the call throws.
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            JObject sent;
            try
            {
                sent = await J(IRead.SendCodeAsync("zhaolei"));
            }
            finally
            {
                Console.SetOut(console);
            }
            // The reply carries the Md5 of the account followed by the code, not the code itself:
            // a printed code 123456 must match Md5("zhaolei123456").
            string code = Regex.Match(printed.ToString(), @"验证码 zhaolei: (\d{6})").Groups[1].Value;
            Assert.Equal(IEncrypt.Md5("zhaolei" + code), (string)sent["code"]);
            string token = await Login();
            // The same child account is added twice: the first add succeeds and the second is
            // refused, so its state is false.
            Assert.True((bool)(await J(IRead.AddChildAccount(token, "zhaolei")))["state"]);
            Assert.False((bool)(await J(IRead.AddChildAccount(token, "zhaolei")))["state"]);
        }
    }
}
