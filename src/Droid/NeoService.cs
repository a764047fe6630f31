/*
 * Hosts an unexported Android service that gives binding clients a binder carrying the service
 * instance, plus a nested SMS receiver that turns incoming texts from known sites into stored
 * messages. The receiver pulls the messages out of the SMS_RECEIVED intent and compares each
 * sender with every site's device phone by their last nine characters. It saves one Message for
 * the first site that matches. The service keeps no state beyond the latest binder and does no
 * work when it is started.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;
using System.Linq;
using System.Text;

namespace DraviNor.Droid
{
    [Service(Name = "pl.com.ellelio.NeoService", Label = "NeoService", Exported = false)]
    [IntentFilter(new String[] { "pl.com.ellelio.NeoService" })]
    public class NeoService : Service
    {
        private IBinder binder;

        public NeoService()
        {
        }

        // Each bind builds a fresh binder that wraps this instance, so a bound client calls
        // GetNeoService on it to reach the running service directly.
        public override IBinder OnBind(Intent intent)
        {
            binder = new NeoServiceBinder(this);
            return binder;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // NotSticky tells Android not to recreate the service if it is killed while no start
            // request is pending.
            return StartCommandResult.NotSticky;
        }

        [BroadcastReceiver(Enabled = true, Label = "Neo Service SMS Receiver", Exported = false)]
        [IntentFilter(new[] { "android.provider.Telephony.SMS_RECEIVED" })]
        public class NeoSmsBroadcastReceiver : BroadcastReceiver
        {
            const string Tag = "SMSServiceBroadcastReceiver";
            const string IntentAction = "android.provider.Telephony.SMS_RECEIVED";

            public override void OnReceive(Context context, Intent intent)
            {
                try
                {
                    if (intent.Action != IntentAction)
                    {
                        return;
                    }

                    if (intent.Extras == null)
                    {
                        return;
                    }

                    // The Telephony.Sms.Intents helper used below exists only from API level 19,
                    // so on older systems the intent is checked but nothing is saved.
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
                    {
                        var smsMessages =
                            Android.Provider.Telephony.Sms.Intents.GetMessagesFromIntent(intent);
                        StringBuilder strMessage = new StringBuilder();

                        foreach (var smsMessage in smsMessages)
                        {
                            // Senders shorter than nine characters are skipped. For longer ones
                            // only the last nine characters are compared, so a sender with a
                            // leading country prefix still matches a site phone stored without it.
                            if (smsMessage.OriginatingAddress != null && smsMessage.OriginatingAddress.Length >= 9)
                            {
                                String phoneFrom = smsMessage.OriginatingAddress.Substring(smsMessage.OriginatingAddress.Length - 9);
                                var sites = Database.Instance.GetSites();
                                foreach (var site in sites.ToList())
                                {
                                    if (site.DevicePhone != null && site.DevicePhone.Length >= 9)
                                    {
                                        String phoneSite = site.DevicePhone.Substring(site.DevicePhone.Length - 9);
                                        if (phoneFrom == phoneSite)
                                        {
                                            DraviNor.Model.Beans.Message message = new DraviNor.Model.Beans.Message
                                            {
                                                Channel = 3,
                                                Site = site.Id,
                                                Text = smsMessage.MessageBody,
                                                Type = 4,
                                                Time = DateTime.Now
                                            };
                                            Database.Instance.SaveMessage(message);
                                            // Stopping at the first matching site stores each SMS
                                            // once, even when several sites end in the same nine
                                            // digits.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                   
                }
            }
        }
    }

    public class NeoServiceBinder : Binder
    {
        private readonly NeoService service;

        public NeoServiceBinder(NeoService service)
        {
            this.service = service;
        }

        public NeoService GetNeoService()
        {
            return service;
        }
    }
}
