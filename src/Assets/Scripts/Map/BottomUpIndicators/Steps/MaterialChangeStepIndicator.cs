/*
 * Shows one material per step by assigning materials[state] to the target renderer.
 */
using UnityEngine;

public class MaterialChangeStepIndicator : BaseStep
{
    public Material[] materials;
    public MeshRenderer target;
    protected override void Awake()
    {
        // maxState is set before base.Awake, so startsFull selects the last material.
        maxState = materials.Length - 1;
        base.Awake();
    }

    protected override void UpdateSetStates()
    {
        target.material = materials[state];
    }
}
