/*
 * Indicators form a tree of on/off states: SetState stores the state and calls SetStateOn or
 * SetStateOff, whose base versions pass the same state and skip flag down to every child. Init
 * only stores a state, and Start applies it instantly (skip true) unless SetState has already run.
 * The tween subclass plays its tween forward or backward, or jumps it straight to an end when skip
 * is set.
 */
using DG.Tweening;
using UnityEngine;

// An indicator shows an on/off state; on a change it acts, then hands the state on to its child indicators.
public class BaseIndicator : MonoBehaviour
{
    public BaseIndicator[] childIndicators = new BaseIndicator[0];
    protected bool state;
    private bool _applied;

    public virtual void Awake() { }

    public virtual void Start()
    {
        if (!_applied)
        {
            SetState(state, true);
        }
    }

    public void Init(bool on)
    {
        state = on;
    }

    public void SetState(bool on, bool skip = false)
    {
        // The first call always goes through, even when on equals the stored state, so a state
        // given by Init still gets applied; after that an unchanged state stops here and never
        // reaches the children.
        if (_applied && state == on)
        {
            return;
        }
        _applied = true;
        state = on;
        if (on)
        {
            SetStateOn(skip);
        }
        else
        {
            SetStateOff(skip);
        }
    }

    protected virtual void SetStateOn(bool skip = false)
    {
        SetChildrenState(true, skip);
    }

    protected virtual void SetStateOff(bool skip = false)
    {
        SetChildrenState(false, skip);
    }

    protected void SetChildrenState(bool on, bool skip = false)
    {
        foreach (BaseIndicator child in childIndicators)
        {
            child.SetState(on, skip);
        }
    }
}

public class BaseTweenIndicator : BaseIndicator
{
    public float duration = 1f;
    public Ease ease;
    public float firstTimeDelay;
    protected Tween tween;

    protected override void SetStateOn(bool skip = false)
    {
        tween.PlayForward();
        if (skip)
        {
            // With skip, the tween is started and then completed at once, so it lands on its end
            // state without animating.
            tween.Complete();
        }
        base.SetStateOn(skip);
    }

    protected override void SetStateOff(bool skip = false)
    {
        if (skip)
        {
            // Skip jumps back to the start instead of playing backwards.
            tween.Rewind();
        }
        else
        {
            tween.PlayBackwards();
        }
        base.SetStateOff(skip);
    }
}

public class BaseSequenceIndicator : BaseIndicator
{
    protected Sequence sequence;
}
