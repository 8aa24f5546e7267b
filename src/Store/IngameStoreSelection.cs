/*
 * Shows the details of the selected store item. It sets a 3D preview or screenshot and the
 * description, a countdown for time-limited items, and up to two buy buttons. Update refreshes the
 * countdown text about once per second while an item is set. OnBuy stores the chosen currency and
 * forwards the purchase to IngameStore.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Store
{
	public class IngameStoreSelection : MonoBehaviour 
	{
		public RectTransform 	transformMask;
		public RawImage 		renderImage;
		public Image			screenshot;
		public GameObject 		indicatorPurchased;
		public GameObject 		countdown;
		public Text				textCountdown;
		public Text 			textStandard;
        public Text 			textWithCountdown;
        public IngameStoreButton 	btnBuy1;
        public IngameStoreButton 	btnBuy2;

		public IapItem 			item { get; protected set; }

		private float 				border = -1f;
		private float 				counter;
		private CurrencyType 		selectedCurrency;

		public void SetItem( IapItem _item )
		{
			string desc = string.Empty;
			System.TimeSpan ts = System.TimeSpan.MinValue;
						
			item = _item;

			// A null item hides every part of the panel; Update then does nothing.
			if( item == null )
			{
				btnBuy1.gameObject.SetActive( false );
                btnBuy2.gameObject.SetActive( false );
				indicatorPurchased.SetActive( false );
				renderImage.gameObject.SetActive( false );
				screenshot.gameObject.SetActive( false );
				countdown.SetActive( false );
				textStandard.gameObject.SetActive( false );
				textWithCountdown.gameObject.SetActive( false );
				return;
			}

			desc = ! string.IsNullOrEmpty( item.locaIdDescription ) ? IngameStore.LocaCallback( item.locaIdDescription ) : string.Empty;
			ts = item.GetTimeLeft();
			
			// A preview prefab takes precedence over a screenshot.
			if( item.previewPrefab != null )
			{
				renderImage.gameObject.SetActive( true );
				screenshot.gameObject.SetActive( false );
                renderImage.texture = StoreStudio.SetPreview( item.studioSet, item.previewPrefab );
			}
			else if( item.screenshot != null )
			{
				renderImage.gameObject.SetActive( false );
				screenshot.gameObject.SetActive( true );
				Vector2 mask = new Vector2( Mathf.Abs( transformMask.rect.width ), Mathf.Abs( transformMask.rect.height ) );
				screenshot.sprite = item.screenshot;

				// The screenshot is sized to a square of the mask's larger side, so it covers the
				// mask. For example, a 300x200 mask gives a 300x300 sprite.
				if( mask.x > mask.y )
				{
					screenshot.rectTransform.sizeDelta = new Vector2( mask.x, mask.x );
				}
				else
				{
					screenshot.rectTransform.sizeDelta = new Vector2( mask.y, mask.y );
				}
			}
			else
			{
				renderImage.gameObject.SetActive( false );
				screenshot.gameObject.SetActive( false );
			}
			
			counter = 0;

			// MinValue and MaxValue both mean not time limited.
			if( ts != System.TimeSpan.MinValue && ts != System.TimeSpan.MaxValue )
			{
				textStandard.gameObject.SetActive( false );
				textWithCountdown.gameObject.SetActive( true );
				
				// Both text fields get the description, so either one is ready whichever is
				// visible.
				textStandard.text = desc;
				textWithCountdown.text = desc;
			
				// Hours are total hours, not wrapped at 24. For example, 1 day 2 h 5 min 3 s shows
				// as "26:05:03".
				textCountdown.text = Mathf.FloorToInt( (float)ts.TotalHours ).ToString( "D2" ) + ":" + ts.Minutes.ToString( "D2" ) + ":" + ts.Seconds.ToString( "D2" ); 
				countdown.SetActive( true );
			}
			else
			{
				textStandard.gameObject.SetActive( true );

				textStandard.text = desc;
				textWithCountdown.text = desc;

				textWithCountdown.gameObject.SetActive( false );
				countdown.SetActive( false );
			}

			bool maxPurchased = item.IsMaxPurchased();
			bool purchasable = item.IsPurchasable();

            btnBuy1.gameObject.SetActive( item.isPurchasableForMoney );
            // btnBuy2 uses coins when the item can be bought for coins and diamonds otherwise.
            btnBuy2.gameObject.SetActive( item.isPurchasableForCoins || item.isPurchasableForDiamonds );

            if( item.isPurchasableForMoney )
            {
                btnBuy1.SetData( item.id, CurrencyType.money, item.price, item.priceValue, item.locked, maxPurchased, OnBuy );
            }

            if( item.isPurchasableForCoins )
            {
                btnBuy2.SetData( item.id, CurrencyType.coins, item.priceCoins.ToString(), item.priceCoins, item.locked, maxPurchased, OnBuy );
            }
            else if( item.isPurchasableForDiamonds )
            {
                btnBuy2.SetData( item.id, CurrencyType.diamonds, item.priceDiamonds.ToString(), item.priceDiamonds, item.locked, maxPurchased, OnBuy );
            }

			indicatorPurchased.SetActive( maxPurchased );
		}
	
		void Update() 
		{
			if( item == null )
			{
				return;
			}

			counter += Time.deltaTime;

			if( counter < 1f )
			{
				return;
			}
			
			// Subtracting 1 rather than resetting to zero keeps the fractional remainder, so ticks
			// stay once per second on average.
			counter--;

			System.TimeSpan ts = item.GetTimeLeft();

			// Only the countdown text is refreshed here; visibility is set only in SetItem.
			if( ts != System.TimeSpan.MinValue && ts != System.TimeSpan.MaxValue )
			{
				textCountdown.text = Mathf.FloorToInt( (float)ts.TotalHours ).ToString( "D2" ) + ":" + ts.Minutes.ToString( "D2" ) + ":" + ts.Seconds.ToString( "D2" ); 
			}
		}

        public void OnBuy( string _id, CurrencyType _currency )
        {
            selectedCurrency = _currency;
            IngameStore.OnBuy( _id, _currency );
        }
    }
}
