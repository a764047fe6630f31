/*
 * Presents a list of file name strings as ListView rows, one name per row, from the list handed in
 * by the calling activity.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;
using System.Collections.Generic;

namespace DraviNor.Droid
{
    public class SelectImportFileAdapter : BaseAdapter<String>
    {
        private readonly List<String> files;
        private readonly Activity context;

        public SelectImportFileAdapter(Activity context, List<String> files)
        {
            this.context = context;
            this.files = files;
        }

        public override int Count
        {
            get { return files.Count; }
        }

        public override string this[int position]
        {
            get { return files[position]; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            // A recycled row is only given the new name. When there is no row to reuse, a new one
            // is inflated from the item layout without a parent.
            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.select_import_file_item, null);
            view.FindViewById<TextView>(Resource.Id.name).Text = files[position];
            return view;
        }
    }
}
