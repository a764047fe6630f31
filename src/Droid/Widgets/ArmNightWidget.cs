/*
 * Night-arming button for an alarm panel, placed as a widget on a menu. A click either arms the
 * zones of the item's zone set through the site connection (Place 0), optionally after a code
 * dialog and a not-ready confirmation, or sends an arm SMS listing the selected zone numbers (any
 * other Place). Panel status updates dim the button once every accessible zone of the set is
 * night-armed, drive two corner badges for departure and not-ready, and refresh the countdown in
 * the sending dialog. The zones list filled by ArmClick is what OnStatus later reads for that
 * countdown, and the sendTime set by Send decides when the dialog may close itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using DraviNor.Droid.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Dialog = Android.App.Dialog;
using Resource = DraviNor.Droid.Resource;

namespace DraviNor.Droid.Widgets
{
    public class ArmNightWidget : ButtonWidget
    {
        public override string TypeName => this.Resources.GetString(Resource.String.types_NightArm);

        /// <summary>
        /// Badge edge length, 15% of the button image, truncated: an ImageSize of 200 gives 30
        /// pixels.
        /// </summary>
        protected int SatelliteSize => (int)((double)ImageSize * 0.15);

        public override (int, int, int)[] Icons => new(int, int, int)[] { (Resource.Drawable.widget_button_night_on_sel, Resource.Drawable.widget_button_night_on, Resource.Drawable.widget_button_night_sel) };

        /// <summary>
        /// Zones chosen by the last ArmClick; OnStatus reads it to show per-zone entrance or
        /// departure countdowns while the sending dialog is open.
        /// </summary>
        private readonly List<Zone> zones = new List<Zone>();

        /// <summary>
        /// All zones of the item's zone set, loaded once at construction; OnStatus filters it by
        /// the user's zone access to work out the dim, departure and not-ready states.
        /// </summary>
        private readonly List<Zone> itemZones;

        /// <summary>
        /// Flips on each status received during departure, so the corner badge alternates between
        /// two drawables from one update to the next.
        /// </summary>
        private bool onTimeColor = true;

        /// <summary>
        /// Moment the last arm command was issued; OnStatus does not close the sending dialog until
        /// at least one second after it.
        /// </summary>
        private DateTime sendTime;

        private readonly ImageView onTimeImage;

        private readonly ImageView notReadyImage;

        public ArmNightWidget(Context context, MenuItem item) : base(context, item)
        {
            SiteConnection connection = SiteConnection.Instance;
            // A missing connection counts as not Neo64, and the flag is passed on to the zone-set
            // query.
            bool neo64 = connection != null && connection.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
            this.itemZones = Database.Instance.GetSetZones(item.Site, this.Item.ZoneSetId, neo64).ToList();
            FrameLayout.LayoutParams onTimeImageParams = new FrameLayout.LayoutParams(SatelliteSize, SatelliteSize);
            // Puts the on-time badge in the bottom-right corner of the centred image: with a
            // widget 300 wide and ImageSize 200 the image spans 50..250, and the left margin
            // (300+200)/2-30 = 220 makes the 30-pixel badge end flush at 250; the top margin uses
            // the height the same way.
            onTimeImageParams.SetMargins((item.WidgetWidth + ImageSize) / 2 - SatelliteSize, (item.WidgetHeight + ImageSize) / 2 - SatelliteSize, 0, 0);
            this.onTimeImage = new ImageView(context)
            {
                LayoutParameters = onTimeImageParams,
                Visibility = ViewStates.Invisible
            };
            // Both badges start invisible; OnStatus decides when each one shows.
            this.onTimeImage.SetBackgroundResource(Resource.Drawable.widget_armed_on_time);
            AddView(this.onTimeImage);
            FrameLayout.LayoutParams notReadyImageParams = new FrameLayout.LayoutParams(SatelliteSize, SatelliteSize);
            // The not-ready badge sits in the bottom-left corner instead: its left margin is
            // (300-200)/2 = 50 in the same example.
            notReadyImageParams.SetMargins((item.WidgetWidth - ImageSize) / 2, (item.WidgetHeight + ImageSize) / 2 - SatelliteSize, 0, 0);
            this.notReadyImage = new ImageView(context)
            {
                LayoutParameters = notReadyImageParams,
                Visibility = ViewStates.Invisible
            };
            this.notReadyImage.SetBackgroundResource(Resource.Drawable.widget_not_ready);
            AddView(this.notReadyImage);
        }

        protected override void OnClick()
        {
            // Clicks have an effect only when the widget is hosted in a widget menu.
            if (Ctx is IWidgetMenu)
            {
                // Place 0 arms through the site connection; any other Place value goes to the SMS
                // branch below.
                if (Item.Place == 0)
                {
                    if (Item.CodeRequired)
                    {
                        codeDialog = new CodeDialog(Context)
                        {
                            OnSuccess = delegate (byte codeNo, bool zone1, bool zone2, bool zone3, bool zone4, string code)
                            {
                                // A code number in 0..31 arms the zones the dialog reports for
                                // that code; any other number passes all false, which gives an
                                // empty mask in ArmClick, so Send shows the configure-zones
                                // message instead of arming.
                                if (codeNo >= 0 && codeNo <= 31)
                                    ArmClick(zone1, zone2, zone3, zone4);
                                else
                                    ArmClick(false, false, false, false);
                            }
                        };
                        codeDialog.Show();
                    }
                    else
                        ArmClick(Con.Access.IsZone1, Con.Access.IsZone2, Con.Access.IsZone3, Con.Access.IsZone4);
                }
                else if (Item.ZoneSet.Zone0 || Item.ZoneSet.Zone1 || Item.ZoneSet.Zone2 || Item.ZoneSet.Zone3)
                {
                    // SMS path, reached only when the set has at least one zone, otherwise the
                    // configure error below is shown; this dialog sets NotCheck, and the code
                    // typed into it goes into the SMS.
                    codeDialog = new CodeDialog(Context)
                    {
                        NotCheck = true,
                        OnSuccess = delegate (byte codeNo, bool zone1, bool zone2, bool zone3, bool zone4, string code)
                        {
                            (Context as Activity).RunOnUiThread(() =>
                            {
                                string codeText = "";
                                // Every selected zone goes into the message, numbered from 1,
                                // each followed by a comma.
                                if (Item.ZoneSet.Zone0)
                                    codeText += "1,";
                                if (Item.ZoneSet.Zone1)
                                    codeText += "2,";
                                if (Item.ZoneSet.Zone2)
                                    codeText += "3,";
                                if (Item.ZoneSet.Zone3)
                                    codeText += "4,";
                                // Drops the trailing comma, so Zone0 and Zone2 give "1,3," and
                                // then "1,3"; the enclosing branch guarantees at least one zone,
                                // so the string is never empty here.
                                codeText = codeText.Substring(0, codeText.Length - 1);
                                // The mode word follows the device language: "noc" for "pl",
                                // "night" for any other value.
                                Util.SendSmsCommand(Context, Con.Site.DevicePhone, "arm", Con.Site.DeviceLang, code, codeText, Con.Site.DeviceLang == "pl" ? "noc" : "night");
                            });
                        }
                    };
                    codeDialog.Show();
                }
                else new AlertDialog.Builder(Context).SetPositiveButton(Context.GetString(Resource.String.common_ok), delegate
                {
                }).SetMessage(Context.GetString(Resource.String.errors_configure)).SetTitle(Context.GetString(Resource.String.types_Arm)).Show();
            }
        }

        public override void OnStatus(Site site, NeoModel model)
        {
            // Status callbacks are moved onto the UI thread before any view is touched.
            Activity.RunOnUiThread(() =>
            {
                // In the widget editor the button is always shown undimmed, and no badge or dialog
                // is updated.
                if (this.Ctx is WidgetEditActivity)
                {
                    (Context as Activity).RunOnUiThread(() =>
                    {
                        this.button.Background.ClearColorFilter();
                        this.button.Invalidate();
                    });
                }
                else
                {
                    // Only Place 0 widgets react to panel status; SMS-based ones ignore it.
                    if (Item.Place == 0)
                    {
                        // notArmed becomes true if any zone of the set that the user may access is
                        // not both armed and night-armed; zones without access are skipped, and
                        // with no accessible zone the flag stays false, so the button ends up
                        // dimmed.
                        bool notArmed = false;
                        foreach (Zone zone in itemZones)
                        {
                            if (zone.No == 0 && Con.Access.IsZone1)
                                if (!model.Zones[0].IsArmed || !model.Zones[0].IsNightArmed) notArmed = true;
                            if (zone.No == 1 && Con.Access.IsZone2)
                                if (!model.Zones[1].IsArmed || !model.Zones[1].IsNightArmed) notArmed = true;
                            if (zone.No == 2 && Con.Access.IsZone3)
                                if (!model.Zones[2].IsArmed || !model.Zones[2].IsNightArmed) notArmed = true;
                            if (zone.No == 3 && Con.Access.IsZone4)
                                if (!model.Zones[3].IsArmed || !model.Zones[3].IsNightArmed) notArmed = true;
                        }
                        // When every accessible zone is night-armed, the button gets a translucent
                        // black overlay (alpha 150 of 255) drawn over its background; otherwise
                        // any overlay is removed.
                        if (notArmed)
                        {
                            this.button.Background.ClearColorFilter();
                            this.button.Invalidate();
                        }
                        else
                        {
                            this.button.Background.SetColorFilter(new Color(0, 0, 0, 150), PorterDuff.Mode.SrcAtop);
                            this.button.Invalidate();
                        }
                        // While the sending dialog is open its text lists each zone from the last
                        // arm request that still has an entrance or departure timer running, for
                        // example a line "Zone A: 25 s".
                        if (progress != null && progress.IsShowing)
                        {
                            StringBuilder sb = new StringBuilder(Ctx.GetString(Resource.String.armed_Sending));
                            bool wait = false;
                            foreach (Zone zone in zones)
                            {
                                // Indexed by zone number, so model.Zones must have an entry for
                                // every zone number stored in zones.
                                Zone z = model.Zones[zone.No];
                                if (z.Timer > 0 && (z.OnEntrance || z.OnDeparture))
                                {
                                    sb.Append("\n").Append(zone.Name).Append(": ").Append(z.Timer).Append(" s");
                                    wait = true;
                                }
                            }
                            progress.FindViewById<TextView>(Resource.Id.progress_status).Text = sb.ToString();
                            // The dialog closes itself once no timer is running and at least one
                            // second has passed since Send, so a status that arrives right after
                            // the command cannot close it before any countdown appears.
                            if (!wait && sendTime < DateTime.Now.AddSeconds(-1))
                            {
                                if (progress != null && progress.IsShowing)
                                    progress.Dismiss();
                            }
                        }
                        // The on-time badge shows while any accessible zone is night-armed and
                        // counting down its departure time.
                        bool departure = false;
                        foreach (Zone zone in itemZones)
                        {
                            if (zone.No == 0 && Con.Access.IsZone1 && model.Zones[0].OnDeparture && model.Zones[0].IsNightArmed) departure = true;
                            if (zone.No == 1 && Con.Access.IsZone2 && model.Zones[1].OnDeparture && model.Zones[1].IsNightArmed) departure = true;
                            if (zone.No == 2 && Con.Access.IsZone3 && model.Zones[2].OnDeparture && model.Zones[2].IsNightArmed) departure = true;
                            if (zone.No == 3 && Con.Access.IsZone4 && model.Zones[3].OnDeparture && model.Zones[3].IsNightArmed) departure = true;
                        }
                        if (departure)
                        {
                            this.onTimeImage.Visibility = ViewStates.Visible;
                            // Each status swaps the badge drawable, so consecutive updates
                            // alternate between the departure and on-time images.
                            if (onTimeColor)
                            {
                                onTimeColor = !onTimeColor;
                                this.onTimeImage.SetBackgroundResource(Resource.Drawable.widget_armed_departure);
                            }
                            else
                            {
                                onTimeColor = !onTimeColor;
                                this.onTimeImage.SetBackgroundResource(Resource.Drawable.widget_armed_on_time);
                            }
                        }
                        else
                            this.onTimeImage.Visibility = ViewStates.Invisible;
                        // The not-ready badge shows if any accessible zone is neither ready nor
                        // armed.
                        bool notReady = false;
                        foreach (Zone zone in itemZones)
                        {
                            if (zone.No == 0 && Con.Access.IsZone1 && !model.Zones[0].IsReady && !model.Zones[0].IsArmed) notReady = true;
                            if (zone.No == 1 && Con.Access.IsZone2 && !model.Zones[1].IsReady && !model.Zones[1].IsArmed) notReady = true;
                            if (zone.No == 2 && Con.Access.IsZone3 && !model.Zones[2].IsReady && !model.Zones[2].IsArmed) notReady = true;
                            if (zone.No == 3 && Con.Access.IsZone4 && !model.Zones[3].IsReady && !model.Zones[3].IsArmed) notReady = true;
                        }
                        this.notReadyImage.Visibility = notReady ? ViewStates.Visible : ViewStates.Invisible;
                        // An open code dialog also receives each status.
                        if (this.codeDialog != null && this.codeDialog.IsShowing)
                            this.codeDialog.OnStatus(model);
                    }
                }
            });
        }

        public override void OnSmsMessage(SmsMessage message)
        {
            Activity.RunOnUiThread(() =>
            {
                // For Place 1 widgets an incoming SMS is taken as the panel's reply: the sending
                // dialog closes and the message body is shown; messages that arrive with no dialog
                // open are ignored.
                if (Item.Place == 1 && this.progress != null && this.progress.IsShowing)
                {
                    this.progress.Dismiss();
                    new AlertDialog.Builder(Context).SetPositiveButton(Context.GetString(Resource.String.common_ok), delegate { }).SetMessage(message.MessageBody).SetTitle(Context.GetString(Resource.String.types_Arm)).Show();
                }
            });
        }

        public override void OnClosed(Site site, int reason)
        {
            Activity.RunOnUiThread(() =>
            {
                // A closed connection ends any wait, so the sending dialog is dismissed.
                if (this.progress != null && this.progress.IsShowing)
                    this.progress.Dismiss();
            });
        }

        private void Send(byte mask)
        {
            try
            {
                // A zero mask means no zone was selected: nothing is sent and the user is told to
                // configure zones.
                if (mask > 0)
                {
                    View view = LayoutInflater.From(Context).Inflate(Resource.Layout.control_send_progress, null);
                    Button btnHide = view.FindViewById<Button>(Resource.Id.btn_hide);
                    view.FindViewById<ImageView>(Resource.Id.progress_icon).SetImageResource(Resource.Drawable.widget_button_night_on_sel);
                    view.FindViewById<TextView>(Resource.Id.progress_status).Text = Context.GetString(Resource.String.armed_Sending);
                    progress = new ProgressDialog(Context)
                    {
                        Indeterminate = true
                    };
                    progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                    // Back and outside touches cannot close the dialog; the Hide button only
                    // closes the dialog and leaves the command below to go out.
                    progress.SetCancelable(false);
                    progress.SetCanceledOnTouchOutside(false);
                    progress.Show();
                    progress.SetContentView(view);
                    btnHide.Click += delegate
                    {
                        if (progress != null && progress.IsShowing)
                            progress.Dismiss();
                    };
                    var con = NeoActivity.Con;
                    // The command is issued after the dialog is shown, and sendTime is taken right
                    // after it for the one-second rule in OnStatus.
                    Con.ArmZone(mask, true);
                    sendTime = DateTime.Now;
                }
                else
                    new AlertDialog.Builder(Context).SetPositiveButton(Context.GetString(Resource.String.common_ok), delegate
                    {
                    }).SetMessage(Context.GetString(Resource.String.errors_configure_zones)).SetTitle(Context.GetString(Resource.String.armed_arm)).Show();
            }
            catch (Exception ex)
            {
                // Any failure while building the dialog or sending is logged under the
                // "ArmNightWidget.Send" place and not rethrown.
                Database.Instance.SaveLogItem(new LogItem
                {
                    Type = LogItem.TYPE_ERROR,
                    Time = DateTime.Now,
                    Message = ex.Message,
                    Place = "ArmNightWidget.Send"
                });
            }
        }

        private void ArmClick(bool zone1, bool zone2, bool zone3, bool zone4)
        {
            // A last status with DeviceMode 0 blocks arming and shows the sending-config error;
            // with no status received yet, arming goes ahead.
            if (Con.LastStatus != null && Con.LastStatus.DeviceMode == 0)
                new AlertDialog.Builder(Context).SetPositiveButton(Context.GetString(Resource.String.common_ok), delegate
                {
                }).SetMessage(Context.GetString(Resource.String.errors_sending_config)).SetTitle(Context.GetString(Resource.String.types_NightArm)).Show();
            else
            {
                // With the zone screen option, arming is handed to ArmActivity with the zone set
                // id and a ctx value of 3, and the zone flags passed in are not used here.
                if (Item.ShowZoneScreen)
                {
                    Intent intent = new Intent(Context, typeof(ArmActivity));
                    intent.PutExtra("ctx", 3);
                    intent.PutExtra("setId", Item.ZoneSetId);
                    Context.StartActivity(intent);
                }
                else
                {
                    // Any earlier sending dialog is closed before a new arm request.
                    if (progress != null && progress.IsShowing)
                        progress.Dismiss();
                    // Without a zone set (id 0 or less) the click does nothing further.
                    if (Item.ZoneSetId > 0)
                    {
                        var zonesSetExt = Database.Instance.GetSetZones(Con.Site.Id, Item.ZoneSetId, Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64);
                        // zones is rebuilt on every arm request, and OnStatus reads the new list
                        // for its countdown.
                        zones.Clear();
                        foreach (Zone zoneSet in zonesSetExt)
                        {
                            if (zoneSet.No == 0 && zone1)
                            {
                                // A zone counts as ready if the last status shows it ready or
                                // already armed; with no status yet every chosen zone counts as
                                // not ready.
                                zoneSet.IsReady = Con.LastStatus != null && (Con.LastStatus.Zones[0].IsReady || Con.LastStatus.Zones[0].IsArmed);
                                zones.Add(zoneSet);
                            }
                            if (zoneSet.No == 1 && zone2)
                            {
                                zoneSet.IsReady = Con.LastStatus != null && (Con.LastStatus.Zones[1].IsReady || Con.LastStatus.Zones[1].IsArmed);
                                zones.Add(zoneSet);
                            }
                            if (zoneSet.No == 2 && zone3)
                            {
                                zoneSet.IsReady = Con.LastStatus != null && (Con.LastStatus.Zones[2].IsReady || Con.LastStatus.Zones[2].IsArmed);
                                zones.Add(zoneSet);
                            }
                            if (zoneSet.No == 3 && zone4)
                            {
                                zoneSet.IsReady = Con.LastStatus != null && (Con.LastStatus.Zones[3].IsReady || Con.LastStatus.Zones[3].IsArmed);
                                zones.Add(zoneSet);
                            }
                        }
                        // Each zone sets one bit by its number: zones 0 and 2 give 0x01 + 0x04 =
                        // 0x05.
                        byte mask = 0;
                        bool ready = true;
                        foreach (Zone zone in zones)
                        {
                            if (zone.No == 0) mask += 0x01;
                            if (zone.No == 1) mask += 0x02;
                            if (zone.No == 2) mask += 0x04;
                            if (zone.No == 3) mask += 0x08;
                            if (!zone.IsReady) ready = false;
                        }
                        // If any chosen zone is not ready the user must confirm: OK sends the same
                        // mask anyway and Cancel sends nothing.
                        if (!ready)
                        {
                            new AlertDialog.Builder(Context).SetPositiveButton(Context.GetString(Resource.String.common_ok), delegate
                            {
                                Send(mask);
                            }).SetNegativeButton(Context.GetString(Resource.String.common_cancel), delegate
                            {
                            }).SetMessage(Context.GetString(Resource.String.errors_notready)).SetTitle(Context.GetString(Resource.String.types_Arm)).Show();
                        }
                        else
                            Send(mask);
                    }
                }
            }
        }
    }
}
