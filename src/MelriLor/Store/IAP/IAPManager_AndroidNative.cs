using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.Store.IAP
{
	/// <summary>
	/// The Android billing of this app: payments go through AdvertisingManager.pay to the phone's Java side,
	/// prices come from the StoreManager's own table, nothing is owned to restore, and Google Play has no
	/// promoted products, so those requests fail.
	/// </summary>
	public class IAPManager_AndroidNative : IAPManager
	{
		ProductCatalogue m_catalogue;
		string m_storeKey;
		bool m_ready;

		public IAPManager_AndroidNative(ProductCatalogue catalogue, string storeKey)
		{
			m_catalogue = catalogue;
			m_storeKey = storeKey;
		}

		public override bool StoreReady { get { return m_ready; } }

		public override void Init()
		{
			m_ready = true;
		}

		/// <summary>
		/// Reads the products of the catalogue the StoreManager holds now, which may be a newer one than
		/// this was made with.
		/// </summary>
		public override void RequestInfoForProducts()
		{
			var catalogue = Singleton<StoreManager>.Instance != null ? Singleton<StoreManager>.Instance.Catalogue : m_catalogue;
			foreach (var product in catalogue.Products)
			{
				product.PurchaseInformation.Pricing = new Price(StoreManager.GetPriceStr(product.Identifier));
			}
			OnProductInformationRequestSucceeded();
		}

		public override void RestorePurchases()
		{
			OnRestorePurchasesFinished();
		}

		public override void FinishTransaction(Transaction transaction)
		{
			OnPurchaseFinished(transaction);
		}

		public override void FetchPromotedProductVisibility(string productId)
		{
			OnFetchPromotedProductVisibilityFail();
		}

		public override void FetchPromotedProductOrder()
		{
			OnFetchPromotedProductOrderFail();
		}

		public override void UpdatePromotedProductVisibility(PromotedProductVisibility visibility)
		{
			OnUpdatePromotedProductVisibilityFail();
		}

		public override void UpdatePromotedProductOrder(List<string> productIds)
		{
			OnUpdatePromotedProductOrderFail();
		}

		public override bool SupportsAppStorePromotion()
		{
			return false;
		}

		public override bool CanContinueAppStorePurchase()
		{
			return false;
		}

		public override void ContinueAppStorePurchase()
		{
			Log.Warning("IAPManager_AndroidNative: no App Store purchase to continue on Android");
		}

		class Price : IPurchaseInformation
		{
			readonly string m_text;

			public Price(string text)
			{
				m_text = text;
			}

			public string GetLocalisedPrice()
			{
				return m_text;
			}
		}
	}
}
