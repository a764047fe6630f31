/*
 * Shows a list of products as shop rows in an Android activity, with a title, a description, a
 * purchase status line and a buy button on each row. Tapping buy looks the product up through
 * MainActivity.Instance and calls PurchaseItem. PurchaseItem connects to the in-app billing
 * service, asks it to purchase the item as a subscription or an in-app item, and reports the
 * result to the hosting activity as a ShopActivity. The context passed in is cast to ShopActivity
 * for these callbacks, so it has to be one. Billing errors are written to the database log, and
 * billing is disconnected in every case.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace DraviNor.Droid
{
    /// <summary>
    /// Adapter over the products list by position; the constructor stores the list reference, so
    /// changes made to that list show up in Count and the indexer.
    /// </summary>
    public class ShopAdapter : BaseAdapter<Model.Beans.Product>
    {

        private List<Model.Beans.Product> products;
        /// <summary>
        /// Used to inflate rows, read string resources and build dialogs, and cast to ShopActivity
        /// to receive purchase results.
        /// </summary>
        private Activity context;

        public ShopAdapter(Activity context, List<Model.Beans.Product> products)
        {
            this.context = context;

            this.products = products;
        }

        public override int Count
        {
            get { return products.Count; }
        }

        public override Model.Beans.Product this[int position]
        {
            get { return products[position]; }
        }

        /// <summary>
        /// The item id is the position itself, so the third row has id 2.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Model.Beans.Product product = products[position];
            // A view passed in for reuse skips inflation and handler wiring, but its texts and
            // button state are still set below on every call.
            View view = convertView;
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.shop_item, null);

                view.FindViewById<Button>(Resource.Id.btnBuyProduct).Click += (a, c) =>
                {
                    // For one particular subscription identifier, the handler first checks whether
                    // a particular nonconsumable product is already purchased. If it is, it shows
                    // a message with a do-nothing OK button and returns without starting a
                    // purchase.
                    if (product.ProductIdentifier == "pl.com.ellelio.dravinor.bridge.subscription.duration1year")
                    {                        
                        Model.Beans.Product purchasedProduct = MainActivity.Instance.FindProduct("pl.com.ellelio.dravinor.bridge.product.nonconsumable");
                        // A missing (null) or unpurchased nonconsumable falls through to the
                        // normal purchase path.
                        if (purchasedProduct != null)
                        {
                            if (purchasedProduct.Purchased)
                            {
                                AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(context);                        
                                dialogBuilder.SetPositiveButton(context.GetString(Resource.String.ok),    
                                    (sender, args) => {
                                    });
                                dialogBuilder.SetMessage(string.Format(context.GetString(Resource.String.shop_msg_pelna_nie_trzeba_warstwa)));
                                dialogBuilder.SetTitle(context.Title);
                                dialogBuilder.Show();
                                return;
                            }                                              
                        }
                    }
                    // The product instance is fetched again from MainActivity by identifier.
                    // PurchaseItem's task is not awaited, so the click handler returns before
                    // billing finishes.
                    var p = MainActivity.Instance.FindProduct(product.ProductIdentifier);
                    PurchaseItem(p);
                    return;
                };
            }

            TextView textName = view.FindViewById<TextView>(Resource.Id.textViewShopProductName);
            textName.Text = product.Title;
            textName.SetTextColor(Android.Graphics.Color.Green);

            TextView textAvailability = view.FindViewById<TextView>(Resource.Id.textViewShopProductState);

            TextView textDescription = view.FindViewById<TextView>(Resource.Id.textViewShopProductDescription);
            textDescription.Text = product.Description;

            // Stays an empty string for product types other than the three checked here.
            string av = "";
            if (product.ProductType == (int)Model.Beans.Product.ProductTypeEnum.CONSUMABLE_SCALED ||
                product.ProductType == (int)Model.Beans.Product.ProductTypeEnum.SUBSCRIPTION)
            {
                // Subscriptions and scaled consumables count as owned only while not expired, and
                // then show the transaction date formatted as year-month-day.
                if (product.Purchased && !product.SubscriptionExpired)
                    av = string.Format(context.GetString(Resource.String.purchased1), product.TransactionDate.ToString("yyyy-MM-dd"));
                else
                    av = context.GetString(Resource.String.purchase_not_available);        
            }
            else if (product.ProductType == (int)Model.Beans.Product.ProductTypeEnum.NONCONSUMABLE)
            {
                // Nonconsumables ignore expiry and show only a purchased message.
                if (product.Purchased)
                    av = string.Format(context.GetString(Resource.String.purchased2));
                else
                    av = context.GetString(Resource.String.purchase_not_available);
            }
            textAvailability.Text = av;
            textAvailability.SetTextColor(Android.Graphics.Color.Red);

            Button btnBuy = view.FindViewById<Button>(Resource.Id.btnBuyProduct);
            // Invisible keeps the button's space in the layout. An expired subscription shows the
            // button again so it can be bought again.
            if ( product.Purchased && !product.SubscriptionExpired )
                btnBuy.Visibility = ViewStates.Invisible;
            else
                btnBuy.Visibility = ViewStates.Visible;

            return view;
        }


        public async Task<bool> PurchaseItem(Model.Beans.Product product)
        {
            var billing = Plugin.InAppBilling.CrossInAppBilling.Current;

            try
            {
                // If the connection fails, the method returns false, and the finally block still
                // calls DisconnectAsync.
                var connected = await billing.ConnectAsync(true);
                // Subscriptions and scaled consumables are requested as Subscription, and every
                // other type as InAppPurchase.
                if (!connected)
                {
                    return false;
                }

                //try to purchase item
                var purchase = await billing.PurchaseAsync(product.ProductIdentifier, product.ProductType == (int)Model.Beans.Product.ProductTypeEnum.SUBSCRIPTION || product.ProductType == (int)Model.Beans.Product.ProductTypeEnum.CONSUMABLE_SCALED ? Plugin.InAppBilling.ItemType.Subscription : Plugin.InAppBilling.ItemType.InAppPurchase);
                //possibility that a null came through.
                if (purchase == null)
                {
                    //did not purchase  
                    return false;
                }
                else
                {                 
                    (context as ShopActivity).ProductPurchased(purchase);                                   
                    // Blocks the calling thread for one second after the activity is told about
                    // the purchase, then reports success.
                    Task.Delay(1000).Wait();                                      
                    return true;
                }
            }
            catch (Plugin.InAppBilling.InAppBillingPurchaseException purchaseEx)
            {
                // A user cancellation is reported to the activity and not logged. Other billing
                // errors are logged but not reported to the activity.
                if (purchaseEx.PurchaseError == Plugin.InAppBilling.PurchaseError.UserCancelled)
                {
                    (context as ShopActivity).UserCancelled();
                }
                else
                {
                    Model.Database.Instance.SaveLogItem(new Model.Beans.LogItem()
                    {
                        Place = "ShopAdapter.PurchaseItem",
                        Message = purchaseEx.Message,
                        Type   = (int)Model.Beans.LogItem.TYPE_ERROR,
                        Time = DateTime.Now
                    });
                }

                return false;
            }
            catch (Exception purchaseEx)
            {
                (context as ShopActivity).BillingProcesingError(purchaseEx.Message);

                // Any other exception is both shown through the activity and logged under the same
                // place name.
                Model.Database.Instance.SaveLogItem(new Model.Beans.LogItem()
                {
                    Place = "ShopAdapter.PurchaseItem",
                    Message = purchaseEx.Message,
                    Type = (int)Model.Beans.LogItem.TYPE_ERROR,
                    Time = DateTime.Now
                });

                return false;
            }
            finally
            {
                //disconnect!
                await billing.DisconnectAsync();
            }
        }

    }
}
