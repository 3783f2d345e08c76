/*
 * Keeps a set of pooled Unity objects in step with the props stored in the world. Each sync call
 * first returns to its pool any live object whose prop has gone, changed type, moved, rotated or
 * drifted past the fade-out distance from the player. It then walks every allocated prop slab
 * within the fade-in distance and spawns a pooled object for any prop whose key has no live entry.
 * Because live objects are keyed by prototype, position and rotation, a moved prop is retired and
 * respawned rather than moved. The tryGet overloads resolve handles to scene bodies by chaining
 * from connection point to node to prop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PropSyncer
{
    private readonly World world;

    /// <summary>
    /// One pool per prototype id. A pool is created in sync the first time a prop of that type
    /// spawns, and the same pool takes the object back when it is retired.
    /// </summary>
    private Dictionary<PropPrototypeId, GameObjectPool<PropBehaviour>> objectPools =
        new Dictionary<PropPrototypeId, GameObjectPool<PropBehaviour>>();
    /// <summary>
    /// Keyed by the prop's prototype, position and rotation rather than by its handle, so any
    /// change to those values makes the prop look new to sync.
    /// </summary>
    public Dictionary<LiveKey, PropBehaviour> liveObjects = new Dictionary<LiveKey, PropBehaviour>();

    public PropSyncer(World world)
    {
        this.world = world;
    }

    //returns the PropBehaviour for the given prop if one is set up, null otherwise
    public unsafe PropBehaviour tryGet(PropHandle propHandle)
    {
        Prop* prop = world.tryGet(propHandle);
        if (prop == null)
        {
            return null;
        }

        PropBehaviour value;
        liveObjects.TryGetValue(getLiveKey(prop), out value);
        return value;
    }

    //returns the NodeBody for the given node if one is set up, null otherwise
    public unsafe NodeBody tryGet(NodeHandle nodeHandle)
    {
        Node* node = world.tryGet(nodeHandle);
        if (node == null)
        {
            return null;
        }

        // Resolves the owning prop's behaviour first, then indexes its nodeBodies by the node's
        // index in its owner. This relies on that index matching the child order found in
        // PropBehaviour.Awake.
        PropBehaviour owner = tryGet(node->owner);
        if (owner == null)
        {
            return null;
        }
        return owner.nodeBodies[node->indexInOwner];
    }

    //returns the ConnectionPointBody for the given connection point if one is set up, null otherwise
    public unsafe ConnectionPointBody tryGet(ConnectionPointHandle connectionPointHandle)
    {
        ConnectionPoint* connectionPoint = world.tryGet(connectionPointHandle);
        if (connectionPoint == null)
        {
            return null;
        }

        // Same chain one level down: the connection point's node body must be live before its
        // connectionPointBodies array can be indexed.
        NodeBody owner = tryGet(connectionPoint->owner);
        if (owner == null)
        {
            return null;
        }
        return owner.connectionPointBodies[connectionPoint->indexInOwner];
    }

    private unsafe LiveKey getLiveKey(Prop* prop)
    {
        return new LiveKey()
        {
            id = prop->prototypeId,
            position = prop->position,
            eulerRotation = prop->eulerRotation,
        };
    }

    /// <summary>
    /// Any failed check here retires the object. If the prop still exists and is within the fade-in
    /// radius, sync spawns a fresh object from the current prop data in the same call.
    /// </summary>
    private unsafe bool isStillAlive(PropBehaviour liveObject)
    {
        Prop* prop = world.tryGet(liveObject.propHandle);
        if (prop == null)
        {
            return false;
        }

        if (prop->prototypeId != liveObject.PropPrototypeId)
        {
            return false;
        }

        if (prop->position != liveObject.transform.position)
        {
            return false;
        }

        // Compares quaternions built from the stored Euler angles rather than comparing Euler
        // angles. Unity can report an equivalent rotation with a different angle triple.
        if (Quaternion.Euler(prop->eulerRotation) != liveObject.transform.rotation)
        {
            return false;
        }

        // Squared distances avoid a square root. A prop at distance d is kept while d*d is no more
        // than FADEOUT_DISTANCE squared.
        if ((prop->position - SystemHolder.instance.playerObject.transform.position).sqrMagnitude > SystemSync.FADEOUT_DISTANCE * SystemSync.FADEOUT_DISTANCE)
        {
            return false;
        }

        return true;
    }

    public unsafe void sync()
    {
        // Removals are collected and applied after the loop, because a Dictionary cannot be
        // modified while it is enumerated. The list is allocated only when something actually
        // dies.
        List<LiveKey> toRemove = null;
        foreach (var pair in liveObjects)
        {
            if (!isStillAlive(pair.Value))
            {
                PropBehaviour liveObject = pair.Value;
                // The pool lookup cannot miss here, since every live object was created through
                // its prototype's pool further down.
                objectPools[liveObject.PropPrototypeId].destroy(liveObject);
                if (toRemove == null)
                {
                    toRemove = new List<LiveKey>();
                }

                toRemove.Add(pair.Key);
            }
        }

        if (toRemove != null)
        {
            foreach (var liveKey in toRemove)
            {
                liveObjects.Remove(liveKey);
            }
        }

        // Spawning uses the fade-in radius, while isStillAlive retires objects using the fade-out
        // radius.
        const float spawnRadius = SystemSync.FADEIN_DISTANCE;
        const float spawnRadSq = spawnRadius * spawnRadius;
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated)
            {
                //If the prop is far from player, don't bother syncing it
                if ((prop->position - SystemHolder.instance.playerObject.transform.position).sqrMagnitude > spawnRadSq)
                {
                    continue;
                }

                LiveKey liveKey = getLiveKey(prop);
                PropBehaviour liveObject = null;
                // Props that already have a live object under the same key are left untouched.
                if (!liveObjects.TryGetValue(liveKey, out liveObject))
                {
                    GameObjectPool<PropBehaviour> objectsOfThisPropType;
                    objectPools.TryGetValue(prop->prototypeId, out objectsOfThisPropType);
                    if (objectsOfThisPropType == null)
                    {
                        objectsOfThisPropType = new GameObjectPool<PropBehaviour>();
                        objectPools.Add(prop->prototypeId, objectsOfThisPropType);
                    }

                    PropBehaviour prefab = PropPrototypes.instance[prop->prototypeId].prefab;
                    liveObject = objectsOfThisPropType.instantiate(prefab, null);

                    // The object is registered under the key built from the prop's current
                    // prototype, position and rotation.
                    liveObjects[liveKey] = liveObject;

                    liveObject.transform.SetParent(SystemHolder.instance.liveListObject.transform);

                    liveObject.transform.position = prop->position;

                    liveObject.transform.eulerAngles = prop->eulerRotation;

                    // The handle is stored so that isStillAlive, tryGet and the behaviour's own
                    // tryGetProp can find the prop later.
                    liveObject.propHandle = prop->getHandleToSelf();

                    // Called last, after the handle and transform are set, because subclasses read
                    // prop data here. It also clears any state left over from the object's
                    // previous use in the pool.
                    liveObject.resetVisualisation();
                }
            }
        }
    }

    /// <summary>
    /// Equality compares the prototype and the exact position and rotation values, so even a tiny
    /// change in a float gives a different key. The hash combines the same three fields, which
    /// keeps it consistent with Equals.
    /// </summary>
    public struct LiveKey : IEquatable<LiveKey>
    {
        public PropPrototypeId id;
        public Vec3f position;
        public Vec3f eulerRotation;

        public bool Equals(LiveKey other)
        {
            return id == other.id && position.Equals(other.position) && eulerRotation.Equals(other.eulerRotation);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(id, position, eulerRotation);
        }
    }
}
