/*
 * Spawns a prefab on the on and off edges, like an edge spawner, but gives each spawned object the
 * velocity of the nearest Rigidbody among this object's ancestors, so it starts moving with that
 * body.
 */
using UnityEngine;

public class SpawnRigidbodyIndicator : BaseIndicator
{
    public GameObject upEdgePrefab;
    public GameObject downEdgePrefab;

    [SerializeField] private Rigidbody parentRigidbody;

    /// <summary>
    /// Start is overridden to do nothing, so the base Start is skipped.
    /// </summary>
    public override void Start() { }

    public override void Awake()
    {
        base.Awake();

        Transform pt = transform.parent;
        // Checks at most four levels, from the direct parent upward. If none has a Rigidbody, the
        // serialized value stays. A hierarchy shallower than four levels leaves pt null for the
        // next GetComponent call.
        for (int i = 0; i < 4; i++)
        {
            Rigidbody prb = pt.GetComponent<Rigidbody>();
            if (prb != null)
            {
                
                parentRigidbody = prb;
                break;
            }
            pt = pt.parent;
        }
    }

    protected override void SetStateOn(bool skip = false)
    {
        if (upEdgePrefab != null)
        {
            GameObject created = Instantiate(upEdgePrefab, transform.position, Quaternion.identity);
            Rigidbody rb = created.GetComponent<Rigidbody>();
            // Both the spawned prefab's Rigidbody and parentRigidbody must exist for this copy.
            rb.velocity = parentRigidbody.velocity;
        }
    }

    protected override void SetStateOff(bool skip = false)
    {
        if (downEdgePrefab != null)
        {
            GameObject created = Instantiate(downEdgePrefab, transform.position, Quaternion.identity);
            Rigidbody rb = created.GetComponent<Rigidbody>();
            rb.velocity = parentRigidbody.velocity;
        }
    }
}
