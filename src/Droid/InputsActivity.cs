/*
 * Lists the inputs of a site, optionally narrowed to the input set of a menu item, and lets the
 * user lock or unlock them with a checkbox per row. OnStart builds the list from the database,
 * drops inputs the connection's access does not cover, binds the list to InputsAdapter and starts
 * a background loop. The adapter and the activity share one List instance. Clicks in the adapter
 * change Selected and stamp ChangeTime, the loop turns the selections into a lock string once
 * clicks have paused for a second, and OnStatus copies device states into the same objects. OnStop
 * ends the loop by clearing working.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Text;
using System.Threading.Tasks;
using DraviNor.Model;

namespace DraviNor.Droid
{
    [Activity(Label = "@string/inputs_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = ScreenOrientation.SensorPortrait)]
    public class InputsActivity : NeoActivity
    {
        #region Private Members

        /// <summary>
        /// Site whose inputs are listed, read from the intent with 0 when the extra is missing.
        /// </summary>
        private int siteId;
        /// <summary>
        /// When positive, only the inputs of this menu item's input set are listed.
        /// </summary>
        private int menuItemId;

        /// <summary>
        /// This list object is shared with InputsAdapter. The adapter reads and changes the same
        /// Input objects and sees every removal made by OnStatus.
        /// </summary>
        private List<DraviNor.Model.Input> list;
        /// <summary>
        /// Keeps the background lock loop running. It is set true in OnStart and false in OnStop.
        /// </summary>
        private bool working;

        #endregion

        #region Public Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            this.siteId = this.Intent.GetIntExtra("siteId", 0);
            this.menuItemId = this.Intent.GetIntExtra("menuItemId", 0);

            SetContentView(Resource.Layout.activity_site_inputs);
        }

        protected override void OnStart()
        {
            base.OnStart();

            this.working = true;

            // Neo64 devices use 64 input positions and others use 32. The same flag also selects
            // which inputs the database returns.
            var neo64 = SiteConnection.Instance != null && SiteConnection.Instance.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64; 

            ListView list_view = this.FindViewById<ListView>(Resource.Id.inputs_listView);
            if (this.menuItemId > 0)
            {
                var menuItem = DraviNor.Model.Database.Instance.GetMenuItem(this.menuItemId);
                this.list = DraviNor.Model.Database.Instance.GetSetInputs(this.siteId, menuItem.InputSetId, neo64).ToList();
            }
            else
            {
                this.list = DraviNor.Model.Database.Instance.GetSiteInputs(this.siteId, neo64).ToList();
            }

            // An input is kept only if it belongs to at least one of the four zones that the
            // access also allows; an input in zone 2, for example, stays only when Access.IsZone2
            // is true. If LastConfig is null, every input is removed. i.No is used directly as an
            // index into each zone array.
            this.list.RemoveAll(i => NeoActivity.Con.LastConfig == null || 
                (!(NeoActivity.Con.LastConfig.Zone1Inputs[i.No] && NeoActivity.Con.Access.IsZone1) && 
                !(NeoActivity.Con.LastConfig.Zone2Inputs[i.No] && NeoActivity.Con.Access.IsZone2) &&
                !(NeoActivity.Con.LastConfig.Zone3Inputs[i.No] && NeoActivity.Con.Access.IsZone3) &&
                !(NeoActivity.Con.LastConfig.Zone4Inputs[i.No] && NeoActivity.Con.Access.IsZone4)));
            
            var adapter = new InputsAdapter(this, this.list);
            list_view.Adapter = adapter;

            // Applies the last known status at once, so the rows show states before the next
            // status arrives.
            if (NeoActivity.Con != null && NeoActivity.Con.OnStatus != null && NeoActivity.Con.Site != null && NeoActivity.Con.LastStatus != null)
            {
                this.OnStatus(NeoActivity.Con.Site, NeoActivity.Con.LastStatus);
            }
            // Polls every 500 ms while working is true, so a loop ends within about half a second
            // after OnStop.
            Task.Factory.StartNew(() =>
            {
                while (this.working)
                {
                    Task.Delay(500).Wait();

                    // Any exception in a pass is caught and ignored, and the loop goes on to the
                    // next pass.
                    try
                    {
                        var locked = new StringBuilder();
                        // Starts from a string of 'x' characters, 64 or 32 long, then writes '1'
                        // or '0' at each listed input's No; positions not in the list stay 'x'. On
                        // a 32-position device with input 0 selected and input 3 not selected, the
                        // string begins "1xx0".
                        locked.Insert(0, "x", neo64 ? 64 : 32);
                        for (int i = 0; i < this.list.Count; i++)
                        {
                            locked[this.list[i].No] = this.list[i].Selected ? '1' : '0';
                        }
                        if (adapter.ChangeTime != null)
                        {
                            var changeTime = adapter.ChangeTime.Value;
                            // Sends only once the last click is more than a second old, so a burst
                            // of clicks produces a single send. With 500 ms polling, that happens
                            // 1 to 1.5 s after the last click. Clearing ChangeTime afterwards lets
                            // GetView take checkbox states from the device again.
                            if (changeTime < DateTime.Now.AddMilliseconds(-1000))
                            {
                                NeoActivity.Con.LockInputs(locked.ToString());
                                adapter.ChangeTime = null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
            });
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Ends the background loop started in OnStart. A later OnStart rebuilds the list and
            // starts a new loop.
            this.working = false;
        }


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The up arrow only finishes this screen.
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
        /// A closed connection also closes this screen, after the base class has handled the close.
        /// </summary>
        protected override void OnClosed(DraviNor.Model.Site site, int reason)
        {
            base.OnClosed(site, reason);
            this.Finish();
        }

        #endregion

        #region Base Class Methods

        /// <summary>
        /// Copies each reported input state into the matching listed input on the UI thread, then
        /// redraws the list.
        /// </summary>
        public override void OnStatus(DraviNor.Model.Site site, DraviNor.Model.NeoModel model)
        {
            base.OnStatus(site, model);
            this.RunOnUiThread(() =>
            {
                if (this.list != null)
                {
                    var adapter = this.FindViewById<ListView>(Resource.Id.inputs_listView).Adapter as InputsAdapter;
                    foreach (var mInput in model.Inputs)
                    {
                        var input = this.list.Where(x => x.No == mInput.No).FirstOrDefault();
                        if (input != null)
                        {
                            // Inputs reporting state 11 or 12 are removed from the shared list,
                            // and so from the screen. They come back only when OnStart rebuilds
                            // the list.
                            if (mInput.State == 11 || mInput.State == 12)
                            {
                                this.list.Remove(input);
                            }
                            else
                            {
                                input.State = mInput.State;
                            }
                        }
                    }
                    adapter.NotifyDataSetChanged();
                }
            });
        }

        #endregion
    }

    #region Internal Classes

    /// <summary>
    /// Adapter over the activity's shared input list. It also records the time of the last checkbox
    /// click in ChangeTime, which the activity's loop reads and clears.
    /// </summary>
    public class InputsAdapter : BaseAdapter<DraviNor.Model.Input>
    {
        private List<DraviNor.Model.Input> inputs;
        private Activity context;
        /// <summary>
        /// Null while no click is pending; every checkbox click sets it to the current time.
        /// </summary>
        public DateTime? ChangeTime;

        public InputsAdapter(Activity context, List<DraviNor.Model.Input> inputs) : base()
        {
            this.context = context;
            this.inputs = inputs;
        }

        public override int Count
        {
            get
            {
                return this.inputs.Count;
            }
        }

        public override DraviNor.Model.Input this[int position]
        {
            get
            {
                return this.inputs[position];
            }
        }

        /// <summary>
        /// Item ids are plain positions, so they shift whenever inputs are removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses a recycled row when one is given. The click listener is replaced on every
            // call, so it always refers to the current position and checkbox.
            View view = convertView;
            if (view == null)
            {
                view = this.context.LayoutInflater.Inflate(Resource.Layout.input_list_item, null);
            }

            CheckBox checkbox = view.FindViewById<CheckBox>(Resource.Id.inputlistitem_checkbox);
            // The checkbox is enabled only when a connection exists and its access allows locking
            // inputs.
            checkbox.Enabled = SiteConnection.Instance != null && SiteConnection.Instance.Access.CanLockInputs;
            checkbox.SetOnClickListener(new LocalOnClickListener { HandleOnClick = () =>
            {
                try
                {
                    // A click holds back device-driven refresh of this row for 2 seconds through
                    // ChangeAfter. It also stamps ChangeTime so the activity's loop sends the new
                    // lock string.
                    this.inputs[position].ChangeAfter = DateTime.Now.AddSeconds(2);
                    this.ChangeTime = DateTime.Now;
                    this.inputs[position].Selected = checkbox.Checked;
                }
                catch (Exception e)
                {

                }
            } });

            view.FindViewById<TextView>(Resource.Id.inputlistitem_textview).Text = this.inputs[position].Name;
            // The checkbox is reset from the device state only when the row's hold-off has passed
            // and no click is pending; otherwise the user's choice stays on screen. State 4 counts
            // as locked and checks the box.
            if (this.inputs[position].ChangeAfter < DateTime.Now && this.ChangeTime == null)
            {
                var locked_field = this.inputs[position].State == 4;
                view.FindViewById<CheckBox>(Resource.Id.inputlistitem_checkbox).Checked = locked_field;
                this.inputs[position].Selected = locked_field;
            }

            ImageView imageView = view.FindViewById<ImageView>(Resource.Id.inputlistitem_icon);
            int resourceId = Resource.Drawable.ic_padlock_outline_closed_white_24dp;
            // State picks the padlock icon. The extra icon is shown only for state 5 (warning
            // triangle) and for states 6 and 7 (tamper); it is hidden for every other state,
            // unknown states included.
            switch (this.inputs[position].State)
            {
                case 0:
                    {
                        resourceId = Resource.Drawable.ic_padlock_secure_armed_white_24dp;
                        imageView.Visibility = ViewStates.Gone;
                        break;
                    }
                case 1:
                    {
                        resourceId = Resource.Drawable.ic_padlock_outline_opened_white_24dp;
                        imageView.Visibility = ViewStates.Gone;
                        break;
                    }
                case 2:
                    {
                        resourceId = Resource.Drawable.ic_padlock_secure_partset_white_24dp;
                        imageView.Visibility = ViewStates.Gone;
                        break;
                    }
                case 3:
                    {
                        resourceId = Resource.Drawable.ic_padlock_outline_closed_white_24dp;
                        imageView.Visibility = ViewStates.Gone;
                        break;
                    }
                case 4:
                    {
                        resourceId = Resource.Drawable.ic_padlock_outline_locked_white_24dp;
                        imageView.Visibility = ViewStates.Gone;
                        break;
                    }
                case 5:
                    {
                        resourceId = Resource.Drawable.ic_padlock_outline_opened_alert_white_24dp;
                        imageView.Visibility = ViewStates.Visible;
                        imageView.SetImageResource(Resource.Drawable.ic_exclamation_triangle_solid_white_24dp);
                        break;
                    }
                case 6:
                    {
                        resourceId = Resource.Drawable.ic_padlock_secure_armed_white_24dp;
                        imageView.Visibility = ViewStates.Visible;
                        imageView.SetImageResource(Resource.Drawable.ic_tamper_white_24dp);
                        break;
                    }
                case 7:
                    {
                        resourceId = Resource.Drawable.ic_padlock_outline_opened_white_24dp;
                        imageView.Visibility = ViewStates.Visible;
                        imageView.SetImageResource(Resource.Drawable.ic_tamper_white_24dp);
                        break;
                    }
                case 8:
                    {
                        resourceId = Resource.Drawable.ic_padlock_secure_armed_white_24dp;
                        imageView.Visibility = ViewStates.Gone;
                        break;
                    }
                case 9:
                    {
                        resourceId = Resource.Drawable.ic_padlock_outline_opened_white_24dp;
                        imageView.Visibility = ViewStates.Gone;
                        break;
                    }
                case 10:
                    {
                        resourceId = Resource.Drawable.ic_no_sensor_alt_white_24dp;
                        imageView.Visibility = ViewStates.Gone;
                        break;
                    }
                case 11:
                    {
                        resourceId = Resource.Drawable.ic_padlock_outline_closed_white_24dp;
                        imageView.Visibility = ViewStates.Gone;
                        break;
                    }
                default:
                    {
                        resourceId = Resource.Drawable.ic_padlock_outline_closed_white_24dp;
                        imageView.Visibility = ViewStates.Gone;
                        break;
                    }
            }

            view.FindViewById<ImageView>(Resource.Id.inputlistitem_stateicon).SetImageResource(resourceId);

            // Rows in state 11 or 12 cannot be toggled, whatever the access allows.
            if(this.inputs[position].State == 11 || this.inputs[position].State == 12)
            {
                view.FindViewById<CheckBox>(Resource.Id.inputlistitem_checkbox).Enabled = false;
            }

            return view;
        }
    }
    #endregion
}
