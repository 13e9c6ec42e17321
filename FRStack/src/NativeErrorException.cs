using System;
using System.ComponentModel;

/// <summary>
/// Exception for a native error.
/// </summary>
[Serializable]
public sealed class NativeErrorException : System.ComponentModel.Win32Exception
{
    /// <summary>
    /// Create a new instance.
    /// </summary>
    internal NativeErrorException(int error) : base(error)
    {
    }

    /// <summary>
    /// Create a new instance.
    /// </summary>
    internal NativeErrorException(string message) : base(message)
    {
    }
}
