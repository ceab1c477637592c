// Stand-in for the Soomla store plug-in (namespace Soomla.Store). The virtual economy is real:
// balances per item id kept through PlayerPrefs, goods bought with coins, single-use goods taken,
// and the store's events raised on a later frame, after the call that caused them returns.
// A real-money (market) purchase is billing: it answers unpaid, and only a test's own call to
// SoomlaStore.SetMarketPaysForTest lets it pay.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualCategory[] GetCategories();
	}

	public static class StoreEvents
	{
		public static Action<PurchasableVirtualItem, string> OnItemPurchased = delegate { };
		public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged = delegate { };
	}

	public static class SoomlaStore
	{
		private static readonly List<Action> sm_PendingEvents = new List<Action>();
		private static bool sm_MarketPays;
		private static GameObject sm_EventObject;

		/// <summary>
		/// Delivers the store's events on the frame after they were raised.
		/// </summary>
		private class EventPump : MonoBehaviour
		{
			private void Update()
			{
				List<Action> events = new List<Action>(sm_PendingEvents);
				sm_PendingEvents.Clear();
				foreach (Action raise in events)
				{
					raise();
				}
			}
		}

		public static void Initialize(IStoreAssets storeAssets)
		{
			StoreInfo.SetStoreAssets(storeAssets);
			if (sm_EventObject == null)
			{
				sm_EventObject = new GameObject("StoreEvents");
				sm_EventObject.AddComponent<EventPump>();
			}
		}

		/// <summary>
		/// In Soomla these start and stop the market billing service in the background; in this
		/// stub they do nothing.
		/// </summary>
		public static void StartIabServiceInBg() { }
		public static void StopIabServiceInBg() { }

		/// <summary>
		/// For tests only: whether a market purchase is paid.
		/// </summary>
		public static void SetMarketPaysForTest(bool pays) { sm_MarketPays = pays; }

		internal static bool MarketPays { get { return sm_MarketPays; } }

		internal static void Raise(Action raise) { sm_PendingEvents.Add(raise); }
	}

	public static class StoreInfo
	{
		private static readonly Dictionary<string, VirtualItem> sm_Items = new Dictionary<string, VirtualItem>();
		private static readonly Dictionary<string, PurchasableVirtualItem> sm_ByProductId = new Dictionary<string, PurchasableVirtualItem>();

		internal static void SetStoreAssets(IStoreAssets assets)
		{
			sm_Items.Clear();
			sm_ByProductId.Clear();
			List<VirtualItem> items = new List<VirtualItem>();
			items.AddRange(assets.GetCurrencies());
			items.AddRange(assets.GetGoods());
			items.AddRange(assets.GetCurrencyPacks());
			foreach (VirtualItem item in items)
			{
				sm_Items[item.ItemId] = item;
				PurchasableVirtualItem purchasable = item as PurchasableVirtualItem;
				if (purchasable != null && purchasable.PurchaseType is PurchaseWithMarket)
				{
					sm_ByProductId[((PurchaseWithMarket)purchasable.PurchaseType).ProductId] = purchasable;
				}
			}
		}

		public static VirtualItem GetItemByItemId(string itemId)
		{
			VirtualItem item;
			return itemId != null && sm_Items.TryGetValue(itemId, out item) ? item : null;
		}

		public static PurchasableVirtualItem GetPurchasableItemWithProductId(string productId)
		{
			PurchasableVirtualItem item;
			return productId != null && sm_ByProductId.TryGetValue(productId, out item) ? item : null;
		}
	}

	public class VirtualItem
	{
		private readonly string m_ItemId;

		protected VirtualItem(string name, string description, string itemId)
		{
			m_ItemId = itemId;
		}

		public string ItemId { get { return m_ItemId; } }

		private string BalanceKey { get { return "soomla.balance." + m_ItemId; } }

		public int GetBalance() { return PlayerPrefs.GetInt(BalanceKey, 0); }

		protected virtual int Cap(int balance) { return balance; }

		protected void SetBalance(int balance, int added)
		{
			PlayerPrefs.SetInt(BalanceKey, Cap(balance));
			PlayerPrefs.Save();
			VirtualCurrency currency = this as VirtualCurrency;
			if (currency != null)
			{
				int now = GetBalance();
				SoomlaStore.Raise(() => StoreEvents.OnCurrencyBalanceChanged(currency, now, added));
			}
		}

		public int Give(int amount)
		{
			SetBalance(GetBalance() + amount, amount);
			return GetBalance();
		}

		public int Take(int amount)
		{
			SetBalance(Math.Max(GetBalance() - amount, 0), -amount);
			return GetBalance();
		}
	}

	public class VirtualCurrency : VirtualItem
	{
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) { }
	}

	public abstract class PurchaseType
	{
		public abstract string GetPrice();
	}

	public class PurchaseWithVirtualItem : PurchaseType
	{
		public readonly string TargetItemId;
		public readonly int Amount;

		public PurchaseWithVirtualItem(string targetItemId, int amount)
		{
			TargetItemId = targetItemId;
			Amount = amount;
		}

		public override string GetPrice() { return Amount.ToString(CultureInfo.InvariantCulture); }
	}

	public class MarketItem
	{
		public string MarketCurrencyCode;
	}

	public class PurchaseWithMarket : PurchaseType
	{
		public readonly string ProductId;
		public readonly double Price;

		public PurchaseWithMarket(string productId, double price)
		{
			ProductId = productId;
			Price = price;
		}

		/// <summary>
		/// The market's details of the product; none, as no market is reached.
		/// </summary>
		public MarketItem MarketItem { get { return null; } }

		public override string GetPrice() { return Price.ToString("0.00", CultureInfo.CurrentCulture); }
	}

	public class PurchasableVirtualItem : VirtualItem
	{
		private readonly PurchaseType m_PurchaseType;

		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId)
		{
			m_PurchaseType = purchaseType;
		}

		public PurchaseType PurchaseType { get { return m_PurchaseType; } }

		protected virtual void GiveBought() { Give(1); }

		public void Buy(string payload)
		{
			PurchaseWithVirtualItem withItem = m_PurchaseType as PurchaseWithVirtualItem;
			if (withItem != null)
			{
				VirtualItem price = StoreInfo.GetItemByItemId(withItem.TargetItemId);
				if (price == null || price.GetBalance() < withItem.Amount)
				{
					Debug.LogError("Soomla: not enough " + withItem.TargetItemId + " to buy " + ItemId);
					return;
				}
				price.Take(withItem.Amount);
			}
			else if (!SoomlaStore.MarketPays)
			{
				Debug.Log("Soomla: market purchase of " + ItemId + " not paid");
				return;
			}
			GiveBought();
			SoomlaStore.Raise(() => StoreEvents.OnItemPurchased(this, payload));
		}
	}

	public class VirtualGood : PurchasableVirtualItem
	{
		protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
	}

	/// <summary>
	/// A good owned once, for good.
	/// </summary>
	public class LifetimeVG : VirtualGood
	{
		public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }

		protected override int Cap(int balance) { return Math.Min(balance, 1); }
	}

	/// <summary>
	/// A good owned in a count, each use taken from it.
	/// </summary>
	public class SingleUseVG : VirtualGood
	{
		public SingleUseVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem
	{
		private readonly int m_CurrencyAmount;
		private readonly string m_CurrencyItemId;

		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
			m_CurrencyAmount = currencyAmount;
			m_CurrencyItemId = currencyItemId;
		}

		public int CurrencyAmount { get { return m_CurrencyAmount; } }

		protected override void GiveBought() { StoreInfo.GetItemByItemId(m_CurrencyItemId).Give(m_CurrencyAmount); }
	}

	public class VirtualCategory
	{
		private readonly List<string> m_GoodItemIds;

		public VirtualCategory(string name, List<string> goodItemIds)
		{
			m_GoodItemIds = goodItemIds;
		}

		public List<string> GoodItemIds { get { return m_GoodItemIds; } }
	}
}
