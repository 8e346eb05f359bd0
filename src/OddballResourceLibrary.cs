/*
 * Awake builds name-keyed lookups from the inspector-assigned character definitions and sprites;
 * each getter returns null for an unknown name.
 */
using System.Collections.Generic;
using UnityEngine;

public class OddballResourceLibrary : MonoBehaviour
{
	public Character[] OddballDefinitions;
	public Sprite[] OddballSprites;

	private Dictionary<string, Character> Definitions { get; set; }
	private Dictionary<string, Sprite> Sprites { get; set; }

	private void Awake ()
	{
		Definitions = new Dictionary<string, Character>();
		for (int i = 0; i < OddballDefinitions.Length; ++i)
		{
			if (OddballDefinitions[i].Definitions.Length > 0)
			{
				// Keyed by the Name of the first definition. Characters with no definitions are
				// skipped, and a repeated key makes Add throw.
				Definitions.Add(OddballDefinitions[i].Definitions[0].Name, OddballDefinitions[i]);
			}
		}

		Sprites = new Dictionary<string, Sprite>();
		for (int i = 0; i < OddballSprites.Length; ++i)
		{
			if (OddballSprites[i] != null)
			{
				// Keyed by sprite asset name; null slots are skipped.
				Sprites.Add(OddballSprites[i].name, OddballSprites[i]);
			}
		}
	}

	public Character GetDefinition (string name)
	{
		Character result = null;
		if (Definitions.TryGetValue(name, out result))
		{
			return result;
		}

		return null;
	}


	public Sprite GetSprite (string name)
	{
		Sprite result = null;
		if (Sprites.TryGetValue(name, out result))
		{
			return result;
		}

		return null;
	}
}
