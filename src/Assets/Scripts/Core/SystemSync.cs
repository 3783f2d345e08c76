/*
 * Links World data to the Unity scene. The constructor builds three syncers over one World, and
 * sync runs them each tick in a fixed order. movePropsFromSceneToSystem runs once at startup. For
 * every PropBehaviour found in the scene, it allocates a world Prop, copies its prototype and
 * transform, and runs PropLogic.setupProp. It then copies per-type settings from the prop's
 * behaviour component into the prop's data or its connection points, and destroys the scene
 * object. After this, those props exist only as world data.
 */
using System;

public class SystemSync
{
    public const float FADEOUT_DISTANCE = 100;
    /// <summary>
    /// Fade-in is 10 units short of fade-out, so the two thresholds are separated by a 10-unit
    /// band.
    /// </summary>
    public const float FADEIN_DISTANCE = 90;

    public PropSyncer propSyncer;
    public PipeSyncer pipeSyncer;
    public OtherPlayerSyncer otherPlayerSyncer;

    public SystemSync(World world)
    {
        this.propSyncer = new PropSyncer(world);
        this.pipeSyncer = new PipeSyncer(world);
        this.otherPlayerSyncer = new OtherPlayerSyncer(world);
    }

    /// <summary>
    /// Syncs props first, then pipes, then other players.
    /// </summary>
    public void sync(World world)
    {
        this.propSyncer.sync();
        this.pipeSyncer.sync();
        this.otherPlayerSyncer.sync();
    }

