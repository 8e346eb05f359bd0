/*
 * Builds a name-to-sprite lookup from the InvestorSprites array set on the component, filling it
 * in Awake or on the first read of Sprites, whichever comes first.
 */
using System.Collections.Generic;
using UnityEngine;

public class InvestorImageDatabase : MonoBehaviour
{
    public Sprite[] InvestorSprites;

    Dictionary<string, Sprite> m_sprites;

    public Dictionary<string, Sprite> Sprites
    {
        get
        {
            if (m_sprites == null)
            {
                ArrayToDictionary();
            }

            return m_sprites;
        }
    }

    void Awake()
    {
        ArrayToDictionary();
    }

    /// <summary>
    /// Each sprite's name is its key, so two sprites with the same name make Dictionary.Add throw
    /// ArgumentException.
    /// </summary>
    void ArrayToDictionary()
    {
        m_sprites = new Dictionary<string, Sprite>(InvestorSprites.Length);

        foreach (Sprite sprite in InvestorSprites)
        {
            m_sprites.Add(sprite.name, sprite);
        }
    }
}
