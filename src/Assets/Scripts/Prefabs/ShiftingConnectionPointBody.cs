/*
 * Moves a collider toward the connected point when a pipe is finalized.
 */
using System;
using UnityEngine;

public class ShiftingConnectionPointBody : ConnectionPointBody
{
    public Transform colliderTransform;
    public float distanceToShift = 0.125f;

    public override void PipeBodyFinalized(ConnectionPointBody other)
    {

        colliderTransform.position = transform.position;
        Vector3 dir = (other.transform.position - transform.position).normalized;

        // The shift is the smaller of distanceToShift and a quarter of the gap; for points 0.4
        // apart, min(0.125, 0.1) = 0.1.
        Vector3 offset = dir * Math.Min(distanceToShift, Vector3.Distance(transform.position, other.transform.position) / 4);
        colliderTransform.transform.position = transform.position + offset;
    }
}
