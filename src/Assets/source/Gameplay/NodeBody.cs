/*
 * Links a scene object to one node of a prop in the world. `setup` records the owning prop
 * behaviour and the node's index, and gives each child connection point its index. `tryGetNode`
 * resolves the node through the owner's prop. Each frame, `Update` copies the node's satisfied
 * flag onto an optional indicator.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;


public class NodeBody : MonoBehaviour
{
    [HideInInspector]
    public PropBehaviour owner;

    [HideInInspector]
    public int indexInOwner;

    public ConnectionPointBody[] connectionPointBodies;
    public BaseIndicator activeIndicator;

    /// <summary>
    /// Returns null while the owner has no prop, so callers must check before dereferencing; the
    /// node is looked up again on every call.
    /// </summary>
    public unsafe Node* tryGetNode()
    {
        var prop = owner.tryGetProp();
        if (prop == default)
        {
            return null;
        }

        return SystemHolder.instance.world.get(prop->getNode(indexInOwner));
    }

    public void setup(PropBehaviour owner, int indexInOwner)
    {
        this.owner = owner;
        this.indexInOwner = indexInOwner;
        for (var i = 0; i < connectionPointBodies.Length; i++)
        {
            var one = connectionPointBodies[i];
            // Each connection point gets its position in this array as its index.
            one.setup(this, i);
        }
    }

    public virtual void Awake()
    {
        if (activeIndicator == null) return;
        activeIndicator.Init(false);
    }


    public virtual unsafe void Update()
    {
        var node = tryGetNode();
        if (activeIndicator == null || node == null)
        {
            return;
        }

        activeIndicator.SetState(node->satisfied, false);
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }


    public virtual bool IsInUse()
    {
        return true;
    }

    public void OnMove()
    {
    }
}
