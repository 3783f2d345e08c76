/*
 * In Start, builds a paused DOTween position shake on the target from the shake settings, the base
 * class's duration and the first-time delay; this class only prepares the tween.
 */
using DG.Tweening;
using UnityEngine;

public class SlideShakeIndicator : BaseTweenIndicator
{
    public Transform target;
    public Vector3 shakeStrength = Vector3.one;
    public int vibrato = 1;
    public float randomness = 1f;
    public bool fadeOut = true;
    public ShakeRandomnessMode mode;

    public override void Start()
    {
        SetTween();
    }

    private void SetTween()
    {
        if (tween != null)
        {
            tween.Kill(false);
        }
        
        // The false argument is DOShakePosition's snapping flag, so positions are not rounded to
        // whole units.
        tween = target.DOShakePosition(duration, shakeStrength, vibrato, randomness, false, fadeOut, mode);
        tween.SetDelay(firstTimeDelay);
        tween.Pause();
    }
}
