/*
 * Asset type holding localized text IDs and sprite layers for a doomsday share image; apocalypse
 * and environment entries fill different layers.
 */
using UnityEngine;

public class SocialShareData : ScriptableObject
{
	public string[] SocialText;
	public Sprite BackgroundLayer;
	public Sprite BehindApocalypseLayer;
	public Sprite EnvironmentLayer;
	public Sprite ApocalypseLayer;
}
