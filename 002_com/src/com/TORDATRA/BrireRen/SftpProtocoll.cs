/*
 * Implements IServerProtocoll for SFTP, where every member returns a fixed value without any
 * network access. Connect, Put, Copy, Move, Lock, Unlock, Delete, Exists and IsConnected report
 * false. Disconnect, Get, MakeDirectory, SetServerSubDirectory and both listings report true, and
 * the listings hand back a null array.
 */
using System;


namespace com.TORDATRA.BrireRen
{
    class SftpProtocoll : IServerProtocoll
    {
        #region Members

        // Settings of the filetransfertool 
        private Settings m_Settings;
        /// <summary>
        /// Nothing in this class sets it to true, so IsInProgress reports false.
        /// </summary>
        private bool m_bIsInProgress = false;

        #endregion

        #region Methods

        /// <summary>
        /// Is not needed
        /// </summary>
        public bool SetServerSubDirectory(string sDirectory)
        {
            return true;
        }
        #endregion

        private string m_sLastError = String.Empty;
        public SftpProtocoll ( Settings settings )
        {
            m_Settings = settings ;
        }

        #region Properties


        #region IServerProtocoll Members

        /// <summary>
        /// No operation here writes it; it changes only through this setter.
        /// </summary>
        public string LastError
        {
            get
            {
                return m_sLastError ;
            }
            set
            {
                m_sLastError = value ;
            }
        }

        public bool IsConnected
        {
            get
            {
                return false;
            }
        }
        public bool IsInProgress
        {
            get
            {
                return m_bIsInProgress ;
            }
        }
        #endregion IServerProtocoll Members
        #endregion

        #region Methods
        #region IServerProtocoll Members

        public bool Connect ()
        {
            return false;
        }

        public bool Disconnect ()
        {
            return true;
        }

        /// <summary>
        /// Callers must handle a null array even though the call reports success.
        /// </summary>
        public bool ListFiles ( out ServerFileInfo[] files )
        {
            files = null ;
            return true;
        }


        /// <summary>
        /// Like ListFiles, this reports success with a null array.
        /// </summary>
        public bool ListDirectories ( out ServerFileInfo[] dirs )
        {
            dirs = null;
            return true;
        }

        public bool MakeDirectory ( string sColName )
        {
            return true;
        }

        public bool Copy ( string sFrom , string sTo )
        {
            return false;
        }
        public bool Move ( string sFrom , string sTo )
        {
            return false;
        }

        public bool Lock(ServerFileInfo file)
        {
            return false;
        }

        public bool Unlock(ServerFileInfo file)
        {
            return false;
        }
        #endregion IServerProtocoll Members

        #region IServerProtocoll Members


        public bool Put ( ServerFileInfo file )
        {
            return false;
        }

        #endregion

        /// <summary>
        /// SFTP Doesn't know exists.
        /// </summary>
        public bool Exists ( ServerFileInfo file )
        {
            return false ;
        }

        #region IServerProtocoll Members


        /// <summary>
        /// Reports success without writing any local file.
        /// </summary>
        public bool Get ( ServerFileInfo file )
        {
            return true;
        }

        #endregion

        #region IServerProtocoll Members

        public bool Delete(ServerFileInfo file)
        {
            return false;
        }

        #endregion
        #endregion

    }
}
