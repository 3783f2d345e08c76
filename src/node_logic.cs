/*
 * Builds and solves a graph of nodes whose connection points are paired one to one, tracking which
 * points carry a fluid from a producer and which have demand downstream. addNode, removeNode,
 * connect and disconnect edit the graph held in World and only set world.data.dirty.
 * updateIfNeeded resets every flag, re-derives them in repeated passes and rebuilds the directed
 * connection list. updateBuckets runs that solve first, then steps each bucket's amount and marks
 * the world dirty again when a bucket crosses to or from empty.
 */
using System;
using System.Collections.Generic;

public static class NodeLogic
{
	/// <summary>
	/// Bucket capacity: updateBuckets clamps bucketAmount to 0..BUCKET_MAX, and a bucket input only
	/// consumes while below it or while draining.
	/// </summary>
	public static int BUCKET_MAX = 6;

	/// <summary>
	/// Allocates the node and one point per prototype, recording owner and index, and validates
	/// each point as it is added; the first prototype decides the node's kind.
	/// </summary>
	public unsafe static NodeHandle addNode(World world, List<ConnectionPointPrototype> connections)
	{
		// Rejected before any allocation, so an empty list leaves the world untouched.
		if (connections.Count == 0)
		{
			throw new Exception("empty node is not allowed");
		}
		NodeHandle nodeHandle = world.nodes.allocate();
		Node* node = world.get(nodeHandle);
		for (int i = 0; i < connections.Count; i++)
		{
			ConnectionPointPrototype connectionPointPrototype = connections[i];
			ConnectionPointHandle connectionPointHandle = world.connectionPoints.allocate();
			ConnectionPoint* connectionPoint = world.get(connectionPointHandle);
			(*connectionPoint).PointPrototype = connectionPointPrototype;
			(*connectionPoint).owner = nodeHandle;
			(*connectionPoint).indexInOwner = i;
			(*node).addConnectionPoint(connectionPointHandle);
			// Each point is compared with the first, e.g. [Intermediate, Input] fails on the
			// second point by this rule and [Input, Intermediate] by the next.
			if (connections[0].connectionType == ConnectionPointType.IntermediateConnection && connectionPointPrototype.connectionType != ConnectionPointType.IntermediateConnection)
			{
				throw new Exception("intermediate + non intermediate connections can't be mixed");
			}
			if (connections[0].connectionType != ConnectionPointType.IntermediateConnection && connectionPointPrototype.connectionType == ConnectionPointType.IntermediateConnection)
			{
				throw new Exception("intermediate + non intermediate connections can't be mixed");
			}
			// Only the count and points 0 and 1 are checked, so [BucketInput, BucketOutput] and
			// [BucketOutput, BucketInput] pass while a third point throws.
			if (connections[0].connectionType == ConnectionPointType.BucketInput && (connections.Count != 2 || connections[1].connectionType != ConnectionPointType.BucketOutput))
			{
				throw new Exception("buckets must have only one bucket input and one bucket output");
			}
			if (connections[0].connectionType == ConnectionPointType.BucketOutput && (connections.Count != 2 || connections[1].connectionType != ConnectionPointType.BucketInput))
			{
				throw new Exception("buckets must have only one bucket input and one bucket output");
			}
			// Intermediate and bucket output points take their fluid from what flows in during
			// updateIfNeeded, while Input and Output points match against staticItemType.
			if (connectionPointPrototype.connectionType == ConnectionPointType.IntermediateConnection && connectionPointPrototype.staticItemType != FluidPrototypeId.None)
			{
				throw new Exception("intermediate connections are not allowed to have static types");
			}
			if (connectionPointPrototype.connectionType == ConnectionPointType.BucketOutput && connectionPointPrototype.staticItemType != FluidPrototypeId.None)
			{
				throw new Exception("bucket outputs are not allowed to have static types");
			}
			if (connectionPointPrototype.connectionType == ConnectionPointType.Input && connectionPointPrototype.staticItemType == FluidPrototypeId.None)
			{
				throw new Exception("input and output connections must have a static type");
			}
			if (connectionPointPrototype.connectionType == ConnectionPointType.Output && connectionPointPrototype.staticItemType == FluidPrototypeId.None)
			{
				throw new Exception("input and output connections must have a static type");
			}
		}
		// Flags stay stale until updateIfNeeded runs.
		world.data.dirty = true;
		return nodeHandle;
	}

