/*
 * Exposes one macro slot of a CwxWindow's Cwx as a bindable macro property. index is one-based:
 * index 1 reads and writes Macros[0]. Reading yields an empty string when the window, its Cwx or
 * the slot is null. Writing turns null into an empty string and calls SetMacro only when the text
 * differs. PropertyChanged is raised after every set, even an unchanged one.
 */
using System.ComponentModel;
using System.Diagnostics;
using FRStack;

/// <summary>
/// Lightweight and 'smart' MVVM observable version of a CW macro.
/// </summary>
public sealed class MacroEntry : INotifyPropertyChanged
{

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CwxWindow               window              = default;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int                     Index               = default;

    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public event                    PropertyChangedEventHandler
                                                        PropertyChanged;
    public MacroEntry(CwxWindow window, int Index)
    {
        cwxwindow                               = window;
        index                                   = Index;
    }

    #region Mutators:Setters:Accessors:Getters
    public int                      index
    {
        get
        {
            return Index;
        }
        set
        {
            Index = value;
        }
    }
    public string                   macro
    {
        get
        {
            return cwxwindow?.Cwx?.Macros[index - 1] ?? string.Empty;
        }
        set
        {
            string old = cwxwindow?.Cwx?.Macros[index - 1];
            string @new = value ?? string.Empty;

            if (old == null || !@new.Equals(old))
            {
                cwxwindow?.Cwx?.SetMacro(index - 1, @new);
            }

            RaisePropertyChanged();
        }
    }
    #endregion
    #region Computed:Virtual
    #endregion
    #region Internal:Public
    /// <summary>
    /// Reports macro only; changes to index are never announced.
    /// </summary>
    public void RaisePropertyChanged()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(macro)));
    }

    #endregion
    #region Getter/Setter
    private CwxWindow cwxwindow {
        get {
            return window;
        }
        set {
            window = value;
        }
    }
    #endregion
}
