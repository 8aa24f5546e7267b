/*
 * A modal popup with Yes/No or OK buttons, shown and hidden through the animator's "show" flag.
 * Show stores a callback. OnClick calls it with true only for the "yes" id, and OnClose always
 * calls it with false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Store
{
	public class IngameStorePopup : MonoBehaviour 
	{
		public Animator		animator;
		public GameObject	btnYes;
		public GameObject	btnNo;
		public GameObject	btnOK;
		public Text			message;

		private OnStorePopup callback;

		void Start()
		{
			// Hidden at startup; each Show reactivates the object before animating it in.
			gameObject.SetActive( false );
		}

		public void OnClick( string _id )
		{
			if( string.IsNullOrEmpty( _id ) )
			{
				Debug.Log( "IngameStorePopup - OnClick: id empty" );
				return;
			}

			animator.SetBool( "show", false );

			if( callback != null )
			{
				callback( _id.Equals( "yes" ) );
			}

			IngameStoreUI.OnPlaySound( IngameStoreSound.button1 );
		}

		public void OnClose()
		{
			animator.SetBool( "show", false );

			if( callback != null )
			{
				callback( false );
			}

			IngameStoreUI.OnPlaySound( IngameStoreSound.button1 );
		}

		public void Show( CurrencyType _type, int _costs, OnStorePopup _callback )
		{
			gameObject.SetActive( true );
			callback = _callback;

			// Any currency other than coins is checked against diamonds. For example, with cost
			// 120 and 100 diamonds, only OK is shown, so the user can't confirm.
			int cur = _type == CurrencyType.coins ? IngameStore.coins : IngameStore.diamonds;

			btnYes.SetActive( _costs <= cur );
			btnNo.SetActive( _costs <= cur );
			btnOK.SetActive( _costs > cur );

			// The message picks the coins or the diamonds text and fills %COSTS% with the price.
			string confirm = LocaManager.GetString( _type == CurrencyType.coins ? 
				"CONFIRM_BUY_FOR_COINS" : "CONFIRM_BUY_FOR_DIAMONDS" );

			confirm = confirm.Replace( "%COSTS%", _costs.ToString() );

			message.text = confirm;
			
			animator.SetBool( "show", true );
		}

		/// <summary>
		/// Plain message variant: OK is the only button.
		/// </summary>
		public void Show( string _msg, OnStorePopup _callback )
		{
			gameObject.SetActive( true );
			callback = _callback;

			btnYes.SetActive( false );
			btnNo.SetActive( false );
			btnOK.SetActive( true );

			message.text = _msg;

			animator.SetBool( "show", true );
		}

		/// <summary>
		/// Reads the animator's "show" flag, so it still reads false while the popup plays its
		/// closing animation.
		/// </summary>
		public bool show
		{
			get { return animator.GetBool( "show" ); }
		}
	}
}
