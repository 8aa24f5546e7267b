/*
 * Serializable data for an in-app store: categories with items and subcategories, item contents
 * and offer time windows. IapCategory derives counts of new, purchasable items for itself and each
 * subcategory. It also picks the next temporary offer to show and orders categories by priority.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Store
{
    [System.Serializable]
    public class IapSubCategory
    {
        public string locaID;
        public int id;
        /// <summary>
        /// Not serialized; CountNewItems rebuilds it.
        /// </summary>
        [System.NonSerialized]
        public int numNew;
    }

    [System.Serializable]
    public class IapCategory
    {
        public string id;
        public Sprite icon;
        public string locaIdTitle;
        public int priority;
        public IapCategoryType style;
        public IapSubCategory[] subCategories;
        public string[] specialButtons;

        public int numNew { get; protected set; }
        public IapItem[] items;

        [System.NonSerialized]
        public List<IapItem> temporaryOfferedItems = new List<IapItem>();

        /// <summary>
        /// Sorts higher priority first: priorities 5 and 2 return -1, so a comes before b.
        /// </summary>
        public static int Compare(IapCategory _a, IapCategory _b)
        {
            if (_a.priority == _b.priority)
            {
                return 0;
            }
            return (_a.priority < _b.priority ? 1 : -1);
        }

		/// <summary>
		/// Hidden categories report 0 and leave the subcategory counts as they were. Otherwise an
		/// item that is new and purchasable counts once for the category and once for each matching
		/// main or additional subcategory. A subcategory id that matches none counts for the
		/// category only.
		/// </summary>
		public int CountNewItems ()
		{
			numNew = 0;
			if (style == IapCategoryType.hidden) {
				return numNew;
			}
            for (int i = 0; i < subCategories.Length; i++)
            {
                subCategories[i].numNew = 0;
            }
            for(int i = 0; i < items.Length; i++)
			{
				if(items[i].isNew && items[i].IsPurchasable())
				{
					numNew++;

                    // main sub cat:
                    AddNewToSubCategory(items[i].subCategory);
                    if (items[i].subCategoriesAdditional != null)
                    {
                        // additional sub cats:
                        for (int j = 0; j < items[i].subCategoriesAdditional.Length; j++)
                        {
                            AddNewToSubCategory(items[i].subCategoriesAdditional[j]);
                        }
                    }
				}
			}
			return numNew;
		}

        public IapItem GetNextTemporaryItem()
        {
            if (temporaryOfferedItems == null || temporaryOfferedItems.Count <= 0)
            {
                return null;
            }
            // Picks the running offer with the least time left. With equal times, the first one found is
            // kept.
            System.TimeSpan minimum = System.TimeSpan.MaxValue;
            IapItem result = null;
            for (int i = 0; i < temporaryOfferedItems.Count; i++)
            {
                System.TimeSpan curTime = temporaryOfferedItems[i].GetTimeLeft();
                // Entries whose time left is TimeSpan.MinValue are skipped; if every entry is
                // skipped, the result is null.
                if (curTime > System.TimeSpan.MinValue && curTime < minimum)
                {
                    minimum = curTime;
                    result = temporaryOfferedItems[i];
                }
            }
            return result;
        }

        public bool HasSubCategory(int _index)
        {
            // Checks an array index, not a subcategory id: with 3 subcategories only 0 to 2 pass.
            return _index >= 0 && subCategories != null && _index < subCategories.Length;
        }

        public void AddNewToSubCategory(int _id)
        {
            // Matches by id; only the first match gets the increment, and an unknown id changes
            // nothing.
            for (int i = 0; i < subCategories.Length; i++)
            {
                if (subCategories[i].id == _id)
                {
                    subCategories[i].numNew++;
                    return;
                }
            }
        }
	}

    [System.Serializable]
    public class Contents
    {
        public string[] ids;
        public int coins;
        public int diamonds;
        public bool hideIfContentPurchased = true;
    }

	[System.Serializable]
	public class SpecialOfferTime
	{
		public int hoursStart;
		public int hoursEnd;
	}
}
