/*
 * Runs one FTP file download as a work item. Perform fetches the request's target in binary mode
 * and copies it into a local file named from targetFI and the URI's last segment. It then reports
 * the outcome through OnDownloadCompleted. Setting StopFTP before Perform skips the transfer.
 * Setting it during the copy ends the loop, deletes the partial file and reports an error.
 * Progress messages are invoked without a null check and only when detailed logging is on, so a
 * subscriber is needed in that case.
 */
using System;
using System.IO;
using System.Net;

using Threading;

namespace Zalvalio
{
    public class ThreadFTP : WorkItem
    {
        /// <summary>
        /// Checked once before connecting and again after each buffer is written.
        /// </summary>
        private bool m_StopFTP = false;

        public bool StopFTP
        {
            get
            {
                return m_StopFTP;
            }

            set
            {
                m_StopFTP = value;
            }
        }
        FtpWebRequest DownloadFTPRequest;
        FtpWebResponse DownloadResponse;
        Stream DownloadResponseStream;
        FileStream DownloadFileStream;
        FileInfo targetFI;
        bool bDetailedLog;

        public delegate void DownloadCompletedHandler(object sender, DownloadCompletedArgs e);
        public event DownloadCompletedHandler OnDownloadCompleted;

        public delegate void NewMessageHandler(object sender, NewMessageEventArgs e);
        public event NewMessageHandler OnNewMessageReceived;

        /// <summary>
        /// A caller value, the Station argument from FTPclient, echoed back in every
        /// DownloadCompletedArgs this item raises.
        /// </summary>
        private string FileID = "";

        public ThreadFTP(FileInfo ltargetFI, FtpWebRequest lDownloadFTPRequest, string fileID, bool detailedLog)
        {
            targetFI = ltargetFI;
            DownloadFTPRequest = lDownloadFTPRequest;
            FileID = fileID;
            bDetailedLog = detailedLog;
        }

        public override void Perform()
        {
            // The download method and binary mode are set here when the item runs. Binary mode
            // copies the bytes unchanged.
            DownloadFTPRequest.Method = WebRequestMethods.Ftp.DownloadFile;

            DownloadFTPRequest.UseBinary = true;

            try
            {
                // A stop requested before the item runs skips the connection and goes straight to
                // the Stop Request report.
                if (!m_StopFTP)
                {
                    // A using statement disposes the object it captured on entry, so nulling the
                    // fields later does not prevent disposal.
                    using (DownloadResponse = (FtpWebResponse)DownloadFTPRequest.GetResponse())
                    {
                        using (DownloadResponseStream = DownloadResponse.GetResponseStream())
                        {
                            // The local name is targetFI.FullName followed by the last URI
                            // segment, with no separator added. For example, "C:\in\" with
                            // ".../pub/a.bin" gives "C:\in\a.bin". Create empties an existing
                            // file first.
                            using (DownloadFileStream = new FileStream(targetFI.FullName + DownloadFTPRequest.RequestUri.Segments[DownloadFTPRequest.RequestUri.Segments.Length - 1], FileMode.Create, FileAccess.ReadWrite))
                            {
                                try
								{
                                    NewMessageEventArgs argsmessage = new NewMessageEventArgs("Download File", MessageCode.Info);
                                    if (bDetailedLog == true) OnNewMessageReceived.Invoke(this, argsmessage);

                                    // Reads come in chunks of at most 2048 bytes, and a read of 0
                                    // marks the end of the stream. If the stop flag ends the loop
                                    // after a non-zero read, bytesRead stays non-zero and the stop
                                    // exception follows.
                                    byte[] buffer = new byte[2048];
                                    int bytesRead = 0;
                                    do
                                    {
                                        bytesRead = DownloadResponseStream.Read(buffer, 0, buffer.Length);
                                        DownloadFileStream.Write(buffer, 0, bytesRead);
                                    } while (!m_StopFTP && bytesRead != 0);
                                    // A stop before the end of the stream ends as a failure.
                                    if (bytesRead != 0) throw new ApplicationException("Stop Request");

                                    NewMessageEventArgs argsmessagecompleted = new NewMessageEventArgs(DownloadFTPRequest.RequestUri.ToString() + " : complete", MessageCode.Success);
                                    if (bDetailedLog == true) OnNewMessageReceived.Invoke(this, argsmessagecompleted);

                                    DownloadResponseStream.Close();
                                    // The file is flushed and closed before OnDownloadCompleted,
                                    // so handlers find the whole file on disk.
                                    DownloadFileStream.Flush();
                                    DownloadFileStream.Close();

                                    DownloadCompletedArgs args = new DownloadCompletedArgs("Successful", true, DownloadFTPRequest.RequestUri.ToString(), FileID);
                                    OnDownloadCompleted.Invoke(this, args);

                                    // Nulling the fields tells the checks after the using blocks
                                    // to skip their explicit Close calls.
                                    DownloadFileStream = null;
                                    DownloadResponseStream = null;
                                }
                                catch (Exception ex)
                                {
                                    // The stream is closed first to release its handle, then the
                                    // partial file is deleted, so a stopped or failed copy leaves
                                    // no file behind.
                                    DownloadFileStream.Close();
                                    File.Delete(DownloadFileStream.Name);

                                    DownloadCompletedArgs args = new DownloadCompletedArgs("Error: " + ex.Message, false, DownloadFTPRequest.RequestUri.ToString(), FileID);
                                    OnDownloadCompleted.Invoke(this, args);
                                }
                            }

                            // Reached with the fields still set only after the inner catch. The
                            // response stream and response are then closed explicitly before
                            // disposal.
                            if (DownloadFileStream != null) DownloadResponseStream.Close();
                        }

                        if (DownloadFileStream != null) DownloadResponse.Close();
                    }
                }
                else
                {
                    NewMessageEventArgs argsmessage = new NewMessageEventArgs(DownloadFTPRequest.RequestUri.ToString(), MessageCode.Error);
                    if (bDetailedLog == true) OnNewMessageReceived.Invoke(this, argsmessage);

                    DownloadCompletedArgs args = new DownloadCompletedArgs("Stop Request", false, DownloadFTPRequest.RequestUri.ToString(), FileID);
                    OnDownloadCompleted.Invoke(this, args);
                }
            }
            catch (Exception e)
            {
                // Failures while connecting, opening the response or creating the local file land
                // here. No file is deleted on this path.
                NewMessageEventArgs argsmessage = new NewMessageEventArgs(DownloadFTPRequest.RequestUri.ToString() + " : failed", MessageCode.Error);
                if (bDetailedLog == true) OnNewMessageReceived.Invoke(this, argsmessage);

                DownloadCompletedArgs args = new DownloadCompletedArgs("Error: " + e.Message, false, DownloadFTPRequest.RequestUri.ToString(), FileID);
                OnDownloadCompleted.Invoke(this, args);
            }
        }

        string AdjustDir(string path)
        {
            // Adds a leading slash when one is missing, so "pub/a" gives "/pub/a".
            return ((path.StartsWith("/")) ? "" : "/") + path;
        }

    }
}
