/*
 * Fills an empty world with 600 props cycling through three prototypes, then walks every slab slot
 * and checks that the allocated ones carry the expected prototype and x position, totalling
 * exactly 600.
 */
using Xunit;
using static Worlds;

public unsafe class WorldTests
{
    [Fact]
    public void aWorldGrownPastItsSlabsHoldsExactlyThePropsItMade()
    {
        var ids = new[] { PropPrototypeId.CollectableComponent, PropPrototypeId.ResearchNodeUnlockLights, PropPrototypeId.PlaceableLamp };
        var world = empty();
        for (int i = 0; i < 600; i++)
            add(world, ids[i % 3], i);

        int allocated = 0;
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            // Unallocated slots are skipped, and the allocated ones must come in creation order,
            // because each prop's x was set to its creation index.
            if (!prop->slabHeader.allocated) continue;
            Assert.Equal(ids[allocated % 3], prop->prototypeId);
            Assert.Equal(allocated++, prop->position.x);
        }
        Assert.Equal(600, allocated);
    }
}
