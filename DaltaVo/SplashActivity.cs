/*
 * Launcher entry screen. It runs ICreateComm().AddAll() on creation and opens LoginActivity once
 * it has stayed in the foreground for two seconds.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using SELBENOR.Comm;
using SELBENOR.Controller;
using SELBENOR.DAL;
using System.Threading;
using System.Threading.Tasks;

namespace DaltaVo {
	[Activity(MainLauncher = true, Label = "@string/app_name", ClearTaskOnLaunch = false, NoHistory = true, AlwaysRetainTaskState = true, ScreenOrientation = ScreenOrientation.Portrait)]
	public class SplashActivity : BaseActivity {
		CancellationTokenSource startup;
		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
			// When the app's task already exists and the launcher sends MAIN again, this extra
			// splash closes at once, before AddAll runs, rather than starting login on top of the
			// open screens.
			if (!this.IsTaskRoot) {
				string action = Intent.Action;
				if (Intent.HasCategory(Intent.CategoryLauncher) && Intent.ActionMain.Equals(action)) {
					this.Finish();
					return;
				}
			}
			new ICreateComm().AddAll();
		}

		/// <summary>
		/// Each resume starts a delayed launch of LoginActivity; OnPause cancels it, so leaving the
		/// splash opens nothing and a later resume starts the delay again.
		/// </summary>
		protected override void OnResume() {
			base.OnResume();
			this.SetContentView(Resource.Layout.activity_splash);

			// A fresh source is made on each resume, so a cancel from an earlier pause cannot stop
			// this run.
			CancellationToken token = (startup = new CancellationTokenSource()).Token;
			new Task(new Action(delegate () {
				this.SimulateStartup(token);
			})).Start();
		}
		protected override void OnPause() {
			startup.Cancel();
			base.OnPause();
		}
		private async void SimulateStartup(CancellationToken token) {
			await Task.Delay(2000);  //延时2秒执行
			if (!token.IsCancellationRequested) this.StartActivity(new Intent(Android.App.Application.Context, typeof(LoginActivity)));
		}
	}
}
