/*
 * Drives platform mode through the in-process scene. Each level unlocks the Platforms research,
 * sets the Platform item count, and switches mode with Alpha4; after that, the camera's pitch
 * decides where the left click aims. The tests read the HUD prompts and count Platform props by
 * scanning every slab. They check how placed platforms link to their neighbours, when placement is
 * refused, and how deletion unlinks neighbours.
 */
using UnityEngine;
using Xunit;
using static Worlds;
using Object = UnityEngine.Object;

public unsafe class PlatformTests
{
    // a level whose Platforms research is unlocked (its node holds a Power Cell and gets Matter and Exo)
    static void platformsUnlocked(World world)
    {
        Prop* research = add(world, PropPrototypeId.ResearchNodeUnlockPlatforms, -10, 0, -10);
        research->setUpgraded(0, true);
        Prop* cauldron = add(world, PropPrototypeId.Cauldron, -12, 0, -10);
        pipe(world, add(world, PropPrototypeId.SourceSpark, -14, 0, -10), cauldron);
        pipe(world, add(world, PropPrototypeId.SourceFlux, -16, 0, -10), cauldron);
        pipe(world, cauldron, research);
        pipe(world, add(world, PropPrototypeId.SourceMatter, -18, 0, -10), research);
    }

    /// <summary>
    /// items sets the Platform count after the level is built. more runs last so it can overwrite
    /// that count, which is what deletingAPlatformUnlinksItsNeighbours does.
    /// </summary>
    static void startInPlatformMode(int items, System.Action<World> more = null)
    {
        Scene.start(world =>
        {
            platformsUnlocked(world);
            world.data.inventory.setCount(InventoryItemPrototypeId.Platform, items);
            more?.Invoke(world);
        });
        // Pressed only after Scene.start has loaded the level and run its own frames.
        Scene.frames(1, "Alpha4");
    }

    /// <summary>
    /// Only the camera's pitch is set. A larger positive pitch looks further down, so it aims
    /// nearer the player: 30 aims nearer than 10, and 3 aims far enough to make a segment too long.
    /// </summary>
    static void look(float pitch) => Scene.player.characterCamera.rotation = Quaternion.Euler(pitch, 0, 0);

    static string leftPrompt() => Scene.label("platform-mode-left-click");

    /// <summary>
    /// Gathers every allocated Platform prop into a buffer sized to the whole slab table, then
    /// copies the first count entries into an exact-size array, because pointer types cannot be
    /// used as List elements. Returns an empty array when there are none.
    /// </summary>
    static Prop*[] platforms()
    {
        var found = new Prop*[Scene.world.props.slabs.size];
        int count = 0;
        for (int i = 0; i < found.Length; i++)
        {
            Prop* prop = Scene.world.props.slabs.get(i);
            if (prop->slabHeader.allocated && prop->prototypeId == PropPrototypeId.Platform) found[count++] = prop;
        }
        var result = new Prop*[count];
        for (int i = 0; i < count; i++) result[i] = found[i];
        return result;
    }

    [Fact]
    public void placingLinksTheNewPlatformToTheFirstAndStartsTheNextSegment()
    {
        startInPlatformMode(5);
        look(30);
        Scene.frames(1);
        // Before the first click the prompt offers to start a platform. After that click, aiming
        // further out at pitch 10 offers to place the segment's end.
        Assert.Equal("LMB: start platform", leftPrompt());
        Scene.frames(1, "Mouse0");
        look(10);
        Scene.frames(1);
        Assert.Equal("LMB: place platform", leftPrompt());
        Scene.frames(1, "Mouse0");
        // Two idle frames let the placement reach the world before the platforms are counted.
        Scene.frames(2);

        var placed = platforms();
        Assert.Equal(2, placed.Length);
        // Placing two platforms from five items leaves three.
        Assert.Equal(3, Scene.count(InventoryItemPrototypeId.Platform));
        // The first point was aimed with the steeper pitch, nearer the player, so the platform
        // with the smaller z is taken to be the first.
        Prop* first = placed[0]->position.z < placed[1]->position.z ? placed[0] : placed[1];
        Prop* second = first == placed[0] ? placed[1] : placed[0];
        Assert.True(first->data.platform.next == second->getHandleToSelf() && second->data.platform.previous == first->getHandleToSelf());
        Assert.True(first->data.platform.grounded && second->data.platform.grounded);
        Assert.Contains(Object.FindObjectsOfType<PlatformBehaviour>(), platform => platform.strip.activeSelf);

        // A third click at pitch 5 continues from the last point and adds a third platform.
        look(5);
        Scene.frames(1, "Mouse0");
        Scene.frames(2);
        Assert.Equal(3, platforms().Length);
    }

