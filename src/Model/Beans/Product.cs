using System;
using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// An in-app product and the state of its purchase, keyed by its store identifier.
    /// </summary>
    public class Product
    {
        /// <summary>
        /// ProductType codes: 1 consumable (scaled by time), 2 nonconsumable, 3 subscription,
        /// 4 free subscription, 5 nonrenewing subscription.
        /// </summary>
        public enum ProductTypeEnum
        {
            CONSUMABLE_SCALED = 1,
            NONCONSUMABLE = 2,
            SUBSCRIPTION = 3
        }

        [PrimaryKey]
        public string ProductIdentifier { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string FormattedPrice { get; set; }
        public int Price { get; set; }
        public int AvailableQuantity { get; set; }
        public int ProductType { get; set; }
        public bool Valid { get; set; }
        public bool Purchased { get; set; }
        public string TransactionId { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime CheckTime { get; set; }
        /// <summary>
        /// 1 seven days, 2 one month, 3 two months, 4 three months, 5 six months, 6 one year.
        /// </summary>
        public int SubscriptionDuration { get; set; }
        public DateTime SubscriptionExpirationDate { get; set; }
        public bool SubscriptionExpired { get; set; }
    }
}
