/*
 * Asset type holding a roomie's ID, description, environment label, image and the
 * ShareRoomDefinition for its room.
 */
using UnityEngine;

[System.Serializable]
public class RoomieShareDefinition : ScriptableObject
{
    public string RoomieID;
    public string RoomieDescription;
    public string RoomieEnvironment;
    public Sprite RoomieImage;
    public ShareRoomDefinition RoomData;
}
