/*
 * Animates a transform's scale with a DOTween sequence and passes the state to child indicators
 * only when the tween finishes. On scales toward the Awake scale times onScale, and off returns to
 * the Awake scale. Each call kills the running sequence first, so only one animation drives the
 * transform.
 */
using DG.Tweening;
using UnityEngine;

public class ScaleTweenIndicator : BaseSequenceIndicator
{
    public Transform controlledTransform;
    public float onScale;
    public float scaleTime;
    public Ease ease;

    private Vector3 _startLocalScale;
    
    public override void Awake()
    {
        base.Awake();

        _startLocalScale = controlledTransform.localScale;
    }

    private void StartScaleToTarget()
    {
        if (sequence != null)
        {
            // Kill(false) stops the old sequence without completing it, so its callback never
            // switches the children.
            sequence.Kill(false);
        }
        
        sequence = DOTween.Sequence();
        // The target is relative to the Awake scale, not the current one: a start scale of (1,2,1)
        // with onScale 1.5 gives (1.5,3,1).
        Vector3 scaleTarget = _startLocalScale * onScale;

        sequence.Append(
                controlledTransform.DOScale(scaleTarget, scaleTime).SetEase(ease)
            )
            .AppendCallback(() =>
            {
                SetChildrenState(true);
            })
            .Play();
    }

    private void StartScaleToStart()
    {
        if (sequence != null)
        {
            sequence.Kill(false);
        }
        sequence = DOTween.Sequence();
        
        sequence.Append(
                controlledTransform.DOScale(_startLocalScale, scaleTime).SetEase(ease)
            )
            .AppendCallback(() =>
            {
                SetChildrenState(false);
            })
            .Play();
    }

    protected override void SetStateOn(bool skip = false)
    {
        StartScaleToTarget();
    }

    protected override void SetStateOff(bool skip = false)
    {
        StartScaleToStart();
    }

    private void OnDestroy()
    {
        // Killing on destroy and on disable stops the tween from moving the transform after the
        // component is gone or switched off.
        sequence.Kill(false);
    }

    private void OnDisable()
    {
        sequence.Kill(false);
    }
}
