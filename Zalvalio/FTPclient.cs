/*
 * Builds FTP requests for one host and user. Listing and deleting run at once through
 * GetStringResponse, which also refreshes WelcomeMessage and ExitMessage. Download works
 * differently: it resolves the remote path against CurrentDirectory, builds an FtpWebRequest
 * through GetRequest, wraps it in a ThreadFTP and adds it to a static WorkQueue that every
 * FTPclient instance shares. The result arrives later through OnDownloadCompleted, which the
 * client re-raises with the ThreadFTP as sender. RemoveAll empties that shared queue, so it also
 * affects downloads queued by other instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

using Threading;

namespace Zalvalio
{
	public class FTPclient
	{

		private string _password;
		private string _hostname;
		private string _username;
        private string _lastDirectory = "";
        private string _currentDirectory = "/";
        private string _WelcomeMessage;
		private string _ExitMessage;
		public event ThreadFTP.DownloadCompletedHandler OnDownloadCompleted;
		public event ThreadFTP.NewMessageHandler OnNewMessageReceived;


		/// <summary>
		/// Static, so all instances share one queue. The first client built makes it, and every
		/// later client queues onto it.
		/// </summary>
		private static WorkQueue FTPDownload;

		public string Hostname
		{
			get
			{
				if (_hostname.StartsWith("ftp://")) { return _hostname; }
				return "ftp://" + _hostname;
			}
			set { _hostname = value; }
		}

		public string Username
		{
			get
			{
				// Only an exact empty string falls back to anonymous login. GetCredentials builds
				// each request's NetworkCredential from this value.
				if (_username != "") { return _username; }
				return "anonymous";
			}
			set { _username = value; }
		}

		public string Password
		{
			get{ return _password;}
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


		public FTPclient()
		{
			// The queue is static, so only the first construction configures it and attaches the
			// AllWorkCompleted handler. Later clients return here and reuse it unchanged.
			if (FTPDownload != null) return;
			FTPDownload = new WorkQueue();
			FTPDownload.ConcurrentLimit = 100;
			((WorkThreadPool)FTPDownload.WorkerPool).MaxThreads = 5;
			FTPDownload.AllWorkCompleted += FTPDownload_AllWorkCompleted;
		}

		public FTPclient(string Hostname) : this()
		{
			_hostname = Hostname;
		}

		public FTPclient(string Hostname, string Username, string Password) : this()
		{
			_hostname = Hostname;
			_username = Username;
			_password = Password;
		}

		void FTPDownload_AllWorkCompleted(object sender, EventArgs e)
		{
		}

		public void RemoveAll()
		{
			FTPDownload.Clear();
			// Indexes run up to MaxThreads. A slot with no worker throws inside the try and leaves
			// wkthread null, so that slot is skipped.
			for (int i = 0; i < ((WorkThreadPool)FTPDownload.WorkerPool).MaxThreads; i++)
			{
				WorkThreadPool.WorkThread wkthread = null;
				try
				{
					wkthread = (WorkThreadPool.WorkThread)((WorkThreadPool)FTPDownload.WorkerPool).Workers[i];
				}
				catch { }
				if (wkthread != null)
				{
					wkthread.Stop();
					// After Stop, the worker's current item is polled once a second until it
					// leaves the Running state. RemoveAll therefore blocks its caller for at least
					// a second for each worker that holds an item.
					ThreadFTP m_threadftp = (ThreadFTP)wkthread.GetWork();
					if (m_threadftp != null)
					{
						Thread.Sleep(1000);
						while (m_threadftp.State == WorkItemState.Running)
						{
							Thread.Sleep(1000);
						}
					}

				}
			}
			((WorkThreadPool)FTPDownload.WorkerPool).Workers.Clear();
		}

		/// <summary>
		/// A failed listing throws. An empty listing yields a list with one empty string.
		/// </summary>
		public List<string> ListDirectory(string directory)
		{
			FtpWebRequest ftp = GetRequest(GetDirectory(directory));
			ftp.Method = WebRequestMethods.Ftp.ListDirectory;

			NewMessageEventArgs argsmessage = new NewMessageEventArgs("List Directory", MessageCode.Success);
			OnNewMessageReceived?.Invoke(this, argsmessage);

			string str = GetStringResponse(ftp);
			// Line breaks are reduced to CR before splitting: a\r\nb\r\n becomes a\rb, then the
			// list ["a", "b"].
			str = str.Replace("\r\n", "\r").TrimEnd('\r');
			List<string> result = new List<string>();
			result.AddRange(str.Split('\r'));
			return result;
		}

		public bool Download(string sourceFilename, string localFilename, bool PermitOverwrite, string Proxy, string Station, bool ftpConnectionActive, bool detailedLog)
		{
			FileInfo targetFI = new FileInfo(localFilename);
			return Download(sourceFilename, targetFI, PermitOverwrite, Proxy, Station, ftpConnectionActive, detailedLog);
		}

		public bool Download(string sourceFilename, FileInfo targetFI, bool PermitOverwrite, string Proxy, string Station, bool ftpConnectionActive, bool detailedLog)
		{
			try
			{
				// Validation failures are thrown only to be caught below, so the caller sees just
				// false.
				if (targetFI.Exists && !PermitOverwrite)
				{
					throw new ApplicationException("Target file already exists");
				}
				if (sourceFilename.Trim() == "")
				{
					throw new ApplicationException("File not specified");
				}

				string targetPath;
				// Any name containing a slash is taken as a path from the root, so "pub/a.bin"
				// becomes "/pub/a.bin". A bare "a.bin" with CurrentDirectory "/in" becomes
				// "/in/a.bin".
				if (sourceFilename.Contains("/"))
				{
					targetPath = AdjustDir(sourceFilename);
				}
				else
				{
					targetPath = CurrentDirectory + sourceFilename;
				}

				string sourceURI = Hostname + targetPath;

				FtpWebRequest ftpWebRequest = GetRequest(sourceURI);

				// Proxy is a host and port without a scheme, so "proxy:8080" gets an http scheme
				// prefixed. A null proxy keeps the request from using any default proxy.
				if (Proxy != null && Proxy != "")
				{
					IWebProxy proxy = new WebProxy(new Uri("http://" + Proxy));
					ftpWebRequest.Proxy = proxy;
				}
				else
				{
					ftpWebRequest.Proxy = null;
				}

				ftpWebRequest.UsePassive = !ftpConnectionActive;

				// Station travels into the worker as its file ID and comes back in
				// DownloadCompletedArgs.FileID.
				ThreadFTP myftpthread = new ThreadFTP(targetFI, ftpWebRequest, Station, detailedLog);
				myftpthread.OnDownloadCompleted += m_ThreadFTP_OnDownloadCompleted;

				if (detailedLog == true) myftpthread.OnNewMessageReceived += m_ThreadFTP_OnNewMessageReceived;

				// The lock is taken on the static queue, so adds from several client instances are
				// serialised.
				lock (FTPDownload)
				{
					FTPDownload.Add(myftpthread);
					FTPDownload.Resume();
				}

				// True only means the download was queued. Success or failure is reported later
				// through OnDownloadCompleted.
				return true;
			}catch {
				return false;
			}
		}

		public bool FtpDelete(string filename)
		{
			string targetPath = GetFullPath(filename);
			string uri = Hostname + targetPath;
			FtpWebRequest request = GetRequest(uri);

			request.Method = WebRequestMethods.Ftp.DeleteFile;
			try
			{
				// The response body is discarded. Any failure, including a refusal from the
				// server, yields false and raises no message.
				GetStringResponse(request);
				NewMessageEventArgs argsmessage = new NewMessageEventArgs("Delete File", MessageCode.Success);
				OnNewMessageReceived?.Invoke(this, argsmessage);
			}
			catch (Exception)
			{
				return false;
			}			
			return true;
		}

		void m_ThreadFTP_OnNewMessageReceived(object sender, NewMessageEventArgs e)
		{
			OnNewMessageReceived?.Invoke(sender, e);
		}

		void m_ThreadFTP_OnDownloadCompleted(object sender, DownloadCompletedArgs e)
		{
			// Forwards with the worker as sender, so handlers can tell downloads apart by sender
			// or FileID.
			OnDownloadCompleted?.Invoke(sender, e);
		}

		FtpWebRequest GetRequest(string URI)
		{
			FtpWebRequest result = (FtpWebRequest)WebRequest.Create(URI);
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
			string URI;
			// An empty argument resolves to CurrentDirectory, and any other value must be
			// absolute. Either way the chosen path is recorded in _lastDirectory.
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

		/// <summary>
		/// Reads the whole response body as text and caches the server's welcome and exit messages.
		/// A failed request throws to the caller: FtpDelete then returns false.
		/// </summary>
		private string GetStringResponse(FtpWebRequest ftp)
		{
			string result = "";
			try
			{
				using (FtpWebResponse response = (FtpWebResponse)ftp.GetResponse())
				{
					using (Stream datastream = response.GetResponseStream())
					{
						using (StreamReader sr = new StreamReader(datastream))
						{
							_WelcomeMessage = response.WelcomeMessage;
							_ExitMessage = response.ExitMessage;
							result = sr.ReadToEnd();
							sr.Close();
						}
						try
						{
							NewMessageEventArgs argsmessage = new NewMessageEventArgs(response.StatusDescription, MessageCode.Success);
							// With no subscriber the event is null and Invoke throws. The empty
							// catch absorbs that, and any handler error, so the body is still
							// returned.
							OnNewMessageReceived.Invoke(this, argsmessage);
						}
						catch
						{

						}
						datastream.Close();
					}
					response.Close();
				}
			}
			catch
			{
				throw;
			}
			return result;
		}

		private long GetSize(FtpWebRequest ftp)
		{
			Int64 size;
			using (FtpWebResponse response = (FtpWebResponse)ftp.GetResponse())
			{
				size = response.ContentLength;
				response.Close();
			}
			return size;
		}

	}

}
