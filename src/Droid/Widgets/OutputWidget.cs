/*
 * Base class for widgets tied to a numbered output and, optionally, an input of the connected
 * device. The constructor places small satellite dots at the bottom corners of the icon area.
 * OnStatus runs for each status model: it records IsInputOn and IsOn, redraws the icon through
 * SetIcon, dims the button when the output is not controllable or not in the user's zones, and
 * colours the dots green when active. OnClick checks the last status, config and zone access,
 * optionally asks for a code, then ProcessClick sends a toggle mask through Con.SetOutputs. The
 * OutputClick hook reports whether the click went through.
 */
using System;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DraviNor.Droid.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public abstract class OutputWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_typename_output);

        /// <summary>
        /// The dot is 15% of ImageSize. For example, an ImageSize of 100 gives 15.
        /// </summary>
        protected int SatelliteSize => (int)(ImageSize * 0.15);
        public override (int, int, int)[] Icons => new (int, int, int)[]
            {
                (Resource.Drawable.one_zero_immo_on, Resource.Drawable.one_zero_immo, 2131231339)
            };
        /// <summary>
        /// Empty by default, and SetIcon then always uses Icons whatever IsOn is.
        /// </summary>
        public virtual (int, int, int)[] IconsOff => new (int, int, int)[0];

        /// <summary>
        /// Subclasses return false to skip a satellite. The constructor and OnStatus test these
        /// flags under the same conditions, so a dot is only touched if it was created.
        /// </summary>
        public virtual bool TraceInput => true;
        public virtual bool TraceOutput => true;

        protected ImageView inputSatellite;
        protected ImageView outputSatellite;

        //True if output is on
        protected bool IsOn;

        //True if input is on, equals -1 if input not valid
        protected int IsInputOn = -1;

        /// <summary>
        /// The virtual properties are read here, while the base constructor runs. Subclass
        /// overrides must therefore not depend on fields that the subclass constructor sets.
        /// </summary>
        public OutputWidget(Context context, MenuItem item) : base(context, item)
        {
            if (TraceInput && item.InputNo > -1)
            {
                var inputLayout = new FrameLayout.LayoutParams(SatelliteSize, SatelliteSize);
                // Margins are computed as if an icon of ImageSize were centred in the widget. For
                // example, width and height 200 with ImageSize 100 give SatelliteSize 15, a left
                // margin of 50 and a top margin of 135, which puts the input dot at the lower
                // left.
                inputLayout.SetMargins((item.WidgetWidth - ImageSize) / 2,
                    (item.WidgetHeight + ImageSize) / 2 - SatelliteSize, 0, 0);

                inputSatellite = new ImageView(context)
                {
                    LayoutParameters = inputLayout,
                    Visibility = ViewStates.Visible
                };
                inputSatellite.SetBackgroundResource(Resource.Drawable.ellipse);
                this.AddView(inputSatellite);
            }

            if (TraceOutput && item.OutputNo > -1)
            {
                var outputLayout = new FrameLayout.LayoutParams(SatelliteSize, SatelliteSize);
                // Same example: the left margin is (200 + 100) / 2 - 15 = 135, which puts the
                // output dot at the lower right.
                outputLayout.SetMargins((item.WidgetWidth + ImageSize) / 2 - SatelliteSize,
                    (item.WidgetHeight + ImageSize) / 2 - SatelliteSize, 0, 0);

                outputSatellite = new ImageView(context)
                {
                    LayoutParameters = outputLayout,
                    Visibility = ViewStates.Visible
                };
                outputSatellite.SetBackgroundResource(Resource.Drawable.ellipse);
                this.AddView(outputSatellite);
            }
        }
        /// <summary>
        /// Hook called after each click handled in a widget menu. It receives true once
        /// ProcessClick has run and false when the click was refused. The default does nothing.
        /// </summary>
        protected virtual void OutputClick(bool changed)
        {

        }
        
        protected override void OnClick()
        {
            // Outside an IWidgetMenu context the click is ignored and OutputClick is not called.
            if (Ctx is IWidgetMenu m)
            {
                // A click is refused unless both a status and a config have been received.
                if (Con.LastStatus != null && Con.LastConfig != null)
                {
                    if (Item.OutputNo > -1 && Con.LastStatus.Outputs.Count > Item.OutputNo)
                    {
                        var noControl = Con.LastStatus.Outputs[Item.OutputNo].NoControl;
                        // The null check above means config is present here, so unlike OnStatus
                        // there is no null fallback.
                        var noAccess = !(Con.LastConfig.Zone1Outputs[Item.OutputNo] && Con.Access.IsZone1 ||
                            Con.LastConfig.Zone2Outputs[Item.OutputNo] && Con.Access.IsZone2 ||
                            Con.LastConfig.Zone3Outputs[Item.OutputNo] && Con.Access.IsZone3 ||
                            Con.LastConfig.Zone4Outputs[Item.OutputNo] && Con.Access.IsZone4);

                        if (!noControl && !noAccess)
                        {
                            // With a code required, the toggle happens only when the dialog
                            // succeeds with a code number of 31 or less. A higher number, or a
                            // dialog failure, reports OutputClick(false).
                            if (Item.CodeRequired)
                            {
                                codeDialog = new CodeDialog(Ctx)
                                {
                                    OnlyCurrentUser = true,
                                    OnSuccess = (codeNo, zone1, zone2, zone3, zone4, code) =>
                                    {
                                        if (codeNo <= 31)
                                        {
                                            ProcessClick();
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
                                ProcessClick();
                                OutputClick(true);
                            }
                        }
                        else
                        {
                            OutputClick(false);
                        }
                    }
                    else
                    {
                        OutputClick(false);
                    }
                }
                else
                {
                    OutputClick(false);
                }
            }
        }
        /// <summary>
        /// Builds a mask of 'x' characters, 48 long for Neo64 devices and 32 otherwise, and writes
        /// the opposite of the output's last reported state at its index. For example, output 3
        /// that is currently on sends "xxx0" followed by 28 more 'x'. Outputs at or beyond the mask
        /// length send nothing. Any exception is logged to the database instead of being rethrown,
        /// so OnClick still reports OutputClick(true).
        /// </summary>
        private void ProcessClick()
        {
            try
            {
                var is64 = Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
                var inputString = new StringBuilder();
                inputString.Insert(0, "x", is64 ? 48 : 32);

                // IsOn is refreshed from the last status so that the toggle inverts the current
                // state. This method does not redraw the icon.
                IsOn = Con.LastStatus.Outputs[Item.OutputNo].IsOn;

                if (IsOn)
                {
                    if (Item.OutputNo < inputString.Length)
                    {
                        inputString[Item.OutputNo] = '0';
                        Con.SetOutputs(inputString.ToString());
                    }
                }
                else
                {
                    if (Item.OutputNo < inputString.Length)
                    {
                        inputString[Item.OutputNo] = '1';
                        Con.SetOutputs(inputString.ToString());
                    }
                }
            }
            catch(Exception e)
            {
                Database.Instance.SaveLogItem(new LogItem
                {
                    Place = "OutputWidget.ProcessClick",
                    Message = e.Message,
                    Type = LogItem.TYPE_ERROR,
                    Time = DateTime.Now
                });
            }
        }
        /// <summary>
        /// Called from OnStatus inside RunOnUiThread because it changes the button background. The
        /// value of IsOn picks Icons or IconsOff, and an empty IconsOff means Icons is always used.
        /// Item.Image, when set, is the index of the tuple.
        /// </summary>
        protected override void SetIcon()
        {
            if (Item.Image != null)
            {
                var n = Convert.ToInt32(Item.Image);

                if (IsOn || IconsOff.Length == 0)
                    button.SetBackgroundResource(Icons[n].Item1);
                else
                    button.SetBackgroundResource(IconsOff[n].Item1);
            }
            else
            {
                if (IsOn || IconsOff.Length == 0)
                    button.SetBackgroundResource(Icons[0].Item1);
                else
                    button.SetBackgroundResource(IconsOff[0].Item1);
            }
        }

        /// <summary>
        /// Makes the same choice as SetIcon but uses Item2 of the selected tuple.
        /// </summary>
        protected override void SetClickIcon()
        {
            if (Item.Image != null)
            {
                var n = Convert.ToInt32(Item.Image);
                if (IsOn || IconsOff.Length == 0)
                    button.SetBackgroundResource(Icons[n].Item2);
                else
                    button.SetBackgroundResource(IconsOff[n].Item2);
            }
            else
            {
                if (IsOn || IconsOff.Length == 0)
                    button.SetBackgroundResource(Icons[0].Item2);
                else
                    button.SetBackgroundResource(IconsOff[0].Item2);
            }
        }

        /// <summary>
        /// IsInputOn is computed before any SetIcon call, so subclass SetIcon overrides that read
        /// it see the current input state.
        /// </summary>
        public override void OnStatus(Site site, NeoModel model)
        {
            if (Ctx is WidgetEditActivity)
            {
                IsInputOn = -1;
            }
            else
            {
                if (model.Inputs.Count > Item.InputNo && Item.InputNo > -1)
                {
                    var inputState = model.Inputs[Item.InputNo].State;
                    // Input states 1, 7 and 9 count as active (1). Every other state gives 0, and
                    // an unmapped input gives -1.
                    IsInputOn =
                        inputState == 1
                        || inputState == 7
                        || inputState == 9
                        ? 1
                        : 0;
                }
                else
                {
                    IsInputOn = -1;
                }
            }
            
            // The edit screen previews every widget as on and without dimming.
            if (Ctx is WidgetEditActivity)
            {
                (Context as Android.App.Activity).RunOnUiThread(() =>
                {
                    IsOn = true;
                    SetIcon();
                    button.Background.ClearColorFilter();
                    button.Invalidate();
                });
            }
            else
            {
                if (Item.OutputNo > -1 && model.Outputs.Count > Item.OutputNo)
                {
                    var noControl = model.Outputs[Item.OutputNo].NoControl;
                    var noAccess = Con.LastConfig != null
                        ? !(Con.LastConfig.Zone1Outputs[Item.OutputNo] && Con.Access.IsZone1 ||
                        Con.LastConfig.Zone2Outputs[Item.OutputNo] && Con.Access.IsZone2 ||
                        Con.LastConfig.Zone3Outputs[Item.OutputNo] && Con.Access.IsZone3 ||
                        Con.LastConfig.Zone4Outputs[Item.OutputNo] && Con.Access.IsZone4)
                        : true;
                    // IsOn is set on the calling thread. The UI callback below reads it and may
                    // override it.
                    IsOn = model.Outputs[Item.OutputNo].IsOn;

                    Activity.RunOnUiThread(() =>
                    {
                        if (noControl || noAccess)
                        {
                            // A blocked output is drawn with its off icon and dimmed, whatever its
                            // real state.
                            IsOn = false;
                            SetIcon();
                            button.Background.SetColorFilter(new Color(0, 0, 0, 150), PorterDuff.Mode.SrcAtop);
                            button.Invalidate();
                        }
                        else
                        {
                            if (IsOn)
                            {
                                Activity.RunOnUiThread(() =>
                                {
                                    // Clears any dimming left from an earlier blocked status
                                    // before the icon is redrawn.
                                    button.Background.ClearColorFilter();
                                    button.Invalidate();
                                    SetIcon();

                                });
                            }
                            else
                            {
                                Activity.RunOnUiThread(() =>
                                {

                                    button.Background.ClearColorFilter();
                                    button.Invalidate();
                                    SetIcon();
                                });
                            }
                        }
                    });
                }
                else
                {
                    // The output is unmapped or missing from the model: the current icon is dimmed
                    // and left unchanged.
                    Activity.RunOnUiThread(() =>
                    {
                        button.Background.SetColorFilter(new Color(0, 0, 0, 150), PorterDuff.Mode.SrcAtop);
                        button.Invalidate();
                    });
                }
            }
            // These are the same conditions under which the constructor created outputSatellite.
            // The dot turns green while IsOn is true, returns to the plain ellipse otherwise, and
            // is hidden when the model has too few outputs.
            if (Item.OutputNo > -1 && TraceOutput)
            {
                if (model.Outputs.Count > Item.OutputNo)
                {
                    if (IsOn)
                    {
                        Activity.RunOnUiThread(() =>
                        {

                            outputSatellite.SetBackgroundResource(Resource.Drawable.ellipse_green);


                        });
                    }
                    else
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            outputSatellite.SetBackgroundResource(Resource.Drawable.ellipse);
                        });
                    }
                }
                else
                {
                    Activity.RunOnUiThread(() =>
                    {
                        outputSatellite.Visibility = ViewStates.Invisible;
                    });
                }
            }
            // The input dot turns green for the same states 1, 7 and 9 and is hidden when the
            // model lacks the input. Each callback checks inputSatellite for null before using it.
            if (Item.InputNo > -1 && TraceInput)
            {
                if (model.Inputs.Count > Item.InputNo && Item.InputNo > -1)
                {
                    var inputState = model.Inputs[Item.InputNo].State;
                    if ((inputState == 1
                    || inputState == 7
                    || inputState == 9))
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            if (inputSatellite != null)
                            {
                                inputSatellite.SetBackgroundResource(Resource.Drawable.ellipse_green);

                            }
                        });
                    }
                    else
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            if (inputSatellite != null)
                            {
                                inputSatellite.SetBackgroundResource(Resource.Drawable.ellipse);
                            }
                        });
                    }
                }
                else
                {
                    Activity.RunOnUiThread(() =>
                    {
                        if (inputSatellite != null)
                        {
                            inputSatellite.Visibility = ViewStates.Invisible;
                        }
                    });
                }
            }
        }
    }
}
