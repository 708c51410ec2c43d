/*
 * Queues HTTP downloads for one host and user. Download resolves the remote path against
 * CurrentDirectory and builds an HttpWebRequest with credentials and proxy settings. It then wraps
 * the request in a ThreadHTTP and adds it to a static WorkQueue that every HTTPclient instance
 * shares. The outcome arrives later through OnDownloadCompleted, re-raised with the ThreadHTTP as
 * sender. RemoveAll empties the shared queue and waits for busy workers.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

using Threading;

namespace Zalvalio
{
	public class HTTPclient
	{

		private string _password;
		private string _hostname;
		private string _username;
		private string _lastDirectory = "";
		private string _currentDirectory = "/";
		private string _WelcomeMessage;
		private string _ExitMessage;
		public event ThreadHTTP.DownloadCompletedHandler OnDownloadCompleted;
		public event ThreadHTTP.NewMessageHandler OnNewMessageReceived;


		/// <summary>
		/// Static and shared by all instances. The first client built makes it, and every later
		/// client queues onto it.
		/// </summary>
		private static WorkQueue HTTPDownload;

		public string Hostname
		{
			get
			{
				if (_hostname.StartsWith("https://")) { return _hostname; }
				if (_hostname.StartsWith("http://")) { return _hostname; }
				return "https://" + _hostname;
			}
			set { _hostname = value; }
		}

		public string Username
		{
			get
			{
				if (_username != "") { return _username; }
				return "anonymous";
			}
			set { _username = value; }
		}

		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		public string CurrentDirectory
		{
			get
			{
				return _currentDirectory + (_currentDirectory.EndsWith("/") ? "" : "/");
			}
			set
			{
				if (!value.StartsWith("/")) throw new ApplicationException("Directory should start with /");
				_currentDirectory = value;
			}
		}

		public string WelcomeMessage
		{
			get { return _WelcomeMessage; }
			set { _WelcomeMessage = value; }
		}

		public string ExitMessage
		{
			get { return _ExitMessage; }
			set { _ExitMessage = value; }
		}


		public HTTPclient()
		{
			// Only the first construction creates and configures the shared queue. Later clients
			// reuse it.
			if (HTTPDownload != null) return;
			HTTPDownload = new WorkQueue();
			HTTPDownload.ConcurrentLimit = 100;
			((WorkThreadPool)HTTPDownload.WorkerPool).MaxThreads = 5;
			HTTPDownload.AllWorkCompleted += HTTPDownload_AllWorkCompleted;
		}

		public HTTPclient(string Hostname) : this()
		{
			_hostname = Hostname;
		}

		public HTTPclient(string Hostname, string Username, string Password) : this()
		{
			_hostname = Hostname;
			_username = Username;
			_password = Password;
		}

		void HTTPDownload_AllWorkCompleted(object sender, EventArgs e)
		{
		}

		public void RemoveAll()
		{
			HTTPDownload.Clear();
			for (int i = 0; i < ((WorkThreadPool)HTTPDownload.WorkerPool).MaxThreads; i++)
			{
				WorkThreadPool.WorkThread wkthread = null;
				try
				{
					// A slot with no worker throws here and leaves wkthread null, so that slot is
					// skipped.
					wkthread = (WorkThreadPool.WorkThread)((WorkThreadPool)HTTPDownload.WorkerPool).Workers[i];
				}
				catch { }
				if (wkthread != null)
				{
					wkthread.Stop();
					// After Stop, the current item is polled once a second until it leaves
					// Running. This blocks the caller for at least a second for each worker that
					// holds an item.
					ThreadHTTP m_threadHTTP = (ThreadHTTP)wkthread.GetWork();
					if (m_threadHTTP != null)
					{
						Thread.Sleep(1000);
						while (m_threadHTTP.State == WorkItemState.Running)
						{
							Thread.Sleep(1000);
						}
					}

				}
			}
			((WorkThreadPool)HTTPDownload.WorkerPool).Workers.Clear();
		}

		public bool Download(string sourceFilename, string localFilename, bool PermitOverwrite, string Proxy, string Station, bool detailedLog)
		{
			FileInfo targetFI = new FileInfo(localFilename);
			return Download(sourceFilename, targetFI, PermitOverwrite, Proxy, Station, detailedLog);
		}

		public bool Download(string sourceFilename, FileInfo targetFI, bool PermitOverwrite, string Proxy, string station, bool detailedLog)
		{
			try
			{
				if (targetFI.Exists && !PermitOverwrite)
				{
					throw new ApplicationException("Target file already exists");
				}
				if (sourceFilename.Trim() == "")
				{
					throw new ApplicationException("File not specified");
				}

				string targetPath;
				// A name containing a slash is rooted, so "files/a.bin" becomes "/files/a.bin". A
				// bare "a.bin" is appended to CurrentDirectory.
				if (sourceFilename.Contains("/"))
				{
					targetPath = AdjustDir(sourceFilename);
				}
				else
				{
					targetPath = CurrentDirectory + sourceFilename;
				}

				string sourceURI = Hostname + targetPath;

				HttpWebRequest httpWebRequest = GetRequest(sourceURI);

				// Proxy is a host and port without a scheme. A null proxy keeps the request from
				// using any default proxy.
				if (Proxy != null && Proxy != "")
				{
					IWebProxy proxy = new WebProxy(new Uri("http://" + Proxy));
					httpWebRequest.Proxy = proxy;
				}
				else
				{
					httpWebRequest.Proxy = null;
				}

				// station becomes the worker's file ID and is echoed in
				// DownloadCompletedArgs.FileID.
				ThreadHTTP myhttpthread = new ThreadHTTP(targetFI, httpWebRequest, station, detailedLog);
				myhttpthread.OnDownloadCompleted += m_ThreadHTTP_OnDownloadCompleted;

				// The worker raises progress messages only when detailedLog is set, matching this
				// conditional subscription.
				if (detailedLog == true) myhttpthread.OnNewMessageReceived += m_ThreadHTTP_OnNewMessageReceived;

				// The lock is on the static queue, so adds from all instances are serialised.
				lock (HTTPDownload)
				{
					HTTPDownload.Add(myhttpthread);
					HTTPDownload.Resume();
				}

				// True only means the download was queued. The result comes through
				// OnDownloadCompleted.
				return true;
			}
			catch
			{
				return false;
			}
		}

		void m_ThreadHTTP_OnNewMessageReceived(object sender, NewMessageEventArgs e)
		{
			OnNewMessageReceived?.Invoke(sender, e);
		}

		void m_ThreadHTTP_OnDownloadCompleted(object sender, DownloadCompletedArgs e)
		{
			OnDownloadCompleted?.Invoke(sender, e);
		}

		HttpWebRequest GetRequest(string URI)
		{
			HttpWebRequest result = (HttpWebRequest)WebRequest.Create(URI);
			result.Credentials = GetCredentials();
			result.KeepAlive = false;
			return result;
		}

		private ICredentials GetCredentials()
		{
			return new NetworkCredential(Username, Password);
		}

		private string GetFullPath(string file)
		{
			if (file.Contains("/"))
			{
				return AdjustDir(file);
			}
			return CurrentDirectory + file;
		}

		string AdjustDir(string path)
		{
			return ((path.StartsWith("/")) ? "" : "/") + path;
		}

		string GetDirectory(string directory)
		{
			// An empty argument resolves to CurrentDirectory, and other values must be absolute.
			// The chosen path is recorded in _lastDirectory.
			string URI;
			if (directory == "")
			{
				URI = Hostname + CurrentDirectory;
				_lastDirectory = CurrentDirectory;
			}
			else
			{
				if (!directory.StartsWith("/"))
					throw new ApplicationException("Directory should start with /");

				URI = Hostname + directory;
				_lastDirectory = directory;
			}
			return URI;
		}


		private long GetSize(HttpWebRequest http)
		{
			Int64 size;
			using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
			{
				size = response.ContentLength;
				response.Close();
			}
			return size;
		}

	}

}
