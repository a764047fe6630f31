/*
 * Static Android helpers used across the app: device identification, Wi-Fi based discovery of a
 * device on the local network over TCP, SMS and e-mail hand-off to other apps through intents,
 * locale and version lookups, screen metric conversions and a temperature-to-color mapping. The
 * two network probes send the same text request to port 7000 and parse the same reply shape. One
 * probes a single given address, and the other scans the addresses around the phone's own. Display
 * and bar sizes are cached in static fields after the first read, so every caller shares them
 * until ResetDisplay clears the width and height.
 */
using System;

using Android.Content;
using Android.OS;
using Java.Util;
using Android.Net.Wifi;
using Android.Text.Format;
using System.Threading;
using Android.Telephony;
using Android.Net;
using Java.IO;
using System.Collections.Generic;
using Android.Graphics;
using AndroidX.Core.Content;
using Android.Content.PM;
using Android.Widget;
using Android.App;
using DraviNor.Model;
using Java.Net;
using System.Net.Sockets;

namespace DraviNor.Droid
{
    public class Util
    {

        /// <summary>
        /// Zero means not yet read; ResetDisplay puts both fields back in that state.
        /// </summary>
        private static int displayWidth = 0;
        private static int displayHeight = 0;
        /// <summary>
        /// -1 means not yet measured. A separate sentinel is needed because 0 is a valid cached
        /// result for these heights.
        /// </summary>
        private static int statusBarHeight = -1;
        private static int navigationBarHeight = -1;
        private static int titleBarHeight = -1;

        public static String GetDeviceId()
        {
            // Builds a 15-character string: the fixed two-digit prefix, then the last digit of the
            // length of each of 13 build properties. For example, a board name of 12 characters
            // contributes 2. Devices whose property lengths match therefore get the same value.
            String m_szDevIDShort = "35" + 
                Build.Board.Length % 10 +
                Build.Brand.Length % 10 + 
                Build.CpuAbi.Length % 10 + 
                Build.Device.Length % 10 + 
                Build.Display.Length % 10 + 
                Build.Host.Length % 10 + 
                Build.Id.Length % 10 + 
                Build.Manufacturer.Length % 10 + 
                Build.Model.Length % 10 + 
                Build.Product.Length % 10 + 
                Build.Tags.Length % 10 + 
                Build.Type.Length % 10 + 
                Build.User.Length % 10;
            return m_szDevIDShort;
        }

        public static string GetWifiMac(Context context)
        {
            WifiManager wifiManager = (WifiManager)context.GetSystemService(Context.WifiService);
            var macAddress = wifiManager.ConnectionInfo.MacAddress;
            return macAddress;
        }

        

