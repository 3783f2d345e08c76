/*
 * Unity components, one concrete class per prop prototype, that present the world's simulated prop
 * state in the scene. Each concrete class passes its prototype id to the PropBehaviour base. In
 * Awake the base collects child node bodies and item sockets, and it refreshes socket visuals
 * every FixedUpdate. It finds its backing prop through tryGetProp, using the handle PropSyncer
 * assigns. Update overrides read prop data such as node satisfaction, stored counts, recipes and
 * research flags, and push it into slots, indicators and meshes; several run only on one tick in
 * six or twelve, staggered by instance id. Interaction methods queue actions on the input action
 * manager rather than editing the world.
 */
using DG.Tweening;
using UnityEngine;

public class BoxCrateBehavior : OpenableBehavior
{
    public BoxCrateBehavior()
        : base(PropPrototypeId.BoxCrate) { }
}

public class CanisterRackBehavior : RefreshableLootBehavior
{
    public CanisterRackBehavior()
        : base(PropPrototypeId.CanisterRack) { }
}

public class CauldronBehaviour : PropBehaviour, IAmMovable
{
    public PropHandle GetHandle()
    {
        return this.propHandle;
    }

    public CauldronBehaviour()
        : base(PropPrototypeId.Cauldron) { }
}

public class CollectableComponentBehavior : CollectableItemBehavior
{
    public CollectableComponentBehavior()
        : base(PropPrototypeId.CollectableComponent) { }
}

public class CollectableGenericItemBehavior : CollectableItemBehavior
{
    public bool visSet;

    public CollectableGenericItemBehavior()
        : base(PropPrototypeId.CollectableGeneric) { }

    /// <summary>
    /// Shows only the first child as a placeholder and clears visSet, so a pooled object reused for
    /// a different item picks its variant again on the next Update.
    /// </summary>
    public override void resetVisualisation()
    {
        base.resetVisualisation();
        visSet = false;
        for (int childIndex = 0; childIndex < transform.childCount; childIndex++)
        {
            transform.GetChild(childIndex).gameObject.SetActive(childIndex == 0);
        }
    }

    /// <summary>
    /// Keeps retrying each frame until the prop can be read. On the first success it copies the
    /// given item from prop data and activates the child whose name equals the item enum's name,
    /// hiding the placeholder. If no child matches, the placeholder stays visible and visSet is
    /// still set, so no further attempt is made until the next reset.
    /// </summary>
    public override unsafe void Update()
    {
        base.Update();
        if (visSet)
        {
            return;
        }

        Prop* prop = tryGetProp();
        if (prop == null)
        {
            return;
        }
        this.givenItem = (InventoryItemPrototypeId)prop->data.collectable.givenItem;
        for (int childIndex = 0; childIndex < transform.childCount; childIndex++)
        {
            if (transform.GetChild(childIndex).gameObject.name == this.givenItem.ToString())
            {
                transform.GetChild(0).gameObject.SetActive(false);
                transform.GetChild(childIndex).gameObject.SetActive(true);
                break;
            }
        }
        visSet = true;
    }
}

public class CollectableGreenSlateBehavior : CollectableItemBehavior
{
    public CollectableGreenSlateBehavior()
        : base(PropPrototypeId.CollectableGreenSlate) { }
}

public class CollectableHackSpikeBehavior : CollectableItemBehavior
{
    public CollectableHackSpikeBehavior()
        : base(PropPrototypeId.CollectableHackSpike) { }
}

public class CollectableItemBehavior : PropBehaviour, IInteractable
{
    /// <summary>
    /// Defaults only; the generic collectable overwrites givenItem from prop data once it has read
    /// its prop.
    /// </summary>
    public InventoryItemPrototypeId givenItem = InventoryItemPrototypeId.GreenSlate;
    public int amount = 1;

    public CollectableItemBehavior(PropPrototypeId propPrototypeId)
        : base(propPrototypeId) { }

    /// <summary>
    /// Builds the prompt from whatever givenItem currently holds, so the generic collectable shows
    /// the default item's name until its first successful Update.
    /// </summary>
    public string GetVerb()
    {
        return "Collect " + InventoryItemPrototypes.instance[givenItem].name;
    }

