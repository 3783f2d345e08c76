/*
 * One card of a RandomTransformSelector deck: a transform and whether it was drawn.
 */
using UnityEngine;

public class DrawableTransform {
	public Transform transform;
	public bool drawn;
}
