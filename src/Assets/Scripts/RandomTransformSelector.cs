/*
 * Treats the object's direct children as a deck of positions, built in Awake, and deals them out
 * at random without repeats. Each draw picks uniformly among cards not yet drawn and marks that
 * card, so the deck only shrinks; GetUndrawn reports how many are left.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class RandomTransformSelector : MonoBehaviour {

	List<DrawableTransform> transforms = new List<DrawableTransform>();
	public string deckType = "default";

	public int size {
		get {
			return transforms.Count;
		}
	}

	// Use this for initialization
	void Awake () {
		ResetTransformDeck();
	}

	public Transform DrawRandomTransform() {

		var undrawnTransforms = transforms.Where(dtf => !dtf.drawn).ToArray();

		var idx = Random.Range(0, undrawnTransforms.Count());
		var drawableTransform = undrawnTransforms[idx];
		drawableTransform.drawn = true;

		return drawableTransform.transform;

	}

	void ResetTransformDeck() {
		// Only direct children present when Awake runs become cards.
		transforms = new List<DrawableTransform>();
		for(int i = 0; i < transform.childCount; i++) {
			transforms.Add(new DrawableTransform() { transform = transform.GetChild(i) });
		}
	}

	public int GetUndrawn() {
		return transforms.Where(dd => !dd.drawn).Count();
	}

	public List<DrawableTransform> GetTransforms() {
		return transforms;
	}

}
