/*
 * Shows one purchase button as exactly one of five child objects: normal, locked, busy, too
 * expensive or offline. Init fills the price labels and stores the currency, price and lock flag.
 * SetState then picks the visible variant from the global store and online state and the current
 * balance. Update polls IngameStore.busy and OnlineTester.online each frame and calls SetState
 * again when either changes. While busy, it also refreshes the busy label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Store
{

	public class IngameStoreButtonVariant : MonoBehaviour
	{
		public GameObject objNormal;
		public GameObject objLocked;
		public GameObject objBusy;
		public GameObject objTooExpensive;
		public GameObject objOffline;

		protected bool			busy;
		protected bool			online;
		protected bool			tooExpensive;
		protected bool			locked;

		protected Text			txtNormal;
		protected Text			txtLocked;
		protected Text			txtBusy;
		protected Text			txtTooExpensive;

		protected ButtonState	state;
		protected CurrencyType	currency;
		protected decimal		costsValue;

		/// <summary>
		/// Compares against the values cached at the end of SetState, so a change in either global
		/// flag triggers exactly one state refresh.
		/// </summary>
		void Update() 
		{
			if( IngameStore.busy != busy || OnlineTester.online != online )
			{
				SetState( IngameStore.busy, OnlineTester.online );	
			}

			// The busy label is rewritten every frame rather than once, so it can show changing
			// text while the store stays busy.
			if( txtBusy != null && busy )
			{
				txtBusy.text = IngameStoreUI.GetBusyString();
			}
		}

		/// <summary>
		/// The label lookups must run before the text is written. The busy label gets no price
		/// because Update overwrites it. locked is stored before SetState because SetState reads
		/// it.
		/// </summary>
		public void Init( CurrencyType _currency, string _costs, decimal _value, bool _locked )
		{
			txtNormal = GetTextInChildren( objNormal );
			txtLocked = GetTextInChildren( objLocked );
			txtBusy = GetTextInChildren( objBusy );
			txtTooExpensive = GetTextInChildren( objTooExpensive );

			if( txtNormal != null )
			{
				txtNormal.text = _costs;
			}

			if( txtLocked != null )
			{
				txtLocked.text = _costs;
			}

			if( txtTooExpensive != null )
			{
				txtTooExpensive.text = _costs;
			}

			currency = _currency;
			costsValue = _value;

			locked = _locked;
			SetState( IngameStore.busy, OnlineTester.online );
		}

		/// <summary>
		/// Only coins and diamonds are checked against the balance; any other currency is never too
		/// expensive. For example, with 40 coins and a cost of 50, tooExpensive is true. If not
		/// locked, busy or offline, that shows objTooExpensive instead of objNormal. The conditions
		/// below exclude one another, so when all five objects are assigned, just one is active.
		/// </summary>
		public void SetState( bool _busy, bool _online )
		{
			switch( currency )
			{
				case CurrencyType.coins:
					tooExpensive = IngameStore.coins < costsValue;
					break;
				case CurrencyType.diamonds:
					tooExpensive = IngameStore.diamonds < costsValue;
					break;
				default:
					tooExpensive = false;
					break;
			}

			if( objLocked != null )
			{
				objLocked.SetActive( locked );
			}

			if( objBusy != null )
			{
				objBusy.SetActive( _busy && !locked );
			}

			if( objOffline != null )
			{
				// Offline only matters for money purchases; coin and diamond buttons stay usable
				// without a connection.
				objOffline.SetActive( !locked && ( ! _busy ) && 
					( ! _online ) && currency == CurrencyType.money );
			}

			if( objNormal != null )
			{
				objNormal.SetActive( !locked && ( ! _busy ) && 
					( _online || currency != CurrencyType.money ) && ( ! tooExpensive ) );
			}

			if( objTooExpensive != null )
			{
				objTooExpensive.SetActive( !locked && ( ! _busy ) && 
					( _online || currency != CurrencyType.money ) && tooExpensive );
			}

			// Caches the global values rather than the parameters, because those are what Update
			// compares on the next frame.
			busy = IngameStore.busy;
			online = OnlineTester.online;
		}

		protected Text GetTextInChildren( GameObject _obj )
		{
			return _obj != null ? _obj.GetComponentInChildren<Text>() : null;
		}
	}
}
