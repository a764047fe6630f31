/*
 * Handles a refreshed Firebase token. It logs the token, stores it as the "token" parameter, and
 * marks every saved site's notification configuration as changed, saving each site so that each
 * records that its notification setup needs updating.
 */
using Android.App;
using Android.Content;
using Android.Media;
using AndroidX.Core.App;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Firebase.Iid;
using Firebase.Messaging;
using Android.Util;

namespace DraviNor.Droid
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class NeoFirebaseIIDService : FirebaseInstanceIdService
	{
        const string TAG = "NeoFirebaseIIDService";
        public override void OnTokenRefresh()
        {
            string refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }

        void SendRegistrationToServer(string token)
        {
            Database.Instance.SaveStringParameter("token", token);

            foreach (Site site in Database.Instance.GetSites())
            {
                site.NotificationCfgChanged = true;
                Database.Instance.SaveSite(site);
            }
        }
    }
}
