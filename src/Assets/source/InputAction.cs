/*
 * Defines the player actions that are queued, sent and applied to a world. InputAction overlays
 * every action's data at offset 1 behind a one-byte type, so any action fits in one unmanaged
 * struct and only the field matching type means anything. Most data structs name their target
 * through a PropNetworkIdentifier and look it up again in the world passed to apply, doing nothing
 * when the prop is gone. Several apply methods also check inventory, research or prop type before
 * changing anything.
 */
using System.Runtime.InteropServices;

// A player's action as it travels (unmanaged, in ClientToServerPacket): its type at offset 0 (None = 0: no action),
// the data of that type from offset 1.
public enum InputActionType : byte
{
    /// <summary>
    /// Must stay 0: a zeroed action, as ClientToServerPacket reads back for an empty slot, then
    /// matches no case in InputActionManager.apply.
    /// </summary>
    None = 0,
    CollectCollectable,
    Disintegrate,
    PlacePropWithCost,
    SetUpgradeSlot,
    CollectItems,
    InsertInput,
    SetRecipe,
    PlacePlatform,
    DeletePlatform,
}

/// <summary>
/// Pack = 1 keeps padding out, so the data starts right after the type byte.
/// </summary>
[StructLayout(LayoutKind.Explicit, Pack = 1)]
public struct InputAction
{
    [FieldOffset(0)] public InputActionType type;
    /// <summary>
    /// All data fields share offset 1, so writing one overwrites the others.
    /// </summary>
    [FieldOffset(1)] public CollectCollectableData collectCollectable;
    [FieldOffset(1)] public DisintegrateData disintegrate;
    [FieldOffset(1)] public PlacePropWithCostData placePropWithCost;
    [FieldOffset(1)] public SetUpgradeSlotData setUpgradeSlot;
    [FieldOffset(1)] public CollectItemsData collectItems;
    [FieldOffset(1)] public InsertInputData insertInput;
    [FieldOffset(1)] public SetRecipeData setRecipe;
    [FieldOffset(1)] public PlacePlatformData placePlatform;
    [FieldOffset(1)] public DeletePlatformData deletePlatform;
}

public struct PropNetworkIdentifier
{
    public PropHandle handle;

    public PropNetworkIdentifier(PropBehaviour propBehaviour)
    {
        handle = propBehaviour.propHandle;
    }

    public unsafe PropNetworkIdentifier(Prop* prop)
    {
        // A handle rather than the pointer is stored, so the identifier stays usable after props
        // move in memory and resolves in whichever world applies the action.
        handle = prop->getHandleToSelf();
    }

    public unsafe Prop* tryGet(World world)
    {
        return world.tryGet(handle);
    }
}

public struct CollectCollectableData
{
    public PropNetworkIdentifier prop;

    public unsafe void apply(World world)
    {
        Prop* collectable = prop.tryGet(world);
        if (collectable == null)
            return;
        PropLogic.CollectCollectable(world, collectable);
        // Collecting always removes the prop and its nodes, while a disintegration removes it only
        // when tryDisintegrateJunk returns true.
        InputActionManager.removeProp(world, collectable);
    }
}

public struct DisintegrateData
{
    public PropNetworkIdentifier prop;

    public unsafe void apply(World world)
    {
        Prop* junk = prop.tryGet(world);
        if (junk == null)
            return;
        if (PropLogic.tryDisintegrateJunk(world, junk))
        {
            InputActionManager.removeProp(world, junk);
        }
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PlacePropWithCostData
{
    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;
    // the item it costs (an InventoryItemPrototypeId)
    public byte cost;

    public unsafe void apply(World world)
    {
        // The cost travels as one byte and is cast back to an item id; with none of that item in
        // the inventory nothing is placed.
        var costItem = (InventoryItemPrototypeId)cost;
        if (world.data.inventory.getCount(costItem) <= 0)
            return;
        // One item is paid before the prop is allocated.
        world.data.inventory.adjustCount(costItem, -1);

        Prop* prop = world.get(world.props.allocate());
        prop->prototypeId = propPrototypeId;
        prop->position = position;
        prop->eulerRotation = eulerRotation;
        // setupProp runs after prototype, position and rotation are set.
        PropLogic.setupProp(world, prop);
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct SetUpgradeSlotData
{
    public PropNetworkIdentifier prop;
    public byte index;
    public bool upgraded;

    public unsafe void apply(World world)
    {
        Prop* target = prop.tryGet(world);
        if (target == null)
            return;
        PropLogic.trySetUpgradeSlot(world, target, index, upgraded);
    }
}

public struct CollectItemsData
{
    public PropNetworkIdentifier prop;

    public unsafe void apply(World world)
    {
        Prop* target = prop.tryGet(world);
        if (target == null)
            return;
        PropLogic.tryCollectItems(world, target);
    }
}

public struct InsertInputData
{
    public PropNetworkIdentifier prop;

    public unsafe void apply(World world)
    {
        Prop* target = prop.tryGet(world);
        if (target == null)
            return;
        PropLogic.tryInsertInput(world, target);
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct SetRecipeData
{
    public PropNetworkIdentifier prop;
    public InventoryItemPrototypeId recipe;

    public unsafe void apply(World world)
    {
        Prop* target = prop.tryGet(world);
        if (target == null)
            return;
        InventoryItemPrototype item = InventoryItemPrototypes.instance[recipe];
        // The item must exist, have a recipe, and that recipe's research must be unlocked;
        // otherwise nothing changes.
        if (item == null || item.recipe == null || !world.data.researchData.getUnlocked(item.recipe.requiredResearch))
            return;

        // Only PipeMaker and MachineMaker take a recipe, and a MachineMaker only accepts items
        // that place a building; other prop types are left alone.
        switch (target->prototypeId)
        {
            case PropPrototypeId.PipeMaker:
                target->data.itemMaker.recipe = recipe;
                break;
            case PropPrototypeId.MachineMaker:
                if (item.placedBuildingId == PropPrototypeId.None)
                    return;
                target->data.machineMaker.recipe = recipe;
                break;
        }
    }
}
