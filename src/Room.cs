using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


/// Represents the data and objects held within a room. Handles the interactions for UIP WIP
[RequireComponent(typeof(RoomUI))]
public class Room : MonoBehaviour
{
    // The top level object for the room, the 3D object that exists in world space etc.
    public Transform Locator;

    // The room UI that displays the related 2D UI
    public RoomUI RoomUI;

    // The RoomIncident component on the object. It owns if the room can get incidents, and handles everything
    // when an incident is active.
    public RoomIncident RoomIncident;		

    // The animator that drives the UI highlight state, and is used to play pip and rarity level up animations.
    public Animator AnimatorUI;

    /// Pip gray overlay parent
    public Transform EnvironmentOverlay;


    /// The environment (sector) this room is owned by
    [SerializeField] 
    private Sector m_sector;

    /// The index of this room within the environment
    [SerializeField] 
    private int m_roomIndex;

    public Action<Room> OnControllerSet;
    public Action<GeneratorLevel> RefreshRarity;
    public Action<bool, bool> OnPurchaseStateChanged;
    public Action<GeneratorLevel, GeneratorLevel> OnRarityChangedAnimEvent;
    public Action OnDataResetEvent;
    public Action<Room> RoomDisabled;

    /// <summary>
    /// The controller that represents the data the room represents, and interacts through to modify the quantity
    /// of money accumulated and rate of accumulation etc.
    /// </summary>
    public CurrencyGenerator Controller { get; private set; }

    /// <summary>
    /// Returns the environment that this room belongs to
    /// </summary>
    public Sector Sector { get { return m_sector; } }

    /// <summary>
    /// Returns the index of this room within the environment
    /// </summary>
    public int RoomIndex { get { return m_roomIndex; } }

    /// <summary>
    /// Reference to the 3D animator found on the Room
    /// </summary>
    public Animator Animator3D { get; private set; }
    
    /// <summary>
    /// Reference to the 3D props found on the Room
    /// </summary>
    public RoomProps Props { get; private set; }

  

    /// <summary>
    /// Set up some basic references
    /// </summary>
    void Start()
    {
        this.Animator3D = this.Locator.GetComponentInChildren<Animator>();
        this.Props = this.Locator.GetComponentInChildren<RoomProps>();

        RoomCullIfOffscreen roomCull = this.GetComponent<RoomCullIfOffscreen>();

        if (roomCull != null)
        {
            roomCull.OnActiveStateChanged += this.OnActiveStateChanged;
        }

        // listen for oddball perks
        var perks = OddballManager.Instance.PerksManager;
        perks.OnPerkAdded += this.OnOddballPerksChanged;
        perks.OnPerkRemoved += this.OnOddballPerksChanged;


        this.RoomIncident.OnIncidentStarted += this.OnIncidentStarted;
        this.RoomIncident.OnIncidentEnded += this.OnIncidentEnded;
                               
    }

    private void OnIncidentStarted()
    {
        this.SetAnimationEnabled(false);
    }

    private void OnIncidentEnded()
    {
        this.SetAnimationEnabled(true);
    }

    private void SetAnimationEnabled(bool enabled)
    {
        if (this.Animator3D == null)
        {
            return;
        }

        // Speed is set to 0 only when all four conditions hold. Any other call, including
        // OnIncidentEnded, puts the speed back to 1.
        if (this.Animator3D != null && 	// We have the 3D animator object set
			this.RoomIncident.Active &&	// There is an active incident on this room
			this.RoomIncident.Incident.Resource.StopsRoomAnimation && // The incident wants to stop the animation
			!enabled)					// We're saying the animation should not be enabled
		{

			// Well, we have to stop it!!!!
			this.Animator3D.speed = 0;
			return;
		}

		this.Animator3D.speed = 1;
	}


    /// <summary>
    /// Callback when the "active" state has changed on this room
    /// </summary>
    /// <param name="active">Whether the room is now set to be active or not</param>
    private void OnActiveStateChanged(bool active)
    {
        if (active)
        {
            // Re-running OnEnable brings the purchase state and rarity up to date when the cull
            // component marks the room active again.
            this.OnEnable();
            return;
        }

        if(this.RoomDisabled != null)
        {
            this.RoomDisabled(this);
        }
    }



