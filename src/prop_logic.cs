/*
 * Gives props their per-kind behaviour on top of the node graph. setupProp creates a prop's nodes
 * from its prototype and seeds per-kind data. update rebuilds research unlocks and advances
 * refill, item-making and machine-making timers against world.data.currentTick, reading node
 * satisfaction solved by NodeLogic. The other methods move items between the world inventory and a
 * prop; timers use UInt64.MaxValue to mean not armed.
 */
using System;

public static class PropLogic
{
	/// <summary>
	/// Prototype node i becomes prop node i, so getNode(0) in update is the first prototype node.
	/// </summary>
	public unsafe static void setupProp(World world, Prop* prop)
	{
		PropPrototype propPrototype = PropPrototypes.instance[(*prop).prototypeId];
		for (int i = 0; i < propPrototype.nodes.Count; i++)
		{
			NodeHandle nodeHandle = NodeLogic.addNode(world, propPrototype.nodes[i].connections);
			(*world.get(nodeHandle)).owner = (*prop).getHandleToSelf();
			(*world.get(nodeHandle)).indexInOwner = i;
			(*prop).addNode(nodeHandle);
		}

		switch ((*prop).prototypeId)
		{
			case (PropPrototypeId.PlaceableLamp):
				(*prop).data.junk.givenItem = (byte)InventoryItemPrototypeId.LightUnit;
				break;
			case (PropPrototypeId.ToolRack):
			case (PropPrototypeId.LootablePanel):
			case (PropPrototypeId.CanisterRack):
			case (PropPrototypeId.OverheadLocker):
			case (PropPrototypeId.OxyRack):
				(*prop).data.refreshable.nextRefreshTick = 0;
				break;
			// maxInput caps components added by tryInsertInput; maxStored caps finished items
			// awaiting tryCollectItems.
			case (PropPrototypeId.PipeMaker):
				(*prop).setUpgraded(0, false);
				(*prop).setUpgraded(1, false);
				(*prop).data.itemMaker.maxStored = 100;
				(*prop).data.itemMaker.inputCount = 0;
				(*prop).data.itemMaker.maxInput = 10;
				break;
			case (PropPrototypeId.MachineMaker):
				(*prop).data.machineMaker.maxInput = 10;
				break;
		}
	}

