using System.Collections.Generic;

// Worlds made with the game's own code, as a level or a save holds them.
public static unsafe class Worlds
{
    public static World empty()
    {
        // the game's systems are set up before each new World is made.
        SystemInit.init();
        return new World();
    }

    public static Prop* add(World world, PropPrototypeId id, float x = 0, float y = 0, float z = 0)
    {
        Prop* prop = world.get(world.props.allocate());
        prop->prototypeId = id;
        prop->position = new Vec3f(x, y, z);
        // setup runs last, on a prop whose id and position are already set.
        PropLogic.setupProp(world, prop);
        return prop;
    }

    // a collectable that gives one of an item
    public static Prop* collectable(World world, PropPrototypeId id, InventoryItemPrototypeId item, float x, float y, float z)
    {
        Prop* prop = add(world, id, x, y, z);
        // the item id is narrowed to a byte.
        prop->data.collectable.givenItem = (byte)item;
        prop->data.collectable.amount = 1;
        return prop;
    }

    // pipes the first matching output of `from` into the first free input of `to` that takes its fluid
    public static void pipe(World world, Prop* from, Prop* to)
    {
        // only node 0 of each prop is looked at.
        Node* output = world.get(from->getNode(0));
        Node* input = world.get(to->getNode(0));
        for (int i = 0; i < output->connectionPointCount; i++)
            for (int j = 0; j < input->connectionPointCount; j++)
            {
                ConnectionPoint* a = world.get(output->getConnectionPoint(i));
                ConnectionPoint* b = world.get(input->getConnectionPoint(j));
                // only an output paired with a still unconnected input of the same fluid type is
                // connected; if no pair matches, nothing is piped.
                if (a->PointPrototype.connectionType == ConnectionPointType.Output && b->PointPrototype.connectionType == ConnectionPointType.Input
                    && a->PointPrototype.staticItemType == b->PointPrototype.staticItemType && world.tryGet(b->connectedTo) == null)
                {
                    NodeLogic.connect(world, a, b);
                    return;
                }
            }
    }

    public static void ticks(World world, int count)
    {
        for (int i = 0; i < count; i++)
            world.update();
    }

    // an action goes the way the game sends it: added, queued by the network manager, applied
    public static void act<T>(World world, T data)
    {
        var manager = new InputActionManager();
        ((dynamic)manager).add(data);
        // actions are moved out of the local queue before they are applied.
        manager.moveMyActions();
        InputActionManager.apply(world, manager.inputActions);
    }
}