    /// <summary>
    /// Callback when the GameObject for this room is enabled. Will refresh the currency counts and display
    /// text if the room is currently visible
    /// </summary>
    void OnEnable()
    {
        // Controller is null before the first SetController, so enabling early does nothing.
        if (this.Controller != null)
        {
            this.OnPurchased(this.Controller, false, false);
            this.RefreshRarities(false, false);
        }
    }

    
    /// <summary>
    /// Initialises the area before the game starts when it is being constructed. Nothing will be initialised
    /// until this step has been performed
    /// </summary>
    /// <param name="sector">The sector this room belongs to</param>
    /// <param name="roomIndex">The index of this room within the sector</param>
    public void Initialise(Sector sector, int roomIndex)
    {
        // Nothing else runs until OnSectorIndexChanged, which needs the sector set here.
        m_sector = sector;
        m_roomIndex = roomIndex;
        
    }

    /// <summary>
    /// Called when the sector the environment belongs to has set their active index. Begins the process of
    /// finding the room data and other stuff.
    /// </summary>
    public void OnSectorIndexChanged()
    {
        // Unsubscribe from the old generator before SetController picks up the new one. Without
        // this, the old generator would keep driving this room's UI, and a repeated generator
        // would call each handler twice. A retry still waiting from an earlier change is dropped,
        // for the same reason.
        StopAllCoroutines();
        if (this.Controller != null)
        {
             this.Controller.OnDataChanged -= this.OnDataChanged;
             this.Controller.OnDataReset -= this.OnDataReset;
             this.Controller.OnLevelUp -= this.OnGameLevelChanged;
             this.Controller.OnPurchased -= this.OnPurchased;
             this.Controller.OnPurchaseableStateChanged -= this.OnPurchaseableStateChanged;

        }

        // Get the controller associated with this room and configure it to this room, if the data on it has
        // been set
        this.SetController();
    }

    public void OnSectorIndexChangedEventFired()
    {
        this.RoomIncident.OnSectorIndexChangedEventFired();
    }
    private void SetController()
    {
        
            // Find the controller for this room from the CurrencyGeneratorManager
            this.Controller = CurrencyGeneratorManager.Instance.GetGenerator(this.m_sector.SectorIndex, this.m_roomIndex);

            if (this.Controller != null)
            {
             
                this.Controller.OnDataChanged += this.OnDataChanged;
                this.Controller.OnDataReset += this.OnDataReset;
                this.Controller.OnLevelUp += this.OnGameLevelChanged;
                this.Controller.OnPurchased += this.OnPurchased;
                this.Controller.OnPurchaseableStateChanged += this.OnPurchaseableStateChanged;

                this.RoomUI.RefreshData();
                this.RoomUI.RefreshExperience();

                // Show the room as the appropriate unlocked/purchased state
                this.OnPurchased(this.Controller, false, false);
                this.RefreshRarities(false, false);
                this.SetRarityAnimationState();

                // Raised only once a generator has been found and wired up, and never for a null
                // controller.
                if (this.OnControllerSet != null)
                {
                    this.OnControllerSet(this);
                }
            }
            else
            {
            
                // Keep trying to set the controller until we have one 
                StartCoroutine(this.SetControllerWhenReady());

            }
        
    }

    /// <summary>
    /// WaitUntil checks once per frame until the manager has a generator for this sector and room.
    /// SetController then runs again and finds it.
    /// </summary>
    private IEnumerator SetControllerWhenReady()
    {
        yield return new WaitUntil(() => CurrencyGeneratorManager.Instance.GetGenerator(this.m_sector.SectorIndex, this.m_roomIndex) != null);
        this.SetController();
    }


    /// <summary>
    /// Callback when the data has changed on the controller, so we can update UI while the room is unlocked
    /// </summary>
    private void OnDataChanged(CurrencyGenerator generator)
    {
        this.RoomUI.RefreshData();
    }

     