        /// <summary>
        /// Returns the device id or null, whether Wi-Fi is on, and the current SSID. The Wi-Fi flag
        /// is true on every path where Wi-Fi is enabled, even when no address is assigned or the
        /// probe fails. Only disabled Wi-Fi gives false, together with a null SSID.
        /// </summary>
        static public ValueTuple<string, bool, string> CheckLocalNeo(Context context, string localIp)
        {
            WifiManager wifi = (WifiManager)context.GetSystemService(Context.WifiService);
            if (wifi.IsWifiEnabled)
            {
                int ipAddress = wifi.ConnectionInfo.IpAddress;
                String ssid = wifi.ConnectionInfo.SSID;
                // An address of 0 means the phone has no Wi-Fi address, so no probe is made.
                if (ipAddress != 0)
                {
                    String ip = Android.Text.Format.Formatter.FormatIpAddress(ipAddress);
                    if (ip != null)
                    {
                        int i = ip.LastIndexOf('.');
                        String network = ip.Substring(0, i + 1);
                        TcpClient client = null;
                        try
                        {
                            System.Console.WriteLine("---Try address: " + localIp);
                            client = new TcpClient();
                            // The connection attempt gets 200 ms. If it has not completed by then,
                            // the method falls through to the no-device result without waiting any
                            // longer.
                            if (client.ConnectAsync(localIp, 7000).Wait(200))
                            {
                                client.GetStream().WriteTimeout = 200;
                                client.GetStream().ReadTimeout = 200;
                                byte[] packet = System.Text.Encoding.UTF8.GetBytes("NeoGSMIP\n");
                                client.GetStream().Write(packet, 0, packet.Length);
                                List<Byte> list = new List<Byte>();
                                Byte[] b = new Byte[1];
                                // Reads one byte at a time until a carriage return arrives or 50
                                // bytes have been read, whichever comes first; the terminator is
                                // not kept.
                                for (int k = 0; k < 50; k++)
                                {
                                    client.GetStream().Read(b, 0, 1);
                                    if (b[0] == '\r')
                                    {
                                        break;
                                    }
                                    list.Add(b[0]);
                                }
                                client.Close();
                                string s = System.Text.Encoding.UTF8.GetString(list.ToArray(), 0, list.Count);
                                // A reply is accepted only if it contains "IP:". The id is the 16
                                // characters right after "ID:", so with "ID:" at index 10 the id
                                // is characters 13 through 28. A reply too short for that makes
                                // Substring throw; the catch below turns that into a null id.
                                if (s.IndexOf("IP:") != -1)
                                {
                                    System.Console.WriteLine("---Success");
                                    string id = s.Substring(s.IndexOf("ID:") + 3, 16);
                                    return new ValueTuple<String, bool, string>(id, true, ssid);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            return new ValueTuple<String, bool, string>(null, true, ssid);
                        }
                    }
                }
                return new ValueTuple<String, bool, string>(null, true, ssid);
            }
            else
            {
                return new ValueTuple<String, bool, string>(null, false, null);
            }
        }

        /// <summary>
        /// Znajduje sterownik w sieci lokalnej
        /// </summary>
        public static ValueTuple<String, String, bool, string> FindLocalNeo(Context context, ProgressDialog progress)
        {
            // Returns the address that answered, the device id, whether Wi-Fi is on, and the SSID;
            // the first two are null when nothing answers.
            String ssid;
            String network;
            int i;
            WifiManager wifi = (WifiManager)context.GetSystemService(Context.WifiService);
            if (wifi.IsWifiEnabled)
            {
                int ipAddress = wifi.ConnectionInfo.IpAddress;
                ssid = wifi.ConnectionInfo.SSID;
                if (ipAddress != 0)
                {
                    String ip = Android.Text.Format.Formatter.FormatIpAddress(ipAddress);
                    if (ip != null)
                    {
                        int lastDot = ip.LastIndexOf('.');
                        // Keeps the address up to and including its last dot, so appending 1
                        // through 254 walks every host address that shares the first three parts,
                        // including the phone's own.
                        network = ip.Substring(0, lastDot + 1);
                        TcpClient client = null;
                        // Each candidate costs up to 200 ms for the connect plus a 10 ms pause. A
                        // full scan with no answer therefore takes about 254 × 210 ms, roughly 53
                        // seconds.
                        for (i = 1; i < 255; i++)
                        {
                            try
                            {
                                // Dismissing the progress dialog stops the scan before the next
                                // address is tried.
                                if (!progress.IsShowing)
                                {
                                    break;
                                }
                                // The progress text is changed through RunOnUiThread because views
                                // may only be changed on the UI thread, so the context passed in
                                // must be an Activity.
                                System.Console.WriteLine("---Try address: " + network + i);
                                ((Activity)context).RunOnUiThread(() => progress.SetMessage(context.GetString(Resource.String.searching_neo_ip) + "\n" + ssid + "\n" + network + i));
                                client = new TcpClient();
                                if (client.ConnectAsync(network + i, 7000).Wait(200))
                                {
                                    client.GetStream().WriteTimeout = 200;
                                    client.GetStream().ReadTimeout = 200;
                                    byte[] packet = System.Text.Encoding.UTF8.GetBytes("NeoGSMIP\n");
                                    client.GetStream().Write(packet, 0, packet.Length);
                                    List<Byte> list = new List<Byte>();
                                    Byte[] b = new Byte[1];
                                    for (int p = 0; p < 50; p++)
                                    {
                                        client.GetStream().Read(b, 0, 1);
                                        if (b[0] == '\r')
                                        {
                                            break;
                                        }
                                        list.Add(b[0]);
                                    }
                                    client.Close();
                                    string s = System.Text.Encoding.UTF8.GetString(list.ToArray(), 0, list.Count);
                                    if (s.IndexOf("IP:") != -1)
                                    {
                                        System.Console.WriteLine("---Success");
                                        string id = s.Substring(s.IndexOf("ID:") + 3, 16);
                                        return new ValueTuple<string, string, bool, string>(network + i, id, true, ssid);
                                    }
                                }
                                System.Threading.Thread.Sleep(10);
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                // Closes the socket on every path, including failed connects and
                                // exceptions. The empty catch above swallows those exceptions, so
                                // the scan moves on to the next address.
                                client?.Close();
                            }
                        }
                    }
                }
                return new ValueTuple<string, string, bool, string>(null, null, true, ssid);
            }
            else
            {
                return new ValueTuple<string, string, bool, string>(null, null, false, null);
            }
        }

        public static void SendSmsCommand(Context context, string to, string command, string lang, params object[] args)
        {
            // Looks up the command's format string for the given language, fills in args with
            // string.Format and trims the surrounding whitespace before handing off.
            string content = string.Format(SiteConnection.Commands[command].Format[lang], args).Trim();
            SendSms(context, to, content);
        }

        public static bool CanSendSms(Context context)
        {
            PackageManager pm = context.PackageManager;
            // True when the device reports either the telephony feature or the CDMA telephony
            // feature.
            return pm.HasSystemFeature(PackageManager.FeatureTelephony) || pm.HasSystemFeature(PackageManager.FeatureTelephonyCdma);
        }

        public static bool IsSimReady(Context context)
        {
            TelephonyManager telephonyManager = (TelephonyManager)context.GetSystemService(Context.TelephonyService);
            return telephonyManager.SimState == SimState.Ready;
        }

        public static void SendSms(Context context, String to, string content)
        {
            // Opens the messaging app with the recipient and body filled in; the message is sent
            // only if the user confirms it there.
            Android.Net.Uri smsTo = Android.Net.Uri.Parse("smsto:" + to);
            Intent smsIntent = new Intent(Intent.ActionSendto, smsTo);
            smsIntent.PutExtra("sms_body", content);
            context.StartActivity(smsIntent);
        }

        public static string GetVersion(Activity activity)
        {
            PackageManager manager = activity.PackageManager;
            PackageInfo info = manager.GetPackageInfo(activity.PackageName, 0);
            return info.VersionName;
        }

        public static string GetLanguage()
        {
            // Any of the Polish locale spellings maps to "pl"; every other language falls back to
            // "en".
            if (Locale.Default.Language.ToLower().Equals("pl") || Locale.Default.Language.ToLower().Equals("pl_pl") || Locale.Default.Language.ToLower().Equals("pl-pl"))
            {
                return "pl";
            }
            else
            {
                return "en";
            }
        }

        public static string GetPhone(Activity activity)
        {
            try
            {
                TelephonyManager telephonyManager = (TelephonyManager)activity.GetSystemService(Context.TelephonyService);
                // Any exception here, such as a security exception from a missing phone
                // permission, makes the method return null.
                return telephonyManager.Line1Number;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsTablet(Context context)
        {
            TelephonyManager telephonyManager = (TelephonyManager)context.GetSystemService(Context.TelephonyService);
            // A device without any phone radio is treated as a tablet.
            if (telephonyManager.PhoneType == PhoneType.None)
            {
                return true;
            }
            return false;
        }

        public static void SendEmailWithAttachment(Activity activity, string subject, string content, string to, string filePath)
        {
            var file = new Java.IO.File(filePath);
            // Made readable by all apps for the file path URI used on older versions, where the
            // receiving app opens the file directly.
            file.SetReadable(true, false);
            Android.Net.Uri uri = null;
            var intent = new Intent(Intent.ActionSend);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                uri = FileProvider.GetUriForFile(activity, "pl.com.ellelio.dravinor.fileprovider", file);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            }
            else
            {
                uri = Android.Net.Uri.FromFile(file);
            }
            // A null recipient becomes a single empty address, so the extra is always a
            // one-element array.
            intent.PutExtra(Intent.ExtraEmail, new string[] { to != null ? to : "" });
            intent.PutExtra(Intent.ExtraSubject, subject);
            intent.SetType("plain/text");
            intent.PutExtra(Intent.ExtraStream, uri);
            activity.StartActivity(Intent.CreateChooser(intent, activity.GetString(Resource.String.send_log) + "..."));
        }

        public static float GetDensity(Context context)
        {
            return context.Resources.DisplayMetrics.Density;
        }

        public static int PixelsToDpi(Context context, int pixels)
        {
            // Truncates toward zero: 301 px at density 2.0 gives 150.
            return (int)(pixels / context.Resources.DisplayMetrics.Density);
        }

        public static int DpiToPixels(Context context, int dpi)
        {
            // For example, 10 dp at density 1.5 gives 15 px; fractional results are truncated.
            return (int)(dpi * context.Resources.DisplayMetrics.Density);
        }

        /// <summary>
        /// Clears the cached width and height so the next DisplayWidth or DisplayHeight call reads
        /// the metrics again; the bar heights stay cached.
        /// </summary>
        public static void ResetDisplay()
        {
            displayWidth = 0;
            displayHeight = 0;
        }

        public static int DisplayWidth(Activity activity)
        {
            // With a null activity the cached value is returned, or 0 if nothing has been cached
            // yet.
            if (displayWidth == 0 && activity != null)
            {
                displayWidth = activity.Resources.DisplayMetrics.WidthPixels;
            }
            return displayWidth;
        }

        public static int DisplayHeight(Activity activity)
        {
            if (displayHeight == 0 && activity != null)
            {
                displayHeight = activity.Resources.DisplayMetrics.HeightPixels;
            }
            return displayHeight;
        }

        public static int StatusBarHeight(Activity activity)
        {
            // Looked up once through the framework dimension resource; if that resource does not
            // exist, 0 is cached so the lookup is not repeated.
            if (statusBarHeight == -1 && activity != null)
            {
                int resourceId = activity.Resources.GetIdentifier("status_bar_height", "dimen", "android");
                if (resourceId > 0)
                {
                    statusBarHeight = activity.Resources.GetDimensionPixelSize(resourceId);
                }
                else
                {
                    statusBarHeight = 0;
                }
            }
            return statusBarHeight;
        }

        public static int NavigationBarHeight(Activity activity)
        {
            // Same scheme as the status bar: -1 until the first call, then the framework dimension
            // or 0.
            if (navigationBarHeight == -1 && activity != null)
            {
                int resourceId = activity.Resources.GetIdentifier("navigation_bar_height", "dimen", "android");
                if (resourceId > 0)
                {
                    navigationBarHeight = activity.Resources.GetDimensionPixelSize(resourceId);
                }
                else
                {
                    navigationBarHeight = 0;
                }

            }
            return navigationBarHeight;
        }

        public static int TitleBarHeight(Activity activity)
        {
            if (titleBarHeight == -1 && activity != null)
            {
                // Measures the gap between the top of the visible window frame and the top of the
                // content view. The result of the first call is cached and reused after that.
                Rect rectangle = new Rect();
                Android.Views.Window window = activity.Window;
                window.DecorView.GetWindowVisibleDisplayFrame(rectangle);
                int contentViewTop = rectangle.Top;
                titleBarHeight = window.FindViewById(Android.Resource.Id.Content).Top - contentViewTop;
            }
            return titleBarHeight;
        }


        public static Android.Graphics.Color TemperatureColor(float temp)
        {
            // Maps 18–23 degrees to white. Warmer values blend from orange toward red over 23–45,
            // and cooler values from a deeper to a lighter blue over 5–18. For example, 34 gives
            // percent 0.5 and the color (255, 96, 0), and 11.5 gives 0.5 and (0, 171, 255).
            if (temp >= 18 && temp <= 23)
            {
                return new Android.Graphics.Color(255, 255, 255);
            }
            else if (temp > 23)
            {
                var percent = ((temp - 23f) / (45f - 23f));
                return Interpolate(new Android.Graphics.Color(255, 192, 0), new Android.Graphics.Color(255, 0, 0), percent);
            }
            else
            {
                var percent = ((temp - 5f) / (18f - 5f));
                return Interpolate(new Android.Graphics.Color(0, 150, 255), new Android.Graphics.Color(0, 192, 255), percent);
            }
        }

        private static Android.Graphics.Color Interpolate(Android.Graphics.Color source, Android.Graphics.Color target, double percent)
        {
            // Blends each channel linearly and truncates it with the byte cast: green going from
            // 192 to 0 at 0.5 gives 96.
            var r = source.R + (target.R - source.R) * percent;
            var g = source.G + (target.G - source.G) * percent;
            var b = source.B + (target.B - source.B) * percent;
            return new Android.Graphics.Color((byte)r, (byte)g, (byte)b);
        }

    }
}
