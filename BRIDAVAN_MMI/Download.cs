/*
 * Downloads GNSS data files for a date range in phases: station observation files first, then
 * optional bias, clock and ephemeris products, then GPS and Glonass broadcast files. Each phase
 * starts at priority 0 and moves to the next server priority only for what failed. For stations,
 * the retry list is the set of stations whose files failed; for the other products it is a
 * per-type flag that the completion handler sets. Transfers run on an FTP or HTTP client whose
 * completion events count finished files, while the calling thread polls until that count reaches
 * the number queued. File IDs are collected through a phase, then reported and cleared at its end.
 */
using System;
using System.Collections.Generic;
using BRIDAVAN_Entity;
using Zalvalio;
using System.Windows.Forms;
using System.Threading;
using System.Configuration;

namespace BRIDAVAN_MMI
{
    /// <summary>
    /// StartDownload blocks its caller until every phase has finished, raising OnNewMessageReceived
    /// and OnDownloadCompleted as it goes.
    /// </summary>
    public class Download
    {
        #region Fields

        #region Private Fields

        /// <summary>
        /// Source of the station servers and the other-product servers; URLs are picked from it by
        /// server name and by priority.
        /// </summary>
        private ServerCollection ListServer;
        /// <summary>
        /// Stations whose file failed in the current pass; Download_Station turns this list into
        /// the next pass's station list.
        /// </summary>
        private List<Station> StationDwnError = new List<Station>();
        /// <summary>
        /// Stations still to be fetched; the Rinex loop in StartDownload keeps running until this
        /// list is empty.
        /// </summary>
        private List<Station> Station_Detected = new List<Station>();
        private DateTime StartDate, EndDate;
        private string OutFolder;
        private string Proxy;
        private FTPclient ftpClient;
        private HTTPclient httpClient;
        /// <summary>
        /// Set by the completion handler when a file of the matching type fails; StartDownload
        /// clears a flag before each pass and tries the next priority while it stays set.
        /// </summary>
        private bool EpheDwnError = true;
        private bool ClkDwnError = true;
        private bool BiasDwnError = true;
        private bool GpsDwnError = true;
        private bool GlonassDwnError = true;

        /// <summary>
        /// File IDs gathered across all priority passes of one phase, reported and cleared when
        /// that phase ends.
        /// </summary>
        private List<string> DataFiles_Downloaded = new List<string>();
        private List<string> DataFiles_NotDownloaded = new List<string>();

        /// <summary>
        /// TotDwd is the number of files queued in a pass and CountDwd the number of completion
        /// events received; the wait loops end when the two are equal.
        /// </summary>
        private int CountDwd, TotDwd;
        #endregion

        #endregion

        #region Events

        public event ThreadFTP.DownloadCompletedHandler OnDownloadCompleted;
        public event ThreadFTP.NewMessageHandler OnNewMessageReceived;

        #endregion Events

        #region Constructor

