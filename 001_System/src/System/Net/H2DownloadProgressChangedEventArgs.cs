using System;
namespace System.Net
{
    /// <summary>
    /// Base progress arguments: a percentage together with the caller's state object, in the style
    /// of the framework's ProgressChangedEventArgs.
    /// </summary>
    class H2ProgressChangedEventArgs : EventArgs
    {
        private int _ProgressPercentage;
        private object _UserState;
        internal H2ProgressChangedEventArgs(int progressPercentage, object userState)
        {
        }
        internal int ProgressPercentage
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
        internal Object UserState
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
    }


    /// <summary>
    /// Adds byte counts to the base progress. TotalBytesToReceive may be unknown while the download
    /// is running.
    /// </summary>
    class H2DownloadProgressChangedEventArgs : H2ProgressChangedEventArgs
    {
        private long _BytesReceived;
        private long _TotalBytesToReceive;

        /// <summary>
        /// The byte counts are not constructor parameters and must be set through the properties
        /// after construction.
        /// </summary>
        internal H2DownloadProgressChangedEventArgs(int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
        }

        internal long BytesReceived
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
        internal long TotalBytesToReceive
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
    }
}
