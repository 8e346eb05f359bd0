/*
 * Asset type holding the colours and picture that SocialShareRoomiePopulator uses to style one
 * room.
 */
using UnityEngine;

public class ShareRoomDefinition : ScriptableObject
{
	public string RoomID;
	public Color BackgroundColour;
	public Color NamePlateColour;
    public Color NamePlateGradient;
	public Sprite RoomImage;
}
