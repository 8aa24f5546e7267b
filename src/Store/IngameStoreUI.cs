/*
 * Controls the in-game store screen through static methods that use one instance stored in Awake.
 * Awake sets up every child IngameStorePage and subscribes to store currency and purchase events.
 * The Show methods call SetMode, which sets the animator's "mode" integer, toggles the background,
 * clears the old page and picks the matching page. They then hand that page its content. A
 * purchase only raises a flag that LateUpdate turns into one page update per frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace Store {
    public class IngameStoreUI : MonoBehaviour {
        
        // MAIN ELEMENTS
        public Text textCoins;
        public Text textDiamonds;
        public Animator animator;
        public IngameStorePopup popup;
        public IngameStoreSelection selection;

        public RectTransform panel;
        public GameObject btnClose;
        public GameObject btnRestore;
        public GameObject header;
        public IngameStoreBackground background;
        public GameObject scroll;

        // BUSY ANIMATION
        private float busyCounter = 0;

        // OTHER STUFF
        public float sizeEntries = 190;

        /// <summary>
        /// Mode and OnlineState are not used here; SetMode switches on IapCategoryType instead.
        /// </summary>
        public enum Mode { undef, hidden, overview, category, item };
        public enum OnlineState { undef, offline, busy, online };

        public float busySpeed = 1.2f;
        public float hideDelay = 1;

        public string offlineString = "---";

        private static IngameStoreUI instance;

        /// <summary>
        /// busyStrings has four entries. Update adds busySpeed per second and wraps at 4, so with
        /// 1.2 each string shows about 0.83 s. The index freezes while the store is not busy.
        /// </summary>
        private static int busyIndex = 0;
        private static string[] busyStrings = new string[] { String.Empty, ".", "..", "..." };

        private string idToBuy;

        private List<IngameStoreEntry> listEntries = new List<IngameStoreEntry>();

        public static bool show {
            get;
            protected set;
        }

        protected IapCategory currentCategory;
        protected int currentSubCategory;

        protected IngameStorePage[] pages;
        protected IngameStorePage currentpage;

        // Use this for initialization
        void Awake() {
            instance = this;

            listEntries = new List<IngameStoreEntry>();

            // init pages
            pages = GetComponentsInChildren<IngameStorePage>(true);
            // Passing true includes inactive children, so pages hidden at startup are found and
            // set up too.
            for (int p = 0; p < pages.Length; ++p) {
                pages[p].Init();
            }

            // initialize text fields
            OnCurrenciesUpdated(IngameStore.coins, IngameStore.diamonds, false);

            // The handlers are added here and never removed.
            IngameStore.OnCurrenciesUpdated += OnCurrenciesUpdated;
            IngameStore.OnPurchase += OnPurchase;
        }

        void Start() {
            btnRestore.SetActive(false);
        }

        // Update is called once per frame
        void Update() {
            // update busy animation
            if (IngameStore.busy) {
                instance.busyCounter += instance.busySpeed * Time.deltaTime;
                if (instance.busyCounter >= busyStrings.Length)
                {
                    instance.busyCounter = 0;
                }
                busyIndex = (int)instance.busyCounter;
            }
        }
        
        /// <summary>
        /// Set by OnPurchase and cleared in LateUpdate, so several purchases in one frame cause a
        /// single UpdateOnPurchase, run after all Updates.
        /// </summary>
        protected bool purchased = false;
        void LateUpdate() {
            if (purchased) {
                if (currentpage != null) {
                    currentpage.UpdateOnPurchase();
                }
                purchased = false;
            }
        }
        
        /// <summary>
        /// Only "close", "restore" and "overview" are handled; other ids are ignored without a
        /// message.
        /// </summary>
        public void OnClick(string _id) {
            if (String.IsNullOrEmpty(_id)) {
                Debug.LogError("IngameStoreUI.OnClick(null)");
                return;
            }

            if (_id.Equals("close")) {
                Close();
            } else if (_id.Equals("restore")) {
                IngameStore.Restore();
                OnPlaySound(IngameStoreSound.button1);
            } else if (_id.Equals("overview")) {
                ShowOverview();
                OnPlaySound(IngameStoreSound.button1);
            }
        }

        public void OnClose() {
            Close();
        }

        public static string GetBusyString() {
            return busyStrings[busyIndex];
        }

        public static string GetOfflineString() {
            return instance.offlineString;
        }

        /// <summary>
        /// Returns true when something was closed. An open popup is closed first and the store
        /// stays visible. Otherwise the store is hidden; wasOpen reads the animator mode, where -1
        /// is the hidden value from SetMode. IngameStore.OnUIClosed runs even if the store was
        /// already hidden, but the sound plays only if it was open.
        /// </summary>
        public static bool Close() {
            if (Popup.show) {
                Popup.OnClose();
                return true;
            } else {
                bool wasOpen = instance.animator.GetInteger("mode") >= 0;

                SetMode(IapCategoryType.hidden);
                IngameStore.OnUIClosed();

                if (wasOpen) {
                    OnPlaySound(IngameStoreSound.button2);
                }

                return wasOpen;
            }
        }

        /// <summary>
        /// The background is hidden only once the hiding state is reached; the null check covers
        /// calls made before Awake.
        /// </summary>
        public static void StateReached(bool _visible) {
            if (!_visible && instance != null) {
                instance.background.Show(false);
            }
        }

        public void OnCurrenciesUpdated(int _coins, int _diamonds, bool _save) {
            if (textCoins != null) {
                textCoins.text = _coins.ToString();
            }
            if (textDiamonds != null) {
                textDiamonds.text = _diamonds.ToString();
            }
        }

        public static IngameStorePopup Popup {
            get { return instance.popup; }
        }

        /// <summary>
        /// Small mode shows no background; the item from IngameStore.GetItem goes to the page
        /// SetMode selected.
        /// </summary>
        public static void ShowItem(string _item) {
            SetMode(IapCategoryType.small);
            if (instance.currentpage != null) {
                instance.currentpage.SetItem(IngameStore.GetItem(_item, false));
            }
        }

        public static void ShowOverview() {
            SetMode(IapCategoryType.overview);
            if (instance.currentpage != null) {
                instance.currentpage.SetOverview();
            }
        }

        public static void ShowCategory(string _cat, int _sub, bool _showBtnOverview) {
            // The category is fetched again only when the requested id differs from the cached
            // one.
            if (instance.currentCategory == null || !instance.currentCategory.id.Equals(_cat)) {
                instance.currentCategory = IngameStore.GetCategory(_cat);
            }
            // A negative _sub keeps the stored subcategory.
            if (_sub >= 0) {
                instance.currentSubCategory = _sub;
            }

            // If the lookup gave null, SetMode is skipped and the page from the earlier mode
            // receives the null category.
            if (instance.currentCategory != null) {
                SetMode(instance.currentCategory.style);
            }

            if (instance.currentpage != null) {
                instance.currentpage.SetCategory(instance.currentCategory, instance.currentSubCategory, _showBtnOverview);
            }
        }

        public static void SetMode(IapCategoryType _mode) {
            // The background shows for every mode except hidden and small.
            instance.background.Show(_mode != IapCategoryType.hidden && _mode != IapCategoryType.small);

            switch (_mode) {
                case IapCategoryType.small:
                    // Animator values are small 0, overview 1, standard 2, preview 3, currency 4,
                    // and -1 for anything else; preview and currency do not follow enum order.
                    instance.animator.SetInteger("mode", 0);
                    break;
                case IapCategoryType.overview:
                    instance.animator.SetInteger("mode", 1);
                    break;
                case IapCategoryType.standard:
                    instance.animator.SetInteger("mode", 2);
                    break;
                case IapCategoryType.currency:
                    instance.animator.SetInteger("mode", 4);
                    break;
                case IapCategoryType.preview:
                    instance.animator.SetInteger("mode", 3);
                    break;
                default:
                    instance.animator.SetInteger("mode", -1);
                    break;
            }

            if (instance.currentpage != null) {
                // The old page is cleared before the first page whose style equals the mode is
                // chosen; only hidden may end with no page without an error.
                instance.currentpage.Clear();
                instance.currentpage = null;
            }

            // find page for new mode
            for (int p = 0; p < instance.pages.Length; ++p) {
                if (instance.pages[p].style == _mode) {
                    instance.currentpage = instance.pages[p];
                    break;
                }
            }

            if (instance.currentpage == null && _mode != IapCategoryType.hidden) {
                Debug.LogError("IngameStoreUI.SetMode - page not found for mode "+_mode.ToString());
            }

        }

        public static void OnTab(int _index) {
            if (instance.currentCategory == null) {
                Debug.LogError("IngameStoreUI.OnTab - currentCategory is null");
                return;
            }

            OnPlaySound(IngameStoreSound.button1);

            // Keeps the category and the current page's overview button state and switches only
            // the subcategory.
            ShowCategory(instance.currentCategory.id, _index, instance.currentpage.btnOverviewActive);
        }

        /// <summary>
        /// An entry with an item selects it on the current page's selection. An entry with only a
        /// category opens it at subcategory 0 with the overview button. The button sound plays in
        /// every case, the error case included.
        /// </summary>
        public static void OnEntry(IngameStoreEntry _entry) {
            if (_entry.item != null) {
                if (instance.currentpage != null && instance.currentpage.selection != null) {
                    instance.currentpage.selection.SetItem(_entry.item);
                }
            } else if (_entry.category != null) {
                ShowCategory(_entry.category.id, 0, true);
            } else {
                Debug.LogError("IngameStoreUI.OnEntry - neither item nor category!");
            }
            
            OnPlaySound(IngameStoreSound.button1);
        }
        
        public void OnPurchase(string _id, string _sku, string _price, float _costs) {
            purchased = true;
        }

        /// <summary>
        /// Static sound hook that does nothing until assigned.
        /// </summary>
        public static Action<IngameStoreSound> OnPlaySound = (a) => {};

        /// <summary>
        /// Coins and diamonds open their currency category at the first tab without the overview
        /// button; other types do nothing.
        /// </summary>
        public static void OnCurrencyLow(CurrencyType _type) {
            switch (_type) {
                case CurrencyType.coins:
                    ShowCategory(IngameStore.coinsCategoryID, 0, false);
                    break;
                case CurrencyType.diamonds:
                    ShowCategory(IngameStore.diamondsCategoryID, 0, false);
                    break;
            }
        }
    }
}
