using System;
using System.IO;

namespace com.TORDATRA.BrireRen
{
	class FileLock
	{
		private string m_sFilename = String.Empty;
		public string sError = String.Empty;

		public FileLock(string sFilename)
		{
			// The lock path is the target name plus ".lock", so "data.csv" is guarded by
			// "data.csv.lock".
			m_sFilename = sFilename + ".lock";
		}

		public bool CreateLock()
		{
			if(!File.Exists(m_sFilename))
			{
				try
				{
					Stream fs = File.Create(m_sFilename + ".XXX");
					if(fs != null)
					{
						fs.WriteByte(49);
						fs.Close();

						// Once the file has been closed it can be renamed to indicate that
						// the lock has been granted successfully.
						File.Move(m_sFilename + ".XXX", m_sFilename);
						return true;
					}
				}
				catch(Exception exe)
				{
					sError = exe.Message;
				}
			}
			else
			{
				sError = "Lock file already exists";
			}
			return false;
		}

		public bool RemoveLock()
		{
			try
			{
				// File.Delete raises no error for a missing file, so this returns true even when
				// no lock was held.
				File.Delete(m_sFilename);
				return true;
			}
			catch(Exception exe)
			{
				sError = exe.Message;
			}
			return false;
		}
	}
}
