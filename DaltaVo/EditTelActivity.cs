/*
 * Edits the phone number in the cached user record and saves it to the server. OnStart fills the
 * field from DataSouse.DictUserInfomation, and the confirm button sends the whole record with the
 * new Tel. The cache is updated and the screen closed only when the reply's state is true. A blank
 * entry closes the screen without sending anything.
 */
using Android.App;
using Android.Content.PM;
using Android.Net;
using SELBENOR.Comm;
using SELBENOR.Controller;
using SELBENOR.Data;
using SELBENOR.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace DaltaVo
{
    [Activity(Label = "EditTelActivity",
        NoHistory = true, 
         ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleTop)]
    public class EditTelActivity : BaseActivity

    {
        private Android.Widget.TextView editTextEditTel;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.edit_tel);


            Android.Widget.ImageButton imageBtnBack = base.FindViewById<Android.Widget.ImageButton>(Resource.Id.imageBtnBack);

            imageBtnBack.Click += (o, e) =>
            {
                this.Finish();

            };
            editTextEditTel= FindViewById<Android.Widget.TextView>(Resource.Id.eidtTextEditTel);

            var handler = new IEHander(this);

            Android.Widget.Button buttonConfirm = base.FindViewById<Android.Widget.Button>(Resource.Id.ButtonConfirm);
            buttonConfirm.Click += async (o, e) =>
            {
                // Trimming first means input of only spaces counts as blank.
                string Tel = editTextEditTel.Text.Trim();

                if (Tel != "")
                {
                    UserInfomation Mm_UserInfomation = JsonConvert.DeserializeObject<UserInfomation>(DataSouse.DictUserInfomation);
                    Mm_UserInfomation.Tel = Tel;

                    // A null response is treated as a network failure, and the handler is sent
                    // Arg1 7 with a fixed message.
                    var Result = await IRead.OperateUserInfomation(DataSouse.Token, ISerialization.JObjectUserInfomationToLower(Mm_UserInfomation).ToString());


                    if (Result == null)
                    {
                        //提示 不用处理
                        handler.SendMessage(new Android.OS.Message { Arg1 = 7, Obj = "网络异常，稍后重试" });

                    }
                    else
                    {
                        JObject jsonResult = JObject.Parse(Result);
                        // When state is false, the server's msg text is shown through the handler,
                        // and the screen stays open for another attempt.
                        if (Convert.ToBoolean(jsonResult["state"]) == false)
                        {
                            //提示 不用处理
                            handler.SendMessage(new Android.OS.Message
                            {
                                Arg1 = 7,
                                Obj = jsonResult["msg"].ToString()
                            });


                        }
                        else
                        {

                            // The cache is rewritten only after the server accepts the change, so
                            // a failed save leaves the old number cached.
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

        /// <summary>
        /// OnStart runs each time the screen becomes visible, so the field is refilled from the
        /// cache and unsaved edits are replaced.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            UserInfomation Mm_UserInfomation = JsonConvert.DeserializeObject<UserInfomation>(DataSouse.DictUserInfomation);
            editTextEditTel.Text = Mm_UserInfomation.Tel;

        }
    }
}
