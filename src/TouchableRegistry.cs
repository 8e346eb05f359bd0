/*
 * Holds a single, lazily created list of Touchables that TouchableRaycaster scans for pointer
 * hits, kept up to date through Register and Deregister.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchableRegistry
{
    private static TouchableRegistry s_instance;

    public List<Touchable> Touchables { get; private set;}

    private TouchableRegistry()
    {     
        Touchables = new List<Touchable>();
    }

    public static TouchableRegistry Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new TouchableRegistry();
            }
            return s_instance;
        }
    }
    
    /// <summary>
    /// Does not check for duplicates; an item registered twice stays listed until it is
    /// deregistered twice.
    /// </summary>
    public void Register(Touchable touchable)
    {
        Touchables.Add(touchable);
    }

    public void Deregister(Touchable touchable)
    {
        Touchables.Remove(touchable);
    }       
}
