/*
 * A fixed-size modal form whose combo box lists the rows of one table; after ShowDialog the caller
 * reads the form's result and, on OK, a unit and a count from the two getters, which both index
 * that same table by the box's current selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FRStack.AutoUpdater;

/// <summary>
/// "Remind me later" choice of the update reminder: OK with a waiting time, Abort to download
/// now, Cancel to go back.
/// </summary>
internal sealed class RemindLaterDialog : Form
{
    /// <summary>
    /// Each row holds the text shown in the box, a unit and a count; rows go into the box in this
    /// order, so the box's selected index is also a row index here, e.g. index 1, "12 hours", gives
    /// Hours and 12.
    /// </summary>
    private static readonly (string Text, RemindLaterFormat Format, int At)[] choices =
    {
        ("30 minutes", RemindLaterFormat.Minutes, 30),
        ("12 hours", RemindLaterFormat.Hours, 12),
        ("1 day", RemindLaterFormat.Days, 1),
        ("2 days", RemindLaterFormat.Days, 2),
        ("4 days", RemindLaterFormat.Days, 4),
        ("8 days", RemindLaterFormat.Days, 8),
    };

    private readonly ComboBox choiceBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 34), Width = 150 };

    public RemindLaterDialog()
    {
        Text = "Remind me later";
        ClientSize = new Size(330, 110);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;

        foreach (var c in choices)
            choiceBox.Items.Add(c.Text);
        // Preselects the third row, "1 day"; a drop-down list offers no empty entry to pick, so
        // the getters do not see -1 while the form is shown.
        choiceBox.SelectedIndex = 2;

        // Each button closes the modal form with its own DialogResult, so no click handler is
        // needed.
        Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(12, 72), Width = 95 };
        Button now = new Button { Text = "Download now", DialogResult = DialogResult.Abort, Location = new Point(117, 72), Width = 95 };
        Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(222, 72), Width = 95 };
        Controls.Add(new Label { Text = "Remind me about the update in:", Location = new Point(12, 12), AutoSize = true });
        Controls.Add(choiceBox);
        Controls.Add(ok);
        Controls.Add(now);
        Controls.Add(cancel);
        AcceptButton = ok;
        CancelButton = cancel;
    }

    public RemindLaterFormat GetRemindLaterFormat()
    {
        return choices[choiceBox.SelectedIndex].Format;
    }

    public int GetRemindLaterAt()
    {
        return choices[choiceBox.SelectedIndex].At;
    }
}
