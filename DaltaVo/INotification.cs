/*
 * Builds notifications that open a given Intent when tapped, each taking a new id from a shared
 * static counter. View posts its notification at once on the default channel. Foreground only
 * returns its notification for the caller to use.
 */
using System.Threading;
using Android.App;
using Android.Content;

namespace DaltaVo
{
    /// <summary>
    /// 通知栏：点击后打开传入的 Intent
    /// </summary>
    public class INotification
    {
        /// <summary>
        /// Interlocked.Increment makes the first id 1201 and keeps ids distinct across threads.
        /// </summary>
        private static int notificationId = 1200;
        readonly ContextWrapper contextWrapper;
        readonly NotificationManager notificationManager;

        public INotification(ContextWrapper contextWrapper)
        {
            this.contextWrapper = contextWrapper;
            notificationManager = (NotificationManager)contextWrapper.GetSystemService(Context.NotificationService);
        }

        /// <summary>
        /// 前台服务的常驻通知
        /// </summary>
        public Notification Foreground(Intent intent, string channelId, string content)
        {
            // The id drawn here is used only as the PendingIntent request code; posting the
            // notification is left to the caller.
            return Build(Interlocked.Increment(ref notificationId), intent, channelId, contextWrapper.Resources.GetString(Resource.String.app_name), content);
        }

        /// <summary>
        /// 发一条消息通知
        /// </summary>
        public void View(Intent intent, string title, string content)
        {
            int id = Interlocked.Increment(ref notificationId);
            notificationManager.Notify(id, Build(id, intent, contextWrapper.Resources.GetString(Resource.String.DefaultChannelId), title, content));
        }

        private Notification Build(int id, Intent intent, string channelId, string title, string content)
        {
            // The channel is created on every build; Android ignores a re-creation of an existing
            // channel id.
            notificationManager.CreateNotificationChannel(new NotificationChannel(channelId, contextWrapper.Resources.GetString(Resource.String.app_name), NotificationImportance.Default));
            // Because the id is also the request code, each notification keeps its own
            // PendingIntent and extras.
            PendingIntent pendingIntent = PendingIntent.GetActivity(contextWrapper, id, intent, PendingIntentFlags.UpdateCurrent);
            return new Notification.Builder(contextWrapper, channelId)
                .SetContentTitle(title)
                .SetContentText(content)
                .SetSmallIcon(Resource.Drawable.im_avatar_unknow)
                .SetContentIntent(pendingIntent)
                .SetAutoCancel(true)
                .Build();
        }
    }
}
