using UnityEngine;

// Highlightable: the IGetHighlighted component the interactable prefabs carry, beside their IInteractable/IDisintegrate
public class Highlightable : MonoBehaviour, IGetHighlighted
{
    public bool highlighted;

    public void HighlightOn()
    {
        highlighted = true;
    }

    public void HighlightOff()
    {
        highlighted = false;
    }
}