	/// <summary>
	/// Research is rebuilt each call with Base unlocked, so an unlock lasts only while its prop
	/// keeps meeting its condition.
	/// </summary>
	public unsafe static void update(World world)
	{
		world.data.researchData = new ResearchData();
		world.data.researchData.setUnlocked(ResearchId.Base, true);
		for (int i = 0; i < world.props.slabs.size; i++)
		{
			Prop* ptr = world.props.slabs.get(i);
			if (!ptr->slabHeader.allocated)
				continue;

			switch ((*ptr).prototypeId)
			{
				case (PropPrototypeId.ToolRack):
				case (PropPrototypeId.OverheadLocker):
				case (PropPrototypeId.OxyRack):
				case (PropPrototypeId.LootablePanel):
				case (PropPrototypeId.CanisterRack):
					// Armed only while stock is short and slot 0 is empty; e.g. refreshTicks 60
					// armed at tick 100 adds a unit at 160 and rearms for 220.
					if (!((*ptr).getUpgraded(0)) && (*ptr).data.refreshable.storedAmount < (*ptr).data.refreshable.maxAmount)
					{
						if ((*ptr).data.refreshable.nextRefreshTick == UInt64.MaxValue)
						{
							(*ptr).data.refreshable.nextRefreshTick = world.data.currentTick + (*ptr).data.refreshable.refreshTicks;
						}
					}
					else
					{
						(*ptr).data.refreshable.nextRefreshTick = UInt64.MaxValue;
					}
					if (world.data.currentTick >= (*ptr).data.refreshable.nextRefreshTick && (*ptr).data.refreshable.storedAmount < (*ptr).data.refreshable.maxAmount)
					{
						(*ptr).data.refreshable.storedAmount++;
						(*ptr).data.refreshable.nextRefreshTick = world.data.currentTick + (*ptr).data.refreshable.refreshTicks;
					}
					break;
				case PropPrototypeId.MachineMaker:
					Prop* previousMachine = world.tryGet((*ptr).data.machineMaker.lastMachineCreated);
					// Blocked while the last machine made still sits at the maker's exact position
					// and rotation; once it is moved or no longer resolves, the next can be made.
					bool outputBlocked = previousMachine != null && previousMachine->position == ptr->position && previousMachine->eulerRotation == ptr->eulerRotation;

					// The timer is kept once armed; any lapse in these conditions resets it,
					// restarting the full build time.
					if (!outputBlocked && (*world.get((*ptr).getNode(0))).satisfied && (*ptr).data.machineMaker.inputCount >= getComponentCostToMakeRecipe(ptr))
					{
						if ((*ptr).data.machineMaker.nextMakeTick == UInt64.MaxValue)
						{
							(*ptr).data.machineMaker.nextMakeTick = world.data.currentTick + getTickCountToMakeRecipe(ptr);
						}
					}
					else
					{
						(*ptr).data.machineMaker.nextMakeTick = UInt64.MaxValue;
					}


					// The new prop is set up like any other, which adds its nodes and marks the
					// graph dirty.
					if (world.data.currentTick >= (*ptr).data.machineMaker.nextMakeTick)
					{
						(*ptr).data.machineMaker.inputCount -= getComponentCostToMakeRecipe(ptr);

						PropHandle newMachine = world.props.allocate();
						Prop* nextMachineToMake = world.get(newMachine);
						(*nextMachineToMake).prototypeId = InventoryItemPrototypes.instance[ptr->data.machineMaker.recipe].placedBuildingId;
						(*nextMachineToMake).position = (*ptr).position;
						(*nextMachineToMake).eulerRotation = (*ptr).eulerRotation;

						PropLogic.setupProp(world, nextMachineToMake);

						(*ptr).data.machineMaker.lastMachineCreated = (*nextMachineToMake).getHandleToSelf();

						(*ptr).data.machineMaker.nextMakeTick = world.data.currentTick + getTickCountToMakeRecipe(ptr);
					}
					break;
				case PropPrototypeId.PipeMaker:

					// Each completion adds stackMod, so storedCount can end above maxStored by
					// less than stackMod.
					if ((*world.get((*ptr).getNode(0))).satisfied && (*ptr).data.itemMaker.storedCount < (*ptr).data.itemMaker.maxStored && (*ptr).data.itemMaker.inputCount >= getComponentCostToMakeRecipe(ptr))
					{
						if ((*ptr).data.itemMaker.nextMakeTick == UInt64.MaxValue)
						{
							(*ptr).data.itemMaker.nextMakeTick = world.data.currentTick + getTickCountToMakeRecipe(ptr);
						}
					}
					else
					{
						(*ptr).data.itemMaker.nextMakeTick = UInt64.MaxValue;
					}

					if (world.data.currentTick >= (*ptr).data.itemMaker.nextMakeTick)
					{
						(*ptr).data.itemMaker.storedCount += getStackModForRecipe(ptr);
						(*ptr).data.itemMaker.inputCount -= getComponentCostToMakeRecipe(ptr);
						(*ptr).data.itemMaker.nextMakeTick = world.data.currentTick + getTickCountToMakeRecipe(ptr);
					}
					break;
				// Some unlocks need only slot 0 filled; others also need the first node satisfied.
				case PropPrototypeId.ResearchNodeUnlockPlatforms:
					world.data.researchData.setUnlocked(ResearchId.BasePlatforms, (*ptr).getUpgraded(0) && (*world.get((*ptr).getNode(0))).satisfied);
					break;
				case PropPrototypeId.ResearchNodeUnlockPipes:
					world.data.researchData.setUnlocked(ResearchId.Pipes, (*ptr).getUpgraded(0));
					break;
				case PropPrototypeId.ResearchNodeUnlockLights:
					world.data.researchData.setUnlocked(ResearchId.Lights, (*ptr).getUpgraded(0));
					break;
				case PropPrototypeId.ResearchNodeUnlockMachineMoving:
					world.data.researchData.setUnlocked(ResearchId.MachinesMoving, (*ptr).getUpgraded(0) && (*world.get((*ptr).getNode(0))).satisfied);
					break;
				case PropPrototypeId.ResearchNodeUnlockDisintegratorTool:
					world.data.researchData.setUnlocked(ResearchId.DestructionTool, (*ptr).getUpgraded(0) && (*world.get((*ptr).getNode(0))).satisfied);
					break;
				case PropPrototypeId.ResearchNodeUnlockOverrideModules:
					world.data.researchData.setUnlocked(ResearchId.OverrideModules, (*ptr).getUpgraded(0) && (*world.get((*ptr).getNode(0))).satisfied);
					break;
			}
		}
	}

