/*
 * Describes one transferred file by its local path, its name on the server and whether it is sent
 * compressed. The factories derive one name from the other. From a local file, the server name is
 * the file name, with the compressed extension appended when compressing. From a server name, the
 * local path is that name, minus any compressed extension, inside a given directory it must not
 * leave. CreateLockInfo derives the matching '.lock' entry.
 */
using System;
using System.IO;

namespace com.TORDATRA.BrireRen
{
	/// <summary>
	/// provide file and folder information on local and server
	/// </summary>
	internal class ServerFileInfo
	{
		bool m_bCompress;
		long m_lFilesize;
		string m_sLockToken = String.Empty;
		string m_sServerName = String.Empty;
		string m_sLocalName = String.Empty;

		/// <summary>
		/// Checks the local file on every call, never the server.
		/// </summary>
		public bool Exists
		{
			get { return File.Exists( m_sLocalName ); }
		}
		public long Size
		{
			get { return m_lFilesize; }
			set { m_lFilesize = value; }
		}
		public string ServerName
		{
			get { return m_sServerName; }
		}
		public string LocalName
		{
			get { return m_sLocalName; }
		}
		public bool Compress
		{
			get { return m_bCompress; }
		}
		public string LockToken
		{
			get { return m_sLockToken; }
			set { m_sLockToken = value; }
		}
		/// <summary>
		/// Both names get '.lock' appended and the compress flag is kept, so C:\out\a.txt becomes
		/// C:\out\a.txt.lock. Size stays 0 and the lock token stays empty.
		/// </summary>
		public ServerFileInfo CreateLockInfo()
		{
			return new ServerFileInfo()
			{
				m_bCompress = m_bCompress,
				m_sLocalName = m_sLocalName + ".lock",
				m_sServerName = m_sServerName + ".lock"
			};
		}

		/// <summary>
		/// For example, a server name of a.txt plus the compressed extension, with directory C:\in,
		/// gives local C:\in\a.txt and Compress true. A separator is added to the directory first
		/// so the two parts join correctly.
		/// </summary>
		public static ServerFileInfo CreateFromServer( string sServerName, string sLocalDirectory )
		{
			if( !sLocalDirectory.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
				sLocalDirectory += Path.DirectorySeparatorChar;

			ServerFileInfo sfi = new ServerFileInfo();
			sfi.m_sServerName = sServerName;
			if( sServerName.EndsWith( WorkerClass.CompressedExtension ) )
			{
				sfi.m_bCompress = true;
				sfi.m_sLocalName = sLocalDirectory + sServerName.Remove( sServerName.Length - WorkerClass.CompressedExtension.Length, WorkerClass.CompressedExtension.Length );
			}
			else
				sfi.m_sLocalName = sLocalDirectory + sServerName;

			// Names such as '..\x' that resolve outside the directory are rejected with
			// ArgumentException.
			if( !IsInsideDirectory( sfi.m_sLocalName, sLocalDirectory ) )
				throw new ArgumentException( "Server file name resolves outside the local directory: " + sServerName, "sServerName" );

			return sfi;
		}
		private static bool IsInsideDirectory( string sPath, string sDirectory )
		{
			string sFullDirectory = Path.GetFullPath( sDirectory );
			if( !sFullDirectory.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
				sFullDirectory += Path.DirectorySeparatorChar;
			string sFullPath = Path.GetFullPath( sPath );
			// Both paths are made absolute and compared case-insensitively against the directory
			// with a trailing separator, so C:\in2\x does not count as inside C:\in. The length
			// test rejects a path equal to the directory itself.
			return sFullPath.StartsWith( sFullDirectory, StringComparison.OrdinalIgnoreCase )
				&& sFullPath.Length > sFullDirectory.Length;
		}
		public static ServerFileInfo CreateFromLocal( FileInfo fileinfo )
		{
			ServerFileInfo sfi = new ServerFileInfo();
			sfi.m_sLocalName = fileinfo.FullName;
			sfi.m_sServerName = fileinfo.Name;
			if( fileinfo.Exists )
				sfi.m_lFilesize = fileinfo.Length;
			return sfi;
		}
		public static ServerFileInfo CreateFromLocal( string sLocalName )
		{
			return CreateFromLocal( new FileInfo( sLocalName ) );
		}
        /// <summary>
        /// Returns null when the directory is missing and an empty array when nothing matches the
        /// pattern.
        /// </summary>
        public static ServerFileInfo[] CreateFromDirectory(DirectoryInfo directory, string searchPattern, bool compress)
        {
            if (directory.Exists)
            {
                FileInfo[] files = directory.GetFiles(searchPattern);
                ServerFileInfo[] LocalFileDetailInfos = new ServerFileInfo[files.Length];
                for (int i = 0; i < files.Length; i++)
                    LocalFileDetailInfos[i] = CreateFromLocal(files[i], compress);
                return LocalFileDetailInfos;
            }
            else
                return null;

        }
		/// <summary>
		/// Appends the compressed extension to the server name only; the local name stays the real
		/// file path.
		/// </summary>
		public static ServerFileInfo CreateFromLocal( FileInfo fileinfo, bool compress )
		{
			ServerFileInfo sfi = ServerFileInfo.CreateFromLocal( fileinfo );
			if( compress )
			{
				sfi.m_bCompress = true;
				sfi.m_sServerName += WorkerClass.CompressedExtension;
			}
			return sfi;
		}
		public static ServerFileInfo CreateFromLocal( string sLocalName, bool compress )
		{
			ServerFileInfo sfi = ServerFileInfo.CreateFromLocal( sLocalName );
			if( compress )
			{
				sfi.m_bCompress = true;
				sfi.m_sServerName += WorkerClass.CompressedExtension;
			}
			return sfi;
		}
	}
}
