using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Store
{
	/// <summary>
	/// The products on sale. DefaultProducts is the bundled catalogue of the asset; Load replaces it with
	/// the remote catalogue, {"products": [{"identifier", "category", "enabled", "properties": {...}}]},
	/// or puts the bundled one back when given null.
	/// </summary>
	public class ProductCatalogue : ScriptableObject
	{
		public List<StoreProduct> DefaultProducts = new List<StoreProduct>();

		List<StoreProduct> m_products = new List<StoreProduct>();
		bool m_loadedFromRemote;

		public event Action CatalogueUpdated;
		public event Action CatalogueUpdateFailed;

		public IProductCatalogueDownloader Downloader { get; set; }

		public List<StoreProduct> Products { get { return m_products; } }

		public StoreProduct this[string productId]
		{
			get
			{
				StoreProduct product;
				TryGetProduct(productId, out product);
				return product;
			}
		}

		public bool TryGetProduct(string productId, out StoreProduct product)
		{
			product = m_products.Find(p => p.Identifier == productId);
			return product != null;
		}

		public void Start()
		{
			m_products = new List<StoreProduct>(DefaultProducts);
		}

		/// <summary>
		/// Downloads the remote catalogue, unless it is already in and no update is forced. Without a
		/// downloader (the server not ready) the update fails and the current products stay.
		/// </summary>
		public void UpdateCatalogue(bool forceUpdate)
		{
			if (Downloader == null)
			{
				if (CatalogueUpdateFailed != null)
				{
					CatalogueUpdateFailed();
				}
			}
			else if (forceUpdate || !m_loadedFromRemote)
			{
				Downloader.StartCoroutine(Downloader.Download());
			}
			else if (CatalogueUpdated != null)
			{
				CatalogueUpdated();
			}
		}

		public void Load(Dictionary<string, object> catalogue)
		{
			object productsData = null;
			m_loadedFromRemote = catalogue != null && catalogue.TryGetValue("products", out productsData) && productsData is List<object>;
			m_products = m_loadedFromRemote ? ReadProducts((List<object>)productsData) : new List<StoreProduct>(DefaultProducts);
			if (CatalogueUpdated != null)
			{
				CatalogueUpdated();
			}
		}

		static List<StoreProduct> ReadProducts(List<object> productsData)
		{
			var products = new List<StoreProduct>();
			foreach (var item in productsData)
			{
				var data = item as Dictionary<string, object>;
				object value;
				if (data == null || !data.TryGetValue("identifier", out value) || !(value is string))
				{
					continue;
				}
				var product = new StoreProduct { Identifier = (string)value };
				product.Category = data.TryGetValue("category", out value) ? value as string : null;
				product.Enabled = !data.TryGetValue("enabled", out value) || !(value is bool) || (bool)value;
				var properties = data.TryGetValue("properties", out value) ? value as Dictionary<string, object> : null;
				if (properties != null)
				{
					foreach (var property in properties)
					{
						product.Properties[property.Key] = Convert.ToString(property.Value, System.Globalization.CultureInfo.InvariantCulture);
					}
				}
				products.Add(product);
			}
			return products;
		}
	}
}
