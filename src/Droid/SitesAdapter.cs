/*
 * Binds a list of sites to list rows showing each site's name and last login, with a button per
 * row that displays the site's connection details as a QR code. When the stored parameter
 * "app.password.mode" is 1 or 2, the QR code is shown only after a CodeDialog in app-password mode
 * succeeds.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DraviNor.Droid.Views;
using DraviNor.Model;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;
using System.Text;
using Activity = Android.App.Activity;
using AlertDialog = Android.App.AlertDialog;
using BarcodeWriter = ZXing.Mobile.BarcodeWriter;

namespace DraviNor.Droid
{
    /// <summary>
    /// Holds the caller's list and reads it on every call, so the list should not change without
    /// the adapter being refreshed.
    /// </summary>
    public class SitesAdapter: BaseAdapter<Site> {
        List<Site> sites;
        Activity context;
        public SitesAdapter(Activity context, List<Site> sites) 
        {
            this.context = context;
            this.sites = sites;
        }

        public override int Count{
            get { return sites.Count; }
        }

        public override Site this[int position]
        {
            get { return sites[position]; }
        }

        /// <summary>
        /// Ids are positions, so they are not stable when the list is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // The click handler is attached only when a row is first inflated; recycled rows keep
            // it, so the handler must not capture position.
            if (view == null) 
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.mainsite_item, null);
                view.FindViewById(Resource.Id.qraccess).Click += (a, c) =>
                {
                    // Reads the position from the button's Tag at click time, so a recycled row
                    // opens the site it currently shows.
                    Site site = sites[(int)((View)a).Tag];
                    int mode = Database.Instance.GetIntParameter("app.password.mode", 0);
                    if(mode == 1 || mode == 2)
                    {
                        new CodeDialog(context)
                        {
                            AppPasswordMode = true,
                            OnSuccess = (byte codeNo, bool zone1, bool zone2, bool zone3, bool zone4, string code) =>
                            {
                                ShowQr(site);
                            }
                        }.Show();
                    }
                    else
                    {
                        ShowQr(site);
                    }
                };
            }
            // Updated on every bind, including recycled views, which keeps the click handler's
            // lookup current.
            view.FindViewById(Resource.Id.qraccess).Tag = position;
            view.FindViewById<TextView>(Resource.Id.sitename).Text = sites[position].Name;
            view.FindViewById<TextView>(Resource.Id.lastlogin).Text = sites[position].LastLoginLocal;
            return view;
        }
        /// <summary>
        /// Renders a 600×600 QR code into a title-less dialog.
        /// </summary>
        private void ShowQr(Site site)
        {
            BarcodeWriter writer = new BarcodeWriter();
            writer.Format = BarcodeFormat.QR_CODE;
            writer.Options = new EncodingOptions
            {
                Width = 600,
                Height = 600
            };
            // Joins eight site fields in a fixed order, each followed by ';' including the last,
            // so any reader must split on ';' and expect a trailing empty field.
            StringBuilder sb = new StringBuilder();
            sb.Append(site.TcpCode).Append(';');
            sb.Append(site.DevicePhone).Append(';');
            sb.Append(site.DeviceId).Append(';');
            sb.Append(site.Ip2).Append(';');
            sb.Append(site.Name).Append(';');
            sb.Append(site.ViaBridge).Append(';');
            sb.Append(site.Ip).Append(';');
            sb.Append(site.Port).Append(';');
            Bitmap bitmap = writer.Write($"{sb}");
            Dialog dialog = new Dialog(context);
            dialog.RequestWindowFeature(WindowFeatures.NoTitle);
            dialog.SetContentView(Resource.Layout.see_bitmap);
            dialog.FindViewById<ImageView>(Resource.Id.call_neo_map).SetImageBitmap(bitmap);
            dialog.Show();
        }
    }
}
