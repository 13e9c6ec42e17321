/*
 * Stores one Action that InvokeCallback runs; SetCallback rejects null, so HasCallback reports
 * whether a callback was ever set.
 */
using System;

public sealed class CallbackHolder
{
    protected Action callback;

    public bool HasCallback()
    {
        return callback != null;
    }

    public void SetCallback(Action action)
    {
        if (action == null)
        {
            throw new ArgumentNullException("Action cannot be null");
        }
        else
            callback = action;
    }

    internal void InvokeCallback()
    {
        // Throws if SetCallback never ran, so callers check HasCallback first.
        callback.Invoke();
    }
}
