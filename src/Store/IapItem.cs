/*
 * Describes one store item: serialized settings, plus runtime price and text fields that are not
 * serialized. Availability is decided from two shared static values on IngameStore.
 * timeSinceAppInstalled is matched against the item's offer windows. itemDataCallback reports
 * purchased and maximum counts per id. Bundles apply these checks to every id in contents.ids
 * instead of the bundle's own id.
 */
using System;
using UnityEngine;

namespace Store
{
    [Serializable]
    public class IapItem
    {
        public string id;
        public int subCategory;
        /// <summary>
        /// Extra sub-categories checked by BelongsToSubCategory after the primary one; may be null.
        /// </summary>
        public int[] subCategoriesAdditional;

        public Sprite icon;
        public Sprite screenshot;
        public GameObject previewPrefab;

        public int studioSet;

        public string locaIdTitle;
        public string locaIdDescription;

        public int priority;

        public bool restoreInEditor = true;
        public bool requestPopup = true;

        public IapType type;
        public Contents contents;

        /// <summary>
        /// Windows in whole hours since install: hoursStart is inclusive and hoursEnd is exclusive.
        /// </summary>
        public SpecialOfferTime[] specialOfferTimes;

        public int priceCoins;
        public int priceDiamonds;
        public bool consumable;

        public bool locked;

        public TrackingData tracking;
        public SkuData sku;

        /// <summary>
        /// The fields below are not serialized. price and priceValue are what firstCurrencyString
        /// and firstCurrencyValue fall back to when there is no coin or diamond price.
        /// </summary>
        [NonSerialized]
        public string price;
        [NonSerialized]
        public decimal priceValue;
        [NonSerialized]
        public string currency;
        [NonSerialized]
        public string title;
        [NonSerialized]
        public string description;
		[NonSerialized]
		public bool isNew = true;

        public IapItem ()
        {
        }

        public bool Contains (string _id)
        {
            if (string.IsNullOrEmpty (_id)) {
                return false;
            }

            if (id.Equals (_id)) {
                return true;
            }

            // Only bundles look further than their own id.
            if (type != IapType.bundle || contents.ids == null) {
                return false;
            }

            for (int a = 0; a < contents.ids.Length; a++) {
                if (contents.ids [a].Equals (_id)) {
                    return true;
                }
            }

            return false;
        }

        public bool HasIdOrSku (string _id)
        {
            if (string.IsNullOrEmpty (_id)) {
                return false;
            }

            if (_id.Equals (id)) {
                return true;
            }

            // This compares against the Google SKU only, since SkuData.GetID returns skuGoogle.
            return _id.Equals (sku.GetID());
        }

        /// <summary>
        /// Sorts in descending priority. Comparing an item with priority 5 against one with
        /// priority 2 returns -1, so the 5 comes first.
        /// </summary>
        public static int Compare (IapItem _a, IapItem _b)
        {
            if (_a.priority == _b.priority) {
                return 0;
            } else if (_a.priority < _b.priority) {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Returns MaxValue when there are no windows, meaning the offer never expires. Returns
        /// MinValue when windows exist but none is active. Windows are scanned in order and the
        /// first match wins. Example: a window from 2 to 26 hours, at 5 hours since install,
        /// returns 21 hours.
        /// </summary>
        public TimeSpan GetTimeLeft ()
        {
            if (specialOfferTimes == null || specialOfferTimes.Length < 1) {
                return TimeSpan.MaxValue;
            }
            for (int a = 0; a < specialOfferTimes.Length; a++) {
                var from = new TimeSpan (specialOfferTimes [a].hoursStart, 0, 0);
                var until = new TimeSpan (specialOfferTimes [a].hoursEnd, 0, 0);
                if (IngameStore.timeSinceAppInstalled >= from && IngameStore.timeSinceAppInstalled < until) {
                    return until - IngameStore.timeSinceAppInstalled;
                }
            }
            return TimeSpan.MinValue;
        }

        public bool BelongsToSubCategory (int _id)
        {
            if (subCategory == _id) {
                return true;
            }

            if (subCategoriesAdditional == null) {
                return false;
            }

            for (int a = 0; a < subCategoriesAdditional.Length; a++) {
                if (subCategoriesAdditional [a] == _id) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Coins take precedence over diamonds, and real money is the fallback. The two properties
        /// below follow the same order.
        /// </summary>
        public CurrencyType firstCurrencyType {
            get
            {
                if(priceCoins > 0) {
                    return CurrencyType.coins;
                } else if(priceDiamonds > 0) {
                    return CurrencyType.diamonds;
                }
                return CurrencyType.money;
            }
        }

        public decimal firstCurrencyValue {
            get 
            {
                if(priceCoins > 0) {
                    return priceCoins;
                } else if(priceDiamonds > 0) {
                    return priceDiamonds;
                }
                return priceValue;
            }
        }

        public string firstCurrencyString {
            get 
            {
                if(priceCoins > 0) {
                    return priceCoins.ToString();
                } else if(priceDiamonds > 0) {
                    return priceDiamonds.ToString();
                }
                return price;
            }
        }

        public bool isPurchasableForCoins {
            get {
                return priceCoins > 0;
            }
        }

        public bool isPurchasableForDiamonds {
            get {
                return priceDiamonds > 0;
            }
        }

        public bool isPurchasableForMoney {
            get {
                return !string.IsNullOrEmpty(sku.GetID());
            }
        }

        /// <summary>
        /// For standard items, a max of zero or less means unlimited, so the item is never maxed. A
        /// bundle counts as maxed as soon as any one of its contents has reached its own cap.
        /// </summary>
        public bool IsMaxPurchased ()
        {
            if (locked) {
                return false;
            }
            switch (type) {
            case IapType.standard:
                int purchased, max;
                IngameStore.itemDataCallback(id, out purchased, out max);
                return purchased >= max && max > 0;

            case IapType.bundle:
                int purchasedOther, maxOther;
                for (int a = 0; a < contents.ids.Length; a++) {
                    IngameStore.itemDataCallback(contents.ids[a], out purchasedOther, out maxOther);
                    if(purchasedOther >= maxOther && maxOther > 0){
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        public bool IsPurchasable ()
        {
            // An expired offer shows up here as GetTimeLeft returning MinValue.
            if (locked || GetTimeLeft () <= TimeSpan.MinValue || IngameStore.itemDataCallback == null) {
                return false;
            }
            switch (type) {
            case IapType.standard:
                int purchased, max;
                IngameStore.itemDataCallback(id, out purchased, out max);
                // A negative max means unlimited. With max 0 and purchased 0 this returns false,
                // while IsMaxPurchased also returns false for the same counts.
                return purchased < max || max < 0;
                
            // A bundle stays purchasable until any single content item reaches a positive cap.
            case IapType.bundle:
                int purchasedOther, maxOther;
                for (int a = 0; a < contents.ids.Length; a++) {
                    IngameStore.itemDataCallback(contents.ids[a], out purchasedOther, out maxOther);
                    if(purchasedOther >= maxOther && maxOther > 0){
                        return false;
                    }
                }
                return true;
            }
            return true;
        }
    }
}
