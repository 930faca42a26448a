/*
 * Lets the user edit their CnName. OnStart fills the text field from the JSON in
 * DataSouse.DictUserInfomation, and the save button sends an updated copy through
 * IRead.OperateUserInfomation. Only a reply whose "state" is true writes the copy back to
 * DataSouse.DictUserInfomation and closes the page. A null reply or a false state passes an error
 * text to the IEHander with Arg1 set to 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using FFImageLoading;


using SELBENOR.Comm;
using SELBENOR.Controller;
using SELBENOR.Data;
using SELBENOR.Model;


namespace DaltaVo {
	[Activity(Label = "EditCnNameActivity", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
	public class EditCnNameActivity : BaseActivity {
		/// <summary>
		/// Kept as a field because OnStart refills it after OnCreate and again each time the page
		/// becomes visible.
		/// </summary>
		private TextView editTextEditCnName;
		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
			this.SetContentView(Resource.Layout.activity_edit_cnname);
			ImageButton imageButtonToLast = this.FindViewById<ImageButton>(Resource.Id.imageButtonToLast);
			imageButtonToLast.Click += delegate {
				this.Finish();
			};
			this.editTextEditCnName = this.FindViewById<TextView>(Resource.Id.editTextEditCnName);
			var handler = new IEHander(this);
			Button buttonSaveEditCnName = this.FindViewById<Button>(Resource.Id.submit);
			buttonSaveEditCnName.Click += async delegate {
				string CnName = this.editTextEditCnName.Text.Trim();

				// The check uses the trimmed text, so whitespace-only input saves nothing.
				if (CnName != "") {
					SELBENOR.Model.UserInfomation Mm_UserInfomation = JsonConvert.DeserializeObject<SELBENOR.Model.UserInfomation>(DataSouse.DictUserInfomation);
					Mm_UserInfomation.CnName = CnName;
					// Name is recomputed from the edited object: a non-empty NickName takes
					// priority, and otherwise the new CnName is used.
					if (Mm_UserInfomation.NickName != string.Empty) {
						Mm_UserInfomation.Name = Mm_UserInfomation.NickName;
					} else if (Mm_UserInfomation.CnName != string.Empty) {
						Mm_UserInfomation.Name = Mm_UserInfomation.CnName;
					} else {
						Mm_UserInfomation.Name = Mm_UserInfomation.UserNo;
					}

					string Result = await IRead.OperateUserInfomation(DataSouse.Token, ISerialization.JObjectUserInfomationToLower(Mm_UserInfomation).ToString());
					
					if (Result == null) {
						handler.SendMessage(new Message {
							Arg1 = 1,
							Obj = "网络异常，稍后重试"
						});
					} else {

						JObject jsonResult = JObject.Parse(Result);
						// On failure the stored user data is left unchanged and the page stays
						// open, so the user can retry.
						if (!System.Convert.ToBoolean(jsonResult["state"])) {
							handler.SendMessage(new Message {
								Arg1 = 1,
								Obj = jsonResult["msg"].ToString()
							});
						} else {
							//修改内存对象
							DataSouse.DictUserInfomation = JsonConvert.SerializeObject( Mm_UserInfomation);
							this.Finish();
						}
					}
				} else {
					// Closes the page without sending any request.
					this.Finish();
				}
			};
		}
		protected override void OnStart() {
			base.OnStart();
			SELBENOR.Model.UserInfomation userInfomation = JsonConvert.DeserializeObject<SELBENOR.Model.UserInfomation>(DataSouse.DictUserInfomation);
			this.editTextEditCnName.Text = userInfomation.CnName;
		}
	}
}
