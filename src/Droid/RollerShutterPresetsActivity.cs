/*
 * Shows a roller-shutter list with three preset sliders per shutter and sends edited presets back
 * to the connected device. OnStart picks shutters from the site connection's last configuration,
 * chosen by the menu item passed in the intent, and hands that list to
 * RollerShuttersPresetsAdapter, whose sliders write straight into the same RollerShutter objects.
 * On Neo64 devices it also requests the stored presets; a status with Reason 54 then delivers
 * them, fills allRollers and copies the values into the shown shutters. Saving needs that status
 * first, because the outgoing byte array is laid out over allRollers.
 */
using Android.App;
using Android.OS;
using System.Collections.Generic;
using DraviNor.Model.Beans;
using Android.Widget;
using DraviNor.Model;
using System;
using Com.Syncfusion.Sfrangeslider;
using Android.Graphics;
using Android.Views;
using System.Linq;
using Android.Views.Animations;
using Android.Content;
using Android.Runtime;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS.Storage;
using System.Security.Cryptography;
using BCrypt.Net;
using Android.Graphics.Drawables;
using Android.Media;

namespace DraviNor.Droid
{
    [Activity(Label = "@string/roller_shutters_presets_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = ScreenOrientation.Portrait)]
    public class RollerShuttersPresetsActivity : NeoActivity
    {
        /// <summary>
        /// Shutters shown in the list; the adapter holds this same list, so slider edits land here
        /// and Save reads them back from here.
        /// </summary>
        List<RollerShutter> rollers = new List<RollerShutter>();
        /// <summary>
        /// Every shutter's presets as last received in a Reason 54 status; stays null until then,
        /// which keeps Save from sending anything.
        /// </summary>
        private List<RollerShutter> allRollers;
        /// <summary>
        /// True for Neo64 devices, which are scanned for 32 shutter slots; other devices get 16.
        /// </summary>
        private bool neo64;
        /// <summary>
        /// Menu item id from the intent; 0, also the default when the extra is absent, means show
        /// every configured shutter.
        /// </summary>
        private int itemId;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            itemId = Intent.GetIntExtra("itemId", 0);

            SetContentView(Resource.Layout.roller_shutters_presets);
        }

        /// <summary>
        /// Swipe gestures are overridden to do nothing on this screen.
        /// </summary>
        protected override void GestureLeft()
        {
        }

        protected override void GestureRight()
        {
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Re-evaluated on each start, since the connection's device type decides how many
            // slots are scanned.
            neo64 = Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
            // OnStart runs every time the activity becomes visible, so the list is emptied before
            // it is rebuilt to avoid duplicate rows.
            rollers.Clear();

            var listRollers = FindViewById<ListView>(Resource.Id.rollershuttersPresets);
            if (itemId > 0)
            {
                var menuItem = Database.Instance.GetMenuItem(itemId);
                // Without a last status the list stays empty for a menu-item launch, though the
                // adapter is still attached below.
                if (SiteConnection.Instance.LastStatus != null)
                {
                    // Control type 0: shutters whose index is set in the stored RollerShutterSet,
                    // e.g. a set with bits 0 and 3 gives rows for shutters 1 and 4.
                    if (menuItem.RollerShutterControlType == 0 && menuItem.RollerShutterSetId > 0)
                    {
                        var rollerSet = Database.Instance.GetRollerShutterSet(menuItem.RollerShutterSetId);
                        for (var i = 0; i < (neo64 ? 32 : 16); i++)
                        {
                            if (SiteConnection.Instance.LastConfig.shutters != null && SiteConnection.Instance.LastConfig.shutters.Count > i && rollerSet.Get(i))
                            {
                                // The configuration's own object is altered in place: a missing
                                // name gets the numbered default format, and Site and No are set
                                // so status updates and Save can match it by No.
                                var roller = SiteConnection.Instance.LastConfig.shutters[i];
                                if (String.IsNullOrEmpty(roller.Name))
                                    roller.Name = String.Format(GetString(Resource.String.roller_shutter_format), i + 1);
                                roller.Site = SiteConnection.Instance.Site.Id;
                                roller.No = i;
                                rollers.Add(roller);
                            }
                        }
                    } 
                    else if(menuItem.RollerShutterControlType == 1 && menuItem.RollerShutterGroupSetId > 0)
                    {
                        // Control type 1: union of the shutters of up to four groups selected in
                        // the stored group set; indexes holds each shutter index once, so a
                        // shutter in two groups appears once.
                        var set = Database.Instance.GetRollerShutterGroupSet(menuItem.RollerShutterGroupSetId);
                        var indexes = new List<int>();
                        for (var i = 0; i < 4; i++)
                        {
                            if (SiteConnection.Instance.LastConfig.shutterGroups.Count > i && set.Get(i))
                            {
                                var rs = SiteConnection.Instance.LastConfig.shutterGroups[i].GetRollerShutterSet();
                                for (var j = 0; j < (neo64 ? 32 : 16); j++)
                                {
                                    if (rs.Get(j) && !indexes.Contains(j))
                                        indexes.Add(j);
                                }
                            }
                        }
                        // Rows are then added in ascending shutter order, not group order, e.g.
                        // groups holding indexes {5, 2} and {2, 9} produce rows numbered 3, 6 and
                        // 10.
                        for (var i = 0; i < (neo64 ? 32 : 16); i++)
                        {
                            if (SiteConnection.Instance.LastConfig.shutters != null && SiteConnection.Instance.LastConfig.shutters.Count > i && indexes.Contains(i))
                            {
                                var roller = SiteConnection.Instance.LastConfig.shutters[i];
                                if (String.IsNullOrEmpty(roller.Name))
                                    roller.Name = String.Format(GetString(Resource.String.roller_shutter_format), i + 1);
                                roller.Site = SiteConnection.Instance.Site.Id;
                                roller.No = i;
                                rollers.Add(roller);
                            }
                        }

                    }
                    else if (menuItem.RollerShutterControlType == 2)
                    {
                        // Control type 2: every configured shutter up to the device's slot count;
                        // any other type value, or a type without a stored set id, leaves the list
                        // empty.
                        for (var i = 0; i < (neo64 ? 32 : 16); i++)
                        {
                            if (SiteConnection.Instance.LastConfig.shutters != null && SiteConnection.Instance.LastConfig.shutters.Count > i)
                            {
                                var roller = SiteConnection.Instance.LastConfig.shutters[i];
                                if (String.IsNullOrEmpty(roller.Name))
                                    roller.Name = String.Format(GetString(Resource.String.roller_shutter_format), i + 1);
                                roller.Site = SiteConnection.Instance.Site.Id;
                                roller.No = i;
                                rollers.Add(roller);
                            }
                        }
                    }
                }
            } 
            else
            {
                // No menu item: same as type 2, every configured shutter slot is shown.
                for (var i = 0; i < (neo64 ? 32 : 16); i++)
                {
                    if (SiteConnection.Instance.LastConfig.shutters != null && SiteConnection.Instance.LastConfig.shutters.Count > i)
                    {
                        var roller = SiteConnection.Instance.LastConfig.shutters[i];
                        if (String.IsNullOrEmpty(roller.Name))
                            roller.Name = String.Format(GetString(Resource.String.roller_shutter_format), i + 1);
                        roller.Site = SiteConnection.Instance.Site.Id;
                        roller.No = i;
                        rollers.Add(roller);
                    }
                }
            }
            // The adapter keeps a reference to rollers, not a copy.
            listRollers.Adapter = new RollerShuttersPresetsAdapter(this, rollers);

            // Presets are requested only from Neo64 devices; a failed request is logged and the
            // list stays usable, but Save sends nothing until a Reason 54 status arrives.
            if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
            {
                try
                {
                    SiteConnection.Instance.ShuttersGetPresets();
                }
                catch (Exception ex)
                {
                    Database.Instance.SaveLogItem(new LogItem() { Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message, Place = "RollerShuttersActivity.OnStart" });
                }
            }

            // Feeds the cached last status through OnStatus, which fills presets only when its
            // Reason is 54.
            if (Con.Site != null && Con.LastStatus != null)
                OnStatus(Con.Site, Con.LastStatus);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.save_selection_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_save_selection:
                    // Save sends presets only when the device's full preset list is known and at
                    // least one shutter is shown; in every case the screen then closes.
                    if (allRollers != null && rollers != null && rollers.Count > 0)
                    {
                        try
                        {
                            // Three bytes per shutter in allRollers order: entry j takes bytes 3j
                            // to 3j+2, so 32 shutters give 96 bytes and entry j=2 fills bytes 6, 7
                            // and 8.
                            var data = new byte[3 * allRollers.Count];
                            var i = 0;
                            for (var j = 0; j < allRollers.Count; j++)
                            {
                                var r = allRollers[j];
                                // A shown shutter with the same No supplies the edited values;
                                // shutters not on screen keep the values received from the device,
                                // so the whole list is rewritten.
                                var x = rollers.Where(_ => _.No == r.No).FirstOrDefault();
                                if (x != null)
                                {
                                    data[i] = x.Preset1;
                                    data[i + 1] = x.Preset2;
                                    data[i + 2] = x.Preset3;
                                }
                                else
                                {
                                    data[i] = r.Preset1;
                                    data[i + 1] = r.Preset2;
                                    data[i + 2] = r.Preset3;
                                }
                                i += 3;
                            }
                            SiteConnection.Instance.ShuttersSetPresets(data);
                        }
                        catch (Exception ex)
                        {
                            // Send failures are logged and the screen still closes.
                            Database.Instance.SaveLogItem(new LogItem() { Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message, Place = "RollerShuttersPresetsActivity.OnSave" });
                        }
                    }
                    Finish();
                    return true;
                case Android.Resource.Id.Home:
                    // Home closes the screen without sending anything.
                    Finish();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnClosed(Site site, int reason)
        {
            // After the base handling, this screen closes whenever the site is reported closed.
            base.OnClosed(site, reason);
            Finish();
        }

        public override void OnStatus(Site site, NeoModel model)
        {
            base.OnStatus(site, model);

            // Status handling touches the list view and adapter, so it runs on the UI thread.
            RunOnUiThread(() =>
            {
                // Only a status with Reason 54 is handled; its RollerShutters are kept whole for
                // Save and matched to shown rows by No.
                if (model.Reason == 54)
                {
                    allRollers = model.RollerShutters;
                    if (rollers != null)
                    {
                        var list = FindViewById<ListView>(Resource.Id.rollershuttersPresets);
                        if (list.Adapter != null)
                        {
                            var adapter = list.Adapter as RollerShuttersPresetsAdapter;
                            foreach (var roller in model.RollerShutters)
                            {
                                // Shutters that are not shown are skipped here but stay in
                                // allRollers for saving.
                                var i = rollers.Where(_ => _.No == roller.No).FirstOrDefault();
                                if (i != null)
                                {
                                    i.Preset1 = roller.Preset1;
                                    i.Preset2 = roller.Preset2;
                                    i.Preset3 = roller.Preset3;
                                    adapter.NotifyDataSetChanged();
                                }
                            }
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Binds each RollerShutter to a row with its name and three 0–100 sliders; slider changes
    /// write into the list passed to the constructor.
    /// </summary>
    public class RollerShuttersPresetsAdapter : BaseAdapter<RollerShutter>
    {
        List<RollerShutter> rollers;
        Activity context;

        public RollerShuttersPresetsAdapter(Activity context, List<RollerShutter> rollers) : base()
        {
            this.context = context;
            this.rollers = rollers;
        }

        public override int Count => rollers.Count;

        public override RollerShutter this[int position] => rollers[position];

        public override long GetItemId(int position)
        {
            // The row position doubles as the item id.
            return position;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            // Sliders are built only for a freshly inflated row; a recycled convertView already
            // has them and is just rebound below.
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.roller_shutters_presets_item, null);
                var layout = view.FindViewById<LinearLayout>(Resource.Id.rollershutterpresetsitemsliders);

                var preset1 = new SfRangeSlider(context);
                // Fixed ids let the binding code below find each slider in both new and recycled
                // rows.
                preset1.Id = 33333;
                preset1.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, 100);
                // Snapping to ticks every 5 limits values to 0, 5, ..., 100, and the value is
                // reported when the touch is released rather than while dragging.
                preset1.SnapsTo = SnapsTo.Ticks;
                preset1.StepFrequency = 5;
                preset1.ValueChangeMode = ValueChangeMode.OnTouchUp;
                preset1.Minimum = 0;
                preset1.Maximum = 100;
                preset1.ShowValueLabel = false;
                preset1.TrackSelectionColor = Color.White;
                preset1.ValueChanged += (sender, args) =>
                {
                    // LabelFor holds the row position set during binding, so a recycled slider
                    // updates the roller of the row it currently shows; -1 (no id) skips an
                    // unbound slider, and values up to 100 fit in a byte.
                    var i = (sender as SfRangeSlider).LabelFor;
                    if (i > -1)
                        rollers[i].Preset1 = (byte)args.Value;
                };
                layout.AddView(preset1);

                var preset2 = new SfRangeSlider(context);
                preset2.Id = 33334;
                preset2.SnapsTo = SnapsTo.Ticks;
                preset2.StepFrequency = 5;
                preset2.ValueChangeMode = ValueChangeMode.OnTouchUp;
                preset2.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, 100);
                preset2.Minimum = 0;
                preset2.Maximum = 100;
                preset2.ShowValueLabel = false;
                preset2.TrackSelectionColor = Color.White;
                preset2.ValueChanged += (sender, args) =>
                {
                    var i = (sender as SfRangeSlider).LabelFor;
                    if (i > -1)
                        rollers[i].Preset2 = (byte)args.Value;
                };
                layout.AddView(preset2);

                var preset3 = new SfRangeSlider(context);
                preset3.Id = 33335;
                preset3.SnapsTo = SnapsTo.Ticks;
                preset3.StepFrequency = 5;
                preset3.ValueChangeMode = ValueChangeMode.OnTouchUp;
                preset3.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, 100);
                preset3.Minimum = 0;
                preset3.Maximum = 100;
                preset3.ShowValueLabel = false;
                preset3.TrackSelectionColor = Color.White;
                preset3.ValueChanged += (sender, args) =>
                {
                    var i = (sender as SfRangeSlider).LabelFor;
                    if (i > -1)
                        rollers[i].Preset3 = (byte)args.Value;
                };
                layout.AddView(preset3);
            }

            // Runs for both new and recycled rows, overwriting name, position and values.
            var textRoller = view.FindViewById<TextView>(Resource.Id.rollershutterpresetsitemname);
            textRoller.Text = rollers[position].Name;

            var sliderPreset1 = view.FindViewById<SfRangeSlider>(33333);
            // The position is stored before the value, so the slider already refers to this row
            // when its value is assigned.
            sliderPreset1.LabelFor = position;
            sliderPreset1.Value = rollers[position].Preset1;

            var sliderPreset2 = view.FindViewById<SfRangeSlider>(33334);
            sliderPreset2.LabelFor = position;
            sliderPreset2.Value = rollers[position].Preset2;

            var sliderPreset3 = view.FindViewById<SfRangeSlider>(33335);
            sliderPreset3.LabelFor = position;
            sliderPreset3.Value = rollers[position].Preset3;

            return view;
        }
    }
}
