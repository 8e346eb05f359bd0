/*
 * Keeps running totals of oddball perk effects and records which oddballs currently grant a perk.
 * The totals are per-sector drop and gold-chance bonuses, per-sector-and-room output and upgrade
 * bonuses, and one drone bonus. Oddball events and room purchases go through CheckOddballPerk. It
 * grants a perk only when the oddball is valid and unlocked and its room's generator is purchased.
 * AddPerks and RemovePerks use ActivePerks so each oddball counts at most once, and apply the same
 * perk with a multiplier of +1 or -1 so that removal undoes addition.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class OddballPerksManager : MonoBehaviour 
{
	/// <summary>
	/// Raised only after a perk is actually applied, not when AddPerks skips an invalid oddball or
	/// one already counted.
	/// </summary>
	public Action<OddballPerksManager, Oddball> OnPerkAdded;
	public Action<OddballPerksManager, Oddball> OnPerkRemoved;

	public class SectorPerk
	{
		public float MutantDropAmount { get; set; }

		public float CoinDropAmount { get; set; }

		public float GoldChanceAmount { get; set; }
	}

	public class RoomPerk
	{
		public float BonusOutput { get; set; }
		
		public float BonusUpgrade { get; set; }
	}

	/// <summary>
	/// Oddballs whose perk is currently included in the totals; it stops one oddball's perk from
	/// being applied twice.
	/// </summary>
	private HashSet<Oddball> ActivePerks { get; set; }

	private SectorPerk[] SectorPerks { get; set; }

	/// <summary>
	/// Indexed [sector, room], 6 by 10, and created lazily by Initialise.
	/// </summary>
	private RoomPerk[,] RoomPerks { get; set; }

	private int DronePerk { get; set; }


	private void Awake ()
	{
		DronePerk = 0;
	}

	void Start ()
	{
		OddballManager oddballManager = OddballManager.Instance;
		oddballManager.OnOddballAdded += OnOddballAdded;
		oddballManager.OnOddballRemoved += OnOddballRemoved;
		oddballManager.OnOddballProfileLoaded += OnOddballProfileLoaded;

		// Room purchases are checked too, so an oddball whose room is bought after it was added
		// still gets its perk.
		CurrencyGeneratorManager.Instance.OnCurrencyGeneratorPurchasedEvent += OnRoomPurchased;
	}


	private void OnOddballAdded (Oddball o)
	{
		// Only want to do it on the first oddball added, as this is the first event that happens when we purchase one
		if (o.NumOwned == 1)
		{
			CheckOddballPerk(o, null);
		}
	}


	private void OnRoomPurchased (CurrencyGenerator generator)
	{
		// Finds the oddball for the purchased room by list index and topic; CheckOddballPerk
		// accepts a null result.
		Oddball oddball = OddballManager.Instance.GetOddballForRoom(generator.GeneratorListIndex, (int) generator.ItemTopic);
		CheckOddballPerk(oddball, generator);
	}


	private void CheckOddballPerk (Oddball oddball, CurrencyGenerator generator)
	{
		if (oddball != null && oddball.IsValid && oddball.IsUnlocked)
		{
			// Oddball events carry no generator, so the oddball's own room generator is looked up
			// by environment and room.
			if (generator == null)
			{
				generator = CurrencyGeneratorManager.Instance.GetGenerator(oddball.Data.Environment, (int) oddball.Data.Room);
			}

			if (generator != null && generator.IsPurchased)
			{
				AddPerks(oddball);
			}
		}
	}
	

	private void OnOddballRemoved (Oddball o)
	{
		RemovePerks(o);
	}


	private void OnOddballProfileLoaded ()
	{
		// Every oddball is rechecked after a profile load; AddPerks skips those already in
		// ActivePerks, so repeated loads do not double the totals.
		List<Oddball> oddballs = OddballManager.Instance.Oddballs;
		for (int i = 0; i < oddballs.Count; ++i)
		{
			CheckOddballPerk(oddballs[i], null);
		}
	}


	/// <summary>
	/// Lazily creates the containers. Every public method except GetRoomPerk(int, int) and
	/// GetDroneMultiplierBonus calls this first, so state exists whichever event arrives first.
	/// </summary>
	private void Initialise ()
	{
		if (ActivePerks == null)
		{
			ActivePerks = new HashSet<Oddball>();
		}

		if (SectorPerks == null)
		{
			SectorPerks = new SectorPerk[6];

			for (int i = 0; i < SectorPerks.Length; ++i)
			{
				SectorPerks[i] = new SectorPerk();
			}
		}

		if (RoomPerks == null)
		{
			// The array is indexed [sector, room].
			const int NumSectors = 6;
			const int NumRooms = 10;
			RoomPerks = new RoomPerk[NumSectors, NumRooms];

			for (int sector = 0; sector < NumSectors; ++sector)
			{
				for (int room = 0; room < NumRooms; ++room)
				{
					RoomPerks[sector, room] = new RoomPerk();
				}
			}
		}
	}


	public void AddPerks (Oddball oddball)
	{
		Initialise();

		if (oddball != null && oddball.IsValid && !ActivePerks.Contains(oddball))
		{
			Debug.Log("Adding perk for " + oddball.Data.DebugName);
			ActivePerks.Add(oddball);
			// A multiplier of +1 adds the perk parameter; RemovePerks passes -1 to subtract the
			// same amount.
			SetPerks(oddball, 1);

			if (OnPerkAdded != null)
			{
				OnPerkAdded(this, oddball);
			}
		}
	}


	public void RemovePerks (Oddball oddball)
	{
		Initialise();

		if (oddball != null && oddball.IsValid && ActivePerks.Contains(oddball))
		{
			Debug.Log("Removing perk for " + oddball.Data.DebugName);
			ActivePerks.Remove(oddball);
			SetPerks(oddball, -1);

			if (OnPerkRemoved != null)
			{
				OnPerkRemoved(this, oddball);
			}
		}
	}


	private RoomPerk GetRoomPerk (Oddball oddball)
	{
		Initialise();

		if (oddball != null && oddball.IsValid)
		{
			// The oddball's environment is used as the sector index and its room enum as the room
			// index.
			int environmentIndex = oddball.Data.Environment;
			int roomIndex = (int) oddball.Data.Room;
			return RoomPerks[environmentIndex, roomIndex];
		}

		return null;
	}


	public SectorPerk GetSectorPerk (int sector)
	{
		Initialise();

		return SectorPerks[sector];
	}


	public RoomPerk GetRoomPerk (Room room)
	{
		Initialise();

		if (room != null)
		{
			int sectorIndex = room.Sector.SectorIndex;
			int roomIndex = (int) room.Controller.ItemTopic;
			return RoomPerks[sectorIndex, roomIndex];
		}

		return null;
	}


	public RoomPerk GetRoomPerk (int sector, int room)
	{
		// Does not initialise, so it returns null until an earlier call has created RoomPerks.
		if (RoomPerks != null)
		{
			return RoomPerks[sector, room];
		}

		return null;
	}


	public int GetDroneMultiplierBonus ()
	{
		return DronePerk;
	}


	private void SetPerks (Oddball oddball, int multiplier)
	{
		// Perk types not listed here leave every total unchanged.
		switch (oddball.Data.PerkData.Type)
		{
			case OddballData.OddballPerkType.BaseOutputIncrease: SetBaseOutputIncrease(oddball, multiplier); break;
			case OddballData.OddballPerkType.CoinDropIncrease: SetCoinDropIncrease(oddball, multiplier); break;
			case OddballData.OddballPerkType.GlobalRoomPerkBoost: SetGlobalRoomPerkBoost(oddball, multiplier); break;
			case OddballData.OddballPerkType.GoldChanceIncrease: SetGoldChanceIncrease(oddball, multiplier); break;
			case OddballData.OddballPerkType.IVIDroneMultiplier: SetIVIDroneMultiplier(oddball, multiplier);  break;
			case OddballData.OddballPerkType.MutantDropIncrease: SetMutantDropIncrease(oddball, multiplier); break;
		}
	}


	private void SetBaseOutputIncrease (Oddball oddball, int multiplier)
	{
		RoomPerk roomPerk = GetRoomPerk(oddball);
		if (roomPerk != null)
		{
			// Example: a parameter of 0.25 adds 0.25 in AddPerks and subtracts 0.25 in
			// RemovePerks, which returns BonusOutput to its earlier value.
			roomPerk.BonusOutput += oddball.Data.PerkData.Parameter * multiplier;
		}
	}


	private void SetCoinDropIncrease (Oddball oddball, int multiplier)
	{
		SectorPerk sectorPerk = GetSectorPerk(oddball.Data.Environment);
		sectorPerk.CoinDropAmount += oddball.Data.PerkData.Parameter * multiplier;
	}


	private void SetGlobalRoomPerkBoost (Oddball oddball, int multiplier)
	{
		// Applies to this room index in all six sectors, not only the oddball's own sector.
		// RoomPerks already exists here because this is reached only through AddPerks or
		// RemovePerks.
		int roomIndex = (int) oddball.Data.Room;

		const int NumSectors = 6;
		for (int sector = 0; sector < NumSectors; ++sector)
		{
			RoomPerks[sector, roomIndex].BonusUpgrade += oddball.Data.PerkData.Parameter * multiplier;
		}
	}


	private void SetGoldChanceIncrease (Oddball oddball, int multiplier)
	{
		SectorPerk sectorPerk = GetSectorPerk(oddball.Data.Environment);
		sectorPerk.GoldChanceAmount += oddball.Data.PerkData.Parameter * multiplier;
	}


	private void SetIVIDroneMultiplier (Oddball oddball, int multiplier)
	{
		// Rounded to an int on each call: a parameter of 2 adds 2 on add and subtracts 2 on
		// remove.
		DronePerk += Mathf.RoundToInt(oddball.Data.PerkData.Parameter * multiplier);
	}


	private void SetMutantDropIncrease (Oddball oddball, int multiplier)
	{
		SectorPerk sectorPerk = GetSectorPerk(oddball.Data.Environment);
		sectorPerk.MutantDropAmount += oddball.Data.PerkData.Parameter * multiplier;
	}


}
