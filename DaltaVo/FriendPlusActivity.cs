/*
 * Lets the user add a sub-account, given as an email address or a mobile number, after checking a
 * verification code sent to it. Typing in the account field enables the send-code button only when
 * the text matches one of two patterns. Sending stores the server's value in CerCode and runs a
 * 60-second countdown on the button. Adding repeats the pattern check, compares an MD5 of account
 * plus typed code with CerCode, calls the server, and on success pushes an addchildaccount message
 * over the socket. Both buttons are disabled while their request runs and are re-enabled on every
 * outcome.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using SELBENOR.Comm;
using SELBENOR.Controller;
using SELBENOR.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DaltaVo
{
    [Activity(Label = "FriendPlusActivity", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    public class FriendPlusActivity : BaseActivity
    {
        EditText editTextSubAccount;
        EditText editTextVerificationCode;
        Button buttonSendVerificationCode;
        Button buttonAddSubAccount;
        /// <summary>
        /// Value returned by a successful send-code request. It stays empty until such a send, a
        /// later send overwrites it, and the add handler compares against it locally instead of
        /// asking the server.
        /// </summary>
        string CerCode = string.Empty;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials needs this call with the activity before its APIs are used from
            // this screen.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.activity_friend_plus);
            ImageButton buttonBack = FindViewById<ImageButton>(Resource.Id.buttonLoginBack);
            buttonBack.Click += (o, e) => Finish();




            editTextSubAccount = FindViewById<EditText>(Resource.Id.editTextSubAccount);
            editTextVerificationCode = FindViewById<EditText>(Resource.Id.editTextVerificationCode);
            buttonSendVerificationCode = FindViewById<Button>(Resource.Id.buttonSendVerificationCode);
            editTextSubAccount.TextChanged += (o, e) =>
            {
                string account = editTextSubAccount.Text.Trim();
                // Accepts an email-like string or, through the second pattern, exactly eleven
                // digits whose first digit is 1. The add handler repeats both tests, so a change
                // to one pattern must be made in both places.
                Regex reg = new Regex(@"^[\w-._]+@[\w-]+\.[\w|\.]+$");
                if (reg.Match(account).Success || Regex.IsMatch(account, @"^[1]{1}[0-9]{10}$"))
                {
                    buttonSendVerificationCode.Enabled = true;
                    buttonSendVerificationCode.SetTextColor(Color.ParseColor("#ff6700"));
                }
                else
                {
                    buttonSendVerificationCode.Enabled = false;
                    buttonSendVerificationCode.SetTextColor(Color.ParseColor("#999999"));
                }
            };
            // Disabled before the await so a second tap cannot start another request.
            // SendCodeAsync re-enables it after a failure or when the countdown ends.
            buttonSendVerificationCode.Click += async (o, e) => {
                buttonSendVerificationCode.Enabled = false;
                buttonSendVerificationCode.SetTextColor(Color.ParseColor("#999999"));
                await SendCodeAsync(editTextSubAccount.Text.Trim());
            };
            buttonAddSubAccount = FindViewById<Button>(Resource.Id.buttonAddSubAccount);
            buttonAddSubAccount.Click += async (o, e) =>
            {
                editTextSubAccount.ClearFocus();
                editTextVerificationCode.ClearFocus();
                string userno = editTextSubAccount.Text.Trim();
                string code = editTextVerificationCode.Text.Trim();
                Regex reg = new Regex(@"^[\w-._]+@[\w-]+\.[\w|\.]+$");
                if (!(reg.Match(userno).Success || Regex.IsMatch(userno, @"^[1]{1}[0-9]{10}$")))
                {
                    Toast toast = Toast.MakeText(this, "子账号只能是手机或邮箱", ToastLength.Long);
                    toast.Show();
                    return;
                }
                // The add is accepted only when CerCode equals the MD5 of the trimmed account
                // followed by the typed code. Editing the account after sending therefore makes
                // the check fail, and lowercasing both sides makes hex case irrelevant.
                if (IEncrypt.Md5(userno + code).ToLower() != CerCode.ToLower())
                {
                    Toast toast = Toast.MakeText(this, "验证码错误", ToastLength.Long);
                    toast.Show();
                    return;
                }
                // The grey styling marks the button busy. AddChildAccountAsync restores the
                // white-on-orange look on every outcome.
                buttonAddSubAccount.Enabled = false;
                buttonAddSubAccount.SetTextColor(Color.ParseColor("#333333"));
                buttonAddSubAccount.SetBackgroundColor(Color.ParseColor("#f5f5f5"));
                await AddChildAccountAsync(userno);
            };
            // Hides the soft keyboard when either field loses focus. Tapping the grid clears focus
            // from both fields, so tapping outside them closes the keyboard.
            editTextSubAccount.FocusChange += (o, e) =>
            {
                TextView textView = (TextView)o;
                if (!textView.HasFocus)
                {
                    IMM.Close(this);
                }
            };
            editTextVerificationCode.FocusChange += (o, e) =>
            {
                TextView textView = (TextView)o;
                if (!textView.HasFocus)
                {
                    IMM.Close(this);
                }
            };
            GridLayout friendPlusGridLayout = FindViewById<GridLayout>(Resource.Id.friendPlusGridLayout);
            friendPlusGridLayout.Click += (o, e) =>
            {
                editTextSubAccount.ClearFocus();
                editTextVerificationCode.ClearFocus();
            };
        }

        /// <summary>
        /// A null result is treated as a network failure, and a false state shows the server's msg;
        /// both cases re-enable the button. On success the loop counts j from 60 down to 0: values
        /// 60 to 1 set the countdown text, j = 0 re-enables the button and restores its label, and
        /// j then becomes -1, which stops the loop after about 61 seconds.
        /// </summary>
        private async Task SendCodeAsync(string userno)
        {
            string result = await IRead.SendCodeAsync(userno);
            if (result == null)
            {
                RunOnUiThread(() =>
                {
                    buttonSendVerificationCode.Enabled = true;
                    buttonSendVerificationCode.SetTextColor(Color.ParseColor("#ff6700"));
                    Toast toast = Toast.MakeText(this, "网络异常", ToastLength.Long);
                    toast.Show();
                });
                return;
            }
            JObject JObjectResult = JObject.Parse(result);
            if (!Convert.ToBoolean(JObjectResult["state"]))
            {
                buttonSendVerificationCode.Enabled = true;
                buttonSendVerificationCode.SetTextColor(Color.ParseColor("#ff6700"));
                Toast toast = Toast.MakeText(this, JObjectResult["msg"].ToString(), ToastLength.Long);
                toast.Show();
                return;
            }
            // The add button checks the typed code against this value.
            CerCode = JObjectResult["code"].ToString();
            int j = 60;
            do
            {
                if (j > 0)
                {
                    /*设置获取验证码按钮的文字为“倒计时:60秒”、“倒计时:59秒”、……、“倒计时:1秒”。*/
                    RunOnUiThread(() => 
                    {
                        buttonSendVerificationCode.Text = "倒计时:" + j + "秒";
                    });
                }
                else
                {
                    buttonSendVerificationCode.Enabled = true;
                    buttonSendVerificationCode.SetTextColor(Color.ParseColor("#ff6700"));                  
                    buttonSendVerificationCode.Text = "获取验证码";
                }
                j--;
                await Task.Delay(1000);
            } while (j >= 0);
        }

        /// <summary>
        /// Sends the add request with the current token. A null result means a network failure, a
        /// false state shows msg, and success clears both fields; the button is restored in all
        /// three cases. After success, the response's target_guid goes out over the socket as an
        /// addchildaccount message together with souse.Uid.
        /// </summary>
        private async Task AddChildAccountAsync(string userno)
        {
            string result = await IRead.AddChildAccount(DataSouse.Token, userno);
            if (result == null)
            {
                RunOnUiThread(() =>
                {
                    buttonAddSubAccount.Enabled = true;
                    buttonAddSubAccount.SetTextColor(Color.ParseColor("#ffffff"));
                    buttonAddSubAccount.SetBackgroundColor(Color.ParseColor("#ff6700"));
                    Toast toast = Toast.MakeText(this, "网络异常", ToastLength.Long);
                    toast.Show();
                });
                return;
            }
            JObject JObjectResult = JObject.Parse(result);
            if (!Convert.ToBoolean(JObjectResult["state"]))
            {
                RunOnUiThread(() =>
                {
                    buttonAddSubAccount.Enabled = true;
                    buttonAddSubAccount.SetTextColor(Color.ParseColor("#ffffff"));
                    buttonAddSubAccount.SetBackgroundColor(Color.ParseColor("#ff6700"));
                    Toast toast = Toast.MakeText(this, JObjectResult["msg"].ToString(), ToastLength.Long);
                    toast.Show();
                });
                return;
            }
            RunOnUiThread(() =>
            {
                editTextSubAccount.Text = string.Empty;
                editTextVerificationCode.Text = string.Empty;
                buttonAddSubAccount.Enabled = true;
                buttonAddSubAccount.SetTextColor(Color.ParseColor("#ffffff"));
                buttonAddSubAccount.SetBackgroundColor(Color.ParseColor("#ff6700"));
                Toast toast = Toast.MakeText(this, "添加成功", ToastLength.Long);
                toast.Show();
            });
            /*消息接口 - 添加子账号推送*/
            SELBENOR.Controller.DataSouse.SocketSend(new JObject
            {
                ["operate"] = "addchildaccount",
                ["messagetype"] = 0,
                ["equipment"] = 2,
                ["target_guid"] = Convert.ToInt32(JObjectResult["target_guid"]),
                ["user_guid"] = souse.Uid,
                ["from"] = "client"
            });
        }
    }
}
