using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The friends' capsules: told by the social manager when friends' public states have been parsed,
/// it takes the friends whose data is complete.
/// </summary>
public class FriendCapsuleManager : SingletonInstance<FriendCapsuleManager>
{
    public List<long> Friends { get; private set; }

    public void OnPublicUserStateReceived()
    {
        Friends = new List<long>(OddballSocialManager.Instance.ValidFriendPCubedID);
        Debug.Log("FriendCapsuleManager: friends " + string.Join(", ", Friends));
    }
}
