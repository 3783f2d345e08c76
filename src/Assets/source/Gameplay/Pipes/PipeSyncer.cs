/*
 * Keeps pooled pipe objects in step with the world's directed connections. `sync` first returns to
 * the pool every live pipe whose connection is gone or whose endpoints no longer resolve. It then
 * creates and sets up a pipe for each connection that has bodies at both endpoints and has no pipe
 * yet.
 */
using System.Collections.Generic;
using UnityEngine;

public unsafe class PipeSyncer
{
    GameObjectPool<PipeBody> objectPool = new GameObjectPool<PipeBody>();
    public Dictionary<ConnectionPair, PipeBody> liveObjects = new Dictionary<ConnectionPair, PipeBody>();

    World world;
    PipeBody pipePrefab;

    public PipeSyncer(World world)
    {
        this.world = world;
        pipePrefab = Resources.Load<GameObject>("PipePrefabReal").GetComponent<PipeBody>();
    }

    bool isStillAlive(PipeBody liveObject)
    {
        if (!world.directedConnections.Contains(liveObject.connection)) return false;
        if (world.tryGet(liveObject.connection.a) == null) return false;
        if (world.tryGet(liveObject.connection.b) == null) return false;
        return true;
    }

    

    public void sync()
    {
        // Removals are collected and applied after the loop because a dictionary cannot change
        // while it is being enumerated.
        List<ConnectionPair> toRemove = null;
        foreach (var kvp in liveObjects)
        {
            if (!isStillAlive(kvp.Value))
            {
                var obj = kvp.Value;
                objectPool.destroy(obj);
                toRemove ??= new List<ConnectionPair>();
                toRemove.Add(kvp.Key);
            }
        }

        if (toRemove != null)
        {
            foreach (var connection in toRemove)
            {
                liveObjects.Remove(connection);
            }
        }


        foreach (var connection in world.directedConnections)
        {
            // A connection whose endpoints have no body yet gets no pipe now; a later `sync`
            // creates it.
            if (world.get(connection.a)->body() != null && world.get(connection.b)->body() != null)
            {
                PipeBody obj = null;
                if (!liveObjects.TryGetValue(connection, out obj))
                {
                    obj = objectPool.instantiate(pipePrefab);

                    liveObjects[connection] = obj;
                    obj.transform.SetParent(SystemHolder.instance.liveListObject.transform);
                    obj.setup(connection);
                }
            }
        }
    }
}