    /// <summary>
    /// Queues a collect action naming this prop and changes nothing locally. Nothing is queued if
    /// the prop is no longer in the world.
    /// </summary>
    public unsafe void Interact(InteractionMode interactionMode)
    {
        if (tryGetProp() == null)
            return;

        SystemHolder.instance.inputActionManager.add(new CollectCollectableData()
        {
            prop = new PropNetworkIdentifier(this)
        });
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}

public class CollectableOverrideModuleBehavior : CollectableItemBehavior
{
    public CollectableOverrideModuleBehavior()
        : base(PropPrototypeId.CollectableOverrideModule) { }
}

public class CollectablePlasmaCellBehavior : CollectableItemBehavior
{
    public CollectablePlasmaCellBehavior()
        : base(PropPrototypeId.CollectablePlasmaCell) { }
}

public class CollectablePowerCellBehavior : CollectableItemBehavior
{
    public CollectablePowerCellBehavior()
        : base(PropPrototypeId.CollectablePowerCell) { }
}

public class CollectableStructBehavior : CollectableItemBehavior
{
    public CollectableStructBehavior()
        : base(PropPrototypeId.CollectableStruct) { }
}

public class CongealerBehaviour : PropBehaviour, IAmMovable
{
    public PropHandle GetHandle()
    {
        return this.propHandle;
    }

    public CongealerBehaviour()
        : base(PropPrototypeId.Congealer) { }
}

/// <summary>
/// lastOpen remembers the state last pushed to the indicator, so Update calls SetState only when
/// the computed state changes.
/// </summary>
public abstract class DoorBehaviour : PropBehaviour
{
    public BaseIndicator doorAnimIndicator;
    protected bool lastOpen;
    public bool needsItem;
    public bool needsFluid;

    /// <summary>
    /// Pushes the state unconditionally so that a reused pooled door matches its new prop
    /// regardless of the lastOpen value left from its previous use.
    /// </summary>
    public override unsafe void resetVisualisation()
    {
        base.resetVisualisation();
        if (SystemHolder.instance.world.tryGet(this.propHandle, this.PropPrototypeId) == null)
            return;
        lastOpen = ShouldBeOpen();
        doorAnimIndicator.SetState(lastOpen);
    }

    public override unsafe void Update()
    {
        if (SystemHolder.instance.world.tryGet(this.propHandle, this.PropPrototypeId) == null)
            return;
        bool shouldBeOpen = ShouldBeOpen();
        if (shouldBeOpen == lastOpen)
            return;
        lastOpen = shouldBeOpen;
        doorAnimIndicator.SetState(lastOpen);
    }

    /// <summary>
    /// A door opens when it needs fluid and any of its nodes is satisfied, or when it needs an item
    /// and upgrade slot 0 is set. If both flags are false it stays closed. Example: needsItem true,
    /// needsFluid false and getUpgraded(0) false gives closed even if every node is satisfied.
    /// </summary>
    private unsafe bool ShouldBeOpen()
    {
        Prop* prop = SystemHolder.instance.world.tryGet(this.propHandle, this.PropPrototypeId);
        if (prop == null)
            return false;
        bool openByConnection = false,
            openByItem = false;
        if (needsFluid)
        {
            for (int i = 0; i < prop->nodeCount; i++)
            {
                NodeHandle n = prop->getNode(i);
                Node* node = SystemHolder.instance.world.get(n);
                if (node->satisfied)
                    openByConnection = true;
            }
        }
        if (needsItem)
        {
            openByItem = prop->getUpgraded(0);
        }
        return (needsItem && openByItem) || (needsFluid && openByConnection);
    }

    protected DoorBehaviour(PropPrototypeId propPrototypeId)
        : base(propPrototypeId) { }
}

public class DoorDoubleBehaviour : InputDoorBehaviour
{
    public DoorDoubleBehaviour()
        : base(PropPrototypeId.DoorDouble) { }
}

public class DoorGarageBehaviour : InputDoorBehaviour
{
    public DoorGarageBehaviour()
        : base(PropPrototypeId.DoorGarage) { }
}

public class DoorGarageItemBehaviour : DoorBehaviour, IOwnParts
{
    public ItemSocket openSocket;

