/*
 * Builds the table of prop prototypes, one per PropPrototypeId, describing each prop's placing
 * item, display name, nodes with their ordered connection points, and upgrade slots grouped into
 * slot groups. Each entry is written through a fluent Builder: node() and upgrade() open child
 * builders whose build() returns the parent, and the outer build() finishes the prototype.
 * Finishing links the item back to the prop and checks the prop's prefab under
 * Resources/PropPrefabs against the description, throwing on any mismatch. The constructor then
 * stores each prototype at its id's byte value and throws on duplicates or on defined nonzero ids
 * left without one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PropPrototypes
{
    /// <summary>
    /// Set by SystemInit.init; the constructor reads InventoryItemPrototypes.instance, so that
    /// table must exist first.
    /// </summary>
    public static PropPrototypes instance;

    public PropPrototype[] prototypes { get; private set; }

    /// <summary>
    /// Indexes by the id's byte value, the same slot the constructor stores each prototype in.
    /// </summary>
    public PropPrototype this[PropPrototypeId id] => prototypes[(byte) id];

    public PropPrototypes()
    {
        // Order in this list doesn't matter, since each prototype is placed by id below, but order
        // within an entry does: Congealer gets one node whose points are Input Endo, Input Sludge
        // and Output Chunks at indices 0, 1 and 2, and its prefab's first NodeBody must list
        // connection point bodies with those types in that order. Each node() or upgrade() needs
        // its own build() to return to the Builder, and the last build() yields the PropPrototype.
        var all = new PropPrototype[]
        {
            new Builder(PropPrototypeId.IntermediatePipeSphere)
                .node()
                .point(ConnectionPointType.IntermediateConnection, FluidPrototypeId.None)
                .point(ConnectionPointType.IntermediateConnection, FluidPrototypeId.None)
                .build()
                .build(),
            new Builder(PropPrototypeId.Congealer)
                .item(InventoryItemPrototypeId.Congealer)
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Endo)
                .point(ConnectionPointType.Input, FluidPrototypeId.Sludge)
                .point(ConnectionPointType.Output, FluidPrototypeId.Chunks)
                .build()
                .build(),
            new Builder(PropPrototypeId.Loom)
                .item(InventoryItemPrototypeId.Loom)
                .node()
                .point(ConnectionPointType.Output, FluidPrototypeId.Filament)
                .point(ConnectionPointType.Input, FluidPrototypeId.Chunks)
                .point(ConnectionPointType.Input, FluidPrototypeId.Flux)
                .build()
                .build(),
            new Builder(PropPrototypeId.BioVat)
                .item(InventoryItemPrototypeId.BioVat)
                .node()
                .point(ConnectionPointType.Output, FluidPrototypeId.Sludge)
                .point(ConnectionPointType.Input, FluidPrototypeId.Matter)
                .point(ConnectionPointType.Output, FluidPrototypeId.Spark)
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .build()
                .build(),
            new Builder(PropPrototypeId.Cauldron)
                .item(InventoryItemPrototypeId.Cauldron)
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .point(ConnectionPointType.Input, FluidPrototypeId.Flux)
                .point(ConnectionPointType.Output, FluidPrototypeId.Endo)
                .point(ConnectionPointType.Output, FluidPrototypeId.Exo)
                .build()
                .build(),
            new Builder(PropPrototypeId.Reducer)
                .item(InventoryItemPrototypeId.Reducer)
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Exo)
                .point(ConnectionPointType.Input, FluidPrototypeId.Sludge)
                .point(ConnectionPointType.Output, FluidPrototypeId.Gel)
                .build()
                .build(),
            new Builder(PropPrototypeId.NanitePress)
                .item(InventoryItemPrototypeId.NanitePress)
                .name("Nanite Press")
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Matter)
                .point(ConnectionPointType.Input, FluidPrototypeId.Exo)
                .point(ConnectionPointType.Output, FluidPrototypeId.Nanites)
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .point(ConnectionPointType.Output, FluidPrototypeId.Spark)
                .build()
                .build(),
            new Builder(PropPrototypeId.SourceSpark)
                .node()
                .point(ConnectionPointType.Output, FluidPrototypeId.Spark)
                .build()
                .build(),
            new Builder(PropPrototypeId.SourceFlux)
                .node()
                .point(ConnectionPointType.Output, FluidPrototypeId.Flux)
                .build()
                .build(),
            new Builder(PropPrototypeId.SourceMatter)
                .node()
                .point(ConnectionPointType.Output, FluidPrototypeId.Matter)
                .build()
                .build(),
            new Builder(PropPrototypeId.TeleportPad)
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .build()
                .build(),
            new Builder(PropPrototypeId.DoorSingle)
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .build()
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .build()
                .build(),
            new Builder(PropPrototypeId.DoorDouble)
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .build()
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .build()
                .build(),
            new Builder(PropPrototypeId.DoorDoubleTwinInput)
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .build()
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .build()
                .build(),
            new Builder(PropPrototypeId.DoorGarage)
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .build()
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .build()
                .build(),
            new Builder(PropPrototypeId.EndGoalSink)
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Nanites)
                .point(ConnectionPointType.Input, FluidPrototypeId.Nanites)
                .build()
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Filament)
                .point(ConnectionPointType.Input, FluidPrototypeId.Gel)
                .build()
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Endo)
                .build()
                .build(),
            new Builder(PropPrototypeId.PipePassThrough)
                .node()
                .point(ConnectionPointType.IntermediateConnection, FluidPrototypeId.None)
                .point(ConnectionPointType.IntermediateConnection, FluidPrototypeId.None)
                .build()
                .node()
                .point(ConnectionPointType.IntermediateConnection, FluidPrototypeId.None)
                .point(ConnectionPointType.IntermediateConnection, FluidPrototypeId.None)
                .build()
                .build(),
            new Builder(PropPrototypeId.Platform).build(),
            new Builder(PropPrototypeId.PipeMaker)
                .item(InventoryItemPrototypeId.PipeMaker)
                .name("Pipe Maker")
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .point(ConnectionPointType.Input, FluidPrototypeId.Matter)
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell)
                .slot(InventoryItemPrototypeId.PlasmaCell)
                .build()
                .build(),
            new Builder(PropPrototypeId.MachineMaker)
                .name("Machine Maker")
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .build()
                .build(),
            new Builder(PropPrototypeId.ToolRack).build(),
            new Builder(PropPrototypeId.CanisterRack).build(),
            new Builder(PropPrototypeId.OverheadLocker)
                .upgrade()
                .slot(InventoryItemPrototypeId.None)
                .build()
                .build(),
            new Builder(PropPrototypeId.OxyRack).build(),
            new Builder(PropPrototypeId.LootablePanel)
                .upgrade()
                .slot(InventoryItemPrototypeId.None)
                .build()
                .build(),
            new Builder(PropPrototypeId.DoorSingleItem)
                .upgrade()
                .slot(InventoryItemPrototypeId.HackSpike)
                .build()
                .build(),
            new Builder(PropPrototypeId.DoorGarageItem)
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell)
                .build()
                .build(),
            new Builder(PropPrototypeId.DoorMaint)
                .upgrade()
                .slot(InventoryItemPrototypeId.OverrideModule)
                .build()
                .build(),
            new Builder(PropPrototypeId.BoxCrate)
                .upgrade()
                .slot(InventoryItemPrototypeId.None)
                .build()
                .build(),
            new Builder(PropPrototypeId.Locker)
                .upgrade()
                .slot(InventoryItemPrototypeId.None)
                .build()
                .build(),
            new Builder(PropPrototypeId.DoorHatch)
                .upgrade()
                .slot(InventoryItemPrototypeId.HackSpike)
                .build()
                .build(),
            new Builder(PropPrototypeId.SourceMulti)
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell)
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell)
                .build()
                .node()
                .point(ConnectionPointType.Output, FluidPrototypeId.Spark)
                .point(ConnectionPointType.Output, FluidPrototypeId.Spark)
                .point(ConnectionPointType.Output, FluidPrototypeId.Spark)
                .build()
                .build(),
            new Builder(PropPrototypeId.CollectableGreenSlate).build(),
            new Builder(PropPrototypeId.CollectablePowerCell).build(),
            new Builder(PropPrototypeId.CollectableGeneric).build(),
            new Builder(PropPrototypeId.CollectableOverrideModule).build(),
            new Builder(PropPrototypeId.CollectableHackSpike).build(),
            new Builder(PropPrototypeId.CollectableComponent).build(),
            new Builder(PropPrototypeId.CollectableStruct).build(),
            new Builder(PropPrototypeId.CollectablePlasmaCell).build(),
            new Builder(PropPrototypeId.JunkObject).build(),
            new Builder(PropPrototypeId.PlaceableLamp)
                .item(InventoryItemPrototypeId.LightUnit)
                .build(),
            new Builder(PropPrototypeId.ResearchNodeUnlockDisintegratorTool)
                .name("Research Node: Unlock Disintegrator")
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell)
                .build()
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Nanites)
                .build()
                .build(),
            new Builder(PropPrototypeId.ResearchNodeUnlockPlatforms)
                .name("Research Node: Unlock Platforms")
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell)
                .build()
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Matter)
                .point(ConnectionPointType.Input, FluidPrototypeId.Exo)
                .build()
                .build(),
            new Builder(PropPrototypeId.ResearchNodeUnlockOverrideModules)
                .name("Research Node: Unlock Override Modules")
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell)
                .build()
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Sludge)
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .point(ConnectionPointType.Input, FluidPrototypeId.Endo)
                .build()
                .build(),
            new Builder(PropPrototypeId.ResearchNodeUnlockPipes)
                .name("Research Node: Unlock Pipes")
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell)
                .build()
                .build(),
            new Builder(PropPrototypeId.ResearchNodeUnlockLights)
                .name("Research Node: Unlock Lights")
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell)
                .build()
                .build(),
            new Builder(PropPrototypeId.ResearchNodeUnlockMachineMoving)
                .name("Research Node: Unlock Moving Machines")
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell)
                .build()
                .node()
                .point(ConnectionPointType.Input, FluidPrototypeId.Flux)
                .point(ConnectionPointType.Input, FluidPrototypeId.Spark)
                .build()
                .build(),
        };

        // Largest id value as a byte; the array gets maxId + 1 entries so every id indexes it
        // directly, e.g. a largest id of 50 gives 51 slots, 0 through 50.
        var maxId = Enum.GetValues(typeof(PropPrototypeId))
            .Cast<PropPrototypeId>()
            .Select(x => (int) (byte) x)
            .Max();

        prototypes = new PropPrototype[maxId + 1];
        // Each prototype goes in the slot numbered by its id's byte value.
        foreach (var prototype in all)
        {
            // Two entries built for the same id throw here rather than one replacing the other.
            SUtil.ReleaseAssert(prototypes[(byte) prototype.id] == null, "");
            prototypes[(byte) prototype.id] = prototype;
        }

        // every defined id except the zero value must have a prototype
        for (byte id = 0; id <= maxId; id++)
        {
            if (Enum.IsDefined(typeof(PropPrototypeId), id) && id != 0)
            {
                // A defined id with no entry in the list above throws at startup; numbers the enum
                // doesn't define stay null.
                SUtil.ReleaseAssert(prototypes[id] != null, "");
            }
        }
    }

    /// <summary>
    /// Accumulates one PropPrototype; child builders write into its prototype field and hand
    /// control back to it.
    /// </summary>
    private class Builder
    {
        /// <summary>
        /// Number of upgrade groups closed so far: slots added while a group is open get this
        /// number, and closing the group increments it. SourceMulti's two single-slot groups give
        /// its two PowerCell slots groups 0 and 1, while PipeMaker's one group gives PowerCell and
        /// PlasmaCell both group 0.
        /// </summary>
        public int nextSlateGroup;
        public PropPrototype prototype = new PropPrototype();

        public Builder(PropPrototypeId id)
        {
            prototype.id = id;
            // None means no item places this prop; build() then skips the item link and names the
            // prop after its id.
            prototype.itemId = InventoryItemPrototypeId.None;
        }

        public Builder item(InventoryItemPrototypeId itemId)
        {
            prototype.itemId = itemId;
            return this;
        }

        public Builder name(string name)
        {
            // A name set here is kept by build(); without one, build() derives it.
            prototype.name = name;
            return this;
        }

        /// <summary>
        /// Nodes are numbered by the order their build() calls run, and that order must match the
        /// prefab's NodeBody order.
        /// </summary>
        public NodeBuilder node()
        {
            return new NodeBuilder(this);
        }

        /// <summary>
        /// Opens a new slot group; every slot() until its build() shares one group number.
        /// </summary>
        public UpgradeSlotGroupBuilder upgrade()
        {
            return new UpgradeSlotGroupBuilder(this);
        }

        public PropPrototype build()
        {
            if (prototype.itemId != InventoryItemPrototypeId.None)
            {
                // Writes the reverse link into the item table, so item prototypes must already be
                // constructed; an item given to two props would end up pointing at whichever was
                // built last.
                InventoryItemPrototypes.instance[prototype.itemId].placedBuildingId = prototype.id;
            }

            if (prototype.name == null)
            {
                // Falls back to the item's enum name, else the prop id's; e.g. Congealer is named
                // from its item id and SourceSpark from its prop id.
                prototype.name = prototype.itemId != InventoryItemPrototypeId.None ? prototype.itemId.ToString() : prototype.id.ToString();
            }

            // Prop keeps node handles in a fixed array sized by Prop.MAX_NODE_COUNT (5), so more
            // nodes could not be stored.
            SUtil.DebugAssert(prototype.nodes.Count <= Prop.MAX_NODE_COUNT, $"{prototype.id} has too many nodes!");

            // Verify that the prefab matches the prototype
            var prefabObject = Resources.Load<GameObject>("PropPrefabs/" + prototype.id);
            SUtil.ReleaseAssert(prefabObject != null, $"couldn't find PropPrefabs/{prototype.id}");
            prototype.prefab = prefabObject.GetComponent<PropBehaviour>();
            SUtil.ReleaseAssert(prototype.prefab != null, $"PropPrefabs/{prototype.id} is missing PropBehaviour");
            // Catches a prefab whose own PropBehaviour is set to a different id than the name it
            // was loaded by.
            SUtil.ReleaseAssert(prototype.prefab.PropPrototypeId == prototype.id,
                $"PropPrefabs/{prototype.id} has incorrect PropPrototypeId");

            // GetComponentsInChildren searches the root and its descendants and skips inactive
            // objects by default; the i-th NodeBody found is checked against the i-th node added
            // by the builder.
            var nodeBodies = prototype.prefab.GetComponentsInChildren<NodeBody>();
            SUtil.ReleaseAssert(nodeBodies.Length == prototype.nodes.Count,
                $"{prototype.id} prefab has {nodeBodies.Length} nodes, prototype has {prototype.nodes.Count}");

            for (var nodeIndex = 0; nodeIndex < prototype.nodes.Count; nodeIndex++)
            {
                // Points are matched by position, so the prefab's connectionPointBodies order must
                // equal the order of point() calls in that node.
                var pointBodies = nodeBodies[nodeIndex].connectionPointBodies;
                List<ConnectionPointPrototype> points = prototype.nodes[nodeIndex].connections;
                SUtil.ReleaseAssert(pointBodies.Length == points.Count,
                    $"{prototype.id} node {nodeIndex}, prefab has {pointBodies.Length} connection points, prototype has {points.Count}");

                for (var pointIndex = 0; pointIndex < points.Count; pointIndex++)
                {
                    var pointBody = pointBodies[pointIndex];
                    var point = points[pointIndex];
                    // Both the connection type and the fixed fluid type must agree; intermediate
                    // points are declared with FluidPrototypeId.None, so their bodies must carry
                    // None as well.
                    SUtil.ReleaseAssert(pointBody.connectionPointType == point.connectionType,
                        $"{prototype.id} node {nodeIndex} point {pointIndex}, connectionType in prefab doesn't match prototype");
                    SUtil.ReleaseAssert(pointBody.fluidType == point.staticItemType,
                        $"{prototype.id} node {nodeIndex} point {pointIndex}, staticItemType in prefab doesn't match prototype");
                }
            }

            // Counts all slots across groups, not groups: SourceMulti has two groups of one slot,
            // so its prefab needs two ItemSockets.
            var sockets = prototype.prefab.GetComponentsInChildren<ItemSocket>();
            SUtil.ReleaseAssert(sockets.Length == prototype.upgradeSlots.Count,
                $"{prototype.id} prefab has {sockets.Length} sockets, prototype has {prototype.upgradeSlots.Count}");

            // Each socket's upgradeIndex must be in range and unused by an earlier socket; e.g.
            // two sockets both set to 0 fail the duplicate check on the second.
            var seenSlots = new bool[prototype.upgradeSlots.Count];
            foreach (var socket in sockets)
            {
                SUtil.ReleaseAssert(socket.upgradeIndex >= 0 && socket.upgradeIndex < prototype.upgradeSlots.Count,
                    $"{prototype.id} prefab has a socket with invalid upgradeIndex {socket.upgradeIndex}");
                SUtil.ReleaseAssert(!seenSlots[socket.upgradeIndex],
                    $"{prototype.id} prefab has a socket with duplicate slotIndex {socket.upgradeIndex}");
                seenSlots[socket.upgradeIndex] = true;
            }

            // Every slot index must be claimed by some socket, so each upgrade slot has a place in
            // the prefab.
            for (var slotIndex = 0; slotIndex < seenSlots.Length; slotIndex++)
            {
                SUtil.ReleaseAssert(seenSlots[slotIndex],
                    $"{prototype.id} prefab is missing socket with upgradeIndex {slotIndex}");
            }

            // Returns the same object the Builder filled, now linked, named and checked against
            // its prefab.
            return prototype;
        }
    }

    /// <summary>
    /// Collects the points of one node; the node reaches the prototype only when build() is called.
    /// </summary>
    private class NodeBuilder
    {
        private Builder builder;
        private NodePrototype node;

        public NodeBuilder(Builder builder)
        {
            this.builder = builder;
            node = new NodePrototype();
        }

        public NodeBuilder point(ConnectionPointType connectionType, FluidPrototypeId staticItemType)
        {
            // Appended in call order; that position is the point's index within the node.
            node.connections.Add(new ConnectionPointPrototype
            {
                connectionType = connectionType,
                staticItemType = staticItemType
            });
            return this;
        }

        public Builder build()
        {
            builder.prototype.nodes.Add(node);
            return builder;
        }
    }

    /// <summary>
    /// Unlike NodeBuilder, adds each slot straight into the prototype, tagging it with the
    /// builder's current group number.
    /// </summary>
    private class UpgradeSlotGroupBuilder
    {
        private Builder builder;

        public UpgradeSlotGroupBuilder(Builder builder)
        {
            this.builder = builder;
        }

        public UpgradeSlotGroupBuilder slot(InventoryItemPrototypeId itemType)
        {
            builder.prototype.upgradeSlots.Add(new UpgradeSlotPrototype
            {
                itemType = itemType,
                @group = builder.nextSlateGroup
            });
            return this;
        }

        public Builder build()
        {
            // Closing the group moves later slots to a new group number.
            builder.nextSlateGroup++;
            return builder;
        }
    }
}
