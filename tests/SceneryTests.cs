/*
 * Tests level scripts outside any loaded level. Objects are built directly and configured while
 * inactive, then activated and stepped with Scene.frames. The tests cover instantiating with
 * scripts disabled, regenerating a spawner, and how the scale, material-step and translation
 * indicators settle.
 */
using UnityEngine;
using Xunit;

// counts its OnEnable calls; Instantiate does not copy the count
public class EnableCount : MonoBehaviour
{
    internal int enables;
    void OnEnable() => enables++;
}

// The level's own scripts: its spawners and the indicators its props wear.
public class SceneryTests
{
    [Fact]
    public void anInstanceMadeWithItsScriptsDisabledNeverEnablesThem()
    {
        var prefab = new GameObject("prefab");
        prefab.AddComponent<EnableCount>();
        // The copy's EnableCount must be disabled and must never have run OnEnable, even though
        // the prefab's component was enabled.
        var count = Utils.instantiateWithAllMonoBehavioursDisabled(prefab).GetComponent<EnableCount>();
        Assert.False(count.enabled);
        Assert.Equal(0, count.enables);
    }

    [Fact]
    public void generatingAgainReplacesEveryChildTheSpawnerMade()
    {
        var spawner = new GameObject("spawner").AddComponent<PrefabSpawner>();
        spawner.prefabs = new[] { new GameObject("rock") };
        spawner.quantityOfEach = 2;
        // Calling Generate twice must leave two children, quantityOfEach of the single prefab, not
        // four.
        spawner.Generate();
        spawner.Generate();
        Assert.Equal(2, spawner.transform.childCount);
    }

    /// <summary>
    /// Because the holder is inactive when the component is added, Unity does not call its Awake or
    /// OnEnable yet, so the tests can set its fields first.
    /// </summary>
    static T inactive<T>() where T : Component
    {
        var holder = new GameObject(typeof(T).Name);
        holder.SetActive(false);
        return holder.AddComponent<T>();
    }

    [Fact]
    public void aScaleIndicatorScalesItsControlledTransformFromThatTransformsOwnScale()
    {
        var indicator = inactive<ScaleTweenIndicator>();
        indicator.controlledTransform = new GameObject("body").transform;
        indicator.controlledTransform.localScale = new Vector3(2, 2, 2);
        indicator.onScale = 1.5f;
        indicator.scaleTime = 0.1f;
        indicator.gameObject.SetActive(true);
        // Ten frames are expected to cover the 0.1 s scale time. The result, 2 × 1.5 = 3 on every
        // axis, shows that onScale multiplies the body's own scale.
        indicator.SetState(true);
        Scene.frames(10);
        Assert.Equal(new Vector3(3, 3, 3), indicator.controlledTransform.localScale);
    }

    [Fact]
    public void stepIndicatorsThatStartFullShowTheirLastMaterial()
    {
        var materials = new[] { new Material(), new Material(), new Material() };
        var meshSteps = inactive<MaterialChangeStepIndicator>();
        meshSteps.materials = materials;
        meshSteps.startsFull = true;
        meshSteps.target = meshSteps.gameObject.AddComponent<MeshRenderer>();
        var particleSteps = inactive<ParticleMaterialChangeStepIndicator>();
        particleSteps.materials = materials;
        particleSteps.startsFull = true;
        particleSteps.target = particleSteps.gameObject.AddComponent<ParticleSystem>();
        var particleRenderer = particleSteps.gameObject.AddComponent<MeshRenderer>();
        meshSteps.gameObject.SetActive(true);
        particleSteps.gameObject.SetActive(true);
        // With startsFull, both indicators show the last of the three materials, index 2. The
        // particle indicator's material is read from the MeshRenderer added beside its
        // ParticleSystem.
        Scene.frames(1);
        Assert.Same(materials[2], meshSteps.target.material);
        Assert.Same(materials[2], particleRenderer.material);
    }

    [Fact]
    public void aParentIndicatorThatStartsOnSnapsItsChildrenOnToo()
    {
        var child = inactive<TranslationIndicator>();
        child.target = new GameObject("leaf").transform;
        child.onOffset = new Vector3(0, 1, 0);
        var parent = inactive<BaseIndicator>();
        parent.childIndicators = new BaseIndicator[] { child };
        // Init(true) runs while both objects are still inactive. After activation, a single frame
        // must put the child's target at the on offset (0, 1, 0).
        parent.Init(true);
        child.gameObject.SetActive(true);
        parent.gameObject.SetActive(true);
        Scene.frames(1);
        Assert.Equal(new Vector3(0, 1, 0), child.target.position);
    }
}
