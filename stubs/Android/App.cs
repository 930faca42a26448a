// Stands in for Mono.Android (Xamarin.Android): the app model the code calls — Android.App,
// Android.Content, Android.Content.PM/Res and Android.OS — run by the host in Phone.cs, not a device.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }

        public string GetString(int id) => Phone.GetString(id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        /// <summary>
        /// Always 720 x 1280 pixels at density 2 (320 dpi) in this stub, whereas Android reports
        /// the device's own display.
        /// </summary>
        public DisplayMetrics DisplayMetrics => Phone.Metrics(new DisplayMetrics());

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ClearTask = 0x8000, ReorderToFront = 0x20000, ClearTop = 0x4000000, NewTask = 0x10000000, SingleTop = 0x20000000, NoHistory = 0x40000000 }

    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification", PowerService = "power", InputMethodService = "input_method", WindowService = "window";
        internal readonly int session = Phone.Session;

        public Resources Resources => new Resources();
        /// <summary>
        /// In this stub only the notification, power, input method and window names give a service,
        /// and any other name gives null; Android returns a manager for many more names, such as
        /// connectivity or alarm.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => Phone.SystemService(name, session);
        public virtual void StartActivity(Intent intent) => Phone.StartActivity(intent, null, -1, session);
        public virtual void StartService(Intent service) => Phone.StartService(service, session);
        public virtual bool StopService(Intent name) => Phone.StopService(name.Component, session);
    }

    public class ContextWrapper : Context
    {
        /// <summary>
        /// In this stub the base context is ignored, unlike Android, where a ContextWrapper passes
        /// its calls on to the context it wraps.
        /// </summary>
        public ContextWrapper(Context baseContext)
        {
        }

        internal ContextWrapper()
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN", ActionGetContent = "android.intent.action.GET_CONTENT", CategoryLauncher = "android.intent.category.LAUNCHER";
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        readonly List<string> categories = new List<string>();
        internal System.Type Component;
        internal string MimeType;

        public Intent()
        {
        }

        public Intent(Context packageContext, System.Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }

        public bool HasExtra(string name) => extras.ContainsKey(name);
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
        public bool HasCategory(string category) => categories.Contains(category);
        public Intent PutExtra(string name, object value) => With(() => extras[name] = value);
        public Intent SetFlags(ActivityFlags flags) => With(() => Flags = flags);
        public Intent AddFlags(ActivityFlags flags) => With(() => Flags |= flags);
        public Intent SetType(string type) => With(() => (MimeType, Data) = (type, null));
        public Intent SetDataAndType(Android.Net.Uri data, string type) => With(() => (Data, MimeType) = (data, type));
        public Intent AddCategory(string category) => With(() => categories.Add(category));

        Intent With(System.Action change)
        {
            change();
            return this;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool ClearTaskOnLaunch { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }
    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

    public static class Application
    {
        public static Context Context => Phone.AppContext;
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        internal ContextThemeWrapper()
        {
        }
    }

    public class Activity : ContextThemeWrapper
    {
        internal int state;                 // 0 new, 1 created, 2 started, 3 resumed, -1 destroyed
        internal View focus;
        readonly Window window;

        public Activity()
        {
            window = new Window(this);
        }

        public Intent Intent { get; set; }
        public Window Window => window;
        public IWindowManager WindowManager => new Phone.Wm();
        public bool IsFinishing { get; internal set; }
        public bool IsTaskRoot => Phone.IsTaskRoot(this);

        public virtual void SetContentView(int layoutResID) => SetContentView(Phone.Inflate(layoutResID, this));

        public virtual void SetContentView(View view)
        {
            window.Decor.RemoveAllViews();
            window.Decor.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View => window.Decor.FindViewById<T>(id);
        public View FindViewById(int id) => window.Decor.FindViewById(id);
        public void RunOnUiThread(Action action) => Phone.RunOnUiThread(action, session);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(intent, this, requestCode, session);
        public virtual void OnBackPressed() => Finish();

        public virtual void Finish()
        {
            if (!IsFinishing && state >= 0)
            {
                IsFinishing = true;
                Phone.Post(() => Phone.FinishNow(this), session);
            }
        }

        /// <summary>
        /// The lifecycle methods here are empty, and nothing checks that an override calls its
        /// base. Android throws SuperNotCalledException when an override of OnCreate, OnStart,
        /// OnResume, OnPause, OnStop or OnDestroy skips the base call.
        /// </summary>
        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }

    public abstract class Service : ContextWrapper
    {
        internal int foregroundId;

        protected Service()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy()
        {
        }

        /// <summary>Posts the notification as ongoing: tapping it does not remove it.</summary>
        public void StartForeground(int id, Notification notification)
        {
            foregroundId = id;
            notification.Ongoing = true;
            Phone.Notify(id, notification, session);
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
        internal PendingIntent ContentIntent;
        internal bool AutoCancel, Ongoing;

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();

            public Builder(Context context)
            {
            }

            /// <summary>
            /// The channel id is ignored, so a notification shows here even on a channel that was
            /// never created; Android 8 and later does not post it.
            /// </summary>
            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title) => Set(() => n.Title = title);
            public Builder SetContentText(string text) => Set(() => n.Text = text);
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentIntent(PendingIntent intent) => Set(() => n.ContentIntent = intent);
            public Builder SetAutoCancel(bool autoCancel) => Set(() => n.AutoCancel = autoCancel);
            public Builder SetOngoing(bool ongoing) => Set(() => n.Ongoing = ongoing);
            public Notification Build() => n;

            Builder Set(Action a)
            {
                a();
                return this;
            }
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly int session;

        internal NotificationManager(int session)
        {
            this.session = session;
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification) => Phone.Notify(id, notification, session);
        public void Cancel(int id) => Phone.Cancel(id);
    }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;

        /// <summary>
        /// In this stub the request code and flags are ignored, and each call makes a new
        /// PendingIntent. Android hands back a matching existing one and applies flags such as
        /// UpdateCurrent or CancelCurrent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public class Message : Java.Lang.Object
    {
        public int What { get; set; }
        public int Arg1 { get; set; }
        public int Arg2 { get; set; }
        public object Obj { get; set; }
    }

    /// <summary>Posts to the UI thread, wherever it was made.</summary>
    public class Handler : Java.Lang.Object
    {
        readonly int session = Phone.Session;

        public virtual void HandleMessage(Message msg)
        {
        }

        public bool SendMessage(Message msg) => Post(() => HandleMessage(msg));
        public bool Post(Action action) => Phone.Post(action, session);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(t => Phone.Post(action, session));
            return true;
        }
    }

    [Flags]
    public enum WakeLockFlags { Partial = 1, ScreenDim = 6, ScreenBright = 10, Full = 26, AcquireCausesWakeup = 0x10000000, OnAfterRelease = 0x20000000 }

    public class PowerManager : Java.Lang.Object
    {
        internal PowerManager()
        {
        }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public class WakeLock : Java.Lang.Object
        {
            /// <summary>
            /// Acquire and Release only set a flag here, so one Release undoes two Acquire calls.
            /// Android's wake locks are reference counted by default and throw when released more
            /// often than acquired.
            /// </summary>
            public bool IsHeld { get; private set; }
            public void Acquire() => IsHeld = true;
            public void Release() => IsHeld = false;
        }
    }

    public static class Environment
    {
        public static string DirectoryPictures => "Pictures";

        /// <summary>The "SD card" is a folder under the temp dir.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "phone-sdcard", type);
            System.IO.Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }
    }
}