	/// <summary>
	/// Each point is unlinked on both sides before being freed, so a partner on another node ends
	/// with a null connectedTo.
	/// </summary>
	public unsafe static void removeNode(World world, NodeHandle nodeHandle)
	{
		Node* ptr = world.get(nodeHandle);
		for (int i = 0; i < ptr->connectionPointCount; i++)
		{
			ConnectionPointHandle connectionPoint = ptr->getConnectionPoint(i);
			disconnect(world, connectionPoint);
			world.free(connectionPoint);
		}
		world.free(nodeHandle);
		world.data.dirty = true;
	}

	/// <summary>
	/// Throws if either point already has a partner that tryGet resolves, so a point has at most
	/// one link. Both take the larger color, e.g. 3 and 5 both become 5.
	/// </summary>
	public unsafe static void connect(World world, ConnectionPointHandle aHandle, ConnectionPointHandle bHandle)
	{
		ConnectionPoint* a = world.get(aHandle);
		ConnectionPoint* b = world.get(bHandle);
		if (world.tryGet(a->connectedTo) != null)
		{
			throw new System.Exception("a is already connected");
		}
		if (world.tryGet(b->connectedTo) != null)
		{
			throw new System.Exception("b is already connected");
		}
		a->connectedTo = bHandle;
		b->connectedTo = aHandle;
		int color = Math.Max(a->color, b->color);
		a->color = color;
		b->color = color;
		world.data.dirty = true;
	}

	public unsafe static void connect(World world, ConnectionPoint* a, ConnectionPoint* b)
	{
		connect(world, (*a).getHandleToSelf(), (*b).getHandleToSelf());
	}

	public unsafe static void disconnect(World world, ConnectionPointHandle a)
	{
		disconnect(world, world.tryGet(a));
	}

	/// <summary>
	/// The partner is reached through this point's connectedTo, so its reverse link must be cleared
	/// before this one.
	/// </summary>
	public unsafe static void disconnect(World world, ConnectionPoint* a)
	{
		//disconnecting sets you back to the defaults of "nothing works and is totally deactivated"

		if (world.tryGet(a->connectedTo) != null)
		{
			world.tryGet(a->connectedTo)->connectedTo = ConnectionPointHandle.Null;
		}

		a->connectedTo = ConnectionPointHandle.Null;

		world.data.dirty = true;
	}