    /// <summary>
    /// Sets up the socket after base.Awake, which has already gathered the item sockets into
    /// itemSockets.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        openSocket.Setup(base.gameObject);
    }

    public DoorGarageItemBehaviour()
        : base(PropPrototypeId.DoorGarageItem) { }
}

public class DoorHatchBehaviour : DoorBehaviour, IOwnParts
{
    public ItemSocket openSocket;

    public override void Awake()
    {
        base.Awake();
        openSocket.Setup(base.gameObject);
    }

    public DoorHatchBehaviour()
        : base(PropPrototypeId.DoorHatch) { }
}

public class DoorMaintBehaviour : DoorBehaviour, IOwnParts
{
    public ItemSocket openSocket;

    public override void Awake()
    {
        base.Awake();
        openSocket.Setup(base.gameObject);
    }

    public DoorMaintBehaviour()
        : base(PropPrototypeId.DoorMaint) { }
}

public class DoorSingleBehaviour : InputDoorBehaviour
{
    public DoorSingleBehaviour()
        : base(PropPrototypeId.DoorSingle) { }
}

public class DoorSingleItemBehaviour : DoorBehaviour, IOwnParts
{
    public ItemSocket openSocket;

    public override void Awake()
    {
        base.Awake();
        openSocket.Setup(base.gameObject);
    }

    public DoorSingleItemBehaviour()
        : base(PropPrototypeId.DoorSingleItem) { }
}

public class DoubleDoorTwinInputBehaviour : InputDoorBehaviour
{
    /// <summary>
    /// Defaults to the default value of the fluid id type.
    /// </summary>
    public FluidPrototypeId secondNeeded = default(FluidPrototypeId);

    public DoubleDoorTwinInputBehaviour()
        : base(PropPrototypeId.DoorDoubleTwinInput) { }
}

public class EndGoalSinkBehaviour : PropBehaviour
{
    public override unsafe void Update()
    {
        base.Update();

        int connectedNodeCount = 0;
        Prop* prop = SystemHolder.instance.world.tryGet(propHandle);
        if (prop == null)
            return;
        for (int i = 0; i < prop->nodeCount; i++)
        {
            NodeHandle n = prop->getNode(i);
            Node* node = SystemHolder.instance.world.get(n);
            if (node->satisfied)
                connectedNodeCount++;
        }
    }

    public EndGoalSinkBehaviour()
        : base(PropPrototypeId.EndGoalSink) { }
}

public abstract class InputDoorBehaviour : DoorBehaviour
{
    /// <summary>
    /// Fluid type defaults to Spark and can be changed on the component.
    /// </summary>
    public FluidPrototypeId neededType = FluidPrototypeId.Spark;

    protected InputDoorBehaviour(PropPrototypeId propPrototypeId)
        : base(propPrototypeId) { }
}

public class IntermediatePipeSphereBehaviour : PropBehaviour
{
    [SerializeField]
    private GameObject sphereMesh;

    /// <summary>
    /// Runs only on ticks whose value mod 6 equals the instance id mod 6. This spreads different
    /// pipe spheres across ticks; for example, id 14 runs on ticks 2, 8, 14 and so on. A negative
    /// id wraps on the ulong cast but still maps to one fixed residue.
    /// </summary>
    public override unsafe void Update()
    {
        ulong tickModBase = 6;
        if ((ulong)gameObject.GetInstanceID() % tickModBase != SystemHolder.instance.world.data.currentTick % tickModBase)
            return;
        Prop* prop = this.tryGetProp();
        if (prop == null)
            return;
        Node* node = SystemHolder.instance.world.get(prop->getNode(0));
        if (node == null)
            return;
        // The sphere is shown only when every connection point of node 0 links to a connection
        // point that still exists. A node with no connection points therefore shows it.
        bool newState = true;
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            ConnectionPointHandle connectionPointHandle = node->getConnectionPoint(i);
            ConnectionPoint* connectionPoint = SystemHolder.instance.world.get(connectionPointHandle);
            if (SystemHolder.instance.world.tryGet(connectionPoint->connectedTo) == null)
            {
                newState = false;
                break;
            }
        }
        sphereMesh.SetActive(newState);
    }

    public IntermediatePipeSphereBehaviour()
        : base(PropPrototypeId.IntermediatePipeSphere) { }
}

