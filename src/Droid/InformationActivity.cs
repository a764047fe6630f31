/*
 * Shows a read-only information screen for one site, filled in two stages. OnCreate reads the site
 * id from the launching intent and, when the id is positive, loads sensor names and the first
 * analog input from the local database once. Each status passed to OnStatus then rewrites the live
 * values on the UI thread: connection path, licence, module time, firmware, supply, trouble flags,
 * temperatures, humidity and remote-service type. The remote device type read from NeoActivity.Con
 * decides which names are loaded and whether the temperature and humidity rows are shown at all.
 * Closing the connection or pressing the up arrow finishes the activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Views;
using DraviNor.Model.Beans;
using DraviNor.Model;
using Android.OS;
using Android.Widget;
using Android.Graphics;

namespace DraviNor.Droid
{
    /// <summary>
    /// SensorPortrait allows both portrait directions as the device turns, but never landscape.
    /// </summary>
    [Activity(Label = "@string/information_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = ScreenOrientation.SensorPortrait)]
    public class InformationActivity : NeoActivity
    {
        #region Private Members

        /// <summary>
        /// Site whose data is shown. It stays 0 when the intent carries no siteId, and then nothing
        /// is loaded from the database.
        /// </summary>
        private int siteId;
        /// <summary>
        /// First analog input of the site, loaded once in OnCreate. OnStatus uses only its Name, as
        /// the zone description, and leaves that label alone while this is null.
        /// </summary>
        private DraviNor.Model.Beans.AnalogInput analogInput;

        #endregion

        #region Public Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            // Shows the up arrow. A tap on it reaches OnOptionsItemSelected as
            // Android.Resource.Id.Home.
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            this.siteId = this.Intent.GetIntExtra("siteId", 0);
                        
            // The layout must be set before any FindViewById below, or the lookups find no views.
            SetContentView(Resource.Layout.activity_site_information);

            // An id of 0 or below skips every database read, which leaves the layout's default
            // labels in place and analogInput null.
            if (this.siteId > 0)
            {
                // Sensor names are loaded only for non-Neo64 devices. On Neo64, OnStatus hides
                // these rows anyway.
                if (NeoActivity.Con.RemoteDeviceType != SiteConnection.RemoteDeviceTypes.Neo64)
                {
                    // Only the first two temperature sensors are used, in the order the database
                    // returns them. Index 0 names textView3 and index 1 names textView7, so with a
                    // single sensor only the first label changes.
                    List<Sensor> sensors = DraviNor.Model.Database.Instance.GetSiteSensors(siteId, (byte)Sensor.Types.Temperature).ToList();
                    if (sensors != null && sensors.Count > 0)
                    {
                        FindViewById<TextView>(Resource.Id.textView3).Text = sensors[0].Name;
                    }
                    if (sensors != null && sensors.Count > 1)
                    {
                        FindViewById<TextView>(Resource.Id.textView7).Text = sensors[1].Name;
                    }
                    // Wireless sensors follow the same pattern. Their names label the two rows
                    // whose status texts OnStatus later fills from the wired humidity readings of
                    // the status model.
                    List<DraviNor.Model.Beans.WirelessSensor> wirelessSensors = DraviNor.Model.Database.Instance.GetSiteWirelessSensors(siteId).ToList();
                    if (wirelessSensors != null && wirelessSensors.Count > 0)
                    {
                        FindViewById<TextView>(Resource.Id.wireless_sensor0_textview).Text = wirelessSensors[0].Name;
                    }
                    if (wirelessSensors != null && wirelessSensors.Count > 1)
                    {
                        FindViewById<TextView>(Resource.Id.wireless_sensor1_textview).Text = wirelessSensors[1].Name;
                    }
                }
                // Analog input number 0 is fetched for every positive site id, Neo64 devices
                // included.
                this.analogInput = DraviNor.Model.Database.Instance.GetSiteAnalogInput(siteId, 0);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The up arrow only closes this screen. Every other item goes to the base handler.
                case global::Android.Resource.Id.Home:
                    {
                        this.Finish();
                        return true;
                    }
                default:
                    {
                        return base.OnOptionsItemSelected(item);
                    }
            }
        }

        /// <summary>
        /// Any close of the site connection also closes this screen, after the base class has
        /// handled the close.
        /// </summary>
        protected override void OnClosed(DraviNor.Model.Site site, int reason)
        {
            base.OnClosed(site, reason);
            this.Finish();
        }

        #endregion

        #region Base Class Methods

        /// <summary>
        /// Runs for each status. The base class goes first, then all view updates are posted
        /// through RunOnUiThread, so this call may come from any thread.
        /// </summary>
        public override void OnStatus(DraviNor.Model.Site site, DraviNor.Model.NeoModel model)
        {
            base.OnStatus(site, model);
            this.RunOnUiThread(() =>
            {
                // Device type and last configuration are read once per update, inside the posted
                // action, so they reflect the moment the action runs rather than the moment the
                // status arrived.
                var neo64 = NeoActivity.Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
                var lastConfig = SiteConnection.Instance.LastConfig;
                
                if (this.analogInput != null)
                {
                    this.FindViewById<TextView>(Resource.Id.textViewZoneDescription).Text = this.analogInput.Name;
                }
                // Index 0 of the status's analog inputs is read without a check, so every status
                // must carry at least one.
                this.FindViewById<TextView>(Resource.Id.textViewZone).Text = model.AnalogInputs[0].ValueAndUnit;

                this.FindViewById<TextView>(Resource.Id.textNameValue).Text = site.Name;
                this.FindViewById<TextView>(Resource.Id.textUdpIdValue).Text = Util.GetDeviceId();
                // The checks run in priority order: the bridge wins over local port 1, and the
                // default network text appears only when neither flag is set.
                if (model.UsingBridge)
                {
                    this.FindViewById<TextView>(Resource.Id.textCommunicationValue).Text = "EllelioBridge";
                }
                else if (model.UsingLocalPort1)
                {
                    this.FindViewById<TextView>(Resource.Id.textCommunicationValue).Text = this.GetString(Resource.String.local_connection);
                }
                else
                {
                    this.FindViewById<TextView>(Resource.Id.textCommunicationValue).Text = this.GetString(Resource.String.default_network);
                }

                if (NeoActivity.Con.IsNeoLicence)
                {
                    string licenseString;
                    // Known licence types map to a description string. Any other type shows just
                    // its number, followed by an empty description.
                    switch(NeoActivity.Con.LicenseType)
                    {
                        case 0:
                            licenseString = this.GetString(Resource.String.no_license);
                            break;
                        case 1:
                            licenseString = this.GetString(Resource.String.no_emergency_services_assignment);
                            break;
                        case 2:
                            licenseString = this.GetString(Resource.String.no_power_supply_monitoring);
                            break;
                        case 8:
                            licenseString = this.GetString(Resource.String.only_vt);
                            break;
                        case 9:
                            licenseString = this.GetString(Resource.String.neo_alarms_only);
                            break;
                        case 20:
                            licenseString = this.GetString(Resource.String.no_btf);
                            break;
                        default:
                            licenseString = "";
                            break;
                    }

                    string licenseIdString = NeoActivity.Con.LicenseId;
                    // Ids longer than 20 characters are cut to their first and last 10 characters
                    // joined by "...". A 24-character id becomes 23 characters, while an id of 20
                    // characters or fewer is shown whole.
                    if (licenseIdString.Length > 20)
                    {
                        licenseIdString = licenseIdString.Substring(0, 10) + "..." + licenseIdString.Substring(licenseIdString.Length - 10, 10);
                    }

                    // The text has three lines: "type - description", then the licence time in its
                    // default ToString form, then the possibly shortened id. For example, type 1
                    // gives "1 - " followed by the no_emergency_services_assignment text.
                    this.FindViewById<TextView>(Resource.Id.textLicenceValue).Text = NeoActivity.Con.LicenseType.ToString() + " - " + licenseString + "\n" + NeoActivity.Con.LicenseTime.ToString() + "\n" + licenseIdString;
                }
                else
                {
                    this.FindViewById<TextView>(Resource.Id.textLicenceValue).Text = this.GetString(Resource.String.no_license);
                }
                // The site name turns green on every status received.
                this.FindViewById<TextView>(Resource.Id.textNameValue).SetTextColor(Android.Graphics.Color.Green);

                this.FindViewById<TextView>(Resource.Id.TextMiscModuleTime).Text = model.ModuleTime.ToString("yyyy-MM-dd HH:mm");
                if (neo64)
                {
                    // Neo64 firmware comes from the last configuration, with sv counted in tenths:
                    // sv = 23 gives "v2.3". Without a configuration the field is emptied.
                    this.FindViewById<TextView>(Resource.Id.TextMainboardFw).Text = lastConfig != null ? string.Format("v{0:0.0}", (lastConfig.sv / 10.0f)) : ""; 
                }
                else
                {
                    // Other devices report their firmware text directly in the status model.
                    this.FindViewById<TextView>(Resource.Id.TextMainboardFw).Text = model.FirmwareVersion;
                }
                
                this.FindViewById<TextView>(Resource.Id.textModuleSupplyValue).Text = model.SupplyVoltage + " V";
                this.FindViewById<TextView>(Resource.Id.textMiscNrModulValue).Text = model.NetworkStatus.ToString();
                // When ModuleAcOk is set the text reads on in green; otherwise it reads off in
                // orange.
                this.FindViewById<TextView>(Resource.Id.textVoltageAndOkValue).Text = (model.ModuleAcOk) ? this.GetString(Resource.String.on) : this.GetString(Resource.String.off);
                this.FindViewById<TextView>(Resource.Id.textVoltageAndOkValue).SetTextColor((model.ModuleAcOk) ? Android.Graphics.Color.Green : Android.Graphics.Color.Orange);
                
                // Trouble is on as soon as any of the five bit fields has any bit set. All five
                // must be zero for off in green.
                bool anyErrors =
                    model.ModFailCodeBinary != 0 ||
                    model.DeviceNoConnectionsBinary != 0 || 
                    model.DeviceFailCodesBinary != 0 ||
                    model.DeviceTampersBinary != 0 ||
                    model.LowBatteriesBinary != 0;

                this.FindViewById<TextView>(Resource.Id.textTroubleValue).Text = anyErrors ? this.GetString(Resource.String.on) : this.GetString(Resource.String.off);
                this.FindViewById<TextView>(Resource.Id.textTroubleValue).SetTextColor(anyErrors ? Android.Graphics.Color.Orange : Android.Graphics.Color.Green);

                // Neo64 hides both temperature rows and both sensor rows, names and values alike.
                // The values below are therefore written only for other devices.
                if (neo64)
                {
                    this.FindViewById<TextView>(Resource.Id.textView3).Visibility = ViewStates.Gone;
                    this.FindViewById<TextView>(Resource.Id.textTemp0Value).Visibility = ViewStates.Gone;
                    this.FindViewById<TextView>(Resource.Id.textView7).Visibility = ViewStates.Gone;
                    this.FindViewById<TextView>(Resource.Id.textTemp1Value).Visibility = ViewStates.Gone;
                    this.FindViewById<TextView>(Resource.Id.wireless_sensor0_textview).Visibility = ViewStates.Gone;
                    this.FindViewById<TextView>(Resource.Id.wireless_sensor_status0_textview).Visibility = ViewStates.Gone;
                    this.FindViewById<TextView>(Resource.Id.wireless_sensor1_textview).Visibility = ViewStates.Gone;
                    this.FindViewById<TextView>(Resource.Id.wireless_sensor_status1_textview).Visibility = ViewStates.Gone;
                }
                else
                {
                    // Every temperature row is decided the same way. A missing list or entry, or
                    // any State other than 0 or 1, shows no_sensor in gray. State 1 shows error in
                    // orange. State 0 shows the reading.
                    if (model.TempSensors != null && model.TempSensors.Count > 0)
                    {
                        if (model.TempSensors[0].State == 0)
                        {
                            float temperature = model.TempSensors[0].Value;
                            // Readings of -273 or lower show connecting in dark orange. Higher
                            // values are printed with one decimal in the current culture, so 21.46
                            // becomes "21.5 °C" where the separator is a dot, coloured by
                            // Util.TemperatureColor.
                            if (temperature > -273)
                            {
                                this.FindViewById<TextView>(Resource.Id.textTemp0Value).Text = string.Format("{0:N1} °C", temperature);
                                this.FindViewById<TextView>(Resource.Id.textTemp0Value).SetTextColor(Util.TemperatureColor(temperature));
                            }
                            else
                            {
                                this.FindViewById<TextView>(Resource.Id.textTemp0Value).Text = this.GetString(Resource.String.connecting);
                                this.FindViewById<TextView>(Resource.Id.textTemp0Value).SetTextColor(Android.Graphics.Color.DarkOrange);
                            }
                        }
                        else if (model.TempSensors[0].State == 1)
                        {
                            this.FindViewById<TextView>(Resource.Id.textTemp0Value).Text = this.GetString(Resource.String.error);
                            this.FindViewById<TextView>(Resource.Id.textTemp0Value).SetTextColor(Android.Graphics.Color.Orange);
                        }
                        else
                        {
                            this.FindViewById<TextView>(Resource.Id.textTemp0Value).Text = this.GetString(Resource.String.no_sensor);
                            this.FindViewById<TextView>(Resource.Id.textTemp0Value).SetTextColor(Android.Graphics.Color.Gray);
                        }
                    }
                    else
                    {
                        this.FindViewById<TextView>(Resource.Id.textTemp0Value).Text = this.GetString(Resource.String.no_sensor);
                        this.FindViewById<TextView>(Resource.Id.textTemp0Value).SetTextColor(Android.Graphics.Color.Gray);
                    }

                    // The second temperature sensor follows the same rules as the first and writes
                    // to textTemp1Value.
                    if (model.TempSensors != null && model.TempSensors.Count > 1)
                    {
                        if (model.TempSensors[1].State == 0)
                        {
                            float temperature = model.TempSensors[1].Value;
                            if (temperature > -273)
                            {
                                this.FindViewById<TextView>(Resource.Id.textTemp1Value).Text = string.Format("{0:N1} °C", temperature);
                                this.FindViewById<TextView>(Resource.Id.textTemp1Value).SetTextColor(Util.TemperatureColor(temperature));
                            }
                            else
                            {
                                this.FindViewById<TextView>(Resource.Id.textTemp1Value).Text = this.GetString(Resource.String.connecting);
                                this.FindViewById<TextView>(Resource.Id.textTemp1Value).SetTextColor(Android.Graphics.Color.DarkOrange);
                            }
                        }
                        else if (model.TempSensors[1].State == 1)
                        {
                            this.FindViewById<TextView>(Resource.Id.textTemp1Value).Text = this.GetString(Resource.String.error);
                            this.FindViewById<TextView>(Resource.Id.textTemp1Value).SetTextColor(Android.Graphics.Color.Orange);
                        }
                        else
                        {
                            this.FindViewById<TextView>(Resource.Id.textTemp1Value).Text = this.GetString(Resource.String.no_sensor);
                            this.FindViewById<TextView>(Resource.Id.textTemp1Value).SetTextColor(Android.Graphics.Color.Gray);
                        }
                    }
                    else
                    {
                        this.FindViewById<TextView>(Resource.Id.textTemp1Value).Text = this.GetString(Resource.String.no_sensor);
                        this.FindViewById<TextView>(Resource.Id.textTemp1Value).SetTextColor(Android.Graphics.Color.Gray);
                    }
                    
                    // Wired humidity sensor 0 fills the status view of the first sensor row.
                    // Available and Connected shows HumidityStr in white. Available but not
                    // Connected shows connecting in gray. Unavailable or missing shows
                    // not_available in gray.
                    if (model.WiredHumSensors != null && model.WiredHumSensors.Count > 0)
                    {
                        if (model.WiredHumSensors[0].Available)
                        {
                            if (model.WiredHumSensors[0].Connected)
                            {
                                var humidity = model.WiredHumSensors[0].HumidityStr;
                                this.FindViewById<TextView>(Resource.Id.wireless_sensor_status0_textview).Text = humidity;
                                this.FindViewById<TextView>(Resource.Id.wireless_sensor_status0_textview).SetTextColor(Android.Graphics.Color.White);
                            }
                            else
                            {
                                this.FindViewById<TextView>(Resource.Id.wireless_sensor_status0_textview).Text = this.GetString(Resource.String.connecting);
                                this.FindViewById<TextView>(Resource.Id.wireless_sensor_status0_textview).SetTextColor(Android.Graphics.Color.Gray);
                            }
                        }
                        else
                        {
                            this.FindViewById<TextView>(Resource.Id.wireless_sensor_status0_textview).Text = this.GetString(Resource.String.not_available);
                            this.FindViewById<TextView>(Resource.Id.wireless_sensor_status0_textview).SetTextColor(Android.Graphics.Color.Gray);
                        }
                    }
                    else
                    {
                        this.FindViewById<TextView>(Resource.Id.wireless_sensor_status0_textview).Text = this.GetString(Resource.String.not_available);
                        this.FindViewById<TextView>(Resource.Id.wireless_sensor_status0_textview).SetTextColor(Android.Graphics.Color.Gray);
                    }

                    // The second humidity sensor follows the same rules and writes into the second
                    // row's status view.
                    if (model.WiredHumSensors != null && model.WiredHumSensors.Count > 1)
                    {
                        if (model.WiredHumSensors[1].Available)
                        {
                            if (model.WiredHumSensors[1].Connected)
                            {
                                var humidity = model.WiredHumSensors[1].HumidityStr;
                                this.FindViewById<TextView>(Resource.Id.wireless_sensor_status1_textview).Text = humidity;
                                this.FindViewById<TextView>(Resource.Id.wireless_sensor_status1_textview).SetTextColor(Android.Graphics.Color.White);
                            }
                            else
                            {
                                this.FindViewById<TextView>(Resource.Id.wireless_sensor_status1_textview).Text = this.GetString(Resource.String.connecting);
                                this.FindViewById<TextView>(Resource.Id.wireless_sensor_status1_textview).SetTextColor(Android.Graphics.Color.Gray);
                            }
                        }
                        else
                        {
                            this.FindViewById<TextView>(Resource.Id.wireless_sensor_status1_textview).Text = this.GetString(Resource.String.not_available);
                            this.FindViewById<TextView>(Resource.Id.wireless_sensor_status1_textview).SetTextColor(Android.Graphics.Color.Gray);
                        }
                    }
                    else
                    {
                        this.FindViewById<TextView>(Resource.Id.wireless_sensor_status1_textview).Text = this.GetString(Resource.String.not_available);
                        this.FindViewById<TextView>(Resource.Id.wireless_sensor_status1_textview).SetTextColor(Android.Graphics.Color.Gray);
                    }
                    
                }
                // If UsingRms is set but neither GPRS nor Wi-Fi is, the type text keeps whatever
                // the previous status or the layout put there.
                if (model.UsingRms)
                {
                    if (model.UsingRmsGprs)
                    {
                        this.FindViewById<TextView>(Resource.Id.textTYypeValue).Text = this.GetString(Resource.String.rms_gprs);
                    }
                    else if (model.UsingRmsWifi)
                    {
                        this.FindViewById<TextView>(Resource.Id.textTYypeValue).Text = this.GetString(Resource.String.rms_wifi);
                    }
                }
                else
                {
                    this.FindViewById<TextView>(Resource.Id.textTYypeValue).Text = this.GetString(Resource.String.not_connected);
                }
            });
        }
        
        #endregion
    }
}
