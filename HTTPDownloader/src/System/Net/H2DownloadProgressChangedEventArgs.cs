/*
 * Defines progress event data for downloads. H2ProgressChangedEventArgs carries a percentage and a
 * caller object, and H2DownloadProgressChangedEventArgs adds received and total byte counts. The
 * delegate is the handler shape that Program's progress handler matches.
 */
using System;
namespace System.Net
{
    class H2ProgressChangedEventArgs : EventArgs
    {
        private int _ProgressPercentage;
        private object _UserState;
        /// <summary>
        /// The percentage is stored as given, with no range check.
        /// </summary>
        internal H2ProgressChangedEventArgs(int progressPercentage, object userState)
        {
            _ProgressPercentage = progressPercentage;
            _UserState = userState;
        }
        internal int ProgressPercentage
        {
            get
            {
                return _ProgressPercentage;
            }
            set
            {
                _ProgressPercentage = value;
            }
        }
        internal Object UserState
        {
            get
            {
                return _UserState;
            }
            set
            {
                _UserState = value;
            }
        }
    }


    class H2DownloadProgressChangedEventArgs : H2ProgressChangedEventArgs
    {
        private long _BytesReceived;
        private long _TotalBytesToReceive;

        /// <summary>
        /// Only the percentage and state are set here; both byte counts start at 0 until they are
        /// assigned through their properties.
        /// </summary>
        internal H2DownloadProgressChangedEventArgs(int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
        }

        internal long BytesReceived
        {
            get
            {
                return _BytesReceived;
            }
            set
            {
                _BytesReceived = value;
            }
        }
        /// <summary>
        /// -1 while the length is unknown.
        /// </summary>
        internal long TotalBytesToReceive
        {
            get
            {
                return _TotalBytesToReceive;
            }
            set
            {
                _TotalBytesToReceive = value;
            }
        }
    }

    /// <summary>
    /// Program attaches lsWdsc_DownloadProgressChanged through this delegate to the
    /// DownloadProgressChanged event.
    /// </summary>
    delegate void H2DownloadProgressChangedEventHandler(object sender, H2DownloadProgressChangedEventArgs e);
}
