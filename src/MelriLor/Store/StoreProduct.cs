using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;

namespace MelriLor.Store
{
	public enum StoreType
	{
		GooglePlay,
		iTunesConnect,
		Amazon
	}

	/// <summary>
	/// The pay ids the Android side knows the products by; ids below GGAD_SPIN are catalogue products.
	/// </summary>
	public enum PayID
	{
		GEM_1,
		GEM_2,
		GEM_3,
		GEM_4,
		GEM_5,
		COMPANION_DOG,
		PIGGY_BANK,
		GGAD_SPIN
	}

	/// <summary>
	/// Price information the store gives for a product.
	/// </summary>
	public interface IPurchaseInformation
	{
		string GetLocalisedPrice();
	}

	/// <summary>
	/// What fetches the catalogue from remote config; its Download coroutine ends by loading the catalogue.
	/// </summary>
	public interface IProductCatalogueDownloader
	{
		IEnumerator Download();
		Coroutine StartCoroutine(IEnumerator routine);
	}

	/// <summary>
	/// One product of the catalogue. Properties hold its data as text, e.g. "Amount" for a gem pack.
	/// </summary>
	[Serializable]
	public class StoreProduct
	{
		public StoreProduct()
		{
			Enabled = true;
			Properties = new Dictionary<string, string>();
		}

		public string Identifier { get; set; }
		public string Category { get; set; }
		public bool Enabled { get; set; }
		public Dictionary<string, string> Properties { get; set; }
		public SaleInformation Sale { get; set; }
		public bool OnSale { get { return Sale != null; } }

		Purchasing m_purchasing;

		public Purchasing PurchaseInformation
		{
			get
			{
				if (m_purchasing == null)
				{
					m_purchasing = new Purchasing(Identifier) { GooglePlay = Identifier };
				}
				return m_purchasing;
			}
		}

		/// <summary>
		/// Called for each successful purchase, before the store's listeners grant it.
		/// </summary>
		public virtual void OnPurchased(Transaction transaction)
		{
			Log.Debug("StoreProduct: {0} purchased", Identifier);
		}

		public override string ToString()
		{
			return Identifier;
		}
	}

	public class Transaction
	{
		public StoreProduct Product { get; private set; }

		public class Builder
		{
			StoreProduct m_product;

			public Builder SetProduct(StoreProduct product)
			{
				m_product = product;
				return this;
			}

			public Transaction Build()
			{
				return new Transaction { Product = m_product };
			}
		}
	}
}
