/*
 * Defines an abstract in-app purchase backend. Subclasses implement the store requests and report
 * each outcome by calling a protected On helper, which raises the matching public event. Callers
 * should subscribe to the events before making a request, because a backend may report inside the
 * call itself. The Android backend, for instance, raises the success event from within
 * RequestInfoForProducts.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.Store.IAP
{
	/// <summary>
	/// A platform's in-app purchase backend, as the StoreManager drives it.
	/// </summary>
	public abstract class IAPManager
	{
		/// <summary>
		/// Each backend decides readiness itself; the Android one reports true only once Init has
		/// run.
		/// </summary>
		public abstract bool StoreReady { get; }

		/// <summary>
		/// The events taking a string pass the backend's error text, and the events taking a
		/// Transaction pass the purchase they concern.
		/// </summary>
		public event Action ProductInformationRequestSucceeded;
		public event Action<string> ProductInformationRequestFailed;
		public event Action<Transaction> PurchaseSucceeded;
		public event Action<Transaction> PurchaseFinished;
		public event Action<string> PurchaseFailed;
		public event Action<string> RestorePurchasesFailed;
		public event Action RestorePurchasesFinished;
		public event Action<PromotedProductVisibility> UpdatePromotedProductVisibilitySuccess;
		public event Action UpdatePromotedProductVisibilityFail;
		public event Action<PromotedProductVisibility> FetchPromotedProductVisibilitySuccess;
		public event Action FetchPromotedProductVisibilityFail;
		public event Action<IList<string>> UpdatePromotedProductOrderSuccess;
		public event Action UpdatePromotedProductOrderFail;
		public event Action<IList<string>> FetchPromotedProductOrderSuccess;
		public event Action FetchPromotedProductOrderFail;

		/// <summary>
		/// Call Init before the other requests, since StoreReady may stay false until it runs.
		/// </summary>
		public abstract void Init();
		public abstract void RequestInfoForProducts();
		public abstract void RestorePurchases();
		/// <summary>
		/// Finishing is expected to end in PurchaseFinished; the Android backend raises it at once
		/// with the same transaction.
		/// </summary>
		public abstract void FinishTransaction(Transaction transaction);
		public abstract void FetchPromotedProductVisibility(string productId);
		public abstract void FetchPromotedProductOrder();
		public abstract void UpdatePromotedProductVisibility(PromotedProductVisibility visibility);
		public abstract void UpdatePromotedProductOrder(List<string> productIds);
		public abstract bool SupportsAppStorePromotion();
		public abstract bool CanContinueAppStorePurchase();
		public abstract void ContinueAppStorePurchase();

		/// <summary>
		/// Each helper invokes its event only when it has a subscriber, so reporting with no
		/// listeners does nothing instead of throwing a null reference.
		/// </summary>
		protected void OnProductInformationRequestSucceeded() { if (ProductInformationRequestSucceeded != null) ProductInformationRequestSucceeded(); }
		protected void OnProductInformationRequestFailed(string error) { if (ProductInformationRequestFailed != null) ProductInformationRequestFailed(error); }
		protected void OnPurchaseSucceeded(Transaction transaction) { if (PurchaseSucceeded != null) PurchaseSucceeded(transaction); }
		protected void OnPurchaseFinished(Transaction transaction) { if (PurchaseFinished != null) PurchaseFinished(transaction); }
		protected void OnPurchaseFailed(string error) { if (PurchaseFailed != null) PurchaseFailed(error); }
		protected void OnRestorePurchasesFailed(string error) { if (RestorePurchasesFailed != null) RestorePurchasesFailed(error); }
		protected void OnRestorePurchasesFinished() { if (RestorePurchasesFinished != null) RestorePurchasesFinished(); }
		protected void OnUpdatePromotedProductVisibilityFail() { if (UpdatePromotedProductVisibilityFail != null) UpdatePromotedProductVisibilityFail(); }
		protected void OnFetchPromotedProductVisibilityFail() { if (FetchPromotedProductVisibilityFail != null) FetchPromotedProductVisibilityFail(); }
		protected void OnUpdatePromotedProductOrderFail() { if (UpdatePromotedProductOrderFail != null) UpdatePromotedProductOrderFail(); }
		protected void OnFetchPromotedProductOrderFail() { if (FetchPromotedProductOrderFail != null) FetchPromotedProductOrderFail(); }
	}
}
