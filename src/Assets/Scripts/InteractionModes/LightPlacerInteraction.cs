/*
 * Tool mode that places a lamp prop where the view ray meets a surface and removes lamps on
 * right-click. Each ModeUpdate finds an attach point and separately raycasts for a
 * PlaceableLampBehavior, then sets both click prompts from those results. A left press with at
 * least one LightUnit in inventory queues a place-with-cost action through the input action
 * manager, not directly; otherwise a right press disintegrates the lamp that was hit.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UIElements;

public class LightPlacerInteraction : InteractionMode
{
    private PropPrototypeId propPrototypeId;
    
    public LayerMask placableLayers;
    // we don't want to escape the level
    public LayerMask blockingLayers;
    // we can destroy underused props
    public LayerMask layersToSearchForDestroy;

    private Utils.PlacementInfo lastInfo;

    public override ResearchId requiredResearch => ResearchId.Lights;
    
    public override string GetUIID() { return "light-mode"; }
    public override string GetEnglishName() { return "Spawn Light mode"; }

    public override void SetupMode(VisualElement root, string toolInfoElementName)
    {
        base.SetupMode(root, toolInfoElementName);
        // The prop type is fixed at setup, and ActivateMode shows its enum name as the mode text.
        propPrototypeId = PropPrototypeId.PlaceableLamp;
    }

    public override void ActivateMode()
    {
        base.ActivateMode();
        ChangeModeText(propPrototypeId.ToString());
    }

    public override void ModeUpdate()
    {
        // The attach search and the lamp raycast below share origin, direction and reach but use
        // different masks, so a lamp can be found for removal on layers where nothing can be
        // placed.
        var placementInfo = Utils.GetAttachSurfaceAtCursor(interactorTransform.position, interactorTransform.forward,
            interactDistance, placableLayers | blockingLayers);

        PlaceableLampBehavior itemToDisintegrate = null;

        ChangeLeftClickPrompt(placementInfo.valid ? "(LMB) Place Light" : "");

        RaycastHit rHit;
        if (Physics.Raycast(new Ray(interactorTransform.position, interactorTransform.forward), out rHit, interactDistance,
            placableLayers | blockingLayers | layersToSearchForDestroy))
        {
            itemToDisintegrate = rHit.collider.GetComponent<PlaceableLampBehavior>();
        }

        ChangeRightClickPrompt(itemToDisintegrate != null ? "(RMB) Remove Lamp" : "");
        

        if (itemToDisintegrate != null || placementInfo.valid)
        {
            ChangeModeText(""); // hacks, want to not allow hovering on both
            
        }
        
        // we need to check to make sure we have enough light units in the from inventory for this
        if (Input.GetMouseButtonDown(0) && placementInfo.valid &&
            SystemHolder.instance.world.data.inventory.getCount(InventoryItemPrototypeId.LightUnit) > 0)
        {
            // The inventory check only controls queueing; cost stores the LightUnit enum value
            // cast to byte, so that value must fit in a byte.
            var placeLightAction = new PlacePropWithCostData
            {
                propPrototypeId = propPrototypeId, 
                position = (Vec3f)placementInfo.position,
                eulerRotation = (Vec3f)Utils.alignObjectToSurface(placementInfo.normal), 
                cost = (byte)InventoryItemPrototypeId.LightUnit
            };

            // The action is queued, so its effect happens when the input action manager processes
            // it, not during this call.
            SystemHolder.instance.inputActionManager.add(placeLightAction);
        } else if (Input.GetMouseButtonDown(1))
        {
            // Right-click is handled only when the left-click placement did not fire in this
            // update.
            if (itemToDisintegrate != null)
            {
                // Removal goes through the lamp's IDisintegrate, with this mode passed as the
                // actor.
                itemToDisintegrate.GetComponent<IDisintegrate>().Disintegrate(this);
            }
        }
    }
}