    public unsafe void movePropsFromSceneToSystem(World world)
    {
        // Finds only active objects by default, so inactive PropBehaviours are not moved into the
        // world.
        PropBehaviour[] props = UnityEngine.Object.FindObjectsOfType<PropBehaviour>();

        foreach (PropBehaviour prop in props)
        {
            // allocate returns a handle, and get turns it into a pointer into world storage that
            // the steps below write through.
            Prop* propSys = world.get(world.props.allocate());
            propSys->prototypeId = prop.PropPrototypeId;
            propSys->position = prop.transform.position;
            propSys->eulerRotation = prop.transform.eulerAngles;
            // The switch below reads nodeCount, nodes and connection points, so it must run after
            // setupProp.
            PropLogic.setupProp(world, propSys);

            switch (propSys->prototypeId)
            {
                case PropPrototypeId.TeleportPad:
                    // Each case requires the prop's GameObject to carry the matching behaviour
                    // component.
                    TeleportPadBehavior teleportPad = prop.GetComponent<TeleportPadBehavior>();

                    for (int n = 0; n < propSys->nodeCount; n++)
                    {
                        Node* nodeSys = world.get(propSys->getNode(n));

                        for (int cp = 0; cp < nodeSys->connectionPointCount; cp++)
                        {
                            // Every connection point on every node of the pad gets the same
                            // required fluid.
                            world.get(nodeSys->getConnectionPoint(cp))->PointPrototype.staticItemType = teleportPad.fluidRequired;
                        }
                    }
                    propSys->data.telepad.group = teleportPad.group;
                    break;
                case PropPrototypeId.DoorDoubleTwinInput:
                    DoubleDoorTwinInputBehaviour dualInputDoor = prop.GetComponent<DoubleDoorTwinInputBehaviour>();
                    for (int n = 0; n < propSys->nodeCount; n++)
                    {
                        Node* nodeSys = world.get(propSys->getNode(n));
                        // On each node, connection point 0 takes neededType and point 1 takes
                        // secondNeeded, so every node needs at least two points.
                        world.get(nodeSys->getConnectionPoint(0))->PointPrototype.staticItemType = dualInputDoor.neededType;
                        world.get(nodeSys->getConnectionPoint(1))->PointPrototype.staticItemType = dualInputDoor.secondNeeded;
                    }
                    break;
                case PropPrototypeId.DoorSingle:
                case PropPrototypeId.DoorDouble:
                case PropPrototypeId.DoorGarage:
                    InputDoorBehaviour doorType = prop.GetComponent<InputDoorBehaviour>();

                    for (int n = 0; n < propSys->nodeCount; n++)
                    {
                        Node* nodeSys = world.get(propSys->getNode(n));

                        for (int cp = 0; cp < nodeSys->connectionPointCount; cp++)
                        {
                            world.get(nodeSys->getConnectionPoint(cp))->PointPrototype.staticItemType =
                                doorType.neededType;
                        }
                    }
                    break;
                case PropPrototypeId.SourceMulti:
                    SourceMultiBehaviour multi = prop.GetComponent<SourceMultiBehaviour>();

                    // Only node 0 of a multi source has its points configured.
                    Node* nodeSys2 = world.get(propSys->getNode(0));

                    for (int cp = 0; cp < nodeSys2->connectionPointCount; cp++)
                    {
                        world.get(nodeSys2->getConnectionPoint(cp))->PointPrototype.staticItemType = multi.fluidType;
                    }

                    break;
                case PropPrototypeId.MachineMaker:
                    MachineMakerBehaviour machineMaker = prop.GetComponent<MachineMakerBehaviour>();
                    propSys->data.machineMaker.recipe = machineMaker.initialRecipe;
                    break;
                case PropPrototypeId.PipeMaker:
                    PipeMakerBehaviour pipeMaker = prop.GetComponent<PipeMakerBehaviour>();

                    // A zero initial count allows any recipe value; a positive count requires a
                    // real recipe.
                    if (pipeMaker.initialNumber > 0)
                    {
                        SUtil.ReleaseAssert(InventoryItemPrototypes.instance[pipeMaker.initialRecipe]?.recipe != null,
                            $"prop {pipeMaker.name} has an initial amount of {pipeMaker.initialNumber} but the recipe {pipeMaker.initialRecipe} is not a valid recipe");
                    }

                    propSys->data.itemMaker.recipe = pipeMaker.initialRecipe;
                    propSys->data.itemMaker.storedCount = pipeMaker.initialNumber;
                    break;
                case PropPrototypeId.ToolRack:
                case PropPrototypeId.OverheadLocker:
                case PropPrototypeId.OxyRack:
                case PropPrototypeId.LootablePanel:
                case PropPrototypeId.CanisterRack:
                    {
                        RefreshableLootBehavior refreshableLoot = prop.GetComponent<RefreshableLootBehavior>();

                        propSys->data.refreshable.maxAmount = refreshableLoot.maxAmount;
                        // Item ids are narrowed to a byte and refreshTicks widened to ulong to fit
                        // the prop data fields.
                        propSys->data.refreshable.givenItem = (byte)refreshableLoot.itemGiven;
                        propSys->data.refreshable.refreshTicks = (ulong)refreshableLoot.refreshTicks;
                        propSys->data.refreshable.amountPerPull = refreshableLoot.amountPerPull;
                    }
                    break;
                case PropPrototypeId.CollectableGreenSlate:
                case PropPrototypeId.CollectableHackSpike:
                case PropPrototypeId.CollectableOverrideModule:
                case PropPrototypeId.CollectablePowerCell:
                case PropPrototypeId.CollectableStruct:
                case PropPrototypeId.CollectablePlasmaCell:
                case PropPrototypeId.CollectableComponent:
                case PropPrototypeId.CollectableGeneric:
                    {
                        CollectableItemBehavior collectable = prop.GetComponent<CollectableItemBehavior>();

                        propSys->data.collectable.givenItem = (byte)collectable.givenItem;
                        propSys->data.collectable.amount = collectable.amount;
                    }
                    break;
                case PropPrototypeId.JunkObject:
                    {
                        JunkObjectBehavior junk = prop.GetComponent<JunkObjectBehavior>();

                        // Junk stores both the item it gives and the item it needs, plus which
                        // mesh to show.
                        propSys->data.junk.givenItem = (byte)junk.givenItem;
                        propSys->data.junk.neededItem = (byte)junk.neededItem;
                        propSys->data.junk.meshIndex = junk.meshIndex;
                    }
                    break;
            }

            // Unity defers Destroy to the end of the frame, so reading prop earlier in this
            // iteration is fine; the data now lives only in the world.
            UnityEngine.Object.Destroy(prop.gameObject);
        }
    }
}
