/*
 * A special store button whose id selects it for IngameStorePage.UpdateSpecialButtons; clicking
 * forwards the id to IngameStore.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Store
{
	public class IngameStoreSpecialButton : MonoBehaviour
	{
        public string id;

		void Start() 
		{
		}

		public void OnClick()
		{
			IngameStore.OnSpecialButton( id );
		}
	}
}
