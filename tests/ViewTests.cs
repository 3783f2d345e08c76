/*
 * Plays the in-process scene through its input. Each test writes a level with the Worlds helpers,
 * starts it, sends keys and mouse input one frame at a time, and checks HUD labels, inventory
 * counts, and which prop behaviours exist. Together they cover finger-mode collecting and
 * teleporting, the disintegrator and light tools, locked modes, spawning by distance, other
 * players, power-cell sockets, doors, and a prop moved from the scene into the world.
 */
using UnityEngine;
using Xunit;
using static Worlds;
using Object = UnityEngine.Object;

public unsafe class ViewTests
{
    /// <summary>
    /// A 30-degree downward pitch, used where the target lies on the floor about 2.5 to 2.8 units
    /// ahead of a player at the origin.
    /// </summary>
    static readonly Vector3 lookDown = new Vector3(30, 0, 0);

    [Fact]
    public void fingerModeCollectsWhatTheCameraLooksAt()
    {
        // At (0, 1.45, 2) the cell is in view of the default camera, so it is highlighted and
        // labelled without the player turning.
        Scene.start(world => collectable(world, PropPrototypeId.CollectablePowerCell, InventoryItemPrototypeId.PowerCell, 0, 1.45f, 2));
        var shown = Object.FindObjectOfType<CollectablePowerCellBehavior>();
        Assert.Equal("(LMB) Collect Power Cell", Scene.label("finger-mode-left-click"));
        Assert.True(shown.GetComponent<Highlightable>().highlighted);

        Scene.frames(1, "Mouse0");
        // Two frames pass after the click before the inventory count and the despawn are checked,
        // as in the tests below.
        Scene.frames(2);
        Assert.Equal(1, Scene.count(InventoryItemPrototypeId.PowerCell));
        Assert.Null(Object.FindObjectOfType<CollectablePowerCellBehavior>());
    }

    [Fact]
    public void aReusedCollectableNamesItsOwnItem()
    {
        // A generic collectable is collected first, then a new one for a different item is added
        // at the same spot. The label must name Pipe, not the earlier item.
        Scene.start(world => collectable(world, PropPrototypeId.CollectableGeneric, InventoryItemPrototypeId.DisintegratorCharge, 0, 0, 2.5f), cameraRotation: lookDown);
        Scene.frames(1, "Mouse0");
        Scene.frames(2);
        collectable(Scene.world, PropPrototypeId.CollectableGeneric, InventoryItemPrototypeId.Pipe, 0, 0, 2.5f);
        Scene.frames(2);
        Assert.Equal("(LMB) Collect Pipe", Scene.label("finger-mode-left-click"));
    }

    [Fact]
    public void thePlayerTurnsToACellBesideHimWalksUpToItAndCollectsIt()
    {
        Scene.start(world => collectable(world, PropPrototypeId.CollectablePowerCell, InventoryItemPrototypeId.PowerCell, 6, 0, 0));
        // One frame of mouse movement turns toward the cell at x 6, then 60 frames of holding W
        // walk up to it before the click.
        Scene.frames(1, "MouseX=45 MouseY=-18");
        Scene.frames(60, "W");
        Scene.frames(1, "Mouse0");
        Scene.frames(2);
        Assert.Equal(1, Scene.count(InventoryItemPrototypeId.PowerCell));
    }

    [Fact]
    public void aTeleportPadMovesThePlayerOnlyWhileItsNodeIsSatisfied()
    {
        // Captured inside the level callback so the pad can be looked up in the live world after
        // loading.
        PropHandle home = default;
        Scene.start(world =>
        {
            home = add(world, PropPrototypeId.TeleportPad, 0, 0, 2.8f)->getHandleToSelf();
            add(world, PropPrototypeId.TeleportPad, 20, 0, 0);
        }, cameraRotation: lookDown);
        // With nothing feeding the near pad, clicking leaves the player at the origin.
        Assert.Equal("(LMB) Cannot teleport (not connected)", Scene.label("finger-mode-left-click"));
        Scene.frames(1, "Mouse0");
        Scene.frames(1);
        Assert.Equal(Vector3.zero, Scene.player.transform.position);

        // After a Spark source is piped to the near pad, the label changes and the click moves the
        // player to the other pad at (20, 0, 0).
        pipe(Scene.world, add(Scene.world, PropPrototypeId.SourceSpark, -3, 0, 0), Scene.world.get(home));
        Scene.frames(2);
        Assert.Equal("(LMB) Teleport", Scene.label("finger-mode-left-click"));
        Scene.frames(1, "Mouse0");
        Assert.Equal(new Vector3(20, 0, 0), Scene.player.transform.position);
    }

