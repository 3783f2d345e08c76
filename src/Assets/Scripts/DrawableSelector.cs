/*
 * Per-deck state for RandomTransformSelectorSelector: exhaustion flag and draw count.
 */
using UnityEngine;

public class DrawableSelector {
	public RandomTransformSelector selector;
	public bool empty=false;
	public int drawnTimes = 0;
}