	/// <summary>
	/// Each filled slot halves the time, e.g. 8 s becomes 4 s, then 2 s with both, before
	/// truncating to ticks.
	/// </summary>
	public unsafe static UInt64 getTickCountToMakeRecipe(Prop* prop)
	{
		InventoryItemPrototype recipe = tryGetItemRecipe(prop);
		if (recipe == null)
		{
			return 0;
		}

		float buildTime = recipe.recipe.buildTimeSeconds;
		if ((*prop).getUpgraded(0))
		{
			buildTime /= 2;
		}
		if ((*prop).getUpgraded(1))
		{
			buildTime /= 2;
		}
		return (UInt64)(World.TICKS_PER_SECOND * buildTime);
	}

	/// <summary>
	/// Without a recipe the cost is 999, above the maxInput of 10 set in setupProp, so update never
	/// starts a build.
	/// </summary>
	unsafe static int getComponentCostToMakeRecipe(Prop* prop)
	{
		InventoryItemPrototype recipe = tryGetItemRecipe(prop);
		if (recipe == null || recipe.recipe == null)
		{
			return 999;
		}
		return recipe.recipe.componentCost;
	}

	unsafe static int getStackModForRecipe(Prop* prop)
	{
		InventoryItemPrototype recipe = tryGetItemRecipe(prop);
		if (recipe == null)
		{
			return 1;
		}
		return recipe.stackMod;
	}

	/// <summary>
	/// A Spark output on a BioVat or NanitePress needs a satisfied Spark input on its node; a
	/// SourceMulti point n above 0 reads upgrade slot n-1, e.g. point 2 reads slot 1.
	/// </summary>
	public unsafe static bool outputPointSatisfied(World world, Node* node, ConnectionPoint* point)
	{
		Prop* prop = world.tryGet(node->owner);
		PropPrototypeId propId = prop != null ? prop->prototypeId : PropPrototypeId.None;
		switch (propId)
		{
			case (PropPrototypeId.BioVat):
			case (PropPrototypeId.NanitePress):
				if (point->PointPrototype.staticItemType == FluidPrototypeId.Spark)
				{
					return hasConnectedSparkInput(world, node);
				}
				break;
			case PropPrototypeId.SourceMulti:
				if (point->indexInOwner == 0)
				{
					return true; // main power is always on
				}
				return prop->getUpgraded(point->indexInOwner - 1);
		}

		return node->satisfied;
	}