public class JunkObjectBehavior : PropBehaviour, IDisintegrate
{
    public InventoryItemPrototypeId givenItem = default(InventoryItemPrototypeId);
    public InventoryItemPrototypeId neededItem = default(InventoryItemPrototypeId);
    public Mesh[] meshes;
    public int meshIndex = 0;

    public unsafe void Disintegrate(InteractionMode interactionMode)
    {
        if (tryGetProp() == null)
            return;

        SystemHolder.instance.inputActionManager.add(new DisintegrateData()
        {
            prop = new PropNetworkIdentifier(this)
        });
    }

    public bool CanBeDisintegrated(InteractionMode interactionMode)
    {
        // Disintegration is allowed when no item is needed, or when the shared inventory holds at
        // least one of the needed item.
        return neededItem == InventoryItemPrototypeId.None
            || SystemHolder.instance.world.data.inventory.getCount(neededItem) > 0;
    }

    public InventoryItemPrototypeId GetCost(InteractionMode interactionMode)
    {
        return neededItem;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    /// <summary>
    /// Reads the mesh index and needed item from the prop without a null check, relying on
    /// PropSyncer calling this right after assigning the handle. The stored mesh index must lie
    /// within the meshes array.
    /// </summary>
    public override unsafe void resetVisualisation()
    {
        base.resetVisualisation();
        this.meshIndex = tryGetProp()->data.junk.meshIndex;
        this.neededItem = (InventoryItemPrototypeId)tryGetProp()->data.junk.neededItem;

        this.GetComponent<MeshFilter>().mesh = this.meshes[this.meshIndex];
    }

    public JunkObjectBehavior()
        : base(PropPrototypeId.JunkObject) { }
}

public class LockerBehavior : OpenableBehavior
{
    public LockerBehavior()
        : base(PropPrototypeId.Locker) { }
}

public class LoomBehaviour : PropBehaviour, IAmMovable
{
    public PropHandle GetHandle()
    {
        return this.propHandle;
    }

    public LoomBehaviour()
        : base(PropPrototypeId.Loom) { }
}

public class LootablePanelBehavior : RefreshableLootBehavior
{
    public LootablePanelBehavior()
        : base(PropPrototypeId.LootablePanel) { }
}

public class MachineMakerBehaviour : PropBehaviour, IAmMovable, IOwnParts
{
    /// <summary>
    /// Remembers the recipe last shown so the recipe buttons are updated only when the selected
    /// recipe changes; a missing recipe is shown as None.
    /// </summary>
    private InventoryItemPrototype lastRecipeSeen;
    public StackInputSlot inputSlot;
    public RecipeSelector[] recipeButtons;

    [SerializeField]
    [Header("Pre-Placed")]
    public InventoryItemPrototypeId initialRecipe = default(InventoryItemPrototypeId);

    public MachineMakerBehaviour()
        : base(PropPrototypeId.MachineMaker) { }

    public override void Awake()
    {
        base.Awake();
        this.inputSlot.Setup(this.gameObject);
        foreach (RecipeSelector recipeButton in recipeButtons)
        {
            recipeButton.Setup(this.gameObject);
        }
    }

    public override unsafe void Update()
    {
        // Same staggering as the pipe sphere but on a period of 12 ticks, so each maker refreshes
        // on one tick in twelve.
        ulong tickModBase = 12;
        if ((ulong)gameObject.GetInstanceID() % tickModBase != SystemHolder.instance.world.data.currentTick % tickModBase)
            return;
        Prop* prop =
            SystemHolder.instance.world.tryGet(this.propHandle, PropPrototypeId.MachineMaker);
        if (prop == null)
            return;
        // The slot size is reapplied on every refresh, since the prop's maximum input can change
        // at any time.
        inputSlot.SetSlotMaxSize(prop->data.machineMaker.maxInput);

        InventoryItemPrototype recipe = PropLogic.tryGetItemRecipe(prop);
        if (lastRecipeSeen != recipe)
        {
            foreach (RecipeSelector recipeButton in recipeButtons)
            {
                recipeButton.setOwnerRecipe(recipe != null ? recipe.id : InventoryItemPrototypeId.None);
            }
            lastRecipeSeen = recipe;
        }

        inputSlot.SetAmount(prop->data.machineMaker.inputCount);
        // Refreshes socket visuals right away on this tick, in addition to the refresh in every
        // FixedUpdate.
        updateVisualisation();
    }

