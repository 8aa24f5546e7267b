using UnityEngine;
using UnityEngine.UI;

namespace Store
{
	public class IngameStoreButton : MonoBehaviour
	{
		public IngameStoreButtonVariant	varMoney;
		public IngameStoreButtonVariant	varCoins;
		public IngameStoreButtonVariant	varDiamonds;
		public GameObject				objPurchased;
		CurrencyType	type;
		string			id;
		protected	StoreButtonDelegate	callback;
		bool	checkWhenOnline;

		public void SetData(string _id, CurrencyType _type, string _costs, decimal _value, bool _locked, bool _purchasedMax)
		{
			SetData(_id, _type, _costs, _value, _locked, _purchasedMax, null);
		}
		public void SetData(string _id, CurrencyType _type, string _costs, decimal _value, bool _locked, bool _purchasedMax, StoreButtonDelegate _callback)
		{
			id		= _id;
			type	= _type;
			callback	= _callback;
			if(objPurchased != null)
				objPurchased.SetActive(_purchasedMax);

			checkWhenOnline	= _type == CurrencyType.money && !_purchasedMax && !OnlineTester.online && !IngameStore.inventoryQueried;
			string	costs	= (_costs != null) ? _costs : string.Empty;
			InitVar(varMoney, _type == CurrencyType.money && (!_purchasedMax || checkWhenOnline), costs, _value, _locked);
			InitVar(varCoins, _type == CurrencyType.coins && !_purchasedMax, costs, _value, _locked);
			InitVar(varDiamonds, _type == CurrencyType.diamonds && !_purchasedMax, costs, _value, _locked);
		}

		void Update()
		{
			if(checkWhenOnline && IngameStore.inventoryQueried)
			{
				IapItem	item	= IngameStore.GetItem(id, false);
				if(item != null)
				{
					InitVar(varMoney,
							!item.IsMaxPurchased(),
							item.price,
							item.priceValue,
							item.locked);
				}
				checkWhenOnline	= false;
			}
		}

		protected void InitVar(IngameStoreButtonVariant _var,
								bool _active,
								string _costs,
								decimal _value,
								bool _locked)
		{
			if(_var == null)
				return;
			_var.gameObject.SetActive(_active);
			_var.Init(type, _costs, _value, _locked);
		}



		public void OnClick()
		{
			IngameStoreUI.OnPlaySound.Invoke(IngameStoreSound.button1);
			if(callback != null)
				callback(id, type);
			else
				IngameStore.OnBuy(id, type);
		}
		public void OnClickOffline()
		{
			IngameStoreUI.OnPlaySound.Invoke(IngameStoreSound.button1);
			IngameStoreUI.Popup.Show(LocaManager.GetString("STORE_OFFLINE"), null);
		}


		public void OnClickTooExpensiv()
		{
	#if UNITY_EDITOR && UNITY_DEBUG
			Debug.Log("StoreButtonTooExpensive.Click");
	#endif
			IngameStoreUI.OnPlaySound.Invoke(IngameStoreSound.button1);
			IngameStoreUI.ShowCategory((type == CurrencyType.coins) ? IngameStore.coinsCategoryID : IngameStore.diamondsCategoryID, 0, true);
		}
	}
}
