/*
 * Runs one store screen that lists either the items of a category or an overview of all
 * categories. It feeds them to a ScrollablePage through the GetData callback. SetCategory and
 * SetOverview both start with Clear. They build a sorted list, set the entry count and rebuild the
 * subcategory tabs and special buttons. GetData fills each row on demand, using items when set and
 * categories otherwise. When the scrollable page finishes a data update, UpdateTabs rebuilds the
 * tabs, recounts new items and auto-clicks the first row.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Store
{
	public class IngameStorePage : MonoBehaviour 
	{
		public ScrollablePage				scrollablePage;
		public IngameStoreSelection			selection;
		public IapCategoryType				style;
		public GameObject					prefabTab;
		public GameObject					btnOverview;
		public IngameStoreEntry				singleEntry;
		public bool							closeOnPurchase;
		public Text							title;

		public bool							btnOverviewActive { get; protected set; }

		protected List<IapItem>				items;
		protected List<IapCategory>			categories;
		protected List<IngameStoreTab>		tabs;
		protected IapCategory				lastCategory;
		protected int						lastSubCategory;
		protected int						lastSubIndex;

		protected bool						initialized;
		
		/// <summary>
		/// Guarded by initialized, so the scrollable page events are subscribed only once, however
		/// often Clear calls this. The tab prefab is hidden because it is only a template for
		/// SetTabs.
		/// </summary>
		public void Init()
		{
			if( ! initialized )
			{
				SetActive( prefabTab, false );
				initialized = true;
				
				if( scrollablePage != null )
				{
					scrollablePage.RequireData += GetData;
					scrollablePage.OnDataUpdateDone += UpdateTabs;
					scrollablePage.OnScroll += OnScroll;
				}
			    
				if( selection != null )
				{
					selection.SetItem( null );
				}
			}
		}

		/// <summary>
		/// Nulls both lists so that GetData can tell which mode is active once the next Set call
		/// fills one of them.
		/// </summary>
		public void Clear()
		{
            items = null;
            categories = null;

			Init();

			if( title != null )
			{
				title.text = string.Empty;
			}

			lastCategory = null;
			lastSubCategory = 0;

			if( selection != null )
			{
				selection.SetItem( null );
			}
		}

		public void SetCategory( IapCategory _cat, int _sub, bool _showBtnOverview )
		{
			Clear();

			if( _cat == null )
			{
				return;
			}

			lastCategory = _cat;
			// An index past the subcategory array falls back to subcategory id 0.
			lastSubCategory = _sub < _cat.subCategories.Length ? _cat.subCategories[ _sub ].id : 0;
			lastSubIndex = _sub;

			if( title != null && ! string.IsNullOrEmpty( _cat.locaIdTitle ) )
			{
				title.text = IngameStore.LocaCallback( _cat.locaIdTitle );
			}

			items = new List<IapItem>();

			for( int i = 0; i < _cat.items.Length; i++ )
			{
				if( ! _cat.items[ i ].BelongsToSubCategory( lastSubCategory ) )
				{
					continue;
				}

				// Bundles are listed only while purchasable; other items appear whatever their
				// state.
				if( _cat.items[ i ].type == IapType.bundle )
				{
					if( ! _cat.items[ i ].IsPurchasable() )
					{
						continue;
					}
				}

				items.Add( _cat.items[ i ] );
			}

			items.Sort( IapItem.Compare );
			// Set after sorting, so the indexes GetData receives map onto the sorted list.
			scrollablePage.SetNumEntries( items.Count );
			
			SetTabs( _cat, _sub );

            List<string> buttons = new List<string>();
            buttons.AddRange( _cat.specialButtons );
            UpdateSpecialButtons( buttons );

			btnOverviewActive = _showBtnOverview;

			if( btnOverview != null )
			{
				btnOverview.SetActive( _showBtnOverview );
			}
		}

		protected void SetTabs( IapCategory _cat, int _sub )
		{
			// Old tabs are destroyed before new ones are made, so switching subcategories does not
			// stack tab rows.
			if( tabs != null && tabs.Count > 0 )
			{
				for( int i = 0; i < tabs.Count; i++ )
				{
					Destroy( tabs[ i ].gameObject );	
				}

				tabs = null;
			}

			tabs = new List<IngameStoreTab>();

			for( int i = 0; i < _cat.subCategories.Length; i++ )
			{
				// Each tab is a copy of the hidden template, placed under the same parent. Its
				// scale is reset so the copy keeps the template's size.
				GameObject tab = Instantiate( prefabTab );
				tab.transform.SetParent( prefabTab.transform.parent, false );
				tab.transform.localScale = Vector3.one;
				tab.SetActive( true );

				IngameStoreTab script = tab.GetComponent<IngameStoreTab>();

				script.Init
				(
				IngameStore.LocaCallback( _cat.subCategories[ i ].locaID ),
				i,
				_cat.subCategories[i].numNew, 
				i == _sub 
				);

				tabs.Add( script );
			}
		}

		public void SetItem( IapItem _item )
		{
			if( singleEntry != null )
			{
				singleEntry.SetItem( _item );
			}
		}

		public void SetOverview()
		{
			Clear();
			
			int numCategories = IngameStore.GetCategoryCount();
			categories = new List<IapCategory>();
			
			for( int i = 0; i < numCategories; i++ )
			{
				IapCategory category = IngameStore.GetCategory( i );
			
				// Hidden categories are skipped; each remaining one recounts its new items before
				// being listed.
				if( category.style == IapCategoryType.hidden )
				{
					continue;
				}
				category.CountNewItems();
				categories.Add( category );
			}

			categories.Sort( IapCategory.Compare );
			scrollablePage.SetNumEntries( categories.Count );

            // An empty list hides every special button on the overview.
            UpdateSpecialButtons( new List<string>() );
		}

		protected void SetActive( GameObject _obj, bool _active )
		{
			if( _obj != null )
			{
				_obj.SetActive( _active );
			}
		}

		public void GetData( GameObject _obj, int _index, bool _visibleToUser )
		{
			IngameStoreEntry entry = _obj.GetComponent<IngameStoreEntry>();
			
			if( entry == null )
			{
				Debug.LogError( "IngameStorePage.GetData(): " + _obj.name + " missing IngameStoreEntry component!" );
				return;
			}

			// Items take priority over categories. Out-of-range indexes produce a null, which
			// hides the row.
			if( items != null )
			{
				if( _index >= 0 && _index < items.Count )
				{
					entry.SetItem( items[ _index ] );
					
					// An item counts as seen only once its row is visible to the user.
					if( _visibleToUser && items[ _index ].isNew )
					{
						IngameStore.MarkAsKnown( items[ _index ], true );
					}
				}
				else
				{
					entry.SetItem( null );
				}
			}
			else if( categories != null )
			{
				entry.SetCategory( _index >= 0 && _index < categories.Count ? categories[ _index ] : null );
			}
			else
			{
				Debug.LogError( "IngameStorePage.GetData(): neither items nor categories set!" );
				return;
			}
		}

		/// <summary>
		/// Re-applying the current item to selection and singleEntry refreshes their purchased and
		/// price state after a purchase.
		/// </summary>
		public void UpdateOnPurchase()
		{
			if( scrollablePage != null )
			{
				scrollablePage.ResetPage();
			}

			if( selection != null )
			{
				selection.SetItem( selection.item );
			}

			if( singleEntry != null )
			{
				singleEntry.SetItem( singleEntry.item );
			}
		}

		public void UpdateTabs()
		{
			if( lastCategory != null && lastSubCategory >= 0 )
			{
				SetTabs( lastCategory, lastSubIndex );	
			}

			// Recounts new items after the page data has been updated.
			IngameStore.CountNewItems();

			if( selection != null )
			{
				// Auto-clicks the first row so the selection panel always shows something after a
				// data update.
				GameObject obj = scrollablePage.firstEntry;

				if( obj != null )
				{
					IngameStoreEntry entry = obj.GetComponent<IngameStoreEntry>();

					if( entry != null )
					{
						entry.OnClick();
					}
				}
			}
		}

        public void UpdateSpecialButtons( List<string> _buttonsToShow )
        {
            // Passing true includes inactive buttons, which is needed so that hidden buttons can
            // be switched back on.
            IngameStoreSpecialButton[] buttons = GetComponentsInChildren<IngameStoreSpecialButton>( true );

            for( int i = 0; i < buttons.Length; i++ )
            {
                buttons[ i ].gameObject.SetActive( _buttonsToShow.Contains( buttons[ i ].id ) );
            }
        }

        public void OnScroll()
        {
            IngameStoreUI.OnPlaySound( IngameStoreSound.button2 );
        }
	}
}
