/*
 * Lets the user view and change up to two analog-input thresholds, A and B, on the connected
 * device, with a live readout of the input's current value. On start it asks the device for the
 * current thresholds. For a Neo64 device the request goes through GetThreshold, and the answers
 * arrive in OnStatus: reason 50 for the read, 51 for the result of a write. Other devices are
 * addressed through SmsVirtual and answer with virtual messages starting with "*", which OnMessage
 * parses into a HardwareModel. The first matching answer builds the editors once, limited by the
 * thresholdNo extra, and records each side's loaded value. Saving compares edits with the loaded
 * values, sends a write only if something changed, and tracks each side in
 * tryChangeAia/tryChangeAib, which the reply handlers and background timeout threads all read and
 * write.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Message = DraviNor.Model.Beans.Message;

namespace DraviNor.Droid
{
    /// <summary>
    /// ScreenOrientation.Behind makes the activity take the orientation of the activity beneath it
    /// in the stack.
    /// </summary>
    [Activity(Label = "@string/message_analog_input", Theme = "@android:style/Theme.Material", ScreenOrientation = ScreenOrientation.Behind)]
    public class AnalogThresholdsActivity : NeoActivity
    {
        /// <summary>
        /// Shown while a save waits for the device's answer and dismissed by OnStatus or OnMessage
        /// when the answer arrives; it stays null until the first save.
        /// </summary>
        private ProgressDialog progressDialog = null;

        /// <summary>
        /// Read from the intent in OnCreate and used only there, to set athEnabled and bthEnabled.
        /// </summary>
        private byte thresholdNo = 0; // 0 A-; 1 B-; 2 A+B; 3 A+; 4 B+; 5 A+B+; 

        /// <summary>
        /// Nothing in this class assigns it after initialization, so it stays 0. It is the sensor
        /// number sent in GetThreshold/SetThreshold, the number replies must match, and the index
        /// into model.AnalogInputs for the live readout.
        /// </summary>
        private int inputNo = 0; // 0 A; 1 B;

        /// <summary>
        /// When false, the A mode reported by the device is forced to 2, so the A editor is never
        /// built.
        /// </summary>
        private bool athEnabled = false;

        /// <summary>
        /// When false, the B mode reported by the device is forced to 2, so the B editor is never
        /// built.
        /// </summary>
        private bool bthEnabled = false;

        /// <summary>
        /// Set by the first matching reply so the editors are added to mainLayout only once. Later
        /// replies of the same kind are handled as refreshes or as save confirmations.
        /// </summary>
        private bool isBuilded = false;

        /// <summary>
        /// Site whose analog input name becomes the window title.
        /// </summary>
        private int siteId = 0;

        /// <summary>
        /// Digits kept by the arrow steps in UpValue/DownValue, and used in the N format of the
        /// live readout.
        /// </summary>
        private byte noOfDecimalPlaces = 0;

        /// <summary>
        /// Last A value known to be on the device; float.MinValue until a reply loads it. A save
        /// sends A only when the edit text differs from this. A Neo64 save also sends this value
        /// when A is unchanged.
        /// </summary>
        private float loadedAiaValue = float.MinValue;

        /// <summary>
        /// Last B value known to be on the device, used for B exactly as loadedAiaValue is used for
        /// A.
        /// </summary>
        private float loadedAibValue = float.MinValue;

        /// <summary>
        /// Container from the layout resource; it stays empty until the first device reply adds the
        /// editors.
        /// </summary>
        private LinearLayout mainLayout = null;

        /// <summary>
        /// Index 0 is side A and index 1 is side B in all these arrays; an entry stays null when
        /// its side was not built.
        /// </summary>
        private LinearLayout[] aiLayout = new LinearLayout[2] { null, null, };

        /// <summary>
        /// A null entry is how the save and reply code tell that a side has no editor, so those
        /// checks must stay ahead of any AiaValue/AibValue read.
        /// </summary>
        private EditText[] aiEditText = new EditText[2] { null, null, };

        private ImageView[] aiUp = new ImageView[2] { null, null, };

        private ImageView[] aiDown = new ImageView[2] { null, null, };

        /// <summary>
        /// Shows the minus or plus label for each side; filled by the reply handler right after
        /// CreateThresholdView.
        /// </summary>
        private TextView[] aiMode = new TextView[2] { null, null };

        /// <summary>
        /// Both state fields are read by the timeout threads' polling loops and written by the save
        /// handler, the reply handlers and those threads. Setting a field from 1 to 0 or -1 is what
        /// ends its wait loop.
        /// </summary>
        private int tryChangeAia = 0; // 0- zmena neni nebo bylo potvrzeno OK, 
                                      // 1- zmena cekam na odpoved, 
                                      // 2- je treba zmenit, 
                                      // -1 - zmena selhala

        private int tryChangeAib = 0; // 0- zmena neni nebo bylo potvrzeno OK, 
                                      // 1- zmena cekam na odpoved, 
                                      // 2- je treba zmenit, 
                                      // -1 - zmena selhala

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The base class must run first, before any view or ActionBar work.
            base.OnCreate(savedInstanceState);

            // Together with the next line this shows the up arrow; a tap arrives as
            // Android.Resource.Id.Home in OnOptionsItemSelected, which finishes the activity.
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            // A missing extra gives 0, which enables side A only.
            thresholdNo = (byte)Intent.GetIntExtra("thresholdNo", 0);
            noOfDecimalPlaces = (byte)Intent.GetIntExtra("noOfDecimalPlaces", 0);
            siteId = Intent.GetIntExtra("siteId", 0);

            // Examples: thresholdNo 2 or 5 enables both sides, 3 enables only A, 4 enables only B.
            if (thresholdNo == 0 || thresholdNo == 2 || thresholdNo == 3 || thresholdNo == 5)
            {
                athEnabled = true;
            }
            if (thresholdNo == 1 || thresholdNo == 2 || thresholdNo == 4 || thresholdNo == 5)
            {
                bthEnabled = true;
            }
            noOfDecimalPlaces = (byte)Intent.GetIntExtra("noOfDecimalPlaces", 0);
          
            // The content view must be set before FindViewById can find the main layout or the
            // readout text.
            SetContentView(Resource.Layout.analog_thresholds_layout);

            mainLayout = FindViewById<LinearLayout>(Resource.Id.thresholds_main_layout);           
        }

        /// <summary>
        /// Sets the title from the name of analog input 0 of the site. If there is no input or its
        /// name is empty, it uses the generic analog input string.
        /// </summary>
        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            AnalogInput ai = Database.Instance.GetSiteAnalogInput(siteId, 0);
            if (ai!=null && !string.IsNullOrEmpty(ai.Name))
            {
                Window.SetTitle(ai.Name);
            }
            else
            {
                Window.SetTitle(string.Format(GetString(Resource.String.message_analog_input)));
            }
        }

        /// <summary>
        /// Builds one vertical column for side idx and stores its views in the arrays at idx, so
        /// the value properties and the reply handlers can reach them. Callers pass half the
        /// display width when both sides are shown, or MatchParent when only one is.
        /// </summary>
        private LinearLayout CreateThresholdView(int idx, int width)
        {
            aiLayout[idx] = new LinearLayout(this)
            {
                Orientation = Orientation.Vertical,
                LayoutParameters = new ViewGroup.LayoutParams(width, ViewGroup.LayoutParams.WrapContent)
            };

            // Top padding of 20, converted through Util.DpiToPixels like every other size here,
            // separates the column from the content above it.
            aiLayout[idx].SetPadding(0, Util.DpiToPixels(this, 20), 0, 0);
            aiLayout[idx].SetGravity(GravityFlags.CenterHorizontal);

            // The edit box is 100 units wide and centred; its text is what AiaValue/AibValue
            // parse.
            aiEditText[idx] = new EditText(this) { LayoutParameters = new ViewGroup.LayoutParams(Util.DpiToPixels(this, 100), ViewGroup.LayoutParams.WrapContent) };
            aiEditText[idx].Gravity = GravityFlags.Center;
            // ClassNumber without the decimal or signed flags gives a digits-only keyboard, while
            // the arrow buttons can still produce fractional or negative values.
            aiEditText[idx].InputType = InputTypes.ClassNumber;

            // The up arrow gets extra bottom padding (25 against 5) on the side facing the edit
            // box; the down arrow mirrors this with extra top padding.
            aiUp[idx] = new ImageView(this) { LayoutParameters = new ViewGroup.LayoutParams(Util.DpiToPixels(this, 65), Util.DpiToPixels(this, 65)) };
            aiUp[idx].SetPadding(Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 25));
            aiUp[idx].SetBackgroundResource(Resource.Drawable.arrow_up_ge);
            // Down plays a click and shows the pressed image; Up restores the normal image and
            // applies one step. The lambda captures idx, so each arrow drives only its own side.
            // Other touch actions are ignored.
            aiUp[idx].Touch += (sender, args) =>
            {
                switch (args.Event.Action)
                {
                    case MotionEventActions.Down:
                        {
                            aiUp[idx].PlaySoundEffect(SoundEffects.Click);
                            aiUp[idx].SetBackgroundResource(Resource.Drawable.arrow_up_active_ge);
                        }
                        break;
                    case MotionEventActions.Up:
                        {
                            aiUp[idx].SetBackgroundResource(Resource.Drawable.arrow_up_ge);
                            // 0 15-> +1  =16
                            if (idx == 0)
                            {
                                // Reads the current text through the property, steps it, and
                                // writes it back; a non-numeric text makes Convert.ToSingle throw
                                // here.
                                AiaValue = UpValue(AiaValue, noOfDecimalPlaces);
                            }
                            else
                            {
                                AibValue = UpValue(AibValue, noOfDecimalPlaces);
                            }
                        }
                        break;
                }
            };

            aiDown[idx] = new ImageView(this) { LayoutParameters = new ViewGroup.LayoutParams(Util.DpiToPixels(this, 65), Util.DpiToPixels(this, 65)) };
            aiDown[idx].SetPadding(Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 25), Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5));
            aiDown[idx].SetBackgroundResource(Resource.Drawable.arrow_down_ge);
            // Same press and release handling as the up arrow, but it applies DownValue.
            aiDown[idx].Touch += (sender, args) =>
            {
                switch (args.Event.Action)
                {
                    case MotionEventActions.Down:
                        {
                            aiDown[idx].PlaySoundEffect(SoundEffects.Click);
                            aiDown[idx].SetBackgroundResource(Resource.Drawable.arrow_down_active_ge);
                        }
                        break;
                    case MotionEventActions.Up:
                        {
                            aiDown[idx].SetBackgroundResource(Resource.Drawable.arrow_down_ge);
                            // 0 16-> -1  =15
                            if (idx == 0)
                            {
                                AiaValue = DownValue(AiaValue, noOfDecimalPlaces);
                            }
                            else
                            {
                                AibValue = DownValue(AibValue, noOfDecimalPlaces);
                            }
                        }
                        break;
                }
            };

            // The name label takes "A" or "B" from idx as its single format argument.
            TextView aiName = new TextView(this) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent), Text = string.Format(GetString(Resource.String.message_threshold_analog_name), idx == 0 ? "A" : "B"), TextSize = 20 };
            aiName.SetPadding(0, 0, 0, 20);
            aiName.SetTextColor(Color.DarkOrange);

            // Empty here; the caller fills in the minus or plus text once the device mode is
            // known.
            aiMode[idx] = new TextView(this) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent), Text = "", TextSize = 16 };
            aiMode[idx].SetPadding(0, 0, 0, 50);

            // The order of AddView calls sets the vertical order: name, mode, up arrow, edit box,
            // down arrow.
            aiLayout[idx].AddView(aiName);
            aiLayout[idx].AddView(aiMode[idx]);
            aiLayout[idx].AddView(aiUp[idx]);
            aiLayout[idx].AddView(aiEditText[idx]);
            aiLayout[idx].AddView(aiDown[idx]);

            return aiLayout[idx];
        }

        /// <summary>
        /// Moves the value up by about 5 percent, rounded to noOfDecimalPlaces. Positives are
        /// multiplied by 1.05 and zero or negatives are divided by it, which moves them toward
        /// zero. If rounding leaves the value unchanged, one unit in the last kept digit is added
        /// instead. Examples with 0 places: 2 gives 2.1, which rounds to 2, so the result is 3; -10
        /// gives -9.52, which rounds to -10, so the result is -9; 0 becomes 1.
        /// </summary>
        private float UpValue(float value, int noOfDecimalPlaces)
        {
            float oldValue = value;
            float newValue = value;

            if (value > 0)
            {
                newValue = (float)System.Math.Round((value * 1.05), noOfDecimalPlaces);
            }
            else
            {
                newValue = (float)System.Math.Round((value / 1.05), noOfDecimalPlaces);
            }
            if (newValue == oldValue)
            {
                // 10 to the power of minus the digit count is the smallest step: 1 for 0 places,
                // 0.1 for 1, 0.01 for 2.
                newValue += (float)System.Math.Pow(10, -noOfDecimalPlaces);

            }
            return newValue;
        }

        /// <summary>
        /// Mirror of UpValue: positives are divided by 1.05, and zero or negatives are multiplied
        /// by it. If nothing changes, one unit in the last digit is subtracted. Examples with 0
        /// places: 2 gives 1.905, which rounds to 2, so the result is 1; 0 becomes -1; -1 gives
        /// -1.05, which rounds to -1, so the result is -2; -20 becomes -21.
        /// </summary>
        private float DownValue(float value, int noOfDecimalPlaces)
        {
            float oldValue = value;
            float newValue = value;

            if (value > 0)
            {
                newValue = (float)System.Math.Round((value / 1.05), noOfDecimalPlaces);
            }
            else
            {
                newValue = (float)System.Math.Round((value * 1.05), noOfDecimalPlaces);
            }

            if (newValue == oldValue)
            {
                newValue -= (float)System.Math.Pow(10, -noOfDecimalPlaces);

            }
            return newValue;
        }

        private float AiaValue
        {
            // Convert.ToSingle parses with the current culture and throws on empty or non-numeric
            // text. It also needs aiEditText[0] to exist, which is why callers test the array
            // entry first.
            get => Convert.ToSingle(aiEditText[0].Text);
            // Writes with the current culture's decimal separator. The null test makes writes to
            // an unbuilt side do nothing, which the reply handlers rely on when they set both
            // sides.
            set
            {
                if (aiEditText[0] != null) 
                {
                    try
                    {
                        aiEditText[0].Text = value.ToString();
                    }
                    catch (Exception)
                    {
                        aiEditText[0].Text = "0";
                    }
                }
            }
        }

        private float AibValue
        {
            // Parses like AiaValue; it needs aiEditText[1] to exist.
            get => Convert.ToSingle(aiEditText[1].Text);
            // Does nothing if the B editor was not built.
            set
            {
                if (aiEditText[1] != null)
                {
                    try
                    {
                        aiEditText[1].Text = value.ToString();
                    }
                    catch (Exception)
                    {
                        aiEditText[1].Text = "0";
                    }
                }
            }
        }

        /// <summary>
        /// Asks the device for its current thresholds; the answer builds the editors later. Any
        /// exception is logged, and the screen then stays empty.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            try
            {
                if (NeoActivity.Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                { //*GT8,0#
                    NeoActivity.Con.GetThreshold((byte)8, (byte)inputNo);
                }
                else
                {
                    // Non-Neo64 devices are sent the "hardware" request with the last status's
                    // language and the site code; the answer comes back through OnMessage.
                    NeoActivity.Con.SmsVirtual("hardware", NeoActivity.Con.LastStatus.DeviceLang, NeoActivity.Con.Site.Code);
                }
            }
            catch (Exception ex)
            {
                Database.Instance.SaveLogItem(new LogItem() { Place = "AnalogThresholdsActivity.OnStart", Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message });
            }
        }

        /// <summary>
        /// Resets the readout, then replays the last cached status so the screen fills without
        /// waiting for the device.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            TextView valueText = FindViewById<TextView>(Resource.Id.thresholds_analog_value_text);
            valueText.SetTextColor(Color.Green);
            valueText.Text = "";

            //{ Low level handling
            if (NeoActivity.Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
            {
                // Neo64 passes the cached extended status to OnExtStatus.
                if (NeoActivity.Con != null && NeoActivity.Con.LastExtStatus != null)
                {
                    OnExtStatus(null, NeoActivity.Con.LastExtStatus);
                }
            }
            else
            {
                // For other devices, the replayed OnStatus only refreshes the readout, because its
                // threshold branches need a Neo64.
                if (NeoActivity.Con != null && NeoActivity.Con.LastStatus != null)
                {
                    OnStatus(null, NeoActivity.Con.LastStatus);
                }
            }
            //} Low level handling
        }

        /// <summary>
        /// Inflates the menu that holds the save item handled in OnOptionsItemSelected.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.analog_thresholds_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home: // Back
                    Finish();
                    return true;

                // Save: only sides whose edit text differs from the loaded value count as changed.
                // If nothing changed, nothing is sent and no message is shown.
                case Resource.Id.thresholds_analog_save_menu:
                    {
                        try
                        {
                            if (NeoActivity.Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                            { //*ST8,0,0.0,50.0,0.0,50.0#
                                // Resetting both states first stops an earlier -1 or 1 from
                                // carrying over into this save.
                                tryChangeAia = 0;
                                tryChangeAib = 0;
                                // Collects "A", "B" or "A, B" for the timeout failure message.
                                StringBuilder sb = new StringBuilder();
                                if (aiEditText[0] != null && AiaValue != loadedAiaValue)
                                {
                                    tryChangeAia = 2;
                                    sb.Append("A");
                                }

                                if (aiEditText[1] != null && AibValue != loadedAibValue)
                                {
                                    tryChangeAib = 2;
                                    if (sb.Length == 0)
                                    {
                                        sb.Append("B");
                                    }
                                    else
                                    {
                                        sb.Append(", B");
                                    }
                                }

                                if (tryChangeAia == 2 || tryChangeAib == 2)
                                {
                                    // A single write carries both values; an unchanged side sends
                                    // its loaded value. Example: A loaded as 10 and edited to 12,
                                    // B loaded as 50 and unchanged, sends 8, 0, 12, 50 with the
                                    // label "A".
                                    NeoActivity.Con.SetThreshold((byte)8, (byte)inputNo, (tryChangeAia == 2) ? AiaValue : loadedAiaValue, (tryChangeAib == 2) ? AibValue : loadedAibValue);
                                    // Both sides are set to waiting even if only one changed,
                                    // because the reason-51 reply confirms both together and the
                                    // wait loop needs both to be 1.
                                    tryChangeAia = 1;
                                    tryChangeAib = 1;
                                    progressDialog = ProgressDialog.Show(this, GetString(Resource.String.message_etc_analog_input_change), GetString(Resource.String.message_analog_input_change_wait), true);
                                    // Because the delegate is async, the new thread ends at the
                                    // first await and the loop goes on as thread-pool
                                    // continuations. It polls once a second while both states are
                                    // 1. After 10 seconds, and only while Created and InFront are
                                    // both true, it shows the failure dialog on the UI thread and
                                    // sets both states to -1, which ends the loop. A reply that
                                    // changes either state first ends it silently.
                                    Thread thread = new Thread(async () =>
                                    {
                                        DateTime start = DateTime.Now;
                                        while (tryChangeAia == 1 && tryChangeAib == 1)
                                        {
                                            if (DateTime.Now > start.AddSeconds(10) && Created && InFront)
                                            {
                                                RunOnUiThread(() => new AlertDialog.Builder(this).
                                                   SetPositiveButton(GetString(Resource.String.message_ok), (sender, args) =>
                                                   {
                                                       Finish();
                                                   })
                                                   .SetMessage(string.Format(GetString(Resource.String.message_analog_input_change_fail), sb.ToString()))
                                                   .SetTitle(GetString(Resource.String.message_etc_analog_input_change)).Show());
                                                tryChangeAia = -1;
                                                tryChangeAib = -1;
                                            }
                                            await Task.Delay(TimeSpan.FromSeconds(1));
                                        }
                                    });
                                    thread.Start();
                                }
                            }
                            else
                            {
                                // Non-Neo64 path: each SMS carries one side. If both sides
                                // changed, A is sent now and B is left at 2, and OnMessage sends B
                                // after A's confirmation arrives.
                                tryChangeAia = 0;
                                tryChangeAib = 0;

                                if (aiEditText[0] != null && AiaValue != loadedAiaValue)
                                {
                                    tryChangeAia = 2;
                                }

                                if (aiEditText[1] != null && AibValue != loadedAibValue)
                                {
                                    tryChangeAib = 2;
                                }

                                if (tryChangeAia == 2)
                                {
                                    tryChangeAia = 1;
                                    progressDialog = ProgressDialog.Show(this, GetString(Resource.String.message_etc_analog_input_change), GetString(Resource.String.message_analog_input_change_wait), true);
                                    // The current culture may write a comma separator, so "12,5"
                                    // is sent as "12.5".
                                    NeoActivity.Con.SmsVirtual("androidaia", NeoActivity.Con.LastStatus.DeviceLang, NeoActivity.Con.Site.Code, AiaValue.ToString().Replace(',', '.'));
                                    // Same timeout pattern as the Neo64 save, but it watches only
                                    // tryChangeAia and the failure text names side A.
                                    Thread thread = new Thread(async () =>
                                    {
                                        DateTime start = DateTime.Now;
                                        while (tryChangeAia == 1)
                                        {
                                            if (DateTime.Now > start.AddSeconds(10) && Created && InFront)
                                            {
                                                RunOnUiThread(() => new AlertDialog.Builder(this).
                                                   SetPositiveButton(GetString(Resource.String.message_ok), (sender, args) =>
                                                   {
                                                       Finish();
                                                   })
                                                   .SetMessage(string.Format(GetString(Resource.String.message_analog_input_change_fail), "A"))
                                                   .SetTitle(GetString(Resource.String.message_etc_analog_input_change)).Show());
                                                tryChangeAia = -1;
                                            }
                                            await Task.Delay(TimeSpan.FromSeconds(1));
                                        }

                                    });
                                    thread.Start();
                                }
                                else if (tryChangeAib == 2)
                                {
                                    // Reached only when A is unchanged, so B is sent at once in
                                    // the same way.
                                    tryChangeAib = 1;
                                    progressDialog = ProgressDialog.Show(this, GetString(Resource.String.message_etc_analog_input_change), GetString(Resource.String.message_analog_input_change_wait), true);
                                    NeoActivity.Con.SmsVirtual("androidaib", NeoActivity.Con.LastStatus.DeviceLang, NeoActivity.Con.Site.Code, AibValue.ToString().Replace(',', '.'));
                                    // Timeout loop for B only, matching the A loop above.
                                    Thread thread = new Thread(async () =>
                                    {
                                        DateTime start = DateTime.Now;
                                        while (tryChangeAib == 1)
                                        {
                                            if (DateTime.Now > start.AddSeconds(10) && Created && InFront)
                                            {
                                                RunOnUiThread(() => new AlertDialog.Builder(this).
                                                   SetPositiveButton(GetString(Resource.String.message_ok), (sender, args) =>
                                                   {
                                                       Finish();
                                                   })
                                                   .SetMessage(string.Format(GetString(Resource.String.message_analog_input_change_fail), "B"))
                                                   .SetTitle(GetString(Resource.String.message_etc_analog_input_change)).Show());
                                                tryChangeAib = -1;
                                            }
                                            await Task.Delay(TimeSpan.FromSeconds(1));
                                        }
                                    });
                                    thread.Start();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A parse failure in AiaValue/AibValue lands here before anything is
                            // sent; it is only logged and nothing is shown to the user.
                            Database.Instance.SaveLogItem(new LogItem() { Place = "AnalogThresholdsActivity.Threshold.Save", Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message });
                        }
                    }
                    return true;

                default:
                    // If we got here, the user's action was not recognized.
                    // Invoke the superclass to handle it.
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// The threshold replies are handled only for Neo64: reason 50 with sensor type 8 and a
        /// matching sensor number is the read answer, and reason 51 is a write result. The readout
        /// at the end runs for every device type, except when a failure dialog returns early.
        /// </summary>
        public override void OnStatus(Site site, NeoModel model)
        {
            base.OnStatus(site, model);

            RunOnUiThread(() =>
            {
                if (NeoActivity.Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                {
                    if (model.Reason == 50 && model.Thresholds != null && model.Thresholds.SensorType == 8 && model.Thresholds.SensorNo == inputNo)
                    { // *LT8,0,...#
                        if (!isBuilded)
                        {
                            isBuilded = true;
                            // Mode 2 means no editor for that side. Example: with thresholdNo 3,
                            // bthEnabled is false, so modeb becomes 2 and only A is built,
                            // provided the device did not report 2 for A.
                            int modea = model.Thresholds.Modea; // 0 -, 1 +, 2 NA                        
                            if (!athEnabled) modea = 2;

                            int modeb = model.Thresholds.Modeb;
                            if (!bthEnabled) modeb = 2;

                            // Both sides are editable: a horizontal row holds two columns, each
                            // half the display width.
                            if (modea != 2 && modeb != 2)
                            {
                                int width = Util.DisplayWidth(this);
                                LinearLayout ll = new LinearLayout(this) { Orientation = Orientation.Horizontal, LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
                                ll.SetGravity(GravityFlags.CenterHorizontal);
                                ll.AddView(CreateThresholdView(0, width / 2));
                                ll.AddView(CreateThresholdView(1, width / 2));
                                mainLayout.AddView(ll);

                                // Setting the text and the loaded value together means a save with
                                // no edits sends nothing.
                                AiaValue = model.Thresholds.Tha;
                                loadedAiaValue = model.Thresholds.Tha;
                                aiMode[0].Text = (modea == 0) ? GetString(Resource.String.message_threshold_analog_minus) : GetString(Resource.String.message_threshold_analog_plus);

                                AibValue = model.Thresholds.Thb;
                                loadedAibValue = model.Thresholds.Thb;
                                aiMode[1].Text = (modeb == 0) ? GetString(Resource.String.message_threshold_analog_minus) : GetString(Resource.String.message_threshold_analog_plus);

                            }
                            else if (modea != 2 && modeb == 2)
                            {
                                // Only A is editable, so its column takes the full width.
                                mainLayout.AddView(CreateThresholdView(0, ViewGroup.LayoutParams.MatchParent));

                                AiaValue = model.Thresholds.Tha;
                                loadedAiaValue = model.Thresholds.Tha;
                                aiMode[0].Text = (modea == 0) ? GetString(Resource.String.message_threshold_analog_minus) : GetString(Resource.String.message_threshold_analog_plus);

                                // The setter ignores B because it has no editor, but
                                // loadedAibValue is still recorded so a Neo64 save of A can send B
                                // unchanged.
                                AibValue = model.Thresholds.Thb;
                                loadedAibValue = model.Thresholds.Thb;
                            }
                            else if (modea == 2 && modeb != 2)
                            {
                                // Only B is editable; A's loaded value is recorded below for the
                                // same reason as above.
                                mainLayout.AddView(CreateThresholdView(1, ViewGroup.LayoutParams.MatchParent));

                                AibValue = model.Thresholds.Thb;
                                loadedAibValue = model.Thresholds.Thb;
                                aiMode[1].Text = (modeb == 0) ? GetString(Resource.String.message_threshold_analog_minus) : GetString(Resource.String.message_threshold_analog_plus);

                                AiaValue = model.Thresholds.Tha;
                                loadedAiaValue = model.Thresholds.Tha;
                            }
                            else
                            {
                                // Neither side is editable; the dialog's OK button closes the
                                // activity.
                                new AlertDialog.Builder(this).
                                    SetPositiveButton(GetString(Resource.String.message_ok), (s, a) =>
                                    {
                                        Finish();
                                    }).
                                    SetMessage(GetString(Resource.String.message_analog_input_no_threshold)).
                                    SetTitle(GetString(Resource.String.message_analog_input)).Show();
                            }
                        }
                    }
                    else if (model.Reason == 51 && model.Thresholds != null && model.Thresholds.SensorType == 8 && model.Thresholds.SensorNo == inputNo)
                    { // * + ok / * - failed / * * comm. error  *ST8,0,Y,Y,0.1,70.0,0.2,0.0#
                        // Dismiss runs inside an empty catch, so a failing dismiss cannot stop the
                        // result handling.
                        if (progressDialog != null && progressDialog.IsShowing)
                        {
                            try
                            {
                                progressDialog.Dismiss();
                            }
                            catch { }
                        }

                        // A is checked first. On failure, -1 ends the timeout loop, the dialog's
                        // OK finishes the activity, and the return skips B and the readout update.
                        if (aiEditText[0] != null) // A
                        {
                            if (model.Thresholds.ChangeASuccess)
                            {
                                tryChangeAia = 0;
                                // On success the edit text becomes the new baseline, so a later
                                // save sends only further edits.
                                loadedAiaValue = AiaValue;
                            }
                            else
                            {
                                tryChangeAia = -1;
                                new AlertDialog.Builder(this).
                                    SetPositiveButton(GetString(Resource.String.message_ok), (sender, args) =>
                                    {
                                        Finish();
                                    }).
                                    SetMessage(string.Format(GetString(Resource.String.message_threshold_analog_change_fail), "A")).
                                    SetTitle(GetString(Resource.String.message_analog_input)).Show();
                                return;
                            }
                        }

                        // B is handled like A, but is reached only if A succeeded or has no
                        // editor.
                        if (aiEditText[1] != null) // B
                        {
                            if (model.Thresholds.ChangeBSuccess)
                            {
                                tryChangeAib = 0;
                                loadedAibValue = AibValue;
                            }
                            else
                            {
                                tryChangeAib = -1;
                                new AlertDialog.Builder(this).
                                    SetPositiveButton(GetString(Resource.String.message_ok), (sender, args) =>
                                    {
                                        Finish();
                                    }).
                                    SetMessage(string.Format(GetString(Resource.String.message_threshold_analog_change_fail), "B")).
                                    SetTitle(GetString(Resource.String.message_analog_input)).Show();
                                return;
                            }
                        }

                        // Shown when every built side reports success; its OK button only closes
                        // the dialog and the activity stays open.
                        new AlertDialog.Builder(this).
                            SetPositiveButton(GetString(Resource.String.message_ok), (sender, args) =>
                            {

                            }).
                            SetMessage(GetString(Resource.String.message_etc_analog_input_change_success)).
                            SetTitle(GetString(Resource.String.message_analog_input)).Show();
                    }
                }
                
                TextView valueText = FindViewById<TextView>(Resource.Id.thresholds_analog_value_text);
                // The format string is built from the digit count. Example: with 2 places it is
                // "{0:N2} {1}", and a value of 1234.5 with unit V shows as "1,234.50 V" under an
                // English culture.
                valueText.Text = string.Format("{0:N" + noOfDecimalPlaces.ToString() + "} {1}", model.AnalogInputs[inputNo].Value, model.AnalogInputs[inputNo].Unit);
            });
        }

        /// <summary>
        /// Handles answers from non-Neo64 devices. The first virtual message starting with "*"
        /// builds the editors; later ones act as save confirmations or refreshes. Other virtual
        /// texts are shown as a toast.
        /// </summary>
        protected override void OnMessage(Site site, Message message)
        {
            base.OnMessage(site, message);
            
            RunOnUiThread(() =>
            {
                if (NeoActivity.Con.RemoteDeviceType != SiteConnection.RemoteDeviceTypes.Neo64)
                {
                    if (message.Type == Message.Types.Virtual)
                    {
                        if (message.Text.StartsWith("*"))
                        { //*H,000000000000000,19-09-19 15:20:07,2107,24,28,4,00,00,0,0,2200,2000,2200,2000,--.-,-110.0,--.-,-110.0,0.0,2.000,-28.0

                            // The whole message text goes to HardwareModel, which supplies the
                            // modes and the A/B values used below.
                            HardwareModel model = new HardwareModel(message.Text);
                            if (!isBuilded)
                            {
                                isBuilded = true;
                                // The same mode rules as OnStatus apply: 2 means no editor, and a
                                // side not enabled by thresholdNo is forced to 2.
                                byte modea = model.AnalogAMode; // 0 -, 1 +, 2 NA                        
                                if (!athEnabled) modea = 2;

                                byte modeb = model.AnalogBMode;
                                if (!bthEnabled) modeb = 2;

                                if (modea != 2 && modeb != 2)
                                {
                                    int width = Util.DisplayWidth(this);
                                    LinearLayout ll = new LinearLayout(this) { Orientation = Orientation.Horizontal, LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
                                    ll.SetGravity(GravityFlags.CenterHorizontal);
                                    ll.AddView(CreateThresholdView(0, width / 2));
                                    ll.AddView(CreateThresholdView(1, width / 2));
                                    mainLayout.AddView(ll);

                                    AiaValue = model.AnalogA;
                                    loadedAiaValue = model.AnalogA;
                                    // The label shows the minus text when the mode is 0 and the
                                    // plus text otherwise; both arms of the inputNo test choose
                                    // the same way.
                                    aiMode[0].Text = (inputNo == 0) ? (modea == 0 ? GetString(Resource.String.message_threshold_analog_minus) : GetString(Resource.String.message_threshold_analog_plus)) : (modea == 0 ? GetString(Resource.String.message_threshold_analog_minus) : GetString(Resource.String.message_threshold_analog_plus));

                                    AibValue = model.AnalogB;
                                    loadedAibValue = model.AnalogB;
                                    aiMode[1].Text = (inputNo == 0) ? (modeb == 0 ? GetString(Resource.String.message_threshold_analog_minus) : GetString(Resource.String.message_threshold_analog_plus)) : (modeb == 0 ? GetString(Resource.String.message_threshold_analog_minus) : GetString(Resource.String.message_threshold_analog_plus));
                                }
                                else if (modea != 2 && modeb == 2)
                                {
                                    // Unlike OnStatus, the unbuilt side's loaded value stays
                                    // float.MinValue; the SMS save only compares and sends sides
                                    // whose editor exists.
                                    mainLayout.AddView(CreateThresholdView(0, ViewGroup.LayoutParams.MatchParent));

                                    AiaValue = model.AnalogA;
                                    loadedAiaValue = model.AnalogA;
                                    aiMode[0].Text = (inputNo == 0) ? (modea == 0 ? GetString(Resource.String.message_threshold_analog_minus) : GetString(Resource.String.message_threshold_analog_plus)) : (modea == 0 ? GetString(Resource.String.message_threshold_analog_minus) : GetString(Resource.String.message_threshold_analog_plus));
                                }
                                else if (modea == 2 && modeb != 2)
                                {
                                    mainLayout.AddView(CreateThresholdView(1, ViewGroup.LayoutParams.MatchParent));

                                    AibValue = model.AnalogB;
                                    loadedAibValue = model.AnalogB;
                                    aiMode[1].Text = (inputNo == 0) ? (modeb == 0 ? GetString(Resource.String.message_threshold_analog_minus) : GetString(Resource.String.message_threshold_analog_plus)) : (modeb == 0 ? GetString(Resource.String.message_threshold_analog_minus) : GetString(Resource.String.message_threshold_analog_plus));
                                }
                                else
                                {
                                    // Neither side is editable; the dialog's OK button closes the
                                    // activity.
                                    new AlertDialog.Builder(this).
                                        SetPositiveButton(GetString(Resource.String.message_ok), (s, a) =>
                                        {
                                            Finish();
                                        }).
                                        SetMessage(GetString(Resource.String.message_analog_input_no_threshold)).
                                        SetTitle(GetString(Resource.String.message_etc_analog_input_change)).Show();
                                }
                            }
                            else
                            {// Confirmation of success or failure
                                // A later "*" message is treated as the answer to a pending save,
                                // or as a refresh.
                                if (progressDialog != null && progressDialog.IsShowing)
                                {
                                    try
                                    {
                                        progressDialog.Dismiss();
                                    }
                                    catch { }
                                }

                                // Set when a waiting side is confirmed; if still set at the end,
                                // it shows the success dialog.
                                bool showError = false;

                                if (aiEditText[0] != null) // A
                                {
                                    // With no pending change, the device value replaces the edit
                                    // text, including any unsaved typing.
                                    if (tryChangeAia == 0)
                                    {
                                        AiaValue = model.AnalogA;
                                        loadedAiaValue = model.AnalogA;
                                    }
                                    else if (tryChangeAia == 1) // waiting
                                    {
                                        // Success is judged only by whether the reported value
                                        // differs from the old loaded value. Example: loaded 10
                                        // and sent 12; a reply of 12 counts as confirmed and a
                                        // reply of 10 as failed. Any other differing value also
                                        // counts as confirmed, and the edit box then takes the
                                        // device's value.
                                        float newValue = model.AnalogA;
                                        if (loadedAiaValue != newValue)
                                        {
                                            // OK change tryChangeAia => 0
                                            tryChangeAia = 0;
                                            AiaValue = model.AnalogA;
                                            loadedAiaValue = model.AnalogA;
                                            showError = true;
                                        }
                                        else
                                        {
                                            // -1 ends the A timeout loop, the dialog's OK finishes
                                            // the activity, and the return leaves B unsent.
                                            tryChangeAia = -1;
                                            new AlertDialog.Builder(this).
                                                SetPositiveButton(GetString(Resource.String.message_ok), (sender, args) =>
                                                {
                                                    Finish();
                                                }).
                                                SetMessage(string.Format(GetString(Resource.String.message_threshold_analog_change_fail), "A")).
                                                SetTitle(GetString(Resource.String.message_etc_analog_input_change)).Show();
                                            return;
                                        }
                                    }
                                }

                                if (aiEditText[1] != null) // B
                                {
                                    // B is refreshed or confirmed under the same rules as A.
                                    if (tryChangeAib == 0)
                                    {
                                        AibValue = model.AnalogB;
                                        loadedAibValue = model.AnalogB;
                                    }
                                    else if (tryChangeAib == 1) // waiting
                                    {
                                        float newValue = model.AnalogB;
                                        if (loadedAibValue != newValue)
                                        {
                                            // OK change tryChangeAib => 0
                                            tryChangeAib = 0;
                                            AibValue = model.AnalogB;
                                            loadedAibValue = model.AnalogB;
                                            showError = true;
                                        }
                                        else
                                        {
                                            // Failure for B ends its wait loop and closes the
                                            // activity through the dialog.
                                            tryChangeAib = -1;
                                            new AlertDialog.Builder(this).
                                                SetPositiveButton(GetString(Resource.String.message_ok), (sender, args) =>
                                                {
                                                    Finish();
                                                }).
                                                SetMessage(string.Format(GetString(Resource.String.message_threshold_analog_change_fail), "B")).
                                                SetTitle(GetString(Resource.String.message_etc_analog_input_change)).Show();
                                            return;
                                        }
                                    }
                                    else if (tryChangeAib == 2) // try
                                    {
                                        // B was changed in the same save as A and is sent only
                                        // now, after A's block above has confirmed or refreshed.
                                        // A's success dialog is skipped by the return below, and
                                        // B's own confirmation later shows it.
                                        tryChangeAib = 1;
                                        progressDialog = ProgressDialog.Show(this, GetString(Resource.String.message_etc_analog_input_change), GetString(Resource.String.message_analog_input_change_wait), true);
                                        try
                                        {
                                            Con.SmsVirtual("androidaib", Con.LastStatus.DeviceLang, Con.Site.Code, AibValue.ToString().Replace(',', '.'));
                                        }
                                        catch (Exception ex)
                                        {
                                            Database.Instance.SaveLogItem(new LogItem() { Place = "AnalogThresholdsActivity.AndroidAiB.Save", Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message });
                                        }
                                        // Unlike the save handler's loops, this waits once for 10
                                        // seconds and checks once. It shows the failure dialog if
                                        // B is still waiting and Created and InFront are both
                                        // true, and it leaves the state unchanged.
                                        Thread thread = new Thread(async () =>
                                        {
                                            await Task.Delay(TimeSpan.FromSeconds(10));
                                            if (tryChangeAib == 1 && Created && InFront)
                                            {
                                                RunOnUiThread(() => new AlertDialog.Builder(this).
                                                   SetPositiveButton(GetString(Resource.String.message_ok), (sender, args) =>
                                                   {
                                                       Finish();
                                                   })
                                                   .SetMessage(string.Format(GetString(Resource.String.message_analog_input_change_fail), "B"))
                                                   .SetTitle(GetString(Resource.String.message_etc_analog_input_change)).Show());
                                            }
                                        });
                                        thread.Start();
                                        return; // wait for success or failure by next messages
                                    }
                                }

                                // The OK handler is empty, so the activity stays open after a
                                // confirmed change.
                                if (showError)
                                {
                                    new AlertDialog.Builder(this).
                                        SetPositiveButton(GetString(Resource.String.message_ok), (sender, args) =>
                                        {

                                        }).
                                        SetMessage(GetString(Resource.String.message_etc_analog_input_change_success)).
                                        SetTitle(GetString(Resource.String.message_etc_analog_input_change)).Show();
                                }
                            }                            
                        }
                        else
                        {
                            // Virtual messages not starting with "*" are shown briefly as a toast
                            // and change no state.
                            Toast.MakeText(this, message.Text, ToastLength.Short).Show();
                        }             
                    }
                }                               
            });
        }

        /// <summary>
        /// Any connection close finishes this activity after the base handler runs, whatever the
        /// reason.
        /// </summary>
        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);

            Finish();
        }
    }
}
