/*
 * Maps the step value onto on/off indicators: each paired indicator is on when its index is at or
 * below the current state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BaseStepIndicator : BaseStep
{
    [Serializable]
    public class IntBaseIndicatorPair
    {
        public int index;
        public BaseIndicator indicator;
    }
    
    public List<IntBaseIndicatorPair> indicators = new List<IntBaseIndicatorPair>();

    protected override void UpdateSetStates()
    {
        foreach (IntBaseIndicatorPair indicatorPair in indicators)
        {
            
            // With state 2, pairs at indices 0, 1 and 2 are on and index 3 is off.
            indicatorPair.indicator.SetState(indicatorPair.index <= state, false);
        }
    }
}
