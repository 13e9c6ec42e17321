/*
 * Holds a band's name and its index as plain settable values, with no validation or change
 * notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;

public sealed class BandInfo
{
    private string _name;
    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }
    private int _index;
    public int Index
    {
        get { return _index; }
        set { _index = value; }
    }
}
