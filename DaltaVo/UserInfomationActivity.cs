/*
 * Shows the current user's profile and routes each row to its editing page. OnCreate looks up the
 * views once and wires each RelativeLayout row to start the matching edit activity. OnStart reads
 * DataSouse.DictUserInfomation again each time the page becomes visible and fills the views. This
 * activity is not marked NoHistory, so it stays beneath the editors. That lets the OnStart refresh
 * show a value an editor saved, such as the CnName written back by EditCnNameActivity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using FFImageLoading;
using SELBENOR.Controller;

using Newtonsoft.Json;

namespace DaltaVo {
	[Activity(Label = "UserInfomationActivity", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
	public class UserInfomationActivity : BaseActivity {
		/// <summary>
		/// Held as fields so that OnStart, which runs after OnCreate and on every return to the
		/// page, can refill them.
		/// </summary>
		private ImageView imageViewUserInfomationPhoto;
		private TextView textViewUserInfomationNickname;
		private TextView textViewUserInfomationCNName;
		private TextView textViewUserInfomationSex;
		private TextView textViewUserInfomationSignature;
		private TextView textViewUserInfomationTel;
		private TextView textViewUserInfomationEmail;
		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
			this.SetContentView(Resource.Layout.activity_user_infomation);
			ImageButton imageButtonToLast = this.FindViewById<ImageButton>(Resource.Id.imageButtonToLast);
			imageButtonToLast.Click += delegate {
				this.Finish();
			};
			//初始化控件
			this.imageViewUserInfomationPhoto = this.FindViewById<ImageView>(Resource.Id.imageViewUserInfomationPhoto);
			this.textViewUserInfomationNickname = this.FindViewById<TextView>(Resource.Id.textViewUserInfomationNickname);
			this.textViewUserInfomationCNName = this.FindViewById<TextView>(Resource.Id.textViewUserInfomationCNName);
			this.textViewUserInfomationSex = this.FindViewById<TextView>(Resource.Id.textViewUserInfomationSex);
			this.textViewUserInfomationSignature = this.FindViewById<TextView>(Resource.Id.textViewUserInfomationSignature);
			this.textViewUserInfomationTel = this.FindViewById<TextView>(Resource.Id.textViewUserInfomationTel);
			this.textViewUserInfomationEmail = this.FindViewById<TextView>(Resource.Id.textViewUserInfomationEmail);



			//初始化点击事件
			RelativeLayout relativeLayoutUserInfomationPhoto = this.FindViewById<RelativeLayout>(Resource.Id.relativeLayoutUserInfomationPhoto);
			// The intents carry no extras; EditCnNameActivity, for one, reads the user data from
			// DataSouse.DictUserInfomation itself.
			relativeLayoutUserInfomationPhoto.Click += delegate {
				Intent intent = new Intent(Android.App.Application.Context, typeof(EditPhotoActivity));
				this.StartActivity(intent);
			};
			RelativeLayout relativeLayoutUserInfomationNickname = this.FindViewById<RelativeLayout>(Resource.Id.relativeLayoutUserInfomationNickname);
			relativeLayoutUserInfomationNickname.Click += delegate {
				Intent intent = new Intent(Android.App.Application.Context, typeof(EditNicknameActivity));
				this.StartActivity(intent);
			};
			RelativeLayout relativeLayoutUserInfomationCNName = this.FindViewById<RelativeLayout>(Resource.Id.relativeLayoutUserInfomationCNName);
			relativeLayoutUserInfomationCNName.Click += delegate {
				Intent intent = new Intent(Android.App.Application.Context, typeof(EditCnNameActivity));
				this.StartActivity(intent);
			};
			RelativeLayout relativeLayoutUserInfomationSex = this.FindViewById<RelativeLayout>(Resource.Id.relativeLayoutUserInfomationSex);
			relativeLayoutUserInfomationSex.Click += delegate {
				Intent intent = new Intent(Android.App.Application.Context, typeof(EditSexActivity));
				this.StartActivity(intent);
			};
			RelativeLayout relativeLayoutUserInfomationSignature = this.FindViewById<RelativeLayout>(Resource.Id.relativeLayoutUserInfomationSignature);
			relativeLayoutUserInfomationSignature.Click += delegate {
				Intent intent = new Intent(Android.App.Application.Context, typeof(EditSignatureActivity));
				this.StartActivity(intent);
			};
			RelativeLayout relativeLayoutUserInfomationTel = this.FindViewById<RelativeLayout>(Resource.Id.relativeLayoutUserInfomationTel);
			relativeLayoutUserInfomationTel.Click += delegate {
				Intent intent = new Intent(Android.App.Application.Context, typeof(EditTelActivity));
				this.StartActivity(intent);
			};
			RelativeLayout relativeLayoutUserInfomationEmail = this.FindViewById<RelativeLayout>(Resource.Id.relativeLayoutUserInfomationEmail);
			relativeLayoutUserInfomationEmail.Click += delegate {
				Intent intent = new Intent(Android.App.Application.Context, typeof(EditEmailActivity));
				this.StartActivity(intent);
			};
		}
		protected override void OnStart() {
			base.OnStart();
			// The object is rebuilt from the stored JSON on each start rather than cached, so
			// changes saved since the last visit appear.
			SELBENOR.Model.UserInfomation userInfomation = JsonConvert.DeserializeObject<SELBENOR.Model.UserInfomation>(DataSouse.DictUserInfomation);
			// An empty PhotoSrc shows the built-in unknown avatar; otherwise FFImageLoading loads
			// the image from that URL.
			if (userInfomation.PhotoSrc == string.Empty) {
				ImageService.Instance.LoadCompiledResource("@drawable/im_avatar_unknow").Into(this.imageViewUserInfomationPhoto);
			} else {
				ImageService.Instance.LoadUrl(userInfomation.PhotoSrc).Into(this.imageViewUserInfomationPhoto);
			}
			// Empty text fields show a fixed placeholder instead of being left blank.
			this.textViewUserInfomationNickname.Text = userInfomation.NickName == "" ? "未填写" : userInfomation.NickName;
			this.textViewUserInfomationCNName.Text = userInfomation.CnName == "" ? "未填写" : userInfomation.CnName;
			// Sex -1 gives the unknown text, 0 the female text and any other value the male text.
			// So 2 shows as male here, while the Temp detail page shows any value other than 0 or
			// 1 as unknown.
			this.textViewUserInfomationSex.Text = userInfomation.Sex == -1 ? "未知" : userInfomation.Sex == 0 ? "女" : "男";
			this.textViewUserInfomationSignature.Text = userInfomation.Signature == "" ? "未填写" : userInfomation.Signature;
			this.textViewUserInfomationTel.Text = userInfomation.Tel == "" ? "未填写" : userInfomation.Tel;
			this.textViewUserInfomationEmail.Text = userInfomation.Email == "" ? "未填写" : userInfomation.Email;
		}
	}
}