    public PropHandle GetHandle()
    {
        return this.propHandle;
    }
}

public class NanitePressBehaviour : PropBehaviour, IAmMovable
{
    public NanitePressBehaviour()
        : base(PropPrototypeId.NanitePress) { }

    public PropHandle GetHandle()
    {
        return this.propHandle;
    }
}

public class OpenableBehavior : PropBehaviour, IOwnParts
{
    public ItemSocket openSocket;

    public OpenableBehavior(PropPrototypeId id)
        : base(id) { }

    /// <summary>
    /// Overrides the base's empty hook, so the socket is set up each time the component is enabled.
    /// </summary>
    public override void OnEnable()
    {
        if (openSocket == null)
            return;
        openSocket.Setup(this.gameObject);
    }

    /// <summary>
    /// The socket's visuals are refreshed only while the prop still exists under the expected
    /// prototype.
    /// </summary>
    public override unsafe void Update()
    {
        if (openSocket == null)
            return;
        if (SystemHolder.instance.world.tryGet(this.propHandle, this.PropPrototypeId) == null)
            return;
        openSocket.UpdateVisuals();
    }
}

public class OverheadLockerBehavior : RefreshableLootBehavior
{
    public OverheadLockerBehavior()
        : base(PropPrototypeId.OverheadLocker) { }
}

public class OxyRackBehavior : RefreshableLootBehavior
{
    public OxyRackBehavior()
        : base(PropPrototypeId.OxyRack) { }
}

public class PipeMakerBehaviour : PropBehaviour, IAmMovable, IOwnParts
{
    private InventoryItemPrototype lastRecipeSeen;
    public StackOutputSlot outputSlot;
    public StackInputSlot inputSlot;
    public ItemSocket capacityUpgrade0,
        capacityUpgrade1;
    public RecipeSelector[] recipeButtons;

    [SerializeField]
    [Header("Pre-Placed")]
    public int initialNumber;

    [SerializeField]
    public InventoryItemPrototypeId initialRecipe = default(InventoryItemPrototypeId);

    public PipeMakerBehaviour()
        : base(PropPrototypeId.PipeMaker) { }

    /// <summary>
    /// Sets up every slot, socket and recipe button each time the component is enabled.
    /// </summary>
    public override void OnEnable()
    {
        outputSlot.Setup(this.gameObject);
        inputSlot.Setup(this.gameObject);
        capacityUpgrade0.Setup(this.gameObject);
        capacityUpgrade1.Setup(this.gameObject);
        foreach (RecipeSelector recipeButton in recipeButtons)
        {
            recipeButton.Setup(this.gameObject);
        }
    }

    public override unsafe void Update()
    {
        ulong tickModBase = 12;
        if ((ulong)gameObject.GetInstanceID() % tickModBase != SystemHolder.instance.world.data.currentTick % tickModBase)
            return;
        Prop* prop =
            SystemHolder.instance.world.tryGet(this.propHandle, PropPrototypeId.PipeMaker);
        if (prop == null)
        {
            return;
        }
        inputSlot.SetSlotMaxSize(prop->data.itemMaker.maxInput);

        InventoryItemPrototype recipe = PropLogic.tryGetItemRecipe(prop);
        if (lastRecipeSeen != recipe)
        {
            // The output slot's capacity follows the selected recipe's maxStored value and drops
            // to 0 when no recipe is selected. It is updated only on a recipe change.
            outputSlot.SetSlotMaxSize(recipe != null ? recipe.recipe.maxStored : 0);
            foreach (RecipeSelector recipeButton in recipeButtons)
            {
                recipeButton.setOwnerRecipe(recipe != null ? recipe.id : InventoryItemPrototypeId.None);
            }
            lastRecipeSeen = recipe;
        }

        // Counts are copied from the prop on every staggered refresh, independent of the recipe
        // check.
        outputSlot.SetAmount(prop->data.itemMaker.storedCount);
        inputSlot.SetAmount(prop->data.itemMaker.inputCount);
        updateVisualisation();
    }

