using System.Windows;

/// <summary>
/// The program's message box: shows a text with the given buttons and image and returns the button pressed.
/// </summary>
public sealed class MessageDialog
{
    private readonly MessageBoxOptions options;

    public MessageDialog(int options = 0)
    {
        this.options = (MessageBoxOptions)options;
    }

    // MessageBoxResult numbers its buttons as DialogResult does (None, OK, Cancel, Yes, No).
    public System.Windows.Forms.DialogResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
    {
        return (System.Windows.Forms.DialogResult)MessageBox.Show(text, caption, button, image, MessageBoxResult.None, options);
    }
}
