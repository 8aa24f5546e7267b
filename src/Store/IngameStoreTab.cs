/*
 * One subcategory tab, built by IngameStorePage.SetTabs. It shows a new-item badge and an active
 * or selected look, and clicking reports its index to IngameStoreUI.OnTab.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Store
{
	public class IngameStoreTab : MonoBehaviour
	{
		public GameObject	notifierObj;
		public Text			txtNotifier;
		public Text			txtLabelActive;
		public Text			txtLabelSelected;
		public GameObject	objActive;
		public GameObject	objSelected;

		private int id;

		/// <summary>
		/// Only the label of the look that will be visible is written. The badge appears only when
		/// _countNew is above zero.
		/// </summary>
		public void Init( string _label, int _id, int _countNew, bool _selected )
		{
			notifierObj.SetActive( _countNew > 0 );
			txtNotifier.text = _countNew.ToString();

			id = _id;

			if( _selected )
			{
				txtLabelSelected.text = _label;
			}
			else
			{
				txtLabelActive.text = _label; 
			}

			objSelected.SetActive( _selected );
			objActive.SetActive( ! _selected );
		}

		/// <summary>
		/// Reports the index stored by Init, which SetTabs sets to the subcategory's position in
		/// the array.
		/// </summary>
		public void OnClick()
		{
			IngameStoreUI.OnTab( id );
		}
	}
}