    [Fact]
    public void theDisintegratorTakesJunkOnlyWithTheItemItNeeds()
    {
        Scene.start(world =>
        {
            // The node starts with its socket filled. It is fed by Spark and Flux into a Cauldron,
            // the Cauldron plus Matter and Spark into a Nanite Press, and the press into the node.
            Prop* research = add(world, PropPrototypeId.ResearchNodeUnlockDisintegratorTool, -10, 0, -10);
            research->setUpgraded(0, true);
            Prop* cauldron = add(world, PropPrototypeId.Cauldron, -12, 0, -10);
            Prop* press = add(world, PropPrototypeId.NanitePress, -14, 0, -10);
            pipe(world, add(world, PropPrototypeId.SourceSpark, -16, 0, -10), cauldron);
            pipe(world, add(world, PropPrototypeId.SourceFlux, -18, 0, -10), cauldron);
            pipe(world, cauldron, press);
            pipe(world, add(world, PropPrototypeId.SourceMatter, -20, 0, -10), press);
            pipe(world, add(world, PropPrototypeId.SourceSpark, -22, 0, -10), press);
            pipe(world, press, research);
            Prop* junk = add(world, PropPrototypeId.JunkObject, 0, 0, 2.5f);
            // The junk needs a Power Cell and gives a Component, both stored as byte ids.
            junk->data.junk.neededItem = (byte)InventoryItemPrototypeId.PowerCell;
            junk->data.junk.givenItem = (byte)InventoryItemPrototypeId.Component;
        }, cameraRotation: lookDown);
        // Alpha2 switches to the disintegrator, and the next frame lets the unlock be checked.
        Scene.frames(1, "Alpha2");
        Scene.frames(1);
        Assert.True(Scene.world.data.researchData.getUnlocked(ResearchId.DisintegrationTool));
        Assert.Equal("Need item", Scene.label("disintegrator-mode-left-click"));
        // Without a Power Cell the click does nothing and the junk stays in the scene.
        Scene.frames(1, "Mouse0");
        Scene.frames(2);
        Assert.NotNull(Object.FindObjectOfType<JunkObjectBehavior>());

        Scene.world.data.inventory.setCount(InventoryItemPrototypeId.PowerCell, 1);
        Scene.frames(1);
        Assert.Equal("(LMB) Disintegrate", Scene.label("disintegrator-mode-left-click"));
        // With one cell in the inventory, the click uses it up, yields one Component and removes
        // the junk.
        Scene.frames(1, "Mouse0");
        Scene.frames(2);
        Assert.Equal(1, Scene.count(InventoryItemPrototypeId.Component));
        Assert.Equal(0, Scene.count(InventoryItemPrototypeId.PowerCell));
        Assert.Null(Object.FindObjectOfType<JunkObjectBehavior>());
    }

    [Fact]
    public void lightModePlacesALampOnTheFloorAndRemovesIt()
    {
        Scene.start(world =>
        {
            world.data.inventory.setCount(InventoryItemPrototypeId.LightUnit, 1);
            add(world, PropPrototypeId.ResearchNodeUnlockLights, 5, 0, 5)->setUpgraded(0, true);
        }, cameraRotation: lookDown);
        // Alpha3 selects light mode, which is allowed because the lights node starts upgraded. The
        // single LightUnit is spent on placing the lamp and returned when it is removed.
        Scene.frames(1, "Alpha3");
        Assert.Equal("(LMB) Place Light", Scene.label("light-mode-left-click"));
        Scene.frames(1, "Mouse0");
        Scene.frames(2);
        Assert.Equal(0, Scene.count(InventoryItemPrototypeId.LightUnit));
        var lamp = Object.FindObjectOfType<PlaceableLampBehavior>();
        // The lamp lands where the lookDown aim meets the floor, between 2.7 and 2.9 units ahead.
        Assert.InRange(lamp.transform.position.z, 2.7f, 2.9f);

        Assert.Equal("(RMB) Remove Lamp", Scene.label("light-mode-right-click"));
        Scene.frames(1, "Mouse1");
        Scene.frames(2);
        Assert.Equal(1, Scene.count(InventoryItemPrototypeId.LightUnit));
        Assert.Null(Object.FindObjectOfType<PlaceableLampBehavior>());
    }

