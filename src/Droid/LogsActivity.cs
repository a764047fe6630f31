using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid
{
    /// <summary>
    /// The app's own log of the last 24 hours, newest first, with time, type, place and message.
    /// Every type shows at first; the type can be changed on the screen. Tapping an entry shows it
    /// whole and offers to delete it.
    /// </summary>
    [Activity(Label = "@string/logs_activity_title", Theme = "@android:style/Theme.Material")]
    public class LogsActivity : NeoActivity
    {
        List<LogItem> logs = new List<LogItem>();
        ListView logsList;
        Spinner logsType;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            SetContentView(Resource.Layout.logs);

            logsList = FindViewById<ListView>(Resource.Id.logsList);
            logsList.Adapter = new LogsAdapter(this, logs);
            logsList.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) => ShowLog(logs[e.Position]);

            // Position 0 is every type; position n shows type n - 1.
            logsType = FindViewById<Spinner>(Resource.Id.logsType);
            ArrayAdapter typeAdapter = ArrayAdapter.CreateFromResource(this, Resource.Array.log_filter, Android.Resource.Layout.SimpleSpinnerItem);
            typeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            logsType.Adapter = typeAdapter;
            logsType.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) => Reload();
            Reload();
        }

        private void Reload()
        {
            try
            {
                int type = logsType.SelectedItemPosition - 1;
                logs.Clear();
                logs.AddRange(type < 0 ? Database.Instance.GetLogItems() : Database.Instance.GetLogItems(type));
                (logsList.Adapter as LogsAdapter).NotifyDataSetChanged();
            }
            catch (Exception e)
            {
                Common.LogError("LogsActivity.Reload", e.Message);
            }
        }

        private void ShowLog(LogItem log)
        {
            new AlertDialog.Builder(this)
                .SetPositiveButton(GetString(Resource.String.activity_deleteButton), delegate (object sender, DialogClickEventArgs args)
                {
                    Database.Instance.DeleteLogItem(log.Id);
                    logs.Remove(log);
                    (logsList.Adapter as LogsAdapter).NotifyDataSetChanged();
                })
                .SetNegativeButton(GetString(Resource.String.cancel), delegate (object sender, DialogClickEventArgs args)
                {
                })
                .SetMessage(log.Message)
                .SetTitle(log.Place)
                .Show();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }

    /// <summary>
    /// Rows of logs_item over the activity's list, which it shows directly.
    /// </summary>
    public class LogsAdapter : BaseAdapter<LogItem>
    {
        List<LogItem> logs;
        Activity context;
        string[] types;

        public LogsAdapter(Activity context, List<LogItem> logs)
        {
            this.context = context;
            this.logs = logs;
            types = context.Resources.GetStringArray(Resource.Array.log_filter);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.logs_item, null);
            LogItem log = logs[position];
            // The filter names double as type names: type n is at position n + 1.
            string type = log.Type + 1 < types.Length ? types[log.Type + 1] : log.Type.ToString();
            view.FindViewById<TextView>(Resource.Id.logsItemTime).Text = log.Time.ToString("yyyy-MM-dd HH:mm:ss") + " " + type;
            view.FindViewById<TextView>(Resource.Id.logsItemPlace).Text = log.Place;
            view.FindViewById<TextView>(Resource.Id.logsItemMessage).Text = log.Message;
            return view;
        }

        public override int Count
        {
            get { return logs.Count; }
        }

        public override LogItem this[int position]
        {
            get { return logs[position]; }
        }
    }
}