    public PropHandle GetHandle()
    {
        return this.propHandle;
    }
}

public class PipePassThroughBehaviour : PropBehaviour
{
    public PipePassThroughBehaviour()
        : base(PropPrototypeId.PipePassThrough) { }

    public PropHandle GetHandle()
    {
        return this.propHandle;
    }
}

public class PlaceableLampBehavior : PropBehaviour, IAmMovable, IDisintegrate
{
    public PlaceableLampBehavior()
        : base(PropPrototypeId.PlaceableLamp) { }

    public PropHandle GetHandle()
    {
        return this.propHandle;
    }

    public unsafe void Disintegrate(InteractionMode interactionMode)
    {
        if (tryGetProp() == null)
            return;

        SystemHolder.instance.inputActionManager.add(new DisintegrateData()
        {
            prop = new PropNetworkIdentifier(this)
        });
    }

    public bool CanBeDisintegrated(InteractionMode interactionMode)
    {
        return true;
    }

    public InventoryItemPrototypeId GetCost(InteractionMode interactionMode)
    {
        return InventoryItemPrototypeId.None;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}

/// <summary>
/// Base for every prop view. PropPrototypeId is fixed by the subclass constructor, while propHandle
/// is assigned by PropSyncer when the object is spawned from a pool.
/// </summary>
public abstract class PropBehaviour : MonoBehaviour
{
    [HideInInspector]
    public PropHandle propHandle = default(PropHandle);

    [HideInInspector]
    public readonly PropPrototypeId PropPrototypeId;
    [HideInInspector]
    public NodeBody[] nodeBodies;
    [HideInInspector]
    public ItemSocket[] itemSockets;

    /// <summary>
    /// Passes the expected prototype id along with the handle, so the lookup is checked against
    /// this component's prop type as well as the handle.
    /// </summary>
    public unsafe Prop* tryGetProp()
    {
        return SystemHolder.instance.world.tryGet(this.propHandle, this.PropPrototypeId);
    }

    /// <summary>
    /// Each node body is told its index in this array, which is the index PropSyncer.tryGet uses to
    /// map a node back to its body.
    /// </summary>
    public virtual void Awake()
    {
        nodeBodies = GetComponentsInChildren<NodeBody>();
        itemSockets = GetComponentsInChildren<ItemSocket>();
        for (int i = 0; i < nodeBodies.Length; i++)
        {
            nodeBodies[i].setup(this, i);
        }
    }

    public virtual void OnEnable() { }

    protected PropBehaviour(PropPrototypeId propPrototypeId)
    {
        PropPrototypeId = propPrototypeId;
    }

    public BoxCollider getMainCollider()
    {
        return GetComponent<BoxCollider>();
    }

    public virtual void resetVisualisation() { }

    /// <summary>
    /// Socket visuals refresh every physics step, regardless of any tick staggering in Update.
    /// </summary>
    public void FixedUpdate()
    {
        updateVisualisation();
    }

    public virtual void updateVisualisation()
    {
        foreach (ItemSocket i in itemSockets)
        {
            i.UpdateVisuals();
        }
    }

    public virtual void Update()
    {
    }
}

public class ReducerBehaviour : PropBehaviour, IAmMovable
{
    public ReducerBehaviour()
        : base(PropPrototypeId.Reducer) { }

    public PropHandle GetHandle()
    {
        return this.propHandle;
    }
}

public class RefreshableLootBehavior : PropBehaviour, IOwnParts
{
    public ItemSocket openSocket;
    public StackOutputSlot outputSlot;

    public InventoryItemPrototypeId itemGiven = InventoryItemPrototypeId.Component;
    public int maxAmount = 1;
    public int amountPerPull = 1;
    public int refreshTicks = 60;

    public RefreshableLootBehavior(PropPrototypeId id)
        : base(id) { }

    public override void Awake()
    {
        base.Awake();
        outputSlot.Setup(this.gameObject);
    }

