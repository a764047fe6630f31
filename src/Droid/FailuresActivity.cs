using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using DraviNor.Model;

namespace DraviNor.Droid
{
    /// <summary>
    /// The failures in the last status: one line for each trouble mask that has bits set, with its
    /// name and the numbers (from 1) of the bits. It follows new statuses and closes with the
    /// connection.
    /// </summary>
    [Activity(Label = "@string/menu_failures", Theme = "@android:style/Theme.Material")]
    public class FailuresActivity : NeoActivity
    {
        ListView failuresList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            SetContentView(Resource.Layout.failures);
            failuresList = FindViewById<ListView>(Resource.Id.failuresList);
        }

        public override void OnStatus(Site site, NeoModel model)
        {
            base.OnStatus(site, model);
            if (model == null)
                return;

            var lines = new List<string>();
            AddFailure(lines, Resource.String.failures_module, model.ModFailCodeBinary);
            AddFailure(lines, Resource.String.failures_no_connection, model.DeviceNoConnectionsBinary);
            AddFailure(lines, Resource.String.failures_device, model.DeviceFailCodesBinary);
            AddFailure(lines, Resource.String.failures_tamper, model.DeviceTampersBinary);
            AddFailure(lines, Resource.String.failures_low_battery, model.LowBatteriesBinary);
            if (lines.Count == 0)
                lines.Add(GetString(Resource.String.failures_none));

            RunOnUiThread(() =>
            {
                failuresList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, lines);
            });
        }

        private void AddFailure(List<string> lines, int name, int mask)
        {
            if (mask != 0)
                lines.Add(string.Format(GetString(name), string.Join(", ", Enumerable.Range(0, 32).Where(b => (mask >> b & 1) != 0).Select(b => b + 1))));
        }

        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);
            Finish();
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
}
