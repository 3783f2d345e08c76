/*
 * Spawns prefabs at positions drawn from a RandomTransformSelector, either one copy of every
 * prefab or one randomly chosen prefab. Each draw marks its position used, so copies never share a
 * spot.
 */
using UnityEngine;

public class PrefabRandomPlacer : MonoBehaviour {

	public enum PlaceMode {
		OneOfEach,
		OneRandomChoice
	}

	public PlaceMode mode;

	public GameObject[] objectsToPlace;

	public RandomTransformSelector positionDeck;

	public void Place() {

		switch(mode) {
			case PlaceMode.OneOfEach:
				foreach(GameObject obj in objectsToPlace) {
					var transform = positionDeck.DrawRandomTransform();
					var instance = Instantiate(obj);
					instance.transform.position = transform.position;
					instance.transform.rotation = transform.rotation;
				}
				break;
			case PlaceMode.OneRandomChoice:
				// Integer Random.Range excludes its upper bound, so indexes 0 to Length-1 are
				// possible.
				var objToPlace = objectsToPlace[Random.Range(0, objectsToPlace.Length)];
				var trn = positionDeck.DrawRandomTransform();
				var ins = Instantiate(objToPlace);
				ins.transform.position = trn.position;
				ins.transform.rotation = trn.rotation;
				break;
		}
		
	}

}
