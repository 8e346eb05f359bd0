using System;
using UnityEngine;

/// <summary>
/// A character's art: its named definitions, its animation and how its figure sits in the UI.
/// </summary>
public class Character : ScriptableObject
{
    [Serializable]
    public class Definition
    {
        public string Name;
        // The art of this definition, each sprite named after the rig node it goes on.
        public Sprite[] Sprites = new Sprite[0];
    }

    public Definition[] Definitions = new Definition[0];
    public AnimationClip Animation;
    public Vector3 UIBoundingBoxCenter;
    public Vector3 UIBoundingBoxSize = Vector3.one;
    public float UIScaleFactor = 1f;
}
