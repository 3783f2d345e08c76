/*
 * Clickable scene parts of a prop: each finds its PropBehaviour and the Prop behind it, then gives
 * a verb for the prompt or, on Interact, queues an input action naming that prop through
 * InputActionManager instead of changing the world directly. ItemSocket toggles an upgrade slot,
 * the stack slots collect output or insert input and show a fill level, and RecipeSelector picks
 * what a maker produces. The public methods that read the prop call tryGetProp and return early,
 * with an empty verb or false, when it gives null.
 */
using UnityEngine;

// The clickable parts a PropBehaviour holds (each on an object with a collider, so FingerInteraction's ray finds it).
public abstract class PropPart : MonoBehaviour
{
    protected PropBehaviour owner;

    public void Setup(GameObject ownerObject)
    {
        // Leaves owner null if ownerObject has no PropBehaviour; tryGetProp then searches upward.
        owner = ownerObject.GetComponent<PropBehaviour>();
    }

    // parts whose owner never calls Setup (research nodes' sockets) find it above them
    protected unsafe Prop* tryGetProp()
    {
        // Walks from this object up through its parents to the first PropBehaviour; the result
        // stays in owner, so once one is found the walk is skipped.
        for (Transform t = transform; owner == null && t != null; t = t.parent)
        {
            owner = t.GetComponent<PropBehaviour>();
        }
        return owner == null ? null : owner.tryGetProp();
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}

public class ItemSocket : PropPart, IInteractable
{
    public int upgradeIndex;
    // shown while the slot holds its item
    public GameObject insertedItem;

    private unsafe InventoryItemPrototypeId itemType()
    {
        // Reads the item type of this socket's slot from the prop's prototype; it dereferences the
        // prop with no null check, so callers check tryGetProp first, as GetVerb does.
        return PropPrototypes.instance[tryGetProp()->prototypeId].upgradeSlots[upgradeIndex].itemType;
    }

    public unsafe void UpdateVisuals()
    {
        Prop* prop = tryGetProp();
        if (prop == null || insertedItem == null)
            return;
        // The inserted item shows exactly while the prop's upgrade bit for this slot is set.
        insertedItem.SetActive(prop->getUpgraded(upgradeIndex));
    }

    public unsafe string GetVerb()
    {
        Prop* prop = tryGetProp();
        if (prop == null)
            return "";
        bool upgraded = prop->getUpgraded(upgradeIndex);
        InventoryItemPrototypeId item = itemType();
        // A slot with no item type is a plain open/close toggle; otherwise an empty slot reads
        // "Insert" and a filled one "Take out", followed by the item's name.
        if (item == InventoryItemPrototypeId.None)
            return upgraded ? "Close" : "Open";
        return (upgraded ? "Take out " : "Insert ") + InventoryItemPrototypes.instance[item].name;
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        Prop* prop = tryGetProp();
        if (prop == null)
            return;

        // Queues the flipped upgrade flag for PropLogic.trySetUpgradeSlot; upgradeIndex is cast to
        // byte, so only 0 to 255 pass through unchanged.
        SystemHolder.instance.inputActionManager.add(new SetUpgradeSlotData()
        {
            prop = new PropNetworkIdentifier(prop),
            index = (byte)upgradeIndex,
            upgraded = !prop->getUpgraded(upgradeIndex)
        });
    }

    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        return tryGetProp() != null;
    }
}

public abstract class StackSlot : PropPart
{
    public int amount;
    public int slotMaxSize;
    // scaled on y from 0 (empty) to 1 (full)
    public Transform fill;

    public void SetSlotMaxSize(int maxSize)
    {
        slotMaxSize = maxSize;
        UpdateFill();
    }

    public void SetAmount(int newAmount)
    {
        amount = newAmount;
        UpdateFill();
    }

    private void UpdateFill()
    {
        if (fill == null)
            return;
        Vector3 scale = fill.localScale;
        // Fill is amount over slotMaxSize clamped to 0..1, e.g. 3 of 12 gives 0.25 and 15 of 12
        // gives 1; a max of 0 or less gives 0 instead of dividing by zero.
        scale.y = slotMaxSize > 0 ? Mathf.Clamp01((float)amount / slotMaxSize) : 0;
        fill.localScale = scale;
    }

    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        return tryGetProp() != null;
    }
}

public class StackOutputSlot : StackSlot, IInteractable
{
    public unsafe string GetVerb()
    {
        Prop* prop = tryGetProp();
        if (prop == null)
            return "";
        // A PipeMaker names the item of its current recipe, other props the item in their
        // refreshable data's givenItem; if that gives null the prompt is just "Collect".
        InventoryItemPrototype item = prop->prototypeId == PropPrototypeId.PipeMaker
            ? PropLogic.tryGetItemRecipe(prop)
            : InventoryItemPrototypes.instance[(InventoryItemPrototypeId)prop->data.refreshable.givenItem];
        return item == null ? "Collect" : $"Collect {item.name} ({amount})";
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        Prop* prop = tryGetProp();
        if (prop == null)
            return;

        SystemHolder.instance.inputActionManager.add(new CollectItemsData()
        {
            prop = new PropNetworkIdentifier(prop)
        });
    }
}

public class StackInputSlot : StackSlot, IInteractable
{
    public string GetVerb()
    {
        // Always names the Component item, whatever the prop, e.g. 2 of 5 held ends in "(2/5)".
        return $"Insert {InventoryItemPrototypes.instance[InventoryItemPrototypeId.Component].name} ({amount}/{slotMaxSize})";
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        Prop* prop = tryGetProp();
        if (prop == null)
            return;

        SystemHolder.instance.inputActionManager.add(new InsertInputData()
        {
            prop = new PropNetworkIdentifier(prop)
        });
    }
}

public class RecipeSelector : PropPart, IInteractable
{
    public InventoryItemPrototypeId recipe;
    // shown while the owner makes this recipe
    public GameObject selectedIndicator;

    public void setOwnerRecipe(InventoryItemPrototypeId ownerRecipe)
    {
        if (selectedIndicator == null)
            return;
        // The indicator is shown only while the owner's recipe equals this selector's.
        selectedIndicator.SetActive(ownerRecipe == recipe);
    }

    public string GetVerb()
    {
        InventoryItemPrototype item = InventoryItemPrototypes.instance[recipe];
        ResearchId research = item.recipe.requiredResearch;
        // A locked recipe still shows a verb naming the research it needs; the actual block is in
        // SetRecipeData.apply.
        if (!SystemHolder.instance.world.data.researchData.getUnlocked(research))
            return $"Make {item.name} (needs {research} research)";
        return $"Make {item.name}";
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        Prop* prop = tryGetProp();
        if (prop == null)
            return;

        // Queued even when the research is locked; apply then ignores it.
        SystemHolder.instance.inputActionManager.add(new SetRecipeData()
        {
            prop = new PropNetworkIdentifier(prop),
            recipe = recipe
        });
    }

    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        return tryGetProp() != null;
    }
}
