/*
 * Runs in-app purchasing for the scene. Start clones the product catalogue, builds an Android IAP
 * manager, connects that manager's callbacks to handlers that log them and re-raise them as static
 * events, and then initialises it. When the catalogue reports an update, or its first update
 * fails, active sales are applied again and product info is requested once the IAP manager is
 * ready. Sales live in a dictionary keyed by name: EnableSale and DisableSale give each product
 * its highest-priority sale, and a coroutine expires sales once a minute. PurchaseProduct sends
 * purchases to AdvertisingManager.pay through fixed tables that map product identifiers to pay ids
 * and prices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Store.IAP;
using UnityEngine;


namespace MelriLor.Store
{
	public class StoreManager : Singleton<StoreManager>
	{
		/// <summary>
		/// Start replaces this reference with a clone, so after Start every reader of
		/// Instance.Catalogue, including the static helpers below, sees the clone.
		/// </summary>
		public ProductCatalogue Catalogue;
		//Set your Play Store Key here
		public string AndroidStoreKey = "YOUR_ANDROID_STORE_PUBLIC_KEY";
		
		/// <summary>
		/// Null until Start runs, so StoreReady and the forwarding methods throw if they are called
		/// earlier.
		/// </summary>
		private IAPManager m_iapManager;
		/// <summary>
		/// Keyed by SaleInformation.Name, so enabling a second sale with the same name overwrites
		/// the first entry instead of adding one.
		/// </summary>
		private Dictionary<string, SaleInformation> m_activeSales = new Dictionary<string, SaleInformation>();
		/// <summary>
		/// Handle of the running UpdateSales coroutine; null means no expiry loop is running, and
		/// EnableSale uses that to decide whether to start one.
		/// </summary>
		private Coroutine m_saleUpdater;
		/// <summary>
		/// True from Start until the first OnCatalogueUpdated, so only a failure before the first
		/// successful update falls back to the updated path.
		/// </summary>
		private bool m_waitingOnCatalogue;
		
		#region Events
		/// <summary>
		/// Raised when the IAP manager reports that its product information request succeeded.
		/// </summary>
		public static event Action StoreUpdated;
		
		/// <summary>
		/// Raised only after the product's own OnPurchased has run for the transaction.
		/// </summary>
		public static event Action<Transaction> PurchaseSucceeded;
		public static event Action<Transaction> PurchaseFinished;
		public static event Action<string> PurchaseFailed;

        public static event Action<StoreProduct, bool> ProductSaleUpdated;

        public static event Action<string> RestorePurchasesFailed;
	    public static event Action RestorePurchasesFinished;

        public static event Action<PromotedProductVisibility> UpdatePromotedProductVisibilitySuccess;
        public static event Action UpdatePromotedProductVisibilityFail;
        public static event Action<PromotedProductVisibility> FetchPromotedProductVisibilitySuccess;
        public static event Action FetchPromotedProductVisibilityFail;

        public static event Action UpdatePromotedProductsOrderSuccess;
        public static event Action UpdatePromotedProductsOrderFail;
        public static event Action FetchPromotedProductsOrderSuccess;
        public static event Action FetchPromotedProductsOrderFail;

        public static event Action<string, int> AppStorePaymentInfoReceived;

        public static event Action<SaleInformation> SaleEnabled;
	    public static event Action<SaleInformation> SaleDisabled;

        /// <summary>
        /// Cleared when an order fetch or update is requested and replaced with a fresh copy on
        /// success, so it stays empty after a failed request.
        /// </summary>
        public List<string> PromotedProductOrder { get; private set; }
        public List<PromotedProductVisibility> PromotedProductVisibilityList { get; private set; }

        /// <summary>
        /// Linear search that returns the first entry with a matching ProductId. If nothing matches
        /// it returns a new object marked PRODUCT_UNKNOWN_VISIBILITY and does not add it to the
        /// list. Throws if called before Start creates the list.
        /// </summary>
        public PromotedProductVisibility GetPromotedProductVisibility(string productId)
        {
            for(int i=0; i<PromotedProductVisibilityList.Count; i++) {
                if (PromotedProductVisibilityList[i].ProductId == productId)
                {
                    return PromotedProductVisibilityList[i];
                }
            }

            return new PromotedProductVisibility(productId, PromotedProductVisibility.PRODUCT_UNKNOWN_VISIBILITY);
        }

		#endregion Events
		#region Properties

		// The default store type, not necessarily the store that will be used
		public static StoreType Store
		{
			// Always GooglePlay, whatever IAP manager Start creates.
			get { return StoreType.GooglePlay; }
		}
		
		public bool StoreReady 
		{
			get { return m_iapManager.StoreReady; }
		}
		#endregion Properties

		#region Start, PurchaseProduct & RestorePurchases

		
		public void Start()
		{
			// Both lists are created here, before any IAP callback can write to them or
			// GetPromotedProductVisibility can read them.
			PromotedProductOrder = new List<String>();
            PromotedProductVisibilityList = new List<PromotedProductVisibility>();

			// Receives the catalogue reference as it is at this point, before the clone below
			// replaces the field.
			m_iapManager = new IAPManager_AndroidNative(Catalogue, AndroidStoreKey);

					// We should wait for the catalogue to be loaded before requesting info for products, as otherwise things can get
					// in weird states
			m_waitingOnCatalogue = true;
			// The flag is set before Catalogue.Start, so a failure reported while the catalogue
			// starts still goes through the fallback in OnCatalogueUpdateFailed.
			Catalogue = UnityEngine.Object.Instantiate( Catalogue );	//Clone the catalogue to allow to get a fresh pick copy.
			Catalogue.CatalogueUpdated += OnCatalogueUpdated;
			Catalogue.CatalogueUpdateFailed += OnCatalogueUpdateFailed;
			Catalogue.Start();

			// Every handler is subscribed before Init, so events raised during initialisation
			// reach them.
			m_iapManager.ProductInformationRequestSucceeded += OnProductInfoReceived;
			m_iapManager.ProductInformationRequestFailed += OnProductInfoRequestFailed;
			m_iapManager.PurchaseSucceeded += OnPurchaseSucceeded;
			m_iapManager.PurchaseFinished += OnPurchaseFinished;
			m_iapManager.PurchaseFailed += OnPurchaseFailed;

			m_iapManager.RestorePurchasesFailed += OnRestorePurchasesFailed;
			m_iapManager.RestorePurchasesFinished += OnRestorePurchasesFinished;
			m_iapManager.UpdatePromotedProductVisibilitySuccess += OnUpdatePromotedProductVisibilitySuccess;
			m_iapManager.UpdatePromotedProductVisibilityFail += OnUpdatePromotedProductVisibilityFail;
			m_iapManager.FetchPromotedProductVisibilitySuccess += OnFetchPromotedProductVisibilitySuccess;
			m_iapManager.FetchPromotedProductVisibilityFail += OnFetchPromotedProductVisibilityFail;
			m_iapManager.UpdatePromotedProductOrderSuccess += OnUpdatePromotedProductOrderSuccess;
			m_iapManager.UpdatePromotedProductOrderFail += OnUpdatePromotedProductOrderFail;
			m_iapManager.FetchPromotedProductOrderSuccess += OnFetchPromotedProductOrderSuccess;
			m_iapManager.FetchPromotedProductOrderFail += OnFetchPromotedProductOrderFail;
			m_iapManager.Init();
		}
		
		/// <summary>
		/// A null product returns false with no log and no payment. Otherwise the identifier goes
		/// through GetPayId, which gives -1 for unknown ids, to AdvertisingManager.pay. The return
		/// value is product.Enabled and does not depend on the pay call.
		/// </summary>
		public bool PurchaseProduct(StoreProduct product, Purchasing purchasing = null)
		{            
			if (product == null)
			{
				return false;
			}

	        AdvertisingManager.mLog("productId=" + product.Identifier);
	        AdvertisingManager.pay(GetPayId(product.Identifier));

			return product.Enabled;
		}

		public void RestorePurchases()
		{
			m_iapManager.RestorePurchases();
		}

		/// <summary>
		/// Logs and hands the transaction straight to the IAP manager; StoreManager keeps no record
		/// of open transactions.
		/// </summary>
		public void FinishTransaction(Transaction transaction)
		{
			Log.Debug("StoreManager: Transaction Finished - " + transaction.Product);
			m_iapManager.FinishTransaction(transaction);
		}

		#endregion Start, PurchaseProduct & RestorePurchases

		#region Event Handlers

		private void OnProductInfoReceived()
		{
			if (StoreUpdated != null)
			{
				StoreUpdated();
			}
		}
		
		private void OnProductInfoRequestFailed(string error)
		{
			Log.Error("StoreManager: OnProductInfoRequestFailed() error: " + error);
		}
		
		/// <summary>
		/// The product's OnPurchased runs before subscribers are notified, so listeners see the
		/// product already updated.
		/// </summary>
		public void OnPurchaseSucceeded(Transaction transaction)
		{
			Log.Debug("StoreManager: Purchase Succeeded - " + transaction.Product);
			transaction.Product.OnPurchased(transaction);
			
			if (PurchaseSucceeded != null)
			{
				PurchaseSucceeded.Invoke(transaction);
			}
		}
		
		public void OnPurchaseFinished(Transaction transaction)
		{
			Log.Debug("StoreManager: Purchase Finished - " + transaction.Product);
			if (PurchaseFinished != null)
			{
				PurchaseFinished(transaction);
			}
		}
		
		private void OnPurchaseFailed(string error)
		{
			Log.Debug("StoreManager: Purchase failed - " + error);
			if (PurchaseFailed != null)
			{
				PurchaseFailed(error);
			}
		}
		
		public void OnRestorePurchasesFailed(string error)
		{
			Log.Debug("StoreManager: Restore Purchase failed - " + error);
			if (RestorePurchasesFailed != null)
			{
				RestorePurchasesFailed(error);
			}
		}
		
		private void OnRestorePurchasesFinished()
		{
			Log.Debug("StoreManager: Restore purchases finished");
			if (RestorePurchasesFinished != null)
			{
				RestorePurchasesFinished();
			}
		}

		#endregion Event Handlers

		/// <summary>
		/// Forwards to the catalogue; the result arrives later through OnCatalogueUpdated or
		/// OnCatalogueUpdateFailed.
		/// </summary>
		public void UpdateCatalogue(bool forceUpdate = false)
		{
			Log.Debug("RemoteConfigLoading | UpdateCatalogue");
			Catalogue.UpdateCatalogue(forceUpdate);
		}

		/// <summary>
		/// Only while the first load is pending is a failure treated as an update, so products are
		/// still requested from the store. Once an update has succeeded, later failures are
		/// ignored.
		/// </summary>
		private void OnCatalogueUpdateFailed()
		{
			if (m_waitingOnCatalogue)
			{
				OnCatalogueUpdated();
			}
		}

		private void OnCatalogueUpdated()
		{
			// Active sales are applied again to the refreshed catalogue's products. The loop walks
			// a snapshot because EnableSale writes into m_activeSales.
			foreach (SaleInformation sale in new List<SaleInformation>(m_activeSales.Values))
			{
				EnableSale(sale);
			}
	
			// Each catalogue update starts another request coroutine; each one waits on its own
			// until the store is ready.
			StartCoroutine( RequestInfoForProducts() );

			m_waitingOnCatalogue = false;
		}

		/// <summary>
		/// Polls once per fixed update until the IAP manager is ready, then sends a single request.
		/// If the store never becomes ready, the coroutine keeps waiting.
		/// </summary>
		protected IEnumerator RequestInfoForProducts()
		{
            //Wait while not initialised
            while(!m_iapManager.StoreReady)
            {
                yield return new WaitForFixedUpdate();
            }

            m_iapManager.RequestInfoForProducts();
		}
		
		private IEnumerator UpdateSales()
		{
			// Expired sales are gathered first and disabled afterwards, because DisableSale
			// removes entries from m_activeSales and that must not happen while the dictionary is
			// being enumerated.
			var toRemove = new List<SaleInformation>();
			while (m_activeSales.Count > 0)
			{
				toRemove.Clear();

				DateTime date = DateTime.UtcNow;
				foreach (var kvp in m_activeSales)
				{
					// Expiry is checked against UTC with a strict comparison. With checks 60
					// seconds apart, a sale expiring at 12:00:30 survives the 12:00:00 check and
					// is removed at 12:01:00, so removal can be up to a minute late.
					if (date > kvp.Value.Expires)
					{
						toRemove.Add(kvp.Value);
					}
				}

				foreach (var sale in toRemove)
				{
				    DisableSale( sale );
				}

				yield return new WaitForSeconds(60.0f);
			}	
			// The coroutine also clears m_saleUpdater itself when it ends: if the first check already disables the
			// only sale, DisableSale runs before StartCoroutine has returned, so it has no handle yet to stop and clear.
			m_saleUpdater = null;
		}

		/// <summary>
		/// Ids not found in the catalogue are skipped. After the sale is removed, the updater stops
		/// if no sales remain. Otherwise every remaining sale is enabled again, so products freed
		/// by this sale pick up the best sale still covering them.
		/// </summary>
		public void DisableSale(SaleInformation sale)
		{
			foreach (string productID in sale.ProductsIdentifiers)
			{
			    StoreProduct product = Catalogue[productID];
				if (product == null)
				{
					continue;
				}
				
				// A product only loses its sale if this exact sale is applied, so a
				// higher-priority sale on the same product stays in place, and only then is
				// ProductSaleUpdated(false) fired.
				if (product.Sale == sale)
				{
					product.Sale = null;

					if (ProductSaleUpdated != null)
					{
						ProductSaleUpdated.Invoke(product, false);
					}
				}
			}
			
			// Removes the entry by name, so if a different sale object was stored under the same
			// name, that one is removed instead.
			m_activeSales.Remove(sale.Name);

		    if (SaleDisabled != null)
		    {
		        SaleDisabled( sale );
		    }

		    if (m_activeSales.Count == 0)
			{
				if (m_saleUpdater != null)
				{
					StopCoroutine(m_saleUpdater);
					m_saleUpdater = null;
				}
			}
			else
			{
				// We need to enable the other sales for all the products covered by the sale
				foreach (SaleInformation otherSale in new List<SaleInformation>(m_activeSales.Values))
				{
					// Example: product P is covered by sale A with priority 5 (applied) and sale B
					// with priority 3. Disabling A clears P.Sale, and EnableSale(B) then sets
					// P.Sale to B. SaleEnabled fires again for every remaining sale.
					EnableSale(otherSale);
				}
			}
		}

		/// <summary>
		/// Gives each catalogue product in the sale this sale if it has none or only a
		/// lower-priority one, records the sale by name, and makes sure the expiry coroutine is
		/// running.
		/// </summary>
		public void EnableSale(SaleInformation sale)
		{
			Log.Debug("StoreManager: Enabling Sale - {0}", sale.Name);
			foreach (string productID in sale.ProductsIdentifiers)
			{
			    StoreProduct product = Catalogue[productID];
				if (product == null)
				{
					continue;
				}
				
				// The comparison is strict: if the current sale has priority 2 and this one also
				// has 2, the current sale stays and ProductSaleUpdated is not raised.
				if (product.Sale == null || product.Sale.Priority < sale.Priority)
				{
					product.Sale = sale;

				    if (ProductSaleUpdated != null)
				    {
				        ProductSaleUpdated.Invoke(product, true);
				    }
                }
			}
			
			m_activeSales[sale.Name] = sale;

        	if (SaleEnabled != null)
        	{
        	    SaleEnabled( sale );
        	}

			if (m_saleUpdater == null)
			{
				// StartCoroutine runs UpdateSales up to its first yield before returning, so a
				// sale that has already expired can be disabled inside this call.
				m_saleUpdater = StartCoroutine(UpdateSales());
			}
		}

		/// <summary>
		/// A live view of the dictionary's values rather than a copy, so it reflects later enables
		/// and disables, and enumerating it while sales change can throw.
		/// </summary>
		public Dictionary<string, SaleInformation>.ValueCollection ActiveSales
		{
			get { return m_activeSales.Values; }
		}

        public void FetchProductVisibility(string productId)
        {
            m_iapManager.FetchPromotedProductVisibility(productId);
        }

        public void FetchPromotedProductsOrder()
        {
            // Cleared before the request, so readers see an empty order until the fetch succeeds.
            PromotedProductOrder.Clear();

            m_iapManager.FetchPromotedProductOrder();
        }

        public void UpdatePromotedProductVisibility(PromotedProductVisibility visibility)
        {
            m_iapManager.UpdatePromotedProductVisibility(visibility);
        }

        public void UpdatePromotedProductsOrder(List<string> productIds)
        {
            // The stored order is not productIds; on success it becomes whatever list the IAP
            // manager reports back.
            PromotedProductOrder.Clear();

            m_iapManager.UpdatePromotedProductOrder(productIds);
        }

        private void OnUpdatePromotedProductVisibilitySuccess(PromotedProductVisibility visibility)
        {
            if (UpdatePromotedProductVisibilitySuccess != null)
            {
                UpdatePromotedProductVisibilitySuccess(visibility);
            }
        }

        private void OnUpdatePromotedProductVisibilityFail()
        {
            if (UpdatePromotedProductVisibilityFail != null)
            {
                UpdatePromotedProductVisibilityFail();
            }
        }

        private void OnFetchPromotedProductVisibilitySuccess(PromotedProductVisibility visibility)
        {
            if (FetchPromotedProductVisibilitySuccess != null)
            {
                FetchPromotedProductVisibilitySuccess(visibility);
            }
        }

        private void OnFetchPromotedProductVisibilityFail()
        {
            if (FetchPromotedProductVisibilityFail != null)
            {
                FetchPromotedProductVisibilityFail();
            }
        }

        private void OnUpdatePromotedProductOrderSuccess(IList<string> order)
        {
            // Copied into a new list, so later changes to the manager's list do not affect
            // PromotedProductOrder.
            PromotedProductOrder = new List<string>(order);

            if (UpdatePromotedProductsOrderSuccess != null)
            {
                UpdatePromotedProductsOrderSuccess();
            }
        }

        private void OnUpdatePromotedProductOrderFail()
        {
            if (UpdatePromotedProductsOrderFail != null)
            {
                UpdatePromotedProductsOrderFail();
            }
        }

        private void OnFetchPromotedProductOrderSuccess(IList<string> order)
        {
            PromotedProductOrder = new List<string>(order);

            if (FetchPromotedProductsOrderSuccess != null)
            {
                FetchPromotedProductsOrderSuccess();
            }
        }

        private void OnFetchPromotedProductOrderFail()
        {
            if (FetchPromotedProductsOrderFail != null)
            {
                FetchPromotedProductsOrderFail();
            }
        }

        private void OnAppStorePaymentInfoReceived( string productId, int state )
        {
            if (AppStorePaymentInfoReceived != null)
            {
                AppStorePaymentInfoReceived(productId, state);
            }
        }

        public bool SupportsAppStorePromotion()
        {
            return m_iapManager.SupportsAppStorePromotion();
        }

        public bool CanContinueAppStorePurchase()
        {
            return m_iapManager.CanContinueAppStorePurchase();
        }

        public void ContinueAppStorePurchase()
        {
            m_iapManager.ContinueAppStorePurchase();
        }

        /// <summary>
        /// The checks are independent ifs rather than else-ifs, and the identifiers are distinct,
        /// so at most one matches. An unknown id returns -1, and a null id throws on Equals. Keep
        /// this table in step with GetProductId and GetPrice.
        /// </summary>
        public static int GetPayId( string productId )
        {
            int payId = -1;

            if( productId.Equals ("281f2b9689ad42aea24d11bb876ad5cb") ) { payId = (int)PayID.GEM_1; }
            if( productId.Equals ("a861af6fb8dd40ec918f97c263e24bd7") ) { payId = (int)PayID.GEM_2; }
            if( productId.Equals ("a83f03c6fe4544e2ad144ab28bfd74f0") ) { payId = (int)PayID.GEM_3; }
            if( productId.Equals ("6fa4abbb08ac4bc19705a856f6f02a96") ) { payId = (int)PayID.GEM_4; }
            if( productId.Equals ("aa2b60ce092448a4a56f5ad128278e15") ) { payId = (int)PayID.GEM_5; }

            if( productId.Equals ("im5rpnjxomhuz5xrrtm1oavqymw8m1oa") ) { payId = (int)PayID.COMPANION_DOG; }
            if( productId.Equals ("b51b51515e7f425b80993a8a2005fa16") ) { payId = (int)PayID.PIGGY_BANK; }

            if( productId.Equals ("ggad_spin") ) { payId = (int)PayID.GGAD_SPIN; }

            return payId;
        }

        /// <summary>
        /// Reverse of GetPayId; an id with no entry returns the empty string.
        /// </summary>
        public static string GetProductId( int id )
        {
            string productId = "";

            if(id==(int)PayID.GEM_1){ productId = "281f2b9689ad42aea24d11bb876ad5cb"; }
            if(id==(int)PayID.GEM_2){ productId = "a861af6fb8dd40ec918f97c263e24bd7"; }
            if(id==(int)PayID.GEM_3){ productId = "a83f03c6fe4544e2ad144ab28bfd74f0"; }
            if(id==(int)PayID.GEM_4){ productId = "6fa4abbb08ac4bc19705a856f6f02a96"; }
            if(id==(int)PayID.GEM_5){ productId = "aa2b60ce092448a4a56f5ad128278e15"; }

            if(id==(int)PayID.COMPANION_DOG){ productId = "im5rpnjxomhuz5xrrtm1oavqymw8m1oa"; }
            if(id==(int)PayID.PIGGY_BANK){ productId = "b51b51515e7f425b80993a8a2005fa16"; }

            if(id==(int)PayID.GGAD_SPIN){ productId = "ggad_spin"; }

            return productId;
        }

        /// <summary>
        /// Unknown ids return 0; GetPriceStr uses these same values.
        /// </summary>
        public static int GetPrice( string productId )
        {
            int price = 0;

            if( productId.Equals ("281f2b9689ad42aea24d11bb876ad5cb") ) { price = 3; }
            if( productId.Equals ("a861af6fb8dd40ec918f97c263e24bd7") ) { price = 8; }
            if( productId.Equals ("a83f03c6fe4544e2ad144ab28bfd74f0") ) { price = 15; }
            if( productId.Equals ("6fa4abbb08ac4bc19705a856f6f02a96") ) { price = 30; }
            if( productId.Equals ("aa2b60ce092448a4a56f5ad128278e15") ) { price = 50; }

            if( productId.Equals ("im5rpnjxomhuz5xrrtm1oavqymw8m1oa") ) { price = 15; }
            if( productId.Equals ("b51b51515e7f425b80993a8a2005fa16") ) { price = 2; }

            if( productId.Equals ("ggad_spin") ) { price = 1; }

            return price;
        }
	
		/// <summary>
		/// The five identifiers with gem_ comments are looked up in the premium-currency product
		/// list and matched on Identifier. The two after them are looked up through their managers'
		/// product id constants, not through productId itself. Any other id, or a premium id
		/// missing from the list, returns null.
		/// </summary>
		public static StoreProduct GetStoreProduct( string productId )
		{
			List<StoreProduct> products = null;
			StoreProduct product = null;
			if( productId.Equals ("281f2b9689ad42aea24d11bb876ad5cb") ) //gem_1
			{
				products = PremiumCurrencyStoreProduct.GetPremiumCurrencyStoreProducts (Singleton<StoreManager>.Instance.Catalogue);
			}
			if( productId.Equals ("a861af6fb8dd40ec918f97c263e24bd7") )//gem_2
			{
				products = PremiumCurrencyStoreProduct.GetPremiumCurrencyStoreProducts (Singleton<StoreManager>.Instance.Catalogue);
			}
			if( productId.Equals ("a83f03c6fe4544e2ad144ab28bfd74f0") )//gem_3
			{
				products = PremiumCurrencyStoreProduct.GetPremiumCurrencyStoreProducts (Singleton<StoreManager>.Instance.Catalogue);
			}
			if( productId.Equals ("6fa4abbb08ac4bc19705a856f6f02a96") )//gem_4
			{
				products = PremiumCurrencyStoreProduct.GetPremiumCurrencyStoreProducts (Singleton<StoreManager>.Instance.Catalogue);
			}
			if( productId.Equals ("aa2b60ce092448a4a56f5ad128278e15") )//gem_5
			{
				products = PremiumCurrencyStoreProduct.GetPremiumCurrencyStoreProducts (Singleton<StoreManager>.Instance.Catalogue);
			}

			// If a premium id is not found in the list, execution falls through, the later checks
			// do not match, and null is returned.
			if( products != null ) 
			{
				foreach (StoreProduct storeProduct in products)
				{
					if (storeProduct != null && storeProduct.Identifier.Equals (productId)) {
						return storeProduct;
					}
				}
			}
			
			if( productId.Equals ("im5rpnjxomhuz5xrrtm1oavqymw8m1oa") )//DogCompanion
			{
				Singleton<StoreManager>.Instance.Catalogue.TryGetProduct (DogCompanionManager.DogCompanionProductID, out product);
			}
			if( productId.Equals ("b51b51515e7f425b80993a8a2005fa16") )//Piggybank
			{
				Singleton<StoreManager>.Instance.Catalogue.TryGetProduct (PiggybankManager.PiggybankProductID, out product);
			}

			return product;
		}

        /// <summary>
        /// Appends a fixed suffix to GetPrice's number, so an unknown id gives "0" followed by the
        /// suffix.
        /// </summary>
        public static string GetPriceStr( string productId )
        {
            return GetPrice(productId)+"元";
        }
    }
}
