/*
 * Shows a particulate-matter reading as a menu button. The constructor builds a layout chosen by
 * the item's SensorMode. OnExtStatus turns the first PM2.5 or PM10 sensor of a status model into
 * text, a colour and a severity level. GetIcon and GetClickIcon then map that level to a drawable.
 * The level field is the state these steps share: OnExtStatus writes it on the UI thread and then
 * calls SetIcon so the button picks up the new image. Inside WidgetEditActivity the default sensor
 * icon is used and the reading is a fixed sample rather than live data.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;
using static Android.Views.View;

namespace DraviNor.Droid.Widgets
{
	public class PmWidget : ButtonWidget
	{
		/// <summary>
		/// Reading label; it is created only for SensorMode 0 and 2 outside WidgetEditActivity, so
		/// every use checks it for null.
		/// </summary>
		readonly TextView pm;

		/// <summary>
		/// Severity index: 0 to 4 rise with the reading and 5 marks a sensor in service or offline.
		/// Any value outside 0 to 4 makes the icon switches fall to their default drawable.
		/// </summary>
		int level = 0;

		public override string TypeName => this.Resources.GetString(Resource.String.menu_pm);

		/// <summary>
		/// Gap used to push the label below the icon in mode 2; for ImageSize 100 it is 10 px.
		/// </summary>
		protected int TextMargin => (int)(ImageSize * 0.1);

		/// <summary>
		/// Each row holds a normal drawable, a clicked drawable and the third named variant.
		/// </summary>
		public override (int, int, int)[] Icons => new (int normalIc, int clickIc, int nichtVeridburIc)[]
		{
			(Resource.Drawable.btn_stacija, Resource.Drawable.btn_stacija1, Resource.Drawable.btn_stacija2),
			(Resource.Drawable.pm_sensor_unknown, Resource.Drawable.pm_sensor_unknown_clicked, Resource.Drawable.pm_sensor_unknown_clicked)
		};

		public PmWidget(Context context, MenuItem item) : base(context, item)
		{
			// The editor preview gets only the centred default icon, with no label.
			if (Context is WidgetEditActivity)
			{
				FrameLayout.LayoutParams p = new FrameLayout.LayoutParams(ImageInnerSize, ImageInnerSize)
				{
					Gravity = GravityFlags.Center
				};

				ImageView icon = new ImageView(context)
				{
					LayoutParameters = p
				};
				icon.SetBackgroundResource(Resource.Drawable.pm_0_sensor);

				AddView(icon);
			}
			else if (item.SensorMode == 0)
			{
				// Mode 0 is text only: a full-width bold label centred in the frame.
				FrameLayout.LayoutParams p = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
				{
					Gravity = GravityFlags.Center
				};

				this.pm = new TextView(context)
				{
					LayoutParameters = p,
					Visibility = Android.Views.ViewStates.Visible,
					Text = "",
					TextSize = 20f
				};
				this.pm.SetTypeface(null, TypefaceStyle.Bold);
				this.pm.SetTextColor(Color.White);
				this.pm.SetMaxWidth(ImageSize - 20);
				this.pm.Gravity = GravityFlags.CenterHorizontal;
				this.AddView(this.pm);
			}
			else if (item.SensorMode == 1)
			{
				FrameLayout.LayoutParams p = new FrameLayout.LayoutParams(ImageInnerSize, ImageInnerSize)
				{
					Gravity = GravityFlags.Center
				};

				ImageView icon = new ImageView(context)
				{
					LayoutParameters = p
				};
				icon.SetBackgroundResource(Resource.Drawable.pm_0_sensor);

				AddView(icon);
			}
			else if (item.SensorMode == 2)  /* icon with text */
			{
				FrameLayout.LayoutParams p = new FrameLayout.LayoutParams(ImageInnerSize, ImageInnerSize);
				// Centres the icon horizontally and places its top half an ImageSize above the
				// vertical middle. For WidgetHeight 200 and ImageSize 100 the top margin is 50.
				p.SetMargins((item.WidgetWidth - ImageInnerSize) / 2, (item.WidgetHeight - ImageSize) / 2, 0, 0);

				ImageView icon = new ImageView(context)
				{
					LayoutParameters = p
				};
				icon.SetScaleType(ImageView.ScaleType.FitXy);
				icon.SetBackgroundResource(Resource.Drawable.pm_0_sensor);

				this.AddView(icon);

				p = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)(ImageSize * 0.35));
				// Starts the label just below the middle. With WidgetHeight 200 and TextMargin 10
				// it begins at 105, so it sits under the icon.
				p.SetMargins(0, (item.WidgetHeight + this.TextMargin) / 2, 0, 0);

				this.pm = new TextView(context)
				{
					LayoutParameters = p,
					Visibility = Android.Views.ViewStates.Visible,
					Text = "",
					TextSize = 12f
				};
				this.pm.SetTypeface(null, TypefaceStyle.Bold);
				this.pm.SetTextColor(Color.White);
				this.pm.SetMaxWidth(ImageSize - 20);
				this.pm.Gravity = GravityFlags.Center;
				this.AddView(this.pm);
			}
		}


		/// <summary>
		/// Shrinks or grows the label so its current text fits 60% of ImageSize in mode 2 or 75% in
		/// mode 0. Call it after every text change.
		/// </summary>
		public void SetTextSize()
		{
			if (pm != null && Item.SensorMode == 2)
			{
				pm.TextSize = (float)GetFitTextSize(paint, ImageSize * 0.6, pm.Text);
			}
			else if(pm != null && Item.SensorMode == 0)
			{
				pm.TextSize = (float)GetFitTextSize(paint, ImageSize * 0.75, pm.Text);
			}
		}

		/// <summary>
		/// Resolves the normal drawable from the edit context, SensorMode, Image and level. Modes 5
		/// and 6 and Image "1" use level-indexed sets, and modes outside 0, 1, 2, 5 and 6 defer to
		/// the base class.
		/// </summary>
		public override int GetIcon()
		{
			int ic = Resource.Drawable.pm_0_sensor;

			if (Context is WidgetEditActivity)
			{
				return ic;
			}

			// basic mode
			if (Item.SensorMode == 0 || Item.SensorMode == 2 || Item.SensorMode == 1)
			{
				// Image null or "0" keeps the plain sensor icon. Any Image value other than "0" or
				// "1" also ends at the final return with the same icon.
				if (Item.Image == null || "0".Equals(Item.Image))
				{
					ic = Resource.Drawable.pm_0_sensor;
				}
				else if ("1".Equals(Item.Image))
				{
					// Example: level 3 with Image "1" returns pm0_waz3. Level 5 from an offline
					// sensor hits the default and returns pm_0_sensor.
					switch (level)
					{
						case 0:
							return Resource.Drawable.pm0_waz;
						case 1:
							return Resource.Drawable.pm0_waz1;
						case 2:
							return Resource.Drawable.pm0_waz2;
						case 3:
							return Resource.Drawable.pm0_waz3;
						case 4:
							return Resource.Drawable.pm0_waz4;
						default:
							return Resource.Drawable.pm_0_sensor;
					}
				}
			}
			// wave
			else if (Item.SensorMode == 6)
			{
				switch (level)
				{
					case 0:
						return Resource.Drawable.pm_wave_0;
					case 1:
						return Resource.Drawable.pm_wave_1;
					case 2:
						return Resource.Drawable.pm_wave_2;
					case 3:
						return Resource.Drawable.pm_wave_3;
					case 4:
						return Resource.Drawable.pm_wave_4;
					default:
						return Resource.Drawable.pm_0_sensor;
				}
			}
			// pmometer
			else if (Item.SensorMode == 5)
			{
				switch (level)
				{
					case 0:
						return Resource.Drawable.pm_meter_green;
					case 1:
						return Resource.Drawable.pm_meter_aqua;
					case 2:
						return Resource.Drawable.pm_meter_yellow;
					case 3:
						return Resource.Drawable.pm_meter_orange;
					case 4:
						return Resource.Drawable.pm_meter_red;
					default:
						return Resource.Drawable.pm_0_sensor;
				}
			}
			else
			{
				return base.GetIcon();
			}

			return ic;
		}

		/// <summary>
		/// Pressed-state counterpart of GetIcon, with the same branch structure and the clicked
		/// variants of each drawable.
		/// </summary>
		public int GetClickIcon()
		{
			int ic = Resource.Drawable.pm_0_sensor_clicked;

			if (Context is WidgetEditActivity)
			{
				return ic;
			}

			// basic mode
			if (Item.SensorMode == 0 || Item.SensorMode == 2 || Item.SensorMode == 1)
			{
				if (Item.Image == null || "0".Equals(Item.Image))
				{
					ic = Resource.Drawable.pm_0_sensor_clicked;
				}
				else if ("1".Equals(Item.Image))
				{
					switch (level)
					{
						case 0:
							return Resource.Drawable.pm0_waz_clicked;
						case 1:
							return Resource.Drawable.pm0_waz1_clicked;
						case 2:
							return Resource.Drawable.pm0_waz2_clicked;
						case 3:
							return Resource.Drawable.pm0_waz3_clicked;
						case 4:
							return Resource.Drawable.pm0_waz4_clicked;
						default:
							return Resource.Drawable.pm_0_sensor_clicked;
					}
				}
			}
			// wave
			else if (Item.SensorMode == 6)
			{
				switch (level)
				{
					case 0:
						return Resource.Drawable.pm_wave_0_clicked;
					case 1:
						return Resource.Drawable.pm_wave_1_clicked;
					case 2:
						return Resource.Drawable.pm_wave_2_clicked;
					case 3:
						return Resource.Drawable.pm_wave_3_clicked;
					case 4:
						return Resource.Drawable.pm_wave_4_clicked;
					default:
						return Resource.Drawable.pm_0_sensor_clicked;
				}
			}
			// pmometer
			else if (Item.SensorMode == 5)
			{
				switch (level)
				{
					case 0:
						return Resource.Drawable.pm_meter_green_clicked;
					case 1:
						return Resource.Drawable.pm_meter_aqua_clicked;
					case 2:
						return Resource.Drawable.pm_meter_yellow_clicked;
					case 3:
						return Resource.Drawable.pm_meter_orange_clicked;
					case 4:
						return Resource.Drawable.pm_meter_red_clicked;
					default:
						return Resource.Drawable.pm_0_sensor;
				}
			}
			else
			{
				return base.GetIcon();
			}

			return ic;
		}

		/// <summary>
		/// Both setters re-read level, so calling them after OnExtStatus changes it refreshes the
		/// button.
		/// </summary>
		override protected void SetIcon()
		{
			this.button.SetBackgroundResource(this.GetIcon());
		}

		override protected void SetClickIcon()
		{
			this.button.SetBackgroundResource(this.GetClickIcon());
		}

		/// <summary>
		/// In a menu, opens the sensor list only for SensorMode 1 on a Neo64 remote device; in
		/// settings it cycles the icon set.
		/// </summary>
		override protected void OnClick()
		{
			if (Ctx is IWidgetMenu)
			{
				if (Item.SensorMode == 1 && Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
				{
					var intent = new Intent(this.Ctx, typeof(SensorsActivity));
					intent.PutExtra("menuItemId", this.Item.Id);
					intent.PutExtra("siteId", this.Item.Site);
					// PmSensorNo 1 selects PM10; any other value, including 0, selects PM2.5.
					intent.PutExtra("type", (int)(Item.PmSensorNo == 1 ? Sensor.Types.Pm10 : Sensor.Types.Pm25));
					Ctx.StartActivity(intent);
                }
			}
			else if (Ctx is IWidgetSettings)
			{
				this.ChangeIcons();
			}
		}

		/// <summary>
		/// Updates the label, level and icon from a status model. UI changes are posted with
		/// RunOnUiThread because this may be called off the UI thread.
		/// </summary>
		public override void OnExtStatus(Site site, NeoModelExt model)
		{
			if (Context is WidgetEditActivity)
			{
				(Context as Android.App.Activity).RunOnUiThread(() =>
				{
					if (Item.SensorMode == 0 || Item.SensorMode == 2)
					{
						level = 0;

						if (pm != null)
						{
							pm.SetPaddingRelative(0, 0, 0, 0);
							// Fixed preview reading; 30 is in PM2.5 level 0, so the colour stays
							// dark green.
							pm.Text = "30 µg/m3";
							this.SetTextSize();
							pm.SetTextColor(Color.DarkGreen);
						}

						SetIcon();
					}
					else
					{
						if (pm != null) pm.Text = "";
					}
				});

				return;
			}

			// A negative PmSensorNo means no sensor is assigned, so nothing is changed.
			if (Item.PmSensorNo < 0)
			{
				return;
			}

			// PmSensorNo 0 reads Pm25Sensors and 1 reads Pm10Sensors. The list must be non-empty
			// because only element 0 is used.
			if ((Item.PmSensorNo == 0 && model.Pm25Sensors != null && model.Pm25Sensors.Length > 0) || (Item.PmSensorNo == 1 && model.Pm10Sensors != null && model.Pm10Sensors.Length > 0))
			{
				Activity.RunOnUiThread(() =>
				{
					Sensor s = (Item.PmSensorNo == 0) ? model.Pm25Sensors[0] : model.Pm10Sensors[0];
					// State 0 is a valid reading, state 1 shows the service text and any other
					// state shows the offline text.
					if (s.State == 0)
					{
						if(Item.SensorMode == 0 || Item.SensorMode == 2)
						{
							if (pm != null)
							{
								pm.SetPaddingRelative(0, 0, 0, 0);
								// NoOfDecimalPlaces sets the N format precision. With 1 decimal
								// place, 23.46 shows as "23.5 µg/m3", using the current culture's
								// separators.
								pm.Text = String.Format("{0:N" + Item.NoOfDecimalPlaces + "} µg/m3", s.Value);
								this.SetTextSize();
								// PM2.5 bands use strict bounds: 13, 37, 85 and 121. For example,
								// 40 is above 37, so it gives level 2 and yellow text.
								if (Item.PmSensorNo == 0)
								{
									if (s.Value > 121.0)
									{
										level = 4;
										pm.SetTextColor(Color.Red);
									}
									else if (s.Value > 85.0)
									{
										level = 3;
										pm.SetTextColor(Color.Orange);
									}
									else if (s.Value > 37.0)
									{
										level = 2;
										pm.SetTextColor(Color.Yellow);
									}
									else if (s.Value > 13.0)
									{
										level = 1;
										pm.SetTextColor(Color.Rgb(118, 183, 177));
									}
									else
									{
										level = 0;
										pm.SetTextColor(Color.DarkGreen);
									}
								}
								else
								{
									// PM10 bands are 21, 61, 141 and 201, and the lower two are
									// inclusive. A reading of exactly 61 gives level 2, and 60.9
									// gives level 1.
									if (s.Value > 201.0)
									{
										level = 4;
										pm.SetTextColor(Color.Red);
									}
									else if (s.Value > 141.0)
									{
										level = 3;
										pm.SetTextColor(Color.Orange);
									}
									else if (s.Value >= 61.0)
									{
										level = 2;
										pm.SetTextColor(Color.Yellow);
									}
									else if (s.Value >= 21.0)
									{
										level = 1;
										pm.SetTextColor(Color.Rgb(118, 183, 177));
									}
									else
									{
										level = 0;
										pm.SetTextColor(Color.DarkGreen);
									}
								}
								this.SetTextSize();
							}
						}
						else
						{
							if (pm != null) pm.Text = "";
							// Icon-only modes skip the label but still need the same level bands
							// so the level-indexed icons in GetIcon follow the reading.
							level = Item.PmSensorNo == 0
								? (s.Value > 121.0 ? 4 : s.Value > 85.0 ? 3 : s.Value > 37.0 ? 2 : s.Value > 13.0 ? 1 : 0)
								: (s.Value > 201.0 ? 4 : s.Value > 141.0 ? 3 : s.Value >= 61.0 ? 2 : s.Value >= 21.0 ? 1 : 0);
						}
					}
					else if (s.State == 1)
					{
						// Level 5 is outside every icon switch, so GetIcon shows the plain sensor
						// icon.
						level = 5;
						if (pm != null)
						{
							pm.SetPaddingRelative(0, 0, 0, 0);
							pm.Text = Ctx.GetString(Resource.String.sensors_pm_service);
							pm.SetTextColor(Color.DarkOrange);
							this.SetTextSize();
						}
					}
					else
					{
						level = 5;
						if (pm != null)
						{
							pm.SetPaddingRelative(0, 0, 0, 0);
							pm.Text = Ctx.GetString(Resource.String.sensors_pm_offline);
							pm.SetTextColor(Color.Gray);
							this.SetTextSize();
						}
					}

					SetIcon();
				});

				return;
			}

			// No matching sensor list: text modes show offline, but level keeps its previous value
			// for the icon.
			Activity.RunOnUiThread(() =>
			{
				if (Item.SensorMode == 0 || Item.SensorMode == 2)
				{
					if (pm != null)
					{
						pm.SetPaddingRelative(0, 0, 0, 0);
						pm.Text = Ctx.GetString(Resource.String.sensors_pm_offline);
						pm.SetTextColor(Color.Gray);
						this.SetTextSize();
					}

					SetIcon();
				}
			});
		}
	}
}
