/*
 * Shows a download run for one parameters file in a window. The constructor reads the parameters,
 * matches its station ids against the stations database, and builds a Download from the servers
 * database, the date span, the output folder and the proxy set in the application settings. The
 * Download's message and completion events become list lines through AddLine. Once the window is
 * shown, StartDownload runs on a background thread. Closing the window calls RemoveAllThread.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BRIDAVAN_Entity;
using Zalvalio;

namespace BRIDAVAN_MMI
{
    /// <summary>
    /// Window that downloads the stations of a parameters file and lists each message and each
    /// file's result as they arrive.
    /// </summary>
    public class DownloadForm : Form
    {
        #region Fields

        private ListBox ListMessages = new ListBox();
        private Download CDownload;
        private bool AddEphe, AddClk, AddBias;

        #endregion

        #region Constructor

        public DownloadForm(string parametersPath)
        {
            Text = "BRIDAVAN - " + parametersPath;
            Width = 900;
            Height = 500;
            ListMessages.Dock = DockStyle.Fill;
            Controls.Add(ListMessages);

            // The stations and servers database paths come from the application settings and are
            // resolved against the executable's folder by BuildPath.
            Parameters parameters = Parameters.Deserialize<Parameters>(parametersPath);
            StationCollection listStation = StationCollection.Deserialize<StationCollection>(BuildPath(ConfigurationManager.AppSettings["Stations"]));
            ServerCollection listServer = ServerCollection.DeserializeServer<ServerCollection>(BuildPath(ConfigurationManager.AppSettings["Servers"]));

            List<Station> stations = new List<Station>();
            foreach (string id in parameters.Stations.Split(';'))
            {
                // Ids are matched case-insensitively after trimming. "abcd; EFGH" looks up "abcd"
                // and "efgh". An id with no match is listed and left out, so the run goes on with
                // the stations that were found.
                Station sta = listStation.List_Station.Find(st => st.id.ToLower() == id.ToLower().Trim());
                if (sta != null)
                    stations.Add(sta);
                else
                    AddLine("The station " + id + " not found in the database");
            }
            // A missing FilesToRetain counts as empty. "SP3; clk" becomes ["sp3", "clk"], which
            // sets AddEphe and AddClk and leaves AddBias false.
            string[] filesToRetain = (parameters.FilesToRetain ?? "").ToLower().Split(';').Select(f => f.Trim()).ToArray();
            AddEphe = filesToRetain.Contains("sp3");
            AddClk = filesToRetain.Contains("clk");
            AddBias = filesToRetain.Contains("bias");
            // Every file name is added straight onto the output folder.
            string outPath = parameters.OutPath.EndsWith("\\") ? parameters.OutPath : parameters.OutPath + "\\";

            // Convert.ToDateTime reads both dates with the current culture's format.
            CDownload = new Download(listServer, Convert.ToDateTime(parameters.TempStartDate), Convert.ToDateTime(parameters.TempEndDate), outPath, stations, ConfigurationManager.AppSettings["proxy"]);
            CDownload.OnNewMessageReceived += (sender, e) => AddLine(e.Status + " : " + e.StatusMessage);
            CDownload.OnDownloadCompleted += (sender, e) => AddLine(e.DownloadStatus + " : " + e.Message);

            // The download starts only once the window is shown, so its handle exists and AddLine
            // can post lines to it.
            Shown += DownloadForm_Shown;
            // Asks the Download to remove its threads whether or not the run has ended.
            FormClosing += (sender, e) => CDownload.RemoveAllThread();
        }

        #endregion

        #region EventMethod

        private void DownloadForm_Shown(object sender, EventArgs e)
        {
            // The run happens off the window's thread so the window stays responsive. The thread
            // is a background thread, so it does not keep the process alive once the window is
            // gone.
            Thread thread = new Thread(() =>
            {
                CDownload.StartDownload(AddEphe, AddClk, AddBias);
                // Listed once StartDownload returns, whatever became of the files.
                AddLine("Download completed");
            });
            thread.IsBackground = true;
            thread.Start();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds a line to the list; messages come from worker threads, so they are handed to the
        /// window's thread without waiting for it.
        /// </summary>
        private void AddLine(string line)
        {
            // Lines raised in the constructor, such as unknown stations, arrive before the handle
            // exists and on the creating thread, so they are added directly.
            if (!IsHandleCreated)
            {
                ListMessages.Items.Add(line);
                return;
            }
            // After the window is disposed, late messages from the worker are dropped.
            if (!IsDisposed)
                BeginInvoke((MethodInvoker)(() => ListMessages.Items.Add(line)));
        }

        /// <summary>
        /// Path.Combine returns an absolute path unchanged, so the settings may also hold full
        /// paths.
        /// </summary>
        private static string BuildPath(string path)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        #endregion
    }
}
