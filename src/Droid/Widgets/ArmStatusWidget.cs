/*
 * Status-only widget that draws a small indicator for each zone of the item's zone set and
 * recolours the indicators from panel status. The constructor picks the set: a stored one, or, in
 * the widget editor without one, a preview set with Zone0 and Zone1, plus Zone2 and Zone3 on
 * Neo64; Build then lays out one ImageView per selected zone around the widget centre. OnStatus
 * maps each status zone to its image by zone number and chooses the armed, night-armed or partial
 * drawable. Clicking the widget body does nothing.
 */
using System;
using Android.Content;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class ArmStatusWidget : ButtonWidget
    {
        public override string TypeName => this.Resources.GetString(Resource.String.types_ArmStatus);

        public override (int, int, int)[] Icons => new(int, int, int)[] { (Resource.Drawable.widget_arm_status_off, Resource.Drawable.widget_arm_status_partial, Resource.Drawable.widget_arm_status_on) };

        /// <summary>
        /// Indicators for zone numbers 0 to 3; a field stays null when its zone is not in the set,
        /// and OnStatus skips null ones.
        /// </summary>
        private ImageView zone1;
        private ImageView zone2;
        private ImageView zone3;
        private ImageView zone4;
        /// <summary>
        /// Read from the connection at construction; decides both the editor preview set and how
        /// many status zones OnStatus reads.
        /// </summary>
        private readonly bool neo64;

        /// <summary>
        /// Indicator edge, 32% of ImageSize truncated: ImageSize 200 gives 64.
        /// </summary>
        private int ImageZoneSize => (int)((double)ImageSize * 0.32);

        public ArmStatusWidget(Context context, MenuItem item) : base(context, item)
        {
            neo64 = SiteConnection.Instance.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;

            // In the editor a widget without a stored set still gets a preview layout.
            if (context is WidgetEditActivity)
            {
                ZoneSet set;
                if (item.ZoneSetId > 0)
                    set = Database.Instance.GetZoneSet(item.ZoneSetId);
                else
                    set = new ZoneSet
                    {
                        Site = item.Site,
                        Zone0 = true,
                        Zone1 = true,
                        Zone2 = neo64,
                        Zone3 = neo64
                    };
                Build(set);
            }
            else if (context is IWidgetMenu && item != null && item.ZoneSetId > 0)
            {
                // In a menu only a stored zone set is drawn; without one, or outside both hosts,
                // the widget shows no indicators.
                ZoneSet set = Database.Instance.GetZoneSet(item.ZoneSetId);
                Build(set);
            }
        }

        private void Build(ZoneSet set)
        {
            int count = 0;
            if (set != null)
            {
                // Selected zones are counted first because the layout depends on the total.
                for (int i = 0; i < 4; i++) if (set.Get(i)) count++;
                if (count > 0)
                {
                    // zCount is the position among selected zones and i the zone number, so
                    // positions are filled in zone order: a set of zones 1 and 3 puts zone2 on the
                    // left and zone4 on the right.
                    int zCount = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        if (set.Get(i))
                        {
                            int x = 0, y = 0;
                            // Offsets from the centre by count: one zone has no case and stays
                            // centred, two sit side by side at ±0.7 of the indicator size, three
                            // and four use the corners of a 2x2 grid at ±0.57, three leaving the
                            // bottom-right cell empty.
                            switch (count)
                            {
                                case 2:
                                    // With ImageZoneSize 64 the offsets are -44 and 44, since the
                                    // int cast truncates -44.8 and 44.8 toward zero, leaving a
                                    // 24-pixel gap between the two indicators.
                                    x = zCount switch
                                    {
                                        0 => (int)(ImageZoneSize * -0.7f),
                                        1 => (int)(ImageZoneSize * 0.7f),
                                        _ => x,
                                    };
                                    break;
                                case 3:
                                    switch (zCount)
                                    {
                                        case 0:
                                            // 0.57 × 64 = 36.48 truncates to 36, so grid cells lie
                                            // 72 pixels apart centre to centre, with an 8-pixel
                                            // gap between indicators.
                                            x = (int)(ImageZoneSize * -0.57f);
                                            y = (int)(ImageZoneSize * -0.57f);
                                            break;
                                        case 1:
                                            x = (int)(ImageZoneSize * 0.57f);
                                            y = (int)(ImageZoneSize * -0.57f);
                                            break;
                                        case 2:
                                            x = (int)(ImageZoneSize * -0.57f);
                                            y = (int)(ImageZoneSize * 0.57f);
                                            break;
                                    }

                                    break;
                                case 4:
                                    switch (zCount)
                                    {
                                        case 0:
                                            x = (int)(ImageZoneSize * -0.57f);
                                            y = (int)(ImageZoneSize * -0.57f);
                                            break;
                                        case 1:
                                            x = (int)(ImageZoneSize * 0.57f);
                                            y = (int)(ImageZoneSize * -0.57f);
                                            break;
                                        case 2:
                                            x = (int)(ImageZoneSize * -0.57f);
                                            y = (int)(ImageZoneSize * 0.57f);
                                            break;
                                        case 3:
                                            x = (int)(ImageZoneSize * 0.57f);
                                            y = (int)(ImageZoneSize * 0.57f);
                                            break;
                                    }

                                    break;
                            }
                            switch (i)
                            {
                                case 0:
                                    FrameLayout.LayoutParams zone1Params = new FrameLayout.LayoutParams(ImageZoneSize, ImageZoneSize);
                                    // The margins centre the indicator and add the offset: a
                                    // widget 300 wide with size 64 gives a left margin of 118 + x.
                                    zone1Params.SetMargins((Item.WidgetWidth - ImageZoneSize) / 2 + x, (Item.WidgetHeight - ImageZoneSize) / 2 + y, 0, 0);
                                    zone1 = new ImageView(Context)
                                    {
                                        LayoutParameters = zone1Params,
                                        Visibility = Android.Views.ViewStates.Visible
                                    };
                                    zone1.Click += (_, _) => ShowWidgetEditing(null);
                                    // Every indicator starts with the partial drawable until the
                                    // first status arrives.
                                    zone1.SetBackgroundResource(Resource.Drawable.widget_partial);
                                    AddView(zone1);
                                    break;
                                case 1:
                                    FrameLayout.LayoutParams zone2Params = new FrameLayout.LayoutParams(ImageZoneSize, ImageZoneSize);
                                    zone2Params.SetMargins((Item.WidgetWidth - ImageZoneSize) / 2 + x, (Item.WidgetHeight - ImageZoneSize) / 2 + y, 0, 0);
                                    zone2 = new ImageView(Context)
                                    {
                                        LayoutParameters = zone2Params,
                                        Visibility = Android.Views.ViewStates.Visible
                                    };
                                    zone2.Click += (_, _) => ShowWidgetEditing(null);
                                    zone2.SetBackgroundResource(Resource.Drawable.widget_partial);
                                    AddView(zone2);
                                    break;
                                case 2:
                                    FrameLayout.LayoutParams zone3Params = new FrameLayout.LayoutParams(ImageZoneSize, ImageZoneSize);
                                    zone3Params.SetMargins((Item.WidgetWidth - ImageZoneSize) / 2 + x, (Item.WidgetHeight - ImageZoneSize) / 2 + y, 0, 0);
                                    zone3 = new ImageView(Context)
                                    {
                                        LayoutParameters = zone3Params,
                                        Visibility = Android.Views.ViewStates.Visible
                                    };
                                    zone3.Click += (_, _) => ShowWidgetEditing(null);
                                    zone3.SetBackgroundResource(Resource.Drawable.widget_partial);
                                    AddView(zone3);
                                    break;
                                case 3:
                                    FrameLayout.LayoutParams zone4Params = new FrameLayout.LayoutParams(ImageZoneSize, ImageZoneSize);
                                    zone4Params.SetMargins((Item.WidgetWidth - ImageZoneSize) / 2 + x, (Item.WidgetHeight - ImageZoneSize) / 2 + y, 0, 0);
                                    zone4 = new ImageView(Context)
                                    {
                                        LayoutParameters = zone4Params,
                                        Visibility = Android.Views.ViewStates.Visible
                                    };
                                    zone4.Click += (_, _) => ShowWidgetEditing(null);
                                    zone4.SetBackgroundResource(Resource.Drawable.widget_partial);
                                    AddView(zone4);
                                    break;
                            }
                            zCount++;
                        }
                    }
                }
            }
        }
        
        protected override void OnClick()
        {
            // A click on the widget body has no effect in any host.
            if (Ctx is IWidgetMenu) { }
        }

        public override void OnStatus(Site site, NeoModel model)
        {
            Activity.RunOnUiThread(() =>
            {
                // A null model leaves the indicators as they are.
                if (model != null)
                {
                    // Unless the panel is Neo64 only the first two status zones are read, so the
                    // zone3 and zone4 images keep their current drawable on other panels.
                    for (int i = 0; i < (neo64 ? 4 : 2); i++)
                    {
                        Zone zone = model.Zones[i];
                        ImageView zoneImage = null;
                        // The image is picked by the status zone's own number, not by the loop
                        // index.
                        switch (zone.No)
                        {
                            case 0:
                                zoneImage = zone1;
                                break;
                            case 1:
                                zoneImage = zone2;
                                break;
                            case 2:
                                zoneImage = zone3;
                                break;
                            case 3:
                                zoneImage = zone4;
                                break;
                        }
                        if (zoneImage != null)
                        {
                            // Night-arming counts only together with IsArmed: a zone flagged
                            // night-armed but not armed falls through to the partial drawable.
                            if (zone.IsArmed && !zone.IsNightArmed) zoneImage.SetBackgroundResource(Resource.Drawable.widget_armed);
                            else if (zone.IsArmed && zone.IsNightArmed) zoneImage.SetBackgroundResource(Resource.Drawable.widget_button_night_on_sel);
                            else zoneImage.SetBackgroundResource(Resource.Drawable.widget_partial);
                        }
                    }
                }
            });
        }
    }
}
