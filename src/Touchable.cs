using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An invisible hit area: a graphic that draws nothing but takes touches through TouchableRaycaster,
/// which only tests the touchables registered while they are enabled.
/// </summary>
public class Touchable : Graphic
{
    void OnEnable()
    {
        TouchableRegistry.Instance.Register(this);
    }

    void OnDisable()
    {
        TouchableRegistry.Instance.Deregister(this);
    }
}