    [Fact]
    public void aModeWhoseResearchIsLockedIsNotSwitchedTo()
    {
        // An empty level leaves the lights research locked, so Alpha3 keeps finger mode: its label
        // stays shown and light mode's label stays hidden.
        Scene.start(world => { });
        Scene.frames(1, "Alpha3");
        Assert.Equal("Interaction mode", Scene.label("finger-mode-label"));
        Assert.Null(Scene.label("light-mode-label"));
    }

    [Fact]
    public void propsAppearNearThePlayerAndPipesJoinTheirPoints()
    {
        Scene.start(world =>
        {
            pipe(world, add(world, PropPrototypeId.SourceSpark, 0, 0, 5), add(world, PropPrototypeId.TeleportPad, 3, 0, 5));
            // The Flux source at z 95 is too far away to be shown at start. After the player
            // teleports to z 60 it is 35 away and appears.
            add(world, PropPrototypeId.SourceFlux, 0, 0, 95);
        });
        Assert.NotNull(Object.FindObjectOfType<SourceSparkBehaviour>());
        Assert.NotNull(Object.FindObjectOfType<TeleportPadBehavior>());
        Assert.Null(Object.FindObjectOfType<SourceFluxBehaviour>());
        // Exactly one pipe body exists, for the one pipe between the two nearby props.
        Assert.Single(Object.FindObjectsOfType<PipeBody>());

        Scene.player.teleport(new Vector3(0, 0, 60));
        Scene.frames(2);
        Assert.NotNull(Object.FindObjectOfType<SourceFluxBehaviour>());
    }

    [Fact]
    public void aPropStoredTurnedANegativeAngleStaysShownWithoutBeingSpawnedAgain()
    {
        Scene.start(world => add(world, PropPrototypeId.SourceSpark, 0, 0, 5)->eulerRotation = new Vec3f(0, -90, 0));
        // AddComponent on the live object runs OnEnable once, so enables is 1. Any disable and
        // re-enable during the three frames would raise the count.
        var shown = Object.FindObjectOfType<SourceSparkBehaviour>().gameObject.AddComponent<EnableCount>();
        Scene.frames(3);
        Assert.Equal(1, shown.enables);
    }

    [Fact]
    public void anotherPlayerIsShownWhereHeStandsAndFollowsHim()
    {
        var other = new NetUid(System.Guid.NewGuid());
        // Slot 1 holds a second player, separate from the local player that Scene.start puts in
        // slot 0.
        Scene.start(world => world.data.players.set(1, new PlayerData { id = other, position = new Vec3f(4, 0, 4) }));
        Assert.Equal(new Vector3(4, 0, 4), Object.FindObjectOfType<OtherPlayerBehaviour>().transform.position);

        var moved = Scene.world.data.players.get(1);
        moved.position = new Vec3f(9, 0, 1);
        Scene.world.data.players.set(1, moved);
        Scene.frames(1);
        Assert.Equal(new Vector3(9, 0, 1), Object.FindObjectOfType<OtherPlayerBehaviour>().transform.position);

        // Replacing slot 1 with a new id must leave exactly one shown player, at the new position.
        // Setting a default PlayerData then removes it.
        Scene.world.data.players.set(1, new PlayerData { id = new NetUid(System.Guid.NewGuid()), position = new Vec3f(2, 0, 2) });
        Scene.frames(1);
        Assert.Equal(new Vector3(2, 0, 2), Assert.Single(Object.FindObjectsOfType<OtherPlayerBehaviour>()).transform.position);
        Scene.world.data.players.set(1, new PlayerData());
        Scene.frames(1);
        Assert.Null(Object.FindObjectOfType<OtherPlayerBehaviour>());
    }

