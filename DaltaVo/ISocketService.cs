/*
 * Runs a sticky foreground service that opens a socket connection through ISocket in the
 * background. The first start command acquires a partial wake lock and shows foreground
 * notification 1100, which opens MainActivity. It then starts the ISocket connection on a new task
 * with a fresh DataSouse. The isStarted flag stops later start commands from repeating this work,
 * and OnDestroy cancels the notification, clears the flag and releases the wake lock.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Java.Lang;
using System;
using System.Text;
using SELBENOR.Controller;
using SELBENOR.Data;
using SELBENOR.Comm;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Android.Util;
using Android;
using Newtonsoft.Json;

namespace DaltaVo
{
    [Service]
    public class ISocketService : Service
    {
        /// <summary>
        /// Held from the first ITask call until OnDestroy. The null check in AcquireWakeLock
        /// prevents a second lock from being taken.
        /// </summary>
        public PowerManager.WakeLock wakeLock = null;
        public bool isStarted = false;
        private void AcquireWakeLock()
        {
            if (wakeLock == null)
            {
                PowerManager power = (PowerManager)GetSystemService(Context.PowerService);
                // A partial lock keeps the CPU running while the screen is off.
                wakeLock = power.NewWakeLock(WakeLockFlags.Partial | WakeLockFlags.OnAfterRelease, "PostLocationService");
                if (wakeLock != null)
                {
                    wakeLock.Acquire();
                }
            }
        }
        public override IBinder OnBind(Intent intent)
        {
            // Returning null refuses binding, so the service can only be started.
            return null;
        }

        public override void OnCreate()
        {
            base.OnCreate();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // OnStartCommand runs for every StartService call, and this flag keeps the socket task
            // and the foreground setup to a single run per instance.
            if (!isStarted)
            {
                isStarted = true;
                ITask();
            }
            // Sticky asks the system to recreate the service after it is killed. A recreated
            // instance starts with isStarted false, so ITask runs again.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.Cancel(1100);
            isStarted = false;
            if (wakeLock != null)
            {
                wakeLock.Release();
                wakeLock = null;
            }
            base.OnDestroy();
        }

        public void ITask()
        {
            AcquireWakeLock();
            INotification iNotification = new INotification(this);
            Intent intent = new Intent(this, typeof(MainActivity));
            intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.SingleTop);
            intent.PutExtra("MN_Android_Notification", true);
            // Id 1100 must match the Cancel call in OnDestroy. The tapped intent carries
            // MN_Android_Notification set to true.
            StartForeground(1100, iNotification.Foreground(intent, Resources.GetString(Resource.String.DefaultChannelId), Resources.GetString(Resource.String.SocketServiceContent)));
            DataSouse souse = new DataSouse();
            System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(async () =>
            {
                ISocket socket = new ISocket(souse, this);
                await socket.ConnAsync();
            });
            task.Start();
        }
    }
}
