/*
 * Receives SMS_RECEIVED broadcasts and, on Android KitKat and later, extracts the messages from
 * the intent. Each non-null message is handed to MainActivity.Instance when that instance exists.
 * Any exception is swallowed, so a failure is never reported back to the system.
 */
using Android.Content;
using System;
using System.Text;
using Android.Util;
using Android.Telephony;
using Android.OS;
using Android.App;
using DraviNor.Model;

namespace DraviNor.Droid {

	/// <summary>
	///     Broadcast receiver for SMS messages.
	/// </summary>
	[BroadcastReceiver(Label = "Neo SMS Receiver", Enabled = true, Exported = false)]
	[IntentFilter(new[] { "android.provider.Telephony.SMS_RECEIVED" })]
	public class SmsBroadcastReceiver : BroadcastReceiver {
		private const string Tag = "SMSBroadcastReceiver";
		private const string IntentAction = "android.provider.Telephony.SMS_RECEIVED";

		public override void OnReceive(Context context, Intent intent) {
			try {
				Log.Info(Tag, "Intent received: " + intent.Action);

				// Any other action, or an intent without extras, is ignored.
				if (intent.Action != IntentAction) {
					return;
				}

				if (intent.Extras == null) {
					return;
				}

				StringBuilder smsFrom;

				// GetMessagesFromIntent is available from API 19 only, so on older versions
				// nothing is forwarded.
				if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Kitkat) {
					var messages = Android.Provider.Telephony.Sms.Intents.GetMessagesFromIntent(intent);
					smsFrom = new StringBuilder();
					foreach (SmsMessage message in messages) {
						if (MainActivity.Instance != null && message != null)
							MainActivity.Instance.PushSmsMessage(message);
					}
				}
			}
			catch (Exception) {
			}
		}
	}
}
