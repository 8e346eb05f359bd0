/*
 * Obsolete MonoBehaviour with no behaviour of its own; it only holds inspector-assigned references
 * to store, shop UI, particle and sale-banner objects.
 */
using System;
using MelriLor.Store;
using UnityEngine;
using UnityEngine.UI;

[Obsolete("This has been replaced by the MelriLor.Store.StoreManager")]
public class IAPStoreManager : MonoBehaviour
{
    public IAPStoreController IAPStoreController;

    public GameObject shopScreen;

    public ClickerButtonColor shopColor;

    public ClickerUIController uiController;

    public ParticleSystem goldParticle;

    public GameObject saleBanner;
}
