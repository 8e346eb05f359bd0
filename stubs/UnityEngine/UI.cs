// Stand-in for the Unity engine (UnityEngine.EventSystems, UnityEngine.UI): UI components as plain data, nothing is drawn.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public abstract class Graphic : UIBehaviour { }

    public abstract class MaskableGraphic : Graphic { }

    // What the label shows; the start's `show` prints it.
    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }
}
