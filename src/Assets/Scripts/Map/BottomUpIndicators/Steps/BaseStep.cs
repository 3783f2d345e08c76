/*
 * Holds an integer step, at most maxState, and applies it through UpdateSetStates in Start and
 * whenever SetState changes it; startsFull begins at maxState.
 */
using System;
using UnityEngine;

public class BaseStep : MonoBehaviour
{
    public int state = 0;
    public int maxState = 1;
    public bool startsFull = false;

    protected virtual void Awake()
    {
        if (startsFull)
        {
            state = maxState;
        }
    }

    private void Start()
    {
        UpdateSetStates();
    }

    public virtual void SetState(int newState)
    {
        if (state != newState)
        {
            // Larger values are clamped: SetState(5) with maxState 1 stores 1. Negative values
            // pass through.
            state = Math.Min(newState, maxState);
            UpdateSetStates();
        }
    }

    protected virtual void UpdateSetStates() { }
}
