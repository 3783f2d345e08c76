/*
 * Renders the pipe for one world connection between two connection points. `setup` must run first.
 * It reads both endpoint bodies from the world, stretches the mesh from a to b, lays rings along
 * it, notifies both ends, and creates the property block that `SetMaterial` needs. After that,
 * `Update` refreshes scroll speed and emission colour from endpoint a's fluid state on one frame
 * in six. Disabling the object destroys its rings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Random = UnityEngine.Random;

public unsafe class PipeBody : PipeBase
{
    public ConnectionPair connection;

    public GameObject RingPrefab;
    public float ringsPerLength;

    private List<Transform> ringTFs;

    private MaterialPropertyBlock contentsBlock;
    private MeshRenderer mr;

    public void setup(ConnectionPair connection)
    {
        this.connection = connection;
        var a = SystemHolder.instance.world.get(connection.a)->body();
        var b = SystemHolder.instance.world.get(connection.b)->body();

        transform.position = a.transform.position;

        SetPipeMesh(a.transform.position, b.transform.position);
        SetRings(a.transform.position, b.transform.position);


        a.PipeBodyFinalized(b);
        b.PipeBodyFinalized(a);

        contentsBlock = new MaterialPropertyBlock();
        mr = pipeMesh.GetComponent<MeshRenderer>();
    }

    public void SetRings(Vector3 from, Vector3 to)
    {
        ringTFs = new List<Transform>();

        // Ring count is floor(length × `ringsPerLength`) inner rings plus one at each end. For
        // example, length 5 at 0.6 per unit gives 3, so 5 rings sit at local z 0, 0.25, 0.5, 0.75
        // and 1.
        var ringNum = Mathf.FloorToInt(Vector3.Distance(from, to) * ringsPerLength);
        var scale = 1f / (ringNum + 1);

        for (var i = 0; i < ringNum + 2; i++)
        {
            // Positions are in the mesh's local space, whose z was already scaled to the pipe
            // length by `SetPipeMesh`, so z = 1 is the far end; the mesh must be set before the
            // rings.
            var ring = Instantiate(RingPrefab,
                pipeMesh.TransformPoint(new Vector3(0, 0, scale * i)),
                pipeMesh.rotation,
                transform);
            ringTFs.Add(ring.transform);
        }
    }

    public ConnectionPointBody GetFarthestPointFromLocation(Vector3 origin)
    {
        var a = SystemHolder.instance.world.get(connection.a)->body();
        var b = SystemHolder.instance.world.get(connection.b)->body();

        var dista = Vector3.Distance(origin, a.transform.position);
        var distb = Vector3.Distance(origin, b.transform.position);

        // On equal distances, endpoint b is returned.
        return dista > distb ? a : b;
    }

    public ConnectionPointBody GetClosestPointFromLocation(Vector3 origin)
    {
        var a = SystemHolder.instance.world.get(connection.a)->body();
        var b = SystemHolder.instance.world.get(connection.b)->body();

        var dista = Vector3.Distance(origin, a.transform.position);
        var distb = Vector3.Distance(origin, b.transform.position);

        // On equal distances, endpoint b is returned here too.
        return dista < distb ? a : b;
    }

    public void SetMaterial()
    {
        // Contents scroll at -0.2 while endpoint a is consuming and stand still otherwise.
        var animSpeed = SystemHolder.instance.world.get(connection.a)->consuming ? -0.2f : 0;
        var color = (Vector4)((Vector3)FluidPrototypes.instance[SystemHolder.instance.world.get(connection.a)
            ->currentItemType].color);
        // RGB is doubled for emission and alpha is forced to 1; for example, fluid colour (0.3,
        // 0.1, 0.5) becomes (0.6, 0.2, 1.0, 1).
        color.x *= 2;
        color.y *= 2;
        color.z *= 2;
        color.w = 1f;
        // Reading the renderer's current block first keeps its other per-renderer properties while
        // these two are overwritten.
        mr.GetPropertyBlock(contentsBlock);
        contentsBlock.SetFloat("_ScrollSpeed", animSpeed);
        contentsBlock.SetVector("_EmissionColor", color);
        mr.SetPropertyBlock(contentsBlock);
    }
    
    
    private void OnDisable()
    {
        foreach (var tf in ringTFs)
        {
            DestroyImmediate(tf.gameObject);
        }

        ringTFs.Clear();
    }

    private void Update()
    {
        // defer ticks between instances to distribute load
        const uint tickModBase = 6;
        // Only objects whose instance id matches the tick modulo 6 refresh on a given tick; for
        // example, id 14 refreshes on ticks 2, 8, 14 and so on.
        if (((ulong)gameObject.GetInstanceID()) % tickModBase != SystemHolder.instance.world.data.currentTick % tickModBase) return;

        SetMaterial();
    }

    public override float CurrentPipeLength()
    {
        var a = SystemHolder.instance.world.get(connection.a)->body();
        var b = SystemHolder.instance.world.get(connection.b)->body();
        // Length is measured live between the endpoint bodies, not taken from the mesh.
        return Vector3.Distance(a.transform.position, b.transform.position);
    }
}
