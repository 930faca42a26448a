/*
 * Drives the app on the phone host through AppSession, which starts the chat service in-process
 * and logs in, then checks what the screen and toasts print after each command. One test walks the
 * sub-account form from a rejected number through a wrong code to a duplicate add; the other calls
 * the workbench's script bridge to open a page, then to fail on an unknown activity.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using SELBENOR.Controller;
using Xunit;

namespace DaltaVo.Tests
{
    public class FriendPlusTests
    {
        [Fact]
        public void AddSubAccountWithCode()
        {
            // Console.Out is swapped before the session starts so that the verification code the
            // service prints while the app runs can be read from printed; the finally restores it
            // even when an assertion fails.
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                using (var app = new AppSession())
                {
                    // A seven-digit number is neither a phone number nor an email, so the
                    // send-code button stays disabled and adding is refused with a toast.
                    string screen = app.Do("tap imageButtonFriendPlus", "type editTextSubAccount 1380013");
                    Assert.Contains("buttonSendVerificationCode Button \"获取验证码\" enabled=false", screen);
                    Assert.Contains("toast: 子账号只能是手机或邮箱", app.Do("tap buttonAddSubAccount"));
                    // With an eleven-digit number the button works; once a code is sent it shows a
                    // countdown and stays disabled, which the next assertion checks in the screen
                    // text.
                    app.Do("type editTextSubAccount 13800138000", "tap buttonSendVerificationCode");
                    string wrong = app.Do("type editTextVerificationCode 000000", "tap buttonAddSubAccount");
                    Assert.Matches("倒计时:\\d+秒\" enabled=false", wrong);
                    Assert.Contains("toast: 验证码错误", wrong);
                    // the service prints the code, the SMS gateway's part
                    string code = Regex.Match(printed.ToString(), "验证码 13800138000: (\\d+)").Groups[1].Value;
                    // The code read from the service's output adds the account and clears the
                    // input; typing the same number and code again is refused because the account
                    // now exists.
                    string added = app.Do("type editTextVerificationCode " + code, "tap buttonAddSubAccount");
                    Assert.Contains("toast: 添加成功", added);
                    Assert.Contains("editTextSubAccount EditText \"\"", added);
                    Assert.Contains("toast: 账号已存在", app.Do("type editTextSubAccount 13800138000", "type editTextVerificationCode " + code, "tap buttonAddSubAccount"));
                    // the service's push for the socket's addchildaccount adds the new friend (no conversation yet, so not listed)
                    Assert.Contains("\"UserNo\":\"13800138000\"", DataSouse.ListFriend);
                }
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void WorkbenchScriptOpensPage()
        {
            using (var app = new AppSession())
            {
                // The js arguments are the activity name, the page title, the URL and its extra
                // query; the opened URL gets appkey and the session token first and the extra
                // query last, so id=7 ends the string checked below.
                string page = app.Do("js JQInterface OpenUrl BrowserOpenActivity 报表 https://api.chatservice.example/report id=7");
                Assert.Contains("js returned: true", page);
                Assert.Contains("== BrowserOpenActivity", page);
                Assert.Contains("TextViewT1 TextView \"报表\"", page);
                Assert.Contains("url=https://api.chatservice.example/report?appkey=YOUR_APP_KEY&token=" + DataSouse.Token + "&id=7", page);
                Assert.Contains("== MainActivity", app.Do("back"));
                // An activity name that does not exist makes the call return false and show a
                // toast instead of navigating.
                string none = app.Do("js JQInterface OpenUrl NoSuchActivity t https://x.example a=1");
                Assert.Contains("js returned: false", none);
                Assert.Contains("toast: Activity not exist or interface not found", none);
            }
        }
    }
}
