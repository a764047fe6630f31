/*
 * Shows the live humidity reading of one sensor and lets the user edit its A and B alarm
 * thresholds in 5 % steps, then sends the changes to the device and waits for confirmation. Two
 * protocols run side by side, chosen by Con.RemoteDeviceType. Neo64 devices are asked with
 * GetThreshold and answer through OnStatus; other devices get virtual SMS commands and answer with
 * a "*" text that OnMessage parses. The first threshold reply builds the picker views once and
 * records the loaded values. Save compares the pickers with those values and sends only what
 * changed. The tryChangeTha/Thb flags are shared between the menu handler, the reply handlers and
 * background timeout threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using SQLite;
using Message = DraviNor.Model.Beans.Message;

namespace DraviNor.Droid {
	[Activity(Label = "@string/humidity_thresholds_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.Behind)]
	public class HumidityThresholdsActivity : NeoActivity {

		/// <summary>
		/// Bounds of the threshold scale, from which the picker range and labels are derived. With
		/// 0 and 100 the pickers hold indexes 0..20, standing for 0 %..100 %.
		/// </summary>
		public static int HumidityMinValue = 0;
		public static int HumidityMaxValue = 100;

		ProgressDialog progressDialog;

		/// <summary>
		/// Taken from the intent; it selects which of A and B are editable and, on non-Neo64
		/// devices, also which sensor.
		/// </summary>
		byte thresholdNo;
		byte sensorNo;

		/// <summary>
		/// A threshold left disabled here is forced to mode 2 when the views are built, which keeps
		/// its column from being shown.
		/// </summary>
		bool athEnabled = false;
		bool bthEnabled = false;

		/// <summary>
		/// Set by the first threshold reply that builds the views; on old devices later "*" replies
		/// are then treated as save confirmations.
		/// </summary>
		bool isBuilded = false;
		int siteId;

		/// <summary>
		/// Number of decimals put into the N format of the live reading.
		/// </summary>
		byte noOfDecimalPlaces;

		LinearLayout mainLayout;
		/// <summary>
		/// Thresholds as last read from or confirmed by the device; Save compares the pickers
		/// against these. They stay float.MinValue until the first load.
		/// </summary>
		float loadedThaValue = float.MinValue;
		float loadedThbValue = float.MinValue;

		/// <summary>
		/// Save state per threshold: 2 queued to send, 1 sent and awaiting a reply, 0 idle or
		/// confirmed, -1 failed or timed out. Background timeout threads poll these values.
		/// </summary>
		int tryChangeTha;
		int tryChangeThb;

		/// <summary>
		/// Index 0 holds the A threshold views and index 1 the B views; entries stay null when that
		/// threshold is not shown, which the save and reply code checks.
		/// </summary>
		LinearLayout[] thLayout = new LinearLayout[2];
		NumberPicker[] thPicker = new NumberPicker[2];
		ImageView[] thUp = new ImageView[2];
		ImageView[] thDown = new ImageView[2];
		TextView[] thMode = new TextView[2];

		/// <summary>
		/// Maps the A picker index to percent: index 7 gives 7*5+0 = 35. The setter truncates, so
		/// 37 becomes index 7 and shows "35 %". Setting before the picker exists does nothing, and
		/// if the assignment throws, the index is set to HumidityMinValue. The getter is only
		/// reached where thPicker[0] exists.
		/// </summary>
		float ThaValue {
			get {
				return thPicker[0].Value * 5 + HumidityMinValue;
			}
			set {
				if (thPicker[0] != null) {
					try {
						thPicker[0].Value = (int)((value - HumidityMinValue) / 5);
					} catch (Exception) {
						thPicker[0].Value = HumidityMinValue;
					}
				}
			}
		}

		/// <summary>
		/// Same index-to-percent mapping for the B threshold through thPicker[1].
		/// </summary>
		float ThbValue {
			get {
				return thPicker[1].Value * 5 + HumidityMinValue;
			}
			set {
				if (thPicker[1] != null) {
					try {
						thPicker[1].Value = (int)((value - HumidityMinValue) / 5);
					} catch (Exception) {
						thPicker[1].Value = HumidityMinValue;
					}
				}
			}
		}

		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);

			ActionBar.SetHomeButtonEnabled(true);
			ActionBar.SetDisplayHomeAsUpEnabled(true);

			// siteId is used to look up the sensor name for the window title.
			siteId = Intent.GetIntExtra("siteId", 0);

			// Neo64: thresholdNo 0 edits only A, 1 only B and 2 both, while the sensor comes from
			// its own extra.
			if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64) {
				sensorNo = (byte)Intent.GetIntExtra("sensorNo", 0);
				thresholdNo = (byte)Intent.GetIntExtra("thresholdNo", 0);

				if (thresholdNo == 0 || thresholdNo == 2) {
					athEnabled = true;
				}

				if (thresholdNo == 1 || thresholdNo == 2) {
					bthEnabled = true;
				}
			} else {
				// Other devices encode the sensor in thresholdNo: 0-2 select sensor 0 and 3-5
				// sensor 1. Within each triple the first value means A only, the second B only and
				// the third both; for example, 4 gives sensor 1 with only B.
				thresholdNo = (byte)Intent.GetIntExtra("thresholdNo", 0);

				if (thresholdNo >= 0 && thresholdNo <= 2) {
					sensorNo = 0;
				} else {
					sensorNo = 1;
				}

				if (thresholdNo == 0 || thresholdNo == 2 || thresholdNo == 3 || thresholdNo == 5) {
					athEnabled = true;
				}

				if (thresholdNo == 1 || thresholdNo == 2 || thresholdNo == 4 || thresholdNo == 5) {
					bthEnabled = true;
				}
			}

			noOfDecimalPlaces = (byte)Intent.GetIntExtra("noOfDecimalPlaces", 0);

			SetContentView(Resource.Layout.humidity_thresholds);

			// Container that the threshold columns are added to once the thresholds arrive.
			mainLayout = FindViewById<LinearLayout>(Resource.Id.main_layout);
		}

		/// <summary>
		/// Titles the window with the sensor's stored name, falling back to the humidity string.
		/// Neo64 takes the sensorNo-th entry of the site's sensors of type 3, the same type code
		/// used for thresholds; other devices look up the wireless sensor by number.
		/// </summary>
		public override void OnAttachedToWindow() {
			base.OnAttachedToWindow();

			if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64) {
				var sensor = Database.Instance.GetSiteSensors(this.siteId, 3).ToList()[this.sensorNo];
				if (sensor != null && sensor.Name != null) {
					Window.SetTitle(sensor.Name);
				} else {
					Window.SetTitle(GetString(Resource.String.humidity));
				}
			} else {
				WirelessSensor sensor = Database.Instance.GetSiteWirelessSensor(siteId, sensorNo);
				if (sensor != null && !string.IsNullOrEmpty(sensor.Name)) {
					Window.SetTitle(sensor.Name);
				} else {
					Window.SetTitle(GetString(Resource.String.humidity));
				}
			}
		}

		/// <summary>
		/// Builds the column for threshold idx (0 = A, 1 = B): a heading, a mode text, an up arrow,
		/// the picker and a down arrow. The views are stored in the arrays so the properties and
		/// the save code can reach them. Each index is built at most once, because both callers are
		/// guarded by isBuilded.
		/// </summary>
		private LinearLayout CreateThresholdView(int idx, int width) {
			thLayout[idx] = new LinearLayout(this);
			thLayout[idx].Orientation = Orientation.Vertical;
			thLayout[idx].LayoutParameters = new ViewGroup.LayoutParams(width, ViewGroup.LayoutParams.WrapContent);
			thLayout[idx].SetPadding(0, Util.DpiToPixels(this, 20), 0, 0);
			thLayout[idx].SetGravity(GravityFlags.CenterHorizontal);

			// NumberPicker
			thPicker[idx] = new NumberPicker(this);
			thPicker[idx].LayoutParameters = new ViewGroup.LayoutParams(Util.DpiToPixels(this, 100), ViewGroup.LayoutParams.WrapContent);
			thPicker[idx].SetGravity(GravityFlags.Center);

			thPicker[idx].MinValue = 0;
			// The picker works on indexes 0..(100-0)/5 = 0..20, and the loop adds one label per
			// index, "0 %" to "100 %", shown in place of the raw numbers.
			thPicker[idx].MaxValue = (HumidityMaxValue - HumidityMinValue) / 5;

			List<string> lthPicker = new List<string>();
			for (float num = HumidityMinValue; num <= HumidityMaxValue; num += 5) {
				lthPicker.Add(num + " %");
			}
			thPicker[idx].SetDisplayedValues(lthPicker.ToArray());

			// upImageView
			thUp[idx] = new ImageView(this);
			thUp[idx].LayoutParameters = new ViewGroup.LayoutParams(Util.DpiToPixels(this, 65), Util.DpiToPixels(this, 65));
			thUp[idx].SetPadding(Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5));
			thUp[idx].SetBackgroundResource(Resource.Drawable.threshold_up);
			// Touch down plays a click and shows the pressed image; the +5 % step is applied on
			// release, through the property, so it goes through the picker index.
			thUp[idx].Touch += delegate (object sender, View.TouchEventArgs args) {
				switch (args.Event.Action) {
				case MotionEventActions.Down:
					thUp[idx].PlaySoundEffect(SoundEffects.Click);
					thUp[idx].SetBackgroundResource(Resource.Drawable.threshold_up_pressed);
					break;

				case MotionEventActions.Up:
					thUp[idx].SetBackgroundResource(Resource.Drawable.threshold_up);
					if (idx == 0) {
						ThaValue += 5;
					} else {
						ThbValue += 5;
					}
					break;
				}
			};

			// downImageView
			thDown[idx] = new ImageView(this);
			thDown[idx].LayoutParameters = new ViewGroup.LayoutParams(Util.DpiToPixels(this, 65), Util.DpiToPixels(this, 65));
			thDown[idx].SetPadding(Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5), Util.DpiToPixels(this, 5));
			thDown[idx].SetBackgroundResource(Resource.Drawable.threshold_down);
			// Mirror of the up arrow: on release it lowers the threshold by 5 % through the same
			// property.
			thDown[idx].Touch += delegate (object sender, View.TouchEventArgs args) {
				switch (args.Event.Action) {
				case MotionEventActions.Down:
					thDown[idx].PlaySoundEffect(SoundEffects.Click);
					thDown[idx].SetBackgroundResource(Resource.Drawable.threshold_down_pressed);
					break;

				case MotionEventActions.Up:
					thDown[idx].SetBackgroundResource(Resource.Drawable.threshold_down);
					if (idx == 0) {
						ThaValue -= 5;
					} else {
						ThbValue -= 5;
					}
					break;
				}
			};

			// sensorNumberView
			var thUnit = new TextView(this);
			thUnit.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			// Heading with "A" or "B" filled into the sensor_number format string.
			thUnit.Text = string.Format(GetString(Resource.String.sensor_number), idx == 0 ? "A" : "B");
			thUnit.TextSize = 20;
			thUnit.SetPadding(0, 0, 0, 20);
			thUnit.SetTextColor(Color.DarkOrange);

			// thMode
			thMode[idx] = new TextView(this);
			thMode[idx].LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			// Left empty here; it is filled with the cold or heat mode text once the thresholds
			// load.
			thMode[idx].Text = "";
			thMode[idx].TextSize = 16;
			thMode[idx].SetPadding(0, 0, 0, 50);

			thLayout[idx].AddView(thUnit);
			thLayout[idx].AddView(thMode[idx]);

			thLayout[idx].AddView(thUp[idx]);
			thLayout[idx].AddView(thPicker[idx]);
			thLayout[idx].AddView(thDown[idx]);

			return thLayout[idx];
		}

		/// <summary>
		/// Requests the current thresholds every time the activity starts: Neo64 by GetThreshold
		/// for type 3 and this sensor, others by a "hardware" virtual SMS. The handlers for the
		/// replies are OnStatus and OnMessage. Errors are only logged.
		/// </summary>
		protected override void OnStart() {
			base.OnStart();

			try {
				if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64) {
					Con.GetThreshold(3, sensorNo);
				} else {
					Con.SmsVirtual("hardware", Con.LastStatus.DeviceLang, Con.Site.Code);
				}
			} catch (Exception ex) {
				Database.Instance.SaveLogItem(new LogItem() { Place = "HumidityThresholdsActivity.OnStart", Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message });
			}
		}

		/// <summary>
		/// Clears the live reading and replays the last cached status, so a value appears without
		/// waiting for the next update.
		/// </summary>
		protected override void OnResume() {
			base.OnResume();

			TextView humidityValueView = FindViewById<TextView>(Resource.Id.humidity_value);

			humidityValueView.SetTextColor(Color.Green);
			humidityValueView.Text = "";

			if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64) {
				if (Con != null && Con.LastExtStatus != null) {
					OnExtStatus(null, Con.LastExtStatus);
				}
			} else {
				if (Con != null && Con.LastStatus != null) {
					OnStatus(null, Con.LastStatus);
				}
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu) {
			MenuInflater.Inflate(Resource.Menu.humidity_thresholds_menu, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		/// <summary>
		/// Home closes the screen; Save sends the changed thresholds and always reports the item as
		/// handled, even when sending throws and only a log entry is written.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item) {
			switch (item.ItemId) {
			case Android.Resource.Id.Home:
				Finish();
				return true;

			case Resource.Id.menu_save:
				try {
					if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64) {
						// yeni cihazlara gonder
						tryChangeTha = 0;
						tryChangeThb = 0;

						var sb = new System.Text.StringBuilder();
						// A is sent only when its picker index differs from the index of the
						// loaded value. sb collects the changed names, for example "A, B", for the
						// timeout message.
						if (thPicker[0] != null && thPicker[0].Value != (int)((loadedThaValue - HumidityMinValue) / 5)) {
							tryChangeTha = 2; // gonder
							sb.Append("A");
						}

						if (thPicker[1] != null && thPicker[1].Value != (int)((loadedThbValue - HumidityMinValue) / 5)) {
							tryChangeThb = 2; // gonder
							if (sb.Length == 0) {
								sb.Append("B");
							} else {
								sb.Append(", B");
							}
						}

						if (tryChangeTha == 2 || tryChangeThb == 2) {
							// One command carries both thresholds, so an unchanged one is sent
							// with its loaded value.
							Con.SetThreshold(3, sensorNo, tryChangeTha == 2 ? ThaValue : loadedThaValue, tryChangeThb == 2 ? ThbValue : loadedThbValue);
							tryChangeTha = 1;
							tryChangeThb = 1;  // gonderildi ve saveStatus bekleniyor
							progressDialog = ProgressDialog.Show(this, Title, GetString(Resource.String.wait_message), true);
							// Polls every second until a reply moves either flag off 1. After 10
							// s, if the activity is still created and in front, it shows the
							// timeout dialog and sets both flags to -1, which ends the loop;
							// otherwise it keeps polling.
							new System.Threading.Thread(async delegate () {
								DateTime start = DateTime.Now;
								while (tryChangeTha == 1 && tryChangeThb == 1) {
									if (DateTime.Now > start.AddSeconds(10) && Created && InFront) {
										RunOnUiThread(delegate () {
											new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok), delegate (object sender, DialogClickEventArgs args) {
												Finish();
											}).SetMessage(string.Format(GetString(Resource.String.threshold_save_timeout), sb.ToString())).SetTitle(Title).Show();
										});
										tryChangeTha = -1;
										tryChangeThb = -1;
									}
									await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(1));
								}
							}).Start();
						}
					} else {
						// eski cihazlara gonder
						tryChangeTha = 0;
						tryChangeThb = 0;

						// Old devices take one threshold per command. When both changed, A goes
						// first and B stays at 2 until A's confirmation arrives in OnMessage,
						// which then sends B.
						if (thPicker[0] != null && thPicker[0].Value != (int)((loadedThaValue - HumidityMinValue) / 5)) {
							tryChangeTha = 2; // gonder
						}

						if (thPicker[1] != null && thPicker[1].Value != (int)((loadedThbValue - HumidityMinValue) / 5)) {
							tryChangeThb = 2; // gonder
						}

						if (tryChangeTha == 2) {
							tryChangeTha = 1; // gonderildi ve saveStatus bekleniyor
							progressDialog = ProgressDialog.Show(this, Title, GetString(Resource.String.wait_message), true);
							// The sensor is sent one-based (sensorNo + 1) and the value with a
							// period as decimal separator whatever the culture. Values are
							// multiples of 5, so this is normally a whole number such as "45".
							Con.SmsVirtual("androidhuma", Con.LastStatus.DeviceLang, Con.Site.Code, sensorNo + 1, ThaValue.ToString().Replace(',', '.'));

							// Same 10 s timeout polling as the Neo64 path, watching only A.
							new System.Threading.Thread(async delegate () {
								DateTime start = DateTime.Now;
								while (tryChangeTha == 1) {
									if (DateTime.Now > start.AddSeconds(10) && Created && InFront) {
										RunOnUiThread(delegate () {
											new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok), delegate (object sender, DialogClickEventArgs args) {
												Finish();
											}).SetMessage(string.Format(GetString(Resource.String.threshold_save_timeout), "A")).SetTitle(Title).Show();
										});
										tryChangeTha = -1;
									}
									await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(1));
								}
							}).Start();
						} else if (tryChangeThb == 2) {
							// eski cihazlarda alarm secenegi yok ama tryChangeThb degistirilmis
							tryChangeThb = 1; // gonderildi ve saveStatus bekleniyor
							progressDialog = ProgressDialog.Show(this, Title, GetString(Resource.String.wait_message), true);
							// B is sent here only when A was left unchanged.
							Con.SmsVirtual("androidhumb", Con.LastStatus.DeviceLang, Con.Site.Code, sensorNo + 1, ThbValue.ToString().Replace(',', '.'));

							new System.Threading.Thread(async delegate () {
								DateTime start = DateTime.Now;
								while (tryChangeThb == 1) {
									if (DateTime.Now > start.AddSeconds(10) && Created && InFront) {
										RunOnUiThread(delegate () {
											new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok), delegate (object sender, DialogClickEventArgs args) {
												Finish();
											}).SetMessage(string.Format(GetString(Resource.String.threshold_save_timeout), "B")).SetTitle(Title).Show();
										});
										tryChangeThb = -1;
									}
									await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(1));
								}
							}).Start();
						}
					}
				} catch (Exception ex) {
					Database.Instance.SaveLogItem(new LogItem() { Place = "HumidityThresholdsActivity.ThresholdSave", Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message });
				}
				return true;

			default:
				return base.OnOptionsItemSelected(item);
			}
		}

		/// <summary>
		/// Neo64 live reading: the value of the sensorNo-th humidity sensor, formatted with
		/// noOfDecimalPlaces; with 1 place, 45.26 becomes "45.3 %".
		/// </summary>
		public override void OnExtStatus(Site site, NeoModelExt model) {
			base.OnExtStatus(site, model);

			RunOnUiThread(delegate () {
				if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64) {
					FindViewById<TextView>(Resource.Id.humidity_value).Text = string.Format("{0:N" + noOfDecimalPlaces + "} %", model.HumiditySensors[sensorNo].Value);
				}
			});

		}

		/// <summary>
		/// Runs on the UI thread. For Neo64 only threshold messages about type 3 and this sensorNo
		/// count: the info message builds the views on its first arrival, and the save status
		/// message confirms a save. For other devices only the live wired reading is updated here.
		/// </summary>
		public override void OnStatus(Site site, NeoModel model) {
			base.OnStatus(site, model);

			RunOnUiThread(delegate () {
				if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64) {
					if (model.Reason == NeoModelExt.SiteReasons.NeoThrInfoMessage && model.Thresholds != null && model.Thresholds.SensorType == 3 && model.Thresholds.SensorNo == sensorNo) {

						if (!isBuilded) {
							isBuilded = true;
							// Mode 2 hides a threshold, and one not selected by the intent is
							// forced to 2. If both are shown they split the display width in half;
							// a single one takes the full width. If neither is shown, a message
							// closes the screen.
							int newModea = model.Thresholds.Modea, newModeb = model.Thresholds.Modeb;

							if (!athEnabled) {
								newModea = 2;
							}

							if (!bthEnabled) {
								newModeb = 2;
							}

							if (newModea != 2 && newModeb != 2) {
								int width = Util.DisplayWidth(this);

								LinearLayout thOrientation = new LinearLayout(this);
								thOrientation.Orientation = Orientation.Horizontal;
								thOrientation.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
								thOrientation.SetGravity(GravityFlags.CenterHorizontal);

								thOrientation.AddView(CreateThresholdView(0, width / 2));
								thOrientation.AddView(CreateThresholdView(1, width / 2));

								mainLayout.AddView(thOrientation);

								ThaValue = model.Thresholds.Tha;
								loadedThaValue = model.Thresholds.Tha;
								// Mode 0 shows the cold text; any other shown mode shows the heat
								// text.
								thMode[0].Text = newModea == 0 ? GetString(Resource.String.treshold_mode_cold) : GetString(Resource.String.treshold_mode_heat);

								ThbValue = model.Thresholds.Thb;
								loadedThbValue = model.Thresholds.Thb;
								thMode[1].Text = newModeb == 0 ? GetString(Resource.String.treshold_mode_cold) : GetString(Resource.String.treshold_mode_heat);
							} else if (newModea != 2 && newModeb == 2) {
								mainLayout.AddView(CreateThresholdView(0, ViewGroup.LayoutParams.MatchParent));

								ThaValue = model.Thresholds.Tha;
								loadedThaValue = model.Thresholds.Tha;
								thMode[0].Text = newModea == 0 ? GetString(Resource.String.treshold_mode_cold) : GetString(Resource.String.treshold_mode_heat);

								// The hidden B threshold's value is still loaded. With no picker
								// the setter does nothing, but loadedThbValue keeps the device
								// value so a Neo64 save can send it back unchanged.
								ThbValue = model.Thresholds.Thb;
								loadedThbValue = model.Thresholds.Thb;
							} else if (newModea == 2 && newModeb != 2) {
								mainLayout.AddView(CreateThresholdView(1, ViewGroup.LayoutParams.MatchParent));

								ThbValue = model.Thresholds.Thb;
								loadedThbValue = model.Thresholds.Thb;
								thMode[1].Text = newModeb == 0 ? GetString(Resource.String.treshold_mode_cold) : GetString(Resource.String.treshold_mode_heat);

								// Same as above for a hidden A threshold, whose loaded value is
								// reused by SetThreshold.
								ThaValue = model.Thresholds.Tha;
								loadedThaValue = model.Thresholds.Tha;
							} else {
								new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok), delegate (object s, DialogClickEventArgs a) {
									Finish();
								}).SetMessage(GetString(Resource.String.threshold_no_enabled_mode)).SetTitle(GetString(Resource.String.humidity)).Show();
							}
						}
					} else if (model.Reason == NeoModelExt.SiteReasons.NeoThrSaveStatusMessage && model.Thresholds != null && model.Thresholds.SensorType == 3 && model.Thresholds.SensorNo == sensorNo) {
						// Checks the result for every shown picker, not only the changed ones, and
						// the first failure shows an error that closes the screen. On success the
						// loaded values take the picker values, so a later save sends only new
						// changes. Setting the flags to 0 also ends the timeout loop.
						if (progressDialog != null && progressDialog.IsShowing) {
							progressDialog.Dismiss();
						}

						if (thPicker[0] != null) {
							if (model.Thresholds.ChangeASuccess) {
								tryChangeTha = 0;
								loadedThaValue = ThaValue;
							} else {
								tryChangeTha = -1;
								new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok), delegate (object sender, DialogClickEventArgs args) {
									Finish();
								}).SetMessage(string.Format(GetString(Resource.String.threshold_save_failed), "A")).SetTitle(Title).Show();
								return;
							}
						}

						if (thPicker[1] != null) {
							if (model.Thresholds.ChangeBSuccess) {
								tryChangeThb = 0;
								loadedThbValue = ThbValue;
							} else {
								tryChangeThb = -1;
								new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok), delegate (object sender, DialogClickEventArgs args) {
									Finish();
								}).SetMessage(string.Format(GetString(Resource.String.threshold_save_failed), "B")).SetTitle(Title).Show();
								return;
							}
						}

						// The success dialog only dismisses itself and leaves the screen open for
						// further edits.
						new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok), delegate (object sender, DialogClickEventArgs args) {
						}).SetMessage(GetString(Resource.String.threshold_save_ok)).SetTitle(Title).Show();
					}
				} else {
					// Non-Neo64 live reading, taken from the wired humidity sensor at sensorNo.
					FindViewById<TextView>(Resource.Id.humidity_value).Text = string.Format("{0:N" + noOfDecimalPlaces + "} %", model.WiredHumSensors[sensorNo].Humidity);
				}
			});
		}

		/// <summary>
		/// Closes this screen whenever the base reports the site as closed.
		/// </summary>
		protected override void OnClosed(Site site, int reason) {
			base.OnClosed(site, reason);

			Finish();
		}

		/// <summary>
		/// Old-device replies: virtual messages starting with "*" are parsed as a HardwareModel
		/// holding the modes and thresholds of both sensors. Any other virtual text is shown as a
		/// toast.
		/// </summary>
		protected override void OnMessage(Site site, Message message) {
			base.OnMessage(site, message);

			RunOnUiThread(delegate () {
				if (Con.RemoteDeviceType != SiteConnection.RemoteDeviceTypes.Neo64) {
					if (message.Type == Message.Types.Virtual) {
						if (message.Text.StartsWith("*")) {
							HardwareModel hm = new HardwareModel(message.Text);
							if (!isBuilded) {
								isBuilded = true;
								// Takes the Hum0 fields for sensor 0 and the Hum1 fields
								// otherwise; the layout choice then follows the same rules as the
								// Neo64 build.
								int newModea = sensorNo == 0 ? hm.Hum0AMode : hm.Hum1AMode, newModeb = sensorNo == 0 ? hm.Hum0BMode : hm.Hum1BMode;

								if (!athEnabled) {
									newModea = 2;
								}

								if (!bthEnabled) {
									newModeb = 2;
								}

								if (newModea != 2 && newModeb != 2) {
									int width = Util.DisplayWidth(this);

									LinearLayout thOrientation = new LinearLayout(this);
									thOrientation.Orientation = Orientation.Horizontal;
									thOrientation.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
									thOrientation.SetGravity(GravityFlags.CenterHorizontal);

									thOrientation.AddView(CreateThresholdView(0, width / 2));
									thOrientation.AddView(CreateThresholdView(1, width / 2));

									mainLayout.AddView(thOrientation);

									ThaValue = sensorNo == 0 ? hm.Hum0A : hm.Hum1A;
									loadedThaValue = sensorNo == 0 ? hm.Hum0A : hm.Hum1A;
									thMode[0].Text = newModea == 0 ? GetString(Resource.String.treshold_mode_cold) : GetString(Resource.String.treshold_mode_heat);

									ThbValue = sensorNo == 0 ? hm.Hum0B : hm.Hum1B;
									loadedThbValue = sensorNo == 0 ? hm.Hum0B : hm.Hum1B;
									thMode[1].Text = newModeb == 0 ? GetString(Resource.String.treshold_mode_cold) : GetString(Resource.String.treshold_mode_heat);
								} else if (newModea != 2 && newModeb == 2) {
									mainLayout.AddView(CreateThresholdView(0, ViewGroup.LayoutParams.MatchParent));

									ThaValue = sensorNo == 0 ? hm.Hum0A : hm.Hum1A;
									loadedThaValue = sensorNo == 0 ? hm.Hum0A : hm.Hum1A;
									thMode[0].Text = newModea == 0 ? GetString(Resource.String.treshold_mode_cold) : GetString(Resource.String.treshold_mode_heat);
								} else if (newModea == 2 && newModeb != 2) {
									mainLayout.AddView(CreateThresholdView(1, ViewGroup.LayoutParams.MatchParent));

									ThbValue = sensorNo == 0 ? hm.Hum0B : hm.Hum1B;
									loadedThbValue = sensorNo == 0 ? hm.Hum0B : hm.Hum1B;
									thMode[1].Text = newModeb == 0 ? GetString(Resource.String.treshold_mode_cold) : GetString(Resource.String.treshold_mode_heat);
								} else {
									new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok), delegate (object s, DialogClickEventArgs a) {
										Finish();
									}).SetMessage(GetString(Resource.String.threshold_no_enabled_mode)).SetTitle(GetString(Resource.String.humidity)).Show();
								}
							} else {
								// After the build, each "*" message is taken as a save reply. Any
								// failure to dismiss the progress dialog is ignored.
								if (progressDialog != null && progressDialog.IsShowing) {
									try {
										progressDialog.Dismiss();
									} catch {
									}
								}

								// Records that at least one pending save was confirmed, so the
								// success dialog is shown.
								bool tryChange = false;

								if (thPicker[0] != null) {
									// An idle threshold simply takes the device's current value.
									if (tryChangeTha == 0) {
										ThaValue = sensorNo == 0 ? hm.Hum0A : hm.Hum1A;
										loadedThaValue = sensorNo == 0 ? hm.Hum0A : hm.Hum1A;
									} else if (tryChangeTha == 1) {
										// A save counts as confirmed when the device now reports a
										// value different from the one loaded before saving. For
										// example, loaded 40, sent 45 and reply 45 is a success,
										// and 45 becomes the loaded value. A reply still at 40 is
										// a failure that closes the screen.
										byte newTha = sensorNo == 0 ? hm.Hum0A : hm.Hum1A;
										if (loadedThaValue != newTha) {
											tryChangeTha = 0;
											ThaValue = sensorNo == 0 ? hm.Hum0A : hm.Hum1A;
											loadedThaValue = sensorNo == 0 ? hm.Hum0A : hm.Hum1A;

											tryChange = true;
										} else {
											tryChangeTha = -1;
											new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok), delegate (object sender, DialogClickEventArgs args) {
												Finish();
											}).SetMessage(string.Format(GetString(Resource.String.threshold_save_failed), "A")).SetTitle(Title).Show();
											return;
										}
									}
								} 
								
								if (thPicker[1] != null) {
									if (tryChangeThb == 0) {
										ThbValue = sensorNo == 0 ? hm.Hum0B : hm.Hum1B;
										loadedThbValue = sensorNo == 0 ? hm.Hum0B : hm.Hum1B;
									} else if (tryChangeThb == 1) {
										byte newThb = sensorNo == 0 ? hm.Hum0B : hm.Hum1B;
										if (loadedThbValue != newThb) {
											tryChangeThb = 0;
											ThbValue = sensorNo == 0 ? hm.Hum0B : hm.Hum1B;
											loadedThbValue = sensorNo == 0 ? hm.Hum0B : hm.Hum1B;
											tryChange = true;
										} else {
											tryChangeThb = -1;
											new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok), delegate (object sender, DialogClickEventArgs args) {
												Finish();
											}).SetMessage(string.Format(GetString(Resource.String.threshold_save_failed), "B")).SetTitle(Title).Show();
											return;
										}
									} else if(tryChangeThb == 2) {
										// eski cihazlarda sadece bunun set edilmesi gerekiyor (alarm secenegi yok)
										tryChangeThb = 1; // gonderildi ve saveStatus bekleniyor
										// B was held back while A was sent. Now that A is
										// confirmed, B is sent, and the return keeps the success
										// dialog back until B's own confirmation.
										progressDialog = ProgressDialog.Show(this, Title, GetString(Resource.String.wait_message), true);
										try {
											Con.SmsVirtual("androidhumb", Con.LastStatus.DeviceLang, Con.Site.Code, sensorNo + 1, ThbValue.ToString().Replace(',', '.'));
										} catch (Exception ex) {
											Database.Instance.SaveLogItem(new LogItem() { Place = "HumidityThresholdsActivity.AndroidHumB.Save", Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message });
										}
										
										// Unlike the polling loops, this waits once for 10 s, then
										// shows the timeout only if B is still awaiting a reply
										// and the screen is in front.
										new System.Threading.Thread(async delegate () {
											await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(10));
											if (tryChangeThb == 1 && Created && InFront) {
												RunOnUiThread(delegate () {
													new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok), delegate (object sender, DialogClickEventArgs args) {
														Finish();
													}).SetMessage(string.Format(GetString(Resource.String.threshold_save_timeout), "B")).SetTitle(Title).Show();
												});
											}
										}).Start();
										return;
									}
								}

								// Shown once after all pending confirmations succeed; the screen
								// stays open.
								if (tryChange) {
									new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok), delegate (object sender, DialogClickEventArgs args) {
								}).SetMessage(GetString(Resource.String.threshold_save_ok)).SetTitle(Title).Show();
								}
							}
						}  else {
							// Virtual texts without the "*" prefix are only displayed.
							Toast.MakeText(this, message.Text, ToastLength.Short).Show();
						}
					}
				}
			});
		}
	}
}
