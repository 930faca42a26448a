/*
 * Logs a user in. It gets a token, then fetches the openid, profile, friends, groups and visitors
 * in parallel. These are stored in DataSouse and the account is saved locally. Then ISocketService
 * starts and MainActivity opens. A failure at any step shows a toast and leaves this screen open.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using SELBENOR.Comm;
using SELBENOR.Controller;
using SELBENOR.DAL;
using SELBENOR.Data;
using Newtonsoft.Json.Linq;

namespace DaltaVo
{
    /// <summary>
    /// 登录：取令牌和全部资料，保存账号，启动消息服务后进入主界面
    /// </summary>
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    public class LoginActivity : BaseActivity
    {
        EditText editTextUserNo;
        EditText editTextPassword;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_login);
            editTextUserNo = FindViewById<EditText>(Resource.Id.editTextUserNo);
            editTextPassword = FindViewById<EditText>(Resource.Id.editTextPassword);

            // 最近登录的账号
            SELBENOR.Model.AllUser lastUser = new SELBENOR.BLL.AllUser().Table().FirstOrDefault();
            // The fields are prefilled from the first row the saved-account table returns, if
            // there is one.
            if (lastUser != null)
            {
                editTextUserNo.Text = lastUser.UserNo;
                editTextPassword.Text = lastUser.Password;
            }

            Button buttonLogin = FindViewById<Button>(Resource.Id.buttonLogin);
            buttonLogin.Click += async (o, e) =>
            {
                // The account is trimmed, but the password is passed as typed.
                await LoginAsync(editTextUserNo.Text.Trim(), editTextPassword.Text);
            };
        }

        private async Task LoginAsync(string userNo, string password)
        {
            // Because the password is not trimmed, a password made only of spaces passes this
            // check.
            if (userNo == string.Empty || password == string.Empty)
            {
                Toast.MakeText(this, "请输入账号和密码", ToastLength.Short).Show();
                return;
            }
            string result = await IRead.TokenLogin(userNo, password);
            // A null result is treated as a network failure.
            if (result == null)
            {
                Toast.MakeText(this, "网络异常", ToastLength.Short).Show();
                return;
            }
            JObject jsonResult = JObject.Parse(result);
            if (!Convert.ToBoolean(jsonResult["state"]))
            {
                Toast.MakeText(this, jsonResult["msg"].ToString(), ToastLength.Short).Show();
                return;
            }
            string token = jsonResult["token"].ToString();
            // The five requests run concurrently, and results keep argument order: 0 openid, 1
            // profile, 2 friends, 3 groups, 4 visitors.
            string[] results = await Task.WhenAll(IRead.Openid(token), IRead.GetUserInfomation(token), IRead.GetFriend(token, string.Empty), IRead.GetGroup(token, string.Empty), IRead.GetTemp(token, string.Empty));
            // A single null aborts before anything is written to DataSouse, so the earlier state
            // is kept.
            if (results.Contains(null))
            {
                Toast.MakeText(this, "网络异常", ToastLength.Short).Show();
                return;
            }
            DataSouse.Token = token;
            DataSouse.DictOpenid = results[0];
            DataSouse.DictUserInfomation = results[1];
            // The data field of each list reply is converted to JSON array text, so a single
            // object or null still gives an array.
            DataSouse.ListFriend = ISerialization.ListFriend(JObject.Parse(results[2])["data"]);
            DataSouse.ListGroup = ISerialization.ListGroup(JObject.Parse(results[3])["data"]);
            DataSouse.ListTemp = ISerialization.ListTemp(JObject.Parse(results[4])["data"]);

            SELBENOR.BLL.AllUser bll = new SELBENOR.BLL.AllUser();
            bool exists = bll.Exists(souse.Uid);
            // The local account row is inserted or updated, keyed by souse.Uid; CreateTime is set
            // only on a new row.
            SELBENOR.Model.AllUser mm_AllUser = exists ? bll.GetModel(souse.Uid) : new SELBENOR.Model.AllUser { AllUser_GUID = souse.Uid, CreateTime = DateTime.Now };
            mm_AllUser.Member_GUID = souse.Cid;
            mm_AllUser.UserNo = userNo;
            mm_AllUser.Password = password;
            // The photo comes from the lowercase photosrc key of the profile read through souse.
            mm_AllUser.PhotoSrc = souse.JObjectUserInfomation["photosrc"].ToString();
            mm_AllUser.UpdateTime = DateTime.Now;
            if (exists)
            {
                bll.Update(mm_AllUser);
            }
            else
            {
                bll.Insert(mm_AllUser);
            }
            new ICreateUser(souse.Uid).AddAll();

            // The flag is cleared before the service starts; MainActivity.Quit sets it back to
            // true.
            DataSouse.socketClose = false;
            StartService(new Intent(this, typeof(ISocketService)));
            StartActivity(new Intent(this, typeof(MainActivity)));
            // Finishing the login screen keeps Back from returning to it.
            Finish();
        }
    }
}
