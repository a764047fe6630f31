/*
 * Runs a menu item's list of actions as a macro on a background task, while a progress dialog
 * shows each step; in a settings screen a click changes the icon instead. A click, after an
 * optional code check, reaches UserClick, which raises runId, shows the dialog and walks
 * Item.Actions in order, sending output, input, roller shutter, wicket and zone commands through
 * Con with short sleeps between them. Zone steps block on the working flag. OnStatus clears that
 * flag once no selected zone has a running entrance or departure timer, and dismissing the dialog
 * clears it as well. The worker posts all view changes with RunOnUiThread, and a step that ends
 * the macro early closes the connection and finishes the activity once the run is over.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using DraviNor.Droid.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Console = System.Console;
using MenuItem = DraviNor.Model.Beans.MenuItem;

namespace DraviNor.Droid.Widgets
{
    /// <summary>
    /// A button widget whose click runs a stored sequence of actions, tracking progress in the
    /// fields below, which are shared between the UI thread and the worker task started by
    /// UserClick.
    /// </summary>
    public class MacroWidget : ButtonWidget
    {
        /// <summary>
        /// Inflated once and set as the progress dialog's content on every run; it holds the cancel
        /// button, the step icon and the step message.
        /// </summary>
        private readonly View progressView;
        private readonly ImageView progressIcon;
        private readonly TextView progressMessage;
        /// <summary>
        /// Time the latest zone command was sent. OnStatus keeps working set until more than one
        /// second has passed since then, even if no timer is running yet.
        /// </summary>
        private DateTime sendTime;
        /// <summary>
        /// True while the worker waits after a zone command; the worker polls it every 100 ms and
        /// moves on once OnStatus or the dialog's dismiss handler sets it to false.
        /// </summary>
        private bool working;
        /// <summary>
        /// Type of the step being run, or 0 between runs; OnStatus builds its timer message only
        /// while this is 1, 2 or 3.
        /// </summary>
        private byte currentAction;
        /// <summary>
        /// Zones picked by the latest zone step, refilled on the worker thread and read by OnStatus
        /// to list running timers.
        /// </summary>
        private readonly List<Zone> zones = new List<Zone>();
        /// <summary>
        /// Raised each time a macro run starts. A run that sees another value has been replaced
        /// and stops at its next step or wait.
        /// </summary>
        private volatile int runId;

        /// <summary>
        /// Builds the progress view and dialog once per widget; each run reuses them rather than
        /// creating new ones.
        /// </summary>
        public MacroWidget(Context context, MenuItem item) : base(context, item)
        {
            progressView = LayoutInflater.From(context).Inflate(Resource.Layout.item_progress, null);
            var progressCancelButton = progressView.FindViewById<Button>(Resource.Id.progress_cancel_button);
            progressIcon = progressView.FindViewById<ImageView>(Resource.Id.progress_icon_image_view);
            progressMessage = progressView.FindViewById<TextView>(Resource.Id.progress_message_text_view);
            // Placeholder text shown until the first step sets its own message.
            progressMessage.Text = context.GetString(Resource.String.error_connecting);

            // The dialog is indeterminate and cannot be dismissed by back or by touching outside,
            // so it closes only through the cancel button, a new click, OnClosed or the end of a
            // run.
            progress = new ProgressDialog(context) { Indeterminate = true };
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.SetCancelable(false);
            progress.SetCanceledOnTouchOutside(false);
            // Dismissing for any reason clears working, which releases a worker waiting on a zone
            // step; runId is left unchanged, so any actions after that step still run.
            progress.DismissEvent += (a, c) => { working = false; };

            // The cancel button only dismisses the dialog; the dismiss handler then does the rest.
            progressCancelButton.Click += (a, c) =>
            {
                if (progress != null && progress.IsShowing)
                {
                    progress.Dismiss();
                }
            };
        }

        /// <summary>
        /// Display name of this widget type, read from string resources.
        /// </summary>
        public override string TypeName => Resources.GetString(Resource.String.display_type_macro);

        /// <summary>
        /// Each entry groups three drawable ids, named as the plain, active and select look of one
        /// icon; a new array is built on every read of this property.
        /// </summary>
        public override (int, int, int)[] Icons => new[]
        {
            (Resource.Drawable.ic_macro_lock,Resource.Drawable.ic_macro_lock_active,Resource.Drawable.ic_macro_lock_select),
            (Resource.Drawable.ic_macro_unlock,Resource.Drawable.ic_macro_unlock_active,Resource.Drawable.ic_macro_unlock_select),
            (Resource.Drawable.ic_macro_entrance_disarm,Resource.Drawable.ic_macro_entrance_disarm_active,Resource.Drawable.ic_macro_entrance_disarm_select),
            (Resource.Drawable.ic_macro_entrance_arm,Resource.Drawable.ic_macro_entrance_arm_active,Resource.Drawable.ic_macro_entrance_arm_select),
            (Resource.Drawable.ic_macro_alarm_reset,Resource.Drawable.ic_macro_alarm_reset_active,Resource.Drawable.ic_macro_alarm_reset_select),
            (Resource.Drawable.ic_macro_panic,Resource.Drawable.ic_macro_panic_active,Resource.Drawable.ic_macro_panic_select),
            (Resource.Drawable.ic_macro_medical,Resource.Drawable.ic_macro_medical_active,Resource.Drawable.ic_macro_medical_select),
            (Resource.Drawable.ic_macro_fire,Resource.Drawable.ic_macro_fire_active,Resource.Drawable.ic_macro_fire_select),
            (Resource.Drawable.ic_macro_gas,Resource.Drawable.ic_macro_gas_active,Resource.Drawable.ic_macro_gas_select),
            (Resource.Drawable.ic_macro_zone1_disarm,Resource.Drawable.ic_macro_zone1_disarm_active,Resource.Drawable.ic_macro_zone1_disarm_select),
            (Resource.Drawable.ic_macro_zone1_arm,Resource.Drawable.ic_macro_zone1_arm_active,Resource.Drawable.ic_macro_zone1_arm_select),
            (Resource.Drawable.ic_macro_zone1_reset,Resource.Drawable.ic_macro_zone1_reset_active,Resource.Drawable.ic_macro_zone1_reset_select),
            (Resource.Drawable.ic_macro_restart,Resource.Drawable.ic_macro_restart_active,Resource.Drawable.ic_macro_restart_select),
            (Resource.Drawable.ic_macro_neo,Resource.Drawable.ic_macro_neo_active,Resource.Drawable.ic_macro_neo_select),
            (Resource.Drawable.ic_macro_zone2_disarm,Resource.Drawable.ic_macro_zone2_disarm_active,Resource.Drawable.ic_macro_zone2_disarm_select),
            (Resource.Drawable.ic_macro_zone2_arm,Resource.Drawable.ic_macro_zone2_arm_active,Resource.Drawable.ic_macro_zone2_arm_select),
            (Resource.Drawable.ic_macro_zone2_reset,Resource.Drawable.ic_macro_zone2_reset_active,Resource.Drawable.ic_macro_zone2_reset_select),
            (Resource.Drawable.ic_macro_zone3_disarm,Resource.Drawable.ic_macro_zone3_disarm_active,Resource.Drawable.ic_macro_zone3_disarm_select),
            (Resource.Drawable.ic_macro_zone3_arm,Resource.Drawable.ic_macro_zone3_arm_active,Resource.Drawable.ic_macro_zone3_arm_select),
            (Resource.Drawable.ic_macro_zone3_reset,Resource.Drawable.ic_macro_zone3_reset_active,Resource.Drawable.ic_macro_zone3_reset_select),
            (Resource.Drawable.ic_macro_zone4_disarm,Resource.Drawable.ic_macro_zone4_disarm_active,Resource.Drawable.ic_macro_zone4_disarm_select),
            (Resource.Drawable.ic_macro_zone4_arm,Resource.Drawable.ic_macro_zone4_arm_active,Resource.Drawable.ic_macro_zone4_arm_select),
            (Resource.Drawable.ic_macro_zone4_reset,Resource.Drawable.ic_macro_zone4_reset_active,Resource.Drawable.ic_macro_zone4_reset_select),
            (Resource.Drawable.ic_macro_outputs_on,Resource.Drawable.ic_macro_outputs_on_active,Resource.Drawable.ic_macro_outputs_on_select),
            (Resource.Drawable.ic_macro_outputs_off,Resource.Drawable.ic_macro_outputs_off_active,Resource.Drawable.ic_macro_outputs_off_select),
            (Resource.Drawable.ic_macro_inputs_lock,Resource.Drawable.ic_macro_inputs_lock_active,Resource.Drawable.ic_macro_inputs_lock_select),
            (Resource.Drawable.ic_macro_inputs_unlock,Resource.Drawable.ic_macro_inputs_unlock_active,Resource.Drawable.ic_macro_inputs_unlock_select),
            (Resource.Drawable.ic_macro_code,Resource.Drawable.ic_macro_code_active,Resource.Drawable.ic_macro_code_select),
            (Resource.Drawable.ic_macro_rs_up,Resource.Drawable.ic_macro_rs_up_active,Resource.Drawable.ic_macro_rs_up_select),
            (Resource.Drawable.ic_macro_rs_down,Resource.Drawable.ic_macro_rs_down_active,Resource.Drawable.ic_macro_rs_down_select),
            (Resource.Drawable.ic_macro_rs_stop,Resource.Drawable.ic_macro_rs_stop_active,Resource.Drawable.ic_macro_rs_stop_select),
            (Resource.Drawable.ic_macro_rs_pos25,Resource.Drawable.ic_macro_rs_pos25_active,Resource.Drawable.ic_macro_rs_pos25_select),
            (Resource.Drawable.ic_macro_rs_pos50,Resource.Drawable.ic_macro_rs_pos50_active,Resource.Drawable.ic_macro_rs_pos50_select),
            (Resource.Drawable.ic_macro_rs_pos75,Resource.Drawable.ic_macro_rs_pos75_active,Resource.Drawable.ic_macro_rs_pos75_select),
            (Resource.Drawable.ic_macro_object_on,Resource.Drawable.ic_macro_object_on_active,Resource.Drawable.ic_macro_object_on_select),
            (Resource.Drawable.ic_macro_object_off,Resource.Drawable.ic_macro_object_off_active,Resource.Drawable.ic_macro_object_off_select),
            (Resource.Drawable.ic_macro_gate,Resource.Drawable.ic_macro_gate_active,Resource.Drawable.ic_macro_gate_select),
            (Resource.Drawable.ic_macro_phone_answer,Resource.Drawable.ic_macro_phone_answer_active,Resource.Drawable.ic_macro_phone_answer_select),
            (Resource.Drawable.ic_macro_phone_call,Resource.Drawable.ic_macro_phone_call_active,Resource.Drawable.ic_macro_phone_call_select),
            (Resource.Drawable.ic_macro_phone_stop,Resource.Drawable.ic_macro_phone_stop_active,Resource.Drawable.ic_macro_phone_stop_select),
            (Resource.Drawable.ic_macro_phone_mute,Resource.Drawable.ic_macro_phone_mute_active,Resource.Drawable.ic_macro_phone_mute_select),
            (Resource.Drawable.ic_macro_alarm_clear,Resource.Drawable.ic_macro_alarm_clear_active,Resource.Drawable.ic_macro_alarm_clear_select),
            (Resource.Drawable.ic_macro_alarm_stop,Resource.Drawable.ic_macro_alarm_stop_active,Resource.Drawable.ic_macro_alarm_stop_select),
            (Resource.Drawable.ic_macro_time_wait,Resource.Drawable.ic_macro_time_wait_active,Resource.Drawable.ic_macro_time_wait_select),
            (Resource.Drawable.ic_macro_alarm_partition_arm,Resource.Drawable.ic_macro_alarm_partition_arm_active,Resource.Drawable.ic_macro_alarm_partition_arm_select),
            (Resource.Drawable.ic_macro_alarm_partition_clarify,Resource.Drawable.ic_macro_alarm_partition_clarify_active,Resource.Drawable.ic_macro_alarm_partition_clarify_select),
            (Resource.Drawable.ic_macro_outputs_pulse,Resource.Drawable.ic_macro_outputs_pulse_active,Resource.Drawable.ic_macro_outputs_pulse_select),
            (Resource.Drawable.ic_macro_light_on,Resource.Drawable.ic_macro_light_on_active,Resource.Drawable.ic_macro_light_on_select),
            (Resource.Drawable.ic_macro_light_off,Resource.Drawable.ic_macro_light_off_active,Resource.Drawable.ic_macro_light_off_select),
            (Resource.Drawable.ic_macro_scene,Resource.Drawable.ic_macro_scene_active,Resource.Drawable.ic_macro_scene_select),
            (Resource.Drawable.ic_macro_wicket,Resource.Drawable.ic_macro_wicket_active,Resource.Drawable.ic_macro_wicket_select),
            (Resource.Drawable.ic_macro_heating_on,Resource.Drawable.ic_macro_heating_on_active,Resource.Drawable.ic_macro_heating_on_select),
            (Resource.Drawable.ic_macro_heating_off,Resource.Drawable.ic_macro_heating_off_active,Resource.Drawable.ic_macro_heating_off_select),
            (Resource.Drawable.ic_macro_cooling_on,Resource.Drawable.ic_macro_cooling_on_active,Resource.Drawable.ic_macro_cooling_on_select),
            (Resource.Drawable.ic_macro_cooling_off,Resource.Drawable.ic_macro_cooling_off_active,Resource.Drawable.ic_macro_cooling_off_select),
            (Resource.Drawable.ic_macro_door_open,Resource.Drawable.ic_macro_door_open_active,Resource.Drawable.ic_macro_door_open_select),
            (Resource.Drawable.ic_macro_door_close,Resource.Drawable.ic_macro_door_close_active,Resource.Drawable.ic_macro_door_close_select),
            (Resource.Drawable.ic_macro_camera,Resource.Drawable.ic_macro_camera_active,Resource.Drawable.ic_macro_camera_select),
            (Resource.Drawable.ic_macro_garage_open,Resource.Drawable.ic_macro_garage_open_active,Resource.Drawable.ic_macro_garage_open_select),
            (Resource.Drawable.ic_macro_garage_close,Resource.Drawable.ic_macro_garage_close_active,Resource.Drawable.ic_macro_garage_close_select),
            (Resource.Drawable.ic_macro_gate_open,Resource.Drawable.ic_macro_gate_open_active,Resource.Drawable.ic_macro_gate_open_select),
            (Resource.Drawable.ic_macro_gate_close,Resource.Drawable.ic_macro_gate_close_active,Resource.Drawable.ic_macro_gate_close_select),
            (Resource.Drawable.ic_macro_home,Resource.Drawable.ic_macro_home_active,Resource.Drawable.ic_macro_home_select),
            (Resource.Drawable.ic_macro_blinds,Resource.Drawable.ic_macro_blinds_active,Resource.Drawable.ic_macro_blinds_select),
            (Resource.Drawable.ic_macro_blinds_up,Resource.Drawable.ic_macro_blinds_up_active,Resource.Drawable.ic_macro_blinds_up_select),
            (Resource.Drawable.ic_macro_blinds_down,Resource.Drawable.ic_macro_blinds_down_active,Resource.Drawable.ic_macro_blinds_down_select),
            (Resource.Drawable.ic_macro_power,Resource.Drawable.ic_macro_power_active,Resource.Drawable.ic_macro_power_select),
            (Resource.Drawable.ic_macro_fan,Resource.Drawable.ic_macro_fan_active,Resource.Drawable.ic_macro_fan_select),
            (Resource.Drawable.ic_macro_sprinkler_on,Resource.Drawable.ic_macro_sprinkler_on_active,Resource.Drawable.ic_macro_sprinkler_on_select),
            (Resource.Drawable.ic_macro_sprinkler_off,Resource.Drawable.ic_macro_sprinkler_off_active,Resource.Drawable.ic_macro_sprinkler_off_select),
            (Resource.Drawable.ic_macro_pump,Resource.Drawable.ic_macro_pump_active,Resource.Drawable.ic_macro_pump_select),
            (Resource.Drawable.ic_macro_send_code,Resource.Drawable.ic_macro_send_code_active,Resource.Drawable.ic_macro_send_code_select),
            (Resource.Drawable.ic_macro_socket,Resource.Drawable.ic_macro_socket_active,Resource.Drawable.ic_macro_socket_select),
            (Resource.Drawable.ic_macro_music_on,Resource.Drawable.ic_macro_music_on_active,Resource.Drawable.ic_macro_music_on_select),
            (Resource.Drawable.ic_macro_music_off,Resource.Drawable.ic_macro_music_off_active,Resource.Drawable.ic_macro_music_off_select),
            (Resource.Drawable.ic_macro_sun,Resource.Drawable.ic_macro_sun_active,Resource.Drawable.ic_macro_sun_select),
            (Resource.Drawable.ic_macro_moon,Resource.Drawable.ic_macro_moon_active,Resource.Drawable.ic_macro_moon_select),
            (Resource.Drawable.ic_macro_tv_on,Resource.Drawable.ic_macro_tv_on_active,Resource.Drawable.ic_macro_tv_on_select),
            (Resource.Drawable.ic_macro_tv_off,Resource.Drawable.ic_macro_tv_off_active,Resource.Drawable.ic_macro_tv_off_select),
            (Resource.Drawable.ic_macro_water_on,Resource.Drawable.ic_macro_water_on_active,Resource.Drawable.ic_macro_water_on_select),
            (Resource.Drawable.ic_macro_water_off,Resource.Drawable.ic_macro_water_off_active,Resource.Drawable.ic_macro_water_off_select),
            (Resource.Drawable.ic_macro_water_valve,Resource.Drawable.ic_macro_water_valve_active,Resource.Drawable.ic_macro_water_valve_select),
            (Resource.Drawable.ic_macro_bell,Resource.Drawable.ic_macro_bell_active,Resource.Drawable.ic_macro_bell_select),
            (Resource.Drawable.ic_macro_bell_on,Resource.Drawable.ic_macro_bell_on_active,Resource.Drawable.ic_macro_bell_on_select),
            (Resource.Drawable.ic_macro_bell_off,Resource.Drawable.ic_macro_bell_off_active,Resource.Drawable.ic_macro_bell_off_select),
            (Resource.Drawable.ic_macro_bulb,Resource.Drawable.ic_macro_bulb_active,Resource.Drawable.ic_macro_bulb_select),
            (Resource.Drawable.ic_macro_bulb_on,Resource.Drawable.ic_macro_bulb_on_active,Resource.Drawable.ic_macro_bulb_on_select),
            (Resource.Drawable.ic_macro_bulb_off,Resource.Drawable.ic_macro_bulb_off_active,Resource.Drawable.ic_macro_bulb_off_select),
            (Resource.Drawable.ic_macro_alarm,Resource.Drawable.ic_macro_alarm_active,Resource.Drawable.ic_macro_alarm_select),
            (Resource.Drawable.ic_macro_alarm_silent,Resource.Drawable.ic_macro_alarm_silent_active,Resource.Drawable.ic_macro_alarm_silent_select),
            (Resource.Drawable.ic_macro_zone3_reset,Resource.Drawable.ic_macro_zone3_reset_active,Resource.Drawable.ic_macro_zone3_reset_select),
            (Resource.Drawable.ic_macro_zone4_disarm,Resource.Drawable.ic_macro_zone4_disarm_active,Resource.Drawable.ic_macro_zone4_disarm_select),
            (Resource.Drawable.ic_macro_car_in,Resource.Drawable.ic_macro_car_in_active,Resource.Drawable.ic_macro_car_in_select),
            (Resource.Drawable.ic_macro_car_out,Resource.Drawable.ic_macro_car_out_active,Resource.Drawable.ic_macro_car_out_select),
            (Resource.Drawable.ic_macro_car_stop,Resource.Drawable.ic_macro_car_stop_active,Resource.Drawable.ic_macro_car_stop_select),
        };

        /// <summary>
        /// In a widget menu the click runs the macro, after a code check when the item needs one;
        /// in a settings screen it opens the icon chooser; in any other context it does nothing.
        /// </summary>
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                // Dismissing first clears working, so a run still waiting on a zone step stops
                // waiting; the raised runId in UserClick then stops that run at its next check.
                if (progress != null && progress.IsShowing)
                {
                    progress.Dismiss();
                }

                // With a code required, the macro starts only from the dialog's success callback,
                // never straight from the click.
                if (Item.CodeRequired)
                {
                    codeDialog = new CodeDialog(Context) { OnlyCurrentUser = true, OnSuccess = (codeNo, zone1, zone2, zone3, zone4, code) =>
                    {
                        // Only code numbers 0 to 31 start the macro; any other number shows a
                        // not-authorized alert titled with the activity's title.
                        if (codeNo >= 0 && codeNo <= 31)
                        {
                            UserClick();
                        }
                        else
                        {
                            new AlertDialog.Builder(Ctx)
                                .SetPositiveButton(Ctx.GetString(Resource.String.close), (sender, args) => { })
                                .SetMessage(Ctx.GetString(Resource.String.not_authorized)).SetTitle(Activity.Title)
                                .Show();
                        }
                    }};
                    codeDialog.Show();
                }
                else
                {
                    UserClick();
                }
            }
            else if (Ctx is IWidgetSettings)
            {
                // Settings screens use the click to pick a different icon for this item.
                ChangeIcons();
            }
        }

        /// <summary>
        /// Called with each new status. On the UI thread it lists the entrance or departure timers
        /// of the current zone step's zones and decides when that step's wait may end.
        /// </summary>
        public override void OnStatus(Site site, NeoModel model)
        {
            Activity.RunOnUiThread(() =>
            {
                // Only zone steps (types 1, 2 and 3) use status updates; for every other step or
                // between runs this handler changes nothing.
                if (currentAction == 1 || currentAction == 2 || currentAction == 3)
                {
                    var sb = new StringBuilder();
                    if (currentAction == 1)
                    {
                        sb.Append(Ctx.GetString(Resource.String.macro_disarming));
                    }
                    else if (currentAction == 2)
                    {
                        sb.Append(Ctx.GetString(Resource.String.macro_arming));
                    }
                    else
                    {
                        sb.Append(Ctx.GetString(Resource.String.macro_clearing));
                    }

                    // Set when at least one listed zone still has a timer running, which keeps the
                    // worker waiting.
                    var no = false;
                    foreach (var zone in zones)
                    {
                        // Zone records are matched to the model by their No. For example, a zone
                        // with No 2 reads model.Zones[2].
                        var z = model.Zones[(int) zone.No];
                        if (z.Timer > 0)
                        {
                            if (z.OnEntrance || z.OnDeparture)
                            {
                                // A zone named Ground with Timer 30 adds the line "Ground: 30 s"
                                // under the heading.
                                sb.Append("\n").Append(zone.Name).Append(": ").Append(z.Timer).Append(" s");
                                no = true;
                            }
                        }
                    }

                    // The message is rewritten on every status, so timers that reach 0 disappear
                    // from it.
                    progressMessage.Text = sb.ToString();
                    if (!no)
                    {
                        // The wait ends only when no timers are listed and the command is more
                        // than a second old. For example, with a command sent at 10:00:00.0, a
                        // status at 10:00:00.5 keeps waiting, while one at 10:00:01.2 ends it.
                        if (sendTime < DateTime.Now.AddSeconds(-1.0d))
                        {
                            working = false;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// When the connection closes, any open progress dialog is dismissed on the UI thread,
        /// which also clears working through the dismiss handler.
        /// </summary>
        public override void OnClosed(Site site, int reason)
        {
            Activity.RunOnUiThread(() =>
            {
                if (progress != null)
                {
                    if (progress.IsShowing)
                    {
                        progress.Dismiss();                        
                    }
                }
            });
        }

        /// <summary>
        /// Starts a run of Item.Actions on a background task. Nothing happens when the list is null
        /// or empty, and nothing is sent until a status has been received.
        /// </summary>
        private void UserClick()
        {
            if (Item.Actions != null && Item.Actions.Count > 0)
            {
                // Cleared before the status check so OnStatus stops using a previous step's type
                // even if this run never starts.
                currentAction = 0;

                // Without a last status the macro is refused with an alert; output and wicket
                // steps read Con.LastStatus, so at least one status is required before anything
                // runs.
                if (Con.LastStatus == null)
                {
                    new AlertDialog.Builder(Ctx)
                        .SetPositiveButton(Ctx.GetString(Resource.String.close), (sender, args) => { })
                        .SetMessage(Ctx.GetString(Resource.String.macro_not_ready)).SetTitle(Activity.Title)
                        .Show();
                }
                else
                {
                    // This run's id; any later click raises runId, and this run then stops at its
                    // next step or wait check.
                    var run = ++runId;
                    Activity.RunOnUiThread(() =>
                    {
                        // The custom view is set on each show, so the dialog always displays
                        // progressView with its cancel button instead of a plain spinner.
                        progress.Show();
                        progress.SetContentView(progressView);
                    });
                    // Every step runs on this worker in list order. Steps sleep on this thread,
                    // and only the view updates are posted to the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        // Sets the width of the command strings: 48 outputs and 64 inputs for the
                        // Neo64 device type, 32 of each otherwise.
                        var remote64 = Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
                        // Set by a type 42 step; after the loop it makes the worker close the
                        // connection and finish the activity.
                        var withoutGuard = false;
                        foreach (var action in Item.Actions)
                        {
                            // Checked only at the start of each step, so a replaced run first
                            // finishes the step it is in, except for a zone wait, which checks
                            // runId itself.
                            if (run != runId)
                            {
                                break;
                            }
                            // Each step has its own try, so an exception is logged and the loop
                            // goes on to the next action instead of ending the run.
                            try
                            {
                                Console.WriteLine("++++++++++Action: "+action.Name);
                                // Published before the step runs so OnStatus knows whether the
                                // step is a zone step.
                                currentAction = action.Type;
                                MenuItemWidget widget = null;
                                // The widget for the step is created on the UI thread. The step's
                                // icon update is queued on that same thread later, so it runs
                                // after this assignment.
                                Activity.RunOnUiThread(() => { widget = WidgetFactory.GetWidget(Activity, action); });
                                Thread.Sleep(10);
                                // A type 95 step shows its name, or a formatted sleep message, and
                                // then blocks the worker for SleepTime seconds.
                                if (action.Type == 95)
                                {
                                    Activity.RunOnUiThread(() =>
                                    {
                                        progressIcon.SetImageResource(((ButtonWidget)widget).Icons[0].Item1);
                                        if (!string.IsNullOrEmpty(action.Name))
                                        {
                                            progressMessage.Text = action.Name;
                                        }
                                        else
                                        {
                                            progressMessage.Text = string.Format(Ctx.GetString(Resource.String.macro_sleep), action.SleepTime);
                                        }
                                    });
                                    // SleepTime 5 blocks for 5000 ms; runId is not checked during
                                    // the sleep, so a replaced run stops only after it ends.
                                    Thread.Sleep(action.SleepTime * 1000);
                                }
                                else if (action.Type == 42)
                                {
                                    Activity.RunOnUiThread(() =>
                                    {
                                        progressIcon.SetImageResource(((ButtonWidget)widget).Icons[0].Item1);
                                        if (!string.IsNullOrEmpty(action.Name))
                                        {
                                            progressMessage.Text = action.Name;
                                        }
                                        else
                                        {
                                            progressMessage.Text = string.Format(Ctx.GetString(Resource.String.macro_go_out));
                                        }
                                    });
                                    withoutGuard = true;
                                    break;
                                }
                                else if(action.Type == 34)
                                {
                                    Activity.RunOnUiThread(() =>
                                    {
                                        progressIcon.SetImageResource(((ButtonWidget)widget).Icons[0].Item1);
                                        if (!string.IsNullOrEmpty(action.Name))
                                        {
                                            progressMessage.Text = action.Name;
                                        }
                                        else
                                        {
                                            progressMessage.Text = string.Format(Ctx.GetString(Resource.String.macro_outputs_set));
                                        }
                                    });
                                    Thread.Sleep(100);
                                    var sb = new StringBuilder();
                                    // Starts from a string of only 'x' of the output width, e.g.
                                    // 32 characters on a non-Neo64 device; only positions that
                                    // pass the checks below are replaced.
                                    sb.Insert(0, "x", remote64 ? 48 : 32);
                                    for (var j = 0; j < (remote64 ? 48 : 32); j++)
                                    {
                                        // Outputs flagged NoControl in the last status are always
                                        // left as 'x'.
                                        var moc = Con.LastStatus.Outputs[j].NoControl;
                                        var goNoControl = true;
                                        // Without a LastConfig, goNoControl stays true, so every
                                        // position stays 'x' and the command changes nothing.
                                        if (Con.LastConfig != null)
                                        {
                                            // An output may be set when it belongs to at least one
                                            // of the four zones that Con.Access grants.
                                            if ((Con.LastConfig.Zone1Outputs[j] && Con.Access.IsZone1) ||
                                               (Con.LastConfig.Zone2Outputs[j] && Con.Access.IsZone2) ||
                                               (Con.LastConfig.Zone3Outputs[j] && Con.Access.IsZone3) ||
                                               (Con.LastConfig.Zone4Outputs[j] && Con.Access.IsZone4))
                                            {
                                                goNoControl = false;
                                            }
                                            else
                                            {
                                                goNoControl = true;
                                            }
                                        }
                                        if (!moc && !goNoControl)
                                        {
                                            // For example, if only output 3 is allowed and
                                            // selected in OutputSet, the string becomes "xxx1"
                                            // followed by 'x' up to the full width.
                                            sb[j] = action.OutputSet.Get(j) ? '1' : 'x';
                                        }
                                    }

                                    // One command carries the whole string; the sleeps before and
                                    // after it space this step away from its neighbours.
                                    Con.SetOutputs(sb.ToString());
                                    Thread.Sleep(100);
                                }
                                else if (action.Type == 35)
                                {
                                    Activity.RunOnUiThread(() =>
                                    {
                                        progressIcon.SetImageResource(((ButtonWidget)widget).Icons[0].Item1);
                                        if (!string.IsNullOrEmpty(action.Name))
                                        {
                                            progressMessage.Text = action.Name;
                                        }
                                        else
                                        {
                                            progressMessage.Text = string.Format(Ctx.GetString(Resource.String.macro_outputs_clear));
                                        }
                                    });
                                    Thread.Sleep(100);
                                    var sb = new StringBuilder();
                                    sb.Insert(0, "x", remote64 ? 48 : 32);
                                    for (var j = 0; j < (remote64 ? 48 : 32); j++)
                                    {
                                        var moc = Con.LastStatus.Outputs[j].NoControl;
                                        var goNoControl = true;
                                        if (Con.LastConfig != null)
                                        {
                                            if ((Con.LastConfig.Zone1Outputs[j] && Con.Access.IsZone1) ||
                                               (Con.LastConfig.Zone2Outputs[j] && Con.Access.IsZone2) ||
                                               (Con.LastConfig.Zone3Outputs[j] && Con.Access.IsZone3) ||
                                               (Con.LastConfig.Zone4Outputs[j] && Con.Access.IsZone4))
                                            {
                                                goNoControl = false;
                                            }
                                            else
                                            {
                                                goNoControl = true;
                                            }
                                        }
                                        if (!moc && !goNoControl)
                                        {
                                            // Selected, allowed outputs get '0'; all other
                                            // positions stay 'x'.
                                            sb[j] = action.OutputSet.Get(j) ? '0' : 'x';
                                        }
                                    }

                                    Con.SetOutputs(sb.ToString());
                                    Thread.Sleep(100);
                                }
                                else if (action.Type == 96)
                                {
                                    Activity.RunOnUiThread(() =>
                                    {
                                        progressIcon.SetImageResource(((ButtonWidget)widget).Icons[0].Item1);
                                        if (!string.IsNullOrEmpty(action.Name))
                                        {
                                            progressMessage.Text = action.Name;
                                        }
                                        else
                                        {
                                            progressMessage.Text = string.Format(Ctx.GetString(Resource.String.macro_inputs_set));
                                        }
                                    });
                                    Thread.Sleep(100);
                                    var sb = new StringBuilder();
                                    // Inputs use a 64-wide string on Neo64 and a 32-wide one
                                    // otherwise, unlike the 48 used for outputs.
                                    sb.Insert(0, "x", remote64 ? 64 : 32);
                                    for (var j = 0; j < (remote64 ? 64 : 32); j++)
                                    {
                                        var goNoControl = true;
                                        if (Con.LastConfig != null)
                                        {
                                            if ((Con.LastConfig.Zone1Inputs[j] && Con.Access.IsZone1) ||
                                               (Con.LastConfig.Zone2Inputs[j] && Con.Access.IsZone2) ||
                                               (Con.LastConfig.Zone3Inputs[j] && Con.Access.IsZone3) ||
                                               (Con.LastConfig.Zone4Inputs[j] && Con.Access.IsZone4))
                                            {
                                                goNoControl = false;
                                            }
                                            else
                                            {
                                                goNoControl = true;
                                            }
                                        }
                                        // Besides zone membership, each input also needs the
                                        // CanLockInputs right; without it the whole string stays
                                        // 'x'.
                                        if (!goNoControl && Con != null && Con.Access.CanLockInputs)
                                        {
                                            sb[j] = action.InputSet.Get(j) ? '1' : 'x';
                                        }
                                    }

                                    // Sent even when every position is 'x'.
                                    Con.LockInputs(sb.ToString());
                                    Thread.Sleep(100);
                                }
                                else if (action.Type == 97)
                                {
                                    Activity.RunOnUiThread(() =>
                                    {
                                        progressIcon.SetImageResource(((ButtonWidget)widget).Icons[0].Item1);
                                        if (!string.IsNullOrEmpty(action.Name))
                                        {
                                            progressMessage.Text = action.Name;
                                        }
                                        else
                                        {
                                            progressMessage.Text = string.Format(Ctx.GetString(Resource.String.macro_inputs_unset));
                                        }
                                    });
                                    Thread.Sleep(100);
                                    var sb = new StringBuilder();
                                    sb.Insert(0, "x", remote64 ? 64 : 32);
                                    for (var j = 0; j < (remote64 ? 64 : 32); j++)
                                    {
                                        var goNoControl = true;
                                        if (Con.LastConfig != null)
                                        {
                                            if ((Con.LastConfig.Zone1Inputs[j] && Con.Access.IsZone1) ||
                                               (Con.LastConfig.Zone2Inputs[j] && Con.Access.IsZone2) ||
                                               (Con.LastConfig.Zone3Inputs[j] && Con.Access.IsZone3) ||
                                               (Con.LastConfig.Zone4Inputs[j] && Con.Access.IsZone4))
                                            {
                                                goNoControl = false;
                                            }
                                            else
                                            {
                                                goNoControl = true;
                                            }
                                        }
                                        if (!goNoControl && Con != null && Con.Access.CanLockInputs)
                                        {
                                            sb[j] = action.InputSet.Get(j) ? '0' : 'x';
                                        }
                                    }

                                    Con.LockInputs(sb.ToString());
                                    Thread.Sleep(100);
                                }
                                else if (action.Type == 93)
                                {
                                    Activity.RunOnUiThread(() =>
                                    {
                                        progressIcon.SetImageResource(((RollerShutterWidget)widget).GetIcon());
                                        if (!string.IsNullOrEmpty(action.Name))
                                        {
                                            progressMessage.Text = action.Name;
                                        }
                                        else
                                        {
                                            // RollerShutterAction values 0 to 3 pick a message;
                                            // any other value leaves the previous step's text in
                                            // place.
                                            switch (action.RollerShutterAction)
                                            {
                                                case 0:
                                                    progressMessage.Text = Ctx.GetString(Resource.String.macro_roller_shutter_down);
                                                    break;
                                                case 1:
                                                    progressMessage.Text = Ctx.GetString(Resource.String.macro_roller_shutter_up);
                                                    break;
                                                case 2:
                                                    progressMessage.Text = Ctx.GetString(Resource.String.macro_roller_shutter_stop);
                                                    break;
                                                case 3:
                                                    progressMessage.Text = Ctx.GetString(Resource.String.macro_roller_shutter_position);
                                                    break;
                                            }
                                        }
                                    });
                                    Thread.Sleep(100);
                                    // RollerShutterControlType picks how the command is addressed:
                                    // 0 sends one call with the RollerShutterSet mask, 1 sends one
                                    // call per selected group, 2 sends one call with neither.
                                    // Other values send nothing.
                                    if (action.RollerShutterControlType == 0)
                                    {
                                        Con.SetRollerShutter(3, (byte)action.RollerShutterAction, 0, action.RollerShutterValue,
                                            action.RollerShutterSet.GetMask());
                                    }
                                    else if (action.RollerShutterControlType == 1)
                                    {
                                        // Only groups 0 to 3 are checked. For example, with bits 0
                                        // and 2 set, two calls go out, with group numbers 0 and 2.
                                        for (var j = 0; j < 4; j++)
                                        {
                                            if (action.RollerShutterGroupSet.Get(j))
                                            {
                                                Con.SetRollerShutter(1, (byte)action.RollerShutterAction, (byte)j,
                                                    action.RollerShutterValue, 0);
                                            }
                                        }
                                    }
                                    else if (action.RollerShutterControlType == 2)
                                    {
                                        Con.SetRollerShutter(2, (byte)action.RollerShutterAction, 0, action.RollerShutterValue,
                                            0);
                                    }

                                    Thread.Sleep(100);
                                }
                                else if (action.Type == 33)
                                {
                                    Activity.RunOnUiThread(() =>
                                    {
                                        progressIcon.SetImageResource(((ButtonWidget)widget).Icons[0].Item1);
                                        if (!string.IsNullOrEmpty(action.Name))
                                        {
                                            progressMessage.Text = action.Name;
                                        }
                                        else
                                        {
                                            progressMessage.Text = string.Format(Ctx.GetString(Resource.String.macro_wicket));
                                        }
                                    });
                                    Thread.Sleep(100);
                                    if (action.Var1U)
                                    {
                                        Con.OpenWicket();
                                    }
                                    else
                                    {
                                        if (Con.LastStatus != null)
                                        {
                                            // An OutputNo of -1 means there is no output, so
                                            // nothing is sent; an output marked NoControl is also
                                            // skipped.
                                            if (action.OutputNo > -1)
                                            {
                                                var lastValue = Con.LastStatus.Outputs[action.OutputNo].IsOn;
                                                if (!Con.LastStatus.Outputs[action.OutputNo].NoControl)
                                                {
                                                    var sb = new StringBuilder();
                                                    sb.Insert(0, "x", remote64 ? 48 : 32);
                                                    // The last known state is flipped. For example, with
                                                    // OutputNo 2 currently on, "xx0" plus 'x' padding is
                                                    // sent; had it been off, position 2 would get '1'.
                                                    if (lastValue)
                                                    {
                                                        sb[action.OutputNo] = '0';
                                                        Con.SetOutputs(sb.ToString());
                                                    }
                                                    else
                                                    {
                                                        sb[action.OutputNo] = '1';
                                                        Con.SetOutputs(sb.ToString());
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    Thread.Sleep(100);
                                }
                                else if (action.Type == 1 || action.Type == 2 || action.Type == 3)
                                {
                                    Activity.RunOnUiThread(() =>
                                    {
                                        progressIcon.SetImageResource(((ButtonWidget)widget).Icons[0].Item1);
                                        if (!string.IsNullOrEmpty(action.Name))
                                        {
                                            progressMessage.Text = action.Name;
                                        }
                                        else
                                        {
                                            if (action.Type == 1)
                                            {
                                                progressMessage.Text = string.Format(Ctx.GetString(Resource.String.macro_disarming));
                                            }
                                            else if (action.Type == 2)
                                            {
                                                progressMessage.Text = string.Format(Ctx.GetString(Resource.String.macro_arming));
                                            }
                                            else
                                            {
                                                progressMessage.Text = string.Format(Ctx.GetString(Resource.String.macro_clearing));
                                            }
                                        }
                                    });
                                    Thread.Sleep(100);
                                    // Cleared so OnStatus lists only this step's zones, not those
                                    // of an earlier zone step.
                                    zones.Clear();
                                    // Bit mask of the zones that are both selected in ZoneSet and
                                    // granted by Con.Access: 1, 2, 4 and 8 for the first to fourth
                                    // zone. For example, the first and third zones give 1 + 4 = 5.
                                    byte no = 0;
                                    if (Con.Access.IsZone1)
                                    {
                                        if (action.ZoneSet.Zone0)
                                        {
                                            no += 1;
                                            zones.Add(Database.Instance.GetSiteZone(action.Site, 0));
                                        }
                                    }

                                    if (Con.Access.IsZone2)
                                    {
                                        if (action.ZoneSet.Zone1)
                                        {
                                            no += 2;
                                            zones.Add(Database.Instance.GetSiteZone(action.Site, 1));
                                        }
                                    }

                                    if (Con.Access.IsZone3)
                                    {
                                        if (action.ZoneSet.Zone2)
                                        {
                                            no += 4;
                                            zones.Add(Database.Instance.GetSiteZone(action.Site, 2));
                                        }
                                    }

                                    if (Con.Access.IsZone4)
                                    {
                                        if (action.ZoneSet.Zone3)
                                        {
                                            no += 8;
                                            zones.Add(Database.Instance.GetSiteZone(action.Site, 3));
                                        }
                                    }

                                    // When no zone qualifies, no command is sent and the step ends
                                    // without waiting.
                                    if (no > 0)
                                    {
                                        // Type 1 calls ArmZone with false, type 2 calls ArmZone
                                        // with true, and type 3 calls DisarmZone.
                                        if (action.Type == 1)
                                        {
                                            Con.ArmZone(no, false);
                                        }
                                        else if (action.Type == 2)
                                        {
                                            Con.ArmZone(no, true);
                                        }
                                        else
                                        {
                                            Con.DisarmZone(no);
                                        }

                                        // sendTime is stamped before working is raised, so the
                                        // one-second check in OnStatus always measures from this
                                        // command.
                                        sendTime = DateTime.Now;
                                        working = true;
                                        // The wait ends when working is cleared or this run is
                                        // replaced; a dismiss ends only this wait, and the loop
                                        // then goes on to the next action.
                                        while (working && run == runId)
                                        {
                                            Thread.Sleep(100);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // The exception message is saved as an error log item with this
                                // class as its place; the run continues.
                                Database.Instance.SaveLogItem(new LogItem()
                                {
                                    Type = LogItem.TYPE_ERROR,
                                    Time = DateTime.Now,
                                    Message = ex.Message,
                                    Place = nameof(MacroWidget),
                                });
                            }
                        }

                        // Runs once the loop ends, whether every action ran, a type 42 step broke
                        // out or the run was replaced.
                        Activity.RunOnUiThread(() =>
                        {
                            // A replaced run leaves the dialog and currentAction alone, because
                            // the newer run is now using them.
                            if (run != runId)
                            {
                                return;
                            }
                            if (progress != null)
                            {
                                if (progress.IsShowing)
                                {
                                    progress.Dismiss();
                                }
                            }

                            // Reset so that status updates after the run no longer touch the
                            // message.
                            currentAction = 0;
                        });

                        // Checked without the runId test above, so a type 42 step still closes the
                        // connection even if a newer run started meanwhile.
                        if (withoutGuard)
                        {
                            Activity.RunOnUiThread(() =>
                            {
                                // Close(1) runs first and, after a 50 ms pause on the UI thread,
                                // the activity finishes.
                                Con.Close(1);
                                Thread.Sleep(50);
                                Activity.Finish();
                            });
                        }
                    });
                }
            }
        }
    }
}
