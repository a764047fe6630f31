/*
 * Carries out a stored widget menu item against a remote site. The launching intent's "itemId"
 * picks the item, or a negative value picks an explanatory dialog. Login connects and
 * authenticates on its own thread. A background task then runs the item's actions in order,
 * sending each command through the shared SiteConnection and showing the result, which it also
 * speaks in one desktop mode. Status events update arming countdowns on the UI thread and
 * coordinate with the worker through the currentAction, zones, working, sendTime and serviceMode
 * fields. The window then finishes its whole task, unless a video started or service mode aborted
 * an arming action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Speech.Tts;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using DraviNor.Droid.Widgets;
using DraviNor.Model;
using Xamarin.Essentials;
using ZXing.Mobile;
using static Android.Provider.Telephony;
using static Android.Telecom.Call;

namespace DraviNor.Droid
{

    /// <summary>
    /// The window is dialog-styled and excluded from recents, so together with FinishAndRemoveTask
    /// in Exit it leaves no entry behind once it closes. The class also implements IOnInitListener,
    /// so the speech engine created in OnCreate reports its readiness to OnInit.
    /// </summary>
    [Activity(Label = "NeoWidgetActivity", Theme = "@style/DraviNor.UserDialog", ExcludeFromRecents = true)]
    public class NeoWidgetActivity : Activity, TextToSpeech.IOnInitListener
    {

        /// <summary>
        /// Guards OnStart so the action sequence starts only once. Android calls OnStart again
        /// whenever the activity returns to the foreground, for example after the video screen it
        /// opened is closed. Without this flag the whole command sequence would be sent a second
        /// time.
        /// </summary>
        private bool isStarted = false;
        /// <summary>
        /// Holds the actions to run in order: either the single tapped item or, for a user-type
        /// item, its child items sorted by Column. It is filled once in OnStart before the worker
        /// task starts reading it.
        /// </summary>
        private List<Model.Beans.MenuItem> actions = new List<Model.Beans.MenuItem>();
        /// <summary>
        /// Holds the type of the action the worker is running, or 0 when none is running. The
        /// status handler only builds countdown text while this holds an arming, forced arming or
        /// disarming type. It is written from both the worker thread and the UI thread without
        /// locking.
        /// </summary>
        private byte currentAction;
        /// <summary>
        /// Lists the zones addressed by the current arming or disarming action. The worker clears
        /// and refills it for each such action, and the status handler reads it to pick which zone
        /// timers to show.
        /// </summary>
        private List<Model.Zone> zones = new List<Model.Zone>();
        /// <summary>
        /// Records when the last arm or disarm command was sent. The status handler keeps waiting
        /// for at least one second after this moment before it decides that no countdown is
        /// running.
        /// </summary>
        private DateTime sendTime;
        /// <summary>
        /// Stays true while the worker waits for an arm or disarm to settle. The worker sets it
        /// right after sending, and the status handler clears it, which is the normal way that wait
        /// ends.
        /// </summary>
        private bool working;
        /// <summary>
        /// Recomputed from every status event and true when the device reports mode 0. The arming
        /// wait loop checks it every 100 ms and aborts the wait when it finds it true.
        /// </summary>
        private bool serviceMode;
        
        /// <summary>
        /// Read from the "desktop.widget.mode" parameter and 0 when the parameter is unset. Only
        /// the value 2 changes behaviour: it makes NotifyUser speak its text and wait for the time
        /// the caller asked for.
        /// </summary>
        int desktopMode = 0;

        /// <summary>
        /// Connection to the item's site. It stays null when the item or the site is missing; in
        /// that case the activity exits before anything uses it, and OnDestroy checks for null.
        /// </summary>
        private SiteConnection con;
        private ImageView iconView;
        private TextView messageView;
        /// <summary>
        /// Created in OnCreate and bound to the Google TTS engine package. Only NotifyUser in
        /// desktop mode 2 speaks through it, and OnDestroy stops it and shuts it down.
        /// </summary>
        private TextToSpeech textToSpeech;

        /// <summary>
        /// Builds the window with the widget's default icon and title, which OnStart replaces
        /// later. It also reads the desktop mode once for the whole run and creates the speech
        /// engine, whose readiness arrives later through OnInit.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.widget_window);

            desktopMode = Model.Database.Instance.GetIntParameter("desktop.widget.mode", 0);

            // The Cancel button goes through Exit, so it closes the window and removes the task
            // even while the worker task is still sending commands. The connection is then closed
            // in OnDestroy.
            FindViewById<Button>(Resource.Id.cancel).Click += delegate
            {
                Exit();
            };
            
            iconView = FindViewById<ImageView>(Resource.Id.icon);
            messageView = FindViewById<TextView>(Resource.Id.message);

            iconView.SetImageResource(Resource.Drawable.widget);
            messageView.Text = GetString(Resource.String.widget_title);
            // Touches outside the dialog-themed window are ignored, so a stray tap cannot close it
            // in the middle of a command sequence. Only Cancel, Back or the end of the sequence
            // close it.
            SetFinishOnTouchOutside(false);
            
            // Passing this activity as the listener means OnInit is called once the engine has
            // started. Until then, and also when initialisation fails, no language is set on the
            // engine.
            textToSpeech = new TextToSpeech(this, this, "com.google.android.tts");
        }

        /// <summary>
        /// Dispatches on the "itemId" extra. A positive id loads the item, builds the action list,
        /// connects and runs the actions. Values -1 to -4 each show a fixed dialog that exits on
        /// OK, and 0 or any other value exits at once. Any exception thrown while setting this up
        /// is logged with its stack trace and closes the window.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            if (!isStarted)
            {
                isStarted = true;
                try
                {
                    // A missing extra reads as 0, which falls through to the final else and exits
                    // without showing anything.
                    int itemId = Intent.GetIntExtra("itemId", 0);
                    if (itemId > 0)
                    {
                        Model.Beans.MenuItem item = Model.Database.Instance.GetMenuItem(itemId);
                        if (item != null)
                        {
                            MenuItemWidget widget = Widgets.WidgetFactory.GetWidget(this, item);
                            // The icon comes from the widget built for the item. If the factory
                            // returns something other than a ButtonWidget, the cast throws, and
                            // the outer catch logs the error and exits.
                            iconView.SetImageResource(((ButtonWidget)widget).GetIcon());


                            // The item's name is used first, and an empty name falls back to the
                            // widget's type name. When the site exists, the connecting message
                            // replaces this text right away.
                            messageView.Text = !string.IsNullOrEmpty(item.Name) ? item.Name : widget.TypeName;
                            // A user-type item acts as a group. Its actions are the items
                            // GetMenuItems returns for this item's site, the value 2 and this
                            // item's id, run in ascending Column order. Any other item type runs
                            // alone.
                            if (item.Type == Model.Constants.MenuItemUser)
                            {
                                actions.AddRange(Model.Database.Instance.GetMenuItems(item.Site, 2, item.Id).OrderBy(a => a.Column).ToList());
                            }
                            else
                            {
                                actions.Add(item);
                            }

                            // A missing site sends control to the else branch further down, which
                            // exits without connecting.
                            Model.Site s = Model.Database.Instance.GetSite(item.Site);
                            if (s != null)
                            {
                                con = new SiteConnection() { Site = s };
                                // Cached site settings are stored as JSON under
                                // "site.<id>.settings", for example "site.7.settings" for site 7.
                                // When present, they fill LastConfig, which the output and input
                                // loops need in order to tell which outputs and inputs the user's
                                // zones cover.
                                var cs = Model.Database.Instance.GetStringParameter("site." + con.Site.Id.ToString() + ".settings", null);
                                if (cs != null)
                                {
                                    con.LastConfig = JsonConvert.DeserializeObject<Model.Beans.Config>(cs);
                                }
                                messageView.Text = string.Format(GetString(Resource.String.widget_connecting), s.Name);
                                // Login runs on a new thread and reports through either the
                                // success delegate below or the failure delegate further down.
                                // Neither delegate runs on the UI thread, so both post every view
                                // change through RunOnUiThread.
                                Login(false, 
                                    delegate
                                    {
                                        if (!string.IsNullOrEmpty(item.Name)) RunOnUiThread(delegate { messageView.Text = $"{item.Name}"; });
                                        // The status handler is subscribed once per run, after a
                                        // successful login. Its body posts its work to the UI
                                        // thread, where it reads the currentAction, zones, working
                                        // and sendTime fields that the worker writes.
                                        con.OnStatus += delegate (Model.Site site, Model.NeoModel st)
                                        {
                                            // Recomputed from every status, so a later status in
                                            // another mode clears it again. The arming wait loop
                                            // only reacts if the value is true at one of its 100
                                            // ms checks.
                                            serviceMode = st.DeviceMode == 0;
                                            RunOnUiThread(new Action(() =>
                                            {
                                                // Status events that arrive outside an arming,
                                                // forced arming or disarming action change nothing
                                                // on screen; for them only serviceMode is updated.
                                                if (currentAction == Model.Constants.MenuItemArming || currentAction == Model.Constants.MenuItemArmingForced || currentAction == Model.Constants.MenuItemDisarming)
                                                {
                                                    // With no zones to watch there is no countdown to
                                                    // wait for. The else branch therefore clears working
                                                    // at once, and the worker's wait ends on its next
                                                    // check.
                                                    if (zones != null && zones.Count > 0)
                                                    {
                                                        // The heading for the running operation is added
                                                        // only while working is true. The zone lines below
                                                        // are built in any case, but they reach the screen
                                                        // only under the same condition.
                                                        StringBuilder sb = new StringBuilder();
                                                        if (currentAction == Model.Constants.MenuItemArming)
                                                        {
                                                            if (working)
                                                            {
                                                                sb.Append(GetString(Resource.String.operation_arming));
                                                            }
                                                        }
                                                        else if (currentAction == Model.Constants.MenuItemArmingForced)
                                                        {
                                                            if (working)
                                                            {
                                                                sb.Append(GetString(Resource.String.operation_arming_forced));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (working)
                                                            {
                                                                sb.Append(GetString(Resource.String.operation_disarming));
                                                            }
                                                        }

                                                        bool read = false;

                                                        // For each watched zone, the status's zone array is
                                                        // indexed by the zone's No. A zone counts only when
                                                        // its timer is above zero and it is on entrance or
                                                        // departure. For a zone named Garage with 25 seconds
                                                        // left, the line reads "Garage: 25 s", and read
                                                        // becomes true, which keeps the worker waiting.
                                                        foreach (Model.Zone z in zones)
                                                        {
                                                            var ss = st.Zones[z.No];
                                                            if (ss.Timer > 0)
                                                            {
                                                                if (ss.OnEntrance || ss.OnDeparture)
                                                                {
                                                                    sb.Append("\n").Append(z.Name).Append(": ").Append(ss.Timer).Append(" s");
                                                                    read = true;
                                                                }
                                                            }
                                                        }

                                                        // The text is replaced only while working is true.
                                                        // Once the wait has ended, later statuses no longer
                                                        // overwrite the armed or disarmed notification.
                                                        if (working)
                                                            messageView.Text = sb.ToString();

                                                        // When no timer is running, working is cleared only
                                                        // after more than one second has passed since
                                                        // sendTime. A command sent at 0 s followed by a
                                                        // status without timers at 0.4 s keeps the wait
                                                        // going, while such a status at 1.3 s ends it.
                                                        if (!read)
                                                        {
                                                            if (sendTime < DateTime.Now.AddSeconds(-1))
                                                            {
                                                                working = false;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        working = false;
                                                    }
                                                }
                                            }));
                                        };
                                        // Cleared before the worker starts, so the status handler
                                        // stays idle until an arming action sets its type.
                                        currentAction = 0;
                                        // The whole sequence runs on a pool thread because every
                                        // step blocks with Sleep or Wait. The worker reaches the
                                        // UI thread only through RunOnUiThread.
                                        Task.Factory.StartNew(delegate {

                                            // Chooses between the two sets of output and input
                                            // counts. Every command string built below has one
                                            // character per output or input of the chosen size.
                                            bool neo64 = con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;

                                            // Stays true unless a video start or a service-mode
                                            // abort clears it. After the loop it decides whether
                                            // the window closes itself.
                                            bool exit = true;

                                            foreach (Model.Beans.MenuItem action in actions)
                                            {
                                                // Each action runs inside its own try block, so an
                                                // exception is logged and the loop continues with
                                                // the next action instead of dropping the rest of
                                                // the list.
                                                try
                                                {
                                                    currentAction = action.Type;
                                                    // Shows the running action's own icon by reusing the
                                                    // widget variable captured from OnStart. The 10 ms
                                                    // sleep is a brief pause after posting the update.
                                                    RunOnUiThread(new Action (() => 
                                                    {
                                                        widget = Widgets.WidgetFactory.GetWidget(this, action);
                                                        iconView.SetImageResource(((ButtonWidget)widget).GetIcon());
                                                    }));
                                                    System.Threading.Thread.Sleep(10);



                                                    // A sleep-time action only delays the next action by
                                                    // SleepTime seconds on this worker thread; a value
                                                    // of 5 gives a 5000 ms pause. The window stays
                                                    // responsive during the pause.
                                                    if (action.Type == Model.Constants.MenuItemSleepTime)
                                                    {
                                                        RunOnUiThread(new Action(() =>
                                                        {
                                                            if (!string.IsNullOrEmpty(action.Name))
                                                            {
                                                                messageView.Text = action.Name;
                                                            }
                                                            else
                                                            {
                                                                messageView.Text = string.Format(GetString(Resource.String.widget_sleep_time_start), action.SleepTime);
                                                            }
                                                        }));
                                                        System.Threading.Thread.Sleep(action.SleepTime * 1000);
                                                    }
                                                    else if (action.Type == Model.Constants.MenuItemFilmingStart)
                                                    {
                                                        RunOnUiThread(new Action(() =>
                                                        {
                                                            if (!string.IsNullOrEmpty(action.Name))
                                                            {
                                                                messageView.Text = action.Name;
                                                            }
                                                            else
                                                            {
                                                                messageView.Text = string.Format(GetString(Resource.String.operation_film_start));
                                                            }
                                                        }));
                                                        // The video screen opens over this window, which stays so
                                                        // that closing its task does not close the video too.
                                                        exit = false;
                                                        StartActivity(new Intent(this, typeof(VideoActivity)));
                                                    }
                                                    else if (action.Type == Model.Constants.MenuItemOutputAll)
                                                    {
                                                        RunOnUiThread(new Action(() =>
                                                        {
                                                            if (!string.IsNullOrEmpty(action.Name))
                                                            {
                                                                messageView.Text = action.Name;
                                                            }
                                                            else
                                                            {
                                                                messageView.Text = string.Format(GetString(Resource.String.operation_output_all));
                                                            }
                                                        }));
                                                        // Waits up to about six seconds, checking every 100
                                                        // ms, for a first status from the connection,
                                                        // because each output's NoControl flag comes from
                                                        // LastStatus. If a status is already there, the wait
                                                        // ends after the first 100 ms.
                                                        DateTime start = DateTime.Now;
                                                        while (start > DateTime.Now.AddSeconds(-6))
                                                        {
                                                            System.Threading.Thread.Sleep(100);
                                                            if (con.LastStatus != null) break;
                                                        }
                                                        // If no status arrived within the wait, nothing is
                                                        // sent and only the error message is shown.
                                                        if (con.LastStatus != null)
                                                        {
                                                            var data = new StringBuilder();
                                                            // The string starts with one 'x' per output. Only
                                                            // outputs that are controllable, not locked and
                                                            // selected in OutputSet become '1'; the rest stay
                                                            // 'x'. With four outputs and only output 1 selected
                                                            // and free, the string sent is "x1xx".
                                                            data.Insert(0, "x", neo64 ? Model.NeoModel.OutputCount64 : Model.NeoModel.OutputCount);

                                                            for (int i = 0; i < (neo64 ? Model.NeoModel.OutputCount64 : Model.NeoModel.OutputCount); i++)
                                                            {
                                                                bool noControlOutput = con.LastStatus.Outputs[i].NoControl;
                                                                // An output counts as locked unless LastConfig
                                                                // exists and assigns it to at least one zone the
                                                                // user has access to. With no stored config, every
                                                                // output is locked and the string stays all 'x'.
                                                                bool lockedOutput = !(con.LastConfig != null &&
                                                                        con.LastConfig.Zone1Outputs[i] && con.Access.IsZone1 ||
                                                                        con.LastConfig != null &&
                                                                        con.LastConfig.Zone2Outputs[i] && con.Access.IsZone2 ||
                                                                        con.LastConfig != null &&
                                                                        con.LastConfig.Zone3Outputs[i] && con.Access.IsZone3 ||
                                                                        con.LastConfig != null &&
                                                                        con.LastConfig.Zone4Outputs[i] && con.Access.IsZone4);
                                                                if (!noControlOutput && !lockedOutput)
                                                                {
                                                                    data[i] = action.OutputSet.Get(i) ? '1' : 'x';
                                                                }
                                                            }
                                                            // The string is sent even when every position stayed
                                                            // 'x'. The notification's blocking wait then keeps
                                                            // the message readable before the next action
                                                            // starts.
                                                            con.SetOutputs(data.ToString());
                                                            System.Threading.Thread.Sleep(100);
                                                            NotifyUser(GetString(Resource.String.operation_send_all_outputs), 1500);
                                                        }
                                                        else
                                                        {
                                                            NotifyUser(GetString(Resource.String.operation_send_all_outputs_error), 1500);
                                                        }
                                                    }
                                                    else if (action.Type == Model.Constants.MenuItemOutputNone)
                                                    {
                                                        RunOnUiThread(new Action(() =>
                                                        {
                                                            if (!string.IsNullOrEmpty(action.Name))
                                                            {
                                                                messageView.Text = action.Name;
                                                            }
                                                            else
                                                            {
                                                                messageView.Text = string.Format(GetString(Resource.String.operation_output_none));
                                                            }
                                                        }));
                                                        // This is the same status wait as for setting
                                                        // outputs, with the same six-second limit and 100 ms
                                                        // steps.
                                                        DateTime start = DateTime.Now;
                                                        while (start > DateTime.Now.AddSeconds(-6))
                                                        {
                                                            System.Threading.Thread.Sleep(100);
                                                            if (con.LastStatus != null) break;
                                                        }
                                                        if (con.LastStatus != null)
                                                        {
                                                            var data = new StringBuilder();
                                                            // The string is built the same way as for setting
                                                            // outputs, but selected free outputs get '0'. With
                                                            // output 2 of four selected and free, the string is
                                                            // "xx0x".
                                                            data.Insert(0, "x", neo64 ? Model.NeoModel.OutputCount64 : Model.NeoModel.OutputCount);
                                                            for (int i = 0; i < (neo64 ? Model.NeoModel.OutputCount64 : Model.NeoModel.OutputCount); i++)
                                                            {
                                                                bool noControlOutput = con.LastStatus.Outputs[i].NoControl;
                                                                bool lockedOutput = !(con.LastConfig != null &&
                                                                        con.LastConfig.Zone1Outputs[i] && con.Access.IsZone1 ||
                                                                        con.LastConfig != null &&
                                                                        con.LastConfig.Zone2Outputs[i] && con.Access.IsZone2 ||
                                                                        con.LastConfig != null &&
                                                                        con.LastConfig.Zone3Outputs[i] && con.Access.IsZone3 ||
                                                                        con.LastConfig != null &&
                                                                        con.LastConfig.Zone4Outputs[i] && con.Access.IsZone4);
                                                                if (!noControlOutput && !lockedOutput)
                                                                {
                                                                    data[i] = action.OutputSet.Get(i) ? '0' : 'x';
                                                                }
                                                            }
                                                            con.SetOutputs(data.ToString());
                                                            System.Threading.Thread.Sleep(100);
                                                            NotifyUser(GetString(Resource.String.operation_send_none_outputs), 1500);
                                                        }
                                                        else
                                                        {
                                                            NotifyUser(GetString(Resource.String.operation_send_none_outputs_error), 1500);
                                                        }
                                                    }
                                                    else if (action.Type == Model.Constants.MenuItemInputLockAll)
                                                    {

                                                        RunOnUiThread(new Action(() =>
                                                        {
                                                            if (!string.IsNullOrEmpty(action.Name))
                                                            {
                                                                messageView.Text = action.Name;
                                                            }
                                                            else
                                                            {
                                                                messageView.Text = string.Format(GetString(Resource.String.operation_lock_all));
                                                            }
                                                        }));
                                                        System.Threading.Thread.Sleep(100);
                                                        // Locking needs the user's CanLockInputs right;
                                                        // without it no command goes out. Unlike the output
                                                        // actions, this step does not wait for a status,
                                                        // because nothing here reads LastStatus.
                                                        if (con != null && con.Access.CanLockInputs)
                                                        {
                                                            var data = new StringBuilder();
                                                            data.Insert(0, "x", neo64 ? Model.NeoModel.InputCount64 : Model.NeoModel.InputCount);
                                                            bool got = false;
                                                            for (int i = 0; i < (neo64 ? Model.NeoModel.InputCount64 : Model.NeoModel.InputCount); i++)
                                                            {
                                                                // An input is free only when LastConfig exists and
                                                                // puts it in a zone the user has access to. Selected
                                                                // free inputs become '1', but got is set for every
                                                                // free input, selected or not. With inputs 0 and 3
                                                                // free and only 3 selected, the string is "xxx1" and
                                                                // got is true.
                                                                bool lockedInput = con.LastConfig == null || !(con.LastConfig.Zone1Inputs[i] && con.Access.IsZone1 ||
                                                                        con.LastConfig.Zone2Inputs[i] && con.Access.IsZone2 ||
                                                                        con.LastConfig.Zone3Inputs[i] && con.Access.IsZone3 ||
                                                                        con.LastConfig.Zone4Inputs[i] && con.Access.IsZone4);

                                                                if (!lockedInput)
                                                                {
                                                                    data[i] = action.InputSet.Get(i) ? '1' : 'x';
                                                                    got = true;
                                                                }
                                                            }

                                                            // When no input is free for this user, nothing is
                                                            // sent and an error message is shown instead.
                                                            if (got)
                                                            {
                                                                con.LockInputs(data.ToString());
                                                                System.Threading.Thread.Sleep(100);

                                                                NotifyUser(GetString(Resource.String.operation_locked_all_inputs), 1500);
                                                            }
                                                            else
                                                            {
                                                                NotifyUser(GetString(Resource.String.operation_send_locked_error_unlock_all_inputs), 1500);
                                                            }

                                                        }
                                                        else
                                                        {
                                                            NotifyUser(GetString(Resource.String.operation_locked_error_user), 1500);
                                                        }
                                                    }

                                                    else if (action.Type == Model.Constants.MenuItemInputUnlockAll)
                                                    {
                                                        RunOnUiThread(new Action(() =>
                                                        {
                                                            if (!string.IsNullOrEmpty(action.Name))
                                                            {
                                                                messageView.Text = action.Name;
                                                            }
                                                            else
                                                            {
                                                                messageView.Text = string.Format(GetString(Resource.String.operation_unlock_all));
                                                            }
                                                        }));
                                                        System.Threading.Thread.Sleep(100);
                                                        if (con != null && con.Access.CanLockInputs)
                                                        {
                                                            var data = new StringBuilder();
                                                            // Unlocking sends through the same LockInputs call
                                                            // as locking, with '0' instead of '1' at selected
                                                            // free inputs. With only input 0 selected and free
                                                            // among four, the string is "0xxx".
                                                            data.Insert(0, "x", neo64 ? Model.NeoModel.InputCount64 : Model.NeoModel.InputCount);
                                                            bool got = false;
                                                            for (int i = 0; i < (neo64 ? Model.NeoModel.InputCount64 : Model.NeoModel.InputCount); i++)
                                                            {
                                                                bool lockedInput = con.LastConfig == null || !(con.LastConfig.Zone1Inputs[i] && con.Access.IsZone1 ||
                                                                                    con.LastConfig.Zone2Inputs[i] && con.Access.IsZone2 ||
                                                                                    con.LastConfig.Zone3Inputs[i] && con.Access.IsZone3 ||
                                                                                    con.LastConfig.Zone4Inputs[i] && con.Access.IsZone4);

                                                                if (!lockedInput)
                                                                {
                                                                    data[i] = action.InputSet.Get(i) ? '0' : 'x';
                                                                    got = true;
                                                                }
                                                            }

                                                            if (got)
                                                            {
                                                                con.LockInputs(data.ToString());
                                                                System.Threading.Thread.Sleep(100);
                                                                NotifyUser(GetString(Resource.String.operation_unlocked_all_inputs), 1500);
                                                            }
                                                            else
                                                            {
                                                                NotifyUser(GetString(Resource.String.operation_send_locked_error_lock_all_inputs), 1500);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            NotifyUser(GetString(Resource.String.operation_locked_error_user), 1500);
                                                        }
                                                    }
                                                    else if (action.Type == Model.Constants.MenuItemRollerShutter)
                                                    {
                                                        RunOnUiThread(new Action(() =>
                                                        {
                                                            if (!string.IsNullOrEmpty(action.Name))
                                                            {
                                                                messageView.Text = action.Name;
                                                            }
                                                            else
                                                            {
                                                                // Without a name, the label follows the shutter
                                                                // action. An action value outside the four known
                                                                // ones leaves the previous text on screen.
                                                                switch (action.RollerShutterAction)
                                                                {
                                                                    case Model.Constants.RollerShutterActionOpening:
                                                                        messageView.Text = GetString(Resource.String.roller_shutter_action_opening);
                                                                        break;
                                                                    case Model.Constants.RollerShutterActionClosing:
                                                                        messageView.Text = GetString(Resource.String.roller_shutter_action_closing);
                                                                        break;
                                                                    case Model.Constants.RollerShutterActionMoving:
                                                                        messageView.Text = GetString(Resource.String.roller_shutter_action_moving);
                                                                        break;
                                                                    case Model.Constants.RollerShutterActionStopping:
                                                                        messageView.Text = GetString(Resource.String.roller_shutter_action_stopping);
                                                                        break;
                                                                }
                                                            }
                                                        }));
                                                        System.Threading.Thread.Sleep(100);
                                                        // Control type 0 sends one composed command carrying
                                                        // the shutter mask. Type 1 sends one group command
                                                        // per selected group among the four, and type 2
                                                        // sends one common command. Any other value sends
                                                        // nothing, but the sent message below is still
                                                        // shown. With groups 0 and 2 selected, type 1 makes
                                                        // two calls, with i = 0 and i = 2.
                                                        if (action.RollerShutterControlType == 0)
                                                        {
                                                            con.SetRollerShutter(Model.NeoModel.RollerShutterControlType.Composed, action.RollerShutterAction, 0x00, action.RollerShutterValue, action.RollerShutterSet.GetMask());
                                                        }
                                                        else if (action.RollerShutterControlType == 1)
                                                        {
                                                            for (byte i = 0; i < 4; i++)
                                                            {
                                                                if (action.RollerShutterGroupSet.Get(i))
                                                                {
                                                                    con.SetRollerShutter(Model.NeoModel.RollerShutterControlType.Group, action.RollerShutterAction, i, action.RollerShutterValue, 0x00);
                                                                }
                                                            }
                                                        }
                                                        else if (action.RollerShutterControlType == 2)
                                                        {
                                                            con.SetRollerShutter(Model.NeoModel.RollerShutterControlType.Common, action.RollerShutterAction, 0x00, action.RollerShutterValue, 0x00);
                                                        }
                                                        // An action value outside the four known ones shows
                                                        // no message; the pause after the switch still
                                                        // applies.
                                                        switch (action.RollerShutterAction)
                                                        {
                                                            case Model.Constants.RollerShutterActionOpening:
                                                                NotifyUser(GetString(Resource.String.message_sent_rs_opening), 1500);
                                                                break;
                                                            case Model.Constants.RollerShutterActionClosing:
                                                                NotifyUser(GetString(Resource.String.message_sent_rs_closing), 1500);
                                                                break;
                                                            case Model.Constants.RollerShutterActionMoving:
                                                                NotifyUser(GetString(Resource.String.message_sent_rs_moving), 1500);
                                                                break;
                                                            case Model.Constants.RollerShutterActionStopping:
                                                                NotifyUser(GetString(Resource.String.message_sent_rs_stopping), 1500);
                                                                break;
                                                        }
                                                        System.Threading.Thread.Sleep(100);
                                                    }
                                                    else if (action.Type == Model.Constants.MenuItemWicket)
                                                    {
                                                        RunOnUiThread(new Action(() =>
                                                        {
                                                            if (!string.IsNullOrEmpty(action.Name))
                                                            {
                                                                messageView.Text = action.Name;
                                                            }
                                                            else
                                                            {
                                                                messageView.Text = string.Format(GetString(Resource.String.operation_wicket));
                                                            }
                                                        }));
                                                        // When Var1U is true, the dedicated wicket command
                                                        // goes out without waiting for a status. Otherwise
                                                        // the wicket is driven through the single output
                                                        // numbered OutputNo, which needs a status first.
                                                        if (action.Var1U)
                                                        {
                                                            con.OpenWicket();
                                                            NotifyUser(GetString(Resource.String.open_wicket_sent), 1500);
                                                        }
                                                        else
                                                        {
                                                            DateTime start = DateTime.Now;
                                                            while (start > DateTime.Now.AddSeconds(-6))
                                                            {
                                                                System.Threading.Thread.Sleep(100);
                                                                if (con.LastStatus != null) break;
                                                            }
                                                            if (con.LastStatus != null)
                                                            {
                                                                var data = new StringBuilder();
                                                                // All positions start as 'x' and only OutputNo
                                                                // becomes '1', so with OutputNo 2 and four outputs
                                                                // the string is "xx1x". If that output has NoControl
                                                                // set, nothing is sent and the no-control message is
                                                                // shown.
                                                                data.Insert(0, "x", neo64 ? Model.NeoModel.OutputCount64 : Model.NeoModel.OutputCount);
                                                                if (!con.LastStatus.Outputs[action.OutputNo].NoControl)
                                                                {
                                                                    data[action.OutputNo] = '1';
                                                                    con.SetOutputs(data.ToString());
                                                                    NotifyUser(GetString(Resource.String.open_wicket_sent), 1500);
                                                                }
                                                                else
                                                                {
                                                                    NotifyUser(GetString(Resource.String.operation_wicket_no_control), 1500);
                                                                }
                                                                data[action.OutputNo] = '1';
                                                               
                                                            }
                                                            else
                                                            {
                                                                NotifyUser(GetString(Resource.String.operation_wicket_error), 1500);
                                                            }

                                                        }
                                                    }
                                                    else if (action.Type == Model.Constants.MenuItemFire)
                                                    {
                                                        RunOnUiThread(new Action(() =>
                                                        {
                                                            if (!string.IsNullOrEmpty(action.Name))
                                                            {
                                                                messageView.Text = action.Name;
                                                            }
                                                            else
                                                            {
                                                                messageView.Text = string.Format(GetString(Resource.String.operation_fire));
                                                            }
                                                        }));
                                                        // Fire and panic each send a single command between
                                                        // two short pauses. They need neither a status nor
                                                        // the stored config.
                                                        System.Threading.Thread.Sleep(100);
                                                        con.Fire();
                                                        System.Threading.Thread.Sleep(100);
                                                        NotifyUser(GetString(Resource.String.operation_sent_fire), 1500);
                                                    }
                                                    else if (action.Type == Model.Constants.MenuItemPanic)
                                                    {
                                                        RunOnUiThread(new Action(() =>
                                                        {
                                                            if (!string.IsNullOrEmpty(action.Name))
                                                            {
                                                                messageView.Text = action.Name;
                                                            }
                                                            else
                                                            {
                                                                messageView.Text = string.Format(GetString(Resource.String.operation_panic));
                                                            }
                                                        }));
                                                        System.Threading.Thread.Sleep(100);
                                                        con.Panic();
                                                        System.Threading.Thread.Sleep(100);
                                                        NotifyUser(GetString(Resource.String.operation_sent_panic), 1500);
                                                    }
                                                    else if (action.Type == Model.Constants.MenuItemArming || action.Type == Model.Constants.MenuItemArmingForced || action.Type == Model.Constants.MenuItemDisarming)
                                                    {
                                                        RunOnUiThread(new Action(() =>
                                                        {
                                                            if (!string.IsNullOrEmpty(action.Name))
                                                            {
                                                                messageView.Text = action.Name;
                                                            }
                                                            else
                                                            {
                                                                if (action.Type == Model.Constants.MenuItemArming)
                                                                {
                                                                    messageView.Text = string.Format(GetString(Resource.String.operation_arming));
                                                                }
                                                                else if (action.Type == Model.Constants.MenuItemArmingForced)
                                                                {
                                                                    messageView.Text = string.Format(GetString(Resource.String.operation_arming_forced));
                                                                }
                                                                else
                                                                {
                                                                    messageView.Text = string.Format(GetString(Resource.String.operation_disarming));
                                                                }
                                                            }
                                                        }));
                                                        // Zones left over from the previous arming action
                                                        // are dropped before this action fills the list, so
                                                        // the status handler only watches this action's
                                                        // zones.
                                                        zones.Clear();

                                                        byte zn = 0;

                                                        // This is the same status wait of up to six seconds.
                                                        // The command below is sent whether or not a status
                                                        // arrived within that time.
                                                        DateTime start = DateTime.Now;
                                                        while (start > DateTime.Now.AddSeconds(-6))
                                                        {
                                                            System.Threading.Thread.Sleep(100);
                                                            if (con.LastStatus != null) break;
                                                        }

                                                        // Each selected zone the user has access to adds its
                                                        // bit: Zone0 to Zone3 give 1, 2, 4 and 8 and load
                                                        // site zones 0 to 3. With Zone0 and Zone2 selected
                                                        // and allowed, zn is 1 + 4 = 5 and two zones are
                                                        // watched.
                                                        if (con.Access.IsZone1 && action.ZoneSet.Zone0)
                                                        {
                                                            zn = (byte)(zn + 1);
                                                            zones.Add(Model.Database.Instance.GetSiteZone(action.Site, 0));
                                                        }
                                                        if (con.Access.IsZone2 && action.ZoneSet.Zone1)
                                                        {
                                                            zn = (byte)(zn + 2);
                                                            zones.Add(Model.Database.Instance.GetSiteZone(action.Site, 1));
                                                        }
                                                        if (con.Access.IsZone3 && action.ZoneSet.Zone2)
                                                        {
                                                            zn = (byte)(zn + 4);
                                                            zones.Add(Model.Database.Instance.GetSiteZone(action.Site, 2));
                                                        }
                                                        if (con.Access.IsZone4 && action.ZoneSet.Zone3)
                                                        {
                                                            zn = (byte)(zn + 8);
                                                            zones.Add(Model.Database.Instance.GetSiteZone(action.Site, 3));
                                                        }

                                                        // A mask of 0 means no selected zone is allowed for
                                                        // this user. In that case nothing is sent and no
                                                        // message follows.
                                                        if (zn > 0)
                                                        {
                                                            if (action.Type == Model.Constants.MenuItemArming)
                                                            {
                                                                con.ArmZone(zn, false);
                                                            }
                                                            else if (action.Type == Model.Constants.MenuItemArmingForced)
                                                            {
                                                                con.ArmZone(zn, true);
                                                            }
                                                            else
                                                            {
                                                                con.DisarmZone(zn);
                                                            }
                                                            // sendTime is set before working, so the status
                                                            // handler's one-second check already counts from
                                                            // this send when it first sees working as true.
                                                            sendTime = DateTime.Now;
                                                            working = true;
                                                            // This loop ends only when the status handler clears
                                                            // working or when serviceMode is found true. On
                                                            // service mode it posts the abort message, clears
                                                            // exit from the UI thread so the window stays open,
                                                            // and stops waiting.
                                                            while (working)
                                                            {
                                                                System.Threading.Thread.Sleep(100);
                                                                if (serviceMode)
                                                                {
                                                                    RunOnUiThread(new Action(() =>
                                                                    {
                                                                        NotifyUser(GetString(Resource.String.operation_service_mode), 1500);
                                                                        exit = false;
                                                                        messageView.Text = string.Format(GetString(Resource.String.operation_aborted));
                                                                    }));
                                                                    break;
                                                                }
                                                            }
                                                            // This point is reached after either way out of the
                                                            // wait. Disarming reports disarmed and both arming
                                                            // types report armed; the message waits 1000 ms in
                                                            // desktop mode 2 and 2000 ms otherwise.
                                                            if (action.Type == Model.Constants.MenuItemDisarming)
                                                            {
                                                                NotifyUser(GetString(Resource.String.operation_disarmed), 1000);
                                                            }
                                                            else
                                                            {
                                                                NotifyUser(GetString(Resource.String.operation_armed), 1000);
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    // Only the stack trace is kept, stored under the
                                                    // place name "NeoWidgetActivity.Process".
                                                    Model.Database.Instance.SaveLogItem(new Model.Beans.LogItem()
                                                    {
                                                        Place = "NeoWidgetActivity.Process",
                                                        Type = Model.Beans.LogItem.TYPE_ERROR,
                                                        Time = DateTime.Now,
                                                        Message = e.StackTrace
                                                    });
                                                }
                                            }
                                            // Posted to the UI thread, where the status handler
                                            // also runs, so the handler stops updating the
                                            // countdown text once the sequence is done.
                                            RunOnUiThread(new Action(() => { 

                                                currentAction = 0;
                                            }));
                                            // The connection is closed first, and the one-second
                                            // wait afterwards keeps the last message on screen
                                            // before the window exits.
                                            con.Close(1);
                                            Task.Delay(1000).Wait();
                                            // The window closes by itself only if no action
                                            // aborted because of service mode or opened the video.
                                            if (exit)
                                            {
                                                RunOnUiThread(new Action(() => {
                                                    Exit();
                                                }));                                                
                                            }
                                        });
                                    },
                                    delegate (int ret, string mess)
                                    {
                                        // Translates the failure code into a message on the UI
                                        // thread. Code -4 comes from Login's address check, and 3,
                                        // 2 and 7 come from its authentication mapping. Codes -7
                                        // and -8 come from its exception handlers, which also pass
                                        // the exception message into the text. Other values are
                                        // compared with the remaining fixed codes, and a code that
                                        // matches none leaves the text unchanged. Every failure
                                        // ends with the same fixed notification, and the window
                                        // stays open.
                                        RunOnUiThread(new Action(() =>
                                        {
                                            if (ret == -4)
                                            {
                                                messageView.Text = GetString(Resource.String.bad_input_data);
                                            }
                                            else if (ret == -100)
                                            {
                                                messageView.Text = GetString(Resource.String.not_activated);
                                            }
                                            else if (ret == -201)
                                            {
                                                messageView.Text = GetString(Resource.String.no_model_support);
                                            }
                                            else if (ret == -204)
                                            {
                                                messageView.Text = GetString(Resource.String.hardware_error);
                                            }
                                            else if (ret == -206)
                                            {
                                                messageView.Text = GetString(Resource.String.no_model_support);
                                            }
                                            else if (ret == -205)
                                            {
                                                messageView.Text = GetString(Resource.String.no_user_support);
                                            }
                                            else if (ret == -202)
                                            {
                                                messageView.Text = GetString(Resource.String.no_user_support);
                                            }
                                            else if (ret == -203)
                                            {
                                                messageView.Text = GetString(Resource.String.bad_identification_data);
                                            }
                                            else if (ret == 3)
                                            {
                                                messageView.Text = GetString(Resource.String.not_authenticated);
                                            }
                                            else if (ret == 2)
                                            {
                                                messageView.Text = GetString(Resource.String.neo_request_login);
                                            }
                                            else if (ret == 7)
                                            {
                                                messageView.Text = GetString(Resource.String.neo_running);
                                            }
                                            else if (ret == -3)
                                            {
                                                messageView.Text = GetString(Resource.String.authentication_error);
                                            }
                                            else if (ret == -5)
                                            {
                                                messageView.Text = GetString(Resource.String.authentication_iodata_error);
                                            }
                                            else if (ret == -6)
                                            {
                                                messageView.Text = GetString(Resource.String.bad_connection);
                                            }

                                            else if (ret == -7)
                                            {
                                                messageView.Text = string.Format(GetString(Resource.String.site_connection_error), mess);
                                            }
                                            else if (ret == -8)
                                            {
                                                messageView.Text = string.Format(GetString(Resource.String.connection_error), mess);
                                            }
                                            NotifyUser("Problemy z logowaniem", 1500);
                                        }));
                                    }
                                );
                                
                            }
                            else
                            {
                                Exit();                              
                            }
                        }
                        else
                        {
                            Exit();
                        }
                    }
                    else
                    if (itemId == -1)
                    {
                        // Values -1 to -4 arrive with no item. Each shows a dialog whose OK button
                        // exits, and for -2 the message is filled with the name from the
                        // "siteName" extra.
                        new AlertDialog.Builder(this).SetTitle("DraviNor widget").SetMessage("Edycja widgetów wyłączona!").SetPositiveButton("OK", delegate { 
                            Exit(); 
                        }).Create().Show();
                    }
                    else
                    if (itemId == -2)
                    {
                        var name = Intent.GetStringExtra("siteName");
                        new AlertDialog.Builder(this).SetTitle("DraviNor widget").SetMessage(string.Format(GetString(Resource.String.no_site_connection), name)).SetPositiveButton("OK", delegate {
                            Exit();
                        }).Create().Show();
                    }
                    else
                    if (itemId == -3)
                    {
                        new AlertDialog.Builder(this).SetTitle("DraviNor widget").SetMessage(GetString(Resource.String.no_widget_full_version)).SetPositiveButton("OK", delegate {
                            Exit();
                        }).Create().Show();
                    }
                    else
                    if (itemId == -4)
                    {
                        new AlertDialog.Builder(this).SetTitle("DraviNor widget").SetMessage(GetString(Resource.String.no_widget_license)).SetPositiveButton("OK", delegate {
                            Exit();
                        }).Create().Show();
                    }
                    else

                    {
                        // This branch covers 0, a missing extra, and any negative value below -4.
                        Exit();
                    }
                }
                catch(Exception e)
                {
                    // Setup failures, such as invalid settings JSON that the deserializer rejects
                    // or a failed cast of the widget, are logged with their stack trace before the
                    // window exits.
                    Model.Database.Instance.SaveLogItem(new Model.Beans.LogItem()
                    {
                        Place = "NeoWidgetActivity.OnStart",
                        Type = Model.Beans.LogItem.TYPE_ERROR,
                        Time = DateTime.Now,
                        Message = e.StackTrace
                    });
                    Exit();
                }
            }
        }

        /// <summary>
        /// Runs the license check, address validation, connection and authentication on a new
        /// thread, so the caller returns at once. localPortsBusy is passed to Connect; it is false
        /// on the first call and true only on the retry after a wrong login over a bridge with a
        /// Neo licence. Every outcome ends in onSuccess or onFailure, except the retry path, which
        /// leaves reporting to the nested call.
        /// </summary>
        private void Login(bool localPortsBusy, Action onSuccess, Action<int, string> onFailure)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(delegate
            {
                try
                {

                    Common.CheckLicense(con);

                    // A site needs a bridge, a second address, or both a first address and a
                    // nonzero port. A site with Ip set, Port 0, no Ip2 and no bridge fails with -4
                    // before any connection is tried.
                    if (!con.Site.ViaBridge && string.IsNullOrEmpty(con.Site.Ip2) && (string.IsNullOrEmpty(con.Site.Ip) || con.Site.Port == 0))
                    {
                        onFailure?.Invoke(-4, null);
                        return;
                    }

                    // Closes any earlier connection state first, so the retry path also reconnects
                    // from a closed connection.
                    con.Close(0);

                    // The sslDowngrade flag that Connect returns is passed straight to Login.
                    if (con.Connect(localPortsBusy, out bool sslDowngrade, out string cfgs, out int cp))
                    {
                        int authRet = con.Login(sslDowngrade);
                        // A result of 0 means success. The settings are read from the database
                        // again, the connection is started, and onSuccess then runs on this login
                        // thread, where the caller's success delegate starts the worker task.
                        if (authRet == 0)
                        {

                            var cs = Model.Database.Instance.GetStringParameter("site." + con.Site.Id.ToString() + ".settings", null);
                            if (cs != null)
                            {
                                con.LastConfig = JsonConvert.DeserializeObject<Model.Beans.Config>(cs);
                            }

                            con.Start();                            
                            onSuccess?.Invoke();
                        }
                        else if (authRet == Model.Constants.ErrorWrongLogin)
                        {
                            // A wrong login with a Neo licence over a bridge retries through a
                            // nested Login call on this same thread, with localPortsBusy set to
                            // true. Any other wrong login closes the connection and is reported.
                            if (con.IsNeoLicence && con.Site.ViaBridge)
                            {
                                Login(true, onSuccess, onFailure);
                            }
                            else
                            {
                                con.Close(1);

                                onFailure?.Invoke(Model.Constants.ErrorWrongLogin, null);
                            }
                        }
                        else if (authRet == Model.Constants.ErrorUnknownDevice)
                        {
                            onFailure?.Invoke(Model.Constants.ErrorUnknownDevice, null);
                            con.Close(1);
                        }
                        else if (authRet == Model.Constants.ErrorNotSupportedNeo)
                        {
                            onFailure?.Invoke(Model.Constants.ErrorNotSupportedNeo, null);
                            con.Close(1);
                        }
                        else if (authRet == Model.Constants.ErrorNotSupportedNeoNet)
                        {
                            onFailure?.Invoke(Model.Constants.ErrorNotSupportedNeoNet, null);
                            con.Close(1);
                        }
                        else if (authRet == Model.Constants.ErrorNotSupportedUser)
                        {
                            onFailure?.Invoke(Model.Constants.ErrorNotSupportedUser, null);
                            con.Close(1);
                        }
                        else if (authRet == Model.Constants.ErrorNotSupportedNeoSerial)
                        {
                            onFailure?.Invoke(Model.Constants.ErrorNotSupportedNeoSerial, null);
                            con.Close(1);
                        }
                        else if (authRet == Model.Constants.ErrorNotSupportedNeoCard)
                        {
                            onFailure?.Invoke(Model.Constants.ErrorNotSupportedNeoCard, null);
                            con.Close(1);
                        }
                        else if (authRet == Model.Constants.ErrorAuthentication)
                        {
                            // Authentication, not-started and running results are reported as 3, 2
                            // and 7, the values the failure handler maps to its not-authenticated,
                            // login-request and running messages. The other named errors pass
                            // their own constant through unchanged.
                            onFailure?.Invoke(3, null);
                            con.Close(1);
                        }
                        else if (authRet == Model.Constants.ErrorNotStarted)
                        {
                            onFailure?.Invoke(2, null);
                            con.Close(1);
                        }

                        else if (authRet == Model.Constants.ErrorRunning)
                        {
                            onFailure?.Invoke(7, null);
                            con.Close(1);
                        }
                        else if (authRet == Model.Constants.ErrorSingleIoRequired)
                        {
                            onFailure?.Invoke(Model.Constants.ErrorSingleIoRequired, null);

                            con.Close(1);
                        }
                        else
                        {
                            // Any authentication result not named above is reported as
                            // ErrorAuthenticationIoData.
                            onFailure?.Invoke(Model.Constants.ErrorAuthenticationIoData, null);
                            con.Close(1);
                        }
                    }
                    else
                    {
                        // A failed Connect reports ErrorConnection and closes the connection.
                        onFailure?.Invoke(Model.Constants.ErrorConnection, null);
                        con.Close(1);
                    }
                }
                catch (Model.TcpConnectException e)
                {
                    // A TcpConnectException is reported as -7 and any other exception as -8, both
                    // with the exception message, which the failure handler formats into its text.
                    // The connection is closed after reporting.
                    onFailure?.Invoke(-7, e.Message);
                    con.Close(1);
                }
                catch (Exception e)
                {
                    onFailure?.Invoke(-8, e.Message);
                    con.Close(1);
                }
            })).Start();
        }

        /// <summary>
        /// Releases the speech engine and closes the connection when one exists. The blocking 100
        /// ms wait runs before base.OnDestroy.
        /// </summary>
        protected override void OnDestroy()
        {
            if (textToSpeech != null)
            {
                textToSpeech.Stop();
                textToSpeech.Shutdown();
            }
            if (con != null)
            {
                con.Close(1);
                Task.Delay(100).Wait();
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Back calls Exit and is still passed to the base handler, so the key's default handling
        /// runs as well.
        /// </summary>
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                Exit();
            }
            return base.OnKeyDown(keyCode, e);
        }

        void Exit()
        {
            MainActivity ma = MainActivity.Instance;
            // FinishAndRemoveTask finishes this activity and removes its task, so a closed widget
            // window does not stay behind among the running tasks.
            FinishAndRemoveTask();
        }

        /// <summary>
        /// Shows the text and blocks the calling thread, so the message stays visible before the
        /// worker moves to the next step. Only desktop mode 2 speaks the text and honours
        /// sleepAfter; every other mode waits a fixed 2000 ms. NotifyUser(text, 1000) therefore
        /// waits 1 s in mode 2 and 2 s otherwise.
        /// </summary>
        void NotifyUser(string text, int sleepAfter = 1500)
        {
            if (desktopMode == 2)
            {
                RunOnUiThread(new Action(() => {
                    messageView.Text = text;
                    // Flush drops any speech still queued, so a new message interrupts the
                    // previous one.
                    textToSpeech.Speak(text, QueueMode.Flush, null);
                }));
                Task.Delay(sleepAfter).Wait();
            }
            else 
            {
                RunOnUiThread(new Action(() => {
                    messageView.Text = text;                    
                }));
                Task.Delay(2000).Wait();
            }
        }

        /// <summary>
        /// When the engine starts successfully, the language is set to the device's default locale.
        /// On failure this method sets no language.
        /// </summary>
        public void OnInit([GeneratedEnum] OperationResult status)
        {
            if (status == OperationResult.Success)
            {
                textToSpeech.SetLanguage(Java.Util.Locale.Default);
            }
        }
    }
}