    [Fact]
    public void longAndSecondFloatingSegmentsAreRefusedAndNothingIsPlacedWithoutItems()
    {
        startInPlatformMode(5);
        look(30);
        Scene.frames(1, "Mouse0");
        look(3);
        Scene.frames(1);
        // From the start made at pitch 30, aiming at pitch 3 would make the segment exceed the
        // length limit, so the click that follows is refused.
        Assert.Equal("Segment too long", leftPrompt());
        Scene.frames(1, "Mouse0");

        // After these scroll-downs, an upward aim at pitch -10 still places a segment, giving two
        // platforms. The further segment aimed at pitch -20 is refused because it would not be
        // grounded.
        for (int i = 0; i < 22; i++)
            Scene.frames(1, "ScrollDown");
        look(-10);
        Scene.frames(1, "Mouse0");
        Scene.frames(2);
        Assert.Equal(2, platforms().Length);
        look(-20);
        Scene.frames(1);
        Assert.Equal("Next segment must be grounded", leftPrompt());
        Assert.Equal("RMB: cancel platform", Scene.label("platform-mode-right-click"));
        Scene.frames(1, "Mouse0");
        // Mouse1 cancels the pending segment. The right-click prompt then hides, so label returns
        // null, and no platform is added.
        Scene.frames(1, "Mouse1");
        Scene.frames(2);
        Assert.Null(Scene.label("platform-mode-right-click"));
        Assert.Equal(2, platforms().Length);

        // Restarting with zero items: the same two clicks that placed two platforms earlier now
        // place none.
        startInPlatformMode(0);
        look(30);
        Scene.frames(1, "Mouse0");
        look(10);
        Scene.frames(1, "Mouse0");
        Scene.frames(2);
        Assert.Empty(platforms());
    }

    [Fact]
    public void deletingAPlatformUnlinksItsNeighbours()
    {
        // Builds a straight chain at z 2.77, 8 and 14 with tryPlace, using three items. The count
        // is then zeroed so the test only exercises deletion.
        startInPlatformMode(0, world =>
        {
            world.data.inventory.setCount(InventoryItemPrototypeId.Platform, 3);
            var a = new PlatformPointNetworkIdentifier(new Vec3f(0, 0.1f, 2.77f), true);
            var b = new PlatformPointNetworkIdentifier(new Vec3f(0, 0.1f, 8), true);
            var c = new PlatformPointNetworkIdentifier(new Vec3f(0, 0.1f, 14), true);
            PlatformLogic.tryPlace(world, a, b);
            PlatformLogic.tryPlace(world, b, c);
            world.data.inventory.setCount(InventoryItemPrototypeId.Platform, 0);
        });
        // Pitch 30 aims at the nearest platform, the one at z 2.77, which the right click then
        // deletes.
        look(30);
        Scene.frames(1);
        Assert.Equal("RMB: delete platform", Scene.label("platform-mode-right-click"));
        Scene.frames(1, "Mouse1");
        Scene.frames(2);

        var left = platforms();
        Assert.Equal(2, left.Length);
        // The platform left at z 8 has lost its link back to the deleted one but keeps its link
        // forward to z 14.
        Prop* middle = left[0]->position.z == 8 ? left[0] : left[1];
        Assert.True(Scene.world.tryGet(middle->data.platform.previous, PropPrototypeId.Platform) == null);
        Assert.True(Scene.world.tryGet(middle->data.platform.next, PropPrototypeId.Platform) != null);
    }
}
