/*
 * Event data for the download workers. DownloadCompletedArgs holds a status text, a success flag,
 * a message and a file ID. DownloadProgressChangedArgs holds a byte count and a source file name.
 * Every value is fixed at construction and exposed read-only.
 */
using System;

namespace Zalvalio
{
	public class DownloadCompletedArgs : EventArgs
	{

		private bool _DownloadedCompleted;
		private string _DownloadStatus;
		private string _Message;
        private string _FileID;

		/// <summary>
		/// ThreadFTP and ThreadHTTP pass "Successful", "Stop Request" or "Error: " plus the
		/// exception text as Status. They pass the request URI as message and the caller's station
		/// value as fileID.
		/// </summary>
		public DownloadCompletedArgs(string Status, bool Completed, string message, string fileID)
		{
			this._DownloadedCompleted = Completed;
			this._DownloadStatus = Status;
            this._Message = message;
            this._FileID = fileID;
        }

		public string DownloadStatus
		{
			get
			{
				return _DownloadStatus;
			}
		}

		public bool DownloadCompleted
		{
			get
			{
				return _DownloadedCompleted;
			}
		}

		public string Message
		{
			get
			{
				return _Message;
			}
		}

        public string FileID
        {
            get
            {
                return _FileID;
            }
        }
    }

	public class DownloadProgressChangedArgs : EventArgs
	{
		private long _BytesDownload;
		private string _SourceFile;
		public DownloadProgressChangedArgs(long BytesDownload, string SourceFile)
		{
			this._BytesDownload = BytesDownload;
			this._SourceFile = SourceFile;
		}
		public long BytesDownloaded
		{
			get
			{
				return _BytesDownload;
			}
		}
		public string SourceFile
		{
			get
			{
				return _SourceFile;
			}
		}
	}

}
