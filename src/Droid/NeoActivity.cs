/*
 * Base activity that fans connection events out to the app's screens and gives each of them shared
 * behaviour. Two static lists track every activity between OnCreate and OnDestroy, and every one
 * between OnResume and OnPause. The Push methods walk these lists and call the matching virtual On
 * method on each activity that is not finishing, so subclasses override only the callbacks they
 * need. OnStart replays the connection's last status and extended status, so a screen is current
 * as soon as it appears. The status handler colours the action bar by alarm, tamper and failure
 * state and may sound a throttled tone, and a gesture detector turns a right swipe into closing
 * the screen.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Telephony;
using DraviNor.Droid.Widgets;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Media;
using System.Text;
using Firebase.Iid;
using AndroidX.Core.Display;
using AndroidX.Core.View;
using Android.Telecom;
using Android.Views;
using Message = DraviNor.Model.Beans.Message;

namespace DraviNor.Droid
{
    [Activity(Label = "NeoActivity")]
    public class NeoActivity : Android.App.Activity
    {
        private bool isBusy;

        protected Android.App.ProgressDialog busyDialog;

        /// <summary>
        /// Shared by all instances. Membership is what Created and InFront report, and it decides
        /// which activities receive pushed updates.
        /// </summary>
        protected static List<NeoActivity> inFrontActivities = new List<NeoActivity>();
        protected static List<NeoActivity> createdActivities = new List<NeoActivity>();
        /// <summary>
        /// Shortcut for the connection singleton; setting it replaces the instance that all screens
        /// read.
        /// </summary>
        public static SiteConnection Con { get => SiteConnection.Instance; set => SiteConnection.Instance = value; }

        /// <summary>
        /// A single tone generator on the alarm stream at volume 100, shared by every screen.
        /// </summary>
        public static ToneGenerator ToneGenerator = new ToneGenerator(Android.Media.Stream.Alarm, 100);

        /// <summary>
        /// Time of the last Beep call that got past the throttle, whether or not a tone played.
        /// </summary>
        public static DateTime LastBeep;
        protected static bool IsAlarmBeep, IsFailureBeep;
        /// <summary>
        /// Static switches for message speech and for colouring the action bar on alarms or tampers
        /// and on failures.
        /// </summary>
        protected static bool NotificationSpeek, ColoringNavBarAlarms, ColoringNavBarFailures;

        protected GestureDetector _gestureDetector;
        protected GestureListener _gestureListener;

        /// <summary>
        /// Every touch goes to the gesture detector first and is then handled normally, so swipes
        /// do not block taps. The detector exists only after OnCreate has run.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            _gestureDetector.OnTouchEvent(ev);

            return base.DispatchTouchEvent(ev);
        }

        protected bool Created { get => createdActivities.Contains(this); }
        protected bool InFront { get => inFrontActivities.Contains(this); }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!createdActivities.Contains(this))
                createdActivities.Add(this);

            // Left and right swipes are routed to the virtual GestureLeft and GestureRight.
            _gestureListener = new GestureListener();
            _gestureListener.LeftEvent += new Action(GestureLeft);
            _gestureListener.RightEvent += new Action(GestureRight);

            _gestureDetector = new GestureDetector(this, _gestureListener);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Replays the latest statuses, if any have been received, so the screen does not wait
            // for the next push.
            if (SiteConnection.Instance != null)
            {
                if (SiteConnection.Instance.LastStatus != null)
                    OnStatus(SiteConnection.Instance.Site, SiteConnection.Instance.LastStatus);

                if (SiteConnection.Instance.LastExtStatus != null)
                    OnExtStatus(SiteConnection.Instance.Site, SiteConnection.Instance.LastExtStatus);
            }
        }

        protected virtual void GestureLeft()
        {
        }

        /// <summary>
        /// By default a right swipe closes the screen; subclasses override this to change it.
        /// </summary>
        protected virtual void GestureRight()
        {
            Finish();
        }

        protected override void OnDestroy()
        {
            if (createdActivities.Contains(this))
                createdActivities.Remove(this);

            base.OnDestroy();
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!inFrontActivities.Contains(this))
                inFrontActivities.Add(this);

            // The orientation settings are read again from the database on every resume, so a
            // changed setting applies when the user returns to any screen.
            NeoApplication.OrientationHorizontally = Database.Instance.GetBoolParameter("orientation.horizontally", false);
            NeoApplication.OrientationReverse = Database.Instance.GetBoolParameter("orientation.reverse", false);

            if (this.RequestedOrientation != NeoApplication.Orientation)
                this.RequestedOrientation = NeoApplication.Orientation;
        }

        protected override void OnPause()
        {
            base.OnPause();

            if (inFrontActivities.Contains(this))
                inFrontActivities.Remove(this);
        }

        protected virtual void OnClosed(Site site, int reason)
        {
        }

        /// <summary>
        /// Unlike the other Push methods, closing reaches every created activity, including those
        /// in the background.
        /// </summary>
        protected void PushClosed(Site site, int reason)
        {
            foreach (var activity in createdActivities)
                if (!activity.IsFinishing)
                    activity.OnClosed(site, reason);
        }

        protected virtual void OnConfig(Site site, Config config)
        {
        }

        protected void PushConfig(Site site, Config config)
        {
            foreach (var activity in inFrontActivities)
                if (!activity.IsFinishing)
                    activity.OnConfig(site, config);
        }

        protected virtual void OnEvents(Site site, List<Event> events)
        {
        }

        protected void PushEvents(Site site, List<Event> events)
        {
            foreach (var activity in inFrontActivities)
                if (!activity.IsFinishing)
                    activity.OnEvents(site, events);
        }

        protected virtual void OnPhones(Site site, List<Contact> phones)
        {
        }

        protected void PushPhones(Site site, List<Contact> phones)
        {
            foreach (var activity in inFrontActivities)
                if (!activity.IsFinishing)
                    activity.OnPhones(site, phones);
        }

        protected virtual void OnStates(Site site, List<NeoModel> states)
        {
        }

        protected void PushStates(Site site, List<NeoModel> states)
        {
            foreach (var activity in inFrontActivities)
                if (!activity.IsFinishing)
                    activity.OnStates(site, states);
        }

        /// <summary>
        /// Shows a toast for every message except extended status, phone and device configuration
        /// changes. With speech on, the text is also passed to MainActivity.NotifyUser after
        /// markers '(0)' to '(63)' are removed; for example, 'Zone (3) open' becomes 'Zone  open'.
        /// </summary>
        protected virtual void OnMessage(Site site, Message message)
        {
            this.RunOnUiThread(() =>
            {
                if (message.Type != (byte)Synergy.SynGSM3EventClasses.EXT_STATUS_CHANGE && message.Type != (byte)Synergy.SynGSM3EventClasses.PHONES_CHANGE && message.Type != (byte)Synergy.SynGSM3EventClasses.DEVICE_CONFIG_CHANGE)
                {
                    Android.Widget.Toast.MakeText(this, message.Text, Android.Widget.ToastLength.Long).Show();

                    if (NotificationSpeek && !string.IsNullOrEmpty(message.Text))
                    {
                        StringBuilder sMsg = new StringBuilder(message.Text);

                        for (int i = 0; i < 64; i++)
                            sMsg.Replace(string.Format("({0})", i), "");

                        MainActivity.Instance?.NotifyUser(sMsg.ToString(), 1500);
                    }
                }
            });
        }

        /// <summary>
        /// Public so that code outside the activity hierarchy can reach it through
        /// MainActivity.Instance, as the messaging service does, to deliver a message to the
        /// screens in front.
        /// </summary>
        public void PushMessage(Site site, Message message)
        {
            foreach (var activity in inFrontActivities)
                if (!activity.IsFinishing)
                    activity.OnMessage(site, message);
        }

        /// <summary>
        /// Runs on the UI thread. A null model only resets the bar colour; otherwise the colour is
        /// picked in priority order and Beep is called.
        /// </summary>
        public virtual void OnStatus(Site site, NeoModel model)
        {
            this.RunOnUiThread(() =>
            {
                if (model != null)
                {
                    // Menu-definition and settings screens keep a dark green bar whatever the
                    // status.
                    if (this is IWidgetMenu && ((IWidgetMenu)this).MenuDefining || this is IWidgetSettings)
                        ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.DarkGreen));
                    else
                    {
                        // Priority order: an alarm in any zone the user may access gives red,
                        // otherwise a tamper gives yellow, otherwise a failure code gives orange,
                        // otherwise dark grey. Zones 1 and 2 are read without a count check, so
                        // the model must hold at least two zones; zones 3 and 4 are checked only
                        // when present.
                        if (ColoringNavBarAlarms && (model.Zones[0].IsAlarm && SiteConnection.Instance.Access.IsZone1 || model.Zones[1].IsAlarm && SiteConnection.Instance.Access.IsZone2 || model.Zones.Count > 2 && model.Zones[2].IsAlarm && SiteConnection.Instance.Access.IsZone3 || model.Zones.Count > 3 && model.Zones[3].IsAlarm && SiteConnection.Instance.Access.IsZone4))
                            ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.Red));
                        else
                        if (ColoringNavBarAlarms && (model.Zones[0].IsTamper && SiteConnection.Instance.Access.IsZone1 || model.Zones[1].IsTamper && SiteConnection.Instance.Access.IsZone2 || model.Zones.Count > 2 && model.Zones[2].IsTamper && SiteConnection.Instance.Access.IsZone3 || model.Zones.Count > 3 && model.Zones[3].IsTamper && SiteConnection.Instance.Access.IsZone4))
                            ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.Rgb(213,182,10)));
                        else
                        if (ColoringNavBarFailures && model.ModFailCodeBinary != 0)
                            ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.Orange));
                        else
                            ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.Rgb(33, 33, 33)));
                    }

                    // isTimer is true if any accessible zone is running a departure or entrance
                    // delay. It is passed as onTime, so the tone sounds throughout the delay.
                    bool isTimer = false;

                    if (SiteConnection.Instance.Access.IsZone1)
                        if (model.Zones[0].OnDeparture || model.Zones[0].OnEntrance)
                            isTimer = true;

                    if (SiteConnection.Instance.Access.IsZone2)
                        if (model.Zones[1].OnDeparture || model.Zones[1].OnEntrance)
                            isTimer = true;

                    if (SiteConnection.Instance.Access.IsZone3)
                        if (model.Zones.Count > 2)
                            if (model.Zones[2].OnDeparture || model.Zones[2].OnEntrance)
                                isTimer = true;

                    if (SiteConnection.Instance.Access.IsZone4)
                        if (model.Zones.Count > 3)
                            if (model.Zones[3].OnDeparture || model.Zones[3].OnEntrance)
                                isTimer = true;

                    bool Zone1InAlarm = model.Zones[0].IsAlarm && SiteConnection.Instance.Access.IsZone1;
                    bool Zone2InAlarm = model.Zones[1].IsAlarm && SiteConnection.Instance.Access.IsZone2;
                    bool Zone3InAlarm = model.Zones.Count > 2 && model.Zones[2].IsAlarm && SiteConnection.Instance.Access.IsZone3;
                    bool Zone4InAlarm = model.Zones.Count > 3 && model.Zones[3].IsAlarm && SiteConnection.Instance.Access.IsZone4;

                    Beep(Zone1InAlarm || Zone2InAlarm || Zone3InAlarm || Zone4InAlarm, model.ModFailCodeBinary != 0, isTimer);
                }
                else
                {
                    if (this is IWidgetMenu && ((IWidgetMenu)this).MenuDefining)
                        ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.DarkGreen));
                    else
                        ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.Rgb(33, 33, 33)));
                }
            });
        }

        /// <summary>
        /// Passing onTime as true makes this beep whenever the 800 ms throttle allows, whatever the
        /// alarm and failure settings.
        /// </summary>
        protected void Beep()
        {
            Beep(true, true, true);
        }

        /// <summary>
        /// Sounds a 200 ms tone at most once per 800 ms. onTime alone is enough to sound it;
        /// isAlarm counts only when IsAlarmBeep is set, and isFailure only when IsFailureBeep is
        /// set. For example, an alarm with IsAlarmBeep false and no timer plays nothing but still
        /// restarts the 800 ms window. Exceptions from the tone generator are ignored.
        /// </summary>
        protected void Beep(bool isAlarm, bool isFailure, bool onTime)
        {
            try
            {
                if (LastBeep < DateTime.Now.AddMilliseconds(-800))
                {
                    bool doBeep = onTime;

                    if (IsAlarmBeep & isAlarm) doBeep = true;
                    if (IsFailureBeep & isFailure) doBeep = true;

                    if (doBeep)
                        ToneGenerator.StartTone(Tone.CdmaAlertCallGuard, 200);
                    LastBeep = DateTime.Now;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// While the connection reports a long-running action, this instance is marked busy. Once
        /// the action ends, the flag clears and any busy dialog is hidden, and then the status goes
        /// to every activity in front.
        /// </summary>
        protected void PushStatus(Site site, NeoModel model)
        {
            if (Con.LongTakingAction)
            {
                if (!this.isBusy)
                {
                    this.isBusy = true;
                }
            }
            else
            {
                this.isBusy = false;
                busyDialog?.Hide();
            }

            foreach (var activity in inFrontActivities)
                if (!activity.IsFinishing)
                    activity.OnStatus(site, model);
        }

        public virtual void OnExtStatus(Site site, NeoModelExt model)
        {
        }

        /// <summary>
        /// Same busy handling as PushStatus, applied to the extended status.
        /// </summary>
        protected void PushExtStatus(Site site, NeoModelExt model)
        {
            if (Con.LongTakingAction)
            {
                if (!this.isBusy)
                {
                    this.isBusy = true;
                }
            }
            else
            {
                this.isBusy = false;
                busyDialog?.Hide();
            }

            foreach (var activity in inFrontActivities)
                if (!activity.IsFinishing)
                    activity.OnExtStatus(site, model);
        }

        protected virtual void OnSmsMessage(SmsMessage message)
        {
        }

        /// <summary>
        /// Forwards an SMS to the activities in front; the base OnSmsMessage ignores it.
        /// </summary>
        public void PushSmsMessage(SmsMessage message)
        {
            foreach (var activity in inFrontActivities)
                if (!activity.IsFinishing)
                    activity.OnSmsMessage(message);
        }
    }
}
