/*
 * Bio vat prop behaviour that, as a movable object, exposes its prop handle.
 */
using UnityEngine;

public unsafe class BioVatBehaviour : PropBehaviour, IAmMovable
{
    public BioVatBehaviour() : base(PropPrototypeId.BioVat)
    {
    }

    public PropHandle GetHandle()
    {
        return propHandle;
    }
}
