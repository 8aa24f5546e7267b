/*
 * Stores per-platform identifiers: TrackingData keeps tracking ids for real-money and in-game
 * purchases, and SkuData keeps store SKUs. Both accessors return the Google values only, whatever
 * the other platform fields hold.
 */
using UnityEngine;
using System;

namespace Store
{
    [Serializable]
    public class TrackingData
    {
        public string idApple;
        public string idAmazon;
        public string idGoogle;
        public string idWindows;

        public string idAppleIngame;
        public string idAmazonIngame;
        public string idGoogleIngame;
        public string idWindowsIngame;

        public TrackingData ()
        {
        }

        /// <summary>
        /// Passing true selects the id for an in-game purchase, and false selects the plain Google
        /// id.
        /// </summary>
        public string GetID (bool _paidIngame)
        {
            return _paidIngame ? idGoogleIngame : idGoogle;
        }
    }

    [Serializable]
    public class SkuData
    {
        public string skuApple;
        public string skuAmazon;
        public string skuGoogle;
        public string skuWindows;

        public SkuData ()
        {
        }

        /// <summary>
        /// IapItem uses this for matching SKUs and for isPurchasableForMoney.
        /// </summary>
        public string GetID ()
        {
            return skuGoogle;
        }
    }
}
