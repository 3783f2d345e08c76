using System.IO;
using Xunit;
using static Worlds;

public unsafe class ActionTests
{
    static int count(World world, InventoryItemPrototypeId id) => world.data.inventory.getCount(id);

    [Fact]
    public void collectingAddsStackModTimesAmountOnce()
    {
        var world = empty();
        Prop* pipes = add(world, PropPrototypeId.CollectableGeneric);
        pipes->data.collectable.givenItem = (byte)InventoryItemPrototypeId.Pipe;
        pipes->data.collectable.amount = 2;
        var action = new CollectCollectableData { prop = new PropNetworkIdentifier(pipes) };

        act(world, action);
        Assert.Equal(10, count(world, InventoryItemPrototypeId.Pipe));
        act(world, action);
        Assert.Equal(10, count(world, InventoryItemPrototypeId.Pipe));
        Assert.Equal(0, world.props.slabs.size - countFree(world));
    }

    static int countFree(World world)
    {
        int free = 0;
        for (int i = 0; i < world.props.slabs.size; i++)
            if (!world.props.slabs.get(i)->slabHeader.allocated) free++;
        return free;
    }

    [Fact]
    public void junkThatNeedsAnItemIsRefusedWithoutItAndALampGivesBackItsLightUnit()
    {
        var world = empty();
        Prop* junk = add(world, PropPrototypeId.JunkObject);
        junk->data.junk.neededItem = (byte)InventoryItemPrototypeId.HackSpike;
        junk->data.junk.givenItem = (byte)InventoryItemPrototypeId.PowerCell;
        var handle = junk->getHandleToSelf();

        act(world, new DisintegrateData { prop = new PropNetworkIdentifier(junk) });
        Assert.True(world.tryGet(handle) != null);
        Assert.Equal(0, count(world, InventoryItemPrototypeId.PowerCell));

        world.data.inventory.setCount(InventoryItemPrototypeId.HackSpike, 1);
        act(world, new DisintegrateData { prop = new PropNetworkIdentifier(junk) });
        Assert.True(world.tryGet(handle) == null);
        Assert.Equal(0, count(world, InventoryItemPrototypeId.HackSpike));
        Assert.Equal(1, count(world, InventoryItemPrototypeId.PowerCell));

        Prop* lamp = add(world, PropPrototypeId.PlaceableLamp);
        act(world, new DisintegrateData { prop = new PropNetworkIdentifier(lamp) });
        Assert.Equal(1, count(world, InventoryItemPrototypeId.LightUnit));
    }

    [Fact]
    public void placingALightTakesALightUnitAndNothingHappensWithoutOne()
    {
        var world = empty();
        world.data.inventory.setCount(InventoryItemPrototypeId.LightUnit, 1);
        var place = new PlacePropWithCostData { propPrototypeId = PropPrototypeId.PlaceableLamp, position = new Vec3f(1, 0, 2), cost = (byte)InventoryItemPrototypeId.LightUnit };

        act(world, place);
        act(world, place);
        Assert.Equal(0, count(world, InventoryItemPrototypeId.LightUnit));
        Assert.Equal(1, world.props.slabs.size - countFree(world));
        Prop* lamp = world.props.slabs.get(0);
        Assert.Equal(PropPrototypeId.PlaceableLamp, lamp->prototypeId);
        Assert.True(lamp->position == new Vec3f(1, 0, 2));
    }

    [Fact]
    public void aPowerCellInAResearchNodeUnlocksItsResearchOnceItsInputsAreSatisfied()
    {
        var world = empty();
        world.data.inventory.setCount(InventoryItemPrototypeId.PowerCell, 2);
        Prop* lights = add(world, PropPrototypeId.ResearchNodeUnlockLights);
        Prop* moving = add(world, PropPrototypeId.ResearchNodeUnlockMachineMoving);

        act(world, new SetUpgradeSlotData { prop = new PropNetworkIdentifier(lights), index = 0, upgraded = true });
        act(world, new SetUpgradeSlotData { prop = new PropNetworkIdentifier(moving), index = 0, upgraded = true });
        ticks(world, 1);
        Assert.True(lights->getUpgraded(0));
        Assert.True(world.data.researchData.getUnlocked(ResearchId.Lights));
        Assert.False(world.data.researchData.getUnlocked(ResearchId.MachineMoving));

        pipe(world, add(world, PropPrototypeId.SourceFlux), moving);
        pipe(world, add(world, PropPrototypeId.SourceSpark), moving);
        ticks(world, 1);
        Assert.True(world.data.researchData.getUnlocked(ResearchId.MachineMoving));

        act(world, new SetUpgradeSlotData { prop = new PropNetworkIdentifier(lights), index = 0, upgraded = false });
        ticks(world, 1);
        Assert.Equal(1, count(world, InventoryItemPrototypeId.PowerCell));
        Assert.False(world.data.researchData.getUnlocked(ResearchId.Lights));
    }