    [Fact]
    public void aSocketTakesAPowerCellAndTheResearchNodesIndicatorFollows()
    {
        Scene.start(world =>
        {
            world.data.inventory.setCount(InventoryItemPrototypeId.PowerCell, 1);
            // The node is placed 3 units ahead, raised to 0.8 and turned 180 degrees; after 12
            // frames the finger-mode label offers to insert the cell.
            add(world, PropPrototypeId.ResearchNodeUnlockLights, 0, 0.8f, 3)->eulerRotation = new Vec3f(0, 180, 0);
        });
        Scene.frames(12);
        var light = Object.FindObjectOfType<ResearchNodeUnlockLightsBehaviour>().activeIndicator.GetComponent<SpriteRenderer>();
        Assert.False(light.enabled);
        Assert.Equal("(LMB) Insert Power Cell", Scene.label("finger-mode-left-click"));

        Scene.frames(1, "Mouse0");
        Scene.frames(13);
        Assert.True(Scene.world.data.researchData.getUnlocked(ResearchId.Lights));
        Assert.Equal(0, Scene.count(InventoryItemPrototypeId.PowerCell));
        // The same SpriteRenderer read before the click becomes enabled once the research unlocks.
        Assert.True(light.enabled);
    }

    [Fact]
    public void aDoorAndItsNodeIndicatorFollowTheNode()
    {
        PropHandle door = default;
        Scene.start(world => door = add(world, PropPrototypeId.DoorSingle, 0, 0, 6)->getHandleToSelf());
        var shown = Object.FindObjectOfType<DoorSingleBehaviour>();
        var leaf = shown.doorAnimIndicator.transform;
        var nodeLight = shown.nodeBodies[0].activeIndicator.GetComponent<SpriteRenderer>();
        // The door starts closed, with a leaf angle of 0 and its node light off.
        Assert.Equal(0, leaf.localEulerAngles.y, 0.01);
        Assert.False(nodeLight.enabled);

        Prop* spark = add(Scene.world, PropPrototypeId.SourceSpark, 3, 0, 6);
        pipe(Scene.world, spark, Scene.world.get(door));
        Scene.frames(2);
        // Powering the door's node from the Spark source turns the leaf to 90 degrees and lights
        // the node indicator.
        Assert.Equal(90, leaf.localEulerAngles.y, 0.01);
        Assert.True(nodeLight.enabled);

        // getNode(0) returns a handle that is resolved through the world. Disconnecting that
        // node's first connection point cuts the pipe, and the leaf returns to 0.
        NodeLogic.disconnect(Scene.world, Scene.world.get(spark->getNode(0))->getConnectionPoint(0));
        Scene.frames(2);
        Assert.Equal(0, leaf.localEulerAngles.y, 0.01);
    }

    [Fact]
    public void aPropPlacedInTheSceneMovesIntoTheWorldWithItsSettings()
    {
        // With level null no save is loaded, so the world is filled from the rack placed in the
        // scene before buildScene, carrying the values set on it.
        Scene.start(null, scenery: () =>
        {
            var rack = Object.Instantiate(Resources.Load<ToolRackBehavior>("PropPrefabs/ToolRack"));
            rack.transform.position = new Vector3(0, 0, 4);
            rack.maxAmount = 2;
            rack.refreshTicks = 5;
            rack.amountPerPull = 3;
        });
        // Slab 0 is the rack, the only prop, now stored at its scene position.
        Prop* moved = Scene.world.props.slabs.get(0);
        Assert.Equal(PropPrototypeId.ToolRack, moved->prototypeId);
        Assert.True(moved->position == new Vec3f(0, 0, 4));
        Assert.Single(Object.FindObjectsOfType<ToolRackBehavior>());

        Scene.frames(12);
        // The collect action is queued directly into the input manager rather than sent by a
        // click. With amountPerPull set to 3, it yields three Components.
        SystemHolder.instance.inputActionManager.add(new CollectItemsData { prop = new PropNetworkIdentifier(moved) });
        Scene.frames(1);
        Assert.Equal(3, Scene.count(InventoryItemPrototypeId.Component));
    }
}
