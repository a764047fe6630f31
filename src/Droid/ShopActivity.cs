using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Plugin.InAppBilling;

namespace DraviNor.Droid
{
    /// <summary>
    /// The in-app shop: the store's products (MainActivity's list, else those stored in the
    /// database) in a ShopAdapter, which reports here how a purchase ended. Each ending tells the
    /// user and refreshes the list; a purchase is stored so the licence check finds it.
    /// </summary>
    [Activity(Label = "@string/shop_activity_title", Theme = "@android:style/Theme.Material")]
    public class ShopActivity : NeoActivity
    {
        ListView shopList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            SetContentView(Resource.Layout.shop);
            shopList = FindViewById<ListView>(Resource.Id.shopList);
            Refresh();
        }

        private void Refresh()
        {
            List<Product> products = MainActivity.Instance?.Products;
            if (products == null || products.Count == 0)
                products = Database.Instance.GetProducts().ToList();
            shopList.Adapter = new ShopAdapter(this, products);
        }

        public void ProductPurchased(InAppBillingPurchase purchase)
        {
            RunOnUiThread(() =>
            {
                try
                {
                    // Rebuilt from the store's product with this purchase, as the purchases read
                    // at start are.
                    var main = MainActivity.Instance;
                    var product = main.FromNativeProduct(main.FindInAppProduct(purchase.ProductId), new List<InAppBillingPurchase> { purchase });
                    if (product != null)
                    {
                        main.Products.Remove(main.FindProduct(purchase.ProductId));
                        main.Products.Add(product);
                        Database.Instance.SaveProduct(product);
                    }
                }
                catch (Exception e)
                {
                    Common.LogError("ShopActivity.ProductPurchased", e.Message);
                }
                Toast.MakeText(this, GetString(Resource.String.shop_purchased), ToastLength.Long).Show();
                Refresh();
            });
        }

        public void UserCancelled()
        {
            RunOnUiThread(() =>
            {
                Toast.MakeText(this, GetString(Resource.String.shop_cancelled), ToastLength.Long).Show();
                Refresh();
            });
        }

        public void BillingProcesingError(string message)
        {
            RunOnUiThread(() =>
            {
                new AlertDialog.Builder(this)
                    .SetPositiveButton(GetString(Resource.String.ok), delegate (object sender, DialogClickEventArgs args)
                    {
                    })
                    .SetMessage(string.Format(GetString(Resource.String.shop_error), message))
                    .SetTitle(Title)
                    .Show();
                Refresh();
            });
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
