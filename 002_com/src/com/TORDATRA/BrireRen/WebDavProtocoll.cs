/*
 * Implements a server protocol over WebDAV by turning each operation into one HTTP request. A
 * public method builds headers and an optional XML or file body. SendRequest creates the request
 * through BuildRequest, checks the status with ExpectedWebResponse and buffers any reply body into
 * a memory stream, which the caller then parses or stores. PROPFIND replies become ServerFileInfo
 * arrays, and a LOCK reply yields a token kept on the file object and sent back in later If and
 * Lock-Token headers. LastMethode and LastError collect timestamped log lines, and the in-progress
 * flag brackets each public network call.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using zlib;

namespace com.TORDATRA.BrireRen
{
	class WebdavProtocoll : IServerProtocoll
	{
		#region private

		/// <summary>
		/// Names the HTTP verbs SendRequest can issue; WebdavCommand2String turns each into the
		/// method text placed on the request.
		/// </summary>
		enum WebdavCommand
		{
			Head = 0,
			Put,
			Get,
			Propfind,
			Proppatch,
			Copy,
			Move,
			Delete,
			Lock,
			Unlock,
			Mkcol,
		}

		private Settings					m_Settings;
		/// <summary>
		/// Log of sent requests, one timestamped line per request joined with CRLF; assigning an
		/// empty string to LastMethode or LastError resets it.
		/// </summary>
		private string						m_sLastMethode = string.Empty;
		/// <summary>
		/// Error log; its first entry is prefixed with the current method log, so the error text
		/// shows which request came before it.
		/// </summary>
		private string						m_sLastError = string.Empty;
		private bool						m_bIsConnected;
		/// <summary>
		/// Set at the start of each public operation and cleared before it returns.
		/// </summary>
		private bool						m_bIsInProgress;

		public WebdavProtocoll( Settings settings)
		{
			m_Settings = settings;
		}

		private static string WebdavCommand2String( WebdavCommand command)
		{
			switch (command)
			{
				case WebdavCommand.Head:
					return "HEAD";
				case WebdavCommand.Put:
					return "PUT";
				case WebdavCommand.Get:
					return "GET";
				case WebdavCommand.Propfind:
					return "PROPFIND";
				case WebdavCommand.Proppatch:
					return "PROPPATCH";
				case WebdavCommand.Copy:
					return "COPY";
				case WebdavCommand.Move:
					return "MOVE";
				case WebdavCommand.Delete:
					return "DELETE";
				case WebdavCommand.Lock:
					return "LOCK";
				case WebdavCommand.Unlock:
					return "UNLOCK";
				case WebdavCommand.Mkcol:
					return "MKCOL";
			}
			// Reached only for a value outside the declared members, which yields an empty verb.
			return string.Empty;
		}

		public string LastMethode
		{
			get { return m_sLastMethode; }
			set
			{
				if (value==string.Empty)
				{
					m_sLastMethode = string.Empty;
					return;
				}

				// A length over two works as a "log already has content" test, because every entry
				// carries a timestamp, so the CRLF goes only between entries: the first call
				// stores "d t msg1", the second appends "\r\nd t msg2".
				if (m_sLastMethode.Length>2)
				{
					m_sLastMethode+= "\r\n" + string.Format( "{0} {1} {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), value);
					return;
				}

				m_sLastMethode+= string.Format( "{0} {1} {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), value);
			}
		}

		public string LastError
		{
			get { return m_sLastError; }
			set
			{
				// An empty value clears both logs; most public operations start this way, so each
				// call begins with a fresh log.
				if (value==string.Empty)
				{
					m_sLastMethode = string.Empty;
					m_sLastError = string.Empty;
					return;
				}

				// Later errors only append; the method log is copied in just once, on the first
				// error.
				if (m_sLastError != string.Empty)
				{
					m_sLastError+= "\r\n" + string.Format( "{0} {1} {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), value);
					return;
				}

				// First error: the method log goes in front, so "d t Sending method 'PUT'..." plus
				// an error gives "d t Sending method 'PUT'...\r\nd t Request ... status ...".
				if (m_sLastMethode.Length>2)
				{
					m_sLastError = m_sLastMethode + "\r\n" + string.Format( "{0} {1} {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), value);
					return;
				}

				m_sLastError = m_sLastMethode + string.Format( "{0} {1} {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), value);
			}
		}

		// list helper methods
		private ServerFileInfo[]
		ExtractFileList( XmlDocument dom, bool bDirectories)
		{
			// XPath matches by namespace URI, so both prefixes find DAV: elements whatever prefix
			// the server itself wrote.
			XmlNamespaceManager nsmgr = new XmlNamespaceManager( dom.NameTable);
			nsmgr.AddNamespace( "D", "DAV:");
			nsmgr.AddNamespace( "lp1", "DAV:");
			// Only non-directory responses are kept, or only directories when asked for, judged
			// by the content type that marks a collection.
			XmlNodeList nodes = dom.SelectNodes( "D:multistatus/D:response[D:propstat/D:prop/D:getcontenttype" + (bDirectories ? "=" : "!=") + "'httpd/unix-directory']", nsmgr);
			ArrayList list = new ArrayList();
			foreach ( XmlNode node in nodes)
			{
				XmlText Href = node.SelectSingleNode( "D:href/text()", nsmgr) as XmlText;
				if ( Href != null )
				{
					string sServerName = Href.Value;
					if (sServerName.StartsWith( m_Settings.ServerUri.AbsoluteUri))
					{
						sServerName = sServerName.Remove( 0, m_Settings.ServerUri.AbsoluteUri.Length).Trim( new char[]{'/'}).Trim();
					}
					if (sServerName.StartsWith( m_Settings.ServerUri.AbsolutePath))
					{
						sServerName = sServerName.Remove( 0, m_Settings.ServerUri.AbsolutePath.Length).Trim( new char[]{'/'}).Trim();
					}
					// An href equal to the base, such as the listed collection itself, strips to
					// empty and is skipped.
					if ((sServerName!=string.Empty))
					{
						// Entries whose local path resolves outside the settings directory (for
						// example "../x") are dropped, so a listing can never point a download
						// elsewhere; CreateFromServer rejects them.
						ServerFileInfo fileInfo;
						try
						{
							fileInfo = ServerFileInfo.CreateFromServer( sServerName, m_Settings.Directory.FullName);
						}
						catch (ArgumentException)
						{
							continue;
						}
						if ( ! IsInsideLocalDirectory( fileInfo.LocalName))
						{
							continue;
						}
						// A missing or unparsable length leaves Size as CreateFromServer set it;
						// the parse error is swallowed.
						XmlText contentLength = node.SelectSingleNode( "D:propstat/D:prop/lp1:getcontentlength/text()", nsmgr) as XmlText;
						if (contentLength != null )
						{
							try
							{
								fileInfo.Size = long.Parse( contentLength.Value);
							}
							catch
							{
								// NOP
							}
						}
						list.Add( fileInfo);
					}
				}
			}
			// Non-.inf entries are inserted at the front in reverse order and .inf entries keep
			// their order at the end: a, x.inf, b, y.inf gives b, a, x.inf, y.inf.
			if (list.Count>0)
			{
				ArrayList temp = new ArrayList( list.Count);
				foreach( ServerFileInfo fileInfo in list)
				{
					if ( fileInfo.LocalName.EndsWith( ".inf") )
					{
						temp.Add( fileInfo);
					}
					else
					{
						temp.Insert( 0, fileInfo);
					}
				}
				list = temp;
			}
			return list.ToArray( typeof( ServerFileInfo)) as ServerFileInfo[];
		}

		/// <summary>
		/// Compares full paths case-insensitively; the separator added to the base stops a sibling
		/// such as C:\data2\f from matching base C:\data. Any exception from the path APIs counts
		/// as outside.
		/// </summary>
		private bool
		IsInsideLocalDirectory( string sLocalName)
		{
			try
			{
				string sBase = Path.GetFullPath( m_Settings.Directory.FullName).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string sFull = Path.GetFullPath( sLocalName);
				return sFull.StartsWith( sBase, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Reads the lock token href from a LOCK reply whose root is D:prop; returns empty when it
		/// is absent, and Lock treats that as failure.
		/// </summary>
		private string
		ExtractLocktoken( XmlDocument dom)
		{
			XmlNamespaceManager nsmgr = new XmlNamespaceManager( dom.NameTable);
			nsmgr.AddNamespace( "D", "DAV:");
			XmlText Href = dom.SelectSingleNode( "D:prop/D:lockdiscovery/D:activelock/D:locktoken/D:href/text()", nsmgr) as XmlText;
			if (Href != null)
			{
				return Href.Value;
			}
			return string.Empty;
		}

		private HttpWebRequest BuildRequest( Uri uri, WebdavCommand command, string sFilename, WebHeaderCollection headers)
		{
			if (uri != null)
			{
				if ( ! uri.AbsoluteUri.EndsWith( "/"))
				{
					sFilename = "/" + sFilename;
				}
				HttpWebRequest request = (HttpWebRequest) WebRequest.Create( uri.AbsoluteUri + sFilename);
				if (headers != null)
				{
					request.Headers = headers;
				}
				request.UserAgent = m_Settings.Agent;
				request.Method = WebdavCommand2String( command);
				request.KeepAlive = true;
				request.Timeout = 3600000; // 60 minutes
				request.Proxy = m_Settings.Proxy;
				request.Credentials = m_Settings.ServerCredentials;
				// PreAuthenticate lets later requests to the same URI send credentials up front
				// instead of waiting for a 401 challenge.
				request.PreAuthenticate = true;
				return request;
			}
			return null;
		}

		/// <summary>
		/// HttpWebRequest raises WebException for error statuses, so this mostly sorts the success
		/// codes that arrive as normal responses; anything unlisted is logged by SendRequest as an
		/// unexpected status.
		/// </summary>
		private bool ExpectedWebResponse( WebdavCommand command, HttpStatusCode status)
		{
			switch (status)
			{
				case HttpStatusCode.OK:
					return true;
				case HttpStatusCode.NoContent:
					switch (command)
					{
						case WebdavCommand.Delete:
						case WebdavCommand.Unlock:
						case WebdavCommand.Move:
						case WebdavCommand.Copy:
						case WebdavCommand.Put:
							return true;
					}
					break;
				case HttpStatusCode.Created:
					switch (command)
					{
						case WebdavCommand.Mkcol:
						case WebdavCommand.Put:
						case WebdavCommand.Move:
						case WebdavCommand.Copy:
							return true;
					}
					break;
				// 207 Multi-Status is accepted only for PROPFIND and PROPPATCH. Every other command
				// needs 200, or the 201/204 listed for it.
				case (HttpStatusCode)207: // WebDAV specific status code 207 for PROPFIND
					if (command == WebdavCommand.Propfind || command == WebdavCommand.Proppatch)
					{
						return true;
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// For commands whose reply body is not needed: any buffered body is closed at once and
		/// only the success flag is returned.
		/// </summary>
		private bool SendRequest( Uri uri, WebdavCommand command, string sFilename, WebHeaderCollection headers)
		{
			Stream result = Stream.Null;
			bool bResult = SendRequest( uri, command, sFilename, headers, Stream.Null, out result);
			if (result != Stream.Null)
			{
				result.Close();
			}
			return bResult;
		}

		/// <summary>
		/// Stream.Null marks "no body" for both input and output. On success a non-empty reply is
		/// copied into a MemoryStream rewound to 0, which the caller must close.
		/// </summary>
		private bool SendRequest( Uri uri, WebdavCommand command, string sFilename, WebHeaderCollection headers, Stream sStreamBody, out Stream sStreamResult)
		{
			sStreamResult = Stream.Null;
			bool bResult = false;
			HttpWebResponse response = null;
			try
			{
				HttpWebRequest request = BuildRequest(uri, command, sFilename, headers);
				// ContentLength is set before GetRequestStream so the body goes out with a fixed
				// length; the body stream must therefore support Length.
				if ( sStreamBody != Stream.Null )
				{
					request.ContentLength = sStreamBody.Length;
					Stream sendStream = request.GetRequestStream();
					bResult = WorkerClass.CopyStream( sStreamBody, sendStream);
					sendStream.Close();
				}
				// Logged before the response arrives, so an error from this call is prefixed with
				// this line.
				LastMethode = string.Format("Sending method '{0}' with a length of {2} bytes to uri '{1}'.", request.Method, request.RequestUri, request.ContentLength);
				response = request.GetResponse() as HttpWebResponse;
				if (ExpectedWebResponse( command, response.StatusCode))
				{
					bResult = true;
					// ContentLength is -1 when the server gives no length, and the body is still
					// read; only an explicit 0 skips it.
					if ( response.ContentLength !=0 )
					{
						Stream receiveStream = response.GetResponseStream();
						if ( receiveStream != Stream.Null )
						{
							sStreamResult = new MemoryStream();
							// The copy result replaces the true set above, so a failed body copy
							// makes the whole call fail.
							bResult = WorkerClass.CopyStream( receiveStream, sStreamResult);
							receiveStream.Close();
							sStreamResult.Position = 0;
						}
					}
				}
				else
				{
					LastError = string.Format( "Request '{0}' {1} received status code '{3}' {2}", request.Method, request.RequestUri, response.StatusCode, response.StatusDescription);
				}
				response.Close();
			}
			catch (WebException we)
			{
				bResult = false;
				// A ProtocolError means the server answered with an error status; a 404, or any
				// failure of HEAD or PROPFIND, leaves no error entry, so Exists can report a
				// missing file quietly.
				if (we.Status==WebExceptionStatus.ProtocolError)
				{
					if ( ((HttpWebResponse) we.Response).StatusCode != HttpStatusCode.NotFound && 	// don't log file not found we might need this sometimes!
						 command != WebdavCommand.Head && 											// don't log head methods		we might need them!
						 command != WebdavCommand.Propfind )										// don't log property find		we might need them!
					{
						LastError = string.Format("Request received status code '{1}':({0})", ((HttpWebResponse) we.Response).StatusCode, ((HttpWebResponse) we.Response).StatusDescription);
					}
				} 
				else
				{
					LastError = string.Format("Request received exception '{0}' '{1}'", we.Status, we.Message);
				}
				// The error response is closed to release its connection.
				if ( we.Response != null )
				{
					we.Response.Close();
				}
			}
			catch (Exception e)
			{
				LastError = string.Format("Request received exception: {0}", e.Message);
				if ( response != null )
				{
					response.Close();
				}
			}
			return bResult;
		}
		#endregion

		#region IServerProtocoll Members

		public bool IsConnected
		{
			get { return m_bIsConnected; }
		}

		public bool IsInProgress
		{
			get { return m_bIsInProgress; }
		}

		/// <summary>
		/// Only sets the flag; the first real request is the first contact with the server.
		/// </summary>
		public bool Connect()
		{
			m_bIsConnected = true;
			return m_bIsConnected;
		}

		public bool Disconnect()
		{
			m_bIsConnected = false;
			return true;
		}

		/// <summary>
		/// Ignores its argument; every request addresses names relative to m_Settings.ServerUri.
		/// </summary>
		public bool SetServerSubDirectory( string sDirectory)
		{
			return true;
		}

		/// <summary>
		/// Sends a Depth 1 PROPFIND on the server base and keeps the non-directory entries. On a
		/// parse failure it returns false and files stays null.
		/// </summary>
		public bool ListFiles(out ServerFileInfo[] files)
		{
			LastError = string.Empty;
			files = null;
			bool bResult = false;
			m_bIsInProgress = true;

			WebHeaderCollection header = new WebHeaderCollection();
			header.Add( "Translate", "f");
			// Depth 1 returns the collection and its direct members only, not deeper levels.
			header.Add( "Depth", "1");
			
			MemoryStream mem = new MemoryStream();
			StreamWriter sw = new StreamWriter(mem, Encoding.UTF8);
			sw.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
					"<a:propfind xmlns:a=\"DAV:\">" +
					"<a:prop>" +
					"<a:getcontenttype/>" +
					"<a:creationdate/>" +
					"<a:getlastmodified/>" +
					"<a:getcontentlength/>" +
					"</a:prop>" +
					"</a:propfind>");
			sw.Flush();
			mem.Position = 0;

			Stream receiveStream = Stream.Null;
			bResult = SendRequest( m_Settings.ServerUri, WebdavCommand.Propfind, string.Empty, header, mem, out receiveStream);

			mem.Close();
			sw.Close();

			if ( bResult && receiveStream != Stream.Null )
			{
				receiveStream.Position = 0;
				XmlDocument readStreamDom = new XmlDocument();
				try
				{
				readStreamDom.Load( receiveStream);
				files = ExtractFileList( readStreamDom, false);
				}
				catch(Exception)
				{
					bResult = false;
				}
			}

			if (receiveStream != Stream.Null)
			{
				receiveStream.Close();
			}

			m_bIsInProgress = false;
			return bResult;
		}

		/// <summary>
		/// Sends the same request as ListFiles; only the flag passed to ExtractFileList differs,
		/// which keeps entries typed as directories.
		/// </summary>
		public bool ListDirectories(out ServerFileInfo[] dirs)
		{
			LastError = string.Empty;
			dirs = null;
			bool bResult = false;
			m_bIsInProgress = true;

			WebHeaderCollection header = new WebHeaderCollection();
			header.Add( "Translate", "f");
			header.Add( "Depth", "1");
			
			MemoryStream mem = new MemoryStream();
			StreamWriter sw = new StreamWriter(mem, Encoding.UTF8);
			sw.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
				"<a:propfind xmlns:a=\"DAV:\">" +
				"<a:prop>" +
					"<a:getcontenttype/>" +
					"<a:creationdate/>" +
					"<a:getlastmodified/>" +
					"<a:getcontentlength/>" +
				"</a:prop>" +
				"</a:propfind>");
			sw.Flush();
			mem.Position = 0;

			Stream receiveStream = Stream.Null;
			bResult = SendRequest( m_Settings.ServerUri, WebdavCommand.Propfind, string.Empty, header, mem, out receiveStream);

			mem.Close();
			sw.Close();

			if ( bResult && receiveStream != Stream.Null )
			{
				receiveStream.Position = 0;
				XmlDocument readStreamDom = new XmlDocument();
				try
				{
				readStreamDom.Load( receiveStream);
				dirs = ExtractFileList( readStreamDom, true);
				}
				catch(Exception)
				{
					bResult = false;
				}
			}

			if (receiveStream != Stream.Null)
			{
				receiveStream.Close();
			}

			m_bIsInProgress = false;
			return bResult;
		}

		/// <summary>
		/// Sends an empty propertyupdate to the named resource; 200 or 207 counts as success.
		/// Unlike the other operations it does not clear LastError first, so earlier entries
		/// remain.
		/// </summary>
		public bool
		DoPROPPATCH( string sRemoteFile)
		{
			bool bResult = false;
			m_bIsInProgress = true;

			WebHeaderCollection header = new WebHeaderCollection();

			MemoryStream mem = new MemoryStream();
			StreamWriter sw = new StreamWriter(mem, Encoding.UTF8);
			sw.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
				"<a:propertyupdate xmlns:a=\"DAV:\"/>");
			sw.Flush();
			mem.Position = 0;

			Stream receiveStream = Stream.Null;
			bResult = SendRequest( m_Settings.ServerUri, WebdavCommand.Proppatch, sRemoteFile, header, mem, out receiveStream);

			mem.Close();
			sw.Close();

			if (receiveStream != Stream.Null)
			{
				receiveStream.Close();
			}

			m_bIsInProgress = false;
			return bResult;
		}

		/// <summary>
		/// Creates a collection named relative to the server base; 200 or 201 counts as success.
		/// </summary>
		public bool MakeDirectory(string sColName)
		{
			LastError = string.Empty;
			bool bResult = false;
			m_bIsInProgress = true;

			WebHeaderCollection header = new WebHeaderCollection();

			Stream receiveStream = Stream.Null;
			bResult = SendRequest( m_Settings.ServerUri, WebdavCommand.Mkcol, sColName, header, Stream.Null, out receiveStream);

			if (receiveStream != Stream.Null)
			{
				receiveStream.Close();
			}

			m_bIsInProgress = false;
			return bResult;
		}

		public bool Copy(string sFrom, string sTo)
		{
			LastError = string.Empty;
			bool bResult = false;
			m_bIsInProgress = true;

			WebHeaderCollection header = new WebHeaderCollection();
			// Destination must be an absolute URI; it is built from the base with exactly one
			// slash before sTo. No Overwrite header is sent, so the server default applies.
			header.Add( "Destination", m_Settings.ServerUri.AbsoluteUri.TrimEnd( '/') + "/" + sTo);

			Stream receiveStream = Stream.Null;
			bResult = SendRequest( m_Settings.ServerUri, WebdavCommand.Copy, sFrom, header, Stream.Null, out receiveStream);

			if (receiveStream != Stream.Null)
			{
				receiveStream.Close();
			}

			m_bIsInProgress = false;
			return bResult;
		}

		public bool Move(string sFrom, string sTo)
		{
			LastError = string.Empty;
			bool bResult = false;
			m_bIsInProgress = true;

			WebHeaderCollection header = new WebHeaderCollection();
			header.Add( "Destination", m_Settings.ServerUri.AbsoluteUri.TrimEnd( '/') + "/" + sTo);
			// With Overwrite F the server refuses when the target exists, and that surfaces as a
			// failed request.
			header.Add( "Overwrite", "F");

			Stream receiveStream = Stream.Null;
			bResult = SendRequest( m_Settings.ServerUri, WebdavCommand.Move, sFrom, header, Stream.Null, out receiveStream);

			if (receiveStream != Stream.Null)
			{
				receiveStream.Close();
			}

			m_bIsInProgress = false;
			return bResult;
		}

		/// <summary>
		/// Asks for an exclusive write lock and stores the returned token on the file; success
		/// depends only on whether a token was found.
		/// </summary>
		public bool Lock( ServerFileInfo file)
		{
			LastError = string.Empty;
			bool bResult = false;
			m_bIsInProgress = true;

			WebHeaderCollection header = new WebHeaderCollection();
			// The server picks from this list: infinite first, with 6000 seconds as the fallback.
			header.Add( "Timeout", "Infinite, Second-6000");

			MemoryStream mem = new MemoryStream();
			StreamWriter sw = new StreamWriter(mem, Encoding.UTF8);
			sw.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
				"<D:lockinfo xmlns:D='DAV:'>" +
				"<D:lockscope><D:exclusive/></D:lockscope>" +
				"<D:locktype><D:write/></D:locktype>" +
				"</D:lockinfo>");
			sw.Flush();
			mem.Position = 0;

			Stream receiveStream = Stream.Null;
			bResult = SendRequest( m_Settings.ServerUri, WebdavCommand.Lock, file.ServerName, header, mem, out receiveStream);

			mem.Close();
			sw.Close();

			// Cleared first so a failed request leaves no token from an earlier lock.
			file.LockToken = string.Empty;
			if ( bResult && receiveStream != Stream.Null )
			{
				receiveStream.Position = 0;
				XmlDocument readStreamDom = new XmlDocument();
				try
				{
				readStreamDom.Load( receiveStream);
				file.LockToken = ExtractLocktoken( readStreamDom);
				}
				catch(Exception)
				{
					bResult = false;
				}
			}
			bResult = file.LockToken!=string.Empty;
			if (receiveStream != Stream.Null)
			{
				receiveStream.Close();
			}

			m_bIsInProgress = false;
			return bResult;
		}

		public bool Unlock( ServerFileInfo file)
		{
			LastError = string.Empty;
			bool bResult = false;
			m_bIsInProgress = true;

			WebHeaderCollection header = new WebHeaderCollection();
			// Sends the held token in angle brackets, the form the Lock-Token header expects.
			header.Add( "Lock-Token", string.Format( "<{0}>", file.LockToken));

			Stream receiveStream = Stream.Null;
			bResult = SendRequest( m_Settings.ServerUri, WebdavCommand.Unlock, file.ServerName, header, Stream.Null, out receiveStream);

			if (receiveStream != Stream.Null)
			{
				receiveStream.Close();
			}

			// Cleared whatever the outcome, so later Get and Put calls send no If header.
			file.LockToken = string.Empty;
			m_bIsInProgress = false;
			return bResult;
		}

		/// <summary>
		/// Downloads into a temporary file and replaces LocalName only after a successful copy.
		/// </summary>
		public bool Get(ServerFileInfo file)
		{
			LastError = string.Empty;
			bool bResult = false;
			m_bIsInProgress = true;

			WebHeaderCollection header = new WebHeaderCollection();
			header.Add( "Translate", "f");
			if (file.LockToken != string.Empty)
			{
				// Sends the held lock token as an If condition on the request.
				header.Add( "If", string.Format( "(<{0}>)", file.LockToken));
			}

			Stream receiveStream = Stream.Null;
			bResult = SendRequest( m_Settings.ServerUri, WebdavCommand.Get, file.ServerName, header, Stream.Null, out receiveStream);

			if (bResult && receiveStream != Stream.Null)
			{
				try
				{
					string sLocalName = Path.GetTempFileName();
					FileStream	writeStream = new FileStream(sLocalName, FileMode.Create, FileAccess.Write, FileShare.None);
					if (file.Compress)
					{
						// decompress the response stream with zlib
						bResult = WorkerClass.CopyStream( receiveStream, new ZOutputStream( writeStream));
						// modify the file size with the stream length
						if (receiveStream.Length == file.Size)
						{
							// Size is replaced with the written length only when it equals the
							// length of the compressed download.
							file.Size = writeStream.Length;	
						}
					}
					else
					{
						bResult = WorkerClass.CopyStream( receiveStream, writeStream);
					}
					
					receiveStream.Close();
					writeStream.Close();

					// A failed copy leaves the old local file as it was.
					if (bResult == false)
					{
						File.Delete( sLocalName);
					}
					else
					{
						if (file.Exists)
						{
							// The old local file is removed only now, because File.Move below throws
							// when the target exists.
							File.Delete( file.LocalName);
						}
						File.Move( sLocalName, file.LocalName);
					}
				}
				catch(Exception e)
				{
					// Errors from the temporary file, the copy or the move all end here and mark
					// the call failed.
					bResult = false;
					LastError = string.Format("Request received exception: {0}", e.Message);
				}
			}

			m_bIsInProgress = false;
			return bResult;
		}

		/// <summary>
		/// HEAD without a body; only 200 counts as success, and a 404 returns false without an
		/// error entry.
		/// </summary>
		public bool Exists( ServerFileInfo file)
		{
			LastError = string.Empty;
			bool bResult = false;
			m_bIsInProgress = true;

			WebHeaderCollection header = new WebHeaderCollection();
			header.Add( "Translate", "f");

			bResult = SendRequest( m_Settings.ServerUri, WebdavCommand.Head, file.ServerName, header);

			m_bIsInProgress = false;
			return bResult;
		}

		/// <summary>
		/// Reads the whole local file into memory, compressed or not, then sends it as one PUT with
		/// a fixed Content-Length, so memory use grows with file size.
		/// </summary>
		public bool Put(ServerFileInfo file)
		{
			LastError = string.Empty;
			bool bResult = false;
			m_bIsInProgress = true;

			if (file.Exists)
			{
				try
				{
					// FileShare.None makes the open throw if the file is open elsewhere in a
					// conflicting way, and the catch turns that into failure.
					Stream readStream = new FileStream(file.LocalName, FileMode.Open, FileAccess.Read, FileShare.None);
					WebHeaderCollection header = new WebHeaderCollection();
					header.Add( "Translate", "f");
					if (file.LockToken != string.Empty)
					{
						header.Add( "If", string.Format( "(<{0}>)", file.LockToken));
					}

					MemoryStream copyStream = new MemoryStream();
					if (file.Compress)
					{
						// compress the file stream with zlib
						ZOutputStream zipStream = new ZOutputStream(copyStream, zlibConst.Z_DEFAULT_COMPRESSION);
						bResult = WorkerClass.CopyStream( readStream, zipStream);
						// finish writes the remaining compressed data into copyStream before it is
						// rewound and sent.
						zipStream.finish();
					}
					else
					{
						bResult = WorkerClass.CopyStream( readStream, copyStream);
					}
					
					readStream.Close();

					copyStream.Position = 0;
					Stream receiveStream = Stream.Null;
					// This result replaces the copy result, so the return reflects the upload
					// status.
					bResult = SendRequest( m_Settings.ServerUri, WebdavCommand.Put, file.ServerName, header, copyStream, out receiveStream);

					if (receiveStream != Stream.Null)
					{
						receiveStream.Close();
					}
				}
				catch(Exception e)
				{
					bResult = false;
					LastError = string.Format( "Exception  '{0}'", e.Message);
				}
			}
			else
			{
				LastError = string.Format( "The file '{0}' could not be found.", file.LocalName);
			}
			m_bIsInProgress = false;
			return bResult;
		}

		/// <summary>
		/// Sends DELETE with Destroy NoUndelete; 200 or 204 counts as success, and a 404 leaves no
		/// error entry.
		/// </summary>
		public bool Delete(ServerFileInfo file)
		{
			LastError = string.Empty;
			bool bResult = false;
			m_bIsInProgress = true;

			WebHeaderCollection header = new WebHeaderCollection();
			header.Add( "Translate", "f");
			header.Add( "Destroy", "NoUndelete");

			bResult = SendRequest( m_Settings.ServerUri, WebdavCommand.Delete, file.ServerName, header);

			m_bIsInProgress = false;
			return bResult;
		}

		#endregion
	}
}
