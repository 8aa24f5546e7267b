/*
 * Carries the store's listing for one SKU: its id, localized title and description, price both as
 * display text and as a decimal with a currency, and the item's IapState.
 */
using UnityEngine;

namespace Store
{
    public class SkuDetails
    {
        public string id;
        public string title;
        public string description;

        public string price;
        public string currency;
        public decimal priceValue;

        public IapState state;

        /// <summary>
        /// Each argument is copied straight into the field of the same name, without any checks.
        /// </summary>
        public SkuDetails (string _id, string _title, string _description, string _price, decimal _priceValue, string _currency, IapState _state)
        {
            id = _id;
            title = _title;
            description = _description;

            price = _price;
            priceValue = _priceValue;
            currency = _currency;

            state = _state;
        }
    }
}
