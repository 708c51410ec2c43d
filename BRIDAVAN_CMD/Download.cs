/*
 * Downloads station data files and auxiliary files (bias, clock, ephemeris, GPS and Glonass
 * broadcast) for a date range from servers ranked by priority, over HTTP or FTP. StartDownload
 * drives each phase in turn, trying priority 0, then 1 and so on while files still fail.
 * Downloading queues transfers on a client and returns how many it queued, and the calling method
 * busy-waits until client_OnDownloadCompleted has raised CountDwd to that number. The completion
 * handler records failures, either as stations to retry or as per-kind error flags, and keeps the
 * downloaded and not-downloaded lists of file IDs that each phase logs and then clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRIDAVAN_Entity;
using Zalvalio;
using Tools;
using System.Configuration;
using System.Threading;

namespace BRIDAVAN_CMD
{
    public class Download
    {
        #region ATTRIBUTES
        //Attributes
        private ServerCollection ListServer;
        /// <summary>
        /// Stations with at least one failed file in the current pass; Download_Station hands it
        /// over as the next pass's Station_Detected.
        /// </summary>
        private List<Station> StationDwnError = new List<Station>();
        /// <summary>
        /// Stations still to download; the completion handler also searches it to map a failed file
        /// name back to its station.
        /// </summary>
        private List<Station> Station_Detected = new List<Station>();

        private DateTime StartDate;
        private DateTime EndDate;
        /// <summary>
        /// Each flag is set by the completion handler when a file of its kind fails, and tells
        /// StartDownload to try the next priority; the phase loops reset it before each attempt.
        /// </summary>
        private bool EpheDwnError = true;
        private bool ClkDwnError = true;
        private bool BiasDwnError = true;
        private bool GpsDwnError = true;
        private bool GlonassDwnError = true;

        private string OutFolder;
        private List<string> m_StationsDownloaded = new List<string>();
        private List<string> DataFiles_Downloaded = new List<string>();
        private List<string> DataFiles_NotDownloaded = new List<string>();
        /// <summary>
        /// Number of completion events since the last reset, compared with the number of queued
        /// transfers to know when a batch has finished.
        /// </summary>
        private int CountDwd = 0;

        FTPclient ftpClient;
        HTTPclient httpClient;

        //Accessor
        public List<string> StationsDownloaded
        {
            get { return m_StationsDownloaded; }
        }
        #endregion


        /// <summary>
        /// La classe Download permet le téléchargement du jeu de données des stations
        /// en prenant en Parametre la collection des serveurs,
        /// la date de début, la date de fin, le dossier de téléchargement et les stations a télécharger
        /// </summary>
        /// <param name="m_ListServer"></param>
        /// <param name="m_StartDate"></param>
        /// <param name="m_EndDate"></param>
        /// <param name="m_OutFolder"></param>
        /// <param name="m_Station_Detected"></param>
        public Download(ServerCollection m_ListServer, DateTime m_StartDate, DateTime m_EndDate, String m_OutFolder, List<Station> m_Station_Detected)
        {
            this.ListServer = m_ListServer;
            this.StartDate = m_StartDate;
            this.EndDate = m_EndDate;
            this.OutFolder = m_OutFolder;
            this.Station_Detected = m_Station_Detected;
        }

        /// <summary>
        /// Meth permettant la telechargement des station du dossier
        /// </summary>
        /// <param name="url"></param>
        /// <param name="sta"></param>
        private Int32 Downloading(Url url, Station sta, string Proxy)
        {
            int count = 0;
            List<string> listPath = new List<string>();
            if (sta == null)
            {
                DateTime DTstart = StartDate;
                DateTime DTEnd = EndDate;
                DTstart = DTstart.AddHours(-4);
                DTEnd = DTEnd.AddHours(4);
                listPath = Format.GetListUrlPath(url.Format, DTstart, DTEnd, sta, url.Extension);
            }
            else
            {
                // Builds the list of remote paths for every file the URL's format yields between
                // StartDate and EndDate for this station.
                listPath = Format.GetListUrlPath(url.Format, StartDate, EndDate, sta, url.Extension);
            }
            // The scheme picks the client: an http or https URL goes to HTTPclient, and anything
            // else is treated as FTP.
            if (url.Value.StartsWith("https://") || url.Value.StartsWith("http://"))
            {
                httpClient = new HTTPclient(url.Value, ConfigurationManager.AppSettings["user"], ConfigurationManager.AppSettings["password"]);

                //attach events handlers
                httpClient.OnNewMessageReceived += new ThreadHTTP.NewMessageHandler(client_OnNewMessageReceived);
                httpClient.OnDownloadCompleted += new ThreadHTTP.DownloadCompletedHandler(client_OnDownloadCompleted);
                // Each queued item adds one to count, and each triggers exactly one completion
                // event that the waiting caller relies on to finish.
                foreach (Item_Info item in Tools_BRIDAVAN.GetListItem(listPath))
                {
                    count++;
                    //Download the requested file
                    httpClient.CurrentDirectory = item.FullName;
                    httpClient.Download(item.FullName, OutFolder, true, Proxy, sta.id, true);
                }
            }
            else
            {
                ftpClient = new FTPclient(url.Value, ConfigurationManager.AppSettings["user"], ConfigurationManager.AppSettings["password"]);
                //attach events handlers
                ftpClient.OnNewMessageReceived += new ThreadFTP.NewMessageHandler(client_OnNewMessageReceived);
                ftpClient.OnDownloadCompleted += new ThreadFTP.DownloadCompletedHandler(client_OnDownloadCompleted);

                // Active mode is used only when the setting is exactly "active"; a missing or
                // different value gives passive mode.
                bool ActiveMode = ConfigurationManager.AppSettings["ftpConnectionMode"] == "active";
                foreach (Item_Info item in Tools_BRIDAVAN.GetListItem(listPath))
                {
                    count++;
                    //Download the requested file
                    ftpClient.CurrentDirectory = item.FullName;
                    ftpClient.Download(item.FullName, OutFolder, true, Proxy, sta.id, ActiveMode, true);
                }
            }
            // The count is only the number of transfers queued, since they finish later on other
            // threads.
            return count;
        }

        /// <summary>
        /// Meth permettant le telechargement des fichiers annexes (ephemerides, horloges, biais, navigation GPS et Glonass)
        /// </summary>
        /// <param name="priority"></param>
        /// <param name="type"></param>
        private void DownloadOtherServer(int priority, UrlType type)
        {
            Url url = null;
            Station station = null;
            // Each kind reads its own URL list and gets a placeholder station whose id goes into
            // the path format and into the transfer; an unknown type leaves url null and does
            // nothing.
            switch (type)
            {
                case UrlType.GPS:
                    url = ListServer.Other_Server.BroadcastServers.Gps_Urls.Find(url1 => Convert.ToInt32(url1.Priority.Trim()) == priority);
                    station = new Station();
                    station.id = "brdc";
                    break;

                case UrlType.Glonass:
                    url = ListServer.Other_Server.BroadcastServers.Glonass_Urls.Find(url1 => Convert.ToInt32(url1.Priority.Trim()) == priority);
                    station = new Station();
                    station.id = "brdc";
                    break;

                case UrlType.Ephe:
                    url = ListServer.Other_Server.Ephemeris_Urls.Find(url1 => Convert.ToInt32(url1.Priority.Trim()) == priority);
                    station = new Station();
                    station.id = "ephe";
                    break;

                case UrlType.Clk:
                    url = ListServer.Other_Server.Clock_Urls.Find(url1 => Convert.ToInt32(url1.Priority.Trim()) == priority);
                    station = new Station();
                    station.id = "clck";
                    break;

                case UrlType.Bias:
                    url = ListServer.Other_Server.Bias_Urls.Find(url1 => Convert.ToInt32(url1.Priority.Trim()) == priority);
                    station = new Station();
                    station.id = "bias";
                    break;
            }
            // No URL at this priority means the list is exhausted: nothing runs, the caller's
            // error flag stays false and its retry loop ends.
            if (url != null)
            {
                int count = 0;
                // The counter is reset before queuing so the wait compares only this batch's
                // completions.
                CountDwd = 0;
                string ProxyAddr = ConfigurationManager.AppSettings["proxy"];
                count += Downloading(url, station, ProxyAddr);
                // Blocks until every queued transfer has reported completion, successful or not.
                while (count != CountDwd) { Thread.Sleep(500); }
            }
        }

        /// <summary>
        /// Permet la telechargement d'une liste de station.
        /// </summary>
        private void Download_Station(List<Station> liststa, int priority)
        {
            int count = 0;
            foreach (Station sta in liststa)
            {
                Url url;
                // Finds the station's own server by case-insensitive name, then the URL on it with
                // the requested priority; a station with no URL at this priority queues nothing
                // and is not carried into the next pass.
                url = ListServer.Station_Server.List_Server.Find(st => st.Name.ToLower() == sta.ServerName.ToLower()).Urls.Find(url1 => Convert.ToInt32(url1.Priority.Trim()) == priority);
                if (url != null)
                {
                    string ProxyAddr = ConfigurationManager.AppSettings["proxy"];
                    count += Downloading(url, sta, ProxyAddr);
                }
            }
            // Waits for all transfers of every station in this pass before the failed list is
            // read.
            while (count != CountDwd)
            {
                Thread.Sleep(500);
            }
            // The stations that failed become the list for the next priority, so StartDownload
            // stops once a pass has no failures.
            Station_Detected = StationDwnError;
            CountDwd = 0;
            // A fresh list is needed because Station_Detected now refers to the old one; calling
            // Clear would empty the next pass's work as well.
            StationDwnError = new List<Station>();
        }

        #region Evenement
        // Transfers end on several worker threads at once: one call at a time keeps the counter and
        // the lists whole.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void client_OnDownloadCompleted(object sender, DownloadCompletedArgs e)
        {
            // A transfer counts as failed only when its status is not "Successful" and it is not
            // flagged complete; anything else is handled as a success.
            if (e.DownloadStatus != "Successful" && e.DownloadCompleted == false)
            {
                // Station data names are checked first, so the first matching pattern wins and a
                // failed station file never sets an auxiliary flag.
                if (e.Message.Contains("d.Z") || e.Message.Contains("o.Z") || e.Message.Contains("d.gz") || e.Message.Contains("o.gz") || e.Message.Contains("crx") || e.Message.Contains("rnx"))
                {

                    string[] filesplit = e.Message.Split('/');
                    // The first four characters of the file name identify the station, e.g.
                    // ".../abcdfile.d.gz" gives "abcd", which is then matched against ids that
                    // contain it.
                    string s = filesplit[filesplit.Length - 1].Substring(0, 4);
                    s = s.ToLower();
                    var St = Station_Detected.Find(st => st.id.ToLower().Contains(s));
                    // A station with several failed files is added only once, so the next pass
                    // retries it one time.
                    if (!StationDwnError.Contains(St))
                    {
                        StationDwnError.Add(St);
                    }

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
                // A file ID is listed once even if it fails on several priorities.
                if (!DataFiles_NotDownloaded.Contains(e.FileID))
                {
                    DataFiles_NotDownloaded.Add(e.FileID);
                }
            }
            else
            {
                // The last path segment, i.e. the file name, is recorded as downloaded.
                m_StationsDownloaded.Add(e.Message.Split('/')[e.Message.Split('/').Length - 1]);

                // A file that failed on an earlier priority and succeeds now moves from the failed
                // list to the downloaded list, so it is logged only as complete.
                if (DataFiles_NotDownloaded.Contains(e.FileID))
                {
                    DataFiles_NotDownloaded.Remove(e.FileID);
                }
                if (!DataFiles_Downloaded.Contains(e.FileID))
                {
                    DataFiles_Downloaded.Add(e.FileID);
                }
            }
            // Counted for failures and successes alike, so waiting callers can finish whatever the
            // outcome.
            CountDwd++;
        }

        private void client_OnNewMessageReceived(object sender, NewMessageEventArgs e)
        {
            // Progress and status messages from both clients go straight to the command-line
            // logger.
            Log_CMD.FormatLogger(e.Status, e.StatusMessage);
        }
        #endregion

        /// <summary>
        /// Meth de lancement del  telechargement des donnees des stations a traiter
        /// </summary>
        public void StartDownload(bool AddEphe, bool AddClk, bool AddBias)
        {
            // Priority index, starting at 0 and rising by one for each retry pass.
            int i = 0;
            /*Station telechargement*/
            Log_CMD.FormatLogger(MessageCode.Info, "Downloading Rinex Files");
            // Each pass retries the stations that failed in the previous pass on their
            // next-priority URL, e.g. failures at priority 0 go to priority 1.
            while (Station_Detected.Count > 0)
            {
                Download_Station(Station_Detected, i);
                i++;
            }
            // The two lists cover every pass of this phase and are cleared afterwards, so each
            // later phase logs only its own files.
            foreach (string file in DataFiles_NotDownloaded)
            {
                Log_CMD.FormatLogger(MessageCode.Info, "Downloading station " + file + " : failed");
            }
            foreach (string file in DataFiles_Downloaded)
            {
                Log_CMD.FormatLogger(MessageCode.Info, "Downloading station " + file + " : complete");
            }
            DataFiles_Downloaded.Clear();
            DataFiles_NotDownloaded.Clear();
            /*Download Clock Bias File*/

            if (AddBias)
            {
                i = 0;
                // The flag starts true to enter the loop and is set false before each attempt;
                // only a failed bias file sets it again, which moves the loop on to the next
                // priority.
                BiasDwnError = true;
                Log_CMD.FormatLogger(MessageCode.Info, "Downloading Clock Bias Files");
                while (BiasDwnError == true)
                {
                    BiasDwnError = false;
                    DownloadOtherServer(i, UrlType.Bias);
                    i++;
                }

                foreach (string file in DataFiles_NotDownloaded)
                {
                    Log_CMD.FormatLogger(MessageCode.Info, "Downloading Clock Bias " + file + " : failed");
                }
                foreach (string file in DataFiles_Downloaded)
                {
                    Log_CMD.FormatLogger(MessageCode.Info, "Downloading Clock Bias " + file + " : complete");
                }
                DataFiles_Downloaded.Clear();
                DataFiles_NotDownloaded.Clear();
            }

            /*Download Clock File*/
            if (AddClk)
            {
                i = 0;
                ClkDwnError = true;
                Log_CMD.FormatLogger(MessageCode.Info, "Downloading Clock Files");
                while (ClkDwnError == true)
                {
                    ClkDwnError = false;
                    DownloadOtherServer(i, UrlType.Clk);
                    i++;
                }
                foreach (string file in DataFiles_NotDownloaded)
                {
                    Log_CMD.FormatLogger(MessageCode.Info, "Downloading Clock " + file + " : failed");
                }
                foreach (string file in DataFiles_Downloaded)
                {
                    Log_CMD.FormatLogger(MessageCode.Info, "Downloading Clock " + file + " : complete");
                }
                DataFiles_Downloaded.Clear();
                DataFiles_NotDownloaded.Clear();
            }
            /*Download Ephemerides File*/
            if (AddEphe)
            {
                i = 0;
                EpheDwnError = true;
                Log_CMD.FormatLogger(MessageCode.Info, "Downloading Ephemeris Files");
                // When the "ixgnss" setting equals "rd", the loop also keeps going until index
                // 100, so ephemeris sources from priority 0 to 99 are tried even after a success.
                while (EpheDwnError == true || (i < 100 && ConfigurationManager.AppSettings["ixgnss"] == "rd"))
                {
                    EpheDwnError = false;
                    DownloadOtherServer(i, UrlType.Ephe);
                    i++;
                }
                foreach (string file in DataFiles_NotDownloaded)
                {
                    Log_CMD.FormatLogger(MessageCode.Info, "Downloading Ephemeris " + file + " : failed");
                }
                foreach (string file in DataFiles_Downloaded)
                {
                    Log_CMD.FormatLogger(MessageCode.Info, "Downloading Ephemeris " + file + " : complete");
                }
                DataFiles_Downloaded.Clear();
                DataFiles_NotDownloaded.Clear();
            }
            /*GPS*/
            i = 0;
            // GPS and Glonass broadcast files are always fetched, whatever the three flags passed
            // in.
            GpsDwnError = true;
            Log_CMD.FormatLogger(MessageCode.Info, "Downloading GPS Files");
            while (GpsDwnError == true)
            {
                GpsDwnError = false;
                DownloadOtherServer(i, UrlType.GPS);
                i++;
            }
            foreach (string file in DataFiles_NotDownloaded)
            {
                Log_CMD.FormatLogger(MessageCode.Info, "Downloading GPS " + file + " : failed");
            }
            foreach (string file in DataFiles_Downloaded)
            {
                Log_CMD.FormatLogger(MessageCode.Info, "Downloading GPS " + file + " : complete");
            }
            DataFiles_Downloaded.Clear();
            DataFiles_NotDownloaded.Clear();

            /*Glonass*/
            i = 0;
            GlonassDwnError = true;
            Log_CMD.FormatLogger(MessageCode.Info, "Downloading Glonass Files");
            while (GlonassDwnError == true)
            {
                GlonassDwnError = false;
                DownloadOtherServer(i, UrlType.Glonass);
                i++;
            }
            foreach (string file in DataFiles_NotDownloaded)
            {
                Log_CMD.FormatLogger(MessageCode.Info, "Downloading Glonass " + file + " : failed");
            }
            foreach (string file in DataFiles_Downloaded)
            {
                Log_CMD.FormatLogger(MessageCode.Info, "Downloading Glonass " + file + " : complete");
            }
            DataFiles_Downloaded.Clear();
            DataFiles_NotDownloaded.Clear();
        }
        /// <summary>
        /// Arrete tous les telechargements en cours
        /// </summary>
        public void RemoveAllThread()
        {
            // The clients share one queue for each protocol, so the ones stored by the last
            // Downloading call stop every transfer.
            if (ftpClient != null)
            {
                ftpClient.RemoveAll();
            }
            if (httpClient != null)
            {
                httpClient.RemoveAll();
            }
        }
    }
}
