/*
 * Records which optional features to set up, then Build instantiates the oddball rig prefab under
 * a given transform. Each Enable method sets a flag bit and returns a copy of the struct, so calls
 * chain on the returned value. Build reads the collected flags and, for the sprite option, the
 * stored offset. Animation, audio, sprite offsets and UI scaling are each applied only when their
 * bit is set.
 */
using UnityEngine;
using System;


public struct OddballRigCreationWizard
{
	[Flags]
	enum Options
	{
		None = 0,
		EnableAnimation = 1 << 0,
		EnableAudio = 1 << 1,
		EnableSpriteOffset = 1 << 2,
		EnableUIScaling = 1 << 3,
		EnableAll = EnableAnimation | EnableAudio | EnableSpriteOffset | EnableUIScaling,
	}


	private Options m_builderOptions;

	private int m_spriteOffset;


	public OddballRigCreationWizard EnableAnimation ()
	{
		m_builderOptions |= Options.EnableAnimation;
		return this;
	}


	public OddballRigCreationWizard EnableAudio ()
	{
		m_builderOptions |= Options.EnableAudio;
		return this;
	}


	public OddballRigCreationWizard EnableSpriteOffset (int offset)
	{
		m_builderOptions |= Options.EnableSpriteOffset;
		m_spriteOffset = offset;
		return this;
	}


	public OddballRigCreationWizard EnableUIScaling ()
	{
		m_builderOptions |= Options.EnableUIScaling;
		return this;
	}


	public GameObject Build (Transform locator, Character data)
	{ 
		GameObject prefab = Resources.Load<GameObject>(CharacterBuilder.OddballRigAsset);
		GameObject node = GameObject.Instantiate(prefab);
		// Passing false keeps the prefab's local transform relative to locator instead of
		// preserving its world position.
		node.transform.SetParent(locator, false);

		if ((m_builderOptions & Options.EnableAnimation) == Options.EnableAnimation)
		{
			CharacterAnimation animationCharacter = node.GetComponent<CharacterAnimation>();

			if (data.Animation != null)
			{
				animationCharacter.DefaultClip = data.Animation;
			}

			animationCharacter.Initialise();
			animationCharacter.Play();
		}

		// Fetched in every case because the audio button is switched off when audio is not
		// enabled.
		CharacterAudio audioCharacter = node.GetComponent<CharacterAudio>();
		if ((m_builderOptions & Options.EnableAudio) == Options.EnableAudio)
		{
			audioCharacter.Character = data;
			audioCharacter.Button.SetActive(true);
			BoxCollider boxCollider = audioCharacter.Button.GetComponent<BoxCollider>();
			boxCollider.center = data.UIBoundingBoxCenter;
			boxCollider.size = data.UIBoundingBoxSize;
		}
		else
		{
			audioCharacter.Button.SetActive(false);
		}

		CharacterBuilder characterBuilder = node.GetComponent<CharacterBuilder>();

		// Unused nodes are culled before the character is built in its Normal evolution state.
		characterBuilder.CullUnusedNodes(data);
		characterBuilder.Build(data, CharacterEvolutionMappings.EvoState.Normal);

		if ((m_builderOptions & Options.EnableSpriteOffset) == Options.EnableSpriteOffset)
		{
			// Uses the locator's index among its siblings together with the stored offset, for
			// example 100 when called from the pool.
			characterBuilder.SetSpriteOffsets(locator.GetSiblingIndex(), m_spriteOffset);
		}

		if ((m_builderOptions & Options.EnableUIScaling) == Options.EnableUIScaling)
		{
			node.transform.localScale = new Vector3(data.UIScaleFactor, data.UIScaleFactor, data.UIScaleFactor);
		}

		return node;
	}

}
