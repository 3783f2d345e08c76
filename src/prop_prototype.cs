using System.Collections.Generic;

/// <summary>
/// Node order here is the prop's node order, since setupProp creates nodes from this list by index.
/// </summary>
public class PropPrototype
{
	public PropPrototypeId id;
	public string name;
	public InventoryItemPrototypeId itemId;
	//don't store serializable unity things inside of a file linked to unitypackage. it will be a mess forever. 
	public PropBehaviour prefab;
	public List<NodePrototype> nodes = new List<NodePrototype>();
	public List<UpgradeSlotPrototype> upgradeSlots = new List<UpgradeSlotPrototype>();
}

public class NodePrototype
{
	public List<ConnectionPointPrototype> connections = new List<ConnectionPointPrototype>();
}

public class UpgradeSlotPrototype
{
	/// <summary>
	/// None means the slot toggles without using an item.
	/// </summary>
	public InventoryItemPrototypeId itemType;
	public int group;
}
