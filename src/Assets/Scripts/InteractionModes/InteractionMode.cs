/*
 * Base for player tools. It holds the ray origin and reach that subclasses use, and manages three
 * UI Toolkit labels per mode (name, left-click prompt, right-click prompt) named from the mode's
 * uiID. SetupMode must run first to capture the UI containers. ActivateMode then builds the
 * labels, sets the name text and enables the component, and DeactivateMode removes the labels and
 * disables it.
 */
using UnityEngine;
using UnityEngine.UIElements;

public abstract class InteractionMode : MonoBehaviour
{
    // we really don't care who holds the ui, so provide it to us asap
    public Transform interactorTransform;
    /// <summary>
    /// Maximum ray length in world units for the subclasses' raycasts.
    /// </summary>
    public float interactDistance = 5f;
    public Sprite toolbarSprite;
    
    protected VisualElement uiHolder;
    protected VisualElement uiRoot;

    /// <summary>
    /// Each subclass supplies its own research identifier here.
    /// </summary>
    public abstract ResearchId requiredResearch { get; }

    public string uiID
    {
        get => GetUIID();
    }

    public string englishModeName
    {
        get => GetEnglishName();
    }

    public virtual string GetUIID() { return "default-mode"; }

    public virtual string GetEnglishName()
    {
        return "Default Interaction mode";
    }

    public virtual void SetupMode(VisualElement root, string toolInfoElementName)
    {
        uiHolder = root.Q<VisualElement>(toolInfoElementName); // a container where we can add a text field, etc
        uiRoot = root; // a container where we can add other thilngs
    }

    protected void ChangeModeText(string text)
    {
        // Requires BuildModeLabel to have run, because the label is looked up by name and its text
        // set with no null check.
        VisualElement modeLabel = uiHolder.Q<Label>($"{uiID}-label");
        ((Label) modeLabel).text = text;
    }

    protected virtual void ChangeLeftClickPrompt(string text = "")
    {
        VisualElement modeLabel = uiHolder.Q<Label>($"{uiID}-left-click");
        // Returning when the label is absent lets prompts be set before activation or after
        // deactivation without error.
        if (modeLabel == null) return;
        // An empty string hides the label with display None rather than leaving a blank row; any
        // other text shows it with display Flex.
        if (text == "")
        {
            modeLabel.style.display = DisplayStyle.None;
        }
        else
        {
            modeLabel.style.display = DisplayStyle.Flex;
            ((Label) modeLabel).text = text;
        }
    }

    protected virtual void ChangeRightClickPrompt(string text = "")
    {
        VisualElement modeLabel = uiHolder.Q<Label>($"{uiID}-right-click");
        if (modeLabel == null) return;
        if (text == "")
        {
            modeLabel.style.display = DisplayStyle.None;
        }
        else
        {
            modeLabel.style.display = DisplayStyle.Flex;
            ((Label) modeLabel).text = text;
        }
    }
    
    
    public virtual void ActivateMode()
    {
        Debug.Log($"Activate {GetEnglishName()}");
        // Labels are created on every activation and removed on deactivation, so activate and
        // deactivate calls must alternate, or labels with the same names pile up.
        BuildModeLabel();

        ChangeModeText(englishModeName);
        enabled = true;
    }

    /// <summary>
    /// Names combine uiID with a suffix, so modes with different uiIDs can share uiHolder without
    /// their labels clashing.
    /// </summary>
    public virtual void BuildModeLabel()
    {
        Label modeLabel = new Label();
        modeLabel.name = $"{uiID}-label";

        uiHolder.Add(modeLabel);

        Label leftClickLabel = new Label();
        leftClickLabel.name = $"{uiID}-left-click";

        uiHolder.Add(leftClickLabel);
        
        Label rightClickLabel = new Label();
        rightClickLabel.name = $"{uiID}-right-click";

        uiHolder.Add(rightClickLabel);
    }

    public virtual void DeactivateMode()
    {
        DestroyModeLabel();
        
        enabled = false;
    }

    public void DestroyModeLabel()
    {
        var modeLabel = uiHolder.Q<Label>($"{uiID}-label");
        // The labels are removed from the element named bottom-right found under uiHolder.
        uiHolder.Q<VisualElement>("bottom-right").Remove(modeLabel);
        
        var leftClickLabel = uiHolder.Q<Label>($"{uiID}-left-click");
        uiHolder.Q<VisualElement>("bottom-right").Remove(leftClickLabel);
        
        var rightClickLabel = uiHolder.Q<Label>($"{uiID}-right-click");
        uiHolder.Q<VisualElement>("bottom-right").Remove(rightClickLabel);
    }

    /// <summary>
    /// Empty by default; subclasses put their per-update raycast and input handling here.
    /// </summary>
    public virtual void ModeUpdate()
    {
    }
}
