/*
 * `Generate` removes all children, then instantiates `quantityOfEach` copies of every prefab under
 * this object while keeping their world placement.
 */
using UnityEngine;

public class PrefabSpawner : MonoBehaviour
{
    public GameObject[] prefabs;
    public int quantityOfEach = 20;

    public void Generate()
    {
        for (var i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }

        foreach (var one in prefabs)
        {
            for (var y = 0; y < quantityOfEach; y++)
            {
                Instantiate(one, transform, true);
            }
        }
    }
}
