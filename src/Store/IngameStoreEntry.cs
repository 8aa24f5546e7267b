/*
 * Fills one reusable store list row with either an item or a category. SetItem and SetCategory set
 * icon, title, count and indicator objects, then compute a sortValue. They also reset the row's
 * selected look. A static field holds the one selected row across all entries: Select unmarks the
 * previous one before marking itself. OnClick selects the row and reports it to IngameStoreUI.
 * Compare orders rows by sortValue.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Store
{
	public class IngameStoreEntry : MonoBehaviour
	{
		public Image			icon;
		public Text				txtTitle;
		public Text				txtCount;
		public GameObject		objNotifier;
		public Text				txtNotifier;
		public GameObject		bgActive;
		public GameObject		bgSelected;
		public GameObject		indicatorLocked;
		public GameObject		indicatorTemporary;
		public GameObject		indicatorPurchased;
		public GameObject		indicatorNew;
		public GameObject		indicatorStackable;
		public GameObject		indicatorCoins;
		public GameObject		indicatorDiamonds;
		public GameObject		indicatorMoney;
		public Text				txtContentCoins;
		public GameObject		contentCoins;
		public Text				txtContentDiamonds;
		public GameObject		contentDiamonds;
		public IngameStoreButton	purchaseButton;

		public IapItem			item { get; protected set; }
		public IapCategory		category { get; protected set; }

		/// <summary>
		/// Shared by every entry, so at most one row shows the selected background at a time.
		/// </summary>
		protected static IngameStoreEntry		selected;
		protected IapItem						nextTemporaryItem;
		protected bool							purchasable;
		protected int							sortValue;
		protected int							count;
		protected int							max;
		protected bool							temporary;

		/// <summary>
		/// A null item hides the row, which lets a list show fewer rows than it has slots.
		/// </summary>
		public void SetItem( IapItem _item )
		{
			gameObject.SetActive( _item != null );

			if( _item == null )
			{
				return;
			}

			// The callback fills count and max. max > 1 means a limited stack, and max < 0 means
			// unlimited (consumable).
			IngameStore.itemDataCallback( _item.id, out count, out max );
			
			item = _item;

			System.TimeSpan ts = _item.GetTimeLeft();
			// Time left of MinValue or MaxValue means the item is not time limited; any value in
			// between marks it temporary.
			temporary = ts > System.TimeSpan.MinValue && ts < System.TimeSpan.MaxValue;
			nextTemporaryItem = temporary ? _item : null;

			purchasable = _item.IsPurchasable();

			if( item.type == IapType.currency )
			{
				contentCoins.SetActive( item.contents.coins > 0 );
				contentDiamonds.SetActive( item.contents.diamonds > 0 );
				txtContentCoins.text = item.contents.coins.ToString();
				txtContentDiamonds.text = item.contents.diamonds.ToString();
			}

			if( icon != null )
			{
				icon.sprite = item.icon;
			}

			if( txtTitle != null )
			{
				txtTitle.text = IngameStore.LocaCallback( item.locaIdTitle );
			}

			if( txtCount != null )
			{
				string countText;

				// For example, with max 3 and count 1, the limited text gets %MAX% → 3 and then
				// %COUNT% → 1. When max is 0 or 1, the count label is empty.
				if( max > 1 )
				{
					countText = IngameStore.LocaCallback( "STORE_COUNT_LIMITED" ).Replace( "%MAX%", max.ToString() );
				}
				else if ( max < 0 )
				{
					countText = IngameStore.LocaCallback( "STORE_COUNT_COSUMABLE" );
				}
				else
				{
					countText = string.Empty;
				}

				txtCount.text = countText.Replace( "%COUNT%", count.ToString() );
			}
			
			SetActive( indicatorStackable, max < 0 || max > 1 );
			SetActive( indicatorTemporary, temporary && purchasable );
			SetActive( indicatorPurchased, item.IsMaxPurchased() );
			SetActive( indicatorNew, item.isNew && purchasable );
			SetActive( indicatorLocked, item.locked );
			SetActive( indicatorCoins, purchasable && item.isPurchasableForCoins );
			SetActive( indicatorDiamonds, purchasable && item.isPurchasableForDiamonds );
			SetActive( indicatorMoney, purchasable && item.isPurchasableForMoney );

			sortValue = item.priority;

			// Locked rows get +1000. Rows that are not purchasable get +10000, but only when they
			// are not locked, because of the else-if.
			if( item.locked )
			{
				sortValue += 1000;
			}
			else if( ! purchasable )
			{
				sortValue += 10000;
			}

			if( purchaseButton != null )
			{
                purchaseButton.SetData( _item.id, _item.firstCurrencyType, _item.firstCurrencyString, _item.firstCurrencyValue, item.locked, item.IsMaxPurchased() );
			}
		
			// Clears any selected look left from earlier contents of this row.
			MarkAsSelected( false );
		}

		public void SetCategory( IapCategory _cat )
		{
			category = _cat;
			gameObject.SetActive( category != null );

			if( category == null )
			{
				return;
			}

			// A category counts as purchasable if at least one of its items is. With none, the row
			// shows the locked indicator and gets +10000.
			int active = 0;

			for( int i = 0; i < category.items.Length; i++ )
			{
				if( category.items[ i ].IsPurchasable() )
				{
					active++;
				}
			}

			purchasable = active > 0;

			if( icon != null )
			{
				icon.sprite = category.icon;
			}

			if( txtTitle != null )
			{
				txtTitle.text = IngameStore.LocaCallback( category.locaIdTitle );
			}

			if( txtCount != null )
			{
				txtCount.text = count.ToString() + "/" + max.ToString();
			}

			SetNotifier( category.numNew );

			nextTemporaryItem = category.GetNextTemporaryItem();

			SetActive( indicatorTemporary, nextTemporaryItem != null && purchasable );
			SetActive( indicatorNew, _cat.numNew > 0 && purchasable );
			SetActive( indicatorLocked, ! purchasable );
			
			sortValue = category.priority;

			if( ! purchasable )
			{
				sortValue += 10000;
			}

			MarkAsSelected( false );
		}

		public void OnClick()
		{
			Select();
			IngameStoreUI.OnEntry( this );
		}

		public void Select()
		{
			if( selected != null )
			{
				selected.MarkAsSelected( false );
			}
			
			selected = this;
			MarkAsSelected( true );
		}

		public void MarkAsSelected( bool _selected )
		{
			if( bgActive != null )
			{
				bgActive.SetActive( ! _selected );
			}

			if( bgSelected != null )
			{
				bgSelected.SetActive( _selected );
			}

			// Selecting a row hides its "new" badge.
			if( _selected )
			{
				SetActive( indicatorNew, false );
			}
		}

		/// <summary>
		/// Larger sortValue ranks first: for 10005 against 5 this returns -1, putting _a ahead.
		/// Equal values return 0.
		/// </summary>
		public static int Compare( IngameStoreEntry _a, IngameStoreEntry _b )
		{
			if( _a.sortValue == _b.sortValue )
			{
				return 0;
			}
			
			return _a.sortValue < _b.sortValue ? 1 : -1;
		}

		protected void SetActive( GameObject _obj, bool _active )
		{
			if( _obj != null )
			{
				_obj.SetActive( _active );
			}
		}

		public void SetNotifier( int _num )
		{
			if( objNotifier != null )
			{
				objNotifier.SetActive( _num > 0 );
			}

			if( txtNotifier != null )
			{
				txtNotifier.text = _num.ToString();
			}
		}
	}
}