	/// <summary>
	/// Runs only when dirty. satisfied spreads from producers: Output points ask
	/// outputPointSatisfied, bucket outputs follow their bucket, and other points copy the fluid
	/// from a satisfied partner or, for intermediates, a satisfied sibling. consuming then spreads
	/// back from Input points. Passes repeat until one changes nothing.
	/// </summary>
	public unsafe static void updateIfNeeded(World world)
	{
		if (!world.data.dirty)
			return;

		for (int i = 0; i < world.nodes.slabs.size; i++)
		{
			Node* node = world.nodes.slabs.get(i);
			if (!node->slabHeader.allocated)
				continue;

			// Each satisfied point gets its source's distance plus one, e.g. Output 0, connected
			// Input 1; short.MaxValue marks unreached.
			node->satisfied = false;
			node->bucketFilling = false;
			node->bucketDraining = false;
			for (int j = 0; j < node->connectionPointCount; j++)
			{
				ConnectionPoint* point = world.get(node->getConnectionPoint(j));
				point->currentItemType = FluidPrototypeId.None;
				point->distanceFromProducer = short.MaxValue;
				point->satisfied = false;
				point->consuming = false;
			}
		}

		//satisfied and consuming depend on each other, so keep iterating until nothing changes
		bool changed = true;
		while (changed)
		{
			changed = false;
			for (int i = 0; i < world.nodes.slabs.size; i++)
			{
				Node* node = world.nodes.slabs.get(i);
				if (!node->slabHeader.allocated)
					continue;

				for (int j = 0; j < node->connectionPointCount; j++)
				{
					ConnectionPoint* point = world.get(node->getConnectionPoint(j));
					ConnectionPoint* connected = world.tryGet(point->connectedTo);

					if (!point->satisfied)
					{
						switch (point->PointPrototype.connectionType)
						{
							// outputPointSatisfied falls back to node->satisfied, so most outputs
							// wait for their node's inputs.
							case ConnectionPointType.Output:
								if (PropLogic.outputPointSatisfied(world, node, point))
								{
									point->currentItemType = point->PointPrototype.staticItemType;
									point->satisfied = true;
									point->distanceFromProducer = 0;
									changed = true;
								}
								break;
							// A bucket output produces the stored bucketItem while the node is
							// satisfied, which for a bucket means bucketAmount above zero.
							case ConnectionPointType.BucketOutput:
								if (node->satisfied)
								{
									point->currentItemType = node->bucketItem;
									point->satisfied = true;
									point->distanceFromProducer = 0;
									changed = true;
								}
								break;
							// The partner is tried first, then the first satisfied sibling,
							// carrying flow through pipe nodes; e.g. a partner at distance 1 gives
							// 2 here and a sibling later copies 3.
							case ConnectionPointType.IntermediateConnection:
								if (connected != null && connected->satisfied)
								{
									point->currentItemType = connected->currentItemType;
									point->satisfied = true;
									point->distanceFromProducer = (short)(connected->distanceFromProducer + 1);
									changed = true;
								}
								if (!point->satisfied)
								{
									for (int k = 0; k < node->connectionPointCount; k++)
									{
										ConnectionPoint* sibling = world.get(node->getConnectionPoint(k));
										if (sibling->satisfied)
										{
											point->currentItemType = sibling->currentItemType;
											point->satisfied = true;
											point->distanceFromProducer = (short)(sibling->distanceFromProducer + 1);
											changed = true;
											break;
										}
									}
								}
								break;
							// With no static type any fluid is accepted; otherwise only the
							// matching one.
							case ConnectionPointType.BucketInput:
								if (connected != null
									&& (point->PointPrototype.staticItemType == connected->currentItemType || point->PointPrototype.staticItemType == FluidPrototypeId.None)
									&& connected->satisfied)
								{
									point->currentItemType = connected->currentItemType;
									point->satisfied = true;
									point->distanceFromProducer = (short)(connected->distanceFromProducer + 1);
									changed = true;
								}
								break;
							case ConnectionPointType.Input:
								if (connected != null && connected->currentItemType == point->PointPrototype.staticItemType && connected->satisfied)
								{
									point->currentItemType = point->PointPrototype.staticItemType;
									point->satisfied = true;
									point->distanceFromProducer = (short)(connected->distanceFromProducer + 1);
									changed = true;
								}
								break;
						}
					}

					if (!point->consuming)
					{
						switch (point->PointPrototype.connectionType)
						{
							case ConnectionPointType.Output:
								if (point->satisfied && connected != null && connected->consuming)
								{
									point->consuming = true;
									changed = true;
								}
								break;
							// An Input consumes only once every Output on its node consumes; a
							// node with no Output consumes as soon as the input is satisfied,
							// which is where demand starts.
							case ConnectionPointType.Input:
								if (point->satisfied)
								{
									bool hasIdleOutput = false;
									Node* owner = world.tryGet(point->owner);
									for (int k = 0; k < owner->connectionPointCount; k++)
									{
										ConnectionPoint* sibling = world.get(owner->getConnectionPoint(k));
										if (sibling->PointPrototype.connectionType == ConnectionPointType.Output && !sibling->consuming)
										{
											hasIdleOutput = true;
											break;
										}
									}
									if (!hasIdleOutput)
									{
										point->consuming = true;
										changed = true;
									}
								}
								break;
							// Demand crosses pipe nodes through the partner or any consuming point
							// on the same node.
							case ConnectionPointType.IntermediateConnection:
								if (connected != null && connected->consuming)
								{
									point->consuming = true;
									changed = true;
								}
								if (!point->consuming)
								{
									Node* owner = world.tryGet(point->owner);
									for (int k = 0; k < owner->connectionPointCount; k++)
									{
										if (world.get(owner->getConnectionPoint(k))->consuming)
										{
											point->consuming = true;
											changed = true;
											break;
										}
									}
								}
								break;
							// Draws while there is room, e.g. 5 of 6, or while draining so a full
							// bucket still passes flow through.
							case ConnectionPointType.BucketInput:
								if (connected != null && connected->satisfied && (node->bucketAmount < BUCKET_MAX || node->bucketDraining))
								{
									point->consuming = true;
									changed = true;
								}
								break;
							case ConnectionPointType.BucketOutput:
								if (connected != null && connected->consuming)
								{
									point->consuming = true;
									changed = true;
								}
								break;
						}
					}
				}

				// Each flag is set once per update; new fluid of a different type resets
				// bucketAmount to zero and marks the node unsatisfied.
				if (node->isBucket(world))
				{
					for (int j = 0; j < node->connectionPointCount; j++)
					{
						ConnectionPoint* point = world.get(node->getConnectionPoint(j));
						if (!node->bucketFilling && point->PointPrototype.connectionType == ConnectionPointType.BucketInput && point->satisfied)
						{
							node->bucketFilling = true;
							if (node->bucketItem != point->currentItemType)
							{
								node->bucketItem = point->currentItemType;
								node->bucketAmount = 0;
								node->satisfied = false;
							}
							changed = true;
						}
						if (!node->bucketDraining && point->PointPrototype.connectionType == ConnectionPointType.BucketOutput && point->consuming)
						{
							node->bucketDraining = true;
							changed = true;
						}
					}
				}

				// Intermediate nodes need any satisfied point, buckets a nonzero amount, and other
				// nodes every Input satisfied, so a node with no inputs is satisfied on the first
				// pass.
				if (!node->satisfied)
				{
					if (node->isIntermediateNode(world))
					{
						for (int j = 0; j < node->connectionPointCount; j++)
						{
							if (world.get(node->getConnectionPoint(j))->satisfied)
							{
								node->satisfied = true;
								changed = true;
								break;
							}
						}
					}
					else if (node->isBucket(world))
					{
						if (node->bucketAmount > 0)
						{
							node->satisfied = true;
							changed = true;
						}
					}
					else
					{
						bool allInputsSatisfied = true;
						for (int j = 0; j < node->connectionPointCount; j++)
						{
							ConnectionPoint* point = world.get(node->getConnectionPoint(j));
							if (point->PointPrototype.connectionType == ConnectionPointType.Input && !point->satisfied)
							{
								allInputsSatisfied = false;
								break;
							}
						}
						if (allInputsSatisfied)
						{
							node->satisfied = true;
							changed = true;
						}
					}
				}
			}
		}

		// Both ends of a link store it, so each connection is added once from each end.
		recalculateDirectedConnectionList(world);

		world.data.dirty = false;
	}

