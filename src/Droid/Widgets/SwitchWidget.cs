/*
 * Adds an Android Switch, centred and initially hidden and disabled, over an output widget so that
 * a single output can be turned on or off. User toggles are checked against the last status and
 * zone configuration, optionally gated by a CodeDialog, and then sent through Con.SetOutputs as a
 * 32- or 48-character mask. OnStatus enables the switch by the same access rules and mirrors the
 * output's state, but skips updates within two seconds of the last user toggle.
 * isCheckedProgramatically keeps those status-driven changes from being treated as user input.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using System.Text;
using DraviNor.Droid.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class SwitchWidget : OutputWidget
    {

        /// <summary>
        /// Set around programmatic Checked changes so that the CheckedChange handler treats them as
        /// non-user events and sends nothing.
        /// </summary>
        private bool isCheckedProgramatically;

        private readonly Switch oswitch;

        public override string TypeName => Resources.GetString(2131821515);

        public override (int, int, int)[] Icons => new (int, int, int)[]
        {
            (2131231337,2131231338,2131231339),//default
        };

        public override bool TraceOutput => false;

        public SwitchWidget(Context context, MenuItem item) : base(context, item)
        {
            var oswitchParams = new FrameLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Center
            };
            oswitch = new Switch(context)
            {
                LayoutParameters = oswitchParams,
                Visibility = ViewStates.Invisible,
                Enabled = false
            };
            // On tablets the switch is drawn at twice its size.
            if (Util.IsTablet(Ctx))
            {
                oswitch.ScaleX = 2f;
                oswitch.ScaleY = 2f;
            }
            oswitch.CheckedChange += (sender, args) =>
            {
                // In the edit activity every toggle is undone on the UI thread, so the switch
                // state cannot be changed there.
                if (Ctx is WidgetEditActivity)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        oswitch.Checked = !oswitch.Checked;
                    });
                }
                else
                {
                    if (!ShowWidgetEditing(() => { }) && !isCheckedProgramatically)
                    {
                        // lastClickTime is stamped only for real user toggles; OnStatus compares
                        // against it to hold off status updates for 2000 ms.
                        lastClickTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                        if (Ctx is IWidgetMenu)
                        {
                            // Control is refused without a last status or config, when the output
                            // is marked NoControl, or when no zone both contains the output and is
                            // granted to the current access.
                            bool noAccess = Con.LastStatus == null || Con.LastStatus.Outputs[item.OutputNo].NoControl;
                            bool noAccessConfig = Con.LastConfig == null || (
                                (!Con.LastConfig.Zone1Outputs[Item.OutputNo] || !Con.Access.IsZone1)
                                && (!Con.LastConfig.Zone2Outputs[Item.OutputNo] || !Con.Access.IsZone2)
                                && (!Con.LastConfig.Zone3Outputs[Item.OutputNo] || !Con.Access.IsZone3)
                                && (!Con.LastConfig.Zone4Outputs[Item.OutputNo] || !Con.Access.IsZone4)
                            );
                            if (!noAccess && !noAccessConfig)
                            {
                                if (Item.CodeRequired)
                                {
                                    bool isChecked = args.IsChecked;
                                    // The switch is reverted while the code dialog is open, and
                                    // the requested state is kept in isChecked for the success
                                    // callback.
                                    oswitch.Checked = !oswitch.Checked;
                                    codeDialog = new CodeDialog(Ctx)
                                    {
                                        OnlyCurrentUser = true,
                                        OnSuccess = (codeNo, zone1, zone2, zone3, zone4, code) =>
                                        {
                                            // Only code numbers up to 31 apply the switch; a
                                            // higher number reports a failed output click, just as
                                            // OnFailure does.
                                            if (codeNo <= 31)
                                            {
                                                SwitchClick(isChecked);
                                                OutputClick(true);
                                            }
                                            else
                                            {
                                                OutputClick(false);
                                            }
                                        },
                                        OnFailure = () =>
                                        {
                                            OutputClick(false);
                                        }
                                    };
                                    codeDialog.Show();
                                }
                                else
                                {
                                    SwitchClick(args.IsChecked);
                                    OutputClick(true);
                                }
                            }
                            else
                            {
                                OutputClick(false);
                            }
                        }
                    }
                }
            };
            AddView(oswitch);
        }

        /// <summary>
        /// Builds a mask of 'x' characters, 48 for a Neo64 device and 32 otherwise, and sets only
        /// this output's position to '1' or '0'. With OutputNo 2 switched on and a 32-character
        /// mask, the result is "xx1" followed by 29 'x'. Any exception goes to OnError.
        /// </summary>
        private void SwitchClick(bool isChecked)
        {
            try
            {
                bool neo64 = Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
                var arr = new StringBuilder();
                arr.Insert(0, "x", neo64 ? 48 : 32);
                if (isChecked)
                {
                    arr[Item.OutputNo] = '1';
                }
                else
                {
                    arr[Item.OutputNo] = '0';
                }
                Con.SetOutputs(arr.ToString());

            }
            catch (System.Exception e)
            {
                OnError(e);
            }
        }

        public override void OnStatus(Site site, NeoModel model)
        {
            // An output number beyond the status list leaves the switch untouched, so it stays
            // hidden until a matching status arrives.
            if (model.Outputs.Count > Item.OutputNo)
            {
                var variable = model.Outputs[Item.OutputNo].IsOn;
                var noAccess = model.Outputs[Item.OutputNo].NoControl;
                // Same zone rule as the change handler, but NoControl comes from this model rather
                // than from Con.LastStatus.
                var noAccessConfig = Con.LastConfig == null || (
                    (!Con.LastConfig.Zone1Outputs[Item.OutputNo] || !Con.Access.IsZone1)
                    && (!Con.LastConfig.Zone2Outputs[Item.OutputNo] || !Con.Access.IsZone2)
                    && (!Con.LastConfig.Zone3Outputs[Item.OutputNo] || !Con.Access.IsZone3)
                    && (!Con.LastConfig.Zone4Outputs[Item.OutputNo] || !Con.Access.IsZone4)
                );

                if (noAccess || noAccessConfig)
                {
                    oswitch.Enabled = false;
                }
                else
                {
                    oswitch.Enabled = true;
                }

                if (variable)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        long now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                        // Skips the update if the user toggled within the last 2000 ms, so a
                        // status arriving right after a toggle does not overwrite it; the first
                        // update that does apply also makes the switch visible.
                        if (lastClickTime < now - 2000)
                        {
                            isCheckedProgramatically = true;
                            oswitch.Checked = true;
                            oswitch.Visibility = ViewStates.Visible;
                            isCheckedProgramatically = false;
                        }
                    });
                }
                else
                {
                    Activity.RunOnUiThread(() =>
                    {
                        long now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                        if (lastClickTime < now - 2000)
                        {
                            isCheckedProgramatically = true;
                            oswitch.Checked = false;
                            oswitch.Visibility = ViewStates.Visible;
                            isCheckedProgramatically = false;
                        }
                    });
                }
            }
        }

    }

}
