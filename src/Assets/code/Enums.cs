/// <summary>
/// Byte-sized ids and kinds for props, inventory items, fluids, research and connection points, and
/// a prototype pairing a connection kind with a fixed fluid.
/// </summary>
public enum PropPrototypeId : byte
{
    /// <summary>
    /// The names after None count up implicitly (Platform is 18), so adding a name anywhere but the
    /// end renumbers every later one.
    /// </summary>
    None = 0,
    IntermediatePipeSphere,
    Congealer,
    Loom,
    BioVat,
    Cauldron,
    Reducer,
    NanitePress,
    SourceSpark,
    SourceFlux,
    SourceMatter,
    TeleportPad,
    DoorSingle,
    DoorDouble,
    DoorDoubleTwinInput,
    DoorGarage,
    EndGoalSink,
    PipePassThrough,
    Platform,
    PipeMaker,
    MachineMaker,
    ToolRack,
    CanisterRack,
    OverheadLocker,
    OxyRack,
    LootablePanel,
    DoorSingleItem,
    DoorGarageItem,
    DoorMaint,
    BoxCrate,
    Locker,
    DoorHatch,
    SourceMulti,
    CollectableGreenSlate,
    CollectablePowerCell,
    CollectableGeneric,
    CollectableOverrideModule,
    CollectableHackSpike,
    CollectableComponent,
    CollectableStruct,
    CollectablePlasmaCell,
    JunkObject,
    PlaceableLamp,
    ResearchNodeUnlockDisintegratorTool,
    ResearchNodeUnlockPlatforms,
    ResearchNodeUnlockOverrideModules,
    ResearchNodeUnlockPipes,
    ResearchNodeUnlockLights,
    ResearchNodeUnlockMachineMoving,
}

// Inventory keeps 19 counts; LightUnit is 16 (a lamp gives one back, placing a light costs one)
public enum InventoryItemPrototypeId : byte
{
    /// <summary>
    /// Inventory uses each value directly as its slot in _count, so the numbers must stay fixed and
    /// below that count; None = 0 has a slot too.
    /// </summary>
    None = 0,
    Pipe = 1,
    Platform = 2,
    Congealer = 3,
    Loom = 4,
    BioVat = 5,
    Cauldron = 6,
    Reducer = 7,
    NanitePress = 8,
    PipeMaker = 9,
    GreenSlate = 10,
    OverrideModule = 11,
    HackSpike = 12,
    PowerCell = 13,
    CapacityBottle = 14,
    DisintegratorCharge = 15,
    LightUnit = 16,
    PlasmaCell = 17,
    Component = 18,
}

public enum InventoryItemCategory : byte
{
    Building,
    SpecialBuilding,
    UpgradeSlate,
}

public enum FluidPrototypeId : byte
{
    None = 0,
    Aether,
    Drift,
    Echo,
    Flux,
    Glimmer,
    Neurogel,
    Spark,
    Void,
    Matter,
    Sludge,
    Chunks,
    Gel,
    Filament,
    Nanites,
    Endo,
    Exo,
}

/// <summary>
/// ResearchData passes each value as the bit index to Bit.get and Bit.set on its single int.
/// </summary>
public enum ResearchId : byte
{
    Base,
    Pipes,
    Lights,
    Platforms,
    MachineMoving,
    DisintegrationTool,
    OverrideModules,
    PowerCellManufacture,

    // other names of the same research
    BasePlatforms = Platforms,
    MachinesMoving = MachineMoving,
    DestructionTool = DisintegrationTool,
}

public enum ConnectionPointType : byte
{
    Input,
    Output,
    IntermediateConnection,
    BucketInput,
    BucketOutput,
}

public struct ConnectionPointPrototype
{
    public ConnectionPointType connectionType;
    public FluidPrototypeId staticItemType;
}
