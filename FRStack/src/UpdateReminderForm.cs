/*
 * Dialog that offers a newer version, shows the changelog fetched from
 * UpdateSettings.ChangelogURL, and lets the user update, skip the version or be reminded later. OK
 * either downloads the update or opens the download URL. Skip records the latest version with the
 * skip flag set. Cancel may first show a remind-later dialog. It then records the version, clears
 * the skip flag, and stores and schedules a reminder time. The reminder is a timer that calls
 * UpdateSettings.Start when it fires.
 */
using System;
using System.Windows.Forms;

internal sealed class UpdateReminderForm : System.Windows.Forms.Form
{
    #region Files/Types
    #endregion
    #region Audit/Lifecycle
    private                     System.Timers.Timer                     tmrTimer;
    private                     System.Windows.Forms.Button             btnOK;
    private                     System.Windows.Forms.Button             btnCancel;
    private                     System.Windows.Forms.Button             btnSkip;
    private                     System.Windows.Forms.WebBrowser         changelogBrowser;
    private                     System.Windows.Forms.Label              lblUpdateErrorTitle;
    private                     System.Windows.Forms.Label              lblUpdateError;
    private                     System.Windows.Forms.Label              lblUpdateErrorSubtitle;
    private                     System.Windows.Forms.PictureBox         pboxCaution;
    private                     System.ComponentModel.IContainer        components = null;
    public                      UpdateReminderForm()
    {
        InitializeComponent();

    }
    /// <summary>
    /// With reminderOnly true the title and labels keep their resource defaults and are not filled with
    /// version text.
    /// </summary>
    public                      UpdateReminderForm(bool reminderOnly = false)
    {
        InitializeComponent();

        if (!reminderOnly)
        {
            System.ComponentModel.ComponentResourceManager  resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateReminderForm));
            Text                                            = UpdateSettings.DialogTitle;
            lblUpdateErrorTitle.Text                        = String.Format(resources.GetString("$this.lblUpdateErrorTitle.Text", System.Globalization.CultureInfo.CurrentCulture), UpdateSettings.AppTitle);
            lblUpdateErrorSubtitle.Text                     = String.Format(resources.GetString("$this.lblUpdateErrorSubtitle.Text", System.Globalization.CultureInfo.CurrentCulture), UpdateSettings.AppTitle, UpdateSettings.LatestVersion, UpdateSettings.InstalledVersion);
        }
    }
    public sealed override string Text
    {
        get => base.Text;
        set { base.Text = value; }
    }
    #endregion
    #region Virtual + Non-Deterministic + Redefined
    /// <summary>
    /// OpenDownloadPage chooses between UpdateSettings.DownloadUpdate and starting a process for
    /// UpdateSettings.DownloadURL.
    /// </summary>
    private void btnOKClick(object sender, EventArgs e)
    {
        if (!UpdateSettings.OpenDownloadPage)
        {
            UpdateSettings.DownloadUpdate();
        }
        else
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(UpdateSettings.DownloadURL));
        }
    }
    private void btnCancelClick(object sender, EventArgs e)
    {
        if (UpdateSettings.LetUserSelectRemindLater)
        {
            
            RemindLaterDialog                   remindLaterDialog = new RemindLaterDialog();

            // The dialog depth counter is raised around the modal dialog and lowered once it
            // returns.
            DialogDepth.SetDepth(DialogDepth.GetDepth() + 1);
            DialogResult                        dialogResult = remindLaterDialog.ShowDialog();
            DialogDepth.SetDepth(DialogDepth.GetDepth() - 1);

            // OK stores the chosen unit and amount. Abort downloads at once and stores no
            // reminder. Any other result sets DialogResult to None so this form stays open, again
            // with no reminder stored.
            if (dialogResult.Equals(System.Windows.Forms.DialogResult.OK))
            {                    
                UpdateSettings.RemindLaterTimeSpan  = remindLaterDialog.GetRemindLaterFormat();
                UpdateSettings.RemindLaterAt        = remindLaterDialog.GetRemindLaterAt();
            }
            else if (dialogResult.Equals(System.Windows.Forms.DialogResult.Abort))
            {
                UpdateSettings.DownloadUpdate();
                return;
            }
            else
            {
                DialogResult                        = System.Windows.Forms.DialogResult.None;
                return;
            }
        }

        FRStack.Properties.Settings.Default.AUVersion   = UpdateSettings.LatestVersion.ToString();
        FRStack.Properties.Settings.Default.AUSkip      = false;

        DateTime reminder = DateTime.Now;

        // The reminder time is now plus RemindLaterAt in the chosen unit, so Hours with 2 gives
        // two hours from now. A unit outside the three cases leaves it at now.
        switch (UpdateSettings.RemindLaterTimeSpan)
        {
            case FRStack.AutoUpdater.RemindLaterFormat.Minutes:
            {
                reminder                            = DateTime.Now + TimeSpan.FromMinutes(UpdateSettings.RemindLaterAt);
                break;
            }
            case FRStack.AutoUpdater.RemindLaterFormat.Hours:
            {
                reminder                            = DateTime.Now + TimeSpan.FromHours(UpdateSettings.RemindLaterAt);
                break;
            }
            case FRStack.AutoUpdater.RemindLaterFormat.Days:
            {
                reminder                            = DateTime.Now + TimeSpan.FromDays(UpdateSettings.RemindLaterAt);
                break;
            }
        }

        FRStack.Properties.Settings.Default.AURemindLater = reminder;

        ScheduleReminder(reminder);
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }
    #endregion
    #region Internal
    #endregion
    #region User Interface
    /// <summary>
    /// Lays out the controls from resources and wires the handlers. OK, Cancel and Skip carry the
    /// DialogResult values OK, Cancel and Abort, so a click closes the modal form with that result
    /// unless a handler resets it. The Skip handler stores the latest version and sets AUSkip.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager  resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateReminderForm));
        changelogBrowser = new System.Windows.Forms.WebBrowser();
        lblUpdateErrorTitle = new System.Windows.Forms.Label();
        lblUpdateErrorSubtitle = new System.Windows.Forms.Label();
        lblUpdateError = new System.Windows.Forms.Label();
        btnOK = new System.Windows.Forms.Button();
        btnCancel = new System.Windows.Forms.Button();
        pboxCaution = new System.Windows.Forms.PictureBox();
        btnSkip = new System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)(this.pboxCaution)).BeginInit();
        SuspendLayout();
        // 
        // changelogBrowser
        // 
        changelogBrowser.AllowWebBrowserDrop = false;
        changelogBrowser.IsWebBrowserContextMenuEnabled = false;
        resources.ApplyResources(changelogBrowser, "wbsr");
        changelogBrowser.Name = "wbsr";
        changelogBrowser.ScriptErrorsSuppressed = true;
        changelogBrowser.WebBrowserShortcutsEnabled = false;
        changelogBrowser.FileDownload += new System.EventHandler((s, e) =>
        {
            return;
        });
        changelogBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(WebBrowser_Navigated);
        changelogBrowser.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler((s, e) =>
        {
            return;
        });
        changelogBrowser.NewWindow += new System.ComponentModel.CancelEventHandler((s, e) =>
        {
            return;
        });
        // 
        // lblUpdateErrorTitle
        // 
        resources.ApplyResources(lblUpdateErrorTitle, "lblUpdateErrorTitle");
        lblUpdateErrorTitle.Name = "lblUpdateErrorTitle";
        // 
        // lblUpdateErrorSubtitle
        // 
        resources.ApplyResources(lblUpdateErrorSubtitle, "lblUpdateErrorSubtitle");
        lblUpdateErrorSubtitle.Name = "lblUpdateErrorSubtitle";
        // 
        // lblUpdateError
        // 
        resources.ApplyResources(lblUpdateError, "lblUpdateError");
        lblUpdateError.Name = "lblUpdateError";
        // 
        // btnOK
        // 
        btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
        btnOK.Image = ImageResources.GetBitmap4();
        resources.ApplyResources(btnOK, "btnOK");
        btnOK.Name = "btnOK";
        btnOK.UseVisualStyleBackColor = true;
        btnOK.Click += new System.EventHandler(this.btnOKClick);
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnCancel.Image = ImageResources.GetBitmap1();
        resources.ApplyResources(btnCancel, "btnCancel");
        btnCancel.Name = "btnCancel";
        btnCancel.UseVisualStyleBackColor = true;
        btnCancel.Click += new System.EventHandler(this.btnCancelClick);
        // 
        // pboxCaution
        // 
        pboxCaution.Image = ImageResources.GetBitmap7();
        resources.ApplyResources(pboxCaution, "pboxCaution");
        pboxCaution.Name = "pboxCaution";
        pboxCaution.TabStop = false;
        // 
        // btnSkip
        // 
        btnSkip.DialogResult = System.Windows.Forms.DialogResult.Abort;
        btnSkip.Image = ImageResources.GetBitmap6();
        resources.ApplyResources(btnSkip, "btnSkip");
        btnSkip.Name = "btnSkip";
        btnSkip.UseVisualStyleBackColor = true;
        btnSkip.Click += new System.EventHandler((s, e) =>
        {
            FRStack.Properties.Settings.Default.AUVersion = UpdateSettings.LatestVersion.ToString();
            FRStack.Properties.Settings.Default.AUSkip = true;
        });
        // 
        // UpdateReminderForm
        // 
        AcceptButton = btnOK;
        resources.ApplyResources(this, "$this");
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnCancel;
        Controls.Add(pboxCaution);
        Controls.Add(lblUpdateError);
        Controls.Add(lblUpdateErrorSubtitle);
        Controls.Add(lblUpdateErrorTitle);
        Controls.Add(changelogBrowser);
        Controls.Add(btnOK);
        Controls.Add(btnSkip);
        Controls.Add(btnCancel);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "LastChance";
        Load += new System.EventHandler(this.UpdateReminderForm_Load);
        ((System.ComponentModel.ISupportInitialize)(pboxCaution)).EndInit();
        ResumeLayout(false);
        PerformLayout();

    }
    /// <summary>
    /// Starts a timer for the reminder time. The interval is clamped to at least 1 ms, so a past
    /// time fires almost at once. It is also capped at int.MaxValue ms, about 24.8 days, so a later
    /// reminder fires at that cap.
    /// </summary>
    public void ScheduleReminder(DateTime reminder)
    {
        TimeSpan remind =  ((reminder) - DateTime.Now);
        double milliseconds = Math.Min(Math.Max(remind.TotalMilliseconds, 1), int.MaxValue);

        tmrTimer                                                                = new System.Timers.Timer() { Interval = (int)milliseconds };

        tmrTimer.Elapsed                                                        += new System.Timers.ElapsedEventHandler(this.ReminderTimerElapsed);
        tmrTimer.Start();
    }
    private void ReminderTimerElapsed(object source, System.Timers.ElapsedEventArgs e)
    {
        // Stopping first keeps the auto-resetting timer from firing again. With no
        // SynchronizingObject set, Elapsed runs on a thread-pool thread.
        tmrTimer.Stop();
        UpdateSettings.Start();
    }

    /// <summary>
    /// Fetches the changelog synchronously during Load with caching disabled and hands the response
    /// stream to the browser. If the request fails, the error goes to debug output and the browser
    /// stays empty.
    /// </summary>
    private void UpdateReminderForm_Load(object sender, EventArgs e)
    {
        System.Net.WebRequest                   request = System.Net.WebRequest.Create(UpdateSettings.ChangelogURL);
        request.CachePolicy                     = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
        System.Net.WebResponse                  response;

        try
        {
            response                            = request.GetResponse();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine(ex.Message);
            return;
        }

        System.IO.Stream                        reading = response.GetResponseStream();
        changelogBrowser.DocumentStream         = reading;
    }
    private void WebBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
    {
        return;
    }
    #endregion
}
