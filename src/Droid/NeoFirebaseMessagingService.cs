/*
 * Turns each incoming Firebase message into a system notification that opens MainActivity. When
 * the message names a device that belongs to a stored site, it is also recorded as a server
 * message for that site. The record is saved to the database and pushed to the screens in front
 * through MainActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using AndroidX.Core.App;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Firebase.Messaging;
using Android.Util;

namespace DraviNor.Droid
{
	[Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class NeoFirebaseMessagingService : FirebaseMessagingService
	{
		const string TAG = "NeoFirebaseMessagingService";
		public override void OnMessageReceived(RemoteMessage message)
		{
			Log.Debug(TAG, "From: " + message.From);

			var notificationManager = GetSystemService(Context.NotificationService) as Android.App.NotificationManager;

			var intent = new Intent(this, typeof(MainActivity));
			// ClearTop with SingleTop brings an existing MainActivity forward instead of stacking
			// a new one; NewTask is required when starting an activity from a service.
			intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop | ActivityFlags.NewTask);

			// A data-only message has no notification payload; its title and body are left empty.
			var notification = new NotificationCompat.Builder(this)
				.SetContentIntent(PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.UpdateCurrent))
				.SetSmallIcon(Resource.Drawable.icon_notification)
				.SetTicker("message")
				.SetContentTitle(message.GetNotification()?.Title)
				.SetContentText(message.GetNotification()?.Body)
				.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
				.SetStyle(new NotificationCompat.BigTextStyle()
				.BigText(message.GetNotification()?.Body))
				.SetAutoCancel(true)
				.Build();

			// The fixed id of 1 means each new notification replaces the previous one.
			notificationManager.Notify(1, notification);

			var deviceId = message.Data.ContainsKey("deviceId") ? message.Data["deviceId"] : null;

			if (deviceId != null)
			{
				Site site = Database.Instance.GetSiteByDeviceId(deviceId);

				if (site != null)
				{
					// The message must carry a "class" entry holding a number from 0 to 255;
					// otherwise this line throws.
					byte messageClass = Convert.ToByte(message.Data["class"]);

					Message msg = new Message
					{
						Channel = (short)MessageChannel.SERVER,
						Site = site.Id,
						Text = message.GetNotification()?.Body,
						Type = messageClass,
						Time = DateTime.Now
					};

					Database.Instance.SaveMessage(msg);

					MainActivity.Instance?.PushMessage(site, msg);
				}
			}
		}

        public override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
