using System;
using System.Collections.Generic;

/// <summary>
/// The dog companion: owned once its product is bought; kept in the save.
/// </summary>
public class DogCompanionManager : SingletonInstance<DogCompanionManager>
{
    public const string DogCompanionProductID = "im5rpnjxomhuz5xrrtm1oavqymw8m1oa";

    public bool HasDog { get; private set; }

    /// <summary>
    /// The companion is for sale until it is owned.
    /// </summary>
    public bool IsEnabled { get { return !HasDog; } }

    public void OnPurchased()
    {
        HasDog = true;
    }

    public Dictionary<string, object> ToDictionary()
    {
        return new Dictionary<string, object> { { "HasDog", HasDog } };
    }

    public void FromDictionary(Dictionary<string, object> data)
    {
        object value;
        HasDog = data.TryGetValue("HasDog", out value) && Convert.ToBoolean(value);
    }
}
