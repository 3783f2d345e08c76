/*
 * Interaction mode that casts a ray from the interactor on each ModeUpdate and highlights the
 * first object hit if it has an IDisintegrate component. A left-click press disintegrates that
 * object when its component allows it. The highlighted GameObject is the only state:
 * ChangeHighlight turns the old highlight off before switching and the new one on after, and
 * UpdateInteractionUI reads it to set the left-click prompt. ModeUpdate runs highlight, then
 * click, then prompt, so the prompt matches the state after any disintegration in that update.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class DisintegratorTool : InteractionMode
{
    /// <summary>
    /// The object currently under the ray, or null. It is only switched through ChangeHighlight,
    /// which keeps the HighlightOff and HighlightOn calls paired.
    /// </summary>
    protected GameObject _highlighted;

    public override ResearchId requiredResearch => ResearchId.DisintegrationTool;

    public override string GetUIID() { return "disintegrator-mode"; }
    public override string GetEnglishName() { return "Disintegrator mode"; }

    /// <summary>
    /// Objects without IGetHighlighted can still be held as the highlight; they just show no visual
    /// change.
    /// </summary>
    protected void ChangeHighlight(GameObject newHighlight = null)
    {
        if (_highlighted != null)
        {
            // stop highlighting (make sure we can highlight)
            IGetHighlighted _hl = _highlighted.GetComponent<IGetHighlighted>();
            if (_hl != null) _hl.HighlightOff();
        }

        _highlighted = newHighlight;

        if (_highlighted != null)
        {
            // start highlighting (make sure we can highlight)
            IGetHighlighted _hl = _highlighted.GetComponent<IGetHighlighted>();
            if (_hl != null) _hl.HighlightOn();
        }
    }

    public override void ModeUpdate()
    {
        RaycastHit rHit;
        // No layer mask is passed, so the nearest collider on the default raycast layers within
        // interactDistance decides the target. An object in front that cannot be disintegrated
        // hides one behind it.
        if (Physics.Raycast(new Ray(interactorTransform.position, interactorTransform.forward), out rHit, interactDistance))
        {
            IDisintegrate disintegratableHit = rHit.collider.GetComponent<IDisintegrate>();
            if (disintegratableHit != null)
            {
                // The highlight is the GameObject the component reports, which may differ from the
                // collider's object. Switching only on change avoids repeating HighlightOff and
                // HighlightOn every update.
                if (_highlighted == null || _highlighted != disintegratableHit.GetGameObject())
                {
                    ChangeHighlight(disintegratableHit.GetGameObject());
                }
            }
            else
            {
                if (_highlighted != null) // no highlight if not disintegratable thing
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
        if (Input.GetKeyDown(KeyCode.Mouse0) && _highlighted && _highlighted.GetComponent<IDisintegrate>() != null &&
            _highlighted.GetComponent<IDisintegrate>().CanBeDisintegrated(this))
        {
            // The click is read from Unity's Input, not InputFixed, and also needs
            // CanBeDisintegrated to pass for the current target.
            DisintegrateHighlighted();
        }

        // move ui to reflect current state
        UpdateInteractionUI();
    }

    protected void UpdateInteractionUI()
    {
        // A target whose CanBeDisintegrated fails gets a need-item prompt instead of an empty one.
        if (_highlighted != null && _highlighted.GetComponent<IDisintegrate>() != null)
        {
            IDisintegrate iDisintegratable = _highlighted.GetComponent<IDisintegrate>();
            if (iDisintegratable != null)
            {
                if (iDisintegratable.CanBeDisintegrated(this))
                {
                    ChangeLeftClickPrompt("(LMB) Disintegrate");
                }
                else
                {
                    ChangeLeftClickPrompt("Need item");
                }
            }
        }
        else
        {
            ChangeLeftClickPrompt(""); // clear prompt
        }
    }

    protected void DisintegrateHighlighted()
    {
        _highlighted.GetComponent<IDisintegrate>().Disintegrate(this);
        // The highlight is dropped after Disintegrate, so the next ModeUpdate picks a target from
        // a fresh raycast.
        ChangeHighlight(null);
    }
}
