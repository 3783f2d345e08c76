/*
 * Reuses components of type T: destroy deactivates an object and parks it under the shared
 * free-list object, and instantiate pops one back, reparents and reactivates it, or copies the
 * prefab when none is free.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool<T> where T : Component
{
    private readonly Stack<T> freeList = new Stack<T>();

    public T instantiate(T prefab, Transform parent = null)
    {
        if (freeList.Count == 0)
        {
            return Object.Instantiate(prefab, parent);
        }

        T obj = freeList.Pop();
        obj.transform.SetParent(parent);
        obj.gameObject.SetActive(true);
        return obj;
    }

    public void destroy(T obj)
    {
        obj.gameObject.SetActive(false);
        obj.transform.SetParent(SystemHolder.instance.freeListObject.transform);
        freeList.Push(obj);
    }
}
