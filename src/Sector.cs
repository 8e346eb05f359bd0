using UnityEngine;

/// <summary>
/// The sector on screen: its rooms, each set up with its index (its room topic), and the drone's
/// locator. Changing the sector index moves every room to that sector's generators.
/// </summary>
public class Sector : SingletonInstance<Sector>
{
    public Room[] Rooms = new Room[0];
    public Transform IviLocator;
    public DogIAPController DogIAPController;

    [SerializeField]
    int m_sectorIndex;

    public int SectorIndex { get { return m_sectorIndex; } }

    protected override void Awake()
    {
        base.Awake();
        for (int i = 0; i < Rooms.Length; i++)
        {
            Rooms[i].Initialise(this, i);
        }
    }

    void Start()
    {
        foreach (var room in Rooms)
        {
            room.OnSectorIndexChanged();
        }
    }

    public void SetSectorIndex(int sectorIndex)
    {
        m_sectorIndex = sectorIndex;
        foreach (var room in Rooms)
        {
            room.OnSectorIndexChanged();
            room.OnSectorIndexChangedEventFired();
        }
    }
}