    [Fact]
    public void aToolRackRefillsAfterItsTicksAndGivesAmountPerPullForEachStoredItem()
    {
        var world = empty();
        Prop* rack = add(world, PropPrototypeId.ToolRack);
        rack->data.refreshable.maxAmount = 2;
        rack->data.refreshable.refreshTicks = 10;
        rack->data.refreshable.givenItem = (byte)InventoryItemPrototypeId.Component;
        rack->data.refreshable.amountPerPull = 3;
        var collect = new CollectItemsData { prop = new PropNetworkIdentifier(rack) };

        act(world, collect);
        Assert.Equal(0, count(world, InventoryItemPrototypeId.Component));
        ticks(world, 25);
        Assert.Equal(2, rack->data.refreshable.storedAmount);
        act(world, collect);
        act(world, collect);
        act(world, collect);
        Assert.Equal(6, count(world, InventoryItemPrototypeId.Component));
    }

    [Fact]
    public void aPipeMakerMakesItsRecipeOnceItsResearchIsUnlocked()
    {
        var world = empty();
        ticks(world, 1);
        world.data.inventory.setCount(InventoryItemPrototypeId.Component, 12);
        world.data.inventory.setCount(InventoryItemPrototypeId.PowerCell, 1);
        Prop* maker = add(world, PropPrototypeId.PipeMaker);
        pipe(world, add(world, PropPrototypeId.SourceSpark), maker);
        pipe(world, add(world, PropPrototypeId.SourceMatter), maker);
        var id = new PropNetworkIdentifier(maker);

        act(world, new InsertInputData { prop = id });
        act(world, new SetRecipeData { prop = id, recipe = InventoryItemPrototypeId.Pipe });
        ticks(world, 1);
        Assert.Equal(InventoryItemPrototypeId.None, maker->data.itemMaker.recipe);

        Prop* research = add(world, PropPrototypeId.ResearchNodeUnlockPipes);
        act(world, new SetUpgradeSlotData { prop = new PropNetworkIdentifier(research), index = 0, upgraded = true });
        ticks(world, 1);
        act(world, new SetRecipeData { prop = id, recipe = InventoryItemPrototypeId.Pipe });
        act(world, new InsertInputData { prop = id });
        Assert.Equal(10, maker->data.itemMaker.inputCount);
        Assert.Equal(2, count(world, InventoryItemPrototypeId.Component));

        ticks(world, 2 * 180 + 2);
        act(world, new CollectItemsData { prop = id });
        Assert.Equal(10, count(world, InventoryItemPrototypeId.Pipe));
        Assert.Equal(8, maker->data.itemMaker.inputCount);
    }

    [Fact]
    public void aMachineMakerMakesItsMachineWhereItStandsAndWaitsWhileItStaysThere()
    {
        var world = empty();
        ticks(world, 1);
        world.data.inventory.setCount(InventoryItemPrototypeId.Component, 10);
        Prop* maker = add(world, PropPrototypeId.MachineMaker, 5, 0, 5);
        pipe(world, add(world, PropPrototypeId.SourceSpark), maker);
        var id = new PropNetworkIdentifier(maker);
        act(world, new SetRecipeData { prop = id, recipe = InventoryItemPrototypeId.Congealer });
        act(world, new InsertInputData { prop = id });

        ticks(world, 602);
        Prop* made = world.tryGet(maker->data.machineMaker.lastMachineCreated);
        Assert.True(made != null);
        Assert.Equal(PropPrototypeId.Congealer, made->prototypeId);
        Assert.True(made->position == maker->position);
        Assert.Equal(0, maker->data.machineMaker.inputCount);

        maker->data.machineMaker.inputCount = 10;
        ticks(world, 700);
        Assert.Equal(10, maker->data.machineMaker.inputCount);
    }

    [Fact]
    public void savingAndLoadingBringsTheWorldBack()
    {
        var world = empty();
        Prop* sink = add(world, PropPrototypeId.ResearchNodeUnlockMachineMoving, 1, 2, 3);
        pipe(world, add(world, PropPrototypeId.SourceFlux), sink);
        world.data.inventory.setCount(InventoryItemPrototypeId.Pipe, 7);
        ticks(world, 5);

        var loaded = new World();
        loaded.load(world.save());
        Assert.Equal(5ul, loaded.data.currentTick);
        Assert.Equal(7, loaded.data.inventory.getCount(InventoryItemPrototypeId.Pipe));
        Prop* copy = loaded.get(sink->getHandleToSelf());
        Assert.True(copy->position == new Vec3f(1, 2, 3));
        ConnectionPoint* flux = loaded.get(loaded.get(copy->getNode(0))->getConnectionPoint(0));
        Assert.True(loaded.tryGet(flux->connectedTo) != null);
        Assert.Equal(world.save(), loaded.save());
    }
}
