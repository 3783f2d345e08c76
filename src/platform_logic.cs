public static class PlatformLogic
{
	// a platform links to at most two others: next and previous. a link from a to b uses a's next and b's previous, or the reverse
	public unsafe static bool canLink(World world, Prop* a, Prop* b)
	{
		if (a == null)
			return isFree(world, (*b).data.platform.next) || isFree(world, (*b).data.platform.previous);
		if (a == b || (*a).data.platform.next == (*b).getHandleToSelf() || (*a).data.platform.previous == (*b).getHandleToSelf())
			return false;
		return (isFree(world, (*a).data.platform.next) && isFree(world, (*b).data.platform.previous)) ||
			(isFree(world, (*a).data.platform.previous) && isFree(world, (*b).data.platform.next));
	}

	unsafe static bool isFree(World world, PropHandle handle)
	{
		return world.tryGet(handle, PropPrototypeId.Platform) == null;
	}

	unsafe static void link(World world, Prop* a, Prop* b)
	{
		if (isFree(world, (*a).data.platform.next) && isFree(world, (*b).data.platform.previous))
		{
			(*a).data.platform.next = (*b).getHandleToSelf();
			(*b).data.platform.previous = (*a).getHandleToSelf();
		}
		else
		{
			(*a).data.platform.previous = (*b).getHandleToSelf();
			(*b).data.platform.next = (*a).getHandleToSelf();
		}
	}

	public unsafe static Prop* tryGetPlatformAt(World world, Vec3f position)
	{
		for (int i = 0; i < world.props.slabs.size; i++)
		{
			Prop* prop = world.props.slabs.get(i);
			if (prop->slabHeader.allocated && (*prop).prototypeId == PropPrototypeId.Platform && (*prop).position == position)
				return prop;
		}
		return null;
	}

	// the platform a point names: for a point that is no platform, the one already standing there (placed by an earlier action)
	unsafe static bool tryResolve(World world, PlatformPointNetworkIdentifier point, out Prop* platform)
	{
		platform = point.isPlatform ? point.u.platform.tryGet(world) : tryGetPlatformAt(world, point.u.position);
		return !point.isInvalid() && (!point.isPlatform || (platform != null && (*platform).prototypeId == PropPrototypeId.Platform));
	}

	// each point that is not a platform yet gets a new one, for one Platform item each; then the two are linked
	public unsafe static void tryPlace(World world, PlatformPointNetworkIdentifier start, PlatformPointNetworkIdentifier end)
	{
		if (!tryResolve(world, start, out Prop* a) || !tryResolve(world, end, out Prop* b))
			return;

		int cost = (a == null ? 1 : 0) + (b == null ? 1 : 0);
		if (world.data.inventory.getCount(InventoryItemPrototypeId.Platform) < cost)
			return;
		if (a != null && b != null ? !canLink(world, a, b) : (a != null && !canLink(world, null, a)) || (b != null && !canLink(world, null, b)))
			return;

		// allocating may move the props: keep handles
		PropHandle aHandle = a != null ? (*a).getHandleToSelf() : default;
		PropHandle bHandle = b != null ? (*b).getHandleToSelf() : default;
		world.data.inventory.adjustCount(InventoryItemPrototypeId.Platform, -cost);
		if (a == null)
			aHandle = add(world, start);
		if (b == null)
			bHandle = add(world, end);
		link(world, world.get(aHandle), world.get(bHandle));
	}

	unsafe static PropHandle add(World world, PlatformPointNetworkIdentifier point)
	{
		PropHandle handle = world.props.allocate();
		Prop* prop = world.get(handle);
		(*prop).prototypeId = PropPrototypeId.Platform;
		(*prop).position = point.u.position;
		PropLogic.setupProp(world, prop);
		(*world.get(handle)).data.platform.grounded = point.grounded;
		return handle;
	}

	// unlinks its neighbours, and the platform leaves the world
	public unsafe static void tryDelete(World world, Prop* prop)
	{
		if (prop == null || (*prop).prototypeId != PropPrototypeId.Platform)
			return;

		PropHandle self = (*prop).getHandleToSelf();
		foreach (PropHandle neighbourHandle in new[] { (*prop).data.platform.next, (*prop).data.platform.previous })
		{
			Prop* neighbour = world.tryGet(neighbourHandle, PropPrototypeId.Platform);
			if (neighbour == null)
				continue;
			if ((*neighbour).data.platform.next == self)
				(*neighbour).data.platform.next = default;
			if ((*neighbour).data.platform.previous == self)
				(*neighbour).data.platform.previous = default;
		}

		InputActionManager.removeProp(world, prop);
	}
}
