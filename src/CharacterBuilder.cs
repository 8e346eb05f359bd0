using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dresses the roomie rig: its sprite nodes (each an Image with its own Canvas for the sorting order)
/// get the sprites of a character's definition, each sprite going on the node of its name.
/// </summary>
public class CharacterBuilder : MonoBehaviour
{
    /// <summary>
    /// The Resources path of the rig prefab.
    /// </summary>
    public const string OddballRigAsset = "Oddballs/OddballRig";

    public Image[] Nodes = new Image[0];

    /// <summary>
    /// Switches off the nodes that none of the character's definitions has a sprite for.
    /// </summary>
    public void CullUnusedNodes(Character data)
    {
        foreach (Image node in Nodes)
        {
            bool used = false;
            foreach (Character.Definition definition in data.Definitions)
            {
                used |= FindSprite(definition, node.name) != null;
            }
            node.gameObject.SetActive(used);
        }
    }

    /// <summary>
    /// Puts the sprites of the state's definition on the active nodes.
    /// </summary>
    public void Build(Character data, CharacterEvolutionMappings.EvoState state)
    {
        Character.Definition definition = data.Definitions[(int)state];
        foreach (Image node in Nodes)
        {
            if (node.gameObject.activeSelf)
            {
                node.sprite = FindSprite(definition, node.name);
            }
        }
    }

    /// <summary>
    /// Sorts the figure's nodes from index * offset up, in node order, so figures with a higher index
    /// draw in front.
    /// </summary>
    public void SetSpriteOffsets(int index, int offset)
    {
        for (int i = 0; i < Nodes.Length; i++)
        {
            Nodes[i].GetComponent<Canvas>().sortingOrder = index * offset + i;
        }
    }

    static Sprite FindSprite(Character.Definition definition, string name)
    {
        foreach (Sprite sprite in definition.Sprites)
        {
            if (sprite != null && sprite.name == name)
            {
                return sprite;
            }
        }
        return null;
    }
}
