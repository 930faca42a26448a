/*
 * Shows the details of one Temp record passed in as JSON text through the intent extra
 * "ModelTemp". The ModelTemp and mm_Temp properties read and deserialize it lazily, and OnCreate,
 * their first caller, fills the avatar, the text fields and the warning toggle from it. Browser,
 * Equipment and System reduce the raw agent string in BaseInfo.UG to short labels. Switching the
 * toggle sends a "warn" message through DataSouse.SocketSend for the record's Temp_GUID and
 * souse.Uid.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using FFImageLoading;
using SELBENOR.Controller;
using SELBENOR.Model;

namespace DaltaVo {
	[Activity(Label = "ConversationDetailTempDetailActivity", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
	public class ConversationDetailTempDetailActivity : BaseActivity {
		private string _ModelTemp = null;
		/// <summary>
		/// Reads the intent extra once and caches it, so later accesses skip the intent lookup.
		/// </summary>
		public string ModelTemp {
			get {
				if (this._ModelTemp == null)
					this._ModelTemp = this.Intent.GetStringExtra("ModelTemp");
				return this._ModelTemp;
			}
		}

		SELBENOR.Model.Temp _mm_Temp = null;
		/// <summary>
		/// Deserialized on first access and cached, so every field below reads the same object.
		/// </summary>
		public SELBENOR.Model.Temp mm_Temp {
			get {
				if (this._mm_Temp == null) {
					this._mm_Temp = JsonConvert.DeserializeObject<SELBENOR.Model.Temp>(this.ModelTemp);
				}
				return this._mm_Temp;
			}
		}

		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_conversation_detail_temp_detail);
			ImageButton imageButtonToLast = this.FindViewById<ImageButton>(Resource.Id.imageButtonToLast);
			imageButtonToLast.Click += delegate {
				Finish();
			};
			ImageView imageViewPhotoTemp = this.FindViewById<ImageView>(Resource.Id.imageViewPhotoTemp);
			// Sex 0 picks the women avatar, 1 the men avatar, and any other value the unknown one;
			// the sex text further down uses the same three-way split.
			if (mm_Temp.BaseInfo.Sex == 0) {
				ImageService.Instance.LoadCompiledResource("@drawable/im_avatar_women").Into(imageViewPhotoTemp);
			} else if (mm_Temp.BaseInfo.Sex == 1) {
				ImageService.Instance.LoadCompiledResource("@drawable/im_avatar_men").Into(imageViewPhotoTemp);
			} else {
				ImageService.Instance.LoadCompiledResource("@drawable/im_avatar_unknow").Into(imageViewPhotoTemp);
			}
			ToggleButton toggleButtonWarnTemp = this.FindViewById<ToggleButton>(Resource.Id.toggleButtonWarnTemp);
			// An empty Config is replaced by "{}", so parsing gives an empty object and the toggle
			// stays unchecked.
			JObject config = JObject.Parse(mm_Temp.Config == "" ? "{}" : mm_Temp.Config);

			// The toggle starts checked only when Config has the key warn_ followed by souse.Uid
			// and that value is non-empty text; with Uid 7, {"warn_7":"1"} checks it and
			// {"warn_7":""} leaves it off.
			if (config.ContainsKey($"warn_{souse.Uid.ToString()}")) {
				if (config[$"warn_{souse.Uid.ToString()}"].ToString() != "") {
					toggleButtonWarnTemp.Checked = true;
				}
			}
			// The handler is attached after the initial Checked value is set, so restoring the
			// saved state sends nothing. The payload is the same whether the toggle is turned on
			// or off and carries no checked value.
			toggleButtonWarnTemp.CheckedChange += delegate (object o, CompoundButton.CheckedChangeEventArgs v) {
				DataSouse.SocketSend(new JObject() {
					{ "operate","warn"},
					{ "relation_guid",mm_Temp.Temp_GUID},
					{ "equipment",2},
					{ "messagetype",2},
					{ "user_guid",souse.Uid},
					{ "from","client"}
				});
			};
			TextView textViewTempDetailName = this.FindViewById<TextView>(Resource.Id.textViewTempDetailName);
			textViewTempDetailName.Text = mm_Temp.BaseInfo.Name;
			TextView textViewTempDetailCreateTime = this.FindViewById<TextView>(Resource.Id.textViewTempDetailCreateTime);
			// Uses a 24-hour clock to the minute, so 2:05 PM shows as 14:05.
			textViewTempDetailCreateTime.Text = mm_Temp.CreateTime.ToString("yyyy-MM-dd HH:mm");
			TextView textViewTempDetailSex = this.FindViewById<TextView>(Resource.Id.textViewTempDetailSex);
			textViewTempDetailSex.Text = mm_Temp.BaseInfo.Sex == 0 ? "女" : mm_Temp.BaseInfo.Sex == 1 ? "男" : "未知";
			TextView textViewTempDetailEmail = this.FindViewById<TextView>(Resource.Id.textViewTempDetailEmail);
			textViewTempDetailEmail.Text = mm_Temp.BaseInfo.Email;
			TextView textViewTempDetailMobile = this.FindViewById<TextView>(Resource.Id.textViewTempDetailMobile);
			textViewTempDetailMobile.Text = mm_Temp.BaseInfo.Tel;
			TextView textViewTempDetailLocal = this.FindViewById<TextView>(Resource.Id.textViewTempDetailLocal);
			// Empty location, IP, page, referrer and location href values show as "-", while email
			// and mobile are shown exactly as stored.
			textViewTempDetailLocal.Text = mm_Temp.BaseInfo.Country_Name == "" ? "-" : mm_Temp.BaseInfo.Country_Name;
			TextView textViewTempDetailIp = this.FindViewById<TextView>(Resource.Id.textViewTempDetailIp);
			textViewTempDetailIp.Text = mm_Temp.BaseInfo.IP == "" ? "-" : mm_Temp.BaseInfo.IP;
			TextView textViewTempDetailWebsite = this.FindViewById<TextView>(Resource.Id.textViewTempDetailWebsite);
			textViewTempDetailWebsite.Text = mm_Temp.BaseInfo.PageName == "" ? "-" : mm_Temp.BaseInfo.PageName;
			TextView textViewTempDetailScreenInfo = this.FindViewById<TextView>(Resource.Id.textViewTempDetailScreenInfo);
			// Height comes first: Screen_Height 1080 and Screen_Width 1920 show as "1080 x 1920".
			textViewTempDetailScreenInfo.Text = $"{mm_Temp.BaseInfo.Screen_Height} x {mm_Temp.BaseInfo.Screen_Width}";
			TextView textViewTempDetailBrowser = this.FindViewById<TextView>(Resource.Id.textViewTempDetailBrowser);
			textViewTempDetailBrowser.Text = this.Browser(mm_Temp.BaseInfo.UG);
			TextView textViewTempDetailEquipment = this.FindViewById<TextView>(Resource.Id.textViewTempDetailEquipment);
			textViewTempDetailEquipment.Text = this.Equipment(mm_Temp.BaseInfo.UG);
			TextView textViewTempDetailSystem = this.FindViewById<TextView>(Resource.Id.textViewTempDetailSystem);
			textViewTempDetailSystem.Text = this.System(mm_Temp.BaseInfo.UG);
			TextView textViewTempDetailRefferer = this.FindViewById<TextView>(Resource.Id.textViewTempDetailRefferer);
			textViewTempDetailRefferer.Text = mm_Temp.BaseInfo.Referrer_Href == "" ? "-" : mm_Temp.BaseInfo.Referrer_Href;
			TextView textViewTempDetailTitle = this.FindViewById<TextView>(Resource.Id.textViewTempDetailTitle);
			textViewTempDetailTitle.Text = mm_Temp.BaseInfo.Location_Href == "" ? "-" : mm_Temp.BaseInfo.Location_Href;

		}
		/// <summary>
		/// The agent is lower-cased first, so the lowercase names match it in any case. The order
		/// matters: Chrome agent strings also contain "safari", so chrome must be checked before
		/// safari.
		/// </summary>
		private string Browser(string ug) {
			ug = ug.ToLower();
			// The first match wins, so an agent holding both "opera" and "chrome" returns chrome,
			// and an agent with none of the five names returns other.
			if (ug.Contains("chrome")) {
				return "chrome";
			} else if (ug.Contains("firefox")) {
				return "firefox";
			} else if (ug.Contains("msie")) {
				return "ie";
			} else if (ug.Contains("opera")) {
				return "opera";
			} else if (ug.Contains("safari")) {
				return "safari";
			} else {
				return "other";
			}
		}
		/// <summary>
		/// Matching here is case-sensitive, unlike in Browser and System. "iPad;" is tested before
		/// the bare "Pad" because an iPad agent also contains "Pad", and any other agent with "Pad"
		/// becomes android pad. An agent with "Android" but with neither "Mobile" nor "Pad" falls
		/// through to pc.
		/// </summary>
		private string Equipment(string ug) {
			if (ug.Contains("iPad;")) {
				return "ipad";
			} else if (ug.Contains("Pad")) {
				return "android pad";
			} else if (ug.Contains("iPhone;")) {
				return "iphone";
			} else if (ug.Contains("iWatch;")) {
				return "iwatch";
			} else if (ug.Contains("Android") && ug.Contains("Mobile")) {
				return "android phone";
			} else {
				return "pc";
			}
		}

		/// <summary>
		/// "android" is checked after "windows" but before "linux", because Android agent strings
		/// also contain "linux". The agent is lower-cased first, like in Browser.
		/// </summary>
		private string System(string ug) {
			ug = ug.ToLower();
			if (ug.Contains("windows")) {
				return "windows";
			} else if (ug.Contains("android")) {
				return "android";
			} else if (ug.Contains("linux")) {
				return "linux";
			} else if (ug.Contains("mac os")) {
				return "mac os";
			} else {
				return "other";
			}
		}
	}
}
