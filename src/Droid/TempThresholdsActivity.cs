/*
 * Shows and edits up to two temperature thresholds, A and B, for one sensor of a connected site,
 * and live-refreshes that sensor's temperature reading. OnCreate works out from intent extras
 * which sensor is meant and which thresholds are enabled. OnStart asks the device for its current
 * values: Neo64 devices answer through OnStatus with reason 50, and other devices answer a
 * "hardware" virtual SMS through OnMessage. The first answer builds the picker columns once;
 * isBuilded guards this. Saving compares each picker with the last loaded value, sends the changes
 * and shows a progress dialog. A background thread raises an error after about 10 seconds unless a
 * reply handler has moved the tryChangeTha/tryChangeThb state away from 1 first.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace DraviNor.Droid
{
    [Activity(Label = "@string/message_temperature", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class TempThresholdsActivity : NeoActivity
    {
        /// <summary>
        /// Bounds of the picker scale, which runs in 0.5 °C steps. A temperature maps to picker
        /// index (value - TempMinValue) * 2, so 20.5 °C becomes (20.5 + 55) * 2 = 151. The top
        /// index is (120 + 55) * 2 = 350. Changing either bound shifts every index mapping used by
        /// the properties and the save comparison.
        /// </summary>
        public static int TempMinValue = -55;
        public static int TempMaxValue = 120;

        /// <summary>
        /// Slot 0 holds threshold A's widgets and slot 1 holds B's. A slot stays null when its
        /// threshold is not shown, and the save and reply handlers test thPicker[i] for null to
        /// tell which thresholds are on screen.
        /// </summary>
        private Android.Widget.LinearLayout[] thLayout = new Android.Widget.LinearLayout[2];
        private Android.Widget.NumberPicker[] thPicker = new Android.Widget.NumberPicker[2];
        private Android.Widget.ImageView[] thUp = new Android.Widget.ImageView[2];
        private Android.Widget.ImageView[] thDown = new Android.Widget.ImageView[2];
        private Android.Widget.TextView[] thMode = new Android.Widget.TextView[2];

        /// <summary>
        /// Last threshold values the device confirmed. Save compares pickers against these values,
        /// and the Neo64 save sends them back for any threshold the user left unchanged.
        /// float.MinValue marks a value not yet loaded.
        /// </summary>
        private float loadedThaValue = float.MinValue, loadedThbValue = float.MinValue;

        private Android.App.ProgressDialog progressDialog;
        private byte thresholdNo, sensorNo;
        private bool athEnabled, bthEnabled;
        /// <summary>
        /// False until the first device answer has built the picker views. After that, a Basic
        /// hardware report is treated as the result of a change rather than as a fresh load.
        /// </summary>
        private bool isBuilded;
        private int siteId;
        private byte noOfDecimalPlaces;
        private Android.Widget.LinearLayout mainLayout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            // A missing extra gives site 0. The id is used only to look up the sensor list for the
            // window title.
            siteId = Intent.GetIntExtra("siteId", 0);

            // For Neo64 devices the sensor index comes straight from the intent, and thresholdNo 1
            // enables A, 2 enables B and 3 enables both. Any other value leaves both disabled,
            // which later leads to the "no mode" dialog.
            if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
            {
                sensorNo = (byte)Intent.GetIntExtra("sensorNo", 0);

                thresholdNo = (byte)Intent.GetIntExtra("thresholdNo", 0);
                if (thresholdNo == 1 || thresholdNo == 3)
                    athEnabled = true;
                if (thresholdNo == 2 || thresholdNo == 3)
                    bthEnabled = true;
            }
            else
            {
                // For other devices thresholdNo encodes the sensor as well. Codes 1–3 select
                // sensor 0 and anything else selects sensor 1; 1/4 enable A, 2/5 enable B, and 3/6
                // enable both. For example, 5 gives sensor 1 with only B. Code 0 gives sensor 1
                // with nothing enabled.
                thresholdNo = (byte)Intent.GetIntExtra("thresholdNo", 0);
                if (thresholdNo == 1 || thresholdNo == 2 || thresholdNo == 3)
                    sensorNo = 0;
                else
                    sensorNo = 1;
                if (thresholdNo == 1 || thresholdNo == 3 || thresholdNo == 4 || thresholdNo == 6)
                    athEnabled = true;
                if (thresholdNo == 2 || thresholdNo == 3 || thresholdNo == 5 || thresholdNo == 6)
                    bthEnabled = true;
            }
            // Number of decimals shown in the live temperature indicator, substituted into an "N"
            // format specifier.
            noOfDecimalPlaces = (byte)Intent.GetIntExtra("noOfDecimalPlaces", 0);

            // Only the static layout is inflated here. The threshold columns are added to
            // mainLayout later, once the device has reported its values.
            SetContentView(Resource.Layout.activity_tempthresholds);
            mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);
        }

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Neo64 sensors are read with sensor type 2, the same type that the threshold requests
            // and replies filter on. Other devices use the temperature-sensor list. In both cases
            // the entry at sensorNo names the window, with a fallback label when it has no name.
            if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
            {
                var sensor = Model.Database.Instance.GetSiteSensors(siteId, 2).ToList()[sensorNo];
                if (sensor != null && sensor.Name != null)
                    Window.SetTitle(sensor.Name);
                else
                    Window.SetTitle(GetString(Resource.String.label_unknown));
            }
            else
            {
                var tempSensor = Model.Database.Instance.GetSiteTempSensors(siteId).ToList()[sensorNo];
                if (tempSensor != null && tempSensor.Name != null)
                    Window.SetTitle(tempSensor.Name);
                else
                    Window.SetTitle(GetString(Resource.String.label_unknown));
            }
        }

        /// <summary>
        /// Builds one threshold column for slot idx and stores its widgets in the slot arrays, so
        /// the properties and handlers can reach them. From top to bottom the column holds the
        /// label, mode text, up arrow, picker and down arrow. The caller passes half the display
        /// width when both thresholds are shown and MatchParent when only one is.
        /// </summary>
        private LinearLayout CreateThresholdView(int idx, int width)
        {
            thLayout[idx] = new LinearLayout(this) { Orientation = Orientation.Vertical, LayoutParameters = new ViewGroup.LayoutParams(width, ViewGroup.LayoutParams.WrapContent) };
            thLayout[idx].SetPadding(0, Util.DpiToPixels(this, 20), 0, 0);
            thLayout[idx].SetGravity(GravityFlags.CenterHorizontal);

            thPicker[idx] = new NumberPicker(this) { LayoutParameters = new ViewGroup.LayoutParams(Util.DpiToPixels(this, 100), ViewGroup.LayoutParams.WrapContent) };
            thPicker[idx].SetGravity(GravityFlags.CenterHorizontal | GravityFlags.CenterVertical);
            // The picker works on indices 0..350, with the °C strings supplied as displayed
            // values. The list must hold exactly MaxValue - MinValue + 1 = 351 entries; the loop
            // from -55 to 120 in steps of 0.5 produces exactly that, and 0.5 is exact in float, so
            // no drift builds up.
            thPicker[idx].MinValue = default(int);
            thPicker[idx].MaxValue = (TempMaxValue - TempMinValue) * 2;
            var displayedValuesList = new List<String>();
            for (var i = (float)TempMinValue; i <= TempMaxValue; i = i + 0.5f)        //Limita temperature
                displayedValuesList.Add(i.ToString() + " °C");
            thPicker[idx].SetDisplayedValues(displayedValuesList.ToArray());

            thUp[idx] = new ImageView(this) { LayoutParameters = new ViewGroup.LayoutParams(Util.DpiToPixels(this, 65), Util.DpiToPixels(this, 65)) };
            thUp[idx].SetPadding(Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5));
            thUp[idx].SetBackgroundResource(Resource.Drawable.arrow_up);
            // A press plays a click and swaps in the pressed image. The release restores the image
            // and moves the value by 0.5 °C through ThaValue/ThbValue, so the step goes through
            // the same index mapping as every other update. idx is captured by the lambda, so each
            // arrow always drives its own slot.
            thUp[idx].Touch += (sender, args) =>
            {
                switch (args.Event.Action)
                {
                    case MotionEventActions.Down:
                        thUp[idx].PlaySoundEffect(SoundEffects.Click);
                        thUp[idx].SetBackgroundResource(Resource.Drawable.arrow_up_pressed);
                        break;
                    case MotionEventActions.Up:
                        thUp[idx].SetBackgroundResource(Resource.Drawable.arrow_up);
                        if (idx == 0)
                            ThaValue += 0.5f;
                        else
                            ThbValue += 0.5f;
                        break;
                    default:
                        break;
                }
            };

            thDown[idx] = new ImageView(this) { LayoutParameters = new ViewGroup.LayoutParams(Util.DpiToPixels(this, 65), Util.DpiToPixels(this, 65)) };
            thDown[idx].SetPadding(Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5));
            thDown[idx].SetBackgroundResource(Resource.Drawable.arrow_down);
            thDown[idx].Touch += (sender, args) =>
            {
                switch (args.Event.Action)
                {
                    case MotionEventActions.Down:
                        thDown[idx].PlaySoundEffect(SoundEffects.Click);
                        thDown[idx].SetBackgroundResource(Resource.Drawable.arrow_down_pressed);
                        break;
                    case MotionEventActions.Up:
                        thDown[idx].SetBackgroundResource(Resource.Drawable.arrow_down);
                        if (idx == 0)
                            ThaValue -= 0.5f;
                        else
                            ThbValue -= 0.5f;
                        break;
                    default:
                        break;
                }
            };

            // The title string is filled with "A" or "B" according to the slot.
            var thLabel = new TextView(this) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent), Text = string.Format(GetString(Resource.String.title_tempthreshold), idx == 0 ? "A" : "B"), TextSize = 20 };
            thLabel.SetPadding(0, 0, 0, 20);
            thLabel.SetTextColor(Android.Graphics.Color.DarkOrange);

            // Left empty here. The build code fills it with the mode text that matches the
            // device's mode for this threshold.
            thMode[idx] = new TextView(this) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent), Text = "", TextSize = 16 };
            thMode[idx].SetPadding(0, 0, 0, 50);


            thLayout[idx].AddView(thLabel);
            thLayout[idx].AddView(thMode[idx]);
            thLayout[idx].AddView(thUp[idx]);
            thLayout[idx].AddView(thPicker[idx]);
            thLayout[idx].AddView(thDown[idx]);

            return thLayout[idx];
        }

        /// <summary>
        /// Converts between °C and picker index for threshold A. The getter computes index / 2 +
        /// min, so 151 gives 75.5 - 55 = 20.5. The setter does nothing while the picker does not
        /// exist. The (int) cast truncates, so 20.7 gives 151.4, then 151, and shows as 20.5. Any
        /// exception from the assignment is caught and replaced by the fallback assignment.
        /// </summary>
        private float ThaValue
        {
            get
            {
                return thPicker[0].Value / 2f + TempMinValue;
            }
            set
            {
                if (thPicker[0] != null)
                    try
                    {
                        thPicker[0].Value = (int)((value - TempMinValue) * 2);
                    }
                    catch (Exception)
                    {
                        thPicker[0].Value = TempMinValue;
                    }
            }
        }

        /// <summary>
        /// Same mapping as ThaValue, applied to threshold B in slot 1.
        /// </summary>
        private float ThbValue
        {
            get
            {
                return thPicker[1].Value / 2f + TempMinValue;
            }
            set
            {
                if (thPicker[1] != null)
                    try
                    {
                        thPicker[1].Value = (int)((value - TempMinValue) * 2);
                    }
                    catch (Exception)
                    {
                        thPicker[1].Value = TempMinValue;
                    }
            }
        }

        /// <summary>
        /// Asks the device for fresh values every time the activity starts. Neo64 devices are
        /// queried directly for sensor type 2; other devices get a "hardware" virtual SMS whose "*"
        /// reply is parsed in OnMessage. Failures are only logged.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            try
            {
                if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                {
                    Con.GetThreshold(2, sensorNo);
                }
                else
                {
                    Con.SmsVirtual("hardware", Con.LastStatus.DeviceLang, Con.Site.Code);
                }

            }
            catch (Exception ex)
            {
                Model.Database.Instance.SaveLogItem(new LogItem() { Place = "TempThresholdsActivity.OnStart", Type = (int)Model.Beans.LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message });
            }
        }

        /// <summary>
        /// Clears the indicator, then replays the last cached status through the same handler that
        /// live updates use. This shows a reading at once instead of waiting for the next update:
        /// Neo64 uses the extended status, and other devices use the plain status.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            //Indicator refresh
            var txt = FindViewById<TextView>(Resource.Id.txtViewTemp);
            txt.SetTextColor(Android.Graphics.Color.Green);
            txt.Text = "";

            if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
            {
                if (Con != null && Con.LastExtStatus != null)
                    OnExtStatus(null, Con.LastExtStatus);
            }
            else
            {
                if (Con != null && Con.LastStatus != null)
                    OnStatus(null, Con.LastStatus);
            }
        }

        #region ActionBar buttons
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.activity_thresholds_save, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Home closes the screen. Save sends only the thresholds whose picker differs from the
        /// loaded value.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                case Resource.Id.actionThresholdSave:
                    try
                    {
                        if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                        {
                            // Change state per threshold: 0 means idle or confirmed, 2 means
                            // changed and waiting to be sent, 1 means sent and awaiting a reply,
                            // and -1 means failed or timed out.
                            tryChangeTha = 0;
                            tryChangeThb = 0;
                            var sb = new StringBuilder();
                            // A change is detected by comparing picker indices, with the loaded
                            // value converted by the same (value - min) * 2 formula. The letters
                            // collected in sb name the affected thresholds in the timeout message.
                            if (thPicker[0] != null && thPicker[0].Value != (int)((loadedThaValue - TempMinValue) * 2))
                            {
                                tryChangeTha = 2;
                                sb.Append("A");
                            }
                            if (thPicker[1] != null && thPicker[1].Value != (int)((loadedThbValue - TempMinValue) * 2))
                            {
                                tryChangeThb = 2;
                                if (sb.Length == 0)
                                    sb.Append("B");
                                else
                                    sb.Append(", B");
                            }
                            if (tryChangeTha == 2 || tryChangeThb == 2)
                            {
                                // Neo64 takes both thresholds in one call, so an unchanged
                                // threshold is sent with its loaded value. This is why the Neo64
                                // build stores both loaded values even when only one picker is
                                // shown.
                                Con.SetThreshold(2, sensorNo, tryChangeTha == 2 ? ThaValue : loadedThaValue, tryChangeThb == 2 ? ThbValue : loadedThbValue);
                                // Both states go to 1 even if only one threshold changed. The
                                // reason 51 reply then resets the state of each picker that is
                                // shown.
                                tryChangeTha = 1;
                                tryChangeThb = 1;
                                progressDialog = ProgressDialog.Show(this, GetString(Resource.String.title_tempthresholds), GetString(Resource.String.message_tempthresholds), true);

                                // Watchdog that checks once a second. The loop runs only while
                                // both states are still 1, so the reply handler changing either
                                // one ends it. After 10 seconds, and only while Created and
                                // InFront hold, it shows the error naming sb and sets both states
                                // to -1 to stop.
                                new System.Threading.Thread(async () =>
                                {
                                    var start = DateTime.Now;

                                    while (tryChangeTha == 1 && tryChangeThb == 1)
                                    {
                                        if (DateTime.Now > start.AddSeconds(10) && Created && InFront)
                                        {
                                            this.RunOnUiThread(() =>
                                            {
                                                new AlertDialog.Builder(this)
                                                    .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) => { Finish(); })
                                                    .SetMessage(string.Format(GetString(Resource.String.message_errortransmission), sb.ToString()))
                                                    .SetTitle(GetString(Resource.String.title_tempthresholds))
                                                    .Show();
                                            });
                                            tryChangeTha = -1;
                                            tryChangeThb = -1;
                                        }

                                        await Task.Delay(TimeSpan.FromSeconds(1));
                                    }
                                }).Start();
                            }
                        }
                        else
                        {
                            // Basic devices take one threshold per virtual SMS. If both changed, A
                            // is sent now and B keeps state 2. OnMessage sends B once A's change
                            // has been confirmed.
                            tryChangeTha = 0;
                            tryChangeThb = 0;
                            if (thPicker[0] != null && thPicker[0].Value != (int)((loadedThaValue - TempMinValue) * 2))
                            {
                                tryChangeTha = 2;
                            }
                            if (thPicker[1] != null && thPicker[1].Value != (int)((loadedThbValue - TempMinValue) * 2))
                            {
                                tryChangeThb = 2;
                            }

                            if (tryChangeTha == 2)
                            {
                                tryChangeTha = 1;
                                progressDialog = ProgressDialog.Show(this, GetString(Resource.String.title_tempthresholds), GetString(Resource.String.message_tempthresholds), true);

                                // The sensor number is sent 1-based. The comma is replaced so a
                                // culture that writes "20,5" still sends "20.5".
                                Con.SmsVirtual("androidtempa", Con.LastStatus.DeviceLang, Con.Site.Code, sensorNo + 1, ThaValue.ToString().Replace(',', '.'));
                                // Watchdog for A alone: it runs until OnMessage moves tryChangeTha
                                // away from 1, or until the 10-second timeout shows the error and
                                // sets the state to -1.
                                new System.Threading.Thread(async () =>
                                {
                                    var start = DateTime.Now;

                                    while (tryChangeTha == 1)
                                    {
                                        if (DateTime.Now > start.AddSeconds(10) && Created && InFront)
                                        {
                                            RunOnUiThread(() =>
                                            {
                                                new AlertDialog.Builder(this)
                                                    .SetPositiveButton(GetString(Resource.String.btn_ok), (sender, args) => { Finish(); })
                                                    .SetMessage(string.Format(GetString(Resource.String.message_errortransmission), "A"))
                                                    .SetTitle(GetString(Resource.String.title_tempthresholds))
                                                    .Show();
                                            });
                                            tryChangeTha = -1;
                                        }

                                        await Task.Delay(TimeSpan.FromSeconds(1));
                                    }
                                }).Start();
                            }
                            else if (tryChangeThb == 2)
                            {
                                // Reached only when A did not change, so B is sent right away with
                                // its own watchdog.
                                tryChangeThb = 1;
                                progressDialog = ProgressDialog.Show(this, GetString(Resource.String.title_tempthresholds), GetString(Resource.String.message_tempthresholds), true);
                                Con.SmsVirtual("androidtempb", Con.LastStatus.DeviceLang, Con.Site.Code, sensorNo + 1, ThbValue.ToString().Replace(',', '.'));
                                new System.Threading.Thread(async () =>
                                {
                                    var start = DateTime.Now;

                                    while (tryChangeThb == 1)
                                    {
                                        if (DateTime.Now > start.AddSeconds(10) && Created && InFront)
                                        {
                                            RunOnUiThread(() =>
                                            {
                                                new AlertDialog.Builder(this)
                                                    .SetPositiveButton(GetString(Resource.String.btn_ok), (sender, args) => { Finish(); })
                                                    .SetMessage(string.Format(GetString(Resource.String.message_errortransmission), "B"))
                                                    .SetTitle(GetString(Resource.String.title_tempthresholds))
                                                    .Show();
                                            });
                                            tryChangeThb = -1;
                                        }

                                        await Task.Delay(TimeSpan.FromSeconds(1));
                                    }
                                }).Start();
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure while sending is logged, and the menu event is still reported
                        // as handled.
                        Model.Database.Instance.SaveLogItem(new LogItem() { Place = "TempThresholdsActivity.ThresholdSave", Type = (int)Model.Beans.LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message });
                    }
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }
        #endregion
        /// <summary>
        /// Shared between the UI thread, which sets states and reads replies, and the watchdog
        /// threads, which poll for 1 and write -1 on timeout.
        /// </summary>
        int tryChangeTha = 0, tryChangeThb = 0;

        /// <summary>
        /// Only Neo64 devices use the extended status, and only to refresh the indicator. With
        /// noOfDecimalPlaces 1 the format is "{0:N1} °C", so 21.34 shows as "21.3 °C".
        /// </summary>
        public override void OnExtStatus(Site site, NeoModelExt model)
        {
            base.OnExtStatus(site, model);

            RunOnUiThread(() =>
            {
                //Indicator refresh
                if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                {
                    var txt = FindViewById<TextView>(Resource.Id.txtViewTemp);
                    txt.Text = string.Format("{0:N" + noOfDecimalPlaces.ToString() + "} °C", model.TempSensors[sensorNo].Value);
                }
            });
        }

        /// <summary>
        /// For Neo64 devices this handles two threshold replies, filtered to sensor type 2 and this
        /// sensorNo: reason 50 carries the loaded thresholds and reason 51 the outcome of a save.
        /// For other devices it only refreshes the indicator.
        /// </summary>
        public override void OnStatus(Site site, NeoModel model)
        {
            base.OnStatus(site, model);

            RunOnUiThread(() =>
            {
                if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                {
                    if (model.Reason == 50 && model.Thresholds != null && model.Thresholds.SensorType == 2 && model.Thresholds.SensorNo == sensorNo)     //Threshold load
                    {
                        // The views are built only on the first load. Later reason 50 replies are
                        // ignored, so they never replace the user's pending picker edits.
                        if (!isBuilded)
                        {
                            isBuilded = true;

                            // A threshold not enabled by the intent is forced to mode 2, which is
                            // treated as "not shown". For a shown threshold, mode 0 picks the
                            // first mode text and any other mode picks the second.
                            var modeA = model.Thresholds.Modea;
                            if (!athEnabled)
                                modeA = 2;
                            var modeB = model.Thresholds.Modeb;
                            if (!bthEnabled)
                                modeB = 2;

                            if (modeA != 2 && modeB != 2)
                            {
                                // With both thresholds shown, each column gets half the display
                                // width inside a horizontal row.
                                var width = Util.DisplayWidth(this);

                                var thRootLayout = new LinearLayout(this) { Orientation = Orientation.Horizontal, LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
                                thRootLayout.SetGravity(GravityFlags.CenterHorizontal);

                                thRootLayout.AddView(CreateThresholdView(0, width / 2));
                                thRootLayout.AddView(CreateThresholdView(1, width / 2));

                                mainLayout.AddView(thRootLayout);

                                ThaValue = model.Thresholds.Tha;
                                loadedThaValue = model.Thresholds.Tha;
                                thMode[0].Text = modeA == 0 ? GetString(Resource.String.tempth_mode_wt) : GetString(Resource.String.tempth_mode_wr);

                                ThbValue = model.Thresholds.Thb;
                                loadedThbValue = model.Thresholds.Thb;
                                thMode[1].Text = modeB == 0 ? GetString(Resource.String.tempth_mode_wt) : GetString(Resource.String.tempth_mode_wr);
                            }
                            else if (modeA != 2 && modeB == 2)
                            {
                                // Only A is shown, yet B's loaded value is still stored. The
                                // ThbValue assignment does nothing without a picker, but
                                // loadedThbValue must hold the device value so the combined
                                // SetThreshold call sends it back unchanged.
                                var thRootLayout = CreateThresholdView(0, ViewGroup.LayoutParams.MatchParent);
                                mainLayout.AddView(thRootLayout);

                                ThaValue = model.Thresholds.Tha;
                                loadedThaValue = model.Thresholds.Tha;
                                thMode[0].Text = modeA == 0 ? GetString(Resource.String.tempth_mode_wt) : GetString(Resource.String.tempth_mode_wr);

                                ThbValue = model.Thresholds.Thb;
                                loadedThbValue = model.Thresholds.Thb;
                            }
                            else if (modeA == 2 && modeB != 2)
                            {
                                // Mirror case: only B is shown, and A's loaded value is still
                                // stored for the combined save.
                                var thRootLayout = CreateThresholdView(1, ViewGroup.LayoutParams.MatchParent);
                                mainLayout.AddView(thRootLayout);

                                ThbValue = model.Thresholds.Thb;
                                loadedThbValue = model.Thresholds.Thb;
                                thMode[1].Text = modeB == 0 ? GetString(Resource.String.tempth_mode_wt) : GetString(Resource.String.tempth_mode_wr);

                                ThaValue = model.Thresholds.Tha;
                                loadedThaValue = model.Thresholds.Tha;
                            }
                            else
                            {
                                // Neither threshold can be shown, so the user is told and the
                                // screen closes when OK is pressed.
                                new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) => { Finish(); })
                                    .SetMessage(GetString(Resource.String.message_tempth_nonemode))
                                    .SetTitle(GetString(Resource.String.title_thresholds))
                                    .Show();
                            }
                        }
                    }
                    else if (model.Reason == 51 && model.Thresholds != null && model.Thresholds.SensorType == 2 && model.Thresholds.SensorNo == sensorNo)    //Tempthresholds set
                    {
                        // The reply ends the wait. A failed dismiss is ignored so the result is
                        // still processed.
                        if (progressDialog != null && progressDialog.IsShowing)
                        {
                            try
                            {
                                progressDialog.Dismiss();
                            }
                            catch { }
                        }

                        // For each shown threshold, success sets its state to 0 and adopts the
                        // picker value as the new loaded value. Failure sets -1, shows an error
                        // that closes the screen, and stops at once, so B is not checked after A
                        // fails.
                        if (thPicker[0] != null)
                        {
                            if (model.Thresholds.ChangeASuccess)
                            {
                                tryChangeTha = 0;
                                loadedThaValue = ThaValue;

                            }
                            else
                            {
                                tryChangeTha = -1;
                                new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) => { Finish(); })
                                    .SetMessage(string.Format(GetString(Resource.String.message_tempth_notsuccess), "A"))
                                    .SetTitle(GetString(Resource.String.title_tempthresholds))
                                    .Show();
                                return;
                            }
                        }
                        if (thPicker[1] != null)
                        {
                            if (model.Thresholds.ChangeBSuccess)
                            {
                                tryChangeThb = 0;
                                loadedThbValue = ThbValue;
                            }
                            else
                            {
                                tryChangeThb = -1;
                                new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) => { Finish(); })
                                    .SetMessage(string.Format(GetString(Resource.String.message_tempth_notsuccess), "B"))
                                    .SetTitle(GetString(Resource.String.title_tempthresholds))
                                    .Show();
                                return;
                            }
                        }

                        // Reached only when every shown threshold reported success.
                        new AlertDialog.Builder(this)
                            .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) => { })
                            .SetMessage(GetString(Resource.String.message_thresholds_passedlimits))
                            .SetTitle(GetString(Resource.String.title_tempthresholds))
                            .Show();
                    }
                }
                else
                {
                    //Indicator refresh
                    var txt = FindViewById<TextView>(Resource.Id.txtViewTemp);
                    txt.Text = string.Format("{0:N" + noOfDecimalPlaces.ToString() + "} °C", model.TempSensors[sensorNo].Value);
                }
            });
        }

        /// <summary>
        /// When the site connection closes, the screen closes too.
        /// </summary>
        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);

            Finish();
        }

        /// <summary>
        /// Handles Basic devices only. A virtual message beginning with "*" is a hardware report
        /// carrying the thresholds, and any other virtual message is shown as a toast.
        /// </summary>
        protected override void OnMessage(Site site, Message message)
        {
            base.OnMessage(site, message);

            RunOnUiThread(() =>
            {
                if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Basic)
                {
                    if (message.Type == Message.Types.Virtual)     //Central response sms
                    {
                        if (message.Text.StartsWith("*"))   //Hardware
                        {
                            // The first report builds the views. Later reports are read as the
                            // device's answer to a change just sent.
                            var hm = new HardwareModel(message.Text);

                            if (!isBuilded)     //Thresholds building !changing
                            {
                                isBuilded = true;

                                // Sensor 0 and sensor 1 have separate mode and value fields in the
                                // report, and sensorNo chooses between them.
                                var modeA = sensorNo == 0 ? hm.Temp0AMode : hm.Temp1AMode;
                                if (!athEnabled)
                                    modeA = 2;
                                var modeB = sensorNo == 0 ? hm.Temp0BMode : hm.Temp1BMode;
                                if (!bthEnabled)
                                    modeB = 2;

                                if (modeA != 2 && modeB != 2)
                                {
                                    var width = Util.DisplayWidth(this);

                                    var thRootLayout = new LinearLayout(this) { Orientation = Orientation.Horizontal, LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
                                    thRootLayout.SetGravity(GravityFlags.CenterHorizontal);

                                    thRootLayout.AddView(CreateThresholdView(0, width / 2));
                                    thRootLayout.AddView(CreateThresholdView(1, width / 2));

                                    mainLayout.AddView(thRootLayout);

                                    ThaValue = sensorNo == 0 ? hm.Temp0A : hm.Temp1A;
                                    loadedThaValue = sensorNo == 0 ? hm.Temp0A : hm.Temp1A;
                                    thMode[0].Text = modeA == 0 ? GetString(Resource.String.tempth_mode_wt) : GetString(Resource.String.tempth_mode_wr);


                                    ThbValue = sensorNo == 0 ? hm.Temp0B : hm.Temp1B;
                                    loadedThbValue = sensorNo == 0 ? hm.Temp0B : hm.Temp1B;
                                    thMode[1].Text = modeB == 0 ? GetString(Resource.String.tempth_mode_wt) : GetString(Resource.String.tempth_mode_wr);
                                }
                                else if (modeA != 2 && modeB == 2)
                                {
                                    // Unlike the Neo64 case, the hidden threshold's loaded value
                                    // is not needed, because Basic devices send each threshold
                                    // separately.
                                    var thRootLayout = CreateThresholdView(0, ViewGroup.LayoutParams.MatchParent);
                                    mainLayout.AddView(thRootLayout);

                                    ThaValue = sensorNo == 0 ? hm.Temp0A : hm.Temp1A;
                                    loadedThaValue = sensorNo == 0 ? hm.Temp0A : hm.Temp1A;
                                    thMode[0].Text = modeA == 0 ? GetString(Resource.String.tempth_mode_wt) : GetString(Resource.String.tempth_mode_wr);
                                }
                                else if (modeA == 2 && modeB != 2)
                                {
                                    var thRootLayout = CreateThresholdView(1, ViewGroup.LayoutParams.MatchParent);
                                    mainLayout.AddView(thRootLayout);

                                    ThbValue = sensorNo == 0 ? hm.Temp0B : hm.Temp1B;
                                    loadedThbValue = sensorNo == 0 ? hm.Temp0B : hm.Temp1B;
                                    thMode[1].Text = modeB == 0 ? GetString(Resource.String.tempth_mode_wt) : GetString(Resource.String.tempth_mode_wr);
                                }
                                else
                                {
                                    new AlertDialog.Builder(this)
                                        .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) => { Finish(); })
                                        .SetMessage(GetString(Resource.String.message_tempth_nonemode))
                                        .SetTitle(GetString(Resource.String.title_thresholds))
                                        .Show();
                                }
                            }
                            else     //Thresholds changed
                            {
                                // A new report ends any wait. A failed dismiss is ignored.
                                if (progressDialog != null && progressDialog.IsShowing)
                                {
                                    try
                                    {
                                        progressDialog.Dismiss();
                                    }
                                    catch { }
                                }

                                var changed = false;

                                if (thPicker[0] != null)
                                {
                                    // With no change pending, the report simply refreshes the
                                    // picker and the loaded value.
                                    if (tryChangeTha == 0)      //Transmision ok
                                    {
                                        ThaValue = sensorNo == 0 ? hm.Temp0A : hm.Temp1A;
                                        loadedThaValue = sensorNo == 0 ? hm.Temp0A : hm.Temp1A;
                                    }
                                    else if (tryChangeTha == 1)      //Try to change
                                    {
                                        // With a change pending, success is judged only by the
                                        // reported value differing from the value loaded before
                                        // the send. For example, loaded 20.0 with a report of 25.0
                                        // counts as success, while a report still at 20.0 shows
                                        // the failure dialog and stops.
                                        var newTha = sensorNo == 0 ? hm.Temp0A : hm.Temp1A;
                                        if (loadedThaValue != newTha)
                                        {
                                            tryChangeTha = 0;
                                            ThaValue = sensorNo == 0 ? hm.Temp0A : hm.Temp1A;
                                            loadedThaValue = sensorNo == 0 ? hm.Temp0A : hm.Temp1A;
                                            changed = true;
                                        }
                                        else
                                        {
                                            tryChangeTha = -1;
                                            new AlertDialog.Builder(this)
                                                .SetPositiveButton(GetString(Resource.String.btn_ok), (sender, args) => { Finish(); })
                                                .SetMessage(string.Format(GetString(Resource.String.message_tempth_notsuccess), "A"))
                                                .SetTitle(GetString(Resource.String.title_tempthresholds))
                                                .Show();

                                            return;
                                        }
                                    }
                                }
                                if (thPicker[1] != null)
                                {
                                    // Same handling for B as for A above, keyed on tryChangeThb.
                                    if (tryChangeThb == 0)
                                    {
                                        ThbValue = sensorNo == 0 ? hm.Temp0B : hm.Temp1B;
                                        loadedThbValue = sensorNo == 0 ? hm.Temp0B : hm.Temp1B;
                                    }
                                    else if (tryChangeThb == 1)      //Try to change
                                    {
                                        var newThb = sensorNo == 0 ? hm.Temp0B : hm.Temp1B;
                                        if (loadedThbValue != newThb)
                                        {
                                            tryChangeThb = 0;
                                            ThbValue = sensorNo == 0 ? hm.Temp0B : hm.Temp1B;
                                            loadedThbValue = sensorNo == 0 ? hm.Temp0B : hm.Temp1B;
                                            changed = true;
                                        }
                                        else
                                        {
                                            tryChangeThb = -1;
                                            new AlertDialog.Builder(this)
                                                .SetPositiveButton(GetString(Resource.String.btn_ok), (sender, args) => { Finish(); })
                                                .SetMessage(string.Format(GetString(Resource.String.message_tempth_notsuccess), "B"))
                                                .SetTitle(GetString(Resource.String.title_tempthresholds))
                                                .Show();

                                            return;
                                        }
                                    }
                                    else if (tryChangeThb == 2)     //THB OK, Ask for confirm
                                    {
                                        tryChangeThb = 1;

                                        progressDialog = ProgressDialog.Show(this, GetString(Resource.String.title_tempthresholds), GetString(Resource.String.message_tempthresholds), true);

                                        try
                                        {
                                            Con.SmsVirtual("androidtempb", Con.LastStatus.DeviceLang, Con.Site.Code, sensorNo + 1, ThbValue.ToString().Replace(',', '.'));
                                        }
                                        catch (Exception ex)
                                        {
                                            Model.Database.Instance.SaveLogItem(new LogItem() { Place = "TempThresholdsActivity.AndroidTempB.Save", Type = (int)Model.Beans.LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message });
                                        }

                                        // One-shot check rather than a polling loop: after 10
                                        // seconds it shows the B error only if B is still awaiting
                                        // its reply.
                                        new System.Threading.Thread(async () =>
                                        {
                                            await Task.Delay(TimeSpan.FromSeconds(10));

                                            if (tryChangeThb == 1 && Created && InFront)
                                            {
                                                RunOnUiThread(() =>
                                                {
                                                    new AlertDialog.Builder(this)
                                                        .SetPositiveButton(GetString(Resource.String.btn_ok), (sender, args) => { Finish(); })
                                                        .SetMessage(string.Format(GetString(Resource.String.message_errortransmission), "B"))
                                                        .SetTitle(GetString(Resource.String.title_tempthresholds))
                                                        .Show();
                                                });
                                            }
                                        }).Start();

                                        return;
                                    }
                                }

                                // The success dialog appears only if some pending change was
                                // confirmed by this report.
                                if (changed)
                                {
                                    new AlertDialog.Builder(this)
                                        .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) => { })
                                        .SetMessage(GetString(Resource.String.message_thresholds_passedlimits))
                                        .SetTitle(GetString(Resource.String.title_tempthresholds))
                                        .Show();
                                }
                            }
                        }
                        else
                        {
                            // Other virtual replies from the device are shown briefly to the user.
                            Toast.MakeText(this, message.Text, ToastLength.Short).Show();
                        }
                    }
                }
            });
        }
    }
}
