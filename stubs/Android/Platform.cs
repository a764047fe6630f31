// Stand-in for Android (Mono.Android): the platform services the app reads (URIs, Wi-Fi,
// telephony and SMS, speech, tones, logging, display metrics, Google Play services, home-screen
// widgets, framework constants) and the namespaces the app imports without using.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Widget;

namespace Android
{
    /// <summary>
    /// Imitates the platform services with fixed answers: Wi-Fi is on when AndroidHost.WifiAddress
    /// is set, the phone is GSM with a ready SIM, and speech and tones are printed through
    /// AndroidHost.Print. Home-screen widget ids and their latest views sit in static dictionaries
    /// guarded by a lock on Placed, and SystemServices hands every context the same object for a
    /// given service name.
    /// </summary>
    public sealed class Manifest : Java.Lang.Object
    {
        public sealed class Permission : Java.Lang.Object
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    /// <summary>The framework's own resource ids.</summary>
    public sealed class Resource : Java.Lang.Object
    {
        public sealed class Id : Java.Lang.Object
        {
            public const int Button1 = 16908313;
            public const int Button2 = 16908314;
            public const int Button3 = 16908315;
            public const int Content = 16908290;
            public const int Home = 16908332;
            public const int Message = 16908299;
            public const int Title = 16908310;
        }

        public sealed class Layout : Java.Lang.Object
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerDropDownItem = 17367049;
            public const int SimpleSpinnerItem = 17367048;
        }
    }

    internal static class SystemServices
    {
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            [Context.InputMethodService] = new Android.Views.InputMethods.InputMethodManager(),
            [Context.NotificationService] = new NotificationManager(),
            [Context.TelephonyService] = new Android.Telephony.TelephonyManager(),
            [Context.WifiService] = new Android.Net.Wifi.WifiManager(),
        };

        internal static Java.Lang.Object Get(string name, Context context) =>
            name == Context.LayoutInflaterService ? Android.Views.LayoutInflater.From(context) : services.TryGetValue(name, out var service) ? service : null;
    }
}

namespace Android.Net
{
    /// <summary>A URI kept as its text; file: and FileProvider's content: URIs map to local files.</summary>
    public abstract class Uri : Java.Lang.Object, IParcelable
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);

        public static Uri FromFile(Java.IO.File file) => Parse("file://" + file.AbsolutePath);

        public virtual string Scheme => Text.Contains(':') ? Text.Substring(0, Text.IndexOf(':')) : null;

        public virtual string Path => System.Uri.TryCreate(Text, UriKind.Absolute, out var uri) ? System.Uri.UnescapeDataString(uri.AbsolutePath) : Text;

        internal abstract string Text { get; }

        public override string ToString() => Text;

        internal static string LocalPath(Uri uri)
        {
            if (uri.Scheme == "file")
                return uri.Path;
            const string root = "/root";
            if (uri.Scheme == "content" && uri.Path.StartsWith(root))
                return uri.Path.Substring(root.Length);
            throw new System.IO.FileNotFoundException(uri.ToString());
        }

        sealed class StringUri : Uri
        {
            internal StringUri(string text)
            {
                Text = text;
            }

            internal override string Text { get; }
        }
    }
}

namespace Android.Net.Wifi
{
    /// <summary>Wi-Fi is on and connected with a loopback address (AndroidHost.WifiAddress), so LAN searches stay on this machine.</summary>
    public class WifiManager : Java.Lang.Object
    {
        public virtual bool IsWifiEnabled => AndroidHost.WifiAddress != null;

        public virtual WifiInfo ConnectionInfo => new WifiInfo();
    }

    public class WifiInfo : Java.Lang.Object
    {
        /// <summary>AndroidHost.WifiAddress in Android's byte order (first octet lowest); 0 when Wi-Fi is off.</summary>
        public virtual int IpAddress => AndroidHost.WifiAddress == null ? 0 : BitConverter.ToInt32(System.Net.IPAddress.Parse(AndroidHost.WifiAddress).GetAddressBytes(), 0);

        public virtual string SSID => "\"StandInWiFi\"";

        public virtual string MacAddress => "02:00:00:00:00:00";
    }

    public class WifiEnterpriseConfig : Java.Lang.Object
    {
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassNumber = 2
    }