    /// <summary>
    /// Callback when the data has been reset on the controller (Platinum effect wipe)
    /// </summary>
    /// <param name="generator">The generator which the room is controlling</param>
    private void OnDataReset(CurrencyGenerator generator)
    {
        // Listeners are told about the reset before the purchaseable state is redrawn.
        if(this.OnDataResetEvent != null)
        {
            this.OnDataResetEvent();
        }

        this.RoomUI.RefreshPurchaseableState();
    }

    /// <summary>
    /// Callback when an Oddball is added or removed
    /// </summary>
    /// <param name="manager">The manager calling the callback (OddballPerksManager.Instance)</param>
    /// <param name="oddball">The oddball that has had its data affected</param>
    private void OnOddballPerksChanged(OddballPerksManager manager, Oddball oddball)
    {
        // Perk events can arrive before the sector or controller is set, because Start subscribes
        // before the controller is found.
        if (this.Sector == null || this.Controller == null || oddball == null)
        {
            return;
        }

        // Only a perk aimed at this sector index and this generator's ItemTopic changes this
        // room's data.
        if(oddball.Data.Environment == this.Sector.SectorIndex && 
           oddball.Data.Room == this.Controller.ItemTopic)
        {
            this.RoomUI.RefreshData();
        }
    }

    /// <summary>
    /// Callback when the controller has levelled up
    /// </summary>
    /// <param name="generator">The currency generator that levelled up</param>
    /// <param name="oldLevel">The numerical level that was just left behind</param>
    /// <param name="newLevel">The numerical level that was just achieved</param>
    private void OnGameLevelChanged(CurrencyGenerator generator, int oldLevel, int newLevel)
    {
      
        this.RefreshRarities(false, false);


        // UpgradePip is set before the UI handles the level change, and UpgradeRarity after it.
        // Both triggers go to the same animator.
        AnimatorUI.SetTrigger("UpgradePip"); // This animation event plays the second animation that we transition to when the level up is completed (IE - the pips)

        this.RoomUI.OnGameLevelChanged(generator, oldLevel, newLevel);

        AnimatorUI.SetTrigger("UpgradeRarity");
    }


    /// <summary>
    /// Handles refreshing or setting 3D material properties for when an max rarity level increases
    /// </summary>
    /// <param name="isUnlocked"></param>
    /// <param name="isPurchase"></param>
    private void RefreshRarities(bool isUnlocked, bool isPurchase)
    {
        if (this.Controller == null)
            return;

        if (this.RefreshRarity != null)
        {
            this.RefreshRarity(this.Controller.CurrentLevel);
        }
    }

    public void SetRarityAnimationState()
    {
        // Triggers are not set on an animator that has not been initialised yet.
        if (!AnimatorUI.isInitialized)
            return;

        // Controller is dereferenced without a check. This is only called after SetController has
        // found a generator.
        var rarityType = Controller.CurrentLevel.Rarity;
        if (rarityType == ClickerConstants.Rarity.Gold)
        {
            // Clear the other two idle triggers so a trigger set earlier and not yet used can't
            // move the animator to the wrong idle state later.
            AnimatorUI.ResetTrigger("NoIdle");
			AnimatorUI.ResetTrigger("PlatinumIdle");
			AnimatorUI.SetTrigger("GoldIdle");
        }
        else if (rarityType == ClickerConstants.Rarity.Platinum)
        {
            AnimatorUI.ResetTrigger("NoIdle");
			AnimatorUI.ResetTrigger("GoldIdle");
			AnimatorUI.SetTrigger("PlatinumIdle");
        }
        else
        {
            AnimatorUI.ResetTrigger("GoldIdle");
			AnimatorUI.ResetTrigger("PlatinumIdle");
			AnimatorUI.SetTrigger("NoIdle");
        }
    }

