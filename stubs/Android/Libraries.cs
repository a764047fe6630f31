// Stand-in for the Android-only libraries the app calls: AndroidX (AppCompat, Core), Firebase
// (Firebase, Firebase.Iid, Firebase.Messaging), Plugin.InAppBilling, the Syncfusion range slider and
// licence registration, ZXing.Net.Mobile (ZXing core types come from the ZXing.Net package) and
// Xamarin.Essentials' Platform.Init.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Widget;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            public virtual BigTextStyle BigText(string cs) => this;
        }

        /// <summary>Builds the notification that NotificationManager.Notify prints.</summary>
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            /// <summary>
            /// Of the builder's setters only SetContentTitle and SetContentText keep their value,
            /// and BigTextStyle.BigText likewise drops its text; the rest ignore their argument and
            /// just return the builder, unlike AndroidX, which applies each one to the
            /// notification.
            /// </summary>
            public virtual Builder SetAutoCancel(bool autoCancel) => this;

            public virtual Builder SetContentIntent(PendingIntent intent) => this;

            public virtual Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public virtual Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public virtual Builder SetSmallIcon(int icon) => this;

            public virtual Builder SetSound(Android.Net.Uri sound) => this;

            public virtual Builder SetStyle(Style style) => this;

            public virtual Builder SetTicker(string tickerText) => this;

            /// <summary>
            /// The same Notification is returned on every call, so a setter called after Build
            /// changes a notification already built, where AndroidX builds a new one each time.
            /// </summary>
            public virtual Notification Build() => notification;
        }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>Hands out content://authority/root/&lt;path&gt; URIs that ContentResolver opens again.</summary>
    public class FileProvider : Android.Content.ContentProvider
    {
        /// <summary>
        /// Any authority and any file are accepted, where AndroidX throws IllegalArgumentException
        /// for a file outside the paths the provider declares.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/root" + file.AbsolutePath);
    }
}

namespace AndroidX.Core.Display
{
    public sealed class DisplayManagerCompat : Java.Lang.Object
    {
    }
}

namespace AndroidX.Core.View
{
    public class ViewCompat : Java.Lang.Object
    {
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public const string DefaultAppName = "[DEFAULT]";
        static readonly List<FirebaseApp> apps = new List<FirebaseApp>();

        public virtual string Name { get; private set; }

        /// <summary>
        /// The options are ignored and every call returns the one default app, where Firebase
        /// throws IllegalStateException when the default app already exists.
        /// </summary>
        public static FirebaseApp InitializeApp(Context context, FirebaseOptions options)
        {
            lock (apps)
            {
                var app = apps.FirstOrDefault() ?? new FirebaseApp { Name = DefaultAppName };
                if (!apps.Contains(app))
                    apps.Add(app);
                return app;
            }
        }

        public static IList<FirebaseApp> GetApps(Context context)
        {
            lock (apps)
                return apps.ToList();
        }
    }

    public sealed class FirebaseOptions : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder SetApiKey(string apiKey) => this;

            public Builder SetApplicationId(string applicationId) => this;

            public Builder SetGcmSenderId(string gcmSenderId) => this;

            public FirebaseOptions Build() => new FirebaseOptions();
        }
    }
}

