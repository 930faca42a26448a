/*
 * Lets the user pick a sex with two radio buttons, then saves it to the server and to the cached
 * user record. OnStart checks the button that matches the cached Sex value. The confirm button
 * sends the whole updated record through IRead.OperateUserInfomation. DataSouse.DictUserInfomation
 * is rewritten only after a reply whose state is true, so a failed call leaves the cache
 * unchanged.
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
    /// <summary>
    /// With NoHistory, the activity is dropped from the back stack once the user leaves it.
    /// </summary>
    [Activity(Label = "EditSexActivity",
        NoHistory = true, 
         ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleTop)]
    public class EditSexActivity : BaseActivity
    {

        private Android.Widget.RadioButton radioButtonGirl;
        private Android.Widget.RadioButton radioButtonBoy;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.edit_sex);

            Android.Widget.ImageButton imageBtnBack = base.FindViewById<Android.Widget.ImageButton>(Resource.Id.imageBtnBack);
            imageBtnBack.Click += (o, e) =>
            {
                this.Finish();
            };

            radioButtonGirl = base.FindViewById<Android.Widget.RadioButton>(Resource.Id.radioButtonGirl);
            radioButtonBoy = base.FindViewById<Android.Widget.RadioButton>(Resource.Id.radioButtonBoy);

            var handler = new IEHander(this);
            Android.Widget.Button buttonConfirm = base.FindViewById<Android.Widget.Button>(Resource.Id.ButtonConfirm);
            buttonConfirm.Click += async (o, e) =>
            {

                // If neither button is checked, the screen closes without sending anything.
                if (radioButtonGirl.Checked == true || radioButtonBoy.Checked == true)
                {
                  
                    UserInfomation Mm_UserInfomation = JsonConvert.DeserializeObject<UserInfomation>(DataSouse.DictUserInfomation);
                    // Girl maps to 0 and anything else to 1, the same mapping OnStart reads back.
                    Mm_UserInfomation.Sex = radioButtonGirl.Checked ?0:1;

                    // The response is raw JSON text, and a null response is treated as a network
                    // failure.
                    var Result = await IRead.OperateUserInfomation(DataSouse.Token, ISerialization.JObjectUserInfomationToLower(Mm_UserInfomation).ToString());


                    if (Result == null)
                    {
                        //提示 不用处理
                        handler.SendMessage(new Android.OS.Message { Arg1 = 5, Obj = "网络异常，稍后重试" });

                    }
                    else
                    {
                        JObject jsonResult = JObject.Parse(Result);
                        // When state is false, the server's msg text is passed to the handler with
                        // Arg1 5, and the screen stays open.
                        if (Convert.ToBoolean(jsonResult["state"]) == false)
                        {
                            //提示 不用处理
                            handler.SendMessage(new Android.OS.Message { Arg1 = 5, Obj = jsonResult["msg"].ToString() }
                                );


                        }
                        else
                        {
                            
                              // The cache is written only after the server accepts the change, so
                              // it stays in step with what was saved.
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
            UserInfomation Mm_UserInfomation = JsonConvert.DeserializeObject<UserInfomation>(DataSouse.DictUserInfomation);
            // Sex values other than 0 and 1 leave both buttons unchecked.
            if (Mm_UserInfomation.Sex == 0)
            {

                radioButtonGirl.Checked = true;

            }
            else if (Mm_UserInfomation.Sex == 1)
            {


                radioButtonBoy.Checked = true;
            }
        }

      
    }
}
