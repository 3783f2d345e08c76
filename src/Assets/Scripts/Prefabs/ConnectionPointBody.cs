/*
 * A connection point on a node: its kind and fluid, plus the owning NodeBody and index that setup
 * records; PipeBodyFinalized is an empty hook for subclasses.
 */
using UnityEngine;

public class ConnectionPointBody : MonoBehaviour
{
    public ConnectionPointType connectionPointType;
    public FluidPrototypeId fluidType;

    [HideInInspector]
    public NodeBody owner;

    [HideInInspector]
    public int indexInOwner;

    public void setup(NodeBody owner, int indexInOwner)
    {
        this.owner = owner;
        this.indexInOwner = indexInOwner;
    }

    public virtual void PipeBodyFinalized(ConnectionPointBody other)
    {
    }
}
