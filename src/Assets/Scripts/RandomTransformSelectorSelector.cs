/*
 * Draws positions across every RandomTransformSelector in the scene that shares this deckType,
 * except one origin selector. ResetDecks must run first to build the deck list. Each draw then
 * picks a non-exhausted deck at random and takes a card from it; both draw methods return null
 * once no deck qualifies.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class RandomTransformSelectorSelector : MonoBehaviour {

	public string deckType = "default";

	List<DrawableSelector> decks;

	public void ResetDecks(RandomTransformSelector origin) {
		decks = new List<DrawableSelector>();
		var allSelectors = FindObjectsOfType<RandomTransformSelector>().ToList();
		allSelectors.Remove(origin);
		foreach(var selector in allSelectors) {
			// A deck with no cards left at reset time is marked empty at once.
			if(selector.deckType == deckType)
				decks.Add(new DrawableSelector() { selector = selector, empty = selector.GetUndrawn() == 0 });
		}
	}

	public Transform DrawRandomTransform() {

		var validDecks = decks.Where(dd => !dd.empty).ToArray();
		if(validDecks.Length == 0)
			return null;
		// Decks are chosen with equal odds, however many cards each has left.
		var idx = Random.Range(0, validDecks.Count());
		var drawableSelector = validDecks[idx];
		var selector = drawableSelector.selector;
		var pos = selector.DrawRandomTransform();
		drawableSelector.drawnTimes++;

		if(selector.GetUndrawn() == 0)
			drawableSelector.empty = true;

		return pos;

	}
	public Transform DrawRandomTransformWithTimes(int maxTimes) {

		// drawnTimes counts draws from both methods, so with maxTimes 2 a deck drawn twice by
		// either method is skipped.
		var validDecks = decks.Where(dd => !dd.empty && dd.drawnTimes < maxTimes).ToArray();

		if(validDecks.Length == 0) {
			Debug.Log("No Selectors to draw from!");
			return null;
		}

		var idx = Random.Range(0, validDecks.Count());
		var drawableSelector = validDecks[idx];
		var selector = drawableSelector.selector;
		var pos = selector.DrawRandomTransform();
		drawableSelector.drawnTimes++;

		if(selector.GetUndrawn() == 0)
			drawableSelector.empty = true;

		return pos;

	}
	

}
