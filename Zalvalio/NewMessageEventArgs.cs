using System;

namespace Zalvalio
{
    /// <summary>
    /// One status line for a caller's log. StatusMessage holds the text, and Status holds its kind.
    /// </summary>
    public class NewMessageEventArgs : EventArgs
    {
        private string _Message;
        private MessageCode _StatusCode;

        public NewMessageEventArgs(string Message, MessageCode Code)
        {
            this._Message = Message;
            this._StatusCode = Code;
        }

        public string StatusMessage
        {
            get
            {
                return _Message;
            }
        }

		public MessageCode Status
		{
			get
			{
				return _StatusCode;
			}
		}

    }

    /// <summary>
    /// Success marks finished operations, Info marks progress notes, and Error marks failed or
    /// stopped transfers. USR, OK and ERR mark the command-line program's own lines.
    /// </summary>
    public enum MessageCode
	{
        Success,
		Error,
		Info,
		USR,
		OK,
		ERR
    }
}