    public class TextPaint : Android.Graphics.Paint
    {
        public TextPaint(Android.Graphics.PaintFlags flags) : base(flags)
        {
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Text.Format
{
    public class Formatter : Java.Lang.Object
    {
        public static string FormatIpAddress(int ipv4Address) =>
            string.Join(".", Enumerable.Range(0, 4).Select(i => (ipv4Address >> (8 * i)) & 0xFF));
    }
}

namespace Android.Text.Method
{
    public class PasswordTransformationMethod : Java.Lang.Object
    {
    }
}

namespace Android.Util
{
    /// <summary>Log lines go to AndroidHost.Log (nothing by default).</summary>
    public sealed class Log : Java.Lang.Object
    {
        /// <summary>
        /// Always returns 0 in this stub, whereas Android's Log methods return the number of bytes
        /// written.
        /// </summary>
        static int Write(string level, string tag, string msg)
        {
            AndroidHost.Log?.WriteLine(level + "/" + tag + ": " + msg);
            return 0;
        }

        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
    }

    /// <summary>A 1080x1920 phone at density 2, turned with the display orientation.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        internal static DisplayMetrics Current => new DisplayMetrics
        {
            WidthPixels = ActivityStack.Landscape ? 1920 : 1080,
            HeightPixels = ActivityStack.Landscape ? 1080 : 1920,
        };

        public float Density { get; set; } = 2;
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public sealed class Size : Java.Lang.Object
    {
    }
}

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        public interface IOnCompletionListener : IJavaObject
        {
            void OnCompletion(MediaPlayer mp);
        }

        public interface IOnPreparedListener : IJavaObject
        {
            void OnPrepared(MediaPlayer mp);
        }
    }

    public enum RingtoneType
    {
        Notification = 2
    }

    public class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
    }

    public enum Stream
    {
        Alarm = 4
    }

    public enum Tone
    {
        CdmaAlertCallGuard = 93
    }

    /// <summary>A tone is printed on the host's output.</summary>
    public class ToneGenerator : Java.Lang.Object
    {
        /// <summary>
        /// Both arguments are ignored here; Android opens the tone on the given stream at the given
        /// volume.
        /// </summary>
        public ToneGenerator(Stream streamType, int volume)
        {
        }

        public virtual bool StartTone(Tone toneType, int durationMs)
        {
            AndroidHost.Print("[tone] " + toneType + " " + durationMs + " ms");
            return true;
        }
    }
}

namespace Android.Provider
{
    public sealed class Telephony : Java.Lang.Object
    {
        public sealed class Sms : Java.Lang.Object
        {
            public sealed class Intents : Java.Lang.Object
            {
                public const string SmsReceivedAction = "android.provider.Telephony.SMS_RECEIVED";

                /// <summary>The messages in an SMS_RECEIVED intent's "pdus" extra.</summary>
                public static Android.Telephony.SmsMessage[] GetMessagesFromIntent(Intent intent) =>
                    (intent.Extras?.Raw("pdus") as byte[][] ?? new byte[0][]).Select(Android.Telephony.SmsMessage.CreateFromPdu).ToArray();
            }
        }
    }
}

namespace Android.Telephony
{
    public enum PhoneType
    {
        None = 0,
        Gsm = 1
    }

    public enum SimState
    {
        Ready = 5
    }

    /// <summary>A GSM phone with a ready SIM.</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        public virtual SimState SimState => SimState.Ready;

        public virtual PhoneType PhoneType => PhoneType.Gsm;

        public virtual string Line1Number => "";
    }

    /// <summary>An SMS; its PDU here is the sender, a newline and the text in UTF-8.</summary>
    public sealed class SmsMessage : Java.Lang.Object
    {
        public string OriginatingAddress { get; private set; }

        public string MessageBody { get; private set; }

        public static SmsMessage CreateFromPdu(byte[] pdu)
        {
            var text = Encoding.UTF8.GetString(pdu);
            int newline = text.IndexOf('\n');
            // A PDU with no newline gives IndexOf -1, so Substring throws
            // ArgumentOutOfRangeException here, whereas Android returns null for a PDU it cannot
            // parse.
            return new SmsMessage { OriginatingAddress = text.Substring(0, newline), MessageBody = text.Substring(newline + 1) };
        }

        internal static byte[] Pdu(string from, string body) => Encoding.UTF8.GetBytes(from + "\n" + body);
    }

    public class CarrierConfigManager : Java.Lang.Object
    {
    }
}

namespace Android.Telecom
{
    public sealed class Call : Java.Lang.Object
    {
    }
}

