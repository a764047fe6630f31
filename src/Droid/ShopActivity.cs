using Android.App;
using Android.OS;

namespace DraviNor.Droid
{
    /// <summary>
    /// The in-app shop: lists the products in a ShopAdapter, which reports the purchase results here.
    /// </summary>
    [Activity(Label = "ShopActivity")]
    public class ShopActivity : NeoActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public void ProductPurchased(Plugin.InAppBilling.InAppBillingPurchase purchase)
        {
        }

        public void UserCancelled()
        {
        }

        public void BillingProcesingError(string message)
        {
        }
    }
}