namespace Firebase.Iid
{
    /// <summary>The device's push token: a random id made once and kept in the device's storage.</summary>
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public virtual string Token
        {
            get
            {
                var path = System.IO.Path.Combine(Android.OS.Environment.Folder(null).Path, ".push-token");
                if (!System.IO.File.Exists(path))
                    System.IO.File.WriteAllText(path, Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"));
                return System.IO.File.ReadAllText(path);
            }
        }
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Firebase.Messaging
{
    /// <summary>Push messages the host sends arrive in OnMessageReceived.</summary>
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        internal RemoteMessage(string from, IDictionary<string, string> data, string title, string body)
        {
            From = from;
            Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>());
            notification = title == null && body == null ? null : new Notification { Title = title, Body = body };
        }

        public string From { get; }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public string Title { get; internal set; }

            public string Body { get; internal set; }
        }
    }
}

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase = 0,
        Subscription = 1
    }

    public enum PurchaseState
    {
        Purchased = 0
    }

    public enum PurchaseError
    {
        UserCancelled = 4
    }

    public class InAppBillingProduct
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public bool? IsAcknowledged { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message = null) : base(message ?? error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public interface IInAppBilling : IDisposable
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);

        Task DisconnectAsync();

        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);

        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);

        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null);
    }

    public static class CrossInAppBilling
    {
        public static bool IsSupported => true;

        public static IInAppBilling Current { get; } = new Store();

        /// <summary>Purchases a test set through AndroidHost.AddPurchase; nothing else adds one.</summary>
        internal static readonly List<Tuple<ItemType, InAppBillingPurchase>> Purchases = new List<Tuple<ItemType, InAppBillingPurchase>>();

        /// <summary>The store answers unpaid: it knows the products asked about, holds no purchase, and every purchase is cancelled.</summary>
        sealed class Store : IInAppBilling
        {
            public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

            public Task DisconnectAsync() => Task.CompletedTask;

            public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
                Task.FromResult(productIds.Select(id => new InAppBillingProduct { ProductId = id, Name = id, Description = "", LocalizedPrice = "" }));

            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
            {
                lock (Purchases)
                    return Task.FromResult<IEnumerable<InAppBillingPurchase>>(Purchases.Where(p => p.Item1 == itemType).Select(p => p.Item2).ToList());
            }

            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null)
            {
                AndroidHost.Print("[billing] purchase of " + productId + " cancelled");
                return Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(PurchaseError.UserCancelled));
            }

            public void Dispose()
            {
            }
        }
    }
}

namespace Com.Syncfusion.Sfrangeslider
{
    public enum SnapsTo
    {
        Ticks = 2
    }

    public enum ValueChangeMode
    {
        OnTouchUp = 1
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }

    /// <summary>Keeps its value; a change raises ValueChanged.</summary>
    public class SfRangeSlider : FrameLayout
    {
        double value;

        public SfRangeSlider(Context context) : base(context)
        {
        }

        public virtual double Minimum { get; set; }
        public virtual double Maximum { get; set; } = 100;
        public virtual double StepFrequency { get; set; }
        public virtual SnapsTo SnapsTo { get; set; }
        public virtual ValueChangeMode ValueChangeMode { get; set; }
        public virtual bool ShowValueLabel { get; set; }
        public virtual Color TrackSelectionColor { get; set; }

        public virtual double Value
        {
            get => value;
            set
            {
                if (this.value == value)
                    return;
                this.value = value;
                ValueChanged?.Invoke(this, new ValueChangedEventArgs(value));
            }
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>
        /// Accepts any key and does nothing, where Syncfusion registers the key for its controls.
        /// </summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}

namespace ZXing.Mobile
{
    /// <summary>ZXing.Net's writer with a renderer that yields a Bitmap of the code (black on white).</summary>
    public class BarcodeWriter : BarcodeWriter<Bitmap>
    {
        public BarcodeWriter()
        {
            Renderer = new BitmapRenderer();
        }
    }

    public class BitmapRenderer : IBarcodeRenderer<Bitmap>
    {
        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            var bitmap = Bitmap.CreateBitmap(matrix.Width, matrix.Height, Bitmap.Config.Argb8888);
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    bitmap.SetPixel(x, y, matrix[x, y] ? unchecked((int)0xFF000000) : -1);
            return bitmap;
        }
    }

    /// <summary>Returns the codes the host's user gives (AndroidHost.QueueScan); Cancel ends a scan with null.</summary>
    public class MobileBarcodeScanner
    {
        internal static readonly Queue<string> Codes = new Queue<string>();
        internal static TaskCompletionSource<Result> Waiting;
        TaskCompletionSource<Result> mine;

        public static void Initialize(Application app)
        {
        }

        public Task<Result> Scan()
        {
            lock (Codes)
            {
                if (Codes.Count > 0)
                    return Task.FromResult(new Result(Codes.Dequeue(), null, null, BarcodeFormat.QR_CODE));
                mine = Waiting = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            AndroidHost.Print("[scanner] camera open, waiting for a code");
            return mine.Task;
        }

        public void Cancel()
        {
            lock (Codes)
            {
                if (Waiting == mine)
                    Waiting = null;
            }
            mine?.TrySetResult(null);
        }

        internal static void Give(string code)
        {
            TaskCompletionSource<Result> waiting;
            lock (Codes)
            {
                waiting = Waiting;
                Waiting = null;
                if (waiting == null)
                    Codes.Enqueue(code);
            }
            waiting?.TrySetResult(new Result(code, null, null, BarcodeFormat.QR_CODE));
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Does nothing with the activity or bundle, where Xamarin.Essentials keeps the activity
        /// for its later calls.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
