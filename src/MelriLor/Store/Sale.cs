using System;
using System.Collections;
using System.Collections.Generic;

using MelriLor.Core;
using MelriLor.PCubed.Services;

namespace MelriLor.Store
{
	public class PromotedProductVisibility
	{
		public int Visibility {get;private set;}

		public string ProductId {get;private set;}

		public static readonly int PRODUCT_UNKNOWN_VISIBILITY = -1;
		public static readonly int PRODUCT_VISIBLE_VISIBILITY = 1;
		public static readonly int PRODUCT_HIDDEN_VISIBILITY = 2;
		/// <summary>
		/// Left unassigned, so this is 0, distinct from the unknown, visible and hidden values.
		/// </summary>
		public static readonly int PRODUCT_DEFAULT_VISIBILITY;

		public PromotedProductVisibility(string productIdentifier, string visibility)
		{
			// Any string other than the three StoreKit promotion names, including null, stays
			// unknown.
			Visibility = PRODUCT_UNKNOWN_VISIBILITY;
			if(visibility == "SKProductStorePromotionVisibilityDefault")
			{
				Visibility = PRODUCT_DEFAULT_VISIBILITY;
			}
			else if(visibility == "SKProductStorePromotionVisibilityHide")
			{
				Visibility = PRODUCT_HIDDEN_VISIBILITY;
			}
			else if(visibility == "SKProductStorePromotionVisibilityShow")
			{
				Visibility = PRODUCT_VISIBLE_VISIBILITY;
			}

			ProductId = productIdentifier;
		}

		/// <summary>
		/// Takes the raw number unchecked; values outside the constants make all three Is methods
		/// return false.
		/// </summary>
		public PromotedProductVisibility(string productIdentifier, int visibility)
		{
			Visibility = visibility;
			ProductId = productIdentifier;
		}

		public bool IsVisible()
		{
			return Visibility == PRODUCT_VISIBLE_VISIBILITY;
		}

		public bool IsHidden()
		{
			return Visibility == PRODUCT_HIDDEN_VISIBILITY;
		}

		public bool IsDefault()
		{
			return Visibility == PRODUCT_DEFAULT_VISIBILITY;
		}
	}
	
	/// <summary>
	/// Temporary price sale information, when sales are activated and product catalogs are looked up the
	/// price information will be looked up against the start and end date.
	/// The Sales.Json file will contain this class as JSON data and be downloaded as a remote config asset at app startup.
	/// </summary>
	public class SaleInformation
	{
		public string Name;
		public long Priority;
		public DateTime Expires;
		
		/// <summary>
		/// Initialised so identifiers can be added without a null check.
		/// </summary>
		public List<string> ProductsIdentifiers = new List<string>();
		
		public PayloadDescription Payload;
		
		public IDictionary<string, object> Data;

	}
}
