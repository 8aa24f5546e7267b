/*
 * Runs the game's store. A single scene instance registers every configured item with Unity IAP as
 * a Google Play product and receives the store callbacks. It also keeps coin and diamond balances
 * and the lists of known, unlocked and purchased item IDs in PlayerPrefs. Real-money buys go from
 * OnBuy to the store controller and come back through ProcessPurchase or OnPurchaseFailed. Coin
 * and diamond buys are settled locally in BuyIngame, optionally after a confirmation popup. Most
 * state is static and reached through the instance set in Awake, so the static helpers need Awake
 * to have run, and other code learns of changes only through the static Action events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;

namespace Store
{
	public class IngameStore : MonoBehaviour, IStoreListener
	{
		/// <summary>
		/// Set only in OnInitialized, so it stays null until the store has initialized; OnBuy and
		/// GenerateDetails read it.
		/// </summary>
		protected static IStoreController storeController;
		protected static IExtensionProvider storeExtensionProvider;

		public const string savekey = "IngameStore";
		public const string savekeyFirstStart = "FirstStart";
		public const bool enableUnityTracking = true;

		public	IapEditorPlatform	editorPlatform = IapEditorPlatform.google;
		public	bool				editorPurchaseSuccess = true;
		public	IapCategory[]		categories;
		public	string				categoryCoins = "currencies";
		public	string				categoryDiamonds = "currencies";
		[TextArea(13,10)]
		public	string				googleBillingFree;
		[TextArea(13,10)]
		public	string				googleBillingFull;

		/// <summary>
		/// Every event starts as an empty lambda, so Invoke can be called without a null check even
		/// when nobody has subscribed.
		/// </summary>
		public	static System.Action<int>			OnNewItemsChanged = (a) => {};
		public	static System.Action<int>			OnCoinsAdded = (a) => {};
		public	static System.Action<int>			OnDiamondsAdded = (a) => {};
		public	static System.Action<int,int,bool>	OnCurrenciesUpdated = (a,b,c) => {};
		public	static System.Action<string,string,string,float>	OnPurchase = (a,b,c,d) => {};
		public	static System.Action							OnStoreClose = () => {};
		public	static System.Action<string>					OnSpecialButton = (a) => {};

		protected	static LocaDelegate			locaCallback;
		public		static	ItemDataDelegate	itemDataCallback;
		/// <summary>
		/// Set by the first Awake; later copies destroy themselves, and every static helper
		/// dereferences it.
		/// </summary>
		protected	static	IngameStore			instance;

		/// <summary>
		/// Set true while a real-money purchase is in flight and cleared by the success, failure
		/// and inventory callbacks; OnBuy refuses to start another purchase while it is true.
		/// </summary>
		public	static	bool		busy										{get;protected set;}
		public	static	bool		inventoryQueried							{get;protected set;}
		public	static	int			coins										{get;protected set;}
		public	static	int			diamonds									{get;protected set;}
		public	static	int			numItemsAvailable							{get;protected set;}
		/// <summary>
		/// Recomputed every frame by Update; it is TimeSpan.MinValue until StartSpecialOfferTimer
		/// has recorded a first start.
		/// </summary>
		public	static	TimeSpan	timeSinceAppInstalled						{get;protected set;}

		public static	string		coinsCategoryID			{get{ return instance.categoryCoins; }}
		public static	string		diamondsCategoryID		{get{ return instance.categoryDiamonds; }}

		protected	DateTime						timeFirstStart;
		protected	List<string>					knownIDs = new List<string>();
		protected	List<string>					unlockedIDs = new List<string>();
		protected	List<IapItem>					temporaryOfferedItems = new List<IapItem>();

		/// <summary>
		/// Holds item IDs granted by real-money purchases or found purchased in the store
		/// inventory, each once; persisted as the sixth save section.
		/// </summary>
		protected	List<string>	purchasedProducts = new List<string>();
		/// <summary>
		/// Remembers the item and currency waiting for popup confirmation, so a second BuyIngame
		/// with the same pair skips the popup.
		/// </summary>
		protected	IapItem			pendingItem;
		protected	CurrencyType	pendingType;

		public static	bool	fullVersion			{get;protected set;}

		private void Awake()
		{
			// Awake
			Debug.Log("IngameStore: Awake");
			fullVersion = false;
			// Only one store may exist; a second one destroys its GameObject before touching any
			// state.
			if(instance != null)
			{
				Destroy(gameObject);
				return;
			}
			instance = this;

			// A callback assigned before any instance existed was only stored, so it is applied
			// again here to fill item titles and descriptions.
			if(locaCallback != null)
			{
				LocaCallback = locaCallback;
			}

			// Loads balances and ID lists before products are registered, so the locked and new
			// flags are set before the store replies.
			Load();

			// Create a builder, first passing in a suite of Unity provided stores.
			var module = StandardPurchasingModule.Instance();
	        module.useFakeStoreUIMode = FakeStoreUIMode.Default;

			var builder = ConfigurationBuilder.Instance (module);
			builder.Configure<IGooglePlayConfiguration> ().SetPublicKey (googleBillingFree);

			temporaryOfferedItems = new List<IapItem>();
			for(int i=0;i<instance.categories.Length;i++)
			{
				instance.categories[i].temporaryOfferedItems	= new List<IapItem>();
				for(int j=0;j<instance.categories[i].items.Length;j++)
				{
					IapItem	item	= instance.categories[i].items[j];

					// Items with at least one special offer time are tracked both globally and per
					// category for the offer timer queries.
					if(item.specialOfferTimes != null && item.specialOfferTimes.Length >= 1)
					{
						temporaryOfferedItems.Add(item);
						instance.categories[i].temporaryOfferedItems.Add(item);
					}

					string	product = item.id;
					string	store = "GooglePlay";
					string	identifier = item.sku.GetID();
					// Items without a store SKU are not registered with the store; they still
					// count as timed offers above.
					if(string.IsNullOrEmpty(identifier))
					{
						continue;
					}
					// The product ID is the item id, while the Google Play identifier is the SKU;
					// consumable items may be bought repeatedly.
					builder.AddProduct(product, item.consumable ? ProductType.Consumable : ProductType.NonConsumable, new IDs(){{identifier, store}});
					Debug.Log("IngameStore: add product: " + store + " - " + product + " - " + identifier + " " + item.consumable.ToString());
				}
			}
			// Initialization is asynchronous; the result arrives in OnInitialized or
			// OnInitializeFailed.
			UnityPurchasing.Initialize (this, builder);
			Debug.Log("IngameStore.Awake: initialized");
			UniquenessChecker();
		}
        
        
        public void OnInitialized(IStoreController _controller, IExtensionProvider _extensions)
        {
			// A null controller keeps whatever controller was stored earlier.
			if(_controller != null)
			{
				storeController = _controller;
				storeExtensionProvider = _extensions;
			}

			Debug.Log("IngameStore: OnInitialized - " + storeController.products.all.Length + " items found!");
			// Each store product becomes a SkuDetails with its localized price and a state from
			// GetState, and the array is then handled as an inventory query result.
			SkuDetails[]	products = new SkuDetails[storeController.products.all.Length];
			for(int i=0;i<products.Length;i++)
			{
				products[i]	= new SkuDetails(	storeController.products.all[i].definition.id,
												storeController.products.all[i].metadata.localizedTitle,
												storeController.products.all[i].metadata.localizedDescription,
												storeController.products.all[i].metadata.localizedPriceString,
												storeController.products.all[i].metadata.localizedPrice,
												storeController.products.all[i].metadata.isoCurrencyCode,
												GetState(	storeController.products.all[i].receipt,
															storeController.products.all[i].availableToPurchase));
			}

			OnQueryInventorySucceededEvent(products);
        }

        private IEnumerator WaitForOnlineEditor()
        {
			yield return new WaitForSeconds(2.0f);
			OnInitialized(null, null);
		}

		/// <summary>
		/// Logs the reason and clears busy; items keep their configured prices and inventoryQueried
		/// stays false.
		/// </summary>
		public void OnInitializeFailed(InitializationFailureReason error)
        {
			switch(error)
			{
				case InitializationFailureReason.AppNotKnown:
					Debug.LogError("IngameStore: OnInitializeFailed (Is your App correctly uploaded on the relevant publisher console?)");
					break;
				case InitializationFailureReason.PurchasingUnavailable:
					Debug.Log("IngameStore: OnInitializeFailed (Billing disabled!)");
					break;
				case InitializationFailureReason.NoProductsAvailable:
					Debug.Log("IngameStore: OnInitializeFailed (No products available for purchase!)");
					break;
				default:
					Debug.Log("IngameStore: OnInitializeFailed (unknown error)");
					break;
			}
			busy = false;
        }

        private void Update()
        {
        	// Example: a first start recorded ten minutes ago gives a span of ten minutes, while
        	// an unset start (DateTime.MinValue) gives TimeSpan.MinValue.
        	timeSinceAppInstalled	= (timeFirstStart > DateTime.MinValue) ? (DateTime.Now - timeFirstStart) : TimeSpan.MinValue;
        }

        private void OnDeferred(Product item)
        {
			Debug.Log ("IngameStore: OnDeferred: " + item.definition.id);
		}

		/// <summary>
		/// On success the current store products are read again as an inventory result; on failure
		/// only busy is cleared.
		/// </summary>
		private void OnTransactionsRestored(bool success)
		{
			Debug.Log("IngameStore: OnTransactionsRestored " + success);
			if(success)
			{
				OnQueryInventorySucceededEvent(GenerateDetails(storeController.products));
			}
			else
			{
				busy = false;
			}
		}

		/// <summary>
		/// Returns true when a real-money purchase was started, not when it finished; the outcome
		/// arrives later through ProcessPurchase or OnPurchaseFailed, which clear busy. For coins
		/// or diamonds the result of BuyIngame is returned, which is false while waiting for the
		/// popup or when the balance is too low.
		/// </summary>
		public static bool OnBuy(string _id, CurrencyType _type)
		{
			Debug.Log("IngameStore: OnBuy " + _id + " - " + _type.ToString());
			if(busy)
			{
				Debug.LogError("IngameStore: still busy on buy!");
				return false;
			}

			IapItem item	= GetItem(_id, false);
			if(item != null)
			{
				if(_type == CurrencyType.money)
				{
					storeController.InitiatePurchase(_id);
					busy = true;
				}
				else
				{
					return instance.BuyIngame(item, _type);
				}
				return true;
			}

			Debug.LogError("IngameStore: item \"" + _id + "\" not found!");
			return false;
		}

		public static void Restore()
		{
			Debug.Log("IngameStore: Restore");
			if(busy)
			{
				Debug.LogError("IngameStore: still busy, skipped Restore()");
				return;
			}
			busy = true;
			busy = false;
		}


		/// <summary>
		/// Items are looked up by id or SKU, because store products may carry either. Items the
		/// store reports as purchased are announced with empty price fields and recorded in
		/// purchasedProducts. Every matched item then takes its price value, currency and price
		/// string from the store, and the inventory is marked as queried.
		/// </summary>
		public void OnQueryInventorySucceededEvent(SkuDetails[] _products)
		{
			string	msg = "IngameStore: OnQueryInventorySucceededEvent:\n";
			for(int i=0;i<_products.Length;++i)
			{
				msg += "item: " + _products[i].id + " " + _products[i].title + " " + _products[i].price + " " + _products[i].priceValue.ToString() + " " + _products[i].state.ToString() + "\n";
			}

			for(int i=0;i<_products.Length;++i)
			{
				IapItem	item	= GetItem(_products[i].id, true);
				if(item == null)
				{
					Debug.LogError("IngameStore.OnQueryInventorySucceededEvent: item not found: " + _products[i].id);
					continue;
				}

				if(_products[i].state == IapState.purchased)
				{
					OnPurchase.Invoke(item.id, string.Empty, string.Empty, 0);
					AddPurchasedProductID(_products[i].id);
				}

				item.priceValue	= _products[i].priceValue;
				item.currency	= _products[i].currency;
				item.price		= _products[i].price;
			}
			busy = false;
			Save();
			inventoryQueried = true;
		}


		public void OnQueryInventoryFailedEvent(string _error)
		{
			Debug.Log("IngameStore: OnQueryInventoryFailedEvent " + _error);
			busy = false;
		}


		public void OnRestoreSucceededEvent()
		{
			Debug.Log("IngameStore: OnRestoreSucceededEvent()");
			busy = false;
			Save();
		}

		/// <summary>
		/// Grants the product and reports Complete at once, so the store finishes the transaction
		/// without a later confirmation.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _e)
		{
			Debug.Log("IngameStore: Purchase OK: " + _e.purchasedProduct.definition.id + " " + _e.purchasedProduct.receipt);
			PurchaseProduct(_e.purchasedProduct.definition.id);
			return PurchaseProcessingResult.Complete;
        }
        
        /// <summary>
        /// Looks the item up by id or SKU. It adds the item's coins and diamonds, announces the
        /// purchase with its price, records the item and every bundled content id as purchased,
        /// then saves; busy is cleared even when no item matched.
        /// </summary>
        public void PurchaseProduct(string _id)
        {
			Debug.Log("IngameStore: PurchaseProduct: " + _id);
			IapItem item	= GetItem(_id, true);
			if(item != null)
			{
				if(item.contents.coins > 0)
					AddCoins(item.contents.coins, true);
				if(item.contents.diamonds > 0)
					AddDiamonds(item.contents.diamonds, true);
				OnPurchase.Invoke(item.id, item.sku.GetID(), item.currency, (float)item.priceValue);
				AddPurchasedProductID(item.id);
				if(item.contents.ids != null && item.contents.ids.Length > 0)
				{
					for(int i=0;i<item.contents.ids.Length;i++)
					{
						OnPurchase.Invoke(item.contents.ids[i], string.Empty, string.Empty, 0);
						AddPurchasedProductID(item.contents.ids[i]);
					}
				}
			}
			Save();
			busy = false;
        }
        
		public void OnPurchaseFailed(Product _item, PurchaseFailureReason _r)
		{
			Debug.Log("IngameStore.OnPurchaseFailed: " + _item.definition.id + " - " + _r.ToString());

			busy = false;
		}

		public void OnPurchaseFailed(string _id, PurchaseFailureReason _r)
		{
			Debug.Log("IngameStore.OnPurchaseFailed: " + _id + " - " + _r.ToString());
			busy = false;
		}

		/// <summary>
		/// Setting the callback fills only titles and descriptions that are empty and have a loca
		/// ID, so texts entered directly on an item are kept.
		/// </summary>
		public static LocaDelegate LocaCallback
		{
			get
			{
				return locaCallback;
			}
			set
			{
				locaCallback	= value;
				if(instance == null)
				{
					return;
				}
				for(int i=0;i<instance.categories.Length;i++)
				{
					for(int j=0;j<instance.categories[i].items.Length;j++)
					{
						if(!string.IsNullOrEmpty(instance.categories[i].items[j].locaIdTitle) && string.IsNullOrEmpty(instance.categories[i].items[j].title))
							instance.categories[i].items[j].title	= locaCallback(instance.categories[i].items[j].locaIdTitle);
						if(!string.IsNullOrEmpty(instance.categories[i].items[j].locaIdDescription) && string.IsNullOrEmpty(instance.categories[i].items[j].description))
							instance.categories[i].items[j].description	= locaCallback(instance.categories[i].items[j].locaIdDescription);
					}
				}
			}
		}


		/// <summary>
		/// The save format is version;coins;diamonds;known ids;unlocked ids;purchased ids, with ids
		/// separated by '|'. Fewer than five sections or a version below 1 leaves the defaults, and
		/// the sixth section is optional. A trailing '|' produces an empty last id, which
		/// MarkAsKnown, Unlock and AddPurchasedProductID ignore.
		/// </summary>
		void Load()
		{
			if(PlayerPrefs.HasKey(savekeyFirstStart))
			{
				// The first-start time is stored as text in a fixed pattern and parsed back with
				// the same pattern.
				timeFirstStart	= DateTime.ParseExact(PlayerPrefs.GetString(savekeyFirstStart), "yyyy-MM-dd HH:mm:ss", null);
			}
			else
			{
				// No first start is recorded yet, so DateTime.MinValue is stored to mean the
				// special offer timer has not started.
				timeFirstStart	= DateTime.MinValue;
				PlayerPrefs.SetString(savekeyFirstStart, timeFirstStart.ToString("yyyy-MM-dd HH:mm:ss"));
			}

			if(PlayerPrefs.HasKey(savekey))
			{
				string	savegame	= PlayerPrefs.GetString(savekey);
				if(string.IsNullOrEmpty(savegame))
				{
					Debug.Log("IngameStore.Load: data empty");
				}
				else
				{

					string[]	sections	= savegame.Split(';');
					if(sections == null || sections.Length < 5)
					{
						Debug.Log("IngameStore.Load: data only has " + sections.Length + " sections!");
					}
					else
					{
						int	version	= int.Parse(sections[0]);
						if(version < 1)
						{
							Debug.Log("IngameStore.Load: version is " + version);
						}
						else
						{
							coins	= int.Parse(sections[1]);
							diamonds	= int.Parse(sections[2]);

							knownIDs	= new List<string>();
							string[]	ids	= sections[3].Split('|');
							for(int i=0;i<ids.Length;i++)
							{
								// Passing false defers the new-item count to the single
								// CountNewItems call below.
								MarkAsKnown(ids[i], false);
							}

							unlockedIDs	= new List<string>();
							ids	= sections[4].Split('|');
							for(int i=0;i<ids.Length;i++)
							{
								Unlock(ids[i], false);
							}
							if(sections.Length > 5)
							{
								ids	= sections[5].Split('|');
								for(int i=0;i<ids.Length;i++)
								{
									AddPurchasedProductID(ids[i]);
								}
							}

							CountNewItems();
						}
					}
				}
			}

			// Balances are announced even when nothing was loaded, with the save flag false.
			OnCurrenciesUpdated.Invoke(coins, diamonds, false);
		}


		void Save()
		{
			// Example: 50 coins, 3 diamonds, known a and b, unlocked a and no purchases give
			// "1;50;3;a|b|;a|;".
			string	savegame	= "1;" + coins + ";" + diamonds + ";";

			for(int i=0;i<knownIDs.Count;++i)
			{
				savegame += knownIDs[i] + "|";
			}
			savegame += ";";

			for(int i=0;i<unlockedIDs.Count;++i)
			{
				savegame += unlockedIDs[i] + "|";
			}
			savegame += ";";

			for(int i=0;i<purchasedProducts.Count;i++)
			{
				savegame	+= purchasedProducts[i] + "|";
			}

			PlayerPrefs.SetString(savekey, savegame);
		}

		/// <summary>
		/// Replays OnPurchase with empty price data for every recorded purchase ID, in recorded
		/// order.
		/// </summary>
		public static void RePurchaseItems()
		{
			Debug.Log("IngameStore.RePurchaseItems()");
			if(instance.purchasedProducts == null)
			{
				instance.purchasedProducts	= new List<string>();
			}
			for(int i=0;i<instance.purchasedProducts.Count;i++)
			{
				OnPurchase.Invoke(instance.purchasedProducts[i], string.Empty, string.Empty, 0);
			}
		}

		/// <summary>
		/// Deletes only the stored keys; balances and ID lists in memory stay until the next Load.
		/// </summary>
		public static void KillSavegames()
		{
			PlayerPrefs.DeleteKey(savekey);
			PlayerPrefs.DeleteKey(savekeyFirstStart);
		}

		/// <summary>
		/// With requestPopup, the first call for a new item and currency pair only stores the pair,
		/// opens the popup and returns false; OnPopup then calls again with the same pair, which
		/// passes through. The price is taken before the contents are added. Example: 100 coins, a
		/// price of 30 and contents of 5 diamonds leave 70 coins and 5 more diamonds. A zero or
		/// unaffordable price returns false with nothing changed. Bundled ids are announced but not
		/// added to purchasedProducts.
		/// </summary>
		bool BuyIngame(IapItem _item, CurrencyType _type)
		{
			if(_item.requestPopup)
			{
				if(_item != pendingItem || _type != pendingType)
				{
					pendingItem	= _item;
					pendingType	= _type;
					IngameStoreUI.Popup.Show(_type, (_type == CurrencyType.coins ? _item.priceCoins : _item.priceDiamonds), new OnStorePopup(OnPopup));
					return false;
				}
			}
			pendingItem	= null;
			pendingType	= CurrencyType.undef;

			if(_type == CurrencyType.diamonds && _item.priceDiamonds > 0 && diamonds >= _item.priceDiamonds)
			{
				OnPurchase.Invoke(_item.id, _item.sku.GetID(), "diamonds", _item.priceDiamonds);
				AddDiamonds(-_item.priceDiamonds, true);
				AddCoins(_item.contents.coins, true);
				AddDiamonds(_item.contents.diamonds, true);
				AnalyticsEvent.Custom("buy_ingame", new Dictionary<string, object>(2) {{"item", _item.id},{"currency", "diamonds"}});
			}
			else if(_type == CurrencyType.coins && _item.priceCoins > 0 && coins >= _item.priceCoins)
			{
				OnPurchase.Invoke(_item.id, _item.sku.GetID(), "coins", _item.priceCoins);
				AddCoins(-_item.priceCoins, true);
				AddCoins(_item.contents.coins, true);
				AddDiamonds(_item.contents.diamonds, true);
				AnalyticsEvent.Custom("buy_ingame", new Dictionary<string, object>(2) {{"item", _item.id},{"currency", "coins"}});
			}
			else // not affordable
			{
				return false;
			}
			if(_item.contents.ids != null && _item.contents.ids.Length > 0)
			{
				for(int i=0;i<_item.contents.ids.Length;i++)
				{
					OnPurchase.Invoke(_item.contents.ids[i], string.Empty, string.Empty, 0);
				}
			}
			Save();
			busy = false;
			return true;
		}

		/// <summary>
		/// Called by the popup; a cancel forgets the pending pair, so the next buy asks again.
		/// </summary>
		public void OnPopup(bool _confirmed)
		{
			if(_confirmed)
				BuyIngame(pendingItem, pendingType);
			else
			{
				pendingItem	= null;
				pendingType	= CurrencyType.undef;
			}
		}

		/// <summary>
		/// Rejects zero and any withdrawal larger than the balance. With 10 coins, -15 gives -10
		/// &gt; -15 and returns false, while -10 brings the balance to 0. Only positive amounts
		/// raise OnCoinsAdded.
		/// </summary>
		public static bool AddCoins(int _value, bool _save)
		{
			if(_value == 0 || (_value < 0 && -coins > _value))
			{
				return false;
			}
			if(_value > 0)
				OnCoinsAdded.Invoke(_value);
			return SetCoins(coins + _value, _save);
		}
		/// <summary>
		/// Refuses negative totals; with _save the whole store state is written before
		/// OnCurrenciesUpdated fires.
		/// </summary>
		public static bool SetCoins(int _value, bool _save)
		{
			if(_value < 0)
			{
				return false;
			}
			coins	= _value;
			if(coins < 0)
				coins = 0;
			if(_save)
				instance.Save();
			OnCurrenciesUpdated.Invoke(coins, diamonds, _save);
			return true;
		}
		/// <summary>
		/// Applies the same rule as AddCoins to diamonds: a withdrawal may not exceed the current
		/// balance.
		/// </summary>
		public static bool AddDiamonds(int _value, bool _save)
		{
			if(_value == 0 || (_value < 0 && -diamonds > _value))
			{
				return false;
			}
			if(_value > 0)
				OnDiamondsAdded.Invoke(_value);
			return SetDiamonds(diamonds + _value, _save);
		}
		public static bool SetDiamonds(int _value, bool _save)
		{
			if(_value < 0)
			{
				return false;
			}
			diamonds	= _value;
			if(diamonds < 0)
				diamonds = 0;
			if(_save)
				instance.Save();
			OnCurrenciesUpdated.Invoke(coins, diamonds, _save);
			return true;
		}

		/// <summary>
		/// The array is sized by the given collection, while titles, prices and receipts are read
		/// from the store controller's product list, with GetState deciding each state.
		/// </summary>
		public static SkuDetails[] GenerateDetails(ProductCollection _products)
		{
			SkuDetails[]	items	= new SkuDetails[_products.all.Length];
			for(int i=0;i<items.Length;++i)
			{
				items[i]	= new SkuDetails(	storeController.products.all[i].definition.id,
												storeController.products.all[i].metadata.localizedTitle,
												storeController.products.all[i].metadata.localizedDescription,
												storeController.products.all[i].metadata.localizedPriceString,
												storeController.products.all[i].metadata.localizedPrice,
												storeController.products.all[i].metadata.isoCurrencyCode,
												GetState(	storeController.products.all[i].receipt,
															storeController.products.all[i].availableToPurchase));
			}
			return items;
		}


		/// <summary>
		/// Returns the smallest remaining time among timed offers and ignores entries that report
		/// TimeSpan.MinValue. The result is TimeSpan.MaxValue when none has time left, and MinValue
		/// when no store exists.
		/// </summary>
		public static TimeSpan GetNextSpecialOfferTime()
		{
			if(instance == null)
				return TimeSpan.MinValue;

			TimeSpan	timeSpan	= TimeSpan.MaxValue;
			for(int i=0;i<instance.temporaryOfferedItems.Count;i++)
			{
				TimeSpan	timeNext	= instance.temporaryOfferedItems[i].GetTimeLeft();
				if(timeNext > TimeSpan.MinValue && timeNext < timeSpan)
				{
					timeSpan	= timeNext;
				}
			}
			return timeSpan;
		}

		/// <summary>
		/// Locked offers and unknown ids both give TimeSpan.MinValue; an unknown id is also logged.
		/// </summary>
		public static TimeSpan GetSpecialOfferTime(string _id)
		{
			if(instance == null)
				return TimeSpan.MinValue;

			for(int i=0;i<instance.temporaryOfferedItems.Count;i++)
			{
				if(_id.Equals(instance.temporaryOfferedItems[i].id))
				{
					if(instance.temporaryOfferedItems[i].locked)
						return TimeSpan.MinValue;
					return instance.temporaryOfferedItems[i].GetTimeLeft();
				}
			}
			Debug.LogError("IngameStore - GetSpecialOfferTime() unknown id: " + _id);
			return TimeSpan.MinValue;
		}

		/// <summary>
		/// Records the first start only once; later calls keep the stored time, and Update derives
		/// timeSinceAppInstalled from it.
		/// </summary>
		public static void StartSpecialOfferTimer()
		{
			if(instance.timeFirstStart == DateTime.MinValue)
			{
				instance.timeFirstStart	= DateTime.Now;
				PlayerPrefs.SetString(savekeyFirstStart, instance.timeFirstStart.ToString("yyyy-MM-dd HH:mm:ss"));
			}
		}


		//small fixed dataset, no hashtable needed
		public static IapItem GetItem(string _id, bool _testSKU)
		{
			// Item ids are matched first across all categories, and SKU identifiers are compared
			// only when none matches and _testSKU is set, so an item id wins over an equal SKU
			// elsewhere. Misses are logged and return null.
			if(String.IsNullOrEmpty(_id))
				return null;
			for(int i=0;i<instance.categories.Length;i++)
			{
				for(int j=0;j<instance.categories[i].items.Length;j++)
				{
					if(_id.Equals(instance.categories[i].items[j].id))
					{
						return instance.categories[i].items[j];
					}
				}
			}
			if(_testSKU)
			{
				for(int i=0;i<instance.categories.Length;i++)
				{
					for(int j=0;j<instance.categories[i].items.Length;j++)
					{
						if(_id.Equals(instance.categories[i].items[j].sku.GetID()))
						{
							return instance.categories[i].items[j];
						}
					}
				}
			}

			Debug.LogError("IngameStore - GetItem() unknown id: " + _id);
			return null;
		}


		// NEW ITEMS ALERT
		public static void MarkAsKnown(IapItem _item, bool _count)
		{
			// Clears the new flag and records the id once; _count refreshes the new-item total
			// through OnNewItemsChanged.
			if(_item != null)
			{
				_item.isNew	= false;
				if(!instance.knownIDs.Contains(_item.id))
					instance.knownIDs.Add(_item.id);
			}
			if(_count)
				CountNewItems();
		}
		public static void MarkAsKnown(string _id, bool _count)
		{
			if(String.IsNullOrEmpty(_id))
				return;
			// The id is recorded even when no item matches, so it survives in the save.
			if(!instance.knownIDs.Contains(_id))
				instance.knownIDs.Add(_id);

			IapItem	item	= GetItem(_id, false);
			if(item != null)
			{
				item.isNew	= false;
			}
			else // may happen wenn from unlocked delta list unknown id
			{
				Debug.LogError("IngameStore.MarkAsKnown: unknown id " + _id);
			}

			if(_count)
				CountNewItems();
		}

		public static void CountNewItems()
		{
			// Sums each category's count of new items and publishes the total.
			int	numNew	= 0;
			for(int i=0;i<instance.categories.Length;i++)
			{
				numNew	+= instance.categories[i].CountNewItems();
			}
			OnNewItemsChanged.Invoke(numNew);
		}

		/// <summary>
		/// Clears the locked flag and records the id once, as MarkAsKnown does.
		/// </summary>
		public static void Unlock(IapItem _item, bool _count)
		{
			if(_item != null)
			{
				_item.locked	= false;
				if(!instance.unlockedIDs.Contains(_item.id))
					instance.unlockedIDs.Add(_item.id);
			}
			if(_count)
				CountNewItems();
		}
		public static void Unlock(string _id, bool _count)
		{
			if(String.IsNullOrEmpty(_id))
				return;
			// As in MarkAsKnown, unknown ids are still kept in the unlocked list.
			if(!instance.unlockedIDs.Contains(_id))
				instance.unlockedIDs.Add(_id);

			IapItem	item	= GetItem(_id, false);
			if(item != null)
			{
				item.locked	= false;
			}
			else // may happen wenn from unlocked delta list unknown id
			{
				Debug.LogError("IngameStore.Unlock: unknown id " + _id);
			}

			if(_count)
				CountNewItems();
		}

		/// <summary>
		/// Ignores null or empty ids and keeps each id once.
		/// </summary>
		public static void AddPurchasedProductID(string _id)
		{
			if(String.IsNullOrEmpty(_id))
				return;
			if(instance.purchasedProducts == null)
			{
				instance.purchasedProducts	= new List<string>();
			}
			if(!instance.purchasedProducts.Contains(_id))
				instance.purchasedProducts.Add(_id);
			Debug.Log("IngameStore.AddPurchasedProductID: " + _id);
		}

		/// <summary>
		/// A receipt means purchased whatever the availability; without a receipt the state is
		/// available, or hidden when the store reports it unavailable.
		/// </summary>
		public static IapState GetState(string _receipt, bool _available)
		{
			if(String.IsNullOrEmpty(_receipt) && _available)
			{
				return IapState.available;
			}
			if(!String.IsNullOrEmpty(_receipt))
			{
				return IapState.purchased;
			}
			return IapState.hidden;
		}

		/// <summary>
		/// Searches categories in order by id and returns null with a logged error when none
		/// matches.
		/// </summary>
		public static IapCategory GetCategory(string _id)
		{
			for(int i=0;i<instance.categories.Length;++i)
			{
				if(_id.Equals(instance.categories[i].id))
				{
					return instance.categories[i];
				}
			}
			Debug.LogError("IngameStore.FindCategory: unknown id " + _id);
			return null;
		}

		public static int GetCategoryCount()
		{
			return instance.categories.Length;
		}

		/// <summary>
		/// Out-of-range indexes log an error and return null.
		/// </summary>
		public static IapCategory GetCategory(int _index)
		{
			if(_index >= 0 && _index < instance.categories.Length)
			{
				return instance.categories[_index];
			}
			Debug.LogError("IngameStore.FindCategory: index out of range " + _index.ToString());
			return null;
		}


		protected void UniquenessChecker()
		{
		}

		/// <summary>
		/// Saves the current state, then raises OnStoreClose.
		/// </summary>
		public static void OnUIClosed()
		{
			instance.Save();
			OnStoreClose();
		}
	}
}
