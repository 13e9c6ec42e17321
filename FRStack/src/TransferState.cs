/*
 * Holds one download's cancel flag, form, 1 KB buffer, request, response and streams. The
 * constructor creates or truncates the file at form.savedPath.
 */
using System;
using System.IO;
using System.Net;

public sealed class TransferState
{
    public bool IsCancelled;
    public DownloadForm Form; public Stream FileStream;
    public byte[] Buffer;
    public WebRequest PendingRequest;

    public WebResponse PendingResponse;

    public Stream ResponseStream;

    public TransferState(DownloadForm form)
    {
        IsCancelled = false;
        Form = form;
        Buffer = new byte[1024];
        FileStream = File.Create(form.savedPath);
        PendingRequest = null;
        ResponseStream = null;
    }
}