namespace Android.Speech
{
    public class RecognizerIntent : Java.Lang.Object
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string ExtraMaxResults = "android.speech.extra.MAX_RESULTS";
        public const string ExtraResults = "android.speech.extra.RESULTS";
        public const string LanguageModelFreeForm = "free_form";
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult
    {
        Success = 0
    }

    public enum QueueMode
    {
        Flush = 0
    }

    public enum LanguageAvailableResult
    {
        Available = 0
    }

    /// <summary>Spoken text is printed on the host's output; the engine is ready right after creation.</summary>
    public class TextToSpeech : Java.Lang.Object
    {
        public TextToSpeech(Context context, IOnInitListener listener, string engine)
        {
            // The engine argument is ignored, and success is always reported on the UI thread
            // after the constructor returns.
            UiThread.Post(() => listener?.OnInit(OperationResult.Success));
        }

        /// <summary>
        /// Every locale reports Available here, whereas Android answers from the engine's voices
        /// and can report missing data or no support.
        /// </summary>
        public virtual LanguageAvailableResult SetLanguage(Java.Util.Locale loc) => LanguageAvailableResult.Available;

        public virtual OperationResult Speak(string text, QueueMode queueMode, IDictionary<string, string> @params)
        {
            AndroidHost.Print("[speech] " + text);
            return OperationResult.Success;
        }

        public virtual OperationResult Stop() => OperationResult.Success;

        public virtual void Shutdown()
        {
        }

        public interface IOnInitListener : IJavaObject
        {
            void OnInit([GeneratedEnum] OperationResult status);
        }
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    /// <summary>Google Play services are present, so the Firebase stand-in is used.</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public virtual int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public virtual bool IsUserResolvableError(int errorCode) => false;
    }
}

namespace Android.Appwidget
{
    /// <summary>The home screen's widgets: ids the host placed, by provider, and their latest views.</summary>
    public class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string ExtraAppwidgetIds = "appWidgetIds";

        static readonly AppWidgetManager instance = new AppWidgetManager();
        internal static readonly Dictionary<int, Type> Placed = new Dictionary<int, Type>();
        internal static readonly Dictionary<int, RemoteViews> Views = new Dictionary<int, RemoteViews>();

        public static AppWidgetManager GetInstance(Context context) => instance;

        public virtual int[] GetAppWidgetIds(ComponentName provider)
        {
            // Only ComponentName.ClassName is matched against the placed provider type's full
            // name; unlike Android, the package is not compared.
            lock (Placed)
                return Placed.Where(p => p.Value.FullName == provider.ClassName).Select(p => p.Key).ToArray();
        }

        public virtual void UpdateAppWidget(int appWidgetId, RemoteViews views)
        {
            lock (Placed)
                Views[appWidgetId] = views.AppliedOn(Views.TryGetValue(appWidgetId, out var shown) ? shown : null);
            AndroidHost.Print("[widget " + appWidgetId + "] " + views);
        }
    }

    public class AppWidgetProvider : BroadcastReceiver
    {
        /// <summary>Hands APPWIDGET_UPDATE to OnUpdate with the ids in the intent.</summary>
        public override void OnReceive(Context context, Intent intent)
        {
            var ids = intent.GetIntArrayExtra(AppWidgetManager.ExtraAppwidgetIds);
            // Only APPWIDGET_UPDATE that carries ids reaches a callback here, whereas Android's
            // AppWidgetProvider also dispatches the deleted, enabled, disabled and options-changed
            // broadcasts.
            if (intent.Action == AppWidgetManager.ActionAppwidgetUpdate && ids != null)
                OnUpdate(context, AppWidgetManager.GetInstance(context), ids);
        }

        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
        }
    }
}

namespace Android.Views
{
    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context)
        {
        }
    }
}

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
    }
}

namespace Android.Icu.Text
{
    public sealed class CaseMap : Java.Lang.Object
    {
    }
}

namespace Android.Renderscripts
{
    public sealed class ScriptGroup : Java.Lang.Object
    {
    }
}

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
    }
}

namespace Android.Database
{
    public class DatabaseUtils : Java.Lang.Object
    {
    }
}

namespace Android.Database.Sqlite
{
    public abstract class SQLiteOpenHelper : Java.Lang.Object
    {
    }
}

namespace Android.Hardware.Biometrics
{
    public class BiometricPrompt : Java.Lang.Object
    {
    }
}

namespace Android.Preferences
{
    public class PreferenceManager : Java.Lang.Object
    {
    }
}

namespace Android.Webkit
{
    public class WebViewClient : Java.Lang.Object
    {
    }
}
