/*
 * Extension methods that read amounts and flags from a store product's string properties. The
 * regular amount parses the Amount property, and a failed parse yields 0. Sale amounts scale that
 * value, either by the sale's Multiplier or by a factor picked from the product identifier, and
 * then round it to the nearest ten.
 */
using MelriLor.Store;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class PremiumCurrencyStoreProduct
{
    public static List<StoreProduct> GetPremiumCurrencyStoreProducts(this ProductCatalogue catalogue)
    {
        List<StoreProduct> output = new List<StoreProduct>();

        for (int i = 0; i < catalogue.Products.Count; i++)
        {
            // Exact, case-sensitive match on the category string.
            if (catalogue.Products[i].Category == "PremiumCurrency")
            {
                output.Add(catalogue.Products[i]);
            }
        }

        return output;
    }

    public static int GetRegularAmount(this StoreProduct product)
    {
        int amount = 0;
        if (product != null)
        {
            string str = product.Properties["Amount"];
            // A value that does not parse leaves the amount at 0.
            Int32.TryParse(str, out amount);
        }

        return amount;
    }

    public static int GetSalesAmount(this StoreProduct product)
    {
        float salesAmount = GetRegularAmount(product);

        if (product != null && product.Sale != null)
        {
            // Invariant culture on both sides keeps a multiplier like 1.5 parsing the same on
            // devices that write decimals with commas; a failed parse leaves the regular amount
            // unchanged.
            string multiplierStr = Convert.ToString(product.Sale.Data["Multiplier"], CultureInfo.InvariantCulture);
            float multiplier;
            if (Single.TryParse(multiplierStr, NumberStyles.Float, CultureInfo.InvariantCulture, out multiplier))
            {
                salesAmount *= multiplier;
            }
        }

        // Example: amount 125 with multiplier 1.33 gives 166.25; Mathf.Round makes 166, 16.6
        // rounds to 17 and the result is 170.
        return (RoundToInt(Mathf.Round(salesAmount) / 10f) * 10); //Round to nearest 10 to stop weird ending numbers
    }

    public static int GetSalesAmountForProductIdentifier(this StoreProduct product, String productIdentifier)
    {
        float salesAmountAsFloat = GetRegularAmount(product);
        // Checked in order and the first match wins, so an identifier containing both first and 50
        // gets the 2x; e.g. an amount of 100 with 20 in the identifier gives 120.
        if (productIdentifier.Contains("First") || productIdentifier.Contains("first"))
        {
            salesAmountAsFloat *= 2.0f; // 2X first purchase reward!
        }
        else if (productIdentifier.Contains("20"))
        {
            salesAmountAsFloat *= 1.2f; // 20% better Value
        }
        else if (productIdentifier.Contains("33"))
        {
            salesAmountAsFloat *= 1.33f; // 33% better Value
        }
        else if (productIdentifier.Contains("50"))
        {
            salesAmountAsFloat *= 1.5f; // 50% better Value
        }

        return RoundToInt(Mathf.Round(salesAmountAsFloat) / 10f) * 10;
    }

    public static int GetPremiumCurrency(this StoreProduct product)
    {
        // Be sure you only use this when something is on sale
        return GetSalesAmount(product);
    }

    public static bool IsHotDeal(this StoreProduct product)
    {
        int val = 0;
        if (product != null)
        {
            string str = product.Properties["HotDeal"];
            Int32.TryParse(str, out val);
        }

        // Any nonzero integer counts as a hot deal; a value that does not parse gives false.
        return val != 0;
    }

    private static int RoundToInt(float f)
    {
        // Halves round up, e.g. 16.5 gives 17, whereas Mathf.Round sends halves to the even
        // neighbour.
        return Mathf.FloorToInt(f + 0.5f);
    }
}
