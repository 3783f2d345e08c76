/*
 * A placeable point between two connection points; `GetColliding` lists colliders on the chosen
 * layers that overlap its sphere collider in world space.
 */
using UnityEngine;

public class PlaceablePipeMidpoint : PlaceableNodeBody
{
    public ConnectionPointBody start;
    public ConnectionPointBody end;

    public Collider[] GetColliding()
    {
        var sc = GetComponent<SphereCollider>();

        return Physics.OverlapSphere(
            sc.transform.TransformPoint(sc.center), sc.radius, realObjectCollidesWith);
    }
}
