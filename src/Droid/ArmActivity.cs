/*
 * Lets the user pick zones of the connected site and arm, night-arm or disarm them, then shows
 * their live state until the command takes effect. OnCreate reads the mode and set id from the
 * intent, builds the zone list from the database filtered by the user's access rights, and binds
 * it to ArmAdapter, which shares the same list and writes checkbox choices back into it. Send
 * folds the selected zones into a bit mask and hands it to SiteConnection. OnStatus copies each
 * status update into the shared zones, refreshes the list and closes the screen once the command
 * has settled or the screen is a minute old.
 */
using Android.App;
using Android.Content;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Media;
using DraviNor.Droid.Views;
using File = System.IO.File;
using static Android.Renderscripts.ScriptGroup;
using Android.Graphics;
using ZXing;
using ZXing.Mobile;
using System.Timers;

namespace DraviNor.Droid
{
    [Activity(Label = "@string/arm_activity_title", ScreenOrientation = ScreenOrientation.Behind, Theme = "@android:style/Theme.Material")]
    public class ArmActivity : NeoActivity
    {
        /// <summary>
        /// Mode of the screen, passed as the int extra "ctx"; the values are compared as ints
        /// against the ctx field throughout.
        /// </summary>
        public enum Ctx
        {
            Arm = 1,
            Disarm = 2,
            ArmNight = 3
        }
        /// <summary>
        /// One of the Ctx values, Arm when the intent has no "ctx" extra. It picks the title,
        /// whether Send runs the ready check, and which command Send(byte) issues.
        /// </summary>
        private int ctx;
        /// <summary>
        /// Set whose zones are listed; with the default of 0, or any value not above 0, the list
        /// stays empty.
        /// </summary>
        private int setId;
        /// <summary>
        /// Shared by reference with ArmAdapter, so selections made in the rows and status copied in
        /// OnStatus are seen by both.
        /// </summary>
        private List<Zone> zones = new List<Zone>();

        private ArmAdapter adapter;
        private ImageButton cancelButton;
        private ImageButton sendButton;
        private ImageButton sendAllButton;

        /// <summary>
        /// Set only after a non-zero mask was handed to the connection without throwing; OnStatus
        /// uses it to decide when to close.
        /// </summary>
        private bool sended;

        /// <summary>
        /// createTime and sendTime drive the closing rules in OnStatus: one minute after creation,
        /// or one second after a send.
        /// </summary>
        private DateTime createTime;
        private DateTime sendTime;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                createTime = DateTime.Now;
                ctx = Intent.GetIntExtra("ctx", (int)Ctx.Arm);
                switch (ctx)
                {
                    case (int)Ctx.Arm:
                        Title = GetString(Resource.String.arm_activity_title);
                        break;
                    case (int)Ctx.Disarm:
                        Title = GetString(Resource.String.disarm_activity_title);
                        break;
                    case (int)Ctx.ArmNight:
                        Title = GetString(Resource.String.arm_night_activity_title);
                        break;
                }
                setId = Intent.GetIntExtra("setId", 0);
                ActionBar.SetHomeButtonEnabled(true);
                ActionBar.SetDisplayHomeAsUpEnabled(true);
                SetContentView(Resource.Layout.arm);
                cancelButton = FindViewById<ImageButton>(Resource.Id.arm_cancel_button);
                cancelButton.Click += (a, c) =>
                {
                    Finish();
                };
                sendButton = FindViewById<ImageButton>(Resource.Id.arm_send_button);
                sendButton.Click += (a, c) =>
                {
                    Send();
                };
                sendAllButton = FindViewById<ImageButton>(Resource.Id.arm_send_all_button);
                sendAllButton.Click += (a, c) =>
                {
                    // Send all first selects every listed zone, so the mask built in Send covers
                    // all of them and the rows redraw as checked.
                    foreach (var zone in zones)
                    {
                        zone.Selected = true;
                    }
                    adapter.NotifyDataSetChanged();
                    Send();
                };
                if (setId > 0)
                {
                    // The last argument tells the database whether the device is a Neo64, which
                    // decides which zone rows come back.
                    var setZones = Database.Instance.GetSetZones(SiteConnection.Instance.Site.Id, setId, Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64);
                    foreach (var zone in setZones)
                    {
                        // Zone numbers are zero-based: No 0 and 1 are listed only when the access
                        // allows zone 1 or zone 2, and a zone without a name gets a default title.
                        if (zone.No == 0 && SiteConnection.Instance.Access.IsZone1)
                        {
                            if (String.IsNullOrEmpty(zone.Name)) zone.Name = GetString(Resource.String.zone1_title);
                            zones.Add(zone);
                        }
                        if (zone.No == 1 && SiteConnection.Instance.Access.IsZone2)
                        {
                            if (String.IsNullOrEmpty(zone.Name)) zone.Name = GetString(Resource.String.zone2_title);
                            zones.Add(zone);
                        }
                        // Zones with No 2 and 3 are considered only on a Neo64 device, and each
                        // still needs its own access flag.
                        if (SiteConnection.Instance.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                        {
                            if (zone.No == 2 && SiteConnection.Instance.Access.IsZone3)
                            {
                                if (String.IsNullOrEmpty(zone.Name)) zone.Name = GetString(Resource.String.zone3_title);
                                zones.Add(zone);
                            }
                            if (zone.No == 3 && SiteConnection.Instance.Access.IsZone4)
                            {
                                if (String.IsNullOrEmpty(zone.Name)) zone.Name = GetString(Resource.String.zone4_title);
                                zones.Add(zone);
                            }
                        }
                    }
                }
                var list = FindViewById<ListView>(Resource.Id.arm_list);
                adapter = new ArmAdapter(this, zones);
                list.Adapter = adapter;
                sended = false;
            }
            catch (Exception ex)
            {
                // Any failure while building the screen is logged, not shown, and the screen keeps
                // whatever was set up before the failure.
                Database.Instance.SaveLogItem(new LogItem { Place = "ArmActivity.OnCreate", Message = ex.Message, Type = (int)LogItem.TYPE_ERROR, Time = DateTime.Now });
            }
        }

