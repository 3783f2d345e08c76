/*
 * Switches the material of every child MeshRenderer between normal and error; the renderers are
 * gathered once in Awake, so renderers added later are not switched.
 */
using UnityEngine;

public class PlatformHologram : MonoBehaviour
{
    public GameObject landing;
    public GameObject strip;
    public Material normalMaterial;
    public Material errorMaterial;

    private MeshRenderer[] renderers;

    void Awake()
    {
        renderers = GetComponentsInChildren<MeshRenderer>();
    }

    public void setError(bool error)
    {
        foreach (var meshRenderer in renderers)
        {
            meshRenderer.material = error ? errorMaterial : normalMaterial;
        }
    }
}
