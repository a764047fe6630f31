/*
 * Lists the outputs of a site that the current user may see, lets the user switch them, and
 * updates their states from status events. OnStart picks either the outputs of one menu item's
 * output set or all site outputs, querying with the device's Neo64 flag. It then drops every
 * output not reachable through a zone the access grants. OutputsAdapter shares that list: OnStatus
 * copies live states into it and redraws, while a toggle in a row sends a positional output
 * command through the site connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid
{
    [Activity(Label = "@string/outputs_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class OutputsActivity : NeoActivity
    {
        int siteId;
        int menuItemId;
        List<DraviNor.Model.Output> list;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.ActionBar.SetHomeButtonEnabled(true);
            this.ActionBar.SetDisplayHomeAsUpEnabled(true);

            this.siteId = this.Intent.GetIntExtra("siteId", 0);
            // A positive "menuItemId" extra narrows the list to that menu item's output set. A
            // value of 0, or no extra, shows all site outputs.
            this.menuItemId = this.Intent.GetIntExtra("menuItemId", 0);

            this.SetContentView(Resource.Layout.OutputsActivity);
        }
        protected override void OnStart()
        {
            base.OnStart();

            // False when there is no connection instance, so the query then runs with the
            // non-Neo64 flag.
            bool neo64 = SiteConnection.Instance != null && SiteConnection.Instance.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
            ListView listView = this.FindViewById<ListView>(Resource.Id.outputsActivity_outputsList);

            if (this.menuItemId > 0)
            {
                DraviNor.Model.Beans.MenuItem mi = Database.Instance.GetMenuItem(menuItemId);
                this.list = Database.Instance.GetSetOutputs(this.siteId, mi.OutputSetId, neo64).ToList();
            }
            else
            {
                this.list = Database.Instance.GetSiteOutputs(this.siteId, neo64).ToList();
            }
            // An output survives only if at least one zone both includes its No in LastConfig and
            // is granted by Con.Access. For example, output 5 with Zone2Outputs[5] true and
            // IsZone2 true is kept even if zones 1, 3 and 4 fail. Without a LastConfig every
            // output is removed and the list is empty.
            this.list.RemoveAll(i =>
            {
                if (Con.LastConfig != null)
                {
                    if (!Con.LastConfig.Zone1Outputs[i.No] || !Con.Access.IsZone1)
                        if (!Con.LastConfig.Zone2Outputs[i.No] || !Con.Access.IsZone2)
                            if (!Con.LastConfig.Zone3Outputs[i.No] || !Con.Access.IsZone3)
                                if (!Con.LastConfig.Zone4Outputs[i.No] || !Con.Access.IsZone4)
                                    return true;
                    return false;
                }
                return true;
            });

            listView.Adapter = new OutputsAdapter(this, list);
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    {
                        this.Finish();
                        return true;
                    }
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);
            this.Finish();
        }

        public override void OnStatus(Site site, NeoModel model)
        {
            base.OnStatus(site, model);
            this.RunOnUiThread(() =>
            {
                // Status can arrive before OnStart has built the list, hence the null check.
                if (this.list != null)
                {
                    OutputsAdapter listAdapter = this.FindViewById<ListView>(Resource.Id.outputsActivity_outputsList).Adapter as OutputsAdapter;
                    // Each reported output is matched to a listed one by No. Reported outputs that
                    // were filtered out above are skipped.
                    foreach (Output output in model.Outputs)
                    {
                        Output o = this.list.Where(x => x.No == output.No).FirstOrDefault();
                        if (o != null)
                            o.State = output.State;
                    }
                    listAdapter.NotifyDataSetChanged();
                }
            });
        }
    }

    /// <summary>
    /// Binds output rows to the list it is given. States written into the Output objects by
    /// OnStatus show up on the next NotifyDataSetChanged.
    /// </summary>
    public class OutputsAdapter : BaseAdapter<DraviNor.Model.Output>
    {
        List<DraviNor.Model.Output> outputs;
        Activity context;
        public OutputsAdapter(Activity context, List<DraviNor.Model.Output> outputs)
        {
            this.context = context;
            this.outputs = outputs;
        }
        public override int Count
        {
            get { return outputs.Count; }
        }
        public override DraviNor.Model.Output this[int position]
        {
            get { return outputs[position]; }
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            if (view == null)
                view = this.context.LayoutInflater.Inflate(Resource.Layout.OutputItem, null);

            Android.Widget.Switch sele = view.FindViewById<Android.Widget.Switch>(Resource.Id.outputItem_Switch);
            // A new listener is attached on each bind, replacing the one left on a recycled row,
            // so a click refers to the row's current position.
            LocalOnClickListener listener = new LocalOnClickListener();
            listener.HandleOnClick = () =>
            {
                try
                {
                    SiteConnection con = NeoActivity.Con;
                    bool neo64 = con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
                    StringBuilder str = new StringBuilder();
                    // Builds a command with one character per output: 48 for Neo64, 32 otherwise.
                    // Every character is 'x' except at the clicked output's No. For example,
                    // output No 3 switched on with a non-Neo64 device gives 32 characters with '1'
                    // at index 3.
                    str.Insert(0, "x", neo64 ? 48 : 32);
                    str[this[position].No] = sele.Checked ? '1' : '0';
                    // For two seconds after the click, the check at the state-driven redraw leaves
                    // the switch as the user set it, so a status update in that window does not
                    // reset it.
                    this.outputs[position].ChangeAfter = DateTime.Now.AddSeconds(2);
                    con.SetOutputs(str.ToString());
                }
                catch (Exception) { }
            };
            sele.SetOnClickListener(listener);

            view.FindViewById<TextView>(Resource.Id.outputItem_Name).Text = outputs[position].Name;

            // Outside that two-second window the switch follows the reported state: on for states
            // 1, 2, 4 and 6, off for all others.
            if (this.outputs[position].ChangeAfter < DateTime.Now)
                view.FindViewById<Android.Widget.Switch>(Resource.Id.outputItem_Switch).Checked = this.outputs[position].State == 2 || this.outputs[position].State == 6 || this.outputs[position].State == 4 || this.outputs[position].State == 1;


            var dd = view.FindViewById<Android.Widget.ImageView>(Resource.Id.outputSwitchItem_Wheel);
            Android.Widget.Switch switchView = view.FindViewById<Android.Widget.Switch>(Resource.Id.outputItem_Switch);
            int resId = Resource.Drawable.loading;
            // The state sets three things. The wheel image shows for states 2, 3, 6 and 7. The
            // switch can be toggled only in states 0 to 3. The icon is alert for 0 and 5, on for 1
            // and 4, and the loading picture for every other state, including unknown ones.
            switch (this.outputs[position].State)
            {
                case 0:
                    dd.Visibility = ViewStates.Gone;
                    switchView.Enabled = true;
                    resId = Resource.Drawable.alert32;
                    break;
                case 1:
                    dd.Visibility = ViewStates.Gone;
                    switchView.Enabled = true;
                    resId = Resource.Drawable.on32;
                    break;
                case 2:
                    dd.Visibility = ViewStates.Visible;
                    switchView.Enabled = true;
                    resId = Resource.Drawable.loading;
                    break;
                case 3:
                    dd.Visibility = ViewStates.Visible;
                    switchView.Enabled = true;
                    resId = Resource.Drawable.loading;
                    break;
                case 4:
                    dd.Visibility = ViewStates.Gone;
                    switchView.Enabled = false;
                    resId = Resource.Drawable.on32;
                    break;
                case 5:
                    dd.Visibility = ViewStates.Gone;
                    switchView.Enabled = false;
                    resId = Resource.Drawable.alert32;
                    break;

                /* NEO64 OUTPUT STATES */
                case 6:
                    dd.Visibility = ViewStates.Visible;
                    switchView.Enabled = false;
                    resId = Resource.Drawable.loading;
                    break;
                case 7:
                    dd.Visibility = ViewStates.Visible;
                    switchView.Enabled = false;
                    resId = Resource.Drawable.loading;
                    break;
                case 8:
                    dd.Visibility = ViewStates.Gone;
                    switchView.Enabled = false;
                    resId = Resource.Drawable.loading;
                    break;

                default:
                    dd.Visibility = ViewStates.Gone;
                    switchView.Enabled = false;
                    resId = Resource.Drawable.loading;
                    break;
            }
            view.FindViewById<Android.Widget.ImageView>(Resource.Id.outputItem_Image).SetImageResource(resId);

            return view;
        }
    }
}