        private void Send()
        {
            // Each selected zone sets bit No of the mask. Example: zones 0 and 2 selected give 1 +
            // 4 = 5; with nothing selected the mask stays 0, which Send(byte) ignores.
            byte mask = 0;
            bool onRdy = true;
            foreach (var zone in zones)
            {
                if (zone.Selected)
                {
                    mask += (byte)Math.Pow(2, zone.No);
                    if (!zone.IsReady) onRdy = false;
                }
            }
            // Ready check
            if (ctx != ((int)Ctx.Disarm) && !onRdy)
            {
                // When arming with at least one selected zone not ready, the user must confirm; OK
                // sends the same mask anyway and Cancel sends nothing. Disarming skips this check.
                new AlertDialog.Builder(this)
                    .SetPositiveButton(GetString(DraviNor.Resource.String.ok), (sender, args) =>
                    {
                        Send(mask);
                    })
                    .SetNegativeButton(GetString(DraviNor.Resource.String.cancel), (sender, args) =>
                    {
                        return;
                    })
                    .SetMessage(GetString(DraviNor.Resource.String.arm_message))
                    .SetTitle(Title)
                    .Show();
                return;
            }
            Send(mask);
        }

        private void Send(byte mask)
        {
            try
            {
                // A zero mask sends nothing, so sended and sendTime stay unchanged and the screen
                // stays open.
                if (mask > 0)
                {
                    // Arm and ArmNight use the same call with the night flag false or true; Disarm
                    // has its own call.
                    switch (ctx)
                    {
                        case (int)Ctx.Arm:
                            SiteConnection.Instance.ArmZone(mask, false);
                            break;
                        case (int)Ctx.Disarm:
                            SiteConnection.Instance.DisarmZone(mask);
                            break;
                        case (int)Ctx.ArmNight:
                            SiteConnection.Instance.ArmZone(mask, true);
                            break;
                    }
                    // Reached only when the call returned without throwing; a failure is logged
                    // and leaves sended as it was.
                    sendTime = DateTime.Now;
                    sended = true;
                }
            }
            catch (Exception ex)
            {
                Database.Instance.SaveLogItem(new LogItem { Place = "MainActivity.Send", Message = ex.Message, Type = (int)LogItem.TYPE_ERROR, Time = DateTime.Now });
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Immediately visualize last status
            if (SiteConnection.Instance.LastStatus != null)
                OnStatus(SiteConnection.Instance.Site, SiteConnection.Instance.LastStatus);
        }
    
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// The action-bar home arrow closes the screen, like the cancel button.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Runs for each status received from the site. Only zones already in the list are updated,
        /// matched by No; zones in the model that are not listed are skipped.
        /// </summary>
        public override void OnStatus(Site site, NeoModel model)
        {
            base.OnStatus(site, model);
            var timer = (ushort)0;
            var entrance = false;
            var departure = false;
            foreach (var z in model.Zones)
            {
                var zone = zones.Where(c => c.No == z.No).FirstOrDefault();
                if (zone != null)
                {
                    zone.Timer = z.Timer;
                    // timer ends as the largest timer among listed zones; entrance and departure
                    // record whether any listed zone is in an entry or exit delay.
                    if (z.Timer > timer) timer = z.Timer;
                    zone.OnDeparture = z.OnDeparture;
                    if (zone.OnDeparture) departure = true;
                    zone.OnEntrance = z.OnEntrance;
                    if (zone.OnEntrance) entrance = true;
                    zone.IsAlarm = z.IsAlarm;
                    zone.IsArmed = z.IsArmed;
                    zone.IsNightArmed = z.IsNightArmed;
                    zone.IsReady = z.IsReady;
                    zone.IsTamper = z.IsTamper;
                }
            }
            // The list is redrawn on the UI thread because the adapter reads the zones the loop
            // just changed.
            RunOnUiThread(() =>
            {
                adapter.NotifyDataSetChanged();
                // Closes once a command was sent more than a second ago and no listed zone is in
                // an entry or exit delay, or in any case once the screen is more than a minute
                // old. Example: a status two seconds after sending that still shows a departure
                // delay keeps the screen open; the first status without one closes it.
                if ((sended && !entrance && !departure && sendTime < DateTime.Now.AddSeconds(-1)) || createTime < DateTime.Now.AddMinutes(-1))
                {
                    Finish();
                }
            });
        }

        /// <summary>
        /// When the site connection closes there is nothing left to control, so the screen
        /// finishes.
        /// </summary>
        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);
            Finish();
        }
    }

    /// <summary>
    /// List adapter over the activity's zone list; it keeps no copy, so Count and each row always
    /// reflect the current list.
    /// </summary>
    public class ArmAdapter : BaseAdapter<Zone>
    {
        List<Zone> zones;
        Activity context;
        /// <summary>
        /// -1 keeps the row height from the layout; only landscape at density 0.75 or 1 sets a
        /// fixed height of 60 or 65.
        /// </summary>
        private int rowHeight = -1;
        public ArmAdapter(Activity context, List<Zone> zones) : base()
        {
            this.context = context;
            this.zones = zones;
            if (NeoApplication.Orientation == ScreenOrientation.Landscape || NeoApplication.Orientation == ScreenOrientation.ReverseLandscape)
            {
                var ds = Util.GetDensity(context);
                switch (ds)
                {
                    case 0.75F:
                        rowHeight = 60;
                        break;
                    case 1F:
                        rowHeight = 65;
                        break;
                }
            }
        }
        public override int Count
        {
            get { return zones.Count; }
        }
        public override Zone this[int position]
        {
            get { return zones[position];  }
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        /// <summary>
        /// Rows are recycled: the checkbox click handler is attached only once, when a row is
        /// inflated, and finds its zone through the checkbox Tag, which is reset to the current
        /// position on every bind.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            CheckBox check;
            View view = convertView;
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.arm_row, null);
                if (rowHeight != -1)
                {
                    var row = view.FindViewById<LinearLayout>(Resource.Id.zone_row);
                    var layout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, rowHeight);
                    row.LayoutParameters = layout;
                }
                check = view.FindViewById<CheckBox>(Resource.Id.arm_zone_check);
                check.Click += delegate
                {
                    // Writes the choice back into the shared zone, which Send later reads when
                    // building the mask.
                    zones[(int)check.Tag].Selected = check.Checked;
                };
            }
            else
            {
                check = view.FindViewById<CheckBox>(Resource.Id.arm_zone_check);
            }

            check = view.FindViewById<CheckBox>(Resource.Id.arm_zone_check);
            check.Text = zones[position].Name;
            check.Checked = zones[position].Selected;
            check.Tag = position;

            var image = view.FindViewById<ImageView>(Resource.Id.arm_alarm_img);
            // Invisible rather than Gone keeps the icon's space reserved in the row.
            image.Visibility = zones[position].IsAlarm ? ViewStates.Visible : ViewStates.Invisible;

            image = view.FindViewById<ImageView>(Resource.Id.arm_lock_img);
            if(zones[position].IsArmed)
            {
                image.Visibility = ViewStates.Visible;
                // An armed zone shows the night icon when night-armed, otherwise the lock.
                image.SetImageResource(zones[position].IsNightArmed ? Resource.Drawable.ic_nights_stay_white_48dp : Resource.Drawable.ic_lock_white_48dp);
            }
            else
            {
                image.Visibility = ViewStates.Invisible;
            }

            var label = view.FindViewById<TextView>(Resource.Id.arm_timer_label);
            label.Text = zones[position].Timer.ToString();
            // The countdown is shown only while a zone has time left in an entry or exit delay.
            if(zones[position].Timer > 0 && (zones[position].OnEntrance || zones[position].OnDeparture))
                label.Visibility = ViewStates.Visible;
            else
                label.Visibility = ViewStates.Invisible;
            return view;
        }
    }
}
