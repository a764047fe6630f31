/*
 * Drives an arm button that arms the zones of one configured zone set, either over the live site
 * connection or, when the item's place is not 0, by an SMS command. A click passes through an
 * optional code dialog into ArmClick. ArmClick refills the shared zones list with readiness flags,
 * folds it into a bit mask and hands the mask to Send, which shows a progress dialog and issues
 * the command. Each status update then re-tints the button, rewrites the progress text with
 * running zone timers, blinks the exit-timer dot and shows the not-ready mark. OnSmsMessage and
 * OnClosed close the progress dialog on their own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Telephony;
using Android.Graphics.Drawables;
using DraviNor.Droid.Views;
using Color = Android.Graphics.Color;

namespace DraviNor.Droid.Widgets
{
    public class ArmWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_arm);
        /// <summary>
        /// Zones of the item's set, read once in the constructor. OnStatus walks this list for the
        /// button tint, the timer dot and the not-ready mark, so later edits of the set are not
        /// seen here.
        /// </summary>
        private readonly List<Zone> itemZones;
        /// <summary>
        /// Zones picked by the last direct arm, cleared and refilled by each ArmClick. OnStatus
        /// reads it to list entrance or departure timers in the progress dialog.
        /// </summary>
        private readonly List<Zone> zones = new List<Zone>();
        /// <summary>
        /// Time of the last arm command. OnStatus keeps the progress dialog open until more than
        /// one second has passed since it.
        /// </summary>
        private DateTime sendTime;
        /// <summary>
        /// Side of the small corner marks, 15% of the main image, so ImageSize 100 gives 15 pixels.
        /// </summary>
        protected int SatelliteSize => (int)(ImageSize * .15);
        private readonly ImageView onTimeImage;
        /// <summary>
        /// Flips on every status that shows the timer dot, so the dot alternates red and gray from
        /// one update to the next.
        /// </summary>
        private bool onTimeColor = true;
        private readonly ImageView notReadyImage;

        public override (int, int, int)[] Icons => new[]
        {
            (Resource.Drawable.lock_green, Resource.Drawable.round_shape_golden, Resource.Drawable.round_shape_golden_off)
        };

        public ArmWidget(Context context, MenuItem item) : base(context, item)
        {
            var connection = SiteConnection.Instance;
            // With no connection instance the Neo64 flag is false, so the set is then read as for
            // other devices.
            var isNeo64 = connection != null && connection.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
            itemZones = Database.Instance.GetSetZones(item.Site, Item.ZoneSetId, isNeo64).ToList();

            var lpOnTime = new FrameLayout.LayoutParams(SatelliteSize, SatelliteSize);
            // Puts the dot at the bottom right corner of the centred main image. With WidgetWidth
            // 200, ImageSize 100 and SatelliteSize 15, the left margin is (200+100)/2-15 = 135, so
            // the dot ends at 150, the image's right edge; the top margin is worked out the same
            // way from the height.
            lpOnTime.SetMargins((item.WidgetWidth + ImageSize) / 2 - SatelliteSize, (item.WidgetHeight + ImageSize) / 2 - SatelliteSize, 0, 0);
            onTimeImage = new ImageView(context) { LayoutParameters = lpOnTime, Visibility = ViewStates.Invisible };
            onTimeImage.SetBackgroundResource(Resource.Drawable.circle_gray);
            AddView(onTimeImage);
            
            var lpNotReady = new FrameLayout.LayoutParams(SatelliteSize, SatelliteSize);
            // Puts the not-ready mark at the bottom left corner. With the numbers above the left
            // margin is (200-100)/2 = 50, the image's left edge, and the top margin matches the
            // timer dot.
            lpNotReady.SetMargins((item.WidgetWidth - ImageSize) / 2, (item.WidgetHeight + ImageSize) / 2 - SatelliteSize, 0, 0);
            notReadyImage = new ImageView(context) { LayoutParameters = lpNotReady, Visibility = ViewStates.Invisible };
            notReadyImage.SetBackgroundResource(Resource.Drawable.exclamation_red);
            AddView(notReadyImage);
        }

        protected override void OnClick()
        {
            // Hosts that are not a widget menu ignore the click.
            if (Ctx is IWidgetMenu)
            {
                // Place 0 arms through the live connection; any other place sends the command by
                // SMS.
                if (Item.Place == 0)
                {
                    // Without a required code, the zone flags come from the connection's access
                    // rights.
                    if (Item.CodeRequired)
                    {
                        // The dialog returns a code number and four zone flags. Only numbers 0 to
                        // 31 pass those flags on. Any other number calls ArmClick with all flags
                        // false, which, unless the zone screen is configured, leaves an empty mask
                        // and ends in the no-access alert in Send.
                        codeDialog = new CodeDialog(Context) { OnSuccess = (codeNo, zone1, zone2, zone3, zone4, _) =>
                        {
                            if (codeNo is >= 0 and <= 31) ArmClick(zone1, zone2, zone3, zone4);
                            else ArmClick(false, false, false, false);
                        }};
                        codeDialog.Show();
                    }
                    else ArmClick(Con.Access.IsZone1, Con.Access.IsZone2, Con.Access.IsZone3, Con.Access.IsZone4);
                }
                else
                {
                    // At least one zone of the set must be chosen. This also keeps the zone text
                    // below non-empty, so cutting its last character always removes a comma.
                    var accessZone = Item.ZoneSet.Zone0 || Item.ZoneSet.Zone1 || Item.ZoneSet.Zone2 || Item.ZoneSet.Zone3;
                    if (accessZone)
                    {
                        // With NotCheck set, only the entered code is used from the dialog, and it
                        // goes into the SMS text.
                        codeDialog = new CodeDialog(Context) { NotCheck = true, OnSuccess = (_, _, _, _, _, code) =>
                        {
                            ((Activity)Context).RunOnUiThread(() =>
                            {
                                var zones = "";
                                // Every selected zone is added, numbered from 1. The trailing
                                // comma is then cut off.
                                if (Item.ZoneSet.Zone0) zones += "1,";
                                if (Item.ZoneSet.Zone1) zones += "2,";
                                if (Item.ZoneSet.Zone2) zones += "3,";
                                if (Item.ZoneSet.Zone3) zones += "4,";

                                zones = zones.Substring(0, zones.Length - 1);
                                // With Zone0 and Zone2 chosen the list reads "1,3"; it is sent
                                // with the site's phone number and language.
                                Util.SendSmsCommand(Context, Con.Site.DevicePhone, "arm", Con.Site.DeviceLang, code, zones, "");
                            });
                        }};
                        codeDialog.Show();
                        return;
                    }

                    // A set with no chosen zone only shows the no-access message and sends
                    // nothing.
                    var alert = new AlertDialog.Builder(Context);
                    alert.SetPositiveButton(Context.GetString(Resource.String.all_OK), (_, _) => { });
                    alert.SetMessage(Context.GetString(Resource.String.widget_noAccessZone));
                    alert.SetTitle(Context.GetString(Resource.String.widget_arm_title));
                    alert.Show();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread for each status model. The model's Zones list is indexed by each
        /// zone's No.
        /// </summary>
        public override void OnStatus(Site site, NeoModel model)
        {
            Activity.RunOnUiThread(() =>
            {
                // In the widget editor the button keeps its plain look and no status marks are
                // updated.
                if (Ctx is WidgetEditActivity)
                {
                    ((Activity)Context).RunOnUiThread(() =>
                    {
                        button.Background.ClearColorFilter();
                        button.Invalidate();
                    });
                    return;
                }

                if (Item.Place == 0)
                {
                    // grey button
                    var neededArmHide = false;
                    // The button stays bright while any accessible zone of the set is disarmed or
                    // only night-armed, so there is still something to arm. When all such zones
                    // are fully armed, or none qualify, a half-transparent black filter greys it.
                    foreach (var zone in itemZones)
                    {
                        if (zone.No == 0 && Con.Access.IsZone1) { if (!model.Zones[0].IsArmed || model.Zones[0].IsNightArmed) neededArmHide = true; }
                        if (zone.No == 1 && Con.Access.IsZone2) { if (!model.Zones[1].IsArmed || model.Zones[1].IsNightArmed) neededArmHide = true; }
                        if (zone.No == 2 && Con.Access.IsZone3) { if (!model.Zones[2].IsArmed || model.Zones[2].IsNightArmed) neededArmHide = true; }
                        if (zone.No == 3 && Con.Access.IsZone4) { if (!model.Zones[3].IsArmed || model.Zones[3].IsNightArmed) neededArmHide = true; }
                    }

                    if (neededArmHide)
                    {
                        button.Background.ClearColorFilter();
                        button.Invalidate();
                    }
                    else
                    {
                        button.Background.SetColorFilter(new Color(0, 0, 0, 150), PorterDuff.Mode.SrcAtop);
                        button.Invalidate();
                    }

                    // arming app dialog
                    if (progress != null && progress.IsShowing)
                    {
                        // Rebuilds the progress text from the pending message plus one line per
                        // chosen zone whose timer runs on entrance or departure. Each line has the
                        // zone name, or the numbered zone string with No plus 1 when the name is
                        // empty, followed by the seconds left.
                        var stringBuilder = new System.Text.StringBuilder(Ctx.GetString(Resource.String.widget_arm_pending));
                        var timer = false;
                        foreach (var zone in zones)
                        {
                            Zone zoneState = model.Zones[zone.No];
                            if (zoneState.Timer > 0)
                            {
                                if (zoneState.OnEntrance || zoneState.OnDeparture)
                                {
                                    stringBuilder.Append("\n").Append(!string.IsNullOrEmpty(zone.Name) ? zone.Name : string.Format(Ctx.GetString(Resource.String.widget_zone), zone.No + 1))
                                        .Append(": ").Append(zoneState.Timer).Append(" s");
                                    timer = true;
                                }
                            }
                        }
                        progress.FindViewById<TextView>(Resource.Id.progress_message).Text = stringBuilder.ToString();
                        // distinguish progress wait and timer wait
                        if (!timer)
                        {
                            // With no timer running the arming counts as done, but only once more
                            // than a second has passed since Send. A status arriving right after
                            // the command leaves the dialog up.
                            if (sendTime < DateTime.Now.AddSeconds(-1))
                            {
                                // hide app progress dialog
                                if (progress != null && progress.IsShowing) progress.Dismiss();
                            }
                        }
                    }

                    // timer
                    bool showTimer = false;
                    // The dot blinks while any accessible zone of the set counts down its
                    // departure timer and is not night-armed.
                    foreach (var zone in itemZones)
                    {
                        if ((zone.No == 0 && Con.Access.IsZone1 && model.Zones[0].OnDeparture && !model.Zones[0].IsNightArmed) ||
                            (zone.No == 1 && Con.Access.IsZone2 && model.Zones[1].OnDeparture && !model.Zones[1].IsNightArmed) ||
                            (zone.No == 2 && Con.Access.IsZone3 && model.Zones[2].OnDeparture && !model.Zones[2].IsNightArmed) ||
                            (zone.No == 3 && Con.Access.IsZone4 && model.Zones[3].OnDeparture && !model.Zones[3].IsNightArmed)) showTimer = true;
                    }

                    if (showTimer)
                    {
                        onTimeImage.Visibility = ViewStates.Visible;
                        if (onTimeColor)
                        {
                            onTimeColor = !onTimeColor;
                            onTimeImage.SetBackgroundResource(Resource.Drawable.circle_red);
                        }
                        else
                        {
                            onTimeColor = !onTimeColor;
                            onTimeImage.SetBackgroundResource(Resource.Drawable.circle_gray);
                        }
                    }
                    else onTimeImage.Visibility = ViewStates.Invisible;
                    
                    // not ready
                    bool showNotReady = false;
                    // The not-ready mark shows when any accessible zone of the set is neither
                    // ready nor armed.
                    foreach (var zone in itemZones)
                    {
                        if ((zone.No == 0 && Con.Access.IsZone1 && !model.Zones[0].IsReady && !model.Zones[0].IsArmed) ||
                            (zone.No == 1 && Con.Access.IsZone2 && !model.Zones[1].IsReady && !model.Zones[1].IsArmed) ||
                            (zone.No == 2 && Con.Access.IsZone3 && !model.Zones[2].IsReady && !model.Zones[2].IsArmed) ||
                            (zone.No == 3 && Con.Access.IsZone4 && !model.Zones[3].IsReady && !model.Zones[3].IsArmed)) showNotReady = true;
                    }
                    notReadyImage.Visibility = showNotReady ? ViewStates.Visible : ViewStates.Invisible;

                    // sms - code change
                    if (codeDialog != null && codeDialog.IsShowing) codeDialog.OnStatus(model);
                }
            });
        }

        /// <summary>
        /// Only SMS-placed items react here. A reply that arrives while the progress dialog is up
        /// closes the dialog and shows the SMS text in an alert; with no dialog showing, the SMS is
        /// ignored.
        /// </summary>
        public override void OnSmsMessage(SmsMessage message)
        {
            if (Item.Place == 1)
            {
                Activity.RunOnUiThread(() =>
                {
                    if (Item.Place == 1 && progress != null && progress.IsShowing)
                    {
                        progress.Dismiss();
                        var alert = new AlertDialog.Builder(Context);
                        alert.SetPositiveButton(Context.GetString(Resource.String.all_OK), (_, _) => { });
                        alert.SetMessage(message.MessageBody);
                        alert.SetTitle(Context.GetString(Resource.String.widget_arm_title));
                        alert.Show();
                    }
                });
            }
        }

        /// <summary>
        /// A closed connection ends any pending arm wait by dismissing the progress dialog.
        /// </summary>
        public override void OnClosed(Site site, int reason)
        {
            Activity.RunOnUiThread(() =>
            {
                // hide app progress dialog
                if (progress != null && progress.IsShowing) progress.Dismiss();
            });
        }

        private void ArmClick(bool zone1, bool zone2, bool zone3, bool zone4)
        {
            // When the last status says another app is using the device, arming stops with an
            // error alert.
            if (Con.LastStatus != null && Con.LastStatus.DeviceMode == DeviceMode.OtherApp)
            {
                var alert = new AlertDialog.Builder(Context);
                alert.SetPositiveButton(Context.GetString(Resource.String.all_OK), (__, _) => { });
                alert.SetMessage(Context.GetString(Resource.String.error_appUsed));
                alert.SetTitle(Context.GetString(Resource.String.widget_arm));
                alert.Show();
                return;
            }

            // With the zone screen configured, the zone choice moves to ArmActivity in arm mode
            // for this set, and the zone flags given here are not used.
            if (Item.ShowZoneScreen)
            {
                var intent = new Intent(Context, typeof(ArmActivity));
                intent.PutExtra("ctx", (int)ArmActivity.Ctx.Arm);
                intent.PutExtra("setId", Item.ZoneSetId);
                Context.StartActivity(intent);
            }
            else
            {
                // hide app progress dialog
                if (progress != null && progress.IsShowing) progress.Dismiss();

                // Items without a positive set id do nothing further.
                if (Item.ZoneSetId > 0)
                {
                    // The set is read fresh from the database, unlike itemZones. Each zone allowed
                    // by its flag is added with IsReady set when the last status shows it ready or
                    // already armed. Without any status, every chosen zone counts as not ready.
                    var zoneItems = Database.Instance.GetSetZones(Con.Site.Id, Item.ZoneSetId, Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64);
                    zones.Clear();
                    foreach (var item in zoneItems)
                    {
                        if (item.No == 0 & zone1)
                        {
                            item.IsReady = Con.LastStatus != null && (Con.LastStatus.Zones[0].IsReady || Con.LastStatus.Zones[0].IsArmed);
                            zones.Add(item);
                        }
                        if (item.No == 1 & zone2)
                        {
                            item.IsReady = Con.LastStatus != null && (Con.LastStatus.Zones[1].IsReady || Con.LastStatus.Zones[1].IsArmed);
                            zones.Add(item);
                        }
                        if (item.No == 2 & zone3)
                        {
                            item.IsReady = Con.LastStatus != null && (Con.LastStatus.Zones[2].IsReady || Con.LastStatus.Zones[2].IsArmed);
                            zones.Add(item);
                        }
                        if (item.No == 3 & zone4)
                        {
                            item.IsReady = Con.LastStatus != null && (Con.LastStatus.Zones[3].IsReady || Con.LastStatus.Zones[3].IsArmed);
                            zones.Add(item);
                        }
                    }

                    // Bit n of the mask stands for zone No n, so zones 0 and 2 give 1 + 4 = 5.
                    // Zones numbered above 3 add no bit.
                    byte mask = 0;
                    bool allReady = true;
                    foreach (var item in zones)
                    {
                        if (item.No == 0) mask += 1;   // 0000 0001
                        if (item.No == 1) mask += 2;   // 0000 0010
                        if (item.No == 2) mask += 4;   // 0000 0100
                        if (item.No == 3) mask += 8;   // 0000 1000
                        if (!item.IsReady) allReady = false;
                    }

                    // If any chosen zone is not ready, the user must confirm. OK still sends the
                    // same mask; No sends nothing.
                    if (!allReady)
                    {
                        var alert = new AlertDialog.Builder(Context);
                        alert.SetPositiveButton(Context.GetString(Resource.String.all_OK), (_, _) => { Send(mask); });
                        alert.SetNegativeButton(Context.GetString(Resource.String.all_No), (_, _) => { });
                        alert.SetMessage(Context.GetString(Resource.String.widget_arm_noReady));
                        alert.SetTitle(Context.GetString(Resource.String.widget_arm_title));
                        alert.Show();
                    }
                    else Send(mask);
                }
            }
        }

        /// <summary>
        /// An empty mask shows the no-access alert instead of sending. Exceptions from building the
        /// dialog or from the arm call are only written to the database log.
        /// </summary>
        private void Send(byte mask)
        {
            try
            {
                if (mask > 0)
                {
                    // The dialog cannot be closed by back or by an outside touch. Its Cancel
                    // button only closes the dialog and does not withdraw the command.
                    var view = LayoutInflater.From(Context).Inflate(Resource.Layout.dialog_progress, null);

                    var cancel = view.FindViewById<Button>(Resource.Id.progress_cancel);
                    view.FindViewById<ImageView>(Resource.Id.progress_img).SetImageResource(Resource.Drawable.lock_green);
                    view.FindViewById<TextView>(Resource.Id.progress_message).Text = Context.GetString(Resource.String.widget_arm_pending);
                    progress = new ProgressDialog(Context) { Indeterminate = true };
                    progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                    progress.SetCancelable(false);
                    progress.SetCanceledOnTouchOutside(false);
                    progress.Show();
                    // The custom view is set after Show, because showing a ProgressDialog installs
                    // its own layout, which would replace a view set earlier.
                    progress.SetContentView(view);
                    cancel.Click += (_, _) => { if (progress != null && progress.IsShowing) progress.Dismiss(); };

                    var con = NeoActivity.Con;
                    Con.ArmZone(mask, false);
                    // Starts the one-second hold that OnStatus checks before closing the dialog.
                    sendTime = DateTime.Now;
                }
                else
                {
                    var alert = new AlertDialog.Builder(Context);
                    alert.SetPositiveButton(Context.GetString(Resource.String.all_OK), (_, _) => { });
                    alert.SetMessage(Context.GetString(Resource.String.widget_arm_noAccessZone));
                    alert.SetTitle(Context.GetString(Resource.String.widget_arm_title));
                    alert.Show();
                }
            }
            catch (Exception e)
            {
                Database.Instance.SaveLogItem(new LogItem { Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = e.Message, Place = "ArmWidget.Send" });
            }
        }
    }
}
