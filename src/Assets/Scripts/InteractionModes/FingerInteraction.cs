/*
 * Interaction mode that raycasts against the interaction and blocking layers on each ModeUpdate
 * and highlights the first hit with an IInteractable component. It calls Interact on that object
 * when the left mouse button goes down, and shows the object's verb as the left-click prompt. The
 * highlighted GameObject is the shared state: ChangeHighlight pairs HighlightOff on the old target
 * with HighlightOn on the new one, and InteractWithHighlighted clears it after each interaction.
 * IsInteractable affects only the prompt.
 */
using UnityEngine;

public class FingerInteraction : InteractionMode
{
    /// <summary>
    /// A hit on a blocking-layer object without IInteractable clears the highlight, so blocking
    /// colliders stop the ray before interactables behind them.
    /// </summary>
    public LayerMask interactionLayerMask;
    public LayerMask blockingLayerMask;
    protected GameObject _highlighted;

    public override ResearchId requiredResearch => ResearchId.Base;
    
    public override string GetUIID() { return "finger-mode"; }
    public override string GetEnglishName() { return "Interaction mode"; }

    protected void InteractWithHighlighted()
    {
        // Relies on _highlighted carrying IInteractable; ModeUpdate checks this before calling.
        _highlighted.GetComponent<IInteractable>().Interact(this);
        ChangeHighlight(null);
    }

    /// <summary>
    /// The null-conditional calls let objects without IGetHighlighted be held as the target with no
    /// visual effect.
    /// </summary>
    protected void ChangeHighlight(GameObject newHighlight = null)
    {
        if (_highlighted != null)
        {
            // stop highlighting (make sure we can highlight)
            _highlighted.GetComponent<IGetHighlighted>()?.HighlightOff();
        }

        _highlighted = newHighlight;

        if (_highlighted != null)
        {
            // start highlighting (make sure we can highlight)
            _highlighted.GetComponent<IGetHighlighted>()?.HighlightOn();
        }
    }

    protected void UpdateInteractionUI()
    {
        if (_highlighted != null && _highlighted.GetComponent<IInteractable>() != null)
        {
            IInteractable iInteractable = _highlighted.GetComponent<IInteractable>();
            // The verb comes from the target, so the prompt text changes from object to object.
            if (iInteractable != null && iInteractable.IsInteractable(this))
            {
                ChangeLeftClickPrompt($"(LMB) {iInteractable.GetVerb()}");
            }
            else
            {
                ChangeLeftClickPrompt(""); // clear prompt
            }
        }
        else
        {
            ChangeLeftClickPrompt(""); // clear prompt
        }
    }

    public override void ActivateMode()
    {
        base.ActivateMode();
        // Refreshing right after the base builds the labels makes the prompt match the current
        // highlight without waiting for ModeUpdate.
        UpdateInteractionUI();
    }

    public override void ModeUpdate()
    {
        RaycastHit rHit;
        if (Physics.Raycast(new Ray(interactorTransform.position, interactorTransform.forward), out rHit, interactDistance, interactionLayerMask | blockingLayerMask))
        {
            IInteractable interactableHit = rHit.collider.GetComponent<IInteractable>();
            if (interactableHit != null)
            {
                // Switching only when the target object changes keeps HighlightOn from running
                // again every update on the same object.
                if (_highlighted == null || _highlighted != interactableHit.GetGameObject())
                {
                    ChangeHighlight(interactableHit.GetGameObject());
                }
            }
            else
            {
                if (_highlighted != null) // no highlight if not interactable thing
                {
                    ChangeHighlight(null);
                }
            }
        }
        else
        {
            if (_highlighted != null)
            {
                // hit nothing, remove highlight
                ChangeHighlight(null);
            }
        }

        // if left click, interact with hovered thing if interactable
        if (Input.GetKeyDown(KeyCode.Mouse0) && _highlighted && _highlighted.GetComponent<IInteractable>() != null)
        {
            // Fires on the update the left button goes down, as read from Unity's Input rather
            // than InputFixed.
            InteractWithHighlighted();
        }

        // move ui to reflect current state
        UpdateInteractionUI();
    }
}
