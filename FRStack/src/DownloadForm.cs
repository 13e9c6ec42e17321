/*
 * Downloads one file to the temp folder and runs it. Shown starts an asynchronous WebRequest, and
 * OnResponse starts the first read. Each OnRead writes a chunk, posts progress to the UI thread
 * and starts the next read, until the stream ends, the form closes or an error occurs. Finish then
 * closes the streams and either deletes the file or starts it. The callbacks run off the UI
 * thread, so every control change goes through BeginInvoke, and the shared TransferState carries
 * the request, response, streams, buffer and cancel flag between the steps.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

/// <summary>
/// Downloads the update installer to the temp folder with a progress bar (one TransferState per
/// download) and starts it when done. Closing the form cancels the download and deletes the part
/// file; an error is shown in the form.
/// </summary>
public sealed class DownloadForm : Form
{
    public string savedPath;

    private readonly string url;
    private readonly ProgressBar progressBar = new ProgressBar { Location = new Point(12, 12), Width = 336 };
    private readonly Label statusLabel = new Label { Location = new Point(12, 42), Width = 336 };
    private TransferState state;
    private long received;

    public DownloadForm(string url)
    {
        this.url = url;
        // The file keeps the last segment of the URL path, so a LocalPath of /files/Setup.exe
        // gives Setup.exe in the temp folder; the query string is not part of LocalPath.
        savedPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));

        Text = "Downloading update";
        ClientSize = new Size(360, 100);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 66) };
        Controls.Add(progressBar);
        Controls.Add(statusLabel);
        Controls.Add(cancel);
        CancelButton = cancel;

        Shown += (s, e) => StartDownload();
        // Closing only raises the flag; the next OnRead sees it and calls Finish, which deletes
        // the partial file.
        FormClosing += (s, e) =>
        {
            if (state != null)
                state.IsCancelled = true;
        };
    }

    private void StartDownload()
    {
        try
        {
            state = new TransferState(this);
            // BeginGetResponse returns at once, so Shown does not block; errors here are shown in
            // the label, and the callbacks report later errors through Finish.
            state.PendingRequest = WebRequest.Create(url);
            state.PendingRequest.BeginGetResponse(OnResponse, state);
        }
        catch (Exception ex)
        {
            statusLabel.Text = ex.Message;
        }
    }

    private void OnResponse(IAsyncResult ar)
    {
        TransferState st = (TransferState)ar.AsyncState;
        try
        {
            st.PendingResponse = st.PendingRequest.EndGetResponse(ar);
            st.ResponseStream = st.PendingResponse.GetResponseStream();
            st.ResponseStream.BeginRead(st.Buffer, 0, st.Buffer.Length, OnRead, st);
        }
        catch (Exception ex)
        {
            Finish(st, ex);
        }
    }

    private void OnRead(IAsyncResult ar)
    {
        TransferState st = (TransferState)ar.AsyncState;
        try
        {
            int n = st.ResponseStream.EndRead(ar);
            // A read of 0 bytes is the end of the stream, so a finished download and a cancel both
            // go to Finish with no error.
            if (n == 0 || st.IsCancelled)
            {
                Finish(st, null);
                return;
            }
            st.FileStream.Write(st.Buffer, 0, n);
            received += n;
            long total = st.PendingResponse.ContentLength;
            BeginInvoke(new Action(() =>
            {
                // ContentLength is -1 when the server sends no length, which leaves the bar at 0.
                // Example: 512 KB of 2048 KB gives 25; Math.Min keeps the bar at 100 if more bytes
                // arrive than announced.
                progressBar.Value = total > 0 ? (int)Math.Min(100, received * 100 / total) : 0;
                statusLabel.Text = (received / 1024) + " KB";
            }));
            st.ResponseStream.BeginRead(st.Buffer, 0, st.Buffer.Length, OnRead, st);
        }
        catch (Exception ex)
        {
            Finish(st, ex);
        }
    }

    private void Finish(TransferState st, Exception error)
    {
        st.ResponseStream?.Close();
        st.PendingResponse?.Close();
        st.FileStream.Close();
        // A failed or cancelled transfer leaves no partial installer behind.
        if (error != null || st.IsCancelled)
            File.Delete(savedPath);
        // After a cancel the form is already closing, so nothing more is posted to it.
        if (st.IsCancelled)
            return;

        BeginInvoke(new Action(() =>
        {
            if (error != null)
            {
                statusLabel.Text = error.Message;
                return;
            }
            Process.Start(savedPath);
            // Setting DialogResult closes the dialog once the installer has been started.
            DialogResult = DialogResult.OK;
        }));
    }
}