    /// <summary>
    /// Sets up the optional socket on each reuse and sizes the output slot from maxAmount.
    /// </summary>
    public override void resetVisualisation()
    {
        if (openSocket != null)
        {
            openSocket.Setup(this.gameObject);
        }
        outputSlot.SetSlotMaxSize(this.maxAmount);
    }

    /// <summary>
    /// On its staggered tick, mirrors the prop's stored amount into the output slot and refreshes
    /// the optional socket.
    /// </summary>
    public override unsafe void Update()
    {
        ulong tickModBase = 12;
        if ((ulong)gameObject.GetInstanceID() % tickModBase != SystemHolder.instance.world.data.currentTick % tickModBase)
            return;
        Prop* prop = SystemHolder.instance.world.tryGet(this.propHandle, this.PropPrototypeId);
        if (prop == null)
            return;
        this.outputSlot.SetAmount(prop->data.refreshable.storedAmount);
        if (openSocket != null)
        {
            this.openSocket.UpdateVisuals();
        }
    }
}

public abstract class ResearchNodeBehaviour : PropBehaviour
{
    public BaseIndicator activeIndicator = default(BaseIndicator);

    public ResearchNodeBehaviour(PropPrototypeId propPrototypeId)
        : base(propPrototypeId) { }

    /// <summary>
    /// Does not call base.Update. On its staggered tick it refreshes visuals, then lets the
    /// subclass set the indicator, but only if an indicator is assigned.
    /// </summary>
    public override void Update()
    {
        ulong tickModBase = 12;
        if ((ulong)gameObject.GetInstanceID() % tickModBase != SystemHolder.instance.world.data.currentTick % tickModBase)
            return;

        updateVisualisation();

        if (activeIndicator != null)
        {
            UpdateActiveIndicator();
        }
    }

    /// <summary>
    /// Hook for subclasses; each shown one sets the indicator from whether its research id is
    /// unlocked.
    /// </summary>
    protected virtual void UpdateActiveIndicator() { }
}

public class ResearchNodeUnlockDisintegratorToolBehaviour : ResearchNodeBehaviour
{
    public ResearchNodeUnlockDisintegratorToolBehaviour()
        : base(PropPrototypeId.ResearchNodeUnlockDisintegratorTool) { }

    protected override unsafe void UpdateActiveIndicator()
    {
        activeIndicator.SetState(SystemHolder.instance.world.data.researchData.getUnlocked(ResearchId.DisintegrationTool));
    }
}

public class ResearchNodeUnlockLightsBehaviour : ResearchNodeBehaviour
{
    public ResearchNodeUnlockLightsBehaviour()
        : base(PropPrototypeId.ResearchNodeUnlockLights) { }

    protected override unsafe void UpdateActiveIndicator()
    {
        activeIndicator.SetState(SystemHolder.instance.world.data.researchData.getUnlocked(ResearchId.Lights));
    }
}

public class ResearchNodeUnlockMachineMovingBehaviour : ResearchNodeBehaviour
{
    public ResearchNodeUnlockMachineMovingBehaviour()
        : base(PropPrototypeId.ResearchNodeUnlockMachineMoving) { }

    protected override unsafe void UpdateActiveIndicator()
    {
        activeIndicator.SetState(SystemHolder.instance.world.data.researchData.getUnlocked(ResearchId.MachineMoving));
    }
}

public class ResearchNodeUnlockOverrideModulesBehavior : ResearchNodeBehaviour
{
    public ResearchNodeUnlockOverrideModulesBehavior()
        : base(PropPrototypeId.ResearchNodeUnlockOverrideModules) { }

    protected override unsafe void UpdateActiveIndicator()
    {
        activeIndicator.SetState(SystemHolder.instance.world.data.researchData.getUnlocked(ResearchId.OverrideModules));
    }
}

public class ResearchNodeUnlockPipesBehaviour : ResearchNodeBehaviour
{
    public ResearchNodeUnlockPipesBehaviour()
        : base(PropPrototypeId.ResearchNodeUnlockPipes) { }

    protected override unsafe void UpdateActiveIndicator()
    {
        activeIndicator.SetState(SystemHolder.instance.world.data.researchData.getUnlocked(ResearchId.Pipes));
    }
}

public class ResearchNodeUnlockPlatformsBehaviour : ResearchNodeBehaviour
{
    public ResearchNodeUnlockPlatformsBehaviour()
        : base(PropPrototypeId.ResearchNodeUnlockPlatforms) { }