	public unsafe static void recalculateDirectedConnectionList(World world)
	{
		world.directedConnections.Clear();
		for (int i = 0; i < world.nodes.slabs.size; i++)
		{
			Node* ptr = world.nodes.slabs.get(i);
			if (!ptr->slabHeader.allocated)
				continue;

			for (int j = 0; j < ptr->connectionPointCount; j++)
			{
				ConnectionPointHandle connectionPoint = ptr->getConnectionPoint(j);
				ConnectionPoint* p = world.get(connectionPoint);
				if (world.tryGet(p->connectedTo) != null)
				{
					world.directedConnections.Add(new ConnectionPair(world, connectionPoint, p->connectedTo));
				}
			}
		}
	}

	/// <summary>
	/// +1 while filling, -1 while draining and holding fluid, so both together leave the amount
	/// unchanged before the clamp.
	/// </summary>
	public unsafe static void updateBuckets(World world)
	{
		updateIfNeeded(world);

		for (int i = 0; i < world.nodes.slabs.size; i++)
		{
			Node* ptr = world.nodes.slabs.get(i);
			if (!ptr->slabHeader.allocated || !ptr->isBucket(world))
				continue;

			// Only zero crossings change satisfaction, e.g. 0 to 1 or 1 to 0 marks the graph dirty
			// while 3 to 4 does not.
			bool unsatisfiedBefore = ptr->bucketAmount == 0;

			if (ptr->bucketFilling)
			{
				ptr->bucketAmount++;
			}

			if (ptr->bucketDraining && ptr->satisfied)
			{
				ptr->bucketAmount--;
			}

			ptr->bucketAmount = Math.Clamp(ptr->bucketAmount, 0, BUCKET_MAX);

			bool unsatisfiedAfter = ptr->bucketAmount == 0;
			if (unsatisfiedBefore != unsatisfiedAfter)
			{
				world.data.dirty = true;
			}
		}
	}
}
