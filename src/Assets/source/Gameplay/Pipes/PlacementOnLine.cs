/*
 * Snaps a hit point to the nearest point on the segment from `start` to `end`.
 */
using UnityEngine;

public class PlacementOnLineProvider : PlacementTargetProvider
{
    public Transform start;
    public Transform end;

    public override Vector3 GetPlacementPosition(Vector3 hitPoint)
    {
        var v = end.position - start.position;
        var w2 = hitPoint - start.position;
        var c1 = Vector3.Dot(w2, v);
        var c2 = Vector3.Dot(v, v);
        // `t` is the projection parameter clamped to the segment. For example, start (0,0,0), end
        // (10,0,0) and hit (12,3,0) give 120/100 = 1.2, clamped to 1, which returns `end`.
        var t = c1/c2;
        t =Mathf.Clamp01(t);
        return start.position + (v*t);
    }
}
