/*
 * Flashes a Light and lets it fade. Awake stores the starting intensity, sets the light to zero
 * and builds one reusable tween that drives progress from that intensity down to zero. Update
 * copies progress into the light every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class TweenLightIntensity : MonoBehaviour {

	public float falloffTime = 0.5f;
	public Ease ease = Ease.OutQuad;

	Light flasher;

	float progress = 1f;
	Tween tween;
	float startingIntensity;
	List<int> triggers;

	void Awake () {
		triggers = new List<int>();
		flasher = GetComponent<Light>();
		startingIntensity = flasher.intensity;
		flasher.intensity = 0;
		tween = DOTween.To(
			 x => progress = x,
			 startingIntensity,
			 0f,
			 falloffTime
		);
		tween.SetEase(ease);
		tween.SetAutoKill(false);
		tween.Play();
	}

	/// <summary>
	/// Toggles per trigger id: the first call with an id restarts the fade and records the id, the
	/// next call with it only forgets it.
	/// </summary>
	public void Flash(int trigger) {
		if(triggers.Contains(trigger)) {
			triggers.Remove(trigger);
		} else {
			tween.Rewind();
			tween.PlayForward();
			triggers.Add(trigger);
		}
	}
		
	// Update is called once per frame
	void Update () {
		flasher.intensity = progress;
	}

}
