/*
 * Swaps the particle system's renderer material to materials[state] at each step.
 */
using UnityEngine;

public class ParticleMaterialChangeStepIndicator : BaseStep
{
    public Material[] materials;
    public ParticleSystem target;
    
    protected override void Awake()
    {
        // maxState comes from the array before base.Awake, so three materials give steps 0 to 2.
        maxState = materials.Length - 1;
        base.Awake();
    }

    protected override void UpdateSetStates()
    {
        target.GetComponent<Renderer>().material = materials[state];
    }
}
