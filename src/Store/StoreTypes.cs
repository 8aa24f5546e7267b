/*
 * Holds the store's shared enums and the delegate shapes for text lookup by id, an item's
 * purchased and maximum counts given back through out parameters, store button presses with their
 * currency, and popup answers.
 */
namespace Store
{
	public enum CurrencyType
	{
		undef,
		coins,
		diamonds,
		money
	}

	public enum IapType
	{
		standard,
		bundle,
		currency
	}

	public enum IapState
	{
		available,
		purchased,
		hidden
	}

	public enum IapCategoryType
	{
		small,
		overview,
		standard,
		currency,
		preview,
		hidden
	}

	public enum IapEditorPlatform
	{
		google
	}

	public enum IngameStoreSound
	{
		button1,
		button2
	}

	public enum ButtonState
	{
	}

	public delegate string LocaDelegate(string _id);
	public delegate void ItemDataDelegate(string _id, out int _purchased, out int _max);
	public delegate void StoreButtonDelegate(string _id, CurrencyType _type);
	public delegate void OnStorePopup(bool _confirmed);
}
