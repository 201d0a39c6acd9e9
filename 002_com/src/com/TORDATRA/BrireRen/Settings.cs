/*
 * Loads transfer settings from configuration\settings.xml beside the executing assembly into one
 * ServerConfiguration per sendtype entry, and exposes whichever entry a cursor selects. Initialize
 * must succeed before any per-server property is read, because each of them indexes
 * m_ServerConfiguration with m_iCurrentServer. Callers walk the entries with ResetServer and
 * NextServer and read the current entry's URI, credentials, proxy, directories and flags; SetURI
 * and SetDirectory overwrite fields of that same entry. Passwords marked encrypted are decrypted
 * at load time, proxy objects are built on first read, and Directory may re-resolve its path
 * through Get3ShapeConf on every read.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace com.TORDATRA.BrireRen
{
    class Settings
    {
        /// <summary>
        /// Holds the settings of one sendtype entry. It is a struct, so fields are assigned through
        /// the array element (m_ServerConfiguration[i].Field) rather than through a copy, and that
        /// is what lets the getters cache values back into the array.
        /// </summary>
        private struct ServerConfiguration
        {
            public ServerType ServerType;
            public bool UseCompression;
            public Uri ServerUri;
            /// <summary>
            /// Null when the server login is empty; otherwise a CredentialCache keyed by ServerUri
            /// and AuthentificationMode.
            /// </summary>
            public ICredentials ServerCredentials;
            /// <summary>
            /// Filled on first read by the ProxyCredentials getter.
            /// </summary>
            public ICredentials ProxyCredentials;
            /// <summary>
            /// Filled on first read by the Proxy getter and reused after that.
            /// </summary>
            public IWebProxy WebProxy;

            public string Login;
            /// <summary>
            /// Holds plain text after Initialize, whether or not the file stored it encrypted.
            /// </summary>
            public string Password;
            public string AuthentificationMode;
            public string Agent;

            public DirectoryInfo Directory;
            /// <summary>
            /// True when the directory element is the %3ShapeManufacturingDir% placeholder; the
            /// Directory getter then re-resolves the path on each read.
            /// </summary>
            public bool b3ShapeManufacturingDir;
            /// <summary>
            /// Null when target_dir is missing or empty.
            /// </summary>
            public DirectoryInfo TargetDir;
            /// <summary>
            /// Defaults to *.* when searchpattern is missing or empty.
            /// </summary>
            public string SearchPattern;

            /// <summary>
            /// Null when the proxy element or its urn is missing, which makes Proxy fall back to
            /// the system proxy.
            /// </summary>
            public Uri ProxyServer;
            public string ProxyLogin;
            public string ProxyPassword;
            public bool IsTordatraService;
            public bool UseDirectorySizeCheck;
        }
        /// <summary>
        /// Decrypts server and proxy passwords whose password element carries encrypted="true".
        /// </summary>
        private RijndaelEnhanced m_RijndaelKey = new RijndaelEnhanced ( "ENCRYPTION_PASSPHRASE_PLACEHOLDER" , "SALT_PLACEHOLDER" ) ;
        /// <summary>
        /// One element per sendtype node, in document order; an entry whose named settings node is
        /// missing keeps default values (null references, default ServerType).
        /// </summary>
        private ServerConfiguration[] m_ServerConfiguration;
        /// <summary>
        /// Equals the array length after Initialize, and stays 0 before it.
        /// </summary>
        private int m_iMaxServers;
        /// <summary>
        /// Cursor into m_ServerConfiguration. NextServer can push it to m_iMaxServers, and from
        /// then on every per-server property throws IndexOutOfRangeException until ResetServer.
        /// </summary>
        private int m_iCurrentServer;


        public ServerType ServerType
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].ServerType;
            }
        }
        public bool UseDirectorySizeCheck
        {
            get
            {
                return m_ServerConfiguration[m_iCurrentServer].UseDirectorySizeCheck;
            }
        }
        public bool IsTordatraService
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].IsTordatraService;
            }
        }

        public bool UseCompression
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].UseCompression;
            }
        }

        public Uri ServerUri
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].ServerUri;
            }
        }

        /// <summary>
        /// Throws UriFormatException on malformed input and leaves the entry unchanged.
        /// ServerCredentials is not rebuilt, so its cache keeps the URI it was created with.
        /// </summary>
        public void SetURI ( string sURI )
        {
            Uri uri = new Uri ( sURI ) ;
            m_ServerConfiguration [ m_iCurrentServer ].ServerUri = uri ;
        }

        /// <summary>
        /// For an entry that uses the manufacturing placeholder, the Directory getter replaces this
        /// value on the next read whenever the resolved path differs.
        /// </summary>
        public void SetDirectory ( string sDir )
        {
            m_ServerConfiguration [ m_iCurrentServer ].Directory = new DirectoryInfo ( sDir ) ;
        }

        /// <summary>
        /// Advances the cursor, then reports whether the new index is still valid. With 2 entries,
        /// a call from 0 returns true; a call from 1 returns false and leaves the cursor at 2.
        /// </summary>
        public bool NextServer ( )
        {
            m_iCurrentServer ++ ;
            return ( m_iCurrentServer < m_iMaxServers ) ;
        }
        /// <summary>
        /// Returns false only when there are no entries, either because Initialize found no
        /// sendtype nodes or because it never ran.
        /// </summary>
        public bool ResetServer ( )
        {
            m_iCurrentServer = 0 ;
            return ( m_iCurrentServer < m_iMaxServers ) ;
        }

        public ICredentials ServerCredentials
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].ServerCredentials ;
            }
        }

        /// <summary>
        /// Returns null while ProxyLogin is null or empty; that null is not cached, so the check
        /// repeats on each read.
        /// </summary>
        public ICredentials ProxyCredentials
        {
            get
            {
                // The proxy credential is built on first use and cached per server.
                if ( m_ServerConfiguration [ m_iCurrentServer ].ProxyCredentials == null && !String.IsNullOrEmpty ( ProxyLogin ) )
                {
                    m_ServerConfiguration [ m_iCurrentServer ].ProxyCredentials = new NetworkCredential ( ProxyLogin , ProxyPassword ) ;
                }
                return m_ServerConfiguration [ m_iCurrentServer ].ProxyCredentials ;
            }
        }

        /// <summary>
        /// Built once per entry and then cached. An explicit ProxyServer gives a WebProxy with no
        /// credentials set here; otherwise the system proxy is used with the process's default
        /// credentials.
        /// </summary>
        public IWebProxy Proxy
        {
            get
            {
                if ( m_ServerConfiguration [ m_iCurrentServer ].WebProxy == null )
                {
                    if ( ProxyServer != null )
                    {
                        m_ServerConfiguration [ m_iCurrentServer ].WebProxy = new WebProxy ( ProxyServer ) ;
                    }
                    else
                    {
                        m_ServerConfiguration [ m_iCurrentServer ].WebProxy = WebRequest.GetSystemWebProxy ()  ;
                        m_ServerConfiguration [ m_iCurrentServer ].WebProxy.Credentials = CredentialCache.DefaultCredentials ;
                    }
                }
                return m_ServerConfiguration [ m_iCurrentServer ].WebProxy ;
            }
        }
        public string Login
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].Login ;
            }
        }
        public string Password
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].Password ;
            }
        }

        public string AuthentificationMode
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].AuthentificationMode ;
            }
        }



        public string Agent
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].Agent ;
            }
        }

        /// <summary>
        /// For placeholder entries this calls Get3ShapeConf on every read and swaps in a new
        /// DirectoryInfo when the result differs from the cached FullName. Unlike Initialize, it
        /// does not create the folder.
        /// </summary>
        public DirectoryInfo Directory
        {
        	get
        	{
                if ( m_ServerConfiguration [ m_iCurrentServer ].b3ShapeManufacturingDir )
                {
                    string sConf = Get3ShapeConf () ;
                    if ( sConf != m_ServerConfiguration [ m_iCurrentServer ].Directory.FullName )
                    {
                        m_ServerConfiguration [ m_iCurrentServer ].Directory = new DirectoryInfo ( sConf );
                    }
                }
                return m_ServerConfiguration [ m_iCurrentServer ].Directory;
            }
        }
        public DirectoryInfo TargetDir
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].TargetDir ;
            }
        }
        public string SearchPattern
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].SearchPattern ;
            }
        }

        public Uri ProxyServer
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].ProxyServer ;
            }
        }
        public string ProxyLogin
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].ProxyLogin ;
            }
        }
        public string ProxyPassword
        {
            get
            {
                return m_ServerConfiguration [ m_iCurrentServer ].ProxyPassword ;
            }
        }

        /// <summary>
        /// Sender, Receiver, DaxChecker, MaxLogLength and TimeoutInterval come from the
        /// datatransfer node as a whole, not from a sendtype entry.
        /// </summary>
        public string Sender
        {
            get
            {
                return m_sSender ;
            }
        }
        public string Receiver
        {
            get
            {
                return m_sReceiver ;
            }
        }

        private string m_sSender = string.Empty;
        private string m_sReceiver = string.Empty ;
        private string m_sDaxChecker = string.Empty;

        /// <summary>
        /// Static, so all Settings instances share it and the last Initialize to reach it sets the
        /// value; it is 0 until then.
        /// </summary>
        private  static long m_iMaxLogLength;
        public static long MaxLogLength
        {
            get
            {
                return m_iMaxLogLength ;
            }
        }
        public  string DaxChecker
        {
            get
            {
                return m_sDaxChecker;
            }
        }
        /// <summary>
        /// TryParse writes 0 when the element is missing or not an integer.
        /// </summary>
        public int m_TimeoutInterval = 0;

        public int TimeoutInterval
        {
            get
            {
                return m_TimeoutInterval ;
            }
        }


        #region methods

        /// <summary>
        /// Returns true only if at least one sendtype resolved to a settings node and the whole
        /// load finished without an exception. A missing file returns false and changes nothing.
        /// Any exception is written to the console and forces false, even after earlier entries
        /// loaded.
        /// </summary>
        public bool Initialize ( )
        {
            bool bReturn = false ;

            string sFileName = Path.GetDirectoryName ( Assembly.GetExecutingAssembly ().Location ) + "\\configuration\\settings.xml";
            if ( File.Exists ( sFileName ) )
            {
                XmlDocument xmldoc = new XmlDocument ( ) ;
                try
                {
                    xmldoc.Load ( sFileName ) ;

                    // If root/datatransfer is absent, the method returns false and the array stays
                    // null.
                    XmlNode xmlnodeSettings = xmldoc.SelectSingleNode ( "root/datatransfer" ) ;
                    if ( xmlnodeSettings != null )
                    {
                        m_sSender = GetStringNode ( xmlnodeSettings , "sender" );
                        m_sReceiver = GetStringNode ( xmlnodeSettings , "receiver" );
                        // Int64.Parse throws when MaxLogLength is missing (an empty string) or not
                        // numeric, which ends the whole load in the catch.
                        m_iMaxLogLength = Int64.Parse ( GetStringNode ( xmlnodeSettings , "MaxLogLength" ) ) ;
                        m_sDaxChecker = GetStringNode ( xmlnodeSettings , "DaxChecker" ) ;
                        int.TryParse(GetStringNode(xmlnodeSettings, "TimeoutInterval"), out this.m_TimeoutInterval);
                    
                        // Each sendtype element's text names a settings element; for example,
                        // <sendtype>upload</sendtype> selects settings[@name='upload']. Duplicate
                        // names give identical entries.
                        XmlNodeList xmlnodelistSendTypes = xmlnodeSettings.SelectNodes ( "sendtype" )  ;
                        m_iMaxServers = xmlnodelistSendTypes.Count ;
                        m_ServerConfiguration = new ServerConfiguration [ xmlnodelistSendTypes.Count ] ;

                        for ( int i = 0 ; i < xmlnodelistSendTypes.Count ; i ++ )
                        {
                            XmlNode xmlnodeSendType = xmlnodeSettings.SelectSingleNode ( string.Format ( "settings[@name='{0}']" , xmlnodelistSendTypes [ i ].InnerText ) ) ;
                            if ( xmlnodeSendType != null )
                            {
                                // Parses the type attribute without regard to case; a missing or
                                // unknown value throws ArgumentException and ends the load.
                                m_ServerConfiguration [ i ].ServerType = (ServerType) Enum.Parse(typeof(ServerType), GetStringAttribute (xmlnodeSendType, "type"), true );

                                XmlNode xmlnodeServer = xmlnodeSendType.SelectSingleNode ( "server" );
                                // Without a server element, ServerUri, Login and ServerCredentials
                                // stay null for this entry.
                                if ( xmlnodeServer != null )
                                {
                                    // A missing urn gives an empty string, which the Uri
                                    // constructor rejects with an exception.
                                    m_ServerConfiguration [ i ].ServerUri = new Uri ( GetStringNode ( xmlnodeServer , "urn" ) ) ;
                                    m_ServerConfiguration [ i ].Login = GetStringNode ( xmlnodeServer , "login" ) ;
                                    m_ServerConfiguration [ i ].Password = GetStringNode ( xmlnodeServer , "password" ) ;
                                    m_ServerConfiguration [ i ].AuthentificationMode = GetStringNode ( xmlnodeServer , "authentificationmode" ) ;
                                    // An empty or missing authentificationmode falls back to the
                                    // Basic scheme, which is also the key under which the
                                    // credential is cached.
                                    if ( m_ServerConfiguration [ i ].AuthentificationMode == String.Empty )
                                    {
                                        m_ServerConfiguration [ i ].AuthentificationMode = "Basic" ;
                                    }
                                    string sEncrypted = GetStringAttribute ( xmlnodeServer , "password" , "encrypted" );
                                    // Only the text true, in any case, triggers decryption; a
                                    // missing element or attribute yields an empty string and no
                                    // decryption.
                                    if ( sEncrypted.ToLower () == "true" )
                                    {
                                        m_ServerConfiguration [ i ].Password = m_RijndaelKey.Decrypt ( m_ServerConfiguration [ i ].Password ) ;
                                    }
                                    // With an empty login no credential cache is built, and
                                    // ServerCredentials stays null.
                                    if ( m_ServerConfiguration [ i ].Login != String.Empty )
                                    {
                                        CredentialCache credentialCache = new CredentialCache () ;
                                        credentialCache.Add ( m_ServerConfiguration [ i ].ServerUri , m_ServerConfiguration [ i ].AuthentificationMode , new NetworkCredential ( m_ServerConfiguration [ i ].Login , m_ServerConfiguration [ i ].Password ) ) ;                                        
                                        m_ServerConfiguration [ i ].ServerCredentials = credentialCache ;
                                    }
                                    m_ServerConfiguration [ i ].Agent = GetStringNode ( xmlnodeServer , "agent" ) ;
                                }
                                // The literal placeholder replaces the configured path with the
                                // folder Get3ShapeConf resolves.
                                if ( GetStringNode ( xmlnodeSendType , "directory" ) == "%3ShapeManufacturingDir%" )
                                {
                                    m_ServerConfiguration [ i ].b3ShapeManufacturingDir = true;
                                    m_ServerConfiguration [ i ].Directory = new DirectoryInfo ( Get3ShapeConf () );
                                }
                                else
                                {
                                    m_ServerConfiguration [ i ].b3ShapeManufacturingDir = false;
                                    m_ServerConfiguration [ i ].Directory = new DirectoryInfo ( GetStringNode ( xmlnodeSendType , "directory" ) ) ;
                                }
                                // The missing folder is created at load time. An empty directory
                                // element already makes the DirectoryInfo constructor above throw,
                                // which ends the load.
                                if ( m_ServerConfiguration [ i ].Directory.Exists == false )
                                {
                                    m_ServerConfiguration [ i ].Directory.Create () ;
                                }
                                m_ServerConfiguration [ i ].TargetDir = null ;
                                if ( GetStringNode ( xmlnodeSendType , "target_dir" ) != "" )
                                {
                                    m_ServerConfiguration [ i ].TargetDir = new DirectoryInfo ( GetStringNode ( xmlnodeSendType , "target_dir" ) ) ;
                                }
                                if ( GetStringNode ( xmlnodeSendType , "searchpattern" ) != "" )
                                {
                                    m_ServerConfiguration [ i ].SearchPattern = GetStringNode ( xmlnodeSendType , "searchpattern" ) ;
                                }
                                else
                                {
                                    m_ServerConfiguration [ i ].SearchPattern = "*.*" ;
                                }

                                // Proxy fields are set only when the proxy element exists and has
                                // a non-empty urn.
                                XmlNode xmlnodeProxy = xmlnodeSendType.SelectSingleNode ( "proxy" ) ; 
                                if ( xmlnodeProxy != null)
                                {
                                    string sProxy = GetStringNode ( xmlnodeProxy , "urn" ) ;
                                    if ( sProxy != String.Empty )
                                    {
                                        m_ServerConfiguration [ i ].ProxyServer = new Uri ( sProxy ) ;
                                        m_ServerConfiguration [ i ].ProxyLogin = GetStringNode ( xmlnodeProxy , "login" ) ;
                                        m_ServerConfiguration [ i ].ProxyPassword = GetStringNode ( xmlnodeProxy , "password" ) ;
                                        string sProxyEncrypted = GetStringAttribute ( xmlnodeProxy , "password" , "encrypted" );
                                        if ( sProxyEncrypted.ToLower () == "true" )
                                        {
                                            m_ServerConfiguration [ i ].ProxyPassword = m_RijndaelKey.Decrypt ( m_ServerConfiguration [ i ].ProxyPassword ) ;
                                        }
                                    }
                                }
                                // These flags are true only for the exact lowercase text true, so
                                // True or 1 read as false, unlike the case-insensitive encrypted
                                // check.
                                string sServerMode = GetStringNode ( xmlnodeSendType, "servermode" );
                                m_ServerConfiguration[i].IsTordatraService = sServerMode == "true";
                                string sUseSizeCheck  = GetStringNode ( xmlnodeSendType, "usesizecheck" );
                                m_ServerConfiguration[i].UseDirectorySizeCheck = sUseSizeCheck == "true";
                                string sUseCompression = GetStringNode ( xmlnodeSendType , "compress" );
                                m_ServerConfiguration [ i ].UseCompression = sUseCompression == "true";
                                // Any entry that reaches this point makes the result true;
                                // sendtypes without a matching settings node are skipped and keep
                                // default values.
                                bReturn = true;
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    bReturn = false;
                }
            }
            return bReturn;
        }


        /// <summary>
        /// Resolves the manufacturing data folder and falls back to the fixed folder in sDent at
        /// each step that finds nothing. It reads DentalControlPanelDir from the plain registry
        /// path first and from the Wow6432Node path second. It then looks for
        /// ControlPanelCustomization.xml in that folder; failing that, it reads a root folder from
        /// DSAppCustomization.xml and looks for the file under a fixed subfolder.
        /// </summary>
        public string Get3ShapeConf ()
        {
            string sDent = @"c:\Filetransfer-to-TORDATRA-Server\" ;
            string sConfPath = null;
            RegistryKey rk = Registry.LocalMachine.OpenSubKey ( @"SOFTWARE\3Shape\DentalUpgrade" , false ) ;
            if ( rk != null )
            {
                // Only the first key found is read. If that key lacks the value, sConfPath is null
                // and the file names below resolve against the working directory.
                sConfPath = ( string ) rk.GetValue ( @"DentalControlPanelDir" ) ;
                rk.Close ( ) ;
            }
            else
            {
                rk = Registry.LocalMachine.OpenSubKey ( @"SOFTWARE\Wow6432Node\3Shape\DentalUpgrade" , false ) ;
                if ( rk != null )
                {
                    sConfPath = ( string ) rk.GetValue ( @"DentalControlPanelDir" ) ;
                    rk.Close ( ) ;
                }
                else
                    return sDent;
            }
            // Paths are joined by plain concatenation, so the registry value must end with a
            // separator; for example, C:\Conf\ gives C:\Conf\ControlPanelCustomization.xml.
            string sCustomizationPath = sConfPath + @"ControlPanelCustomization.xml";
            if ( File.Exists ( sCustomizationPath ) == false )
            {
                string sAppCustomizationPath = sConfPath + @"DSAppCustomization.xml";
                if ( File.Exists ( sAppCustomizationPath ) == false )
                    return sDent;
                XmlDocument appCustomizationDoc = new XmlDocument();
                appCustomizationDoc.Load(sAppCustomizationPath);
                XmlNode node = appCustomizationDoc.DocumentElement.SelectSingleNode("Object[@name='MainObject']/Object[@name='RootConfigFolder']/Property[@name='Folder']");
                // Takes the Property node's second attribute by position, not by name, then
                // appends the fixed relative path to it.
                sCustomizationPath = node.Attributes[1].Value;
                sCustomizationPath += @"Dental System Control Panel\ControlPanelCustomization.xml";
                if ( File.Exists ( sCustomizationPath ) == false)
                    return sDent;
            }  
            XmlDocument doc = new XmlDocument();

            doc.Load( sCustomizationPath );
        
            // When several ManufacturingDataDirectory objects match, the last one wins; when none
            // match, the default folder is returned. The value comes from each match's first
            // child's value attribute.
            XmlNodeList lists = doc.DocumentElement.SelectNodes("Object[@name='MainObject']/Object[@name='ManufacturingDataDirectory']");
            foreach ( XmlNode node in lists )
            {
                sDent = node.FirstChild.Attributes["value"].Value;
            }
            return sDent;
        }
        #endregion methods


        #region helper methods

        /// <summary>
        /// A missing child gives an empty string, never null, which is why callers compare against
        /// String.Empty or "". sName is an XPath relative to node.
        /// </summary>
        public static string GetStringNode ( XmlNode node , string sName )
        {
            XmlNode xmlnodeRes = node.SelectSingleNode ( sName ) ;
            if ( xmlnodeRes != null )
            {
                return xmlnodeRes.InnerText ;
            }
            return string.Empty ;
        }

        /// <summary>
        /// Does nothing when the child is absent; it never creates the node.
        /// </summary>
        public static void SetStringNode ( XmlNode node , string sName , string sValue )
        {
            XmlNode xmlnodeRes = node.SelectSingleNode ( sName );
            if ( xmlnodeRes != null)
            {
                xmlnodeRes.InnerText = sValue ;
            }
        }

        /// <summary>
        /// Looks the attribute up by name on the node itself; an absent attribute gives an empty
        /// string.
        /// </summary>
        public static string GetStringAttribute ( XmlNode node , string sName )
        {
            XmlNode xmlattRes = node.Attributes.GetNamedItem ( sName ) ;
            if ( xmlattRes != null )
            {
                return xmlattRes.Value ;
            }
            return string.Empty ;
        }

        /// <summary>
        /// Reads attribute sAttName of child sNodeName; for example, (server, "password",
        /// "encrypted") reads encrypted on server/password. Empty when either the child or the
        /// attribute is missing.
        /// </summary>
        public static string GetStringAttribute ( XmlNode node , string sNodeName , string sAttName )
        {
            XmlNode xmlAttParent = node.SelectSingleNode ( sNodeName );
            if ( xmlAttParent != null )
            {
                return GetStringAttribute ( xmlAttParent , sAttName );
            }
            return string.Empty ;
        }

        /// <summary>
        /// Creates and appends the attribute when it is absent, so afterwards the node carries the
        /// given value either way.
        /// </summary>
        public static void SetStringAttribute ( XmlNode node , string sName , string sValue )
        {
            XmlAttribute xmlattRes = node.Attributes.GetNamedItem ( sName ) as XmlAttribute;
            if ( xmlattRes == null )
            {
                xmlattRes = node.OwnerDocument.CreateAttribute ( sName ) ;
                node.Attributes.Append ( xmlattRes ) ;
            }
            xmlattRes.Value = sValue ;
        }

        #endregion helper methods
    }
}
