/*
 * Turns on one group of indicators per step: every indicator in every group is switched off, then
 * the group at index state is switched on.
 */
using System;

public class StackingIndicator : BaseStep
{
    [Serializable]
    public class IndicatorCollection
    {
        public BaseIndicator[] indicators;
    }
    
    public IndicatorCollection[] indicatorStack;

    protected override void UpdateSetStates()
    {
        foreach (IndicatorCollection indicatorCollection in indicatorStack)
        {
            foreach (BaseIndicator indicator in indicatorCollection.indicators)
            {
                indicator.SetState(false, false);
            }
        }
        
        // state indexes indicatorStack directly, so it must stay below the array length; maxState
        // is not derived from the array here.
        foreach (BaseIndicator indicator in indicatorStack[state].indicators)
        {
            indicator.SetState(true, false);
        }
    }
}
