/*
 * Runs one HTTP file download as a work item. Perform sends a GET and copies the response body
 * into a local file named from targetFI and the URI's last segment. It then reports the outcome
 * through OnDownloadCompleted. Setting StopHTTP before Perform skips the request. Setting it
 * during the copy ends the loop, deletes the partial file and reports an error. Progress messages
 * are invoked without a null check and only when detailed logging is on, so a subscriber is needed
 * in that case.
 */
using System;
using System.IO;
using System.Net;

using Threading;

namespace Zalvalio
{
    public class ThreadHTTP : WorkItem
    {
        /// <summary>
        /// Checked once before the request is sent and again after each buffer is written.
        /// </summary>
        private bool m_StopHTTP = false;

        public bool StopHTTP
        {
            get
            {
                return m_StopHTTP;
            }

            set
            {
                m_StopHTTP = value;
            }
        }

        HttpWebRequest DownloadHTTPRequest;
        HttpWebResponse DownloadResponse;
        Stream DownloadResponseStream;
        FileStream DownloadFileStream;
        FileInfo targetFI;
        bool bDetailedLog;

        public delegate void DownloadCompletedHandler(object sender, DownloadCompletedArgs e);
        public event DownloadCompletedHandler OnDownloadCompleted;

        public delegate void NewMessageHandler(object sender, NewMessageEventArgs e);
        public event NewMessageHandler OnNewMessageReceived;

        /// <summary>
        /// A caller value, the station argument from HTTPclient, echoed back in every
        /// DownloadCompletedArgs this item raises.
        /// </summary>
        private string FileID = "";

        public ThreadHTTP(FileInfo ltargetFI, HttpWebRequest lDownloadHTTPRequest, string fileID, bool detailedLog)
        {
            targetFI = ltargetFI;
            DownloadHTTPRequest = lDownloadHTTPRequest;
            FileID = fileID;
            bDetailedLog = detailedLog;
        }

        public override void Perform()
        {
            DownloadHTTPRequest.Method = WebRequestMethods.Http.Get;

            DownloadHTTPRequest.Accept = "text/html";
            // HttpWebRequest handles cookies only when a CookieContainer is set, so cookies from
            // responses within this one request can be kept.
            DownloadHTTPRequest.CookieContainer = new CookieContainer();
            // SecurityProtocol is a process-wide static, so this setting also applies to every
            // later connection in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try
            {
                // A stop requested before the item runs skips the request and goes to the Stop
                // Request report.
                if (!m_StopHTTP)
                {
                    // GetResponse throws a WebException for error status codes, which lands in the
                    // outer catch. The using statements dispose the objects captured on entry,
                    // even after the fields are nulled.
                    using (DownloadResponse = (HttpWebResponse)DownloadHTTPRequest.GetResponse())
                    {
                        using (DownloadResponseStream = DownloadResponse.GetResponseStream())
                        {
                            // The local name is targetFI.FullName followed by the last URI
                            // segment, with no separator added. For example, "C:\in\" with
                            // ".../files/a.bin" gives "C:\in\a.bin". Create empties an existing
                            // file first.
                            using (DownloadFileStream = new FileStream(targetFI.FullName + DownloadHTTPRequest.RequestUri.Segments[DownloadHTTPRequest.RequestUri.Segments.Length - 1], FileMode.Create, FileAccess.ReadWrite))
                            {
                                try
                                {
                                    NewMessageEventArgs argsmessage = new NewMessageEventArgs("Download File", MessageCode.Info);
                                    if (bDetailedLog == true) OnNewMessageReceived.Invoke(this, argsmessage);

                                    // Reads come in chunks of at most 2048 bytes, and a read of 0
                                    // marks the end. If the stop flag ends the loop after a
                                    // non-zero read, bytesRead stays non-zero and the stop
                                    // exception follows.
                                    byte[] buffer = new byte[2048];
                                    int bytesRead = 0;
                                    do
                                    {
                                        bytesRead = DownloadResponseStream.Read(buffer, 0, buffer.Length);
                                        DownloadFileStream.Write(buffer, 0, bytesRead);
                                    } while (!m_StopHTTP && bytesRead != 0);
                                    // A stop before the end of the stream ends as a failure.
                                    if (bytesRead != 0) throw new ApplicationException("Stop Request");

                                    NewMessageEventArgs argsmessagecompleted = new NewMessageEventArgs(DownloadHTTPRequest.RequestUri.ToString() + " : complete", MessageCode.Success);
                                    if (bDetailedLog == true) OnNewMessageReceived.Invoke(this, argsmessagecompleted);

                                    DownloadResponseStream.Close();
                                    // The file is flushed and closed before OnDownloadCompleted,
                                    // so handlers find the whole file on disk.
                                    DownloadFileStream.Flush();
                                    DownloadFileStream.Close();

                                    DownloadCompletedArgs args = new DownloadCompletedArgs("Successful", true, DownloadHTTPRequest.RequestUri.ToString(), FileID);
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
                                    // no file.
                                    DownloadFileStream.Close();
                                    File.Delete(DownloadFileStream.Name);

                                    DownloadCompletedArgs args = new DownloadCompletedArgs("Error: " + ex.Message, false, DownloadHTTPRequest.RequestUri.ToString(), FileID);
                                    OnDownloadCompleted.Invoke(this, args);
                                }
                            }

                            // Reached with the fields still set only after the inner catch. The
                            // response stream and response are then closed explicitly.
                            if (DownloadFileStream != null) DownloadResponseStream.Close();
                        }

                        if (DownloadFileStream != null) DownloadResponse.Close();
                    }
                }
                else
                {
                    NewMessageEventArgs argsmessage = new NewMessageEventArgs(DownloadHTTPRequest.RequestUri.ToString(), MessageCode.Error);
                    if (bDetailedLog == true) OnNewMessageReceived.Invoke(this, argsmessage);

                    DownloadCompletedArgs args = new DownloadCompletedArgs("Stop Request", false, DownloadHTTPRequest.RequestUri.ToString(), FileID);
                    OnDownloadCompleted.Invoke(this, args);
                }
            }
            catch (Exception e)
            {
                // Request, response or file-creation failures land here. No local file is deleted
                // on this path.
                NewMessageEventArgs argsmessage = new NewMessageEventArgs(DownloadHTTPRequest.RequestUri.ToString() + " : failed", MessageCode.Error);
                if (bDetailedLog == true) OnNewMessageReceived.Invoke(this, argsmessage);

                DownloadCompletedArgs args = new DownloadCompletedArgs("Error: " + e.Message, false, DownloadHTTPRequest.RequestUri.ToString(), FileID);
                OnDownloadCompleted.Invoke(this, args);
            }
        }

        string AdjustDir(string path)
        {
            // Adds a leading slash when one is missing, so "files/a" gives "/files/a".
            return ((path.StartsWith("/")) ? "" : "/") + path;
        }

    }

}