	unsafe static bool hasConnectedSparkInput(World world, Node* node)
	{
		for (int i = 0; i < node->connectionPointCount; i++)
		{
			ConnectionPoint* point = world.get(node->getConnectionPoint(i));
			if (point->satisfied && point->PointPrototype.connectionType == ConnectionPointType.Input && point->PointPrototype.staticItemType == FluidPrototypeId.Spark)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Filling takes one slot item from the inventory, or none for type None, and does nothing when
	/// none is held; emptying returns it. Both mark the graph dirty since outputPointSatisfied
	/// reads upgrade flags.
	/// </summary>
	public unsafe static void trySetUpgradeSlot(World world, Prop* prop, int index, bool upgraded)
	{
		PropPrototype propPrototype = PropPrototypes.instance[(*prop).prototypeId];
		InventoryItemPrototypeId itemType = propPrototype.upgradeSlots[index].itemType;
		if (upgraded && !(*prop).getUpgraded(index))
		{
			if (world.data.inventory.getCount(itemType) > 0 || itemType == InventoryItemPrototypeId.None)
			{
				(*prop).setUpgraded(index, true);
				if (itemType != InventoryItemPrototypeId.None)
				{
					world.data.inventory.adjustCount(itemType, -1);
				}
				world.data.dirty = true;
			}
		}
		if (!upgraded && (*prop).getUpgraded(index))
		{
			(*prop).setUpgraded(index, false);
			if (itemType != InventoryItemPrototypeId.None)
			{
				world.data.inventory.adjustCount(itemType, 1);
			}
			world.data.dirty = true;
		}
	}

	/// <summary>
	/// One stored unit per call yields amountPerPull items and disarms the timer so update rearms
	/// it from the current tick.
	/// </summary>
	public unsafe static void tryCollectItems(World world, Prop* prop)
	{
		switch ((*prop).prototypeId)
		{
			case PropPrototypeId.ToolRack:
			case PropPrototypeId.OxyRack:
			case PropPrototypeId.OverheadLocker:
			case PropPrototypeId.LootablePanel:
			case PropPrototypeId.CanisterRack:
				if ((*prop).data.refreshable.storedAmount > 0)
				{
					world.data.inventory.adjustCount((InventoryItemPrototypeId)(*prop).data.refreshable.givenItem, (*prop).data.refreshable.amountPerPull);
					(*prop).data.refreshable.storedAmount -= 1;
					(*prop).data.refreshable.nextRefreshTick = UInt64.MaxValue;
				}
				break;
			case PropPrototypeId.PipeMaker:
				InventoryItemPrototype recipe = tryGetItemRecipe(prop);
				if (recipe == null)
				{
					return;
				}
				world.data.inventory.adjustCount(recipe.id, (*prop).data.itemMaker.storedCount);
				(*prop).data.itemMaker.storedCount = 0;
				break;
		}
	}

	public unsafe static void tryInsertInput(World world, Prop* prop)
	{
		// Only a PipeMaker or MachineMaker with a recipe set gets past this check.
		if (tryGetItemRecipe(prop) == null)
		{
			return;
		}

		int maxInput = 0;
		int inputCount = 0;
		if ((*prop).prototypeId == PropPrototypeId.PipeMaker)
		{
			maxInput = (*prop).data.itemMaker.maxInput;
			inputCount = (*prop).data.itemMaker.inputCount;
		}
		else if ((*prop).prototypeId == PropPrototypeId.MachineMaker)
		{
			maxInput = (*prop).data.machineMaker.maxInput;
			inputCount = (*prop).data.machineMaker.inputCount;
		}
		else
		{
			SUtil.ReleaseAssert(false);
		}

		int componentCount = world.data.inventory.getCount(InventoryItemPrototypeId.Component);
		// Fills up to maxInput, e.g. maxInput 10, inputCount 3 and 20 held moves 7.
		int toRemove = Math.Min(maxInput - inputCount, componentCount);
		world.data.inventory.adjustCount(InventoryItemPrototypeId.Component, -toRemove);
		if ((*prop).prototypeId == PropPrototypeId.PipeMaker)
		{
			(*prop).data.itemMaker.inputCount += toRemove;
		}
		else if ((*prop).prototypeId == PropPrototypeId.MachineMaker)
		{
			(*prop).data.machineMaker.inputCount += toRemove;
		}
		else
		{
			SUtil.ReleaseAssert(false);
		}
	}


	public unsafe static void CollectCollectable(World world, Prop* prop)
	{
		InventoryItemPrototypeId givenItem = (InventoryItemPrototypeId)(*prop).data.collectable.givenItem;
		// E.g. amount 3 at stackMod 5 grants 15.
		world.data.inventory.adjustCount(givenItem, InventoryItemPrototypes.instance[givenItem].stackMod * (*prop).data.collectable.amount);
	}

	/// <summary>
	/// Returns whether the junk may be removed: free when nothing is needed, else one needed item
	/// is spent or false is returned with the inventory unchanged.
	/// </summary>
	public unsafe static bool tryDisintegrateJunk(World world, Prop* prop)
	{
		if ((*prop).data.junk.neededItem == (byte)InventoryItemPrototypeId.None)
		{
			if ((*prop).data.junk.givenItem > 0)
			{
				world.data.inventory.adjustCount((InventoryItemPrototypeId)(*prop).data.junk.givenItem, 1);
			}
			return true;
		}
		else
		{
			if (world.data.inventory.getCount((InventoryItemPrototypeId)(*prop).data.junk.neededItem) > 0)
			{
				world.data.inventory.adjustCount((InventoryItemPrototypeId)(*prop).data.junk.neededItem, -1);
				if ((*prop).data.junk.givenItem > 0)
				{
					world.data.inventory.adjustCount((InventoryItemPrototypeId)(*prop).data.junk.givenItem, 1);
				}

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Other prop kinds, or a None recipe, give null, which the helpers above turn into their
	/// fallback values.
	/// </summary>
	public unsafe static InventoryItemPrototype tryGetItemRecipe(Prop* prop)
	{
		switch ((*prop).prototypeId)
		{
			case PropPrototypeId.PipeMaker:
				InventoryItemPrototypeId recipe = (*prop).data.itemMaker.recipe;
				if (recipe == InventoryItemPrototypeId.None)
				{
					return null;
				}
				else
				{
					return InventoryItemPrototypes.instance[recipe];
				}
			case PropPrototypeId.MachineMaker:

				InventoryItemPrototypeId recipeMachine = (*prop).data.machineMaker.recipe;
				if (recipeMachine == InventoryItemPrototypeId.None)
				{
					return null;
				}
				else
				{
					return InventoryItemPrototypes.instance[recipeMachine];
				}
		}
		return null;
	}
}
