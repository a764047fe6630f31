/*
 * Runs the main screen of the Android client, switching between a start page, a site login form,
 * an app password page and a grid of menu widgets, all around one SiteConnection kept in Con.
 * OnCreate builds that connection and routes its callbacks to the base activity's Push methods.
 * OnStatus, OnConfig, OnClosed and OnMessage then pass connection events on to every
 * MenuItemWidget in the grid. Login works on a worker thread and turns the module's result code
 * into a view and a dialog. Speech results in OnActivityResult run stored macros or spoken
 * commands, and the billing methods refresh the product list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Common;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Speech;
using Android.Speech.Tts;
using Android.Telephony;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Firebase;
using Firebase.Iid;
using Java.Util;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using DraviNor.Droid.Views;
using Syncfusion.Licensing;
using ZXing.Mobile;
using Light = Android.Graphics.Color;
using MenuItem = DraviNor.Model.Beans.MenuItem;
using Message = DraviNor.Model.Beans.Message;
using Product = DraviNor.Model.Beans.Product;
using DraviNor.Model;
using DraviNor.Model.Beans;
using DraviNor.Droid.Widgets;

namespace DraviNor.Droid
{
    /// <summary>
    /// Registered as a non-launcher activity. ScreenOrientation.Behind makes it take the
    /// orientation of the activity below it in the stack. The orientation checkboxes change the
    /// orientation at run time through NeoApplication.ChangeOrientation.
    /// </summary>
    [Activity(Label = "DraviNor", MainLauncher = false, Icon = "@drawable/g120_bez", Theme = "@android:style/Theme.Material", ScreenOrientation = ScreenOrientation.Behind)]
    public class MainActivity : NeoActivity, IWidgetMenu, TextToSpeech.IOnInitListener
    {
        /// <summary>
        /// Names the layout that is currently inflated. RefreshMenuItems, OnStatus, OnResume,
        /// NextPage, PrevPage, OnClosed and the site popup all branch on it. Every Show…View method
        /// sets it only after its layout is built.
        /// </summary>
        public enum MainView
        {
            Start, Login, Menu, Password
        }

        /// <summary>
        /// Goes up by one for each non-null status in OnStatus. Its parity picks one of two
        /// connection icons, so the icon changes on every status update and blinks while statuses
        /// keep coming.
        /// </summary>
        private long tick = 0L;
        /// <summary>
        /// Set once before the automatic login in OnResume. Later OnResume calls on the same
        /// instance then show the login form and do not log in again on their own.
        /// </summary>
        private bool autoTriggered = false;
        /// <summary>
        /// Shared by the touch handlers of all four start-page buttons. A Down resets it, any Move
        /// sets it, and the Up handler reads it together with the start point to tell a drag from a
        /// press.
        /// </summary>
        private bool isMove = false;
        /// <summary>
        /// Start point of the last Down on a start-page button, in view-local pixels. Because all
        /// buttons share it, an Up is always compared with the most recent Down.
        /// </summary>
        private float xPos, yPos;
        /// <summary>
        /// Distance in pixels on either axis at which an Up counts as a drag and the action is
        /// skipped. Example: Down at (100,100) and Up at (130,170) gives dy 70, which is at least
        /// 60, so nothing runs.
        /// </summary>
        private readonly float moveThreshold = 60f;

        /// <summary>
        /// Set by Login when the site has no Place 0 pages, before GetConfig is called, so the next
        /// OnConfig builds the menu from the received config once and then clears the flag.
        /// </summary>
        private bool menuInBuilding = false;
        /// <summary>
        /// Options menu captured in OnCreateOptionsMenu. RefreshMenuItems skips its work while this
        /// is still null. OnStatus reuses its items as status icons.
        /// </summary>
        private IMenu menu;
        /// <summary>
        /// One reference shared by Login, the LAN searches, the macro progress and the voice flows.
        /// Each new dialog overwrites the previous reference, so every dismissal first checks for
        /// null and IsShowing and ignores errors from Dismiss.
        /// </summary>
        private Android.App.ProgressDialog progressDialog;
        /// <summary>
        /// View inflated from main_progress for macro runs. It is set as the content of the
        /// progress dialog after Show.
        /// </summary>
        private View progressView;
        /// <summary>
        /// Icon in the macro progress view. Each macro step puts the first icon of its ButtonWidget
        /// here.
        /// </summary>
        private ImageView progressIcon;
        /// <summary>
        /// Text in the macro progress view. Macro steps write action names into it, and
        /// OnMacroStatus writes entry and exit timer lists.
        /// </summary>
        private TextView progressMessage;
        /// <summary>
        /// Time the last arm or disarm command was sent. OnMacroStatus clears working only once
        /// more than one second has passed since then, so statuses that arrive right after the
        /// command do not end the wait.
        /// </summary>
        private DateTime sendTime;
        /// <summary>
        /// The macro worker polls this every 100 ms after an arm or disarm. OnMacroStatus clears it
        /// when no zone timer is running, and closing the progress dialog clears it through
        /// DismissEvent.
        /// </summary>
        private bool working = false;
        /// <summary>
        /// Type of the macro action running now, or 0 when idle. OnMacroStatus writes progress text
        /// only for types 1, 2 and 3.
        /// </summary>
        private byte currentAction = 0;
        /// <summary>
        /// True when the last status reported DeviceMode 0. The macro wait loop and the voice arm
        /// handler stop with a spoken warning while it is set.
        /// </summary>
        private bool serviceMode = false;

        /// <summary>
        /// Zones targeted by the current arm or disarm macro step. It is cleared and refilled for
        /// each such step and read by OnMacroStatus to list running timers by name.
        /// </summary>
        private readonly List<Zone> zones = new List<Zone>();

        /// <summary>
        /// Product beans built by GetInventory from store products. LoadPurchasedItems replaces the
        /// entry of each purchased id with one rebuilt from the purchases.
        /// </summary>
        public List<Product> Products { get; set; }
        /// <summary>
        /// Store products returned by the billing queries in GetInventory. FindInAppProduct
        /// searches this list by id.
        /// </summary>
        private IList<InAppBillingProduct> InAppProducts { get; set; }
        /// <summary>
        /// Purchases gathered by LoadPurchasedItems. New results are added to the list, which is
        /// emptied only when GetInventory starts again.
        /// </summary>
        public IList<InAppBillingPurchase> InAppPurchases { get; set; }
        /// <summary>
        /// Set once the app password has matched. OnResume then stops sending the user to the
        /// password view for the rest of this instance's life.
        /// </summary>
        private bool isPassLogged = false;
        /// <summary>
        /// Value of "voice.control", read in ShowLoginView. 1 or 2 shows the speech button, 2 also
        /// starts recognition once by itself, and after a macro run 2 makes the activity finish.
        /// </summary>
        private int voiceCtrl = 0;
        /// <summary>
        /// Blocks a second recognizer while one is pending. It is cleared in OnActivityResult, or
        /// right away when no recognizer activity exists.
        /// </summary>
        private bool isRecording = false;
        /// <summary>
        /// Makes the automatic speech start in voice mode 2 happen once per instance, although
        /// ShowLoginView runs again on every resume.
        /// </summary>
        private bool isActivated = false;
        private Button speechButton;

        /// <summary>
        /// Request code for the speech recognizer. OnActivityResult treats every other request code
        /// as a return from billing.
        /// </summary>
        private readonly int Voice = 10;

        private MainView mainView;

        /// <summary>
        /// Created in OnCreate with this activity as its listener, used by NotifyUser, and stopped
        /// and shut down in OnDestroy.
        /// </summary>
        private TextToSpeech textToSpeech;

        /// <summary>
        /// Static handle to the live activity, exposed through Instance. It is set first in
        /// OnCreate and set back to null in OnDestroy, so callers must expect null.
        /// </summary>
        private static MainActivity instance;

        /// <summary>
        /// Usable display width in pixels, already swapped for landscape by CalculDimensions.
        /// GenerateMenu divides it by the column count.
        /// </summary>
        private int displayWidth;
        /// <summary>
        /// Display height minus the "app.extra.margin" parameter. GenerateMenu takes the bar
        /// heights and bottomHeight from it before dividing by the row count.
        /// </summary>
        private int displayHeight;
        private int titleBarHeight;
        private int statusBarHeight;
        private int navigationBarHeight;

        /// <summary>
        /// Pixels kept free under the menu grid and taken off the height of each cell in
        /// GenerateMenu.
        /// </summary>
        private readonly int bottomHeight = 50;

        /// <summary>
        /// Edit mode for the menu grid. While it is set, OnStatus hides all status icons and titles
        /// the bar with info_prog_mode, and NextPage may move to pages that have no items yet.
        /// </summary>
        public bool MenuDefining { get; set; }

        /// <summary>
        /// Page shown in the grid, set by GenerateMenu. NextPage and PrevPage keep it between 0 and
        /// 10.
        /// </summary>
        public int CurrentPageNo { get; set; }

        public MenuItem Clipboard { get; set; }

        /// <summary>
        /// Puts the version into the window title each time the window attaches. ShowMenuView later
        /// sets the title to empty.
        /// </summary>
        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            Window.SetTitle(string.Format("DraviNor - v{0}", Util.GetVersion(this)));
        }

        /// <summary>
        /// Swipe hook from the base activity. A left swipe moves the grid one page forward.
        /// </summary>
        protected override void GestureLeft()
        {
            NextPage();
        }

        /// <summary>
        /// A right swipe moves the grid one page back. On the login or start view, PrevPage
        /// finishes the activity.
        /// </summary>
        protected override void GestureRight()
        {
            PrevPage();
        }

        /// <summary>
        /// Sets instance before anything else, so static lookups work even if a later step throws.
        /// Every failure is logged and swallowed. If it happens before CreateSiteConnection, Con
        /// stays null and OnResume ends the task.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            instance = this;
            try
            {
                base.OnCreate(bundle);
                // Xamarin.Essentials has to be set up with this activity before any Essentials API
                // is used.
                Xamarin.Essentials.Platform.Init(this, bundle);
                // Registers the Syncfusion license before any Syncfusion control is created.
                SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

                // Trace log entries are removed on every start, so they only cover the current
                // run.
                Database.Instance.DeleteTraceLogItems();
                // Starts the background NeoService on each creation. Starting a service that
                // already runs does not create a second one.
                StartService(new Intent(this, typeof(NeoService)));
                // StartSetup is async void. It returns at its first await, so the billing work
                // runs later while OnCreate goes on.
                StartSetup();

                // Must run before OnResume, which reads Con to choose a view and ends the task
                // when Con is null.
                CreateSiteConnection();

                // Dimensions are measured here first and again before each menu build, because the
                // orientation can change in between.
                CalculDimensions();
                InitPlayServices();
                // Binds to the named speech engine package. OnInit receives the result and sets
                // the default locale only on success.
                textToSpeech = new TextToSpeech(this, this, "com.google.android.tts");
            }
            catch (Exception e)
            {
                // Any failure during setup ends up only in the database log. The activity then
                // goes on to OnResume.
                Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.OnCreate", Message = e.Message, Type = LogItem.TYPE_ERROR, Time = DateTime.Now });
            }
        }

        public static MainActivity Instance => instance;

        /// <summary>
        /// Fills the dimension fields used to size grid cells. In landscape the sides are swapped
        /// when the device reports portrait values, and then the extra margin is taken off the
        /// height. Example: 1080 x 2280 reported in landscape becomes width 2280 and height 1080,
        /// and a margin of 50 leaves 1030.
        /// </summary>
        private void CalculDimensions()
        {
            displayWidth = Util.DisplayWidth(this);
            displayHeight = Util.DisplayHeight(this);

            if (NeoApplication.Orientation == ScreenOrientation.Landscape || NeoApplication.Orientation == ScreenOrientation.ReverseLandscape)
            {
                // Swaps only when width is less than height. A device that already reports
                // landscape values is left as it is.
                if (displayWidth < displayHeight)
                {
                    displayWidth = displayHeight;
                    // Reads the width again, because displayWidth has just been overwritten and
                    // cannot be used as the new height.
                    displayHeight = Util.DisplayWidth(this);
                }
            }

            // Defaults to 50 pixels. Zero or a negative value leaves the height unchanged.
            int margin450 = Database.Instance.GetIntParameter("app.extra.margin", 50);
            if (margin450 > 0)
            {
                displayHeight -= margin450;
            }

            // Bar heights are read fresh each time, since they differ between orientations.
            // GenerateMenu subtracts all three.
            titleBarHeight = Util.TitleBarHeight(this);
            statusBarHeight = Util.StatusBarHeight(this);
            navigationBarHeight = Util.NavigationBarHeight(this);
        }

        /// <summary>
        /// Changes to the grid layout and always starts at page 0. GenerateMenu reads Con.Site, so
        /// a current site is required. mainView is set after the grid is built, and MenuDefining is
        /// reset so a new session starts outside edit mode.
        /// </summary>
        private void ShowMenuView()
        {
            Window.SetTitle("");
            CalculDimensions();

            SetContentView(Resource.Layout.main_menu);

            GenerateMenu(0);

            mainView = MainView.Menu;
            MenuDefining = false;
            RefreshMenuItems();
        }

        /// <summary>
        /// Builds the login form only while InFront is true. Otherwise it does nothing and the
        /// current layout stays. Each call inflates main_login again, so the click handlers below
        /// are attached to new views and do not pile up on old ones.
        /// </summary>
        public void ShowLoginView()
        {
            if (InFront)
            {
                Window.SetTitle(string.Format("DraviNor - v{0}", Util.GetVersion(this)));

                SetContentView(Resource.Layout.main_login);
                ActionBar.SetBackgroundDrawable(new ColorDrawable(Light.Rgb(33, 33, 33)));

                var bridgeButton = FindViewById<ImageView>(Resource.Id.bridgeButton);
                var openListButton = FindViewById<ImageView>(Resource.Id.openListButton);
                // Kept in a field so the automatic start further down can click it.
                speechButton = FindViewById<Button>(Resource.Id.speechButton);

                // Read again on each build, so a change in settings takes effect the next time the
                // form is shown.
                voiceCtrl = Database.Instance.GetIntParameter("voice.control", 0);

                if (voiceCtrl == 1 || voiceCtrl == 2)
                {
                    string rec = PackageManager.FeatureMicrophone;
                    if (rec != "android.hardware.microphone")
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this);
                        builder.SetTitle("You don't seem to have a microphone to record with");

                        builder.SetPositiveButton("OK", delegate (object sender, DialogClickEventArgs e)
                        {
                            speechButton.Visibility = ViewStates.Gone;
                        });
                        builder.Show();
                    }
                    else
                    {
                        // Starts the platform recognizer with a free-form model, one result and
                        // the default locale. The answer comes back in OnActivityResult under the
                        // request code Voice.
                        speechButton.Visibility = ViewStates.Visible;
                        speechButton.Click += delegate
                        {
                            // A second tap while recognition is pending does nothing.
                            if (!isRecording)
                            {
                                try
                                {
                                    isRecording = true;
                                    Intent voiceIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
                                    voiceIntent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
                                    voiceIntent.PutExtra(RecognizerIntent.ExtraMaxResults, 1);
                                    voiceIntent.PutExtra(RecognizerIntent.ExtraLanguage, Locale.Default);
                                    StartActivityForResult(voiceIntent, Voice);
                                }
                                catch (ActivityNotFoundException)
                                {
                                    // With no recognizer activity installed, the flag is reset so
                                    // a later tap can try again, and a dialog explains what is
                                    // missing.
                                    isRecording = false;
                                    new AlertDialog.Builder(this)
                                        .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                        {
                                        })
                                        .SetMessage("Funkcja nie dostępna w tym telefonie!\nProblem można rozwiązać instalując aplikację Google.")
                                        .SetTitle("Rozpoznawanie głosu")
                                        .Show();
                                }
                            }
                        };

                        // In voice mode 2 recognition starts by itself once per instance.
                        // isRecording also prevents a start while an earlier request is still
                        // pending.
                        if (voiceCtrl == 2 && !isRecording && !isActivated)
                        {
                            isActivated = true;
                            speechButton.PerformClick();
                        }
                    }
                }
                else
                {
                    speechButton.Visibility = ViewStates.Gone;
                }

                // The site-related controls are filled only when there is a current site.
                // Otherwise the else branch clears them.
                if (Con != null && Con.Site != null)
                {
                    // The checks run in a fixed order: current site, device phone number, SMS
                    // capability with a ready SIM. The first that fails shows its dialog and stops
                    // the handler before anything is written.
                    bridgeButton.Click += delegate
                    {
                        if (Con.Site == null)
                        {
                            new AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                {
                                })
                                .SetMessage(GetString(Resource.String.message_no_current_site))
                                .SetTitle(GetString(Resource.String.title_sms_control))
                                .Show();

                            return;
                        }

                        if (string.IsNullOrEmpty(Con.Site.DevicePhone))
                        {
                            new AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                {
                                })
                                .SetMessage(GetString(Resource.String.message_no_device_phone))
                                .SetTitle(GetString(Resource.String.title_sms_control))
                                .Show();

                            return;
                        }

                        if (!Util.CanSendSms(this) || !Util.IsSimReady(this))
                        {
                            new AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                {
                                })
                                .SetMessage(GetString(Resource.String.message_no_sim))
                                .SetTitle(GetString(Resource.String.title_sms_control))
                                .Show();

                            return;
                        }

                        // An empty device language becomes "pl" on the in-memory site only. This
                        // handler does not save it.
                        if (string.IsNullOrEmpty(Con.Site.DeviceLang))
                        {
                            Con.Site.DeviceLang = "pl";
                        }

                        // Gets the page with Place 1 and No 0 that this handler prepares before
                        // opening SmsControlActivity. If it is missing, it is created with 3
                        // columns and 4 rows and its new id is stored.
                        var pageItem = Database.Instance.GetPageItem(Con.Site.Id, 1, 0);
                        if (pageItem == null)
                        {
                            pageItem = new PageItem { Site = Con.Site.Id, Place = 1, No = 0, ColumnCount = (byte) 3, RowCount = (byte) 4 };
                            pageItem.Id = Database.Instance.SavePageItem(pageItem);
                        }

                        // On an empty page, three items of Type 1, 2 and 3 are placed in row 0,
                        // columns 0 to 2. Each gets its own saved ZoneSet covering Zone0 and Zone1
                        // and requires the code. Each saved id is written back before the item is
                        // added.
                        pageItem.Items = Database.Instance.GetMenuItems(pageItem.Site, pageItem.Place, pageItem.No).ToList();
                        if (pageItem.Items == null || pageItem.Items.Count == 0)
                        {
                            if (pageItem.Items == null)
                            {
                                pageItem.Items = new List<MenuItem>();
                            }

                            var menuItemA = new MenuItem { Site = pageItem.Site, Place = pageItem.Place, PageNo = pageItem.No, Row = 0, Column = 0, RowSpan = 1, ColumnSpan = 1, Type = 1, CodeRequired = true, ShowZoneScreen = false };
                            var zoneSetA = new ZoneSet { Site = Con.Site.Id, Zone0 = true, Zone1 = true };
                            menuItemA.ZoneSetId = Database.Instance.SaveZoneSet(zoneSetA);
                            menuItemA.ShowZoneScreen = false;
                            menuItemA.CodeRequired = true;
                            menuItemA.Id = Database.Instance.SaveMenuItem(menuItemA);
                            pageItem.Items.Add(menuItemA);

                            var menuItemB = new MenuItem { Site = pageItem.Site, Place = pageItem.Place, PageNo = pageItem.No, Row = 0, Column = 1, RowSpan = 1, ColumnSpan = 1, Type = 2, CodeRequired = true, ShowZoneScreen = false };
                            var zoneSetB = new ZoneSet { Site = Con.Site.Id, Zone0 = true, Zone1 = true };
                            menuItemB.ZoneSetId = Database.Instance.SaveZoneSet(zoneSetB);
                            menuItemB.ShowZoneScreen = false;
                            menuItemB.CodeRequired = true;
                            menuItemB.Id = Database.Instance.SaveMenuItem(menuItemB);
                            pageItem.Items.Add(menuItemB);

                            var menuItemD = new MenuItem { Site = pageItem.Site, Place = pageItem.Place, PageNo = pageItem.No, Row = 0, Column = 2, RowSpan = 1, ColumnSpan = 1, Type = 3, CodeRequired = true, ShowZoneScreen = false };
                            var zoneSetD = new ZoneSet { Site = Con.Site.Id, Zone0 = true, Zone1 = true };
                            menuItemD.ZoneSetId = Database.Instance.SaveZoneSet(zoneSetD);
                            menuItemD.ShowZoneScreen = false;
                            menuItemD.CodeRequired = true;
                            menuItemD.Id = Database.Instance.SaveMenuItem(menuItemD);
                            pageItem.Items.Add(menuItemD);
                        }

                        // Opens SmsControlActivity once the page and its default items exist.
                        var intent = new Intent(this, typeof(SmsControlActivity));

                        StartActivity(intent);
                    };

                    var siteName = FindViewById<TextView>(Resource.Id.loginSiteName);
                    siteName.Text = Con.Site.Name;
                    var code = FindViewById<EditText>(Resource.Id.loginSiteCode);
                    // The stored code is put in the field only when the site keeps codes.
                    // Otherwise the field starts empty.
                    code.Text = Con.Site.SaveCode ? Con.Site.Code : "";
                    var saveCode = FindViewById<CheckBox>(Resource.Id.loginSiteSaveCode);
                    saveCode.Checked = Con.Site.SaveCode;
                    // Login stores the typed code with the site even when saving is off. This
                    // clears it the next time the form is shown and saves the site at once.
                    if (!Con.Site.SaveCode && !string.IsNullOrEmpty(Con.Site.Code))
                    {
                        Con.Site.Code = "";
                        Database.Instance.SaveSite(Con.Site);
                    }
                    
                    // The open-list search is offered only for sites with a local address in Ip2.
                    if (!string.IsNullOrEmpty(Con.Site.Ip2))
                    {
                        openListButton.Visibility = ViewStates.Visible;

                        openListButton.Click += delegate
                        {
                            // The search runs on a background task and reports its progress
                            // through this dialog, which the user can cancel.
                            progressDialog = Android.App.ProgressDialog.Show(this, GetString(Resource.String.title_site_local_search), GetString(Resource.String.message_site_local_search), true);
                            progressDialog.SetCancelable(true);

                            Task.Factory.StartNew(() =>
                            {
                                // FindLocalNeo returns the local address, the found device id,
                                // whether Wi-Fi is on and a value this handler does not use. All
                                // dialogs are then built on the UI thread.
                                var (localIp, deviceId, isWifiEnabled, firstFound) = Util.FindLocalNeo(this, progressDialog);
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    
                                    // A device that matches the current site's DeviceId leads to
                                    // an offer to store the new address in Ip2. Any other device
                                    // only shows an information dialog.
                                    if (deviceId != null)
                                    {
                                        if (deviceId == Con.Site.DeviceId)
                                        {
                                            new AlertDialog.Builder(this)
                                                .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                                {
                                                    // The new address is saved only if the user
                                                    // confirms. Cancel keeps the old Ip2.
                                                    Con.Site.Ip2 = localIp;
                                                    Database.Instance.SaveSite(Con.Site);
                                                })
                                                .SetNegativeButton(GetString(Resource.String.button_cancel), delegate (object sender, DialogClickEventArgs args)
                                                {
                                                })
                                                .SetMessage(string.Format(GetString(Resource.String.message_site_local_detected_new_address), localIp))
                                                .SetTitle(GetString(Resource.String.title_site_local_search))
                                                .Show();
                                        }
                                        else
                                        {
                                            new AlertDialog.Builder(this)
                                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                            {
                                            })
                                            .SetMessage(string.Format(GetString(Resource.String.message_site_local_detected_device2), localIp))
                                            .SetTitle(GetString(Resource.String.title_site_local_search))
                                            .Show();
                                        }
                                    }
                                    else if (!isWifiEnabled)
                                    {
                                        new AlertDialog.Builder(this)
                                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                            {
                                            })
                                            .SetMessage(GetString(Resource.String.message_site_local_no_wifi))
                                            .SetTitle(GetString(Resource.String.title_site_local_search))
                                            .Show();
                                    }
                                    else
                                    {
                                        new AlertDialog.Builder(this)
                                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                            {
                                            })
                                            .SetMessage(GetString(Resource.String.message_site_local_detected))
                                            .SetTitle(GetString(Resource.String.title_site_local_search))
                                            .Show();
                                    }
                                });
                            });
                        };
                    }
                    else
                    {
                        openListButton.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    // With no current site the fields are cleared and the local search button is
                    // hidden.
                    FindViewById<TextView>(Resource.Id.loginSiteName).Text = "";
                    FindViewById<EditText>(Resource.Id.loginSiteCode).Text = "";
                    FindViewById<CheckBox>(Resource.Id.loginSiteSaveCode).Checked = false;
                    openListButton.Visibility = ViewStates.Gone;
                }


                var loginButton = FindViewById<Button>(Resource.Id.loginButton);

                // Tapping the site name opens the site list with action 1, the same action the
                // bookmark popup entry uses.
                FindViewById<TextView>(Resource.Id.loginSiteName).Click += delegate
                {
                    var siteListIntent = new Intent(this, typeof(SitesActivity));
                    siteListIntent.PutExtra("action", 1);
                    StartActivity(siteListIntent);
                };

                loginButton.Click += delegate
                {
                    var licenseSeens = Database.Instance.GetDateParameter("licence.check.time", DateTime.Now.AddDays(-365));
                    var isLicenseFreeVersion = (licenseSeens < DateTime.Now.AddDays(-92));

                    // A login needs a current site. Without one a dialog is shown and nothing is
                    // sent.
                    if (Con == null || Con.Site == null)
                    {
                        new AlertDialog.Builder(this)
                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                            {
                            })
                            .SetMessage(GetString(Resource.String.message_no_current_site))
                            .SetTitle(GetString(Resource.String.button_login))
                            .Show();

                        return;
                    }

                    var code = FindViewById<EditText>(Resource.Id.loginSiteCode).Text;
                    // Codes shorter than 4 characters are refused here. Automatic login in
                    // OnResume goes further and requires exactly 4.
                    if (code == null || code.Length < 4)
                    {
                        new AlertDialog.Builder(this)
                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                            {
                            })
                            .SetMessage(GetString(Resource.String.message_no_code))
                            .SetTitle(GetString(Resource.String.button_login))
                            .Show();

                        return;
                    }

                    // The typed code and the save flag go onto the in-memory site before Login.
                    // Login writes them to the database only after a successful login.
                    Con.Site.Code = code;
                    var saveCode = FindViewById<CheckBox>(Resource.Id.loginSiteSaveCode);
                    Con.Site.SaveCode = saveCode.Checked;

                    // Hides the soft keyboard so the progress dialog and the menu are not covered.
                    var inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
                    if (CurrentFocus != null)
                    {
                        inputMethodManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
                    }

                    // Not a demo and no callbacks, so a successful login ends in the grid menu and
                    // a failure returns to this form.
                    Login(false, false, null, null);
                };

                var loginScreen = FindViewById<LinearLayout>(Resource.Id.mainLayout);
                // The "orientation.horizontally" flag selects the background drawable and makes
                // the login bar 38 dp instead of 48 dp high.
                var f = Database.Instance.GetBoolParameter("orientation.horizontally", false);
                loginScreen.SetBackgroundResource(f ? Resource.Drawable.bg_portret2 : Resource.Drawable.bg_portret);
                LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Util.DpiToPixels(this, f ? 38 : 48));
                FindViewById<LinearLayout>(Resource.Id.loginLayout).LayoutParameters = lp;

                // mainView is set before RefreshMenuItems, which hides every options item outside
                // the Menu view.
                mainView = MainView.Login;
                RefreshMenuItems();
            }
        }

        /// <summary>
        /// Builds the start page with four image buttons that share one press pattern. Down plays a
        /// click and shows the pressed image. Up shows the idle image again and runs the action
        /// unless the finger was dragged. Any exception in a handler only restores the idle image.
        /// </summary>
        public void ShowStartView()
        {
            Window.SetTitle(string.Format("DraviNor - v{0}", Util.GetVersion(this)));

            SetContentView(Resource.Layout.main_start);
            ActionBar.SetBackgroundDrawable(new ColorDrawable(Light.Rgb(33, 33, 33)));

            var startDemo = FindViewById<ImageButton>(Resource.Id.startDemo);
            startDemo.Touch += delegate (object sender, View.TouchEventArgs args)
            {
                try
                {
                    switch (args.Event.Action)
                    {
                        case MotionEventActions.Move:
                            isMove = true;
                            break;
                        case MotionEventActions.Down:
                            isMove = false;
                            xPos = args.Event.GetX();
                            yPos = args.Event.GetY();
                            startDemo.PlaySoundEffect(SoundEffects.Click);
                            startDemo.SetImageResource(Resource.Drawable.start_demo2);
                            break;
                        case MotionEventActions.Up:
                            // The action is skipped only when a Move was seen and the finger ended
                            // at least moveThreshold pixels away on either axis. Small jitter
                            // during a press still counts as a tap.
                            if (isMove && (Math.Abs(args.Event.GetX() - xPos) >= moveThreshold || Math.Abs(args.Event.GetY() - yPos) >= moveThreshold))
                            {
                                startDemo.SetImageResource(Resource.Drawable.start_demo1);
                                return;
                            }

                            startDemo.SetImageResource(Resource.Drawable.start_demo1);
                            // The demo site is reused if it exists. Otherwise it is built from the
                            // SiteConnection demo constants, saved, and its id stored as
                            // "start.site.id". Login is called with demo set, so any failure
                            // returns to this start page.
                            var s = Database.Instance.GetSiteDemo();
                            if (s == null)
                            {
                                s = new Site { Name = "Ellelio Demo", IsDemo = true, Code = SiteConnection.DemoCode, DeviceId = SiteConnection.DemoDeviceId, DevicePhone = SiteConnection.DemoDevicePhone, TcpCode = SiteConnection.DemoTcpCode, ViaBridge = false, Ip = SiteConnection.DemoHost, Port = SiteConnection.DemoPort, Ip2 = null, SaveCode = true };
                                var i = Database.Instance.SaveSite(s);
                                s.Id = i;
                                Database.Instance.SaveIntParameter("start.site.id", i);
                            }
                            Con.Site = s;
                            Login(true, false, null, null);
                            break;
                    }
                }
                catch (Exception)
                {
                    startDemo.SetImageResource(Resource.Drawable.start_demo1);
                }
            };

            var startQrScan = FindViewById<ImageButton>(Resource.Id.startQrScan);
            startQrScan.Touch += delegate (object sender, View.TouchEventArgs args)
            {
                try
                {
                    switch (args.Event.Action)
                    {
                        case MotionEventActions.Move:
                            isMove = true;
                            break;
                        case MotionEventActions.Down:
                            isMove = false;
                            xPos = args.Event.GetX();
                            yPos = args.Event.GetY();
                            startQrScan.PlaySoundEffect(SoundEffects.Click);
                            startQrScan.SetImageResource(Resource.Drawable.start_scanqr2);
                            break;
                        case MotionEventActions.Up:
                            if (isMove && (Math.Abs(args.Event.GetX() - xPos) >= moveThreshold || Math.Abs(args.Event.GetY() - yPos) >= moveThreshold))
                            {
                                startQrScan.SetImageResource(Resource.Drawable.start_scanqr1);
                                return;
                            }

                            startQrScan.SetImageResource(Resource.Drawable.start_scanqr1);
                            // Opens the site editor with "scanQr" set to 1.
                            var siteIntent = new Intent(this, typeof(SiteActivity));
                            siteIntent.PutExtra("scanQr", 1);
                            StartActivity(siteIntent);
                            break;
                    }
                }
                catch (Exception)
                {
                    startQrScan.SetImageResource(Resource.Drawable.start_scanqr1);
                }
            };

            var startLanScan = FindViewById<ImageButton>(Resource.Id.startLanScan);
            startLanScan.Touch += delegate (object sender, View.TouchEventArgs args)
            {
                try
                {
                    switch (args.Event.Action)
                    {
                        case MotionEventActions.Move:
                            isMove = true;
                            break;
                        case MotionEventActions.Down:
                            isMove = false;
                            xPos = args.Event.GetX();
                            yPos = args.Event.GetY();
                            startLanScan.PlaySoundEffect(SoundEffects.Click);
                            startLanScan.SetImageResource(Resource.Drawable.start_scanlan2);
                            break;
                        case MotionEventActions.Up:
                            if (isMove && (Math.Abs(args.Event.GetX() - xPos) >= moveThreshold || Math.Abs(args.Event.GetY() - yPos) >= moveThreshold))
                            {
                                startLanScan.SetImageResource(Resource.Drawable.start_scanlan1);
                                return;
                            }

                            startLanScan.SetImageResource(Resource.Drawable.start_scanlan1);

                            // Runs the same local search as the login form. Here a found device is
                            // matched against all saved sites by device id instead of only the
                            // current one.
                            progressDialog = Android.App.ProgressDialog.Show(this, GetString(Resource.String.title_site_local_search), GetString(Resource.String.message_site_local_search), true);
                            progressDialog.SetCancelable(true);

                            Task.Factory.StartNew(() =>
                            {
                                var (localIp, deviceId, isWifiEnabled, firstFound) = Util.FindLocalNeo(this, progressDialog);
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    
                                    if (deviceId != null)
                                    {
                                        // A known device gets its Ip2 updated only when the
                                        // address changed. It then becomes the current and start
                                        // site, and the login form is shown.
                                        var site = Database.Instance.GetSiteByDeviceId(deviceId);
                                        if (site != null)
                                        {
                                            if (site.Ip2 != localIp)
                                            {
                                                site.Ip2 = localIp;
                                                Database.Instance.SaveSite(site);
                                            }
                                            Con.Site = site;
                                            Database.Instance.SaveIntParameter("start.site.id", site.Id);
                                            ShowLoginView();
                                        }
                                        else
                                        {
                                            new AlertDialog.Builder(this)
                                                .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object s, DialogClickEventArgs a)
                                                {
                                                    // After confirmation an unknown device becomes a new
                                                    // bridge site with the default name. It is saved,
                                                    // made current and start site, and opened in
                                                    // SiteActivity by id so it can be completed there.
                                                    site = new Site { Ip2 = localIp, DeviceId = deviceId, ViaBridge = true, Name = GetString(Resource.String.title_default_site_name) };
                                                    site.Id = Database.Instance.SaveSite(site);
                                                    Con.Site = site;
                                                    Database.Instance.SaveIntParameter("start.site.id", site.Id);
                                                    var addIntent = new Intent(this, typeof(SiteActivity));
                                                    addIntent.PutExtra("siteId", Con.Site.Id);
                                                    StartActivity(addIntent);
                                                })
                                                .SetNegativeButton(GetString(Resource.String.button_cancel), delegate (object s, DialogClickEventArgs a)
                                                {
                                                })
                                                .SetMessage(string.Format(GetString(Resource.String.message_site_local_detected_new_address), localIp))
                                                .SetTitle(GetString(Resource.String.title_site_local_search))
                                                .Show();
                                        }
                                    }
                                    else if (!isWifiEnabled)
                                    {
                                        new AlertDialog.Builder(this)
                                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object s, DialogClickEventArgs a)
                                            {
                                            })
                                            .SetMessage(GetString(Resource.String.message_site_local_no_wifi))
                                            .SetTitle(GetString(Resource.String.title_site_local_search))
                                            .Show();
                                    }
                                    else
                                    {
                                        new AlertDialog.Builder(this)
                                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object s, DialogClickEventArgs a)
                                            {
                                            })
                                            .SetMessage(GetString(Resource.String.message_site_local_detected))
                                            .SetTitle(GetString(Resource.String.title_site_local_search))
                                            .Show();
                                    }
                                });
                            });

                            break;
                    }
                }
                catch (Exception)
                {
                    startLanScan.SetImageResource(Resource.Drawable.start_scanlan1);
                }
            };

            var startAddSite = FindViewById<ImageButton>(Resource.Id.startAddSite);
            startAddSite.Touch += delegate (object sender, View.TouchEventArgs args)
            {
                try
                {
                    switch (args.Event.Action)
                    {
                        case MotionEventActions.Move:
                            isMove = true;
                            break;
                        case MotionEventActions.Down:
                            isMove = false;
                            xPos = args.Event.GetX();
                            yPos = args.Event.GetY();
                            startAddSite.PlaySoundEffect(SoundEffects.Click);
                            startAddSite.SetImageResource(Resource.Drawable.start_add2);
                            break;
                        case MotionEventActions.Up:
                            if (isMove && (Math.Abs(args.Event.GetX() - xPos) >= moveThreshold || Math.Abs(args.Event.GetY() - yPos) >= moveThreshold))
                            {
                                startAddSite.SetImageResource(Resource.Drawable.start_add1);
                                return;
                            }
                            
                            startAddSite.SetImageResource(Resource.Drawable.start_add1);
                            // Opens an empty site editor.
                            var siteIntent = new Intent(this, typeof(SiteActivity));
                            StartActivity(siteIntent);
                            break;
                    }
                }
                catch (Exception)
                {
                    startAddSite.SetImageResource(Resource.Drawable.start_add1);
                }
            };

            var mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);

            var contentButtons = FindViewById<LinearLayout>(Resource.Id.contentButtons);
            // The same LayoutParams object is kept so the orientation checkbox can change its
            // bottom margin later.
            var lp = contentButtons.LayoutParameters as LinearLayout.LayoutParams;
            var f = Database.Instance.GetBoolParameter("orientation.horizontally", false);
            mainLayout.SetBackgroundResource(f ? Resource.Drawable.bg_portret2 : Resource.Drawable.bg_portret);

            // The bottom margin is 40 dp in horizontal mode and 120 dp otherwise, with fixed
            // 15-pixel side margins.
            lp.SetMargins(15, 0, 15, f ? Util.DpiToPixels(this, 40) : Util.DpiToPixels(this, 120));

            var orientationHorizontally = FindViewById<CheckBox>(Resource.Id.startOrientationHorzCheck);
            orientationHorizontally.Checked = f;
            // Saves the flag, updates NeoApplication, applies the orientation, then sets the
            // background and margin for the new mode.
            orientationHorizontally.CheckedChange += delegate (object o, CompoundButton.CheckedChangeEventArgs e)
            {
                var horizontally = (o as CheckBox).Checked;
                Database.Instance.SaveBoolParameter("orientation.horizontally", horizontally);
                NeoApplication.OrientationHorizontally = horizontally;
                NeoApplication.ChangeOrientation(this);

                mainLayout.SetBackgroundResource(horizontally ? Resource.Drawable.bg_portret2 : Resource.Drawable.bg_portret);

                lp.SetMargins(15, 0, 15, horizontally ? Util.DpiToPixels(this, 40) : Util.DpiToPixels(this, 120));
            };

            var r = Database.Instance.GetBoolParameter("orientation.reverse", false);
            var orientationReverse = FindViewById<CheckBox>(Resource.Id.startOrientationReverseCheck);
            orientationReverse.Checked = r;
            // The reverse flag is saved and applied the same way. The layout stays as it is.
            orientationReverse.CheckedChange += delegate (object o, CompoundButton.CheckedChangeEventArgs e)
            {
                var reverse = (o as CheckBox).Checked;
                Database.Instance.SaveBoolParameter("orientation.reverse", reverse);
                NeoApplication.OrientationReverse= reverse;
                NeoApplication.ChangeOrientation(this);
            };

            mainView = MainView.Start;
            RefreshMenuItems();
        }

        /// <summary>
        /// Shows the app password form. The stored password is read once when the form is built. A
        /// match needs at least 4 characters and exact equality, and then sets isPassLogged, shows
        /// the login form and runs OnResume again so the start site and automatic login are
        /// applied.
        /// </summary>
        public void ShowPasswordView()
        {
            Window.SetTitle(string.Format("DraviNor - v{0}", Util.GetVersion(this)));

            SetContentView(Resource.Layout.main_password);

            var passwordButton = FindViewById<Button>(Resource.Id.passwordButton);
            var passwordCode = FindViewById<EditText>(Resource.Id.passwordCode);

            var pass = Database.Instance.GetStringParameter("app.password", null);

            passwordButton.Click += delegate
            {
                // Input that is empty or shorter than 4 characters gets the syntax message and is
                // never compared.
                if (!string.IsNullOrEmpty(passwordCode.Text) && passwordCode.Text.Length >= 4)
                {
                    if (passwordCode.Text == pass)
                    {
                        isPassLogged = true;
                        ShowLoginView();
                        OnResume();
                    }
                    else
                    {
                        // On a wrong password the field is cleared and focused again when the
                        // dialog is confirmed.
                        new AlertDialog.Builder(this)
                        .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                        {
                            passwordCode.Text = "";
                            passwordCode.RequestFocus();
                        })
                        .SetMessage(GetString(Resource.String.message_invalid_password))
                        .SetTitle(GetString(Resource.String.title_password))
                        .Show();
                    }
                }
                else
                {
                    new AlertDialog.Builder(this)
                        .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                        {
                        })
                        .SetMessage(GetString(Resource.String.message_invalid_password_syntax))
                        .SetTitle(GetString(Resource.String.title_password))
                        .Show();
                }
            };

            var mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);
            var f = Database.Instance.GetBoolParameter("orientation.horizontally", false);
            mainLayout.SetBackgroundResource(f ? Resource.Drawable.bg_portret2 : Resource.Drawable.bg_portret);

            var orientationHorizontally = FindViewById<CheckBox>(Resource.Id.startOrientationHorzCheck);
            orientationHorizontally.Checked = f;
            // Same orientation controls as the start page, but this layout has no button margin to
            // change.
            orientationHorizontally.CheckedChange += delegate (object o, CompoundButton.CheckedChangeEventArgs e)
            {
                var horizontally = (o as CheckBox).Checked;
                Database.Instance.SaveBoolParameter("orientation.horizontally", horizontally);
                NeoApplication.OrientationHorizontally = horizontally;
                NeoApplication.ChangeOrientation(this);

                mainLayout.SetBackgroundResource(horizontally ? Resource.Drawable.bg_portret2 : Resource.Drawable.bg_portret);
            };

            var r = Database.Instance.GetBoolParameter("orientation.reverse", false);
            var orientationReverse = FindViewById<CheckBox>(Resource.Id.startOrientationReverseCheck);
            orientationReverse.Checked = r;
            orientationReverse.CheckedChange += delegate (object o, CompoundButton.CheckedChangeEventArgs e)
            {
                var reverse = (o as CheckBox).Checked;
                Database.Instance.SaveBoolParameter("orientation.reverse", reverse);
                NeoApplication.OrientationReverse = reverse;
                NeoApplication.ChangeOrientation(this);
            };

            ActionBar.SetBackgroundDrawable(new ColorDrawable(Light.Rgb(33, 33, 33)));

            mainView = MainView.Password;
            RefreshMenuItems();
        }

        /// <summary>
        /// Sets which options items are visible for the current view. In the Menu view the licence,
        /// settings and sites items show and the others stay hidden until OnStatus uses them as
        /// status icons. Every other view hides all of them. Does nothing before the menu exists.
        /// </summary>
        private void RefreshMenuItems()
        {
            if (mainView == MainView.Menu)
            {
                if (menu != null)
                {
                    menu.FindItem(Resource.Id.menu_licence).SetVisible(true);
                    menu.FindItem(Resource.Id.menu_settings).SetVisible(true);
                    menu.FindItem(Resource.Id.menu_about).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_module_activation).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_module_restart).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_reset_database).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_messages).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_failures).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_sites).SetVisible(true);
                }
            }
            else
            {
                if (menu != null)
                {
                    menu.FindItem(Resource.Id.menu_licence).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_settings).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_about).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_module_activation).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_module_restart).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_reset_database).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_messages).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_failures).SetVisible(false);
                    menu.FindItem(Resource.Id.menu_sites).SetVisible(false);
                }
            }
        }

        /// <summary>
        /// Measures again and rebuilds the current page, for callers that changed the grid size or
        /// orientation.
        /// </summary>
        public void RefreshMenu()
        {
            CalculDimensions();
            GenerateMenu(this.CurrentPageNo);
        }

        /// <summary>
        /// Fills the grid for one page of Place 0. Grid size comes from the site's "menu.gridsize"
        /// parameter and the tablet flag. A missing page is created and saved. Each cell gets the
        /// stored item at that position or a blank Type 0 item. Afterwards the last known status
        /// and extended status are sent to the new widgets, so they show the current state at once.
        /// </summary>
        public void GenerateMenu(int pageNo)
        {
            try
            {
                // Common.GetGridDimensions turns the stored size setting and the tablet flag into
                // a column and row count, each small enough for a byte.
                var (w, h) = Common.GetGridDimensions(Database.Instance.GetIntParameter("site." + Con.Site.Id + ".menu.gridsize", 0), Util.IsTablet(this));
                byte menuGridColumnCount = w;
                byte menuGridRowCount = h;

                CurrentPageNo = pageNo;

                // Only the menu layout has this grid. In any other view the lookup returns null
                // and nothing is built.
                var menuGridLayout = FindViewById<GridLayout>(Resource.Id.gridLayout);

                if (menuGridLayout != null)
                {
                    // Removes the widgets of the previous page, so every call builds the page
                    // again from the database.
                    menuGridLayout.RemoveAllViews();

                    PageItem pageItem = Database.Instance.GetPageItem(Con.Site.Id, 0, pageNo);

                    if (pageItem == null)
                    {
                        // page not defined
                        pageItem = new PageItem
                        {
                            Site = Con.Site.Id,
                            Place = 0,
                            No = (byte)pageNo,
                            RowCount = menuGridRowCount,
                            ColumnCount = menuGridColumnCount,
                            Items = new List<MenuItem>()
                        };

                        // Only a new page is saved. For an existing page the new row and column
                        // counts below change the in-memory object only.
                        Database.Instance.SavePageItem(pageItem);
                    }
                    else
                    {
                        //page defined, but need refresh
                        pageItem.RowCount = menuGridRowCount;
                        pageItem.ColumnCount = menuGridColumnCount;
                    }

                    var menuItems = Database.Instance.GetMenuItems(Con.Site.Id, 0, pageNo).ToList();
                    // Common.RotateMenu changes the loaded items in place to fit the current row
                    // and column counts before they are placed.
                    Common.RotateMenu(menuItems, menuGridRowCount, menuGridColumnCount);

                    if (pageItem != null)
                    {
                        menuGridLayout.ColumnCount = pageItem.ColumnCount;
                        menuGridLayout.RowCount = pageItem.RowCount;

                        for (int row = 0; row < menuGridLayout.RowCount; row++)
                        {
                            for (int column = 0; column < menuGridLayout.ColumnCount; column++)
                            {
                                // When two items claim the same cell, the first one returned wins
                                // and the other is not shown.
                                var menuItem = menuItems.Where(mi => mi.Row == row && mi.Column == column).FirstOrDefault();
                                // Blank cells get an unsaved Type 0 item, so every cell holds a
                                // widget and the grid keeps its shape.
                                if (menuItem == null) { menuItem = new MenuItem { Type = 0, Column = (byte)column, Row = (byte)row, PageNo = (byte)pageNo, Place = 0, Site = Con.Site.Id }; }

                                // Cell width comes from integer division. Example: 1080 pixels
                                // over 4 columns gives 270 per cell.
                                int width = displayWidth / menuGridLayout.ColumnCount;
                                // Example: height 2230 minus title 168, status 63, navigation 126
                                // and bottom 50 leaves 1823. Over 5 rows that is 364 pixels per
                                // cell, with the remainder dropped.
                                int height = (displayHeight - titleBarHeight - statusBarHeight - navigationBarHeight - bottomHeight) / menuGridLayout.RowCount;

                                menuItem.WidgetWidth = width;
                                menuItem.WidgetHeight = height;

                                menuItem.RowCount = menuGridLayout.RowCount;
                                menuItem.ColumnCount = menuGridLayout.ColumnCount;

                                var menuWidget = WidgetFactory.GetWidget(this, menuItem);
                                menuWidget.LayoutParameters = new FrameLayout.LayoutParams(width, height);
                                // Each widget gets the shared connection and the current site, so
                                // it can send commands and match statuses to this site.
                                menuWidget.Con = Con;
                                menuWidget.Site = Con.Site;
                                menuGridLayout.AddView(menuWidget);
                            }
                        }

                        if (Con != null && Con.LastStatus != null)
                        {
                            for (int i = 0; i < menuGridLayout.ChildCount; i++)
                            {
                                // A child that is not a MenuItemWidget becomes null here. The try
                                // block then swallows the failed call, as it does any other widget
                                // error.
                                MenuItemWidget mw = menuGridLayout.GetChildAt(i) as MenuItemWidget;
                                try
                                {
                                    mw.OnStatus(Con.Site, Con.LastStatus);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }

                        if (Con != null && Con.LastExtStatus != null)
                        {
                            for (int i = 0; i < menuGridLayout.ChildCount; i++)
                            {
                                MenuItemWidget mw = menuGridLayout.GetChildAt(i) as MenuItemWidget;
                                try
                                {
                                    mw.OnExtStatus(Con.Site, Con.LastExtStatus);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure leaves the grid in whatever state it had reached, and only the
                // message is logged.
                Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.GenerateMenu", Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = e.Message });
            }
        }

        /// <summary>
        /// Logs in to the current site. A dialog that cannot be cancelled is shown first. A worker
        /// thread then checks licences, connects, logs in and maps the result code. Without
        /// callbacks, success opens the menu. With callbacks, onSuccess runs on the worker thread
        /// and onFailure runs on the UI thread before the view changes. demo decides whether
        /// failures return to the start page or the login form. localPortsBusy is passed on to
        /// Connect.
        /// </summary>
        private void Login(bool demo, bool localPortsBusy, System.Action onSuccess, System.Action onFailure)
        {
            progressDialog = Android.App.ProgressDialog.Show(this, GetString(Resource.String.button_login), GetString(Resource.String.message_login_wait), true);
            progressDialog.SetCancelable(false);
            // If the dialog is cancelled, the connection is closed with reason 1. Cancelling
            // becomes possible only after Connect returns.
            progressDialog.CancelEvent += delegate
            {
                Con.Close(1);
            };

            new Thread(new ThreadStart(delegate
            {
                try
                {
                    // Common.CheckLicense sets the licence fields on Con. The imported licence
                    // below is used only when that check leaves IsNeoLicence false.
                    Common.CheckLicense(Con);

                    //In case no Neo active connection, check for imported license
                    if (!Con.IsNeoLicence)
                    {
                        // A licence imported by ScanLicense counts only when its stored device id
                        // equals the current site's DeviceId.
                        var deviceId = Common.GetParamVals("imported.license.deviceid", null);
                        if (!string.IsNullOrEmpty(deviceId) && deviceId == Con.Site.DeviceId)
                        {
                            var licenceId = Common.GetParamVals("imported.license.id", null);
                            // The stored type selects LicenseType: 2 gives 9; 1 gives 8 when the
                            // licence time is within the last 400 days and 20 otherwise; any other
                            // positive type gives 20. Example: type 1 stamped 500 days ago gives
                            // 20. Each case sets IsNeoLicence.
                            var t = (byte)Common.GetParamVali("imported.license.type", 0);
                            if (!string.IsNullOrEmpty(licenceId) && t > 0)
                            {
                                // A missing time defaults to now, so a type 1 licence without a
                                // stored time counts as recent.
                                var licenceTime = Common.GetParamVald("imported.license.time", DateTime.Now);
                                if (t == 2)
                                {
                                    Con.LicenseType = 9;
                                    Con.IsNeoLicence = true;
                                }
                                else if (t == 1)
                                {
                                    if (licenceTime > DateTime.Now.AddDays(-400))
                                    {
                                        Con.LicenseType = 8;
                                        Con.IsNeoLicence = true;
                                    }
                                    else
                                    {
                                        Con.LicenseType = 20;
                                        Con.IsNeoLicence = true;
                                    }
                                }
                                else
                                {
                                    Con.LicenseType = 20;
                                    Con.IsNeoLicence = true;
                                }
                                Con.LicenseTime = licenceTime;
                                Con.LicenseId = licenceId;
                            }
                        }
                    }

                    // A direct site, meaning no bridge and no local Ip2, needs a host and a
                    // non-zero port. Without them the dialog is dismissed, the "no ports" message
                    // is shown, and the thread ends without trying to connect.
                    if (!Con.Site.ViaBridge && string.IsNullOrEmpty(Con.Site.Ip2))
                    {
                        if (string.IsNullOrEmpty(Con.Site.Ip) || Con.Site.Port == 0)
                        {
                            // NO PORTS
                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetNegativeButton(GetString(Resource.String.button_cancel), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetMessage(string.Format(GetString(Resource.String.message_server_no_ports)))
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }
                            return;
                        }
                    }

                    // Reason 0 closes any earlier session before the new Connect, so two sessions
                    // never run at once.
                    Con.Close(0);
                    // Connect also reports whether the local address was used, which the login
                    // needs. The network name and frequency are not used below.
                    bool success = Con.Connect(localPortsBusy, out bool useLocalAddress, out var ssid, out var frequency);
                    string wifi = null;

                    // The login wait can be cancelled only after the transport is up. Cancelling
                    // then closes the connection through CancelEvent.
                    progressDialog.SetCancelable(true);
                    if (success)
                    {
                        // Login returns 0 on success. Every other value is mapped to its own
                        // message below.
                        int result = Con.Login(useLocalAddress);

                        // Every branch checks IsFinishing before posting to the UI thread, so a
                        // closing activity gets no new views or dialogs.
                        if (!IsFinishing)
                        {
                            RunOnUiThread(() =>
                            {
                                if (progressDialog != null && progressDialog.IsShowing)
                                {
                                    try { progressDialog.Dismiss(); } catch { /**/ }
                                }
                            });
                        }

                        if (result == 0)
                        {
                            if (!IsFinishing)
                            {
                                // The plain login path. The voice flows pass callbacks and go to
                                // the else branch instead.
                                if (onSuccess == null && onFailure == null)
                                {
                                    // The code and save flag are written to the database only when
                                    // they differ from the stored site.
                                    var dbsite = Database.Instance.GetSite(Con.Site.Id);
                                    if (dbsite.SaveCode != Con.Site.SaveCode || dbsite.Code != Con.Site.Code)
                                    {
                                        Database.Instance.SaveSiteSaveCode(Con.Site.Id, Con.Site.SaveCode, Con.Site.Code);
                                    }

                                    if (Con.Channel == SiteConnection.Channels.Tcp && dbsite.Ssid != wifi)
                                    {
                                        Database.Instance.SaveSiteSsid(Con.Site.Id, wifi);
                                    }

                                    // With no Place 0 pages this is the site's first menu.
                                    // menuInBuilding is set before GetConfig, so the OnConfig that
                                    // answers it builds the menu while a structure progress dialog
                                    // is shown.
                                    if (Database.Instance.GetSitePageItems(Con.Site.Id).Where(p => p.Place == 0).Count() == 0)
                                    {
                                        menuInBuilding = true;
                                        Con.GetConfig();

                                        RunOnUiThread(() =>
                                        {
                                            progressDialog = Android.App.ProgressDialog.Show(this, GetString(Resource.String.button_login), GetString(Resource.String.message_login_wait_structure), true);
                                            progressDialog.SetCancelable(true);
                                        });

                                        Con.Start();
                                    }
                                    else
                                    {
                                        // Otherwise the cached config JSON is loaded into
                                        // Con.LastConfig. The separately stored shutter config
                                        // replaces only shutters and shutterGroups, and only when
                                        // a base config exists.
                                        var lastConfig = Database.Instance.GetStringParameter("site." + Con.Site.Id + ".settings", null);
                                        if (lastConfig != null) { Con.LastConfig = JsonConvert.DeserializeObject<Config>(lastConfig); }

                                        var lastShutterCfg = Database.Instance.GetStringParameter("site." + Con.Site.Id + ".shutterscfg", null);
                                        if (lastShutterCfg != null && Con.LastConfig != null) { var sc = JsonConvert.DeserializeObject<Config>(lastShutterCfg); Con.LastConfig.shutters = sc.shutters; Con.LastConfig.shutterGroups = sc.shutterGroups; }

                                        // If the stored settings CRC differs from the module's,
                                        // fresh config is requested. menuInBuilding stays false,
                                        // so the OnConfig that follows does not rebuild the menu.
                                        var settingsCrc = Database.Instance.GetIntParameter("site." + Con.Site.Id + ".settings.crc", 0);
                                        if (settingsCrc != Con.SettingsCrc)
                                        {
                                            //start refresh configuration
                                            Con.GetConfig();
                                        }

                                        // The menu is shown from the cached data straight away,
                                        // and the connection is started after that.
                                        RunOnUiThread(() =>
                                        {
                                            ShowMenuView();
                                        });
                                        Con.Start();
                                    }
                                }
                                else
                                {
                                    // onSuccess runs on this worker thread. Callers must post
                                    // their UI work themselves, as the voice flows do.
                                    onSuccess();
                                }
                            }
                        }
                        else if (result == -100)
                        {
                            // Result -100 closes the connection. A licensed bridge site shows a
                            // toast and tries again with localPortsBusy set. Any other site shows
                            // the "no response" message.
                            Con.Close(1);
                            if (Con.IsNeoLicence && Con.Site.ViaBridge)
                            {
                                //wait for additional connection
                                if (!IsFinishing)
                                {
                                    RunOnUiThread(() =>
                                    {
                                        Android.Widget.Toast.MakeText(this, GetString(Resource.String.title_local_timeout_local_network), Android.Widget.ToastLength.Long).Show();
                                        Login(demo, true, null, null);
                                    });
                                }
                            }
                            else
                            {
                                if (!IsFinishing)
                                {
                                    RunOnUiThread(() =>
                                    {
                                        if (progressDialog != null && progressDialog.IsShowing)
                                        {
                                            try { progressDialog.Dismiss(); } catch { /**/ }
                                        }
                                        onFailure?.Invoke();
                                        if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                        new AlertDialog.Builder(this)
                                        .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                        {
                                        })
                                        .SetMessage(string.Format(GetString(Resource.String.message_site_no_response)))
                                        .SetTitle(GetString(Resource.String.button_login))
                                        .Show();
                                    });
                                }
                            }
                        }
                        else if (result == -201)
                        {
                            // For -201 the OK button of the dialog sends "<code> deviceup" to the
                            // device phone, after the same phone, SMS and SIM checks that
                            // ModuleActivation makes.
                            Con.Close(1);

                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    onFailure?.Invoke();
                                    if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                        if (!string.IsNullOrEmpty(Con.Site.DevicePhone))
                                        {
                                            if (Util.CanSendSms(this) && Util.IsSimReady(this))
                                            {
                                                Util.SendSms(this, Con.Site.DevicePhone, Con.Site.Code + " deviceup");
                                            }
                                            else
                                            {
                                                RunOnUiThread(() =>
                                                    new AlertDialog.Builder(this)
                                                        .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object s, DialogClickEventArgs a)
                                                        {
                                                        })
                                                        .SetMessage(GetString(Resource.String.message_no_sim))
                                                        .SetTitle(GetString(Resource.String.button_forced_reconnect))
                                                        .Show());
                                            }
                                        }
                                        else
                                        {
                                            RunOnUiThread(() =>
                                                    new AlertDialog.Builder(this)
                                                        .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object s, DialogClickEventArgs a)
                                                        {
                                                        })
                                                        .SetMessage(GetString(Resource.String.message_phone_no_phone))
                                                        .SetTitle(GetString(Resource.String.button_forced_reconnect))
                                                        .Show());
                                        }
                                    })
                                    .SetNegativeButton(GetString(Resource.String.button_cancel), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetMessage(string.Format(GetString(Resource.String.message_site_device_disconected)))
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }
                        }
                        else if (result == -204)
                        {
                            // -204 shows the message_site_device_code_nr text and returns to the
                            // start page or login form.
                            Con.Close(1);
                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    onFailure?.Invoke();
                                    if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetMessage(string.Format(GetString(Resource.String.message_site_device_code_nr)))
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }

                        }
                        else if (result == -206)
                        {
                            // -206 shows the connection limit message after closing with reason 1.
                            Con.Close(1);
                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    onFailure?.Invoke();
                                    if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetMessage(string.Format(GetString(Resource.String.message_server_connection_limit)))
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }
                        }
                        else if (result == -205 ||
                            result == -207 ||
                            result == -208 ||
                            result == -209)
                        {
                            // These four codes share one dialog. -205 keeps the default
                            // invalid-syntax text, -207 shows the invalid-code text, -208 the
                            // blocked-code text and -209 the changed-code text.
                            Con.Close(1);
                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    onFailure?.Invoke();
                                    if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                    string message = string.Format(GetString(Resource.String.message_login_code_invalid_syntax));
                                    if (result == -207) { message = string.Format(GetString(Resource.String.message_login_code_invalid)); }
                                    else if (result == -208) { message = string.Format(GetString(Resource.String.message_login_code_blocked)); }
                                    else if (result == -209) { message = string.Format(GetString(Resource.String.message_login_code_changed)); }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetNegativeButton(GetString(Resource.String.button_cancel), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetMessage(message)
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }

                        }
                        else if (result == -202)
                        {
                            // -202 shows the login-blocked message.
                            Con.Close(1);
                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    onFailure?.Invoke();
                                    if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetMessage(string.Format(GetString(Resource.String.message_site_login_blocked)))
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }
                        }
                        else if (result == -203)
                        {
                            // -203 shows the missing-licence message. Its OK button opens
                            // ShopActivity.
                            Con.Close(1);
                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    onFailure?.Invoke();
                                    if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                        StartActivity(new Intent(this, typeof(ShopActivity)));
                                    })
                                    .SetMessage(string.Format(GetString(Resource.String.message_login_licence_missing)))
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }
                        }
                        else if (result == 3)
                        {
                            // Result 3 shows the unspecified login message.
                            Con.Close(1);
                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    onFailure?.Invoke();
                                    if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetMessage(string.Format(GetString(Resource.String.message_login_unspecified)))
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }
                        }
                        else if (result == 2)
                        {
                            // Result 2 shows the invalid-login message.
                            Con.Close(1);

                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    onFailure?.Invoke();
                                    if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetMessage(string.Format(GetString(Resource.String.message_site_login_invalid)))
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }
                        }
                        else if (result == 7)
                        {
                            // Result 7 shows the alarm message.
                            Con.Close(1);

                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    onFailure?.Invoke();
                                    if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetMessage(string.Format(GetString(Resource.String.message_login_alarm)))
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }
                        }
                        else if (result == -3)
                        {
                            // Result -3 shows the module-boot message.
                            Con.Close(1);

                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    onFailure?.Invoke();
                                    if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetMessage(string.Format(GetString(Resource.String.message_login_module_boot)))
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }
                        }
                        else
                        {
                            // Any other code is put into the unknown-result message, so the number
                            // is visible to the user.
                            Con.Close(1);

                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    onFailure?.Invoke();
                                    if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetMessage(string.Format(GetString(Resource.String.message_login_unknown), result))
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }
                        }
                    }
                    else
                    {
                        // When Connect fails, a bridge site without a licence gets the
                        // bridge-only-local message. Every other site gets the service-disabled
                        // message.
                        if (Con.Site.ViaBridge && !Con.IsNeoLicence)
                        {
                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    onFailure?.Invoke();
                                    if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetNegativeButton(GetString(Resource.String.button_cancel), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetMessage(string.Format(GetString(Resource.String.message_bridge_unable_local)))
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }
                        }
                        else
                        {
                            if (!IsFinishing)
                            {
                                RunOnUiThread(() =>
                                {
                                    if (progressDialog != null && progressDialog.IsShowing)
                                    {
                                        try { progressDialog.Dismiss(); } catch { /**/ }
                                    }
                                    onFailure?.Invoke();
                                    if (demo) { ShowStartView(); } else { ShowLoginView(); }
                                    new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                    {
                                    })
                                    .SetMessage(string.Format(GetString(Resource.String.message_site_service_disabled)))
                                    .SetTitle(GetString(Resource.String.button_login))
                                    .Show();
                                });
                            }
                        }
                    }
                }
                catch (TcpConnectException tcpe)
                {
                    // A transport failure is shown with its text through message_login_exception.
                    // Other exceptions use message_login_error below.
                    System.Console.WriteLine(tcpe.Message);

                    if (!IsFinishing)
                    {
                        RunOnUiThread(() =>
                        {
                            if (progressDialog != null && progressDialog.IsShowing)
                            {
                                try { progressDialog.Dismiss(); } catch { /**/ }
                            }
                            onFailure?.Invoke();
                            if (demo) { ShowStartView(); } else { ShowLoginView(); }
                            new AlertDialog.Builder(this)
                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                            {
                            })
                            .SetMessage(string.Format(GetString(Resource.String.message_login_exception), tcpe.Message))
                            .SetTitle(GetString(Resource.String.button_login))
                            .Show();
                        });
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);

                    if (!IsFinishing)
                    {
                        RunOnUiThread(() =>
                        {
                            if (progressDialog != null && progressDialog.IsShowing)
                            {
                                try { progressDialog.Dismiss(); } catch { /**/ }
                            }
                            onFailure?.Invoke();
                            if (demo) { ShowStartView(); } else { ShowLoginView(); }
                            new AlertDialog.Builder(this)
                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                            {
                            })
                            .SetMessage(string.Format(GetString(Resource.String.message_login_error), ex.Message))
                            .SetTitle(GetString(Resource.String.button_login))
                            .Show();
                        });
                    }
                }
            })).Start();
        }

        /// <summary>
        /// Status handler that the voice macro path adds to Con.OnStatus. serviceMode is updated on
        /// the calling thread. The progress text is built on the UI thread from the action label
        /// plus every targeted zone whose timer runs during entry or exit. Example: a zone named
        /// Garage with 25 seconds left on departure adds a line "Garage: 25 s".
        /// </summary>
        private void OnMacroStatus(Site s, NeoModel st)
        {
            serviceMode = st.DeviceMode == (byte)0;

            RunOnUiThread(() =>
            {
                if (currentAction == 1 || currentAction == 2 || currentAction == 3)
                {
                    var res = new StringBuilder();

                    if (currentAction == 1) { res.Append(GetString(Resource.String.message_send_arm)); }
                    else if (currentAction == 2) { res.Append(GetString(Resource.String.message_send_arm_night)); }
                    else { res.Append(GetString(Resource.String.message_send_disarm)); }

                    var isAlarm = false;

                    foreach (Zone z in zones)
                    {
                        // Status zones are looked up by the zone's number, so zones must hold the
                        // numbers of zones the status reports.
                        Zone ts = st.Zones[z.No];

                        if (ts.Timer > 0)
                        {
                            if (ts.OnEntrance || ts.OnDeparture)
                            {
                                res.Append("\n").Append(z.Name).Append(": ").Append(ts.Timer).Append(@" s");
                                isAlarm = true;
                            }
                        }
                    }

                    progressMessage.Text = res.ToString();

                    // working is cleared only when no timer is running and more than a second has
                    // passed since the command. This lets the macro loop move on to the next
                    // action.
                    if (!isAlarm)
                    {
                        if (sendTime < DateTime.Now.AddSeconds(-1)) { working = false; }
                    }
                }
            });
        }

        /// <summary>
        /// Builds the macro progress dialog, which cannot be cancelled. Its Cancel button closes
        /// it. Closing it clears working, which also releases a macro waiting in its arm loop.
        /// </summary>
        private void ShowMacroProgress()
        {
            progressView = LayoutInflater.From(this).Inflate(Resource.Layout.main_progress, null);
            var progressCancel = progressView.FindViewById<Button>(Resource.Id.progressCancel);
            progressIcon = progressView.FindViewById<ImageView>(Resource.Id.progressIcon);
            progressMessage = progressView.FindViewById<TextView>(Resource.Id.progressMessage);
            progressMessage.Text = GetString(Resource.String.message_execute);

            progressDialog = new Android.App.ProgressDialog(this);
            progressDialog.Indeterminate = true;
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            progressDialog.SetCancelable(false);
            progressDialog.SetCanceledOnTouchOutside(false);

            progressDialog.DismissEvent += delegate
            {
                working = false;
            };

            progressCancel.Click += delegate
            {
                if (progressDialog != null && progressDialog.IsShowing)
                {
                    try { progressDialog.Dismiss(); } catch { /**/ }
                }
            };

            progressDialog.Show();
            progressDialog.SetContentView(progressView);
        }

        /// <summary>
        /// Speaks the service-mode warning, then blocks the calling thread for 1500 ms.
        /// </summary>
        private void NotifyMacroWarning()
        {
            NotifyUser(string.Format(GetString(Resource.String.message_send_warning)), 1500);
        }

        /// <summary>
        /// Blocks the calling thread for 1.5 seconds and then finishes the activity.
        /// </summary>
        private void FinishDelayed()
        {
            Thread.Sleep(1500);
            Finish();
        }

        /// <summary>
        /// Works only when Play Services are available. The default Firebase app is initialized
        /// only if it does not exist yet, so it is never registered twice. When the messaging token
        /// differs from the stored "token", the new token is saved and every site is flagged
        /// NotificationCfgChanged so its notification setup is sent again.
        /// </summary>
        private void InitPlayServices()
        {
            if (IsPlayServicesAvailable())
            {
                FirebaseOptions options = new FirebaseOptions.Builder()
                    .SetApplicationId("YOUR_FIREBASE_APP_ID")
                    .SetApiKey("YOUR_FIREBASE_API_KEY")
                    .SetGcmSenderId("YOUR_GCM_SENDER_ID")
                    .Build();

                var apps = FirebaseApp.GetApps(this);
                var initializeApp = false;
                foreach (var app in apps)
                {
                    if (app.Name.Equals(FirebaseApp.DefaultAppName))
                    {
                        initializeApp = true;
                    }
                }
                if (!initializeApp)
                {
                    FirebaseApp.InitializeApp(this, options);
                }

                var token = FirebaseInstanceId.Instance.Token;
                if (token != Database.Instance.GetStringParameter("token", null))
                {
                    Database.Instance.SaveStringParameter("token", token);
                    
                    //resend config request for each site
                    foreach (var s in Database.Instance.GetSites())
                    {
                        s.NotificationCfgChanged = true;
                        Database.Instance.SaveSite(s);                        
                    }
                }
            }
        }

        /// <summary>
        /// Creates the shared connection. Each callback goes to the base activity's matching Push
        /// method unless the activity is finishing, and any exception is swallowed so a failing
        /// screen update cannot break the caller.
        /// </summary>
        private void CreateSiteConnection()
        {
            //create site connection
            Con = new SiteConnection
            {
                OnClosed = (Site site, int reason) =>
                {
                    if (!IsFinishing)
                    {
                        try
                        {
                            PushClosed(site, reason);
                        }
                        catch (Exception)
                        {
                        }
                    }
                },

                OnConfig = (Site site, Config config) =>
                {
                    if (!IsFinishing)
                    {
                        try
                        {
                            PushConfig(site, config);
                        }
                        catch (Exception)
                        {
                        }
                    }
                },

                OnEvents = (Site site, List<Event> events) =>
                {
                    if (!IsFinishing)
                    {
                        try
                        {
                            PushEvents(site, events);
                        }
                        catch (Exception)
                        {
                        }
                    }
                },

                OnPhones = (Site site, List<Contact> phones) =>
                {
                    if (!IsFinishing)
                    {
                        try
                        {
                            PushPhones(site, phones);
                        }
                        catch (Exception)
                        {
                        }
                    }
                },

                OnStates = (Site site, List<NeoModel> states) =>
                {
                    if (!IsFinishing)
                    {
                        try
                        {
                            PushStates(site, states);
                        }
                        catch (Exception)
                        {
                        }
                    }
                },

                OnMessage = (Site site, Message message) =>
                {
                    if (!IsFinishing)
                    {
                        try
                        {
                            PushMessage(site, message);
                        }
                        catch (Exception)
                        {
                        }
                    }
                },

                OnStatus = (Site site, NeoModel model) =>
                {
                    if (!IsFinishing)
                    {
                        try
                        {
                            PushStatus(site, model);
                        }
                        catch (Exception)
                        {
                        }
                    }
                },

                OnExtStatus = (Site site, NeoModelExt model) =>
                {
                    if (!IsFinishing)
                    {
                        try
                        {
                            PushExtStatus(site, model);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The sound, speech and navigation-bar colouring settings are read again on every start,
        /// so changes from the settings screens take effect. Messages and log entries older than 7
        /// days are removed on a background task.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            IsAlarmBeep = Database.Instance.GetBoolParameter("alarm.beep", false);
            IsFailureBeep = Database.Instance.GetBoolParameter("failure.beep", false);
            NotificationSpeek = Database.Instance.GetBoolParameter("notification.speek", false);
            ColoringNavBarAlarms = Database.Instance.GetBoolParameter("coloring.navbar.alarms", true);
            ColoringNavBarFailures = Database.Instance.GetBoolParameter("coloring.navbar.failures", true);
            
            Task.Factory.StartNew(() =>
            {
                Database.Instance.DeleteOldMessages(-7);
                Database.Instance.DeleteOldLogItems(-7);
            });
        }

        /// <summary>
        /// Decides what to show on every resume. A login form that is already shown is built again.
        /// If the connection is not ready or not for the start site, the order is: no sites gives
        /// the start page; password mode 2 gives the password page; voice mode 2 selects the start
        /// site and shows the login form; a start site with a saved 4-character code logs in
        /// automatically once; anything else gives the login form.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            var siteId = Database.Instance.GetIntParameter("start.site.id", 0);
            var sitesCount = Database.Instance.GetSitesCnt();

            if (mainView == MainView.Login) { ShowLoginView(); }
            if (Con != null)
            {
                // A session that is connected, logged in and for the start site is left untouched,
                // so returning from a child activity keeps the menu.
                if (!Con.Connected || !Con.Logged || Con.Site.Id != siteId)
                {
                    try
                    {
                        if (sitesCount == 0)
                        {
                            ShowStartView();
                        }
                        else if (!isPassLogged && Database.Instance.GetIntParameter("app.password.mode", 0) == 2 && Database.Instance.GetStringParameter("app.password", null) != null)
                        {
                            ShowPasswordView();
                        }
                        else if (Database.Instance.GetIntParameter("voice.control", 0) == 2)
                        {
                            if (siteId > 0)
                            {
                                var site = Database.Instance.GetSite(siteId);
                                if (site != null)
                                {
                                    // Closes with reason 1 before the site changes, so the old
                                    // session cannot deliver callbacks for the wrong site.
                                    Con.Close(1);
                                    Con.Site = site;
                                }
                            }

                            ShowLoginView();
                        }
                        else if (siteId > 0)
                        {
                            var site = Database.Instance.GetSite(siteId);
                            if (site != null)
                            {
                                Con.Close(1);
                                Con.Site = site;
                                Database.Instance.SaveIntParameter("start.site.id", Con.Site.Id);

                                // Automatic login requires a stored code of exactly 4 characters
                                // and the save flag. Manual login accepts 4 or more characters.
                                if (!autoTriggered && Con.Site.Code != null && Con.Site.Code.Length == 4 && Con.Site.SaveCode)
                                {
                                    autoTriggered = true; // rotate helper prevention
                                    if (NeoApplication.Orientation == ScreenOrientation.Landscape || NeoApplication.Orientation == ScreenOrientation.ReverseLandscape || NeoApplication.Orientation == ScreenOrientation.ReversePortrait)
                                    {
                                        Login(false, false, null, null);
                                    }
                                    else
                                    {
                                        Login(false, false, null, null);
                                    }
                                }
                                else
                                {
                                    ShowLoginView();
                                }
                            }
                            else
                            {
                                ShowLoginView();
                            }
                        }
                        else
                        {
                            ShowLoginView();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Routing errors are logged with their stack trace. The view stays as it
                        // was.
                        Common.LogError("MainActivity.OnResume", ex.StackTrace);
                    }
                }
            }
            else
            {
                // Con is null only when OnCreate failed before CreateSiteConnection, so the task
                // is closed.
                FinishAndRemoveTask();
            }
        }

        /// <summary>
        /// The menu is stored before RefreshMenuItems is called, so that method can set visibility
        /// at once for the view already shown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.menu = menu;

            MenuInflater.Inflate(Resource.Menu.main_menu, menu);
            RefreshMenuItems();

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Failures opens its screen only when the last status has a non-zero module failure code.
        /// Messages opens the list for the current site with type 0. The site item builds a popup
        /// whose entries depend on mainView.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_failures:
                    if (Con.LastStatus != null && Con.LastStatus.ModFailCodeBinary != 0)
                    {
                        var failIntent = new Intent(this, typeof(FailuresActivity));
                        StartActivity(failIntent);
                    }
                    return true;
                case Resource.Id.menu_messages:
                    var msgIntent = new Intent(this, typeof(MessagesActivity));
                    msgIntent.PutExtra("siteId", Con.Site.Id);
                    msgIntent.PutExtra("type", 0);
                    StartActivity(msgIntent);
                    return true;
                case Resource.Id.menu_site:
                    View v = FindViewById(Resource.Id.menu_site);
                    PopupMenu popup = new PopupMenu(this, v);
                    popup.Inflate(Resource.Menu.site_menu);

                    if (mainView == MainView.Menu)
                    {
                        popup.Menu.FindItem(Resource.Id.site_menu_settings_import).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_license).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_settings_export).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_logs).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_bookmark_import).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_help).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_module_restart).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_module_activation).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_reset_database).SetVisible(false);

                        // The define begin and end entries are offered only on sites that allow
                        // menu editing, and only the one that switches the current mode is
                        // visible.
                        if (Con.Site.CanEditMenu)
                        {
                            if (this.MenuDefining)
                            {
                                popup.Menu.FindItem(Resource.Id.site_menu_define_begin).SetVisible(false);
                            }
                            else
                            {
                                popup.Menu.FindItem(Resource.Id.site_menu_define_end).SetVisible(false);
                            }
                        }
                        else
                        {
                            popup.Menu.FindItem(Resource.Id.site_menu_define_begin).SetVisible(false);
                            popup.Menu.FindItem(Resource.Id.site_menu_define_end).SetVisible(false);
                        }
                    }
                    else if (mainView == MainView.Password)
                    {
                        popup.Menu.FindItem(Resource.Id.site_menu_bookmark_import).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_settings_import).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_license).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_logs).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_bookmark).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_define_begin).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_define_end).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_define_previous).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_define_next).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_disconnect).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_settings).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_module_activation).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_module_restart).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_settings_export).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_about).SetVisible(false);
                    }
                    else
                    {
                        // Login and start views keep settings, help, logs and the site list, and
                        // hide everything that needs a live session.
                        popup.Menu.FindItem(Resource.Id.site_menu_bookmark).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_define_begin).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_define_end).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_define_previous).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_define_next).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_disconnect).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_settings).SetVisible(true);
                        popup.Menu.FindItem(Resource.Id.site_menu_reset_database).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_module_activation).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_module_restart).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_settings_export).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_settings_import).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_license).SetVisible(false);
                        popup.Menu.FindItem(Resource.Id.site_menu_about).SetVisible(false);

                        if (mainView == MainView.Start)
                        {
                            popup.Menu.FindItem(Resource.Id.site_menu_module_activation).SetVisible(false);
                            popup.Menu.FindItem(Resource.Id.site_menu_module_restart).SetVisible(false);
                            popup.Menu.FindItem(Resource.Id.site_menu_settings_export).SetVisible(false);
                        }
                    }

                    popup.MenuItemClick += (s1, arg1) =>
                    {
                        // Switching edit mode sends the last status again, which updates the title
                        // and status icons, and then rebuilds the page so the widgets follow the
                        // new mode.
                        if (arg1.Item.ItemId == Resource.Id.site_menu_define_begin)
                        {
                            MenuDefining = true;
                            OnStatus(Con.Site, Con.LastStatus);
                            GenerateMenu(this.CurrentPageNo);
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_define_end)
                        {
                            MenuDefining = false;
                            OnStatus(Con.Site, Con.LastStatus);
                            GenerateMenu(this.CurrentPageNo);
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_define_next)
                        {
                            NextPage();
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_define_previous)
                        {
                            PrevPage();
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_bookmark)
                        {
                            // Action 1 opens the site list for choosing. Action 2 opens it for
                            // importing sites.
                            var sitesIntent = new Intent(this, typeof(SitesActivity));
                            sitesIntent.PutExtra("action", 1);
                            StartActivity(sitesIntent);
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_bookmark_import)
                        {
                            var sitesIntent = new Intent(this, typeof(SitesActivity));
                            sitesIntent.PutExtra("action", 2);
                            StartActivity(sitesIntent);
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_help)
                        {
                            ShowHelp();
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_module_activation)
                        {
                            ModuleActivation();
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_module_restart)
                        {
                            ModuleRestart();
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_reset_database)
                        {
                            // Asks before resetting. After Common.ResetDatabase a second dialog
                            // finishes the activity once confirmed.
                            new Android.App.AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                {
                                    Common.ResetDatabase();

                                    new Android.App.AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object s, DialogClickEventArgs a)
                                    {
                                        Finish();
                                    })
                                    .SetMessage(GetString(Resource.String.message_reset_restart))
                                    .SetTitle(GetString(Resource.String.title_reset))
                                    .Show();
                                })
                                .SetNegativeButton(GetString(Resource.String.button_cancel), delegate (object sender, DialogClickEventArgs args)
                                {
                                })
                                .SetMessage(GetString(Resource.String.message_reset))
                                .SetTitle(GetString(Resource.String.title_reset))
                                .Show();
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_disconnect)
                        {
                            // Closing with reason 1 and showing the login form ends the session
                            // without logging out.
                            Con.Close(1);
                            ShowLoginView();
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_settings)
                        {
                            // Settings opens LoginSettingsActivity from the login form and
                            // SettingsActivity from the menu.
                            if (mainView == MainView.Login)
                            {
                                var loginsettingsIntent = new Intent(this, typeof(LoginSettingsActivity));
                                StartActivity(loginsettingsIntent);
                            }
                            else if (mainView == MainView.Menu)
                            {
                                var sitesIntent = new Intent(this, typeof(SettingsActivity));
                                StartActivity(sitesIntent);
                            }
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_about)
                        {
                            var sitesIntent = new Intent(this, typeof(InformationActivity));
                            sitesIntent.PutExtra("siteId", Con.Site.Id);
                            StartActivity(sitesIntent);
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_logs)
                        {
                            var logsIntent = new Intent(this, typeof(LogsActivity));
                            StartActivity(logsIntent);
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_settings_export)
                        {
                            // With app password mode 1 or 2 the export waits for a successful
                            // CodeDialog. The values passed to OnSuccess are not used.
                            var pass = Database.Instance.GetIntParameter("app.password.mode", 0);
                            if (pass == 1 || pass == 2)
                            {
                                var codeDialog = new CodeDialog(this);
                                codeDialog.AppPasswordMode = true;
                                codeDialog.OnSuccess = (byte codeNo, bool zone1, bool zone2, bool zone3, bool zone4, string code) =>
                                {
                                    ExportSettings();
                                };
                                codeDialog.Show();
                            }
                            else
                            {
                                ExportSettings();
                            }
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_settings_import)
                        {
                            // Import is guarded the same way and then opens the import file
                            // picker.
                            var pass = Database.Instance.GetIntParameter("app.password.mode", 0);
                            if (pass == 1 || pass == 2)
                            {
                                var codeDialog = new CodeDialog(this);
                                codeDialog.AppPasswordMode = true;
                                codeDialog.OnSuccess = (byte codeNo, bool zone1, bool zone2, bool zone3, bool zone4, string code) =>
                                {
                                    var importIntent = new Intent(this, typeof(SelectImportFileActivity));
                                    StartActivity(importIntent);
                                };
                                codeDialog.Show();
                            }
                            else
                            {
                                var importIntent = new Intent(this, typeof(SelectImportFileActivity));
                                StartActivity(importIntent);
                            }
                        }
                        else if (arg1.Item.ItemId == Resource.Id.site_menu_license)
                        {
                            ScanLicense();
                        }
                    };

                    popup.DismissEvent += (s2, arg2) =>
                    {
                        System.Console.WriteLine("menu dismissed");
                    };

                    popup.Show();
                    
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Sends "&lt;code&gt; deviceup" by SMS to the current site's device phone. Each missing
        /// precondition shows its own dialog: no site, no phone, or no SMS and SIM. A null code
        /// still sends the text " deviceup", as string concatenation turns null into an empty
        /// string.
        /// </summary>
        private void ModuleActivation()
        {
            if (Con != null && Con.Site != null)
            {
                if (!string.IsNullOrEmpty(Con.Site.DevicePhone))
                {
                    if (Util.CanSendSms(this) && Util.IsSimReady(this))
                    {
                        Util.SendSms(this, Con.Site.DevicePhone, Con.Site.Code + " deviceup");
                    }
                    else
                    {
                        RunOnUiThread(() =>
                            new AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object s, DialogClickEventArgs a)
                                {
                                })
                                .SetMessage(GetString(Resource.String.message_no_sim))
                                .SetTitle(GetString(Resource.String.title_module_activation))
                                .Show());
                    }
                }
                else
                {
                    RunOnUiThread(() =>
                        new AlertDialog.Builder(this)
                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                            {
                            })
                            .SetMessage(GetString(Resource.String.message_phone_no_phone))
                            .SetTitle(GetString(Resource.String.title_module_activation))
                            .Show());
                }
            }
            else
            {
                RunOnUiThread(() =>
                    new AlertDialog.Builder(this)
                        .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                        {
                        })
                        .SetMessage(GetString(Resource.String.message_no_current_site))
                        .SetTitle(GetString(Resource.String.title_module_activation))
                        .Show());
            }
        }

        /// <summary>
        /// Opens the manual in whatever app handles the view intent. It picks the Polish document
        /// when the language is "pl" and the English one otherwise. If StartActivity throws, for
        /// example when no app can open the link, a help error dialog is shown.
        /// </summary>
        private void ShowHelp()
        {
            try
            {
                var l = Util.GetLanguage();
                Android.Net.Uri myUri = null;
                if (l.Equals("pl"))
                {
                    myUri = Android.Net.Uri.Parse("https://manuals.example/files/app.pdf");
                }
                else
                {
                    myUri = Android.Net.Uri.Parse("https://manuals.example/files/app_en.pdf");
                }
                var myIntent = new Intent(Intent.ActionView, myUri);
                StartActivity(myIntent);
            }
            catch (Exception)
            {
                RunOnUiThread(() =>
                    new AlertDialog.Builder(this)
                        .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                        {
                        })
                        .SetMessage(GetString(Resource.String.message_about_help_error))
                        .SetTitle(GetString(Resource.String.title_about_help))
                        .Show());
            }
        }

        /// <summary>
        /// Same checks as ModuleActivation, but it sends "&lt;code&gt; restart" and uses the
        /// restart title in its dialogs.
        /// </summary>
        private void ModuleRestart()
        {
            if (Con != null && Con.Site != null)
            {
                if (!string.IsNullOrEmpty(Con.Site.DevicePhone))
                {
                    if (Util.CanSendSms(this) && Util.IsSimReady(this))
                    {
                        Util.SendSms(this, Con.Site.DevicePhone, Con.Site.Code + " restart");
                    }
                    else
                    {
                        RunOnUiThread(() =>
                            new AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object s, DialogClickEventArgs a)
                                {
                                })
                                .SetMessage(GetString(Resource.String.message_no_sim))
                                .SetTitle(GetString(Resource.String.title_module_restart))
                                .Show());
                    }
                }
                else
                {
                    RunOnUiThread(() =>
                        new AlertDialog.Builder(this)
                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                            {
                            })
                            .SetMessage(GetString(Resource.String.message_phone_no_phone))
                            .SetTitle(GetString(Resource.String.title_module_restart))
                            .Show());
                }
            }
            else
            {
                RunOnUiThread(() =>
                    new AlertDialog.Builder(this)
                        .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                        {
                        })
                        .SetMessage(GetString(Resource.String.message_no_current_site))
                        .SetTitle(GetString(Resource.String.title_module_restart))
                        .Show());
            }
        }

        /// <summary>
        /// Scans a licence QR code, which a 10-second timer cancels. Text longer than 31 characters
        /// is split into a 16-character device id, one type digit, a 14-digit yyyyMMddHHmmss time
        /// and the rest as the licence id. Example: 40 characters leave a 9-character id. The parts
        /// are stored under "imported.license.*" for Login. A type that is not a digit or a bad
        /// time throws, and the error is logged.
        /// </summary>
        private async void ScanLicense()
        {
            try
            {
                MobileBarcodeScanner.Initialize(Application);

                var scanner = new MobileBarcodeScanner();
                var scanTimer = new System.Timers.Timer(10000.0);
                scanTimer.Elapsed += delegate
                {
                    scanTimer.Stop();
                    scanner.Cancel();
                };
                scanTimer.Start();
                ZXing.Result result = await scanner.Scan();
                // The timer is stopped after a normal scan so it cannot cancel a later scanner.
                scanTimer.Stop();
                if (result != null)
                {
                    var qr = result.Text;
                    if (!string.IsNullOrEmpty(qr) && qr.Length > 31)
                    {
                        var deviceId = qr.Substring(0, 16);
                        Common.SetParamVals("imported.license.deviceid", deviceId);
                        var t = Convert.ToByte(qr.Substring(16, 1));
                        Common.SetParamVali("imported.license.type", t);
                        var licenceTime = DateTime.ParseExact(qr.Substring(17, 14), "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                        Common.SetParamVald("imported.license.time", licenceTime);
                        var licenceId = qr.Substring(31);
                        Common.SetParamVals("imported.license.id", licenceId);

                        // Plays a short tone once the licence values are stored.
                        new ToneGenerator(Android.Media.Stream.Alarm, 100).StartTone(Tone.CdmaAlertCallGuard, 200);

                        // The information dialog with the device id is shown only when no saved
                        // site has that device id. A known site gets only the tone.
                        var s = Database.Instance.GetSiteByDeviceId(deviceId);
                        if (s == null)
                        {
                            new AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                {
                                })
                                .SetMessage(string.Format(GetString(Resource.String.message_iport_license_ok), deviceId))
                                .SetTitle(GetString(Resource.String.title_license))
                                .Show();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Database.Instance.SaveLogItem(new LogItem { Message = e.Message, Place = "MainActivity.ScanCode", Type = LogItem.TYPE_ERROR, Time = DateTime.Now });
            }
        }

        /// <summary>
        /// Shows the export dialog. With encryption on, the password needs at least 16 characters
        /// and the repeat must be non-empty and equal. The settings, encrypted with that password
        /// or left plain, are written to a fixed file name in the backup folder, replacing any
        /// earlier export. An email with the file is offered only after a successful write.
        /// </summary>
        private void ExportSettings()
        {
            var dialog = new Android.App.Dialog(this);
            dialog.SetTitle(GetString(Resource.String.title_settings_export));
            dialog.SetContentView(Resource.Layout.site_menu_settings_export);

            var exportPassword = dialog.FindViewById<EditText>(Resource.Id.settingsExportPassword);
            exportPassword.Enabled = false;
            var exportRePassword = dialog.FindViewById<EditText>(Resource.Id.settingsExportRePassword);
            exportRePassword.Enabled = false;
            var exportEmail = dialog.FindViewById<CheckBox>(Resource.Id.settingsExportEmail);
            var exportEncrypt = dialog.FindViewById<CheckBox>(Resource.Id.settingsExportEncrypt);
            // Turning encryption off clears both password fields, so an old password cannot end up
            // in a plain export.
            exportEncrypt.Click += delegate
            {
                if (exportEncrypt.Checked)
                {
                    exportPassword.Enabled = true;
                    exportRePassword.Enabled = true;
                }
                else
                {
                    exportPassword.Text = "";
                    exportPassword.Enabled = false;
                    exportRePassword.Text = "";
                    exportRePassword.Enabled = false;
                }
            };

            var exportButton = dialog.FindViewById<Button>(Resource.Id.settingsExportButton);
            exportButton.Click += delegate
            {
                if (exportEncrypt.Checked)
                {
                    if (string.IsNullOrEmpty(exportPassword.Text) || exportPassword.Text.Length < 16)
                    {
                        new AlertDialog.Builder(this)
                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                            {
                                exportPassword.RequestFocus();
                            })
                            .SetMessage(GetString(Resource.String.message_settings_export_no_password))
                            .SetTitle(GetString(Resource.String.title_settings_export))
                            .Show();
                        return;
                    }

                    if (string.IsNullOrEmpty(exportRePassword.Text))
                    {
                        new AlertDialog.Builder(this)
                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                            {
                                exportRePassword.RequestFocus();
                            })
                            .SetMessage(GetString(Resource.String.message_settings_export_no_repassword))
                            .SetTitle(GetString(Resource.String.title_settings_export))
                            .Show();
                        return;
                    }

                    if (string.IsNullOrEmpty(exportRePassword.Text) || exportRePassword.Text != exportPassword.Text)
                    {
                        new AlertDialog.Builder(this)
                            .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                            {
                                exportRePassword.RequestFocus();
                            })
                            .SetMessage(GetString(Resource.String.message_settings_export_password_not_equals))
                            .SetTitle(GetString(Resource.String.title_settings_export))
                            .Show();
                        return;
                    }
                }
                
                string settingsName = "dravinor_settings.neo";

                string settingsFile = System.IO.Path.Combine(Common.GetBackupDirectory(), settingsName);

                // Returns null on failure, and this leads to the failure dialog instead of writing
                // a file.
                var settings = Common.GetSettingsFromDatabase(exportEncrypt.Checked ? exportPassword.Text: null);
                if (settings != null)
                {
                    Common.SaveSettingsToStream(settings,  new System.IO.FileStream(settingsFile, System.IO.FileMode.Create));

                    if (dialog != null && dialog.IsShowing)
                    {
                        dialog.Dismiss();
                    }

                    new AlertDialog.Builder(this)
                        .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                        {
                            if (exportEmail.Checked && System.IO.File.Exists(settingsFile))
                            {
                                // The export time goes into the mail subject so several exports
                                // can be told apart.
                                var exportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                Util.SendEmailWithAttachment(this, string.Format(GetString(Resource.String.settings_export_email_subject), exportTime), GetString(Resource.String.settings_export_email_text), null, settingsFile);
                            }
                        })
                        .SetMessage(GetString(Resource.String.message_settings_export_ok))
                        .SetTitle(GetString(Resource.String.title_settings_export))
                        .Show();
                }
                else
                {
                    if (dialog != null && dialog.IsShowing)
                    {
                        dialog.Dismiss();
                    }

                    new AlertDialog.Builder(this)
                        .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                        {
                            if (dialog != null && dialog.IsShowing)
                            {
                                dialog.Dismiss();
                            }
                        })
                        .SetMessage(GetString(Resource.String.message_settings_export_fail))
                        .SetTitle(GetString(Resource.String.title_settings_export))
                        .Show();
                }
            };

            dialog.Show();
        }

        /// <summary>
        /// Logs out, closes with reason 5 and removes the closed and config callbacks before the
        /// speech engine is shut down. instance is cleared before the base teardown, so static
        /// lookups do not return a destroyed activity.
        /// </summary>
        protected override void OnDestroy()
        {
            if (Con != null)
            {
                Con.Logout();
                Con.Close(5);
                Con.OnClosed = null;
                Con.OnConfig = null;
            }

            if (textToSpeech != null)
            {
                textToSpeech.Stop();
                textToSpeech.Shutdown();
            }

            instance = null;

            base.OnDestroy();
        }

        /// <summary>
        /// Tells every grid widget that the connection closed. Unless the login form is already
        /// shown, it switches there on the UI thread. Reason 4 also shows the authorization-drop
        /// dialog.
        /// </summary>
        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);

            if (!IsFinishing)
            {
                var menuGridLayout = FindViewById<GridLayout>(Resource.Id.gridLayout);
                if (menuGridLayout != null)
                {
                    for (int i = 0; i < menuGridLayout.ChildCount; i++)
                    {
                        MenuItemWidget mw = menuGridLayout.GetChildAt(i) as MenuItemWidget;
                        try
                        {
                            mw.OnClosed(site, reason);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                RunOnUiThread(() =>
                {
                    if (mainView != MainView.Login)
                    {
                        ShowLoginView();
                        if (reason == 4)
                        {
                            new AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                {
                                })
                                .SetMessage(string.Format(GetString(Resource.String.message_site_authorization_drop)))
                                .SetTitle(GetString(Resource.String.title_authorization))
                                .Show();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Acts only on the first config after a first login. The flag is cleared before the build,
        /// so later configs do not build the menu again. Common.BuildMenu writes the menu for the
        /// site, then the structure dialog is dismissed and the menu is shown.
        /// </summary>
        protected override void OnConfig(Site site, Config config)
        {
            base.OnConfig(site, config);

            if (menuInBuilding)
            {
                menuInBuilding = false;
                Common.BuildMenu(site, config, Util.IsTablet(this));

                RunOnUiThread(() =>
                {
                    if (progressDialog != null && progressDialog.IsShowing)
                    {
                        try { progressDialog.Dismiss(); } catch { /**/ }
                    }

                    ShowMenuView();
                });
            }
        }

        /// <summary>
        /// Ignores null models. In the Menu view, options items are reused as status icons: licence
        /// for the connection, settings for the network, about and the module and reset items for
        /// zones 1 to 4, messages for alarm, failures for faults, sites for mains power. Edit mode
        /// hides them all. Afterwards the status goes to every grid widget.
        /// </summary>
        public override void OnStatus(Site site, NeoModel model)
        {
            base.OnStatus(site, model);

            if (model == null) { return; }

            tick++;
            RunOnUiThread(() =>
            {
                bool neo64 = Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;

                if (mainView == MainView.Menu)
                {
                    var statusConnect = menu.FindItem(Resource.Id.menu_licence);
                    var statusNetwork = menu.FindItem(Resource.Id.menu_settings);
                    var statusZone1 = menu.FindItem(Resource.Id.menu_about);
                    var statusZone2 = menu.FindItem(Resource.Id.menu_module_activation);
                    var statusZone3 = menu.FindItem(Resource.Id.menu_module_restart);
                    var statusZone4 = menu.FindItem(Resource.Id.menu_reset_database);
                    var statusMessage = menu.FindItem(Resource.Id.menu_messages);
                    var statusFailure = menu.FindItem(Resource.Id.menu_failures);
                    var statusAcOk = menu.FindItem(Resource.Id.menu_sites);

                    if (MenuDefining)
                    {
                        base.Title = GetString(Resource.String.info_prog_mode);
                        statusConnect.SetVisible(false);
                        statusNetwork.SetVisible(false);
                        statusZone1.SetVisible(false);
                        statusZone2.SetVisible(false);
                        statusZone3.SetVisible(false);
                        statusZone4.SetVisible(false);
                        statusMessage.SetVisible(false);
                        statusFailure.SetVisible(false);
                        statusAcOk.SetVisible(false);
                        return;
                    }
                    else
                    {
                        base.Title = "";
                        statusConnect.SetVisible(true);
                        
                        // Icon priority runs from email or SMS, to incoming call, outgoing call
                        // and bridge GPRS, down to a plain connection. The last two switch between
                        // a "conf" and a plain image on each status, using tick.
                        if (model.DuringEmail)
                        {
                            statusConnect.SetIcon(Resource.Drawable.header_stat_gsm_sms);
                        }
                        else if (model.DuringSms)
                        {
                            statusConnect.SetIcon(Resource.Drawable.header_stat_gsm_sms);
                        }
                        else if (model.DuringIncomingCall)
                        {
                            statusConnect.SetIcon(Resource.Drawable.header_stat_gsm_incall);
                        }
                        else if (model.DuringOutgoingCall)
                        {
                            statusConnect.SetIcon(Resource.Drawable.header_stat_gsm_outcall);
                        }
                        else if (model.UsingBridgeGprs && Con.Channel == SiteConnection.Channels.Bridge)
                        {
                            statusConnect.SetIcon(tick % 2 == 0 ? Resource.Drawable.header_stat_connect_gprs_conf : Resource.Drawable.header_stat_connect_gprs);
                        }
                        else
                        {
                            statusConnect.SetIcon(tick % 2 == 0 ? Resource.Drawable.header_stat_connect_conf : Resource.Drawable.header_stat_connect);
                        }

                        statusNetwork.SetVisible(true);
                        
                        // Network status 1 to 5 maps to bars0 to bars4. Any other value shows
                        // bars0.
                        switch (model.NetworkStatus)
                        {
                            case 1: statusNetwork.SetIcon(Resource.Drawable.header_stat_bars0); break;
                            case 2: statusNetwork.SetIcon(Resource.Drawable.header_stat_bars1); break;
                            case 3: statusNetwork.SetIcon(Resource.Drawable.header_stat_bars2); break;
                            case 4: statusNetwork.SetIcon(Resource.Drawable.header_stat_bars3); break;
                            case 5: statusNetwork.SetIcon(Resource.Drawable.header_stat_bars4); break;
                            default: statusNetwork.SetIcon(Resource.Drawable.header_stat_bars0); break;
                        }

                        if (mainView == MainView.Menu && model.Zones[0].IsArmed && model.Zones[0].IsNightArmed)
                        {
                            statusZone1.SetIcon(Resource.Drawable.header_stat_arm1_night);
                        }
                        else if (mainView == MainView.Menu && model.Zones[0].IsArmed)
                        {
                            statusZone1.SetIcon(Resource.Drawable.header_stat_arm1);
                        }
                        else
                        {
                            statusZone1.SetIcon(Resource.Drawable.bg_transparent);
                        }
                        
                        // A zone icon shows only when the user has access to that zone and the
                        // zone is armed. The night variant is used when it is also night-armed.
                        statusZone1.SetVisible(mainView == MainView.Menu && SiteConnection.Instance.Access.IsZone1 && model.Zones[0].IsArmed);

                        if (mainView == MainView.Menu && model.Zones[1].IsArmed && model.Zones[1].IsNightArmed)
                        {
                            statusZone2.SetIcon(Resource.Drawable.header_stat_arm2_night);
                        }
                        else if (mainView == MainView.Menu && model.Zones[1].IsArmed)
                        {
                            statusZone2.SetIcon(Resource.Drawable.header_stat_arm2);
                        }
                        else
                        {
                            statusZone2.SetIcon(Resource.Drawable.bg_transparent);
                        }
                        statusZone2.SetVisible(mainView == MainView.Menu && SiteConnection.Instance.Access.IsZone2 && model.Zones[1].IsArmed);

                        // Zones 3 and 4 exist only on Neo64 modules. Other modules always hide
                        // those two icons.
                        if (neo64)
                        {
                            if (mainView == MainView.Menu && model.Zones[2].IsArmed && model.Zones[2].IsNightArmed)
                            {
                                statusZone3.SetIcon(Resource.Drawable.header_stat_arm3_night);
                            }
                            else if (mainView == MainView.Menu && model.Zones[2].IsArmed)
                            {
                                statusZone3.SetIcon(Resource.Drawable.header_stat_arm3);
                            }
                            else
                            {
                                statusZone3.SetIcon(Resource.Drawable.bg_transparent);
                            }

                            statusZone3.SetVisible(mainView == MainView.Menu && SiteConnection.Instance.Access.IsZone3 && model.Zones[2].IsArmed);

                            if (mainView == MainView.Menu && model.Zones[3].IsArmed && model.Zones[3].IsNightArmed)
                            {
                                statusZone4.SetIcon(Resource.Drawable.header_stat_arm4_night);
                            }
                            else if (mainView == MainView.Menu && model.Zones[3].IsArmed)
                            {
                                statusZone4.SetIcon(Resource.Drawable.header_stat_arm4);
                            }
                            else
                            {
                                statusZone4.SetIcon(Resource.Drawable.bg_transparent);
                            }

                            statusZone4.SetVisible(mainView == MainView.Menu && SiteConnection.Instance.Access.IsZone4 && model.Zones[3].IsArmed);
                        }
                        else
                        {
                            statusZone3.SetVisible(false);
                            statusZone4.SetVisible(false);
                        }

                        // Only zone 0 drives the alarm icon.
                        statusMessage.SetIcon(model.Zones[0].IsAlarm ? Resource.Drawable.header_stat_alarm : Resource.Drawable.bg_transparent);
                        statusMessage.SetVisible(model.Zones[0].IsAlarm);

                        // Any non-zero fault field shows the warning icon: module failure, lost
                        // device connection, device failure, tamper or low battery.
                        bool hasFailure = model.ModFailCodeBinary != 0 || model.DeviceNoConnectionsBinary != 0 || model.DeviceFailCodesBinary != 0 || model.DeviceTampersBinary != 0 || model.LowBatteriesBinary != 0;
                        statusFailure.SetIcon(hasFailure ? Resource.Drawable.header_stat_warning : Resource.Drawable.bg_transparent);
                        statusFailure.SetVisible(hasFailure);

                        if (!model.ModuleAcOk)
                        {
                            statusAcOk.SetVisible(true);
                            statusAcOk.SetIcon(Resource.Drawable.header_stat_emergency);
                        }
                        else
                        {
                            statusAcOk.SetVisible(false);
                            statusAcOk.SetIcon(Resource.Drawable.header_ok);
                        }

                        // Phones have room for few icons, so lower-priority ones are hidden as the
                        // zone and alarm count grows. Example: 3 visible hides mains power and
                        // network, and 5 also hides connection and failure.
                        if (!Util.IsTablet(this))
                        {
                            //phone
                            int visibleCount = 0;
                            if (statusZone1.IsVisible) { visibleCount++; }
                            if (statusZone2.IsVisible) { visibleCount++; }
                            if (statusZone3.IsVisible) { visibleCount++; }
                            if (statusZone4.IsVisible) { visibleCount++; }
                            if (statusMessage.IsVisible) { visibleCount++; }

                            if (visibleCount > 1) { statusAcOk.SetVisible(false); }
                            if (visibleCount > 2) { statusNetwork.SetVisible(false); }
                            if (visibleCount > 3) { statusConnect.SetVisible(false); }
                            if (visibleCount > 4) { statusFailure.SetVisible(false); }
                        }
                    }

                    var menuGridLayout = FindViewById<GridLayout>(Resource.Id.gridLayout);
                    if (menuGridLayout != null)
                    {
                        for (int i = 0; i < menuGridLayout.ChildCount; i++)
                        {
                            MenuItemWidget mw = menuGridLayout.GetChildAt(i) as MenuItemWidget;
                            try
                            {
                                mw.OnStatus(site, model);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Sends the extended status straight to the grid widgets on the caller's thread, without
        /// RunOnUiThread. Each widget's errors are swallowed.
        /// </summary>
        public override void OnExtStatus(Site site, NeoModelExt model)
        {
            var menuGridLayout = FindViewById<GridLayout>(Resource.Id.gridLayout);
            if (menuGridLayout != null)
            {
                for (int i = 0; i < menuGridLayout.ChildCount; i++)
                {
                    MenuItemWidget mw = menuGridLayout.GetChildAt(i) as MenuItemWidget;
                    try
                    {
                        mw.OnExtStatus(site, model);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Lets the base activity handle the message first, then passes it to every grid widget on
        /// the UI thread.
        /// </summary>
        protected override void OnMessage(Site site, Message message)
        {
            base.OnMessage(site, message);

            RunOnUiThread(() =>
            {
                var menuGridLayout = FindViewById<GridLayout>(Resource.Id.gridLayout);
                if (menuGridLayout != null)
                {
                    for (int i = 0; i < menuGridLayout.ChildCount; i++)
                    {
                        MenuItemWidget mw = menuGridLayout.GetChildAt(i) as MenuItemWidget;
                        try
                        {
                            mw.OnMessage(site, message);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Waits 2 seconds, connects to the store and loads the inventory. It disconnects in
        /// finally whether or not the query succeeded. Where billing is not supported it only
        /// writes a log entry of type 2.
        /// </summary>
        public async void StartSetup()
        {
            if (CrossInAppBilling.IsSupported)
            {
                await Task.Delay(2000);
                var billing = CrossInAppBilling.Current;
                try
                {
                    var connected = await billing.ConnectAsync(true);
                    if (connected)
                    {
                        await GetInventory(billing);
                    }
                }
                catch (Exception ex)
                {
                    Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.StartSetup", Message = ex.Message, Type = LogItem.TYPE_ERROR, Time = DateTime.Now });
                }
                finally
                {
                    await billing.DisconnectAsync();
                }
            }
            else
            {
                Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.StartSetup", Message = "Platform does not support InAppBilling", Type = 2, Time = DateTime.Now });
            }
        }

        /// <summary>
        /// Handles speech results first. Otherwise the return is treated as billing and purchases
        /// are loaded again. For speech, the first match in lower case is compared with the start
        /// site's stored voice phrases. If none matches, it is checked for the SMS, status,
        /// connect, exit, arm or disarm, and display keywords, in that order.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == Voice)
            {
                // The phrase's command runs once the activity has resumed: OnResume, which comes
                // right after this call, selects the start site anew and would close a login
                // begun here.
                await Task.Yield();
                // Cancelled recognition only resets isRecording, in the else branch at the end.
                if (resultCode == Result.Ok)
                {
                    isRecording = false;
                    var matches = data.GetStringArrayListExtra(RecognizerIntent.ExtraResults);
                    // Only the best match is used. An empty result list gets the "nothing heard"
                    // message.
                    if (matches.Count != 0 && matches[0] != null)
                    {
                        var ss = matches[0].ToLower();

                        var siteId = Database.Instance.GetIntParameter("start.site.id", 0);

                        if (siteId > 0)
                        {
                            var site = Database.Instance.GetSite(siteId);
                            if (site != null)
                            {
                                foreach (var voiceItem in Database.Instance.GetMenuItemsVoice(siteId).ToList())
                                {
                                    // Stored phrases must match the whole lower-cased text
                                    // exactly. Keyword commands below only need to be contained in
                                    // it.
                                    if (ss == voiceItem.VoiceSequence)
                                    {
                                        // Type 98 items are macros. Their actions are Place 2
                                        // items stored under the voice item's id as page number
                                        // and run in column order.
                                        if (voiceItem.Type == 98)
                                        {
                                            var actions = Database.Instance.GetMenuItems(voiceItem.Site, 2, voiceItem.Id).OrderBy(a => a.Column).ToList();
                                            if (actions != null && actions.Count > 0)
                                            {
                                                // The session is replaced by one for the start site.
                                                // The cached config is loaded because the output and
                                                // input steps check zone membership in LastConfig.
                                                Con.Close(1);

                                                Con.Site = site;
                                                var lastConfig = Database.Instance.GetStringParameter("site." + Con.Site.Id + ".settings", null);
                                                if (lastConfig != null) { Con.LastConfig = JsonConvert.DeserializeObject<Config>(lastConfig); }

                                                // A voice macro needs a stored code of exactly 4
                                                // characters. Otherwise the user hears the
                                                // missing-site message.
                                                if (site.Code != null && site.Code.Length == 4)
                                                {
                                                    serviceMode = false;

                                                    // NotifyUser also blocks this thread for 1000 ms
                                                    // after queuing the speech.
                                                    NotifyUser(string.Format(GetString(Resource.String.message_voice_login), site.Name), 1000);

                                                    // onSuccess runs on Login's worker thread. It
                                                    // announces the macro, starts the connection, adds
                                                    // OnMacroStatus, builds the progress dialog on the
                                                    // UI thread and then runs the actions on a separate
                                                    // task.
                                                    Login(false, false, () =>
                                                    {
                                                        if (!string.IsNullOrEmpty(voiceItem.Name))
                                                        {
                                                            NotifyUser(string.Format(GetString(Resource.String.message_voice_options), voiceItem.Name), 0);
                                                        }
                                                        else
                                                        {
                                                            NotifyUser(string.Format(GetString(Resource.String.message_voice_options), voiceItem.VoiceSequence), 0);
                                                        }

                                                        Con.Start();
                                                        Con.OnStatus += OnMacroStatus;

                                                        currentAction = 0;
                                                        RunOnUiThread(() =>
                                                        {
                                                            progressView = LayoutInflater.From(this).Inflate(Resource.Layout.main_progress, null);
                                                            var progressCancel = progressView.FindViewById<Button>(Resource.Id.progressCancel);
                                                            progressIcon = progressView.FindViewById<ImageView>(Resource.Id.progressIcon);
                                                            progressMessage = progressView.FindViewById<TextView>(Resource.Id.progressMessage);
                                                            progressMessage.Text = GetString(Resource.String.message_execute);

                                                            progressDialog = new Android.App.ProgressDialog(this);
                                                            progressDialog.Indeterminate = true;
                                                            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
                                                            progressDialog.SetCancelable(false);
                                                            progressDialog.SetCanceledOnTouchOutside(false);

                                                            progressDialog.DismissEvent += delegate
                                                            {
                                                                working = false;
                                                            };

                                                            progressCancel.Click += delegate
                                                            {
                                                                if (progressDialog != null && progressDialog.IsShowing)
                                                                {
                                                                    try { progressDialog.Dismiss(); } catch { /**/ }
                                                                }
                                                            };

                                                            progressDialog.Show();

                                                            progressDialog.SetContentView(progressView);
                                                        });

                                                        Task.Factory.StartNew(() =>
                                                        {
                                                            // Neo64 modules get 48 output and 64 input
                                                            // positions. Others get 32 of each.
                                                            bool neo64 = Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
                                                            bool chime = false;

                                                            foreach (MenuItem action in actions)
                                                            {
                                                                try
                                                                {
                                                                    System.Console.WriteLine("++++++++++Action: " + action.Name);

                                                                    // Set before each step so OnMacroStatus knows which
                                                                    // label to build.
                                                                    currentAction = action.Type;

                                                                    MenuItemWidget widget = null;
                                                                    // Runnables posted from one thread run in order, so
                                                                    // the icon updates posted later always find widget
                                                                    // already created.
                                                                    RunOnUiThread(() =>
                                                                    {
                                                                        widget = WidgetFactory.GetWidget(this, action);
                                                                    });
                                                                    Thread.Sleep(10);

                                                                    // Type 95 waits SleepTime seconds. Example: 5 sleeps
                                                                    // 5000 ms before the next action.
                                                                    if (action.Type == 95)
                                                                    {
                                                                        RunOnUiThread(() =>
                                                                        {
                                                                            progressIcon.SetImageResource((widget as ButtonWidget).Icons[0].Item1);
                                                                            if (!string.IsNullOrEmpty(action.Name)) { progressMessage.Text = action.Name; }
                                                                            else { progressMessage.Text = string.Format(GetString(Resource.String.message_send_sleep), action.SleepTime); }
                                                                        });
                                                                        Thread.Sleep(action.SleepTime * 1000);
                                                                    }
                                                                    else if (action.Type == 42)
                                                                    {
                                                                        RunOnUiThread(() =>
                                                                        {
                                                                            progressIcon.SetImageResource((widget as ButtonWidget).Icons[0].Item1);
                                                                            if (!string.IsNullOrEmpty(action.Name)) { progressMessage.Text = action.Name; }
                                                                            else { progressMessage.Text = string.Format(GetString(Resource.String.message_send_chime)); }
                                                                        });
                                                                        chime = true;
                                                                        break;
                                                                    }
                                                                    else if (action.Type == 34)
                                                                    {
                                                                        RunOnUiThread(() =>
                                                                        {
                                                                            progressIcon.SetImageResource((widget as ButtonWidget).Icons[0].Item1);
                                                                            if (!string.IsNullOrEmpty(action.Name)) { progressMessage.Text = action.Name; }
                                                                            else { progressMessage.Text = string.Format(GetString(Resource.String.message_send_output)); }
                                                                        });
                                                                        Thread.Sleep(100);
                                                                        var output = new StringBuilder();
                                                                        output.Insert(0, "x", neo64 ? 48 : 32);
                                                                        for (var outputNumber = 0; outputNumber < (neo64 ? 48 : 32); outputNumber++)
                                                                        {
                                                                            bool noControl = Con.LastStatus.Outputs[outputNumber].NoControl;
                                                                            bool disabled = ((Con.LastConfig == null || !Con.LastConfig.Zone1Outputs[outputNumber]) || !Con.Access.IsZone1) &&
                                                                                                     ((Con.LastConfig == null || !Con.LastConfig.Zone2Outputs[outputNumber]) || !Con.Access.IsZone2) &&
                                                                                                     ((Con.LastConfig == null || !Con.LastConfig.Zone3Outputs[outputNumber]) || !Con.Access.IsZone3) &&
                                                                                                     ((Con.LastConfig == null || !Con.LastConfig.Zone4Outputs[outputNumber]) || !Con.Access.IsZone4);

                                                                            if (!noControl && !disabled)
                                                                            {
                                                                                output[outputNumber] = action.OutputSet.Get(outputNumber) ? '1' : 'x';
                                                                            }
                                                                        }
                                                                        Con.SetOutputs(output.ToString());
                                                                        Thread.Sleep(100);
                                                                    }
                                                                    else if (action.Type == 35)
                                                                    {
                                                                        RunOnUiThread(() =>
                                                                        {
                                                                            progressIcon.SetImageResource((widget as ButtonWidget).Icons[0].Item1);
                                                                            if (!string.IsNullOrEmpty(action.Name)) { progressMessage.Text = action.Name; }
                                                                            else { progressMessage.Text = string.Format(GetString(Resource.String.message_send_temporarily_on)); }
                                                                        });
                                                                        Thread.Sleep(100);
                                                                        var output = new StringBuilder();
                                                                        output.Insert(0, "x", neo64 ? 48 : 32);
                                                                        for (var outputNumber = 0; outputNumber < (neo64 ? 48 : 32); outputNumber++)
                                                                        {
                                                                            bool noControl = Con.LastStatus.Outputs[outputNumber].NoControl;
                                                                            bool disabled = ((Con.LastConfig == null || !Con.LastConfig.Zone1Outputs[outputNumber]) || !Con.Access.IsZone1) &&
                                                                                                     ((Con.LastConfig == null || !Con.LastConfig.Zone2Outputs[outputNumber]) || !Con.Access.IsZone2) &&
                                                                                                     ((Con.LastConfig == null || !Con.LastConfig.Zone3Outputs[outputNumber]) || !Con.Access.IsZone3) &&
                                                                                                     ((Con.LastConfig == null || !Con.LastConfig.Zone4Outputs[outputNumber]) || !Con.Access.IsZone4);

                                                                            if (!noControl && !disabled)
                                                                            {
                                                                                output[outputNumber] = action.OutputSet.Get(outputNumber) ? '0' : 'x';
                                                                            }
                                                                        }
                                                                        Con.SetOutputs(output.ToString());
                                                                        Thread.Sleep(100);
                                                                    }
                                                                    else if (action.Type == 96)
                                                                    {
                                                                        RunOnUiThread(() =>
                                                                        {
                                                                            progressIcon.SetImageResource((widget as ButtonWidget).Icons[0].Item1);
                                                                            if (!string.IsNullOrEmpty(action.Name)) { progressMessage.Text = action.Name; }
                                                                            else { progressMessage.Text = string.Format(GetString(Resource.String.message_send_block_input)); }
                                                                        });
                                                                        Thread.Sleep(100);
                                                                        var input = new StringBuilder();
                                                                        input.Insert(0, "x", neo64 ? 64 : 32);
                                                                        for (var inputNumber = 0; inputNumber < (neo64 ? 64 : 32); inputNumber++)
                                                                        {
                                                                            bool disabled = (Con.LastConfig == null || (!Con.LastConfig.Zone1Inputs[inputNumber] || !Con.Access.IsZone1)) &&
                                                                                                     (Con.LastConfig == null || (!Con.LastConfig.Zone2Inputs[inputNumber] || !Con.Access.IsZone2)) &&
                                                                                                     (Con.LastConfig == null || (!Con.LastConfig.Zone3Inputs[inputNumber] || !Con.Access.IsZone3)) &&
                                                                                                     (Con.LastConfig == null || (!Con.LastConfig.Zone4Inputs[inputNumber] || !Con.Access.IsZone4));

                                                                            if (!disabled && Con != null && Con.Access.CanLockInputs)
                                                                            {
                                                                                input[inputNumber] = action.InputSet.Get(inputNumber) ? '1' : 'x';
                                                                            }
                                                                        }
                                                                        Con.LockInputs(input.ToString());
                                                                        Thread.Sleep(100);
                                                                    }
                                                                    else if (action.Type == 97)
                                                                    {
                                                                        RunOnUiThread(() =>
                                                                        {
                                                                            progressIcon.SetImageResource((widget as ButtonWidget).Icons[0].Item1);
                                                                            if (!string.IsNullOrEmpty(action.Name)) { progressMessage.Text = action.Name; }
                                                                            else { progressMessage.Text = string.Format(GetString(Resource.String.message_send_block_input_release)); }
                                                                        });
                                                                        Thread.Sleep(100);
                                                                        var input = new StringBuilder();
                                                                        input.Insert(0, "x", neo64 ? 64 : 32);
                                                                        for (var inputNumber = 0; inputNumber < (neo64 ? 64 : 32); inputNumber++)
                                                                        {
                                                                            bool disabled = (Con.LastConfig == null || (!Con.LastConfig.Zone1Inputs[inputNumber] || !Con.Access.IsZone1)) &&
                                                                                                     (Con.LastConfig == null || (!Con.LastConfig.Zone2Inputs[inputNumber] || !Con.Access.IsZone2)) &&
                                                                                                     (Con.LastConfig == null || (!Con.LastConfig.Zone3Inputs[inputNumber] || !Con.Access.IsZone3)) &&
                                                                                                     (Con.LastConfig == null || (!Con.LastConfig.Zone4Inputs[inputNumber] || !Con.Access.IsZone4));

                                                                            if (!disabled && Con != null && Con.Access.CanLockInputs)
                                                                            {
                                                                                input[inputNumber] = action.InputSet.Get(inputNumber) ? '0' : 'x';
                                                                            }
                                                                        }
                                                                        Con.LockInputs(input.ToString());
                                                                        Thread.Sleep(100);
                                                                    }
                                                                    else if (action.Type == 33)
                                                                    {
                                                                        RunOnUiThread(() =>
                                                                        {
                                                                            progressIcon.SetImageResource((widget as ButtonWidget).Icons[0].Item1);
                                                                            if (!string.IsNullOrEmpty(action.Name)) { progressMessage.Text = action.Name; }
                                                                            else { progressMessage.Text = string.Format(GetString(Resource.String.message_send_open_wicket)); }
                                                                        });
                                                                        Thread.Sleep(100);
                                                                        Con.OpenWicket();
                                                                        Thread.Sleep(100);
                                                                    }
                                                                    else if (action.Type == 1 || action.Type == 2 || action.Type == 3)
                                                                    {
                                                                        RunOnUiThread(() =>
                                                                        {
                                                                            progressIcon.SetImageResource((widget as ButtonWidget).Icons[0].Item1);
                                                                            if (!string.IsNullOrEmpty(action.Name)) { progressMessage.Text = action.Name; }
                                                                            else { if (action.Type == 1) { progressMessage.Text = string.Format(GetString(Resource.String.message_send_arm)); } else if (action.Type == 2) { progressMessage.Text = string.Format(GetString(Resource.String.message_send_arm_night)); } else { progressMessage.Text = string.Format(GetString(Resource.String.message_send_disarm)); } }
                                                                        });
                                                                        Thread.Sleep(100);

                                                                        zones.Clear();

                                                                        byte mask = 0;
                                                                        if (Con.Access.IsZone1 && action.ZoneSet.Zone0)
                                                                        {
                                                                            mask++;
                                                                            zones.Add(Database.Instance.GetSiteZone(action.Site, 0));
                                                                        }
                                                                        if (Con.Access.IsZone2 && action.ZoneSet.Zone1)
                                                                        {
                                                                            mask += 2;
                                                                            zones.Add(Database.Instance.GetSiteZone(action.Site, 1));
                                                                        }
                                                                        if (Con.Access.IsZone3 && action.ZoneSet.Zone2)
                                                                        {
                                                                            mask += 4;
                                                                            zones.Add(Database.Instance.GetSiteZone(action.Site, 2));
                                                                        }
                                                                        if (Con.Access.IsZone4 && action.ZoneSet.Zone3)
                                                                        {
                                                                            mask += 8;
                                                                            zones.Add(Database.Instance.GetSiteZone(action.Site, 3));
                                                                        }

                                                                        // With an empty mask nothing is sent and the loop
                                                                        // goes straight to the next action.
                                                                        if (mask > 0)
                                                                        {
                                                                            if (action.Type == 1)
                                                                            {
                                                                                Con.ArmZone(mask, false);
                                                                            }
                                                                            else if (action.Type == 2)
                                                                            {
                                                                                Con.ArmZone(mask, true);
                                                                            }
                                                                            else
                                                                            {
                                                                                Con.DisarmZone(mask);
                                                                            }

                                                                            sendTime = DateTime.Now;
                                                                            working = true;

                                                                            // There is no time limit. The wait ends only when
                                                                            // working is cleared, or when service mode is
                                                                            // reported and the warning is spoken.
                                                                            while (working)
                                                                            {
                                                                                Thread.Sleep(100);
                                                                                if (serviceMode)
                                                                                {
                                                                                    RunOnUiThread(() =>
                                                                                    {
                                                                                        NotifyUser(string.Format(GetString(Resource.String.message_send_warning)), 1500);
                                                                                    });
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    else if (action.Type == 93)
                                                                    {
                                                                        RunOnUiThread(() =>
                                                                        {
                                                                            progressIcon.SetImageResource((widget as ButtonWidget).Icons[0].Item1);
                                                                            if (!string.IsNullOrEmpty(action.Name)) { progressMessage.Text = action.Name; }
                                                                            else
                                                                            {
                                                                                switch (action.RollerShutterAction)
                                                                                {
                                                                                    case 0: progressMessage.Text = GetString(Resource.String.message_send_shutter_up); break;
                                                                                    case 1: progressMessage.Text = GetString(Resource.String.message_send_shutter_open); break;
                                                                                    case 2: progressMessage.Text = GetString(Resource.String.message_send_shutter_down); break;
                                                                                    case 3: progressMessage.Text = GetString(Resource.String.message_send_shutter_close); break;
                                                                                }
                                                                            }
                                                                        });
                                                                        Thread.Sleep(100);
                                                                        //Type: 0 para/switch 1 group 2 all
                                                                        if (action.RollerShutterControlType == 0)
                                                                        {
                                                                            Con.SetRollerShutter(3, action.RollerShutterAction, 0, action.RollerShutterValue, action.RollerShutterSet.GetMask());
                                                                        }
                                                                        else if (action.RollerShutterControlType == 1)
                                                                        {
                                                                            //for now one by one
                                                                            for (byte i = 0; i < 4; i++)
                                                                            {
                                                                                if (action.RollerShutterGroupSet.Get(i))
                                                                                {
                                                                                    Con.SetRollerShutter(1, action.RollerShutterAction, (byte)i, action.RollerShutterValue, 0);
                                                                                }
                                                                            }
                                                                        }
                                                                        else if (action.RollerShutterControlType == 2)
                                                                        {
                                                                            Con.SetRollerShutter(2, action.RollerShutterAction, 0, action.RollerShutterValue, 0);
                                                                        }
                                                                        Thread.Sleep(100);
                                                                    }
                                                                }
                                                                catch (Exception e)
                                                                {
                                                                    // A failing action is logged and the loop goes on
                                                                    // with the next one.
                                                                    Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.Macro", Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = e.Message });
                                                                }
                                                            }

                                                            // After the last action the dialog is dismissed,
                                                            // currentAction returns to 0 and the finished macro
                                                            // is announced.
                                                            RunOnUiThread(() =>
                                                            {
                                                                if (progressDialog != null && progressDialog.IsShowing)
                                                                {
                                                                    try { progressDialog.Dismiss(); } catch { /**/ }
                                                                }

                                                                currentAction = 0;

                                                                if (!string.IsNullOrEmpty(voiceItem.Name))
                                                                {
                                                                    NotifyUser(string.Format(GetString(Resource.String.message_voice_execute), voiceItem.Name), 0);
                                                                }
                                                                else
                                                                {
                                                                    NotifyUser(string.Format(GetString(Resource.String.message_voice_execute), voiceItem.VoiceSequence), 0);
                                                                }
                                                            });
                                                            
                                                            Con.Close(1);
                                                            // A chime, or voice mode 2, finishes the activity
                                                            // after a 1.5-second pause.
                                                            if (chime || voiceCtrl == 2)
                                                            {
                                                                RunOnUiThread(() =>
                                                                {
                                                                    Thread.Sleep(1500);
                                                                    Finish();
                                                                });
                                                            }
                                                        });
                                                    }, () =>
                                                    {
                                                        // The failure callback only speaks the error. Login
                                                        // has already switched the view and shown its
                                                        // dialog.
                                                        NotifyUser(GetString(Resource.String.message_voice_execute_error), 0);
                                                    });
                                                }
                                                else
                                                {
                                                    NotifyUser(string.Format(GetString(Resource.String.message_voice_missing_site), site.Name), 0);
                                                }
                                            }
                                            else
                                            {
                                                NotifyUser(string.Format(GetString(Resource.String.message_voice_missing_action), voiceItem.VoiceSequence), 0);
                                            }
                                        }

                                        // The first phrase that matches ends the handling here,
                                        // even when its item is not a macro.
                                        return;
                                    }
                                }
                            }
                        }

                        // The SMS command removes its keywords and uses what remains as a site
                        // name that must match a saved name in lower case. Nothing left means the
                        // start site. It sends "<code> restart" to that site's device phone.
                        if (ss.Contains(GetString(Resource.String.message_voice_send_sms_1).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_send_sms_2).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_send_sms_3).ToLower()))
                        {
                            Site selected = null;
                            var sitename = ss.Replace(GetString(Resource.String.message_voice_send_sms_1).ToLower(), "").Replace(GetString(Resource.String.message_voice_send_sms_2).ToLower(), "").Replace(GetString(Resource.String.message_voice_send_sms_3).ToLower(), "").Trim();

                            if (Util.CanSendSms(this) && Util.IsSimReady(this))
                            {
                                if (sitename.Length > 0)
                                {
                                    selected = Database.Instance.GetSites().Where(s => s.Name.ToLower() == sitename).FirstOrDefault();
                                }
                                else
                                {
                                    siteId = Database.Instance.GetIntParameter("start.site.id", 0);
                                    if (siteId > 0)
                                    {
                                        selected = Database.Instance.GetSite(siteId);
                                    }
                                }

                                if (selected != null)
                                {
                                    if (!string.IsNullOrEmpty(selected.DevicePhone))
                                    {
                                        Util.SendSms(this, selected.DevicePhone, selected.Code + " restart");
                                        NotifyUser(string.Format(GetString(Resource.String.message_voice_send_sm_ok), selected.Name), 0);
                                    }
                                    else
                                    {
                                        NotifyUser(string.Format(GetString(Resource.String.message_voice_send_sms_no_device_no), selected.Name), 0);
                                    }
                                }
                                else
                                {
                                    NotifyUser(GetString(Resource.String.message_no_current_site), 0);
                                }
                            }
                            else
                            {
                                RunOnUiThread(() =>
                                    new AlertDialog.Builder(this)
                                        .SetPositiveButton(GetString(Resource.String.button_ok), delegate (object sender, DialogClickEventArgs args)
                                        {
                                        })
                                        .SetMessage(GetString(Resource.String.message_no_sim))
                                        .SetTitle(GetString(Resource.String.title_module_restart))
                                        .Show());
                            }
                        }
                        else if (ss.Contains(GetString(Resource.String.message_voice_on_1).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_on_2).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_on_3).ToLower()))
                        {
                            // The status command selects and stores the site, shows the login form
                            // and logs in with a 4-character code. On success it adds a status
                            // handler that speaks each zone 0 to 3 as alarm, armed or disarmed,
                            // adds failure, then closes and finishes after 4 seconds.
                            Site selected = null;
                            var sitename = ss.Replace(GetString(Resource.String.message_voice_on_1).ToLower(), "").Replace(GetString(Resource.String.message_voice_on_2).ToLower(), "").Replace(GetString(Resource.String.message_voice_on_3).ToLower(), "").Trim();

                            if (sitename.Length > 0)
                            {
                                selected = Database.Instance.GetSites().Where(s => s.Name.ToLower() == sitename).FirstOrDefault();
                            }
                            else
                            {
                                siteId = Database.Instance.GetIntParameter("start.site.id", 0);
                                if (siteId > 0)
                                {
                                    selected = Database.Instance.GetSite(siteId);
                                }
                            }

                            if (selected != null)
                            {
                                Con.Close(1);

                                Con.Site = selected;
                                Database.Instance.SaveIntParameter("start.site.id", Con.Site.Id);
                                ShowLoginView();

                                if (selected.Code != null && selected.Code.Length == 4)
                                {
                                    NotifyUser(string.Format(GetString(Resource.String.message_voice_login), selected.Name), 1000);

                                    Login(false, false, () =>
                                    {
                                        RunOnUiThread(() =>
                                        {
                                            progressDialog = Android.App.ProgressDialog.Show(this, GetString(Resource.String.message_voice_status), GetString(Resource.String.message_voice_wait), true);
                                        });

                                        Con.Start();
                                        Con.OnStatus += (Site statusSite, NeoModel st) =>
                                        {
                                            RunOnUiThread(() =>
                                            {
                                                StringBuilder sb = new StringBuilder();
                                                foreach (var zone in st.Zones)
                                                {
                                                    if (zone.No == 0)
                                                    {
                                                        // Alarm is reported only for zones the user can
                                                        // access. Without access the armed or disarmed state
                                                        // is spoken.
                                                        if (Con.Access.IsZone1 && zone.IsAlarm)
                                                        {
                                                            sb.Append(GetString(Resource.String.message_voice_zone1_alarm));
                                                        }
                                                        else if (zone.IsArmed)
                                                        {
                                                            sb.Append(GetString(Resource.String.message_voice_zone1_armed));
                                                        }
                                                        else
                                                        {
                                                            sb.Append(GetString(Resource.String.message_voice_zone1_disarmed));
                                                        }
                                                    }

                                                    if (zone.No == 1)
                                                    {
                                                        if (Con.Access.IsZone2 && zone.IsAlarm)
                                                        {
                                                            sb.Append(GetString(Resource.String.message_voice_zone2_alarm));
                                                        }
                                                        else if (zone.IsArmed)
                                                        {
                                                            sb.Append(GetString(Resource.String.message_voice_zone2_armed));
                                                        }
                                                        else
                                                        {
                                                            sb.Append(GetString(Resource.String.message_voice_zone2_disarmed));
                                                        }
                                                    }

                                                    if (zone.No == 2)
                                                    {
                                                        if (Con.Access.IsZone3 && zone.IsAlarm)
                                                        {
                                                            sb.Append(GetString(Resource.String.message_voice_zone3_alarm));
                                                        }
                                                        else if (zone.IsArmed)
                                                        {
                                                            sb.Append(GetString(Resource.String.message_voice_zone3_armed));
                                                        }
                                                        else
                                                        {
                                                            sb.Append(GetString(Resource.String.message_voice_zone3_disarmed));
                                                        }
                                                    }

                                                    if (zone.No == 3)
                                                    {
                                                        if (Con.Access.IsZone4 && zone.IsAlarm)
                                                        {
                                                            sb.Append(GetString(Resource.String.message_voice_zone4_alarm));
                                                        }
                                                        else if (zone.IsArmed)
                                                        {
                                                            sb.Append(GetString(Resource.String.message_voice_zone4_armed));
                                                        }
                                                        else
                                                        {
                                                            sb.Append(GetString(Resource.String.message_voice_zone4_disarmed));
                                                        }
                                                    }
                                                }

                                                if (st.ModFailCodeBinary != 0)
                                                {
                                                    sb.Append(GetString(Resource.String.message_voice_fail));
                                                }

                                                NotifyUser(sb.ToString(), 0);

                                                if (progressDialog != null && progressDialog.IsShowing)
                                                {
                                                    try { progressDialog.Dismiss(); } catch { /**/ }
                                                }

                                                Con.Close(1);
                                                Thread.Sleep(4000);
                                                Finish();
                                            });
                                        };
                                    }, () =>
                                    {
                                        NotifyUser(GetString(Resource.String.message_voice_execute_error), 0);
                                    });
                                }
                                else
                                {
                                    NotifyUser(string.Format(GetString(Resource.String.message_voice_missing_site), selected.Name), 0);
                                }
                            }
                            else
                            {
                                NotifyUser(GetString(Resource.String.message_no_current_site), 0);
                            }
                        }
                        else if (ss.Contains(GetString(Resource.String.message_voice_connect_1).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_connect_2).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_connect_3).ToLower()))
                        {
                            Site selected = null;
                            var sitename = ss.Replace(GetString(Resource.String.message_voice_connect_1).ToLower(), "").Replace(GetString(Resource.String.message_voice_connect_2).ToLower(), "").Replace(GetString(Resource.String.message_voice_connect_3).ToLower(), "").Trim();

                            if (sitename.Length > 0)
                            {
                                selected = Database.Instance.GetSites().Where(s => s.Name.ToLower() == sitename).FirstOrDefault();
                            }
                            else
                            {
                                siteId = Database.Instance.GetIntParameter("start.site.id", 0);
                                if (siteId > 0)
                                {
                                    selected = Database.Instance.GetSite(siteId);
                                }
                            }

                            if (selected != null)
                            {
                                Con.Close(1);

                                Con.Site = selected;
                                Database.Instance.SaveIntParameter("start.site.id", Con.Site.Id);
                                ShowLoginView();

                                if (selected.Code != null && selected.Code.Length == 4)
                                {
                                    NotifyUser(string.Format(GetString(Resource.String.message_voice_login), selected.Name), 0);
                                    Login(false, false, null, null);
                                }
                                else
                                {
                                    NotifyUser(string.Format(GetString(Resource.String.message_voice_missing_site), selected.Name), 0);
                                }
                            }
                            else
                            {
                                NotifyUser(GetString(Resource.String.message_no_current_site), 0);
                            }
                        }
                        else if (ss.Contains(GetString(Resource.String.message_voice_exit_1).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_exit_2).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_exit_3).ToLower()))
                        {
                            NotifyUser(GetString(Resource.String.message_voice_exit), 1500);
                            Finish();
                        }
                        else if (ss.Contains(GetString(Resource.String.message_voice_arm_1).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_arm_2).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_arm_3).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_arm_4).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_arm_5).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_disarm_1).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_disarm_2).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_disarm_3).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_disarm_4).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_disarm_5).ToLower()))
                        {
                            // Any arm keyword makes this an arm command, otherwise it is a disarm.
                            // The digit "1" or a zone keyword gives zone 1, "2" or an "all"
                            // keyword gives 2, and anything else gives -1 for every accessible
                            // zone. force skips the readiness check and night asks for night
                            // arming.
                            bool armCtx = ss.Contains(GetString(Resource.String.message_voice_arm_1).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_arm_2).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_arm_3).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_arm_4).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_arm_5).ToLower());
                            bool force = false;
                            bool night = false;
                            int zone = -1;

                            if (ss.Contains("1") || ss.Contains(GetString(Resource.String.message_voice_zone_1).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_zone_2).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_zone_3).ToLower()))
                            {
                                zone = 1;
                            }
                            else if (ss.Contains("2") || ss.Contains(GetString(Resource.String.message_voice_all_1).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_all_2).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_all_3).ToLower()))
                            {
                                zone = 2;
                            }

                            if (ss.Contains(GetString(Resource.String.message_voice_force_1).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_force_2).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_force_3).ToLower()))
                            {
                                force = true;
                            }

                            if (ss.Contains(GetString(Resource.String.message_voice_night_1).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_night_2).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_night_3).ToLower()))
                            {
                                night = true;
                            }

                            // Arm and disarm always act on the start site, never on a site named
                            // in the phrase.
                            siteId = Database.Instance.GetIntParameter("start.site.id", 0);
                            if (siteId > 0)
                            {
                                var selected = Database.Instance.GetSite(siteId);
                                if (selected != null)
                                {
                                    Con.Close(1);

                                    Con.Site = selected;

                                    if (selected.Code != null && selected.Code.Length == 4)
                                    {
                                        serviceMode = false;

                                        NotifyUser(string.Format(GetString(Resource.String.message_voice_login), selected.Name), 1000);

                                        Login(false, false, () =>
                                        {
                                            // Without access to any zone nothing is sent. The user
                                            // hears the no-access message and the activity
                                            // finishes.
                                            if (Con.Access.IsZone1 || Con.Access.IsZone2 || Con.Access.IsZone3 || Con.Access.IsZone4)
                                            {
                                                Con.Start();
                                                byte mask = 0;
                                                int counter = 0;
                                                // Counts statuses on the UI thread. Service mode
                                                // stops everything at once. The first status builds
                                                // the mask and sends the command, statuses 2 and 3
                                                // are ignored, and from the fourth on the activity
                                                // finishes once no entry or exit timer runs.
                                                Con.OnStatus += (Site statusSite, NeoModel st) =>
                                                {
                                                    serviceMode = st.DeviceMode == (byte)0;
                                                    RunOnUiThread(() =>
                                                    {
                                                        counter++;

                                                        if (serviceMode)
                                                        {
                                                            RunOnUiThread(() =>
                                                            {
                                                                Con.Close(1);
                                                                NotifyUser(string.Format(GetString(Resource.String.message_send_warning)), 1500);
                                                                Finish();
                                                            });
                                                            return;
                                                        }

                                                        if (counter == 1)
                                                        {
                                                            bool ready = true;

                                                            foreach (Zone z in st.Zones)
                                                            {
                                                                // The requested zone number is compared with the
                                                                // zone's number plus one. Example: zone -1 with
                                                                // access to zones 1 and 2 gives mask 3. Zone 2 adds
                                                                // only bit 2.
                                                                if (z.No == 0 && Con.Access.IsZone1)
                                                                {
                                                                    if (zone == -1 || zone == 1)
                                                                    {
                                                                        mask++;
                                                                        if (!z.IsReady)
                                                                        {
                                                                            ready = false;
                                                                        }
                                                                    }
                                                                }

                                                                if (z.No == 1 && Con.Access.IsZone2)
                                                                {
                                                                    if (zone == -1 || zone == 2)
                                                                    {
                                                                        mask += 2;
                                                                        if (!z.IsReady)
                                                                        {
                                                                            ready = false;
                                                                        }
                                                                    }
                                                                }

                                                                if (z.No == 2 && Con.Access.IsZone3)
                                                                {
                                                                    if (zone == -1 || zone == 3)
                                                                    {
                                                                        mask += 4;
                                                                        if (!z.IsReady)
                                                                        {
                                                                            ready = false;
                                                                        }
                                                                    }
                                                                }

                                                                if (z.No == 3 && Con.Access.IsZone4)
                                                                {
                                                                    if (zone == -1 || zone == 4)
                                                                    {
                                                                        mask += 8;
                                                                        if (!z.IsReady)
                                                                        {
                                                                            ready = false;
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            if (mask != 0)
                                                            {
                                                                // Arming needs every selected zone ready unless
                                                                // force is set. Disarming never checks readiness.
                                                                if (ready || force || !armCtx)
                                                                {
                                                                    progressDialog = Android.App.ProgressDialog.Show(this, armCtx ? GetString(Resource.String.title_command_arm) : GetString(Resource.String.title_command_disarm), armCtx ? GetString(Resource.String.message_voice_send_arm) : GetString(Resource.String.message_voice_send_disarm) + (night ? " " + GetString(Resource.String.info_night) : "") + @"...", true);

                                                                    // Only masks 3, 1 and 2 have a spoken pre-message.
                                                                    // Other masks are sent without one.
                                                                    if (mask == 3)
                                                                    {
                                                                        NotifyUser(armCtx ? GetString(Resource.String.message_voice_zone12_arm) + (night ? " " + GetString(Resource.String.info_night) : "") : GetString(Resource.String.message_voice_zone12_disarmed), 0);
                                                                    }
                                                                    else if (mask == 1)
                                                                    {
                                                                        NotifyUser(armCtx ? GetString(Resource.String.message_voice_zone_arm) + (night ? " " + GetString(Resource.String.info_night) : "") : GetString(Resource.String.message_voice_zone_disarmed), 0);
                                                                    }
                                                                    else if (mask == 2)
                                                                    {
                                                                        NotifyUser(armCtx ? GetString(Resource.String.message_voice_all_arm) + (night ? " " + GetString(Resource.String.info_night) : "") : GetString(Resource.String.message_voice_all_disarmed), 0);
                                                                    }

                                                                    if (armCtx)
                                                                    {
                                                                        try
                                                                        {
                                                                            Con.ArmZone(mask, night);
                                                                        }
                                                                        catch (Exception e)
                                                                        {
                                                                            Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.ArmZone", Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = e.Message });
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        try
                                                                        {
                                                                            Con.DisarmZone(mask);
                                                                        }
                                                                        catch (Exception e)
                                                                        {
                                                                            Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.DisarmZone", Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = e.Message });
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    NotifyUser(zone == -1 ? GetString(Resource.String.message_voice_unable_zones) : GetString(Resource.String.message_voice_unable_zone), 0);
                                                                    Con.Close(1);
                                                                    Thread.Sleep(1500);
                                                                    Finish();
                                                                    return;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Thread.Sleep(500);
                                                                NotifyUser(zone == -1 ? GetString(Resource.String.message_voice_not_found_access) : GetString(Resource.String.message_voice_not_found_zone), 0);
                                                                Con.Close(1);
                                                                Thread.Sleep(1500);
                                                                Finish();
                                                                return;
                                                            }
                                                        }
                                                        else if (counter > 3)
                                                        {
                                                            Beep();
                                                            bool onEntrance = false;
                                                            bool onDeparture = false;

                                                            foreach (Zone z in st.Zones)
                                                            {
                                                                if (z.OnDeparture)
                                                                {
                                                                    onDeparture = true;
                                                                }

                                                                if (z.OnEntrance)
                                                                {
                                                                    onEntrance = true;
                                                                }
                                                            }

                                                            if (!onEntrance && !onDeparture)
                                                            {
                                                                if (progressDialog != null && progressDialog.IsShowing)
                                                                {
                                                                    try { progressDialog.Dismiss(); } catch { /**/ }
                                                                }

                                                                // Mask 3 uses the two-zone completion text. Every
                                                                // other mask uses the single-zone text.
                                                                NotifyUser(armCtx ? (mask == 3 ? GetString(Resource.String.message_voice_zone12_arm_done) : GetString(Resource.String.message_voice_zone_arm_done)) + (night ? " " + GetString(Resource.String.info_night) : "") : mask == 3 ? GetString(Resource.String.message_voice_zone12_disarm_done) : GetString(Resource.String.message_voice_zone_disarm_done), 0);

                                                                Con.Close(1);
                                                                Thread.Sleep(1500);
                                                                Finish();
                                                            }
                                                        }
                                                    });
                                                };
                                            }
                                            else
                                            {
                                                Thread.Sleep(500);
                                                NotifyUser(GetString(Resource.String.message_voice_not_found_access), 0);

                                                Con.Close(1);
                                                Thread.Sleep(1500);
                                                Finish();
                                            }
                                        }, () =>
                                        {
                                            NotifyUser(GetString(Resource.String.message_voice_execute_error), 0);
                                        });
                                    }
                                    else
                                    {
                                        NotifyUser(string.Format(GetString(Resource.String.message_voice_missing_site), selected.Name), 0);
                                    }
                                }
                                else
                                {
                                    NotifyUser(GetString(Resource.String.message_no_current_site), 0);
                                }
                            }
                            else
                            {
                                NotifyUser(GetString(Resource.String.message_no_current_site), 0);
                            }
                        }
                        else if (ss.Contains(GetString(Resource.String.message_voice_display_1).ToLower()) || ss.Contains(GetString(Resource.String.message_voice_display_2).ToLower()))
                        {
                            //display site
                            var sitename = ss.Replace(GetString(Resource.String.message_voice_display_2).ToLower(), "").Replace(GetString(Resource.String.message_voice_display_1).ToLower(), "").Trim();
                            if (sitename.Length > 0)
                            {
                                var site = Database.Instance.GetSites().Where(s => s.Name.ToLower() == sitename).FirstOrDefault();
                                if (site != null)
                                {
                                    Con.Close(1);
                                    Con.Site = site;
                                    Database.Instance.SaveIntParameter("start.site.id", Con.Site.Id);
                                    ShowLoginView();
                                    NotifyUser(string.Format(GetString(Resource.String.message_voice_selected), site.Name), 0);
                                }
                                else
                                {
                                    NotifyUser(GetString(Resource.String.message_voice_unknown), 0);
                                }
                            }
                            else
                            {
                                NotifyUser(GetString(Resource.String.message_voice_empty), 0);
                            }
                        }
                        else
                        {
                            // Text that matches no stored phrase and no keyword gets the not-found
                            // message.
                            NotifyUser(GetString(Resource.String.message_voice_not_found), 0);
                        }
                    }
                    else
                    {
                        NotifyUser(GetString(Resource.String.message_voice_nothing), 0);
                    }
                } else {
                    isRecording = false;
                }
            }
            else if (CrossInAppBilling.IsSupported)
            {
                var billing = CrossInAppBilling.Current;
                try
                {
                    var connected = await billing.ConnectAsync(true);
                    if (connected)
                    {
                        LoadPurchasedItems(billing);
                    }
                }
                catch (Exception ex)
                {
                    Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.StartSetup", Message = ex.Message, Type = LogItem.TYPE_ERROR, Time = DateTime.Now });
                }
                finally
                {
                    await billing.DisconnectAsync();
                }
            }
            else
            {
                Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.StartSetup", Message = "Platform does not support InAppBilling", Type = 2, Time = DateTime.Now });
            }

            // The base class is called last, after both the speech and the billing branches.
            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Empties the three lists, then asks the store for one subscription and one non-consumable
        /// product. It logs the count and builds a Product for each one. The purchase list is still
        /// empty at that point, so all start as not purchased. LoadPurchasedItems then updates the
        /// purchased ones.
        /// </summary>
        private async Task GetInventory(IInAppBilling billing)
        {
            try
            {
                InAppProducts = new List<InAppBillingProduct>();
                InAppPurchases = new List<InAppBillingPurchase>();
                Products = new List<Product>();

                var items1 = await billing.GetProductInfoAsync(ItemType.Subscription, new string[] {
                    "pl.com.ellelio.dravinor.bridge.subscription.duration1year"
                });
                foreach (var iap in items1)
                {
                    InAppProducts.Add(iap);
                }

                var items2 = await billing.GetProductInfoAsync(ItemType.InAppPurchase, new string[] {
                    "pl.com.ellelio.dravinor.bridge.product.nonconsumable"
                });
                foreach (var iap in items2)
                {
                    InAppProducts.Add(iap);
                }

                Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.GetInventory", Type = 5, Time = DateTime.Now, Message = string.Format("Product count: {0}", InAppProducts.Count) });

                // With no products nothing is built and purchases are not loaded.
                if (InAppProducts == null || InAppProducts.Count == 0)
                {
                    return;
                }

                foreach (var item in InAppProducts)
                {
                    Products.Add(FromNativeProduct(item, InAppPurchases));
                }

                LoadPurchasedItems(billing);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error query inventory {0}", e.Message);
                Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.GetInventory", Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = string.Format("Error query inventory {0}", e.Message) });
            }
        }

        /// <summary>
        /// Adds subscription and in-app purchases to InAppPurchases. For each purchase it removes
        /// the existing Product with that id and, if the store product is known, adds one rebuilt
        /// from the purchases and saves it.
        /// </summary>
        private async void LoadPurchasedItems(IInAppBilling billing)
        {
            try
            {
                var purchases1 = await billing.GetPurchasesAsync(ItemType.Subscription);
                foreach (var purchase in purchases1)
                {
                    InAppPurchases.Add(purchase);
                }

                var purchases2 = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
                foreach (var purchase in purchases2)
                {

                    InAppPurchases.Add(purchase);
                }

                Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.LoadPurchasedItems", Type = 5, Time = DateTime.Now, Message = string.Format("Purchases count: {0}", InAppPurchases.Count) });

                foreach (var item in InAppPurchases)
                {
                    var nativeProduct = FindProduct(item.ProductId);
                    if (nativeProduct != null)
                    {
                        this.Products.Remove(nativeProduct);
                    }

                    var inAppProduct = FindInAppProduct(item.ProductId);
                    if (inAppProduct != null)
                    {
                        nativeProduct = FromNativeProduct(inAppProduct, InAppPurchases);
                        this.Products.Add(nativeProduct);
                        Database.Instance.SaveProduct(nativeProduct);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error query purchases {0}", e.Message);
                Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.LoadPurchasedItems", Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = string.Format("Error query purchases {0}", e.Message) });
            }
        }

        /// <summary>
        /// Linear search by ProductIdentifier. Returns null when the list is missing or nothing
        /// matches.
        /// </summary>
        public Product FindProduct(string productId)
        {
            if (this.Products != null)
            {
                foreach (var product in this.Products)
                {
                    if (product.ProductIdentifier == productId)
                    {
                        return product;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search of the store products by ProductId, with the same null cases.
        /// </summary>
        public InAppBillingProduct FindInAppProduct(string productId)
        {
            if (this.InAppProducts != null)
            {
                foreach (var product in this.InAppProducts)
                {
                    if (product.ProductId == productId)
                    {
                        return product;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a store product into a Product bean. The sale type comes from substrings with a
        /// leading dot, so an id containing ".nonconsumable" gets 2 and does not match
        /// ".consumable". The last purchase in Purchased state for this id gives the transaction
        /// date and token. Subscriptions expire a fixed time after that date.
        /// </summary>
        public Product FromNativeProduct(InAppBillingProduct inappproduct, IList<InAppBillingPurchase> purchases)
        {
            if (inappproduct == null)
            {
                return null;
            }

            var purchased = false;
            var expired = true;
            var transactionDate = DateTime.Now;
            string transactionId = null;

            var saleType = 0;
            var subscription = false;

            var expireDate = transactionDate;
            var durationType = 0;

            // 3 and 5 are subscriptions and get an expiry date. 1, 2 and 4 keep the expiry equal
            // to the transaction date.
            if (inappproduct.ProductId.IndexOf(".subscription") != -1)
            {
                saleType = 3;
                subscription = true;
            }
            else if (inappproduct.ProductId.IndexOf(".nonrenewingsubscription") != -1)
            {
                saleType = 5;
                subscription = true;
            }
            else if (inappproduct.ProductId.IndexOf(".nonconsumable") != -1)
            {
                saleType = 2;
            }
            else if (inappproduct.ProductId.IndexOf(".consumable") != -1)
            {
                saleType = 1;
            }
            else if (inappproduct.ProductId.IndexOf(".freesubscription") != -1)
            {
                saleType = 4;
            }

            // Without a matching purchase the product stays unpurchased and expired, and its
            // transaction date stays now.
            if (purchases != null)
            {
                foreach (var purchase in purchases)
                {
                    if (purchase.ProductId.Equals(inappproduct.ProductId) && purchase.State == Plugin.InAppBilling.PurchaseState.Purchased)
                    {
                        purchased = true;
                        expired = false;

                        transactionDate = purchase.TransactionDateUtc;
                        transactionId = purchase.PurchaseToken;
                        var isAcknowledged = purchase.IsAcknowledged;
                    }
                }
            }

            // The duration suffix sets the type and the expiry. Example: ".duration1year" gives
            // type 6 and the transaction date plus one year. An unknown suffix leaves type 0.
            if (subscription)
            {
                if (inappproduct.ProductId.IndexOf(".duration7days") != -1)
                {
                    durationType = 1;
                    expireDate = transactionDate.AddDays(7);
                }
                else if (inappproduct.ProductId.IndexOf(".duration1month") != -1)
                {
                    durationType = 2;
                    expireDate = transactionDate.AddMonths(1);
                }
                else if (inappproduct.ProductId.IndexOf(".duration2months") != -1)
                {
                    durationType = 3;
                    expireDate = transactionDate.AddMonths(2);
                }
                else if (inappproduct.ProductId.IndexOf(".duration3months") != -1)
                {
                    durationType = 4;
                    expireDate = transactionDate.AddMonths(3);
                }
                else if (inappproduct.ProductId.IndexOf(".duration6months") != -1)
                {
                    durationType = 5;
                    expireDate = transactionDate.AddMonths(6);
                }
                else if (inappproduct.ProductId.IndexOf(".duration1year") != -1)
                {
                    durationType = 6;
                    expireDate = transactionDate.AddYears(1);
                }
            }

            // The price is always 0 and the quantity 1. The store's localized price text goes to
            // FormattedPrice.
            var outputProduct = new Product()
            {
                CheckTime = DateTime.Now,
                Purchased = purchased,

                Description = inappproduct.Description,
                Title = inappproduct.Name,

                ProductIdentifier = inappproduct.ProductId,
                AvailableQuantity = 1,
                FormattedPrice = inappproduct.LocalizedPrice,
                Price = 0,

                SubscriptionExpirationDate = expireDate,
                SubscriptionExpired = expired,
                Valid = true,
                ProductType = saleType,
                SubscriptionDuration = durationType,
                TransactionDate = transactionDate,
                TransactionId = transactionId
            };

            return outputProduct;
        }

        /// <summary>
        /// Returns true only when Play Services report Success.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            var availability = GoogleApiAvailability.Instance;
            int resultCode = availability.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                availability.IsUserResolvableError(resultCode);

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// On success the engine gets the device's default locale. On failure the language is left
        /// as it was.
        /// </summary>
        public void OnInit([GeneratedEnum] Android.Speech.Tts.OperationResult status)
        {
            if (status == OperationResult.Success)
            {
                textToSpeech.SetLanguage(Java.Util.Locale.Default);
            }
        }

        /// <summary>
        /// Works only in the Menu view and never goes past page 10. In edit mode it moves on even
        /// to empty pages and shows the page number. Otherwise it stops at the last page that has
        /// items. Example: last page 2 and current page 2 means no move.
        /// </summary>
        public void NextPage()
        {
            if (mainView == MainView.Menu)
            {
                if (CurrentPageNo < 10)
                {
                    if (MenuDefining)
                    {
                        GenerateMenu(CurrentPageNo + 1);

                        Android.Widget.Toast.MakeText(this, string.Format(GetString(Resource.String.site_menu_define_page_no), CurrentPageNo), Android.Widget.ToastLength.Short).Show();
                    }
                    else
                    {
                        int pageCount = Database.Instance.GetMenuItemsLastPage(Con.Site.Id, 0);
                        if (CurrentPageNo < pageCount)
                        {
                            GenerateMenu(CurrentPageNo + 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In the Menu view it moves back until page 0, with a toast in edit mode. On the login or
        /// start view it finishes the activity. The password view ignores it.
        /// </summary>
        public void PrevPage()
        {
            if (mainView == MainView.Menu)
            {
                if (CurrentPageNo > 0)
                {
                    GenerateMenu(CurrentPageNo - 1);

                    if (MenuDefining)
                    {
                        Android.Widget.Toast.MakeText(this, string.Format(GetString(Resource.String.site_menu_define_page_no), CurrentPageNo), Android.Widget.ToastLength.Short).Show();
                    }
                }
            }
            else if (mainView == MainView.Login || mainView == MainView.Start)
            {
                Finish();
            }
        }

        /// <summary>
        /// Posts the speech to the UI thread and drops anything still queued. It then blocks the
        /// calling thread for sleepAfter milliseconds, and 0 does not block. Called on the UI
        /// thread, this pauses the interface for that time.
        /// </summary>
        public void NotifyUser(string text, int sleepAfter = 1500)
        {
            RunOnUiThread(() =>
            {
                textToSpeech.Speak(text, Android.Speech.Tts.QueueMode.Flush, null);
            });

            Task.Delay(sleepAfter).Wait();
        }
    }
}