    protected override unsafe void UpdateActiveIndicator()
    {
        activeIndicator.SetState(SystemHolder.instance.world.data.researchData.getUnlocked(ResearchId.Platforms));
    }
}

public class SourceFluxBehaviour : PropBehaviour
{
    public SourceFluxBehaviour()
        : base(PropPrototypeId.SourceFlux) { }
}

public class SourceMatterBehaviour : PropBehaviour
{
    public SourceMatterBehaviour()
        : base(PropPrototypeId.SourceMatter) { }
}

public class SourceMultiBehaviour : PropBehaviour, IOwnParts
{
    public ItemSocket upgrade0,
        upgrade1;

    public FluidPrototypeId fluidType = FluidPrototypeId.Spark;

    public SourceMultiBehaviour()
        : base(PropPrototypeId.SourceMulti) { }

    /// <summary>
    /// Sets up both upgrade sockets whenever the component is enabled.
    /// </summary>
    void OnEnable()
    {
        upgrade0.Setup(this.gameObject);
        upgrade1.Setup(this.gameObject);
    }

    public PropHandle GetHandle()
    {
        return this.propHandle;
    }
}

public class SourceSparkBehaviour : PropBehaviour
{
    public SourceSparkBehaviour()
        : base(PropPrototypeId.SourceSpark) { }
}

public class TeleportPadBehavior : PropBehaviour, IInteractable
{
    public int group = 0;
    public FluidPrototypeId fluidRequired = default(FluidPrototypeId);

    public Material[] groupMaterials;
    /// <summary>
    /// satisfied caches node 0's state from Update so GetVerb can answer without reading the world.
    /// matSet makes the group material apply once per reuse.
    /// </summary>
    private bool satisfied;
    private bool matSet;

    public TeleportPadBehavior()
        : base(PropPrototypeId.TeleportPad) { }

    public override void resetVisualisation()
    {
        base.resetVisualisation();
        // Clearing matSet makes the next Update repaint the pad with the new prop's group
        // material.
        matSet = false;
    }

    public string GetVerb()
    {
        if (!satisfied)
        {
            return "Cannot teleport (not connected)";
        }
        else
        {
            return "Teleport";
        }
    }

    /// <summary>
    /// Does nothing unless node 0 is satisfied. It then scans every prop slab for the first other
    /// allocated teleport pad in the same group and moves the player to its position.
    /// </summary>
    public unsafe void Interact(InteractionMode interactionMode)
    {
        Prop* prop = this.tryGetProp();
        if (prop == null)
            return;

        World world = SystemHolder.instance.world;
        Node* node = world.get(prop->getNode(0));
        if (!node->satisfied)
        {
            return;
        }

        PropHandle homeHandle = prop->getHandleToSelf();
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* potential = world.props.slabs.get(i);
            if (
                !(
                    potential->slabHeader.allocated
                    && potential->prototypeId == PropPrototypeId.TeleportPad
                    && potential->data.telepad.group == prop->data.telepad.group
                    && potential->getHandleToSelf() != homeHandle
                )
            )
            {
                continue;
            }
            SystemHolder.instance.playerObject.teleport(potential->position);
            return;
        }
        SUtil.ReleaseAssert(
            false,
            "A player interacted with a pad and no destinations were found, this should never happen"
        );
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public override unsafe void Update()
    {
        base.Update();
        Prop* prop = this.tryGetProp();
        if (prop == null)
            return;
        if (!matSet)
        {
            matSet = true;
            foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>())
            {
                // The prop's group number indexes groupMaterials directly, so every group used
                // must have a material.
                renderer.material = this.groupMaterials[prop->data.telepad.group];
            }
        }
        // Refreshed every frame, so the prompt in GetVerb lags the world by at most one frame.
        satisfied = SystemHolder.instance.world.get(prop->getNode(0))->satisfied;
    }
}

public class ToolRackBehavior : RefreshableLootBehavior
{
    public ToolRackBehavior()
        : base(PropPrototypeId.ToolRack) { }
}
