/*
 * Changes the email in the cached profile. OnStart fills the field from
 * DataSouse.DictUserInfomation. Confirming deserialises a fresh copy, sets the new email and posts
 * the whole record with lowercase keys through IRead. The cache is replaced and the screen closed
 * only when the server answers with state true. Otherwise the error text goes to the handler
 * tagged Arg1 2.
 */
using Android.App;
using Android.Content.PM;
using SELBENOR.Comm;
using SELBENOR.Controller;
using SELBENOR.Data;
using SELBENOR.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace DaltaVo
{
    /// <summary>
    /// Edits the Email field, like EditTelActivity; an empty value closes without saving.
    /// </summary>
    [Activity(Label = "EditEmailActivity",
        NoHistory = true,
        ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleTop)]
    public class EditEmailActivity : BaseActivity
    {
        private Android.Widget.TextView editTextEditEmail;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.edit_email);

            Android.Widget.ImageButton imageBtnBack = base.FindViewById<Android.Widget.ImageButton>(Resource.Id.imageBtnBack);
            imageBtnBack.Click += (o, e) =>
            {
                this.Finish();
            };
            editTextEditEmail = FindViewById<Android.Widget.TextView>(Resource.Id.editTextEditEmail);

            // Arg1 2 marks the messages sent to the handler as coming from this screen.
            var handler = new IEHander(this);

            Android.Widget.Button buttonConfirm = base.FindViewById<Android.Widget.Button>(Resource.Id.ButtonConfirm);
            buttonConfirm.Click += async (o, e) =>
            {
                // Surrounding spaces are trimmed, so input made only of spaces counts as empty.
                string Email = editTextEditEmail.Text.Trim();
                if (Email != "")
                {
                    // The edit is made on a freshly deserialised copy, so a rejected save leaves
                    // the cached JSON unchanged.
                    UserInfomation Mm_UserInfomation = JsonConvert.DeserializeObject<UserInfomation>(DataSouse.DictUserInfomation);
                    Mm_UserInfomation.Email = Email;

                    var Result = await IRead.OperateUserInfomation(DataSouse.Token, ISerialization.JObjectUserInfomationToLower(Mm_UserInfomation).ToString());
                    // A null result is treated as a network failure.
                    if (Result == null)
                    {
                        handler.SendMessage(new Android.OS.Message { Arg1 = 2, Obj = "网络异常，稍后重试" });
                    }
                    else
                    {
                        JObject jsonResult = JObject.Parse(Result);
                        // When state is false, the server's reason is read from msg.
                        if (Convert.ToBoolean(jsonResult["state"]) == false)
                        {
                            handler.SendMessage(new Android.OS.Message { Arg1 = 2, Obj = jsonResult["msg"].ToString() });
                        }
                        else
                        {
                            // The cache is written only after the server accepts the change, so
                            // screens that read it later see the new email.
                            DataSouse.DictUserInfomation = JsonConvert.SerializeObject(Mm_UserInfomation);
                            this.Finish();
                        }
                    }
                }
                else
                {
                    this.Finish();
                }
            };
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The field is refilled from the cache each time the screen starts, so it shows the
            // saved value every time it becomes visible.
            UserInfomation Mm_UserInfomation = JsonConvert.DeserializeObject<UserInfomation>(DataSouse.DictUserInfomation);
            editTextEditEmail.Text = Mm_UserInfomation.Email;
        }
    }
}