        public Download(ServerCollection m_ListServer, DateTime m_StartDate, DateTime m_EndDate, string m_OutFolder, List<Station> m_Station_Detected, string m_Proxy)
        {
            ListServer = m_ListServer;
            StartDate = m_StartDate;
            EndDate = m_EndDate;
            OutFolder = m_OutFolder;
            Station_Detected = m_Station_Detected;
            Proxy = m_Proxy;
            this.ftpClient = new FTPclient();
            this.httpClient = new HTTPclient();
            // Both clients feed the same two handlers, so FTP and HTTP transfers share one set of
            // counters and lists.
            this.ftpClient.OnNewMessageReceived += new ThreadFTP.NewMessageHandler(client_OnNewMessageReceived);
            this.ftpClient.OnDownloadCompleted += new ThreadFTP.DownloadCompletedHandler(client_OnDownloadCompleted);
            this.httpClient.OnNewMessageReceived += new ThreadHTTP.NewMessageHandler(client_OnNewMessageReceived);
            this.httpClient.OnDownloadCompleted += new ThreadHTTP.DownloadCompletedHandler(client_OnDownloadCompleted);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Queues one transfer per path built from the URL's format and the date range, and returns
        /// how many were queued so the caller can add it to TotDwd.
        /// </summary>
        private int Downloading(Url url, Station sta, string Proxy)
        {
            int i = 0;
            List<string> listurl = new List<string>();
            // Without a station, the range is widened by four hours on each side before the path
            // list is built.
            if (sta == null)
            {
                DateTime startDate = StartDate;
                DateTime endDate = EndDate;
                startDate = startDate.AddHours(-4);
                endDate = endDate.AddHours(4);
                listurl = Tools.Format.GetListUrlPath(url.Format, startDate, endDate, sta, url.Extension);
            }
            else
            {
                listurl = Tools.Format.GetListUrlPath(url.Format, StartDate, EndDate, sta, url.Extension);
            }
            // Exact, case-sensitive match: only "true" or "yes" turns detailed logging on.
            bool detailedLog = ConfigurationManager.AppSettings["detailedLog"] == "true" || ConfigurationManager.AppSettings["detailedLog"] == "yes";
            if (url.Value.StartsWith("https://") || url.Value.StartsWith("http://"))
            {
                httpClient.Hostname = url.Value;
                httpClient.Username = ConfigurationManager.AppSettings["user"];
                httpClient.Password = ConfigurationManager.AppSettings["password"];
                foreach (Item_Info item in Tools.Tools_BRIDAVAN.GetListItem(listurl))
                {
                    // Counted per queued item, so the return value matches the number of
                    // completion events the caller waits for.
                    i++;
                    httpClient.CurrentDirectory = item.FullName;
                    httpClient.Download(item.FullName, OutFolder, true, Proxy, sta.id, detailedLog);
                }
            }
            else
            {
                ftpClient.Hostname = url.Value;
                ftpClient.Username = ConfigurationManager.AppSettings["user"];
                ftpClient.Password = ConfigurationManager.AppSettings["password"];
                // Any setting other than exactly "active" leaves active mode off.
                bool activeMode = ConfigurationManager.AppSettings["ftpConnectionMode"] == "active";
                foreach (Item_Info item in Tools.Tools_BRIDAVAN.GetListItem(listurl))
                {
                    i++;
                    ftpClient.CurrentDirectory = item.FullName;
                    ftpClient.Download(item.FullName, OutFolder, true, Proxy, sta.id, activeMode, detailedLog);
                }
            }
            return i;
        }

        /// <summary>
        /// Fetches one non-station product from the server with the given priority and waits until
        /// all of its files have reported completion.
        /// </summary>
        private void DownloadOtherServer(int priority, UrlType type)
        {
            Url url = null;
            Station sta = null;
            switch (type)
            {
                case UrlType.GPS:
                    // Priority is stored as text, so it is trimmed and parsed before comparing; "
                    // 1 " matches priority 1.
                    url = ListServer.Other_Server.BroadcastServers.Gps_Urls.Find(delegate(Url url2) { return Convert.ToInt32(url2.Priority.Trim()) == priority; });
                    sta = new Station();
                    // A fixed id stands in for a station, so the clients receive an id even for
                    // products not tied to a station.
                    sta.id = "brdc";
                    break;
                case UrlType.Glonass:
                    url = ListServer.Other_Server.BroadcastServers.Glonass_Urls.Find(delegate(Url url2) { return Convert.ToInt32(url2.Priority.Trim()) == priority; });
                    sta = new Station();
                    sta.id = "brdc";
                    break;
                case UrlType.Ephe:
                    url = ListServer.Other_Server.Ephemeris_Urls.Find(delegate(Url url2) { return Convert.ToInt32(url2.Priority.Trim()) == priority; });
                    sta = new Station();
                    sta.id = "ephe";
                    break;
                case UrlType.Clk:
                    url = ListServer.Other_Server.Clock_Urls.Find(delegate(Url url2) { return Convert.ToInt32(url2.Priority.Trim()) == priority; });
                    sta = new Station();
                    sta.id = "clck";
                    break;
                case UrlType.Bias:
                    url = ListServer.Other_Server.Bias_Urls.Find(delegate(Url url2) { return Convert.ToInt32(url2.Priority.Trim()) == priority; });
                    sta = new Station();
                    sta.id = "bias";
                    break;
            }
            // When no URL has this priority, nothing is queued and the type's error flag stays
            // false, which ends the caller's retry loop.
            if (url != null)
            {
                // Counters are reset before queuing so that completions from an earlier pass
                // cannot count toward this one.
                CountDwd = 0; TotDwd = 0;
                TotDwd += Downloading(url, sta, Proxy);
                while (TotDwd != CountDwd) Thread.Sleep(500);
            }
        }



        /// <summary>
        /// Runs one pass over the given stations at one priority, waits for all their transfers,
        /// then keeps only the failed stations for the next pass.
        /// </summary>
        private void Download_Station(List<Station> liststa, int priority)
        {
            TotDwd = 0; CountDwd = 0;
            foreach (Station sta in liststa)
            {
                // The station's server is found by a case-insensitive name match, then its URL for
                // this priority is taken.
                Url url = ListServer.Station_Server.List_Server.Find(delegate(Server st) { return st.Name.ToLower() == sta.ServerName.ToLower(); }).Urls.Find(delegate(Url url2) { return Convert.ToInt32(url2.Priority.Trim()) == priority; });
                // A station whose server has no URL at this priority queues nothing and never
                // reaches the failure list, so it drops out of later passes.
                if (url != null)
                {
                    TotDwd += Downloading(url, sta, Proxy);
                }
            }
            while (TotDwd != CountDwd) Thread.Sleep(500);
            // If nothing failed, the new list is empty and the Rinex loop in StartDownload stops;
            // otherwise only the failed stations are tried at the next priority.
            Station_Detected = StationDwnError;
            StationDwnError = new List<Station>();
        }

        #endregion

        #region EventMethod

        /// <summary>
        /// Called once per queued file, on success or failure. CountDwd must be incremented on both
        /// paths, or the wait loops would never end. Transfers end on several worker threads at
        /// once: one call at a time keeps the counters and the lists whole.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void client_OnDownloadCompleted(object sender, DownloadCompletedArgs e)
        {
            // A file counts as failed only when its status is not "Successful" and
            // DownloadCompleted is false.
            if (e.DownloadStatus != "Successful" && !e.DownloadCompleted)
            {

                // The checks run in this order and the first match wins, so a message matching a
                // station pattern is never tested against the product patterns below.
                if (e.Message.Contains("d.Z") || e.Message.Contains("o.Z") || e.Message.Contains("d.gz") || e.Message.Contains("o.gz") || e.Message.Contains("crx") || e.Message.Contains("rnx"))
                {
                    string[] filesplit = e.Message.Split('/');
                    // The station code is the first four characters of the last path segment,
                    // lowercased; for ".../abcd0010.rnx" that gives "abcd", which is then matched
                    // against station ids by substring.
                    string sta = filesplit[filesplit.Length - 1].Substring(0, 4);
                    sta = sta.ToLower();
                    Station s = Station_Detected.Find(delegate (Station st) { return st.id.ToLower().Contains(sta); });
                    if (!StationDwnError.Contains(s))
                        StationDwnError.Add(s);
                }
                else if (e.Message.Contains("clk.Z"))
                {
                    ClkDwnError = true;
                }
                else if (e.Message.Contains("CLK.gz"))
                {
                    ClkDwnError = true;
                }
                else if (e.Message.Contains("BIA.GZ"))
                {
                    BiasDwnError = true;
                }
                else if (e.Message.Contains("sp3.Z"))
                {
                    EpheDwnError = true;
                }
                else if (e.Message.Contains("n.Z"))
                {
                    GpsDwnError = true;
                }
                else if (e.Message.Contains("g.Z"))
                {
                    GlonassDwnError = true;
                }
                // The ID is added once, even if the same file fails at several priorities.
                if (!DataFiles_NotDownloaded.Contains(e.FileID))
                    DataFiles_NotDownloaded.Add(e.FileID);
            }
            else
            {
                // A file that failed at one priority and succeeded at a later one ends up only in
                // the downloaded list.
                if (DataFiles_NotDownloaded.Contains(e.FileID))
                    DataFiles_NotDownloaded.Remove(e.FileID);

                if (!DataFiles_Downloaded.Contains(e.FileID))
                    DataFiles_Downloaded.Add(e.FileID);
            }
            // Incrementing after the bookkeeping means that once the waiting loop sees the counts
            // equal, the lists and flags already reflect this file.
            CountDwd += 1;
            // TotDwd is passed along so subscribers can show progress against the number queued in
            // the current pass.
            OnDownloadCompleted(TotDwd, e);
        }

        /// <summary>
        /// Relays messages from both clients to this class's subscribers unchanged.
        /// </summary>
        private void client_OnNewMessageReceived(object sender, NewMessageEventArgs e)
        {
            OnNewMessageReceived(sender, e);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the phases in a fixed order (Rinex, bias, clock, ephemeris, GPS, Glonass); only
        /// bias, clock and ephemeris can be skipped.
        /// </summary>
        public void StartDownload(bool AddEphe, bool AddClk, bool AddBias)
        {
            int priority = 0;
            #region Rinex
            OnNewMessageReceived(this, new NewMessageEventArgs("Downloading Rinex Files", MessageCode.Info));
            // Each pass uses the next priority; for example, stations that fail at priority 0 are
            // retried at priority 1, and so on until no station is left.
            while (Station_Detected.Count > 0)
            {
                Download_Station(Station_Detected, priority);
                priority += 1;
            }
            // Failures are listed first, then successes, using the IDs gathered over every pass of
            // this phase.
            foreach (string str in DataFiles_NotDownloaded)
            {
                OnNewMessageReceived(this, new NewMessageEventArgs("Downloading station " + str + " : failed", MessageCode.Info));
            }
            foreach (string str in DataFiles_Downloaded)
            {
                OnNewMessageReceived(this, new NewMessageEventArgs("Downloading station " + str + " : complete", MessageCode.Info));
            }
            // Cleared so the next phase reports only its own files.
            DataFiles_Downloaded.Clear();
            DataFiles_NotDownloaded.Clear();
            #endregion
            #region Station Bias
            if (AddBias)
            {
                OnNewMessageReceived(this, new NewMessageEventArgs("Downloading Bias Files", MessageCode.Info));
                priority = 0;
                BiasDwnError = true;
                // Starts true so at least one pass runs at priority 0; it continues only while a
                // bias file fails in the pass just run.
                while (BiasDwnError)
                {
                    BiasDwnError = false;
                    DownloadOtherServer(priority, UrlType.Bias);
                    priority++;
                }
                foreach (string str in DataFiles_NotDownloaded)
                {
                    OnNewMessageReceived(this, new NewMessageEventArgs("Downloading Bias " + str + " : failed", MessageCode.Info));
                }
                foreach (string str in DataFiles_Downloaded)
                {
                    OnNewMessageReceived(this, new NewMessageEventArgs("Downloading Bias " + str + " : complete", MessageCode.Info));
                }
                DataFiles_Downloaded.Clear();
                DataFiles_NotDownloaded.Clear();
            }
            #endregion
            #region Station Clock
            if (AddClk)
            {
                OnNewMessageReceived(this, new NewMessageEventArgs("Downloading Clock Files", MessageCode.Info));
                priority = 0;
                ClkDwnError = true;
                while (ClkDwnError)
                {
                    ClkDwnError = false;
                    DownloadOtherServer(priority, UrlType.Clk);
                    priority++;
                }
                foreach (string str in DataFiles_NotDownloaded)
                {
                    OnNewMessageReceived(this, new NewMessageEventArgs("Downloading Clock " + str + " : failed", MessageCode.Info));
                }
                foreach (string str in DataFiles_Downloaded)
                {
                    OnNewMessageReceived(this, new NewMessageEventArgs("Downloading Clock " + str + " : complete", MessageCode.Info));
                }
                DataFiles_Downloaded.Clear();
                DataFiles_NotDownloaded.Clear();
            }
            #endregion
            #region Station Ephe
            if (AddEphe)
            {
                OnNewMessageReceived(this, new NewMessageEventArgs("Downloading Ephemeris Files", MessageCode.Info));
                priority = 0;
                EpheDwnError = true;
                // && binds tighter than ||. When "ixgnss" is "rd", priorities 0 to 99 are all
                // tried whatever the flag says. Otherwise the loop continues while EpheDwnError is
                // true: it is cleared before each pass, so only a failure in that pass sets it again.
                while (EpheDwnError || priority < 100 && ConfigurationManager.AppSettings["ixgnss"] == "rd")
                {
                    EpheDwnError = false;
                    DownloadOtherServer(priority, UrlType.Ephe);
                    priority++;
                }
                foreach (string str in DataFiles_NotDownloaded)
                {
                    OnNewMessageReceived(this, new NewMessageEventArgs("Downloading Ephemeris " + str + " : failed", MessageCode.Info));
                }
                foreach (string str in DataFiles_Downloaded)
                {
                    OnNewMessageReceived(this, new NewMessageEventArgs("Downloading Ephemeris " + str + " : complete", MessageCode.Info));
                }
                DataFiles_Downloaded.Clear();
                DataFiles_NotDownloaded.Clear();
            }
            #endregion
            #region GPS
            // GPS and Glonass broadcast files are fetched on every call, whatever the flags passed
            // in.
            OnNewMessageReceived(this, new NewMessageEventArgs("Downloading GPS Files", MessageCode.Info));
            priority = 0;
            GpsDwnError = true;
            while (GpsDwnError)
            {
                GpsDwnError = false;
                DownloadOtherServer(priority, UrlType.GPS);
                priority++;
            }
            foreach (string str in DataFiles_NotDownloaded)
            {
                OnNewMessageReceived(this, new NewMessageEventArgs("Downloading GPS " + str + " : failed", MessageCode.Info));
            }
            foreach (string str in DataFiles_Downloaded)
            {
                OnNewMessageReceived(this, new NewMessageEventArgs("Downloading GPS " + str + " : complete", MessageCode.Info));
            }
            DataFiles_Downloaded.Clear();
            DataFiles_NotDownloaded.Clear();
            #endregion
            #region Glonass
            OnNewMessageReceived(this, new NewMessageEventArgs("Downloading Glonass Files", MessageCode.Info));
            priority = 0;
            GlonassDwnError = true;
            while (GlonassDwnError)
            {
                GlonassDwnError = false;
                DownloadOtherServer(priority, UrlType.Glonass);
                priority++;
            }
            foreach (string str in DataFiles_NotDownloaded)
            {
                OnNewMessageReceived(this, new NewMessageEventArgs("Downloading Glonass " + str + " : failed", MessageCode.Info));
            }
            foreach (string str in DataFiles_Downloaded)
            {
                OnNewMessageReceived(this, new NewMessageEventArgs("Downloading Glonass " + str + " : complete", MessageCode.Info));
            }
            DataFiles_Downloaded.Clear();
            DataFiles_NotDownloaded.Clear();
            #endregion
        }

        /// <summary>
        /// Calls RemoveAll on both the FTP and the HTTP client, covering transfers of either kind.
        /// </summary>
        public void RemoveAllThread()
        {
            ftpClient.RemoveAll();
            httpClient.RemoveAll();
        }

        #endregion

    }
}
