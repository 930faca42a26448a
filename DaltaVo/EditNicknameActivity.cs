/*
 * Changes the nickname in the cached profile and derives Name from it before saving. OnStart fills
 * the field from DataSouse.DictUserInfomation. Confirming edits a fresh copy and posts the whole
 * record with lowercase keys. Errors go to the handler tagged Arg1 3. On success the cache is
 * replaced and the screen closes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

using SELBENOR.Comm;
using SELBENOR.Controller;
using SELBENOR.Data;

namespace DaltaVo {
	/// <summary>
	/// Edits the NickName field of the cached user JSON, then posts the whole record to the server.
	/// </summary>
	[Activity(Label = "EditNicknameActivity", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
	public class EditNicknameActivity : BaseActivity {
		private TextView editTextEditNickname;
		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
			this.SetContentView(Resource.Layout.activity_edit_nickname);
			ImageButton imageButtonToLast = this.FindViewById<ImageButton>(Resource.Id.imageButtonToLast);
			imageButtonToLast.Click += delegate {
				this.Finish();
			};
			this.editTextEditNickname = this.FindViewById<TextView>(Resource.Id.editTextEditNickname);
			var handler = new IEHander(this);
			Button buttonSaveEditNickname = this.FindViewById<Button>(Resource.Id.submit);
			buttonSaveEditNickname.Click += async delegate {
				// Input is trimmed, so text made only of spaces closes the screen without saving.
				string NickName = this.editTextEditNickname.Text.Trim();
				if (NickName != "") {
					// A fresh copy is deserialised here, so a failed request leaves the cached
					// profile as it was.
					SELBENOR.Model.UserInfomation Mm_UserInfomation = JsonConvert.DeserializeObject<SELBENOR.Model.UserInfomation>(DataSouse.DictUserInfomation);
					Mm_UserInfomation.NickName = NickName;
					// Name is recomputed on every save: NickName wins, then CnName, then UserNo.
					if (Mm_UserInfomation.NickName != string.Empty) {
						Mm_UserInfomation.Name = Mm_UserInfomation.NickName;
					} else if (Mm_UserInfomation.CnName != string.Empty) {
						Mm_UserInfomation.Name = Mm_UserInfomation.CnName;
					} else {
						Mm_UserInfomation.Name = Mm_UserInfomation.UserNo;
					}
					// The record sent has lowercase property names, with nulls sent as empty
					// strings.
					string Result = await IRead.OperateUserInfomation(DataSouse.Token, ISerialization.JObjectUserInfomationToLower(Mm_UserInfomation).ToString());
					if (Result == null) {
						// Arg1 3 tags the message as coming from this screen; a null result is
						// reported as a network problem.
						handler.SendMessage(new Message {
							Arg1 = 3,
							Obj = "网络异常，稍后重试"
						});
					} else {
						JObject jsonResult = JObject.Parse(Result);
						// A false state sends the server's msg text to the handler, and the screen
						// stays open for another try.
						if (!System.Convert.ToBoolean(jsonResult["state"])) {
							handler.SendMessage(new Message {
								Arg1 = 3,
								Obj = jsonResult["msg"].ToString()
							});
						} else {
							//修改内存对象
							DataSouse.DictUserInfomation = JsonConvert.SerializeObject(Mm_UserInfomation);
							// The screen closes only after the cache has been written.
							this.Finish();
						}
					}
				} else {
					this.Finish();
				}
			};
		}
		protected override void OnStart() {
			base.OnStart();
			SELBENOR.Model.UserInfomation userInfomation = JsonConvert.DeserializeObject<SELBENOR.Model.UserInfomation>(DataSouse.DictUserInfomation);
			// The field is reloaded from the cache on every start.
			this.editTextEditNickname.Text = userInfomation.NickName;
		}
	}
}
