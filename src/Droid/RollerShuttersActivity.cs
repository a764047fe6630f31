/*
 * Shows a list of roller shutters chosen by a stored menu item and keeps it in step with status
 * updates from the active site connection. On the first start, the menu item's control type picks
 * shutters from the last loaded configuration: an explicit shutter set, the union of up to four
 * shutter groups, or all of them. The count is capped at 32 on a Neo64 device and 16 otherwise.
 * The chosen entries go to RollerShuttersAdapter, and later status callbacks copy movement state
 * or presets into those same entries before the list is refreshed. The action bar also opens the
 * presets screen for the same menu item.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.OS.Storage;

namespace DraviNor.Droid
{
    [Activity(Label = "@string/roller_shutters_activity_title", ScreenOrientation = ScreenOrientation.Behind, Theme = "@android:style/Theme.Material")]
    public class RollerShuttersActivity : NeoActivity
    {
        /// <summary>
        /// Menu item id taken from the intent. When it is 0 no item is looked up and the list stays
        /// empty.
        /// </summary>
        private int itemId;
        private bool neo64;
        private List<RollerShutter> rollers = new List<RollerShutter>();
        /// <summary>
        /// Set at the end of the first OnStart, so later starts, such as returning from the presets
        /// screen, do not add the shutters a second time.
        /// </summary>
        private bool loaded = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            itemId = Intent.GetIntExtra("itemId", 0);

            SetContentView(Resource.Layout.roller_shutters_layout);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!loaded)
            {
                neo64 = NeoActivity.Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;

                var list = FindViewById<ListView>(Resource.Id.list);
                // Shutters are loaded only when an item id was given and a status has already been
                // received. Otherwise the adapter gets an empty list.
                if (itemId > 0)
                {
                    var item = Database.Instance.GetMenuItem(itemId);
                    if (SiteConnection.Instance.LastStatus != null)
                    {
                        var model = SiteConnection.Instance.LastStatus;
                        // Control type 0 takes the shutters flagged in a stored set, by bit index.
                        // Both the device limit and the configuration's own shutter count bound i.
                        if (item.RollerShutterControlType == 0 && item.RollerShutterSetId > 0)
                        {
                            var set = Database.Instance.GetRollerShutterSet(item.RollerShutterSetId);
                            for (int i = 0; i < (neo64 ? 32 : 16); i++)
                            {
                                if (SiteConnection.Instance.LastConfig.shutters != null && SiteConnection.Instance.LastConfig.shutters.Count > i && set.Get(i))
                                {
                                    var roller = SiteConnection.Instance.LastConfig.shutters[i];
                                    // An unnamed shutter gets the formatted resource name with a
                                    // 1-based number, so shutter index 0 is shown as number 1.
                                    if (String.IsNullOrEmpty(roller.Name))
                                    {
                                        roller.Name = String.Format(GetString(Resource.String.roller_shutter), i + 1);
                                    }
                                    // Site and No are set here because OnStatus later finds the
                                    // entry to update by its No.
                                    roller.Site = SiteConnection.Instance.Site.Id;
                                    roller.No = i;
                                    rollers.Add(roller);
                                }
                            }
                        }
                        else if (item.RollerShutterControlType == 1 && item.RollerShutterGroupSetId > 0)
                        {
                            // Control type 1 first gathers the union of shutter indexes over the
                            // selected groups and skips repeats. For example, groups holding {1,
                            // 3} and {3, 5} give {1, 3, 5}, so shutter 3 appears once.
                            var set = Database.Instance.GetRollerShutterGroupSet(item.RollerShutterGroupSetId);
                            List<int> shuttersGr = new List<int>();
                            for (int i = 0; i < 4; i++)
                            {
                                if (SiteConnection.Instance.LastConfig.shutterGroups.Count > i && set.Get(i))
                                {
                                    var shuttersSet = SiteConnection.Instance.LastConfig.shutterGroups[i].GetRollerShutterSet();
                                    for (int j = 0; j < (neo64 ? 32 : 16); j++)
                                    {
                                        if (shuttersSet.Get(j) && !shuttersGr.Contains(j))
                                        {
                                            shuttersGr.Add(j);
                                        }
                                    }
                                }
                            }
                            // This second pass walks indexes in ascending order, so the list
                            // follows configuration order rather than the order the groups were
                            // read.
                            for (int i = 0; i < (neo64 ? 32 : 16); i++)
                            {
                                if (SiteConnection.Instance.LastConfig.shutters != null && SiteConnection.Instance.LastConfig.shutters.Count > i && shuttersGr.Contains(i))
                                {
                                    var roller = SiteConnection.Instance.LastConfig.shutters[i];
                                    if (String.IsNullOrEmpty(roller.Name))
                                    {
                                        roller.Name = String.Format(GetString(Resource.String.roller_shutter), i + 1);
                                    }
                                    roller.Site = SiteConnection.Instance.Site.Id;
                                    roller.No = i;
                                    rollers.Add(roller);
                                }
                            }
                        }
                        else if (item.RollerShutterControlType == 2)
                        {
                            // Control type 2 shows every configured shutter up to the device
                            // limit.
                            for (int i = 0; i < (neo64 ? 32 : 16); i++)
                            {
                                if (SiteConnection.Instance.LastConfig.shutters != null && SiteConnection.Instance.LastConfig.shutters.Count > i)
                                {
                                    var roller = SiteConnection.Instance.LastConfig.shutters[i];
                                    if (String.IsNullOrEmpty(roller.Name))
                                    {
                                        roller.Name = String.Format(GetString(Resource.String.roller_shutter), i + 1);
                                    }
                                    roller.Site = SiteConnection.Instance.Site.Id;
                                    roller.No = i;
                                    rollers.Add(roller);
                                }
                            }
                        }
                    }
                }
                // The adapter is handed the rollers list itself, so later in-place changes to its
                // entries appear after NotifyDataSetChanged.
                list.Adapter = new RollerShuttersAdapter(this, rollers);
            }

            if (NeoActivity.Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
            {
                try
                {
                    // Only Neo64 devices are asked for presets, and they are asked on every start.
                    // A failure is written to the database log instead of leaving OnStart.
                    SiteConnection.Instance.ShuttersGetPresets();
                }
                catch (Exception ex)
                {
                    Database.Instance.SaveLogItem(new LogItem { Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message, Place = "RollerShuttersActivity.OnStart" });
                }
            }

            // Replaying the last known status fills in current values at once instead of waiting
            // for the next update.
            if (NeoActivity.Con.Site != null && NeoActivity.Con.LastStatus != null)
            {
                OnStatus(NeoActivity.Con.Site, NeoActivity.Con.LastStatus);
            }
          
            loaded = true;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.roller_shutters_menu, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                // Presets opens the presets screen and passes it the same item id this screen was
                // opened with.
                case Resource.Id.presets:
                    {
                        var intent = new Android.Content.Intent(this, typeof(RollerShuttersPresetsActivity));
                        intent.PutExtra("itemId", itemId);
                        StartActivity(intent);
                        return true;
                    }
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);

            // Once the site connection closes there is nothing left to control, so the screen
            // finishes.
            Finish();
        }

        public override void OnStatus(Site site, NeoModel model)
        {
            base.OnStatus(site, model);

            // The update is posted to the UI thread because it touches the list entries and the
            // adapter.
            RunOnUiThread(() =>
            {
                if (rollers != null)
                {
                    var list = FindViewById<ListView>(Resource.Id.list);
                    if (list.Adapter != null)
                    {
                        var adapter = list.Adapter as RollerShuttersAdapter;
                        foreach (var roller in model.RollerShutters)
                        {
                            // Status entries are matched to list entries by shutter number. Status
                            // entries for shutters not in this list are ignored.
                            var r1 = rollers.Where(x => x.No == roller.No).FirstOrDefault();
                            if (r1 != null)
                            {
                                // For reason 54 only the three presets are copied. For any other
                                // reason the position, movement, fault, info and calibration
                                // fields are copied, and the presets stay as they were.
                                if (model.Reason == 54)
                                {
                                    r1.Preset1 = roller.Preset1;
                                    r1.Preset2 = roller.Preset2;
                                    r1.Preset3 = roller.Preset3;
                                }
                                else
                                {
                                    r1.Val = roller.Val;
                                    r1.Up = roller.Up;
                                    r1.Down = roller.Down;
                                    r1.Fail = roller.Fail;
                                    r1.ShowInfo = roller.ShowInfo;
                                    r1.Calibration = roller.Calibration;
                                }
                            }
                        }
                        adapter.NotifyDataSetChanged();
                    }
                }
            });
        }
    }
}
