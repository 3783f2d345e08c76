/*
 * Collects the local player's actions and applies queued actions to a world. Each add overload
 * wraps its data in an InputAction of the matching type and stores it in myActions; moveMyActions
 * then appends them to inputActions. apply runs a list in order, dispatching on type, and empties
 * it afterwards. removeProp removes a prop's nodes and then frees the prop.
 */
using System.Collections.Generic;

public class InputActionManager
{
    // actions to apply this tick: ours once moveMyActions ran, and (on a server) the clients'
    public List<InputAction> inputActions = new();
    /// <summary>
    /// Kept apart from inputActions so actions added during a tick wait until moveMyActions, which
    /// Client.update calls before sending.
    /// </summary>
    private List<InputAction> myActions = new();

    public void add(CollectCollectableData data)
    {
        myActions.Add(new InputAction { type = InputActionType.CollectCollectable, collectCollectable = data });
    }

    public void add(DisintegrateData data)
    {
        myActions.Add(new InputAction { type = InputActionType.Disintegrate, disintegrate = data });
    }

    public void add(PlacePropWithCostData data)
    {
        myActions.Add(new InputAction { type = InputActionType.PlacePropWithCost, placePropWithCost = data });
    }

    public void add(SetUpgradeSlotData data)
    {
        myActions.Add(new InputAction { type = InputActionType.SetUpgradeSlot, setUpgradeSlot = data });
    }

    public void add(CollectItemsData data)
    {
        myActions.Add(new InputAction { type = InputActionType.CollectItems, collectItems = data });
    }

    public void add(InsertInputData data)
    {
        myActions.Add(new InputAction { type = InputActionType.InsertInput, insertInput = data });
    }

    public void add(SetRecipeData data)
    {
        myActions.Add(new InputAction { type = InputActionType.SetRecipe, setRecipe = data });
    }

    public void add(PlacePlatformData data)
    {
        myActions.Add(new InputAction { type = InputActionType.PlacePlatform, placePlatform = data });
    }

    public void add(DeletePlatformData data)
    {
        myActions.Add(new InputAction { type = InputActionType.DeletePlatform, deletePlatform = data });
    }

    public void moveMyActions()
    {
        // Order is kept, with new actions after anything already in inputActions.
        inputActions.AddRange(myActions);
        myActions.Clear();
    }

    /// <summary>
    /// Actions run in list order, so each sees the changes of earlier ones, e.g. a platform placed
    /// by one PlacePlatform can be found by position by the next.
    /// </summary>
    public static void apply(World world, List<InputAction> actions)
    {
        foreach (var action in actions)
        {
            // Types with no case, None included, are skipped.
            switch (action.type)
            {
                case InputActionType.CollectCollectable:
                    action.collectCollectable.apply(world);
                    break;
                case InputActionType.Disintegrate:
                    action.disintegrate.apply(world);
                    break;
                case InputActionType.PlacePropWithCost:
                    action.placePropWithCost.apply(world);
                    break;
                case InputActionType.SetUpgradeSlot:
                    action.setUpgradeSlot.apply(world);
                    break;
                case InputActionType.CollectItems:
                    action.collectItems.apply(world);
                    break;
                case InputActionType.InsertInput:
                    action.insertInput.apply(world);
                    break;
                case InputActionType.SetRecipe:
                    action.setRecipe.apply(world);
                    break;
                case InputActionType.PlacePlatform:
                    action.placePlatform.apply(world);
                    break;
                case InputActionType.DeletePlatform:
                    action.deletePlatform.apply(world);
                    break;
            }
        }
        // The caller's list is emptied so the same actions can't be applied twice.
        actions.Clear();
    }

    // takes the prop and its nodes out of the world
    public static unsafe void removeProp(World world, Prop* prop)
    {
        // Nodes are removed through prop before its handle is freed.
        for (int i = 0; i < prop->nodeCount; i++)
        {
            NodeLogic.removeNode(world, prop->getNode(i));
        }
        world.free(prop->getHandleToSelf());
    }
}
