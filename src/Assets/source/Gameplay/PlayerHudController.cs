/*
 * Builds the player's mode toolbar and routes input to one active interaction mode. `Start`
 * collects every `InteractionMode` under the player object, sets each up disabled with a toolbar
 * label, then activates the first. `Update` switches modes with number keys from 1 when the mode's
 * research is unlocked, and runs the active mode's per-frame update.
 */
using UnityEngine;
using UnityEngine.UIElements;
using VisualElements;

public class PlayerHudController : MonoBehaviour
{
    public VisualElement rootVisualElement;

    InteractionMode[] modes;
    ToolbarElement toolbar;
    int activeModeIndex = -1;
    
    void Awake()
    {
        
        this.rootVisualElement = FindObjectOfType<ScreenUIHolder>().GetComponent<UIDocument>().rootVisualElement;
    }

    void Start()
    {
        modes = SystemHolder.instance.playerObject.GetComponentsInChildren<InteractionMode>();
        toolbar = new ToolbarElement();
        rootVisualElement.Add(toolbar);
        foreach (var mode in modes)
        {
            mode.SetupMode(rootVisualElement, "bottom-right");
            mode.enabled = false;
            toolbar.AddSelectableElementToArray(new Label { name = mode.uiID, text = mode.englishModeName });
        }
        switchMode(0);
    }

    void switchMode(int index)
    {
        // -1 means no mode has been active yet, so nothing is deactivated on the first switch.
        if (activeModeIndex >= 0) modes[activeModeIndex].DeactivateMode();
        activeModeIndex = index;
        modes[index].ActivateMode();
        toolbar.SelectByIndex(index);
    }

    void Update()
    {
        for (int i = 0; i < modes.Length; i++)
        {
            // Key `Alpha1` + i selects mode i, so the first mode is on key 1 and the ninth on key
            // 9.
            if (i != activeModeIndex && Input.GetKeyDown(KeyCode.Alpha1 + i) &&
                SystemHolder.instance.world.data.researchData.getUnlocked(modes[i].requiredResearch))
            {
                switchMode(i);
            }
        }

        modes[activeModeIndex].ModeUpdate();
    }
}
