/*
 * Drives a disarm button that disarms the zones of one zone set, over the live site connection for
 * place 0 or by SMS otherwise. A click goes through an optional code dialog into DisarmClick.
 * DisarmClick refills the shared zones list from the set, builds the zone bit mask, shows a
 * progress dialog and calls DisarmZone directly, with no readiness check. Status updates then tint
 * the button, rewrite the progress text with zone timers and blink the entrance-timer dot. SMS
 * replies and a closed connection end the progress dialog.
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
using DraviNor.Droid.Views;
using Android.Telephony;

namespace DraviNor.Droid.Widgets
{
    public class DisarmWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_disarm);
        /// <summary>
        /// Zones of the item's set, read once at construction and used by OnStatus for the tint and
        /// the timer dot.
        /// </summary>
        private readonly List<Zone> itemZones;
        /// <summary>
        /// Zones chosen by the last DisarmClick; OnStatus lists their running timers in the
        /// progress dialog.
        /// </summary>
        private readonly List<Zone> zones = new List<Zone>();
        /// <summary>
        /// Time of the last disarm call, which keeps the progress dialog up for at least one
        /// second.
        /// </summary>
        private DateTime sendTime;
        protected int SatelliteSize => (int)(ImageSize * .15);
        private readonly ImageView onTimeImage;
        /// <summary>
        /// Toggled on each status that shows the timer dot, making the dot blink red and gray.
        /// </summary>
        private bool onTimeColor = true;

        public override (int, int, int)[] Icons => new[]
        {
            (Resource.Drawable.unlock_golden, Resource.Drawable.round_shape_green, Resource.Drawable.unlock_golden)
        };

        public DisarmWidget(Context context, MenuItem item) : base(context, item)
        {
            var connection = SiteConnection.Instance;
            // Without a connection instance, the set is read as for a non-Neo64 device.
            var isNeo64 = connection != null && connection.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
            itemZones = Database.Instance.GetSetZones(item.Site, Item.ZoneSetId, isNeo64).ToList();

            var lpOnTime = new FrameLayout.LayoutParams(SatelliteSize, SatelliteSize);
            // Bottom right corner of the centred image: for width 200 and image 100 the left
            // margin is 150 - 15 = 135.
            lpOnTime.SetMargins((item.WidgetWidth + ImageSize) / 2 - SatelliteSize, (item.WidgetHeight + ImageSize) / 2 - SatelliteSize, 0, 0);
            onTimeImage = new ImageView(context) { LayoutParameters = lpOnTime, Visibility = ViewStates.Invisible };
            onTimeImage.SetBackgroundResource(Resource.Drawable.circle_gray);
            AddView(onTimeImage);
        }

        protected override void OnClick()
        {
            // Hosts that are not a widget menu ignore the click.
            if (Ctx is IWidgetMenu)
            {
                // Place 0 disarms over the connection; any other place sends an SMS.
                if (Item.Place == 0)
                {
                    // Without a required code, the connection's access rights give the zone flags.
                    if (Item.CodeRequired)
                    {
                        // Code numbers 0 to 31 pass the dialog's zone flags on. Any other number
                        // disarms with all flags false, which, with a zone set and no zone screen,
                        // ends in the no-access alert.
                        codeDialog = new CodeDialog(Context) { OnSuccess = (codeNo, zone1, zone2, zone3, zone4, _) =>
                        {
                            if (codeNo is >= 0 and <= 31) DisarmClick(zone1, zone2, zone3, zone4);
                            else DisarmClick(false, false, false, false);
                        }};
                        codeDialog.Show();
                    }
                    else DisarmClick(Con.Access.IsZone1, Con.Access.IsZone2, Con.Access.IsZone3, Con.Access.IsZone4);
                }
                else
                {
                    // At least one chosen zone is required. This also keeps the zone text
                    // non-empty when its trailing comma is cut.
                    var accessZone = Item.ZoneSet.Zone0 || Item.ZoneSet.Zone1 || Item.ZoneSet.Zone2 || Item.ZoneSet.Zone3;
                    if (accessZone)
                    {
                        codeDialog = new CodeDialog(Context) { NotCheck = true, OnSuccess = (_, _, _, _, _, code) =>
                        {
                            ((Activity)Context).RunOnUiThread(() =>
                            {
                                var zones = "";
                                // Every selected zone, numbered from 1, goes into the SMS.
                                if (Item.ZoneSet.Zone0) zones += "1,";
                                if (Item.ZoneSet.Zone1) zones += "2,";
                                if (Item.ZoneSet.Zone2) zones += "3,";
                                if (Item.ZoneSet.Zone3) zones += "4,";

                                zones = zones.Substring(0, zones.Length - 1);
                                // With Zone1 and Zone3 chosen the text is "2,4". The entered code
                                // goes unchecked into the SMS with the site's phone and language.
                                Util.SendSmsCommand(Context, Con.Site.DevicePhone, "disarm", Con.Site.DeviceLang, code, zones);
                            });
                        }};
                        codeDialog.Show();
                        return;
                    }

                    // With no chosen zone there is only a message, and nothing is sent.
                    var alert = new AlertDialog.Builder(Context);
                    alert.SetPositiveButton(Context.GetString(Resource.String.all_OK), (_, _) => { });
                    alert.SetMessage(Context.GetString(Resource.String.widget_noAccessZone));
                    alert.SetTitle(Context.GetString(Resource.String.widget_disarm_title));
                    alert.Show();
                }
            }
        }

        public override void OnStatus(Site site, NeoModel model)
        {
            Activity.RunOnUiThread(() =>
            {
                // In the widget editor the button is shown plain and no status marks change.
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
                    var neededHide = false;
                    // The button stays bright while any accessible zone of the set is armed,
                    // leaving something to disarm. Otherwise, including when no zone qualifies, a
                    // half-transparent black filter greys it.
                    foreach (var zone in itemZones)
                    {
                        if (zone.No == 0 && Con.Access.IsZone1 && model.Zones[0].IsArmed) neededHide = true;
                        if (zone.No == 1 && Con.Access.IsZone2 && model.Zones[1].IsArmed) neededHide = true;
                        if (zone.No == 2 && Con.Access.IsZone3 && model.Zones[2].IsArmed) neededHide = true;
                        if (zone.No == 3 && Con.Access.IsZone4 && model.Zones[3].IsArmed) neededHide = true;
                    }

                    if (neededHide)
                    {
                        button.Background.ClearColorFilter();
                        button.Invalidate();
                    }
                    else
                    {
                        button.Background.SetColorFilter(new Color(0, 0, 0, 150), PorterDuff.Mode.SrcAtop);
                        button.Invalidate();
                    }

                    // disarming app dialog
                    if (progress != null && progress.IsShowing)
                    {
                        // Progress text is the pending message plus one line per chosen zone whose
                        // entrance or departure timer runs, as the zone name and its seconds.
                        var stringBuilder = new System.Text.StringBuilder(Ctx.GetString(Resource.String.widget_disarm_pending));
                        var timer = false;
                        foreach (var zone in zones)
                        {
                            Zone zoneState = model.Zones[zone.No];
                            if (zoneState.Timer > 0)
                            {
                                if (zoneState.OnEntrance || zoneState.OnDeparture)
                                {
                                    stringBuilder.Append("\n").Append(zone.Name).Append(": ").Append(zoneState.Timer).Append(" s");
                                    timer = true;
                                }
                            }
                        }
                        progress.FindViewById<TextView>(Resource.Id.progress_message).Text = stringBuilder.ToString();
                        // distinguish progress wait and timer wait
                        if (!timer)
                        {
                            // With no timer left the dialog closes, but only more than one second
                            // after the disarm call.
                            if (sendTime < DateTime.Now.AddSeconds(-1))
                            {
                                // hide app progress dialog
                                if (progress != null && progress.IsShowing) progress.Dismiss();
                            }
                        }
                    }

                    // timer
                    bool showTimer = false;
                    // The dot blinks while any accessible zone of the set is in its entrance
                    // delay.
                    foreach (var zone in itemZones)
                    {
                        if ((zone.No == 0 && Con.Access.IsZone1 && model.Zones[0].OnEntrance) ||
                            (zone.No == 1 && Con.Access.IsZone2 && model.Zones[1].OnEntrance) ||
                            (zone.No == 2 && Con.Access.IsZone3 && model.Zones[2].OnEntrance) ||
                            (zone.No == 3 && Con.Access.IsZone4 && model.Zones[3].OnEntrance)) showTimer = true;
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

                    // sms - code change
                    if (codeDialog != null && codeDialog.IsShowing) codeDialog.OnStatus(model);
                }
            });
        }

        /// <summary>
        /// Only SMS-placed items react here. A reply arriving while the progress dialog is up
        /// closes the dialog and shows the SMS text.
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
                        alert.SetTitle(Context.GetString(Resource.String.widget_disarm_title));
                        alert.Show();
                    }
                });
            }
        }

        /// <summary>
        /// A closed connection dismisses any pending progress dialog.
        /// </summary>
        public override void OnClosed(Site site, int reason)
        {
            Activity.RunOnUiThread(() =>
            {
                // hide app progress dialog
                if (progress != null && progress.IsShowing) progress.Dismiss();
            });
        }

        private void DisarmClick(bool zone1, bool zone2, bool zone3, bool zone4)
        {
            // Another app using the device blocks disarming with an error alert.
            if (Con.LastStatus != null && Con.LastStatus.DeviceMode == DeviceMode.OtherApp)
            {
                var alert = new AlertDialog.Builder(Context);
                alert.SetPositiveButton(Context.GetString(Resource.String.all_OK), (__, _) => { });
                alert.SetMessage(Context.GetString(Resource.String.error_appUsed));
                alert.SetTitle(Context.GetString(Resource.String.widget_disarm));
                alert.Show();
                return;
            }

            // If the zone screen is configured, it opens ArmActivity in disarm mode for this set
            // and ignores the zone flags.
            if (Item.ShowZoneScreen)
            {
                var intent = new Intent(Context, typeof(ArmActivity));
                intent.PutExtra("ctx", (int)ArmActivity.Ctx.Disarm);
                intent.PutExtra("setId", Item.ZoneSetId);
                Context.StartActivity(intent);
            }
            else
            {
                // hide app progress dialog
                if (progress != null && progress.IsShowing) progress.Dismiss();

                // Items without a positive set id stop here.
                if (Item.ZoneSetId > 0)
                {
                    // The set is reread from the database on each click.
                    var zoneItems = Database.Instance.GetSetZones(Con.Site.Id, Item.ZoneSetId, Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64);
                    zones.Clear();
                    // Disarm takes every zone of the set that the given zone flags allow.
                    foreach (var item in zoneItems)
                    {
                        if (item.No == 0 && zone1) zones.Add(item);
                        if (item.No == 1 && zone2) zones.Add(item);
                        if (item.No == 2 && zone3) zones.Add(item);
                        if (item.No == 3 && zone4) zones.Add(item);
                    }
                    byte mask = 0; 
                    // Bit n stands for zone No n, so zones 1 and 3 give 2 + 8 = 10. Numbers above
                    // 3 add nothing.
                    foreach (var item in zones)
                    {
                        if (item.No == 0) mask += 1;   // 0000 0001
                        if (item.No == 1) mask += 2;   // 0000 0010
                        if (item.No == 2) mask += 4;   // 0000 0100
                        if (item.No == 3) mask += 8;   // 0000 1000
                    }

                    // A non-empty mask opens a progress dialog that only its Cancel button closes,
                    // and Cancel does not withdraw the command. The custom view is set after Show,
                    // because showing installs the dialog's own layout.
                    if (mask > 0)
                    {
                        var view = LayoutInflater.From(Context).Inflate(Resource.Layout.dialog_progress, null);
                        var cancel = view.FindViewById<Button>(Resource.Id.progress_cancel);
                        view.FindViewById<ImageView>(Resource.Id.progress_img).SetImageResource(Resource.Drawable.unlock_golden);
                        view.FindViewById<TextView>(Resource.Id.progress_message).Text = Context.GetString(Resource.String.widget_disarm_pending);
                        progress = new ProgressDialog(Context) { Indeterminate = true };
                        progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                        progress.SetCancelable(false);
                        progress.SetCanceledOnTouchOutside(false);
                        progress.Show();
                        progress.SetContentView(view);
                        cancel.Click += (_, _) => { if (progress != null && progress.IsShowing) progress.Dismiss(); };

                        var con = NeoActivity.Con;
                        // A failing disarm call is only logged. sendTime is still set, and the
                        // dialog stays until a status, a closed connection or Cancel ends it.
                        try { Con.DisarmZone(mask); }
                        catch (Exception e) { Database.Instance.SaveLogItem(new LogItem { Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = e.Message, Place = "DisarmWidget.DisarmZone" }); }
                        sendTime = DateTime.Now;
                    }
                    else
                    {
                        // An empty mask sends nothing and shows the no-access alert.
                        var alert = new AlertDialog.Builder(Context);
                        alert.SetPositiveButton(Context.GetString(Resource.String.all_OK), (_, _) => { });
                        alert.SetMessage(Context.GetString(Resource.String.widget_arm_noAccessZone));
                        alert.SetTitle(Context.GetString(Resource.String.widget_arm_title));
                        alert.Show();
                    }
                }
            }
        }
    }
}