    public void FireOnRarityChangedAnimEvent(GeneratorLevel previous, GeneratorLevel current)
    {
        if(this.OnRarityChangedAnimEvent != null)
        {
            this.OnRarityChangedAnimEvent(previous, current);
        }
    }

    
    /// <summary>
    /// Callback when this room is unlocked since the room is now purchased and level 1
    /// </summary>
    /// <param name="generator">The generator that has been recently purchased</param>
    /// <param name="isUnlocked">Is this an unlock or a change in purchasable state (the unlock button)</param>
    /// <param name="isPurchase">Is this the level 1 purchase or just an unlock button play</param>
    private void OnPurchased(CurrencyGenerator generator, bool isUnlocked, bool isPurchase)
    {
        if (this.Animator3D != null)
        {
            // The 3D animator must have states with exactly these names.
            string animationStateName = generator.IsPurchased ? "active" : "inactive";
            this.Animator3D.Play(animationStateName);
        }

        if(this.RoomUI  != null)
        {
            this.RoomUI.OnPurchased(isUnlocked,isPurchase);
        }


        if(this.OnPurchaseStateChanged != null)
        {
            // The first argument is the flag given by the caller. The second is always read from
            // the generator.
            this.OnPurchaseStateChanged(isUnlocked, generator.IsPurchased);
        }

        // Rarity visuals are only refreshed for a purchased generator. An unpurchased room keeps
        // whatever was shown before.
        if(generator.IsPurchased) 
        {
            this.RefreshRarities(isUnlocked, isPurchase);
        }
    }

    /// <summary>
    /// Callback when a new purchase was made on a generator and we want to know the type of the purchase
    /// </summary>
    /// <param name="generator">The currency generator that has made the purchase</param>
    /// <param name="purchaseInfo">The type of purchase that has been made</param>
    private void OnPurchased(CurrencyGenerator generator, CurrencyGenerator.PurchaseInfo purchaseInfo)
    {
        // Call out to our main "when purchased" function
        this.OnPurchased(generator, purchaseInfo.IsUnlocked, !purchaseInfo.IsUnlocked);

        // Play the effect shizzle
        this.RoomUI.ShowPurchaseEffects(purchaseInfo);
    }


    /// <summary>
    /// Callback when a purchaseable state has changed on this room
    /// </summary>
    /// <param name="generator">The generator whose purchaseable state has changed</param>
    private void OnPurchaseableStateChanged(CurrencyGenerator generator)
    {
        this.RoomUI.RefreshPurchaseableState();
    }


    /// <summary>
    /// Callback when the purchase button has been pressed on the UI
    /// </summary>
    public void OnPurchaseButtonClicked()
    {
        AdvertisingManager.mLog("OnPurchaseButtonClicked");
        if (this.Controller != null)
        {
            this.Controller.Purchase();

            // Play the purchase sound
			SoundManager.Instance.PlaySoundType(Controller.OnPurchasedSound, 0.175f);
        }
    }


    public void OnPurchaseMoreButtonClicked()
    {
        AdvertisingManager.mLog("OnPurchaseMoreButtonClicked");
        // This is counted before the controller check, so a click while no controller is set still
        // moves the count toward the next ad.
        LoadInterAd();
        MissionType.Count(MissionType.Measure.PurchaseMoreTaps, 1);
        MissionType.Count(MissionType.Measure.IncidentTaps, this.RoomIncident.Active ? 1 : 0);
        if (this.Controller != null)
        {
            this.Controller.PurchaseMore();
        }
    }
    /// <summary>
    /// Shared by all Room instances and kept until the app domain is reloaded. It is not saved, so
    /// the count starts again from 0 with each run.
    /// </summary>
    public static int updateClickCount;
    public void LoadInterAd()
    {
        updateClickCount = updateClickCount + 1;
        // The count is static, so clicks in every room add to it. It reaches 20 on the twentieth
        // call (calls 1 to 19 load nothing), which loads one interstitial and starts the count
        // again from 0.
        if (updateClickCount > 19)
        {
            updateClickCount = 0;

            AdvertisingManager.loadAd(AdvertisingManager.adType.ad_interstitial);
        }
    }
}
