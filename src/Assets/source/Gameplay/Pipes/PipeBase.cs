/*
 * Base for pipe visuals that stretch one mesh transform between two points.
 */
using UnityEngine;

public abstract class PipeBase : MonoBehaviour
{
    public Transform pipeMesh;

    protected void SetPipeMesh(Vector3 from, Vector3 to)
    {
        pipeMesh.gameObject.SetActive(true);

        pipeMesh.position = from;
        pipeMesh.LookAt(to);
        var dist = Vector3.Distance(from, to);

        // The mesh sits at `from` facing `to`, and local z is scaled by the distance; for example,
        // ends 4 apart give (1, 1, 4).
        pipeMesh.localScale = new Vector3(1, 1, dist);
    }


    public virtual float CurrentPipeLength()
    {
        return 0;
    }
}
