/*
 * Holds shared constants and per-request helpers for the web front end. It reads the connection
 * settings (address, port, start dialog, arguments, log directory, device type) from settings.ini
 * in the application folder, or from the registry if the file gives nothing. It matches the
 * browser's user agent against devices.xml to detect phone devices and their width. It also tracks
 * temporary files so they can be deleted later, and builds image URLs. Most members read
 * HttpContext.Current, so they must run inside a request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Xml;
using System.IO;
using System.Security.Principal;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.Win32;

namespace QUARARIX
{
    /// <summary>
    /// Summary description for Generic.
    /// </summary>
	
	public class Generic
	{
		public const int FM_TYPE_TEXT   = 0x0054;
		public const int FM_TYPE_DATA   = 0x0044;
		public const int FM_TYPE_EDITM  = 0x454D;
		public const int FM_TYPE_BITM3D = 0x4233;

		public const int FM_TYPE_PUSH   = 0x5042;
		public const int FM_TYPE_CHECK  = 0x5842;
		public const int FM_TYPE_RADIO  = 0x5242;
		public const int FM_TYPE_COMBO  = 0x4342;
		public const int FM_TYPE_COMBOED= 0x4345;
		public const int FM_TYPE_LISTBOX= 0x4C42;
		public const int FM_TYPE_BITMAP = 0x424D;
		public const int FM_TYPE_WINDOW = 0x5757;
		public const int FM_TYPE_TAB    = 0x5442;
		public const int FM_TYPE_FRAME  = 0x4652;
		public const int FM_TYPE_FRAMEU = 0x4655;
		public const int FM_TYPE_GROUP  = 0x4742;
		public const int FM_TYPE_GRID   = 0x4752;
		public const int FM_TYPE_DATE   = 0x4450;


		public const int WTSE_SYSTEM_ERROR	= 29;

		public const int WM_INITDIALOG 		= 0x0110;
		public const int WM_COMMAND			= 0x0111;
		public const int WM_GENERICFLAGS	= 0x0467;
		public const int WM_FRAMECMD		= 0x046C;
		public const int WM_FRAMECTRL		= 0x046D;
		public const int WM_TIMER			= 0x0113;
		public const int WM_ACTIVATE		= 0X0006;
		public const int WM_BROADCAST		= 0x0465;

		public const int LBN_DBLCLK			= 2;

		/// <summary>
		/// Several flags share one bit: HYPERLINK, PASSWD and WANT_SELCHANGE are all 1&lt;&lt;11
		/// (2048), and READONLY, UNICB and FLATBTN are all 1&lt;&lt;2. A set bit therefore cannot
		/// be told apart by its value alone.
		/// </summary>
		public const int FLAGS_HYPERLINK	= (1<<11); // 	HYPERLINK
		public const int FLAGS_UPLOAD		= (1<<12); // 	UPLOAD
		public const int FLAGS_LCLINK		= (1<<22);
		public const int FLAGS_PASSWD		= (1<<11); // 	password edit
		public const int FLAGS_WANT_CLICK	= (1<<13); // 	want click event
		public const int FLAGS_RIGHT		= (1<<6 ); // 	right adjust
		public const int FLAGS_CENTER		= (1<<5 ); // 	center
		public const int FLAGS_TEXTVIEW		= (1<<7 );
		public const int FLAGS_LINK			= (1<<8 );
		public const int FLAGS_HIDDEN		= (1<<23);
		public const int FLAGS_WANT_SELCHANGE= (1<<11);
		public const int FLAGS_TABSTOP		= (1<<3 );
		public const int FLAGS_WANT_MODIFIED= (1<<10); // 	want modified event
		public const int FLAGS_WANT_LOSTFOCUS=(1<<0 );
		public const int FLAGS_WANT_GOTFOCUS= (1<<1 ); 	// want gotfocus event
		public const int FLAGS_WANT_DBLCLK	= (1<<12); 	// want dblclick event
		public const int FLAGS_READONLY		= (1<<2 ); // read only data
		public const int FLAGS_UNICB		= (1<<2 );
		public const int FLAGS_BM_STRETCH	= (1<<21);
		public const int FLAGS_SPANROWS		= (1<<24);
		public const int FLAGS_SPANCOLS		= (1<<25);
		public const int FLAGS_LITERAL		= (1<<26);
		public const int FLAGS_COOKIE		= (1<<9);
		public const int FLAGS_FLATBTN		= (1<<2);
		public const int FLAGS_2STATE		= (1<<8);

		public const int MAIN_FRAME			= 0;
		public const int LEFT_FRAME			= 1;
		public const int TOP_FRAME			= 2;
		public const int RIGHT_FRAME		= 3;
		public const int BOTTOM_FRAME		= 4;
		public const int PARENT_OPENER		= (-1);

		public const int EN_SETFOCUS    	= 0x00000100;
		public const int EN_KILLFOCUS   	= 0x00000200;
		public const int EN_TEXTCHANGED 	= 0x0000001E;

		public const int FONT_FLAGS_ULINE	= 0x1;
		public const int FONT_FLAGS_BOLD	= 0x2;
		public const int FONT_FLAGS_ITALIC	= 0x4;
	
		public const int UNI_DESCRIPTION	= 35;

		public const int FENMERO_CONNECTION_TIMEOUT = 20;

		public const int DATA_CRYPT		    = 2; // jelszó kódolva

		public const int LCBASEID		    = 31500;
		public const string CRYPT_KEY		= "CHANGEME";

		public const string DEFAULT_FONT	= "Tahoma";
		public const string DEFAULT_IMAGEMAP= "image";
		public const string HTLINK_IDENTIFIER= "[[HTLINK]]";

		/// <summary>
		/// True unless the user agent contains "netscape" or "firefox". It stays false when there
		/// is no request or no user agent, because the constructor swallows the exception.
		/// </summary>
		public bool m_bMSIE			= false;

		/// <summary>
		/// Empty means unset. GetStartParams clears it, and the settings file or registry may then
		/// fill it. GetLogDir falls back to the request's mapped directory.
		/// </summary>
		private string       m_sLogDir		= "";

		public Generic()
		{
            try
            {
                int i = 0;
                string sa = HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"].ToLower();
                m_bMSIE =(((i=sa.IndexOf("netscape"))== -1)&&((i=sa.IndexOf("firefox"))== -1));
            }
            catch(Exception)
            {
            }
		}

		/// <summary>
		/// Appends a backslash only when one is missing: "C:\logs" becomes "C:\logs\", while "" and
		/// "C:\logs\" come back unchanged. A null argument throws.
		/// </summary>
		public static string AddSlash(string sDir)
		{
			if (sDir.Length>0)
			{
				if (sDir[sDir.Length-1] != '\\')
				{
					return sDir + "\\";
				}
			}
			return sDir;
		}

		/// <summary>
		/// Computes the default lazily, so a logdir from the settings file or registry takes
		/// precedence when GetStartParams ran first.
		/// </summary>
		public string GetLogDir()
		{
			if (m_sLogDir.Length<=0)
			{
				m_sLogDir = HttpContext.Current.Server.MapPath(null);
			}
			return AddSlash(m_sLogDir);
		}

		/// <summary>
		/// Tries settings.ini first and uses the registry only when the file yields no recognised
		/// key or fails. It then applies defaults for anything still empty. The incoming value of
		/// sArgs is ignored and rebuilt.
		/// </summary>
		public void GetStartParams(ref string sInetAddr,ref int nPort,ref string sStartDlg,ref string sArgs,ref bool bPhoneDevice)
		{
			string sUsed = "";
			string sLogin = " ";
			string sPasswd = " ";
            // Starts from the session's current flag, so a device type absent from both sources
            // leaves it as it was.
            bool bSmallDevice = Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bSmallDevice;

			m_sLogDir = "";
			if (!GetStartParamsFile(ref sInetAddr,ref nPort,ref sStartDlg,ref sUsed,ref bSmallDevice,ref bPhoneDevice))
			{
				GetStartParamsReg(ref sInetAddr,ref nPort,ref sStartDlg,ref sUsed,ref bSmallDevice,ref bPhoneDevice);
			}
            // The session is marked small when either flag is set, so a phone device always counts
            // as small.
            Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bSmallDevice = (bSmallDevice ? true: bPhoneDevice);
			if (HttpContext.Current.Request.Params["LOGIN"] != null)
			{
				sLogin = HttpContext.Current.Request.Params["LOGIN"];
			}
			if (HttpContext.Current.Request.Params["PASSWD"] != null)
			{
				sPasswd = HttpContext.Current.Request.Params["PASSWD"];
			}
			// The configured args value becomes the third quoted item, and a missing LOGIN or
			// PASSWD gives a single space. For example, LOGIN=abc, no PASSWD and args x give
			// "'abc' ' ' 'x'".
			sArgs = String.Format("'{0}' '{1}' '{2}'",sLogin,sPasswd,sUsed);


			if((sStartDlg == null) || (sStartDlg.Length<=0))
				sStartDlg = "aspmain.d";
			if((sInetAddr == null) || (sInetAddr.Length<=0))
				sInetAddr = "localhost";
			if(nPort == 0)
				nPort = (5000);
		}

        /// <summary>
        /// Scans devices.xml for the first element under the devices element whose decoded name
        /// occurs in the lower-cased user agent. It returns true for that device and reads the
        /// first depth-2 width element after it into nWidth. Without the file, a match or a valid
        /// width, nWidth stays 0.
        /// </summary>
        public static bool MatchPhoneDevice(string sa, out int nWidth)
        {
            string dir = AddSlash(HttpContext.Current.Server.MapPath(null));

            string sFileName = dir + "devices.xml";
            sa = sa.ToLower();
            nWidth = 0;
            bool bPhoneDevice = false;
     
            if (File.Exists(sFileName))
            {
                XmlTextReader reader = null;
                try
                {
                    reader = new XmlTextReader(sFileName);
                    // Turns off resolution of external resources referenced by the XML.
                    reader.XmlResolver = null;
                    bool bInSettings = false;
                    bool brk = false;

                    // brk ends the scan after the first matching device, so later entries are
                    // never checked.
                    while (reader.Read()&&!brk)
                    {
                        if (bInSettings)
                        {
                            string sName = System.Xml.XmlConvert.DecodeName(reader.Name);
                            // Depth 1 means a direct child of the root, so a file like
                            // <devices><abc><width>240</width></abc></devices> with "abc" in the
                            // user agent returns true and 240.
                            if ((reader.Depth == 1) && (sName.Length > 0) && (sa.IndexOf(sName.ToLower()) != -1))
                            {
                                brk = true;
                                bPhoneDevice = true;

                                // Stops as soon as a non-zero width is read. A width of 0 keeps
                                // reading to the end of the document.
                                while (reader.Read() && nWidth == 0)
                                {
                                    if (reader.Depth == 2 && (reader.Name.ToLower() == "width"))
                                    {
                                        if (reader.Read())
                                        {
                                            nWidth = int.Parse(reader.Value);
                                        }
                                    }
                                }    
                            }  
                        }
                        else
                        {
                            if (reader.Name.ToLower() == "devices")
                            {
                                bInSettings = true;
                            }
                        }
                    }
                }
                catch (System.Exception exp)
                {
                    // Any read or parse error is swallowed. If int.Parse fails after a match, the
                    // method still returns true with width 0.
                    string sHlp = exp.Source;
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
	    
            }
            return(bPhoneDevice);          
        }

		/// <summary>
		/// Reads settings.ini line by line and fills each ref argument whose key appears. It
		/// returns true if any key was found, and false on a missing file or any exception, even
		/// when some arguments were already set.
		/// </summary>
		private bool GetStartParamsFile(ref string sInetAddr,ref int nPort,ref string sStartDlg,ref string sArgs,ref bool bSmallDevice,ref bool bPhoneDevice)
		{
            string dir = AddSlash(HttpContext.Current.Server.MapPath(null));
            bool bFound = false;

            string sFileName = dir + "settings.ini";
            if (File.Exists(sFileName))
            {
                StreamReader reader = null;
                try
                {
                    reader = new StreamReader(sFileName);
                    string sLine = null;
                    while ((sLine = reader.ReadLine()) != null) 
                    {
                        // The whole line is lower-cased, so values such as start dialog names and
                        // paths come back in lower case too.
                        sLine = sLine.ToLower();
                        int nPos = 0;
                        // Keys are matched as substrings anywhere in the line, so one line can
                        // feed more than one setting. The value is everything after the first '=',
                        // untrimmed.
                        if (sLine.IndexOf("inetaddr")>=0)
                        {
                            if ((nPos = sLine.IndexOf("=")) > 0)
                            {
                                sInetAddr = sLine.Substring(nPos+1);
                                bFound = true;
                            }
                        }
                        if (sLine.IndexOf("port")>=0)
                        {
                            if ((nPos = sLine.IndexOf("=")) > 0)
                            {
                                nPort = int.Parse(sLine.Substring(nPos+1));
                                bFound = true;
                            }
                        }
                        if (sLine.IndexOf("startdlg")>=0)
                        {
                            if ((nPos = sLine.IndexOf("=")) > 0)
                            {
                                sStartDlg = sLine.Substring(nPos+1);
                                bFound = true;
                            }
                        }
                        if (sLine.IndexOf("args")>=0)
                        {
                            if ((nPos = sLine.IndexOf("=")) > 0)
                            {
                                sArgs = sLine.Substring(nPos+1);
                                bFound = true;
                            }
                        }
                        if (sLine.IndexOf("logdir")>=0)
                        {
                            if ((nPos = sLine.IndexOf("=")) > 0)
                            {
                                m_sLogDir = sLine.Substring(nPos+1);
                                bFound = true;
                            }
                        }
                        if (sLine.IndexOf("devtype")>=0)
                        {
                            if ((nPos = sLine.IndexOf("=")) > 0)
                            {
                                // "1" and "2" both mark a small device, and only "2" also marks a
                                // phone.
                                bSmallDevice = ((sLine.Substring(nPos+1) == "1")||(sLine.Substring(nPos+1) == "2"));
												bPhoneDevice = false;
												if(sLine.Substring(nPos+1) == "2")
													bPhoneDevice = true;
                                bFound = true;
                            }
                        }    
                    }
                    reader.Close();
                }
                catch (System.Exception exp)
                {
                    // A failed int.Parse on a port value also lands here, so the caller falls back
                    // to the registry.
                    string sHlp = exp.Source;
                    bFound = false;
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
	    
            }
            return(bFound);
		}

		/// <summary>
		/// Looks up settings under the application's HKLM key, derived first from the virtual
		/// directory of the request URL and then from the flattened physical path. It clears log
		/// dir, args and start dialog first, then overwrites other arguments only for values that
		/// exist.
		/// </summary>
		private void GetStartParamsReg(ref string sInetAddr,ref int nPort,ref string sStartDlg,ref string sArgs,ref bool bSmallDevice,ref bool bPhoneDevice)
		{
			object obj;
			RegistryKey key;
			string sUsed = HttpContext.Current.Request.ServerVariables["URL"];

			// For URL "/app/page.aspx" the last slash is at 4, giving "/app/" and then "app". For
			// "/page.aspx" the index is 0, so "quararix" is used.
			int nIndex = sUsed.LastIndexOf('/');
			if (nIndex <= 0)
			{
				sUsed = "quararix";
			}
			else
			{
				sUsed = sUsed.Substring(0,nIndex+1);
				sUsed = sUsed.Trim(new Char[] { '/' });
			}
			m_sLogDir = "";
			sArgs = "";
			sStartDlg = "";
			key = Registry.LocalMachine.OpenSubKey("Software\\fenbezo\\dotnet\\" + sUsed);
			if (key == null)
			{
				// The physical path loses colons and slashes, so "C:\inetpub\app" becomes
				// "Cinetpubapp".
				sUsed = HttpContext.Current.Server.MapPath(null);
				sUsed = sUsed.Replace(":","");
				sUsed = sUsed.Replace("/","");
				sUsed = sUsed.Replace("\\","");
				key = Registry.LocalMachine.OpenSubKey("Software\\fenbezo\\dotnet\\" + sUsed);
			}

			if (key != null)
			{
				obj = key.GetValue("inetaddr");
				if (obj != null)
				{
					sInetAddr = obj.ToString();
				}
				obj = key.GetValue("port");
				if (obj != null)
				{
					nPort = int.Parse(obj.ToString());
				}
				obj = key.GetValue("start");
				if (obj != null)
				{
					sStartDlg = obj.ToString();
				}
				obj = key.GetValue("args");
				if (obj != null)
				{
					sArgs = obj.ToString();
				}
				obj = key.GetValue("logdir");
				if (obj != null)
				{
					m_sLogDir = obj.ToString();
				}
				obj = key.GetValue("devtype");
				if (obj != null)
				{
					// Here only "1" marks a small device, and "2" sets only the phone flag.
					// GetStartParams still treats a phone as small.
					bSmallDevice = (obj.ToString() == "1");
					bPhoneDevice = false;
					if(obj.ToString() == "2")
						bPhoneDevice = true;
				}
				key.Close();
			}
		}

		/// <summary>
		/// Null until the first AddTempFile. It grows by one element per new name.
		/// </summary>
		string[] m_sTempFiles;
	
		public void AddTempFile(string sFileName)
		{
			if (m_sTempFiles == null)
			{
				int nLength      = 1;
				m_sTempFiles     = new string[1];
				m_sTempFiles[nLength-1]  = sFileName;
			}
			else
			{
				bool bFound = false;
				for (int i = 0;i < m_sTempFiles.Length;i++)
				{
					// Comparison ignores case, so the same path in different casing is kept only
					// once.
					bFound |= (m_sTempFiles[i].ToUpper() == sFileName.ToUpper());
				}
				if (!bFound)
				{
					int nLength = m_sTempFiles.Length+1;
					string[] sHlpFiles = new string[nLength];
					for (int i = 0;i < nLength-1;i++)
					{
						sHlpFiles[i] = m_sTempFiles[i];
					}
					sHlpFiles[nLength-1] = sFileName;
					m_sTempFiles = sHlpFiles;
				}
			}
		}

		/// <summary>
		/// Deletes every recorded file and logs each failure without stopping. The list is not
		/// cleared, so a second call tries the same files again.
		/// </summary>
		public void EraseTempFiles()
		{
			if (m_sTempFiles != null)
			{
				for (int i = 0;i < m_sTempFiles.Length;i++)
				{
					try
					{
						File.Delete(m_sTempFiles[i]);
					}
					catch(Exception exp)
					{
                        Global.m_cCommon[Global.GetSessionIndex()].m_log.ErrorString(string.Format("Erase failed: {0}",exp.ToString()));
					}
				}
			}
		}

    	/// <summary>
    	/// Replaces from the last ".bmp" (any case) to the end, so "a/b.BMP" becomes "a/b.gif".
    	/// Names without it are returned unchanged.
    	/// </summary>
    	private string BMP2GIF(string sImageName)
		{
			int nIndex;
			string sFixed = sImageName;

			if ((nIndex = sImageName.ToLower().LastIndexOf(".bmp"))!=-1)
			{
				sFixed = sImageName.Substring(0,nIndex) + ".gif";
			}
			return sFixed;
		}

        /// <summary>
        /// Normalises to forward slashes and puts the name under the "image" folder unless its
        /// first segment already is that folder. For example, "icons\ok.bmp" becomes
        /// "image/icons/ok.gif", while "Image/x.bmp" becomes "Image/x.gif".
        /// </summary>
        public string MakeImageURL(string sImageName)
		{
			int nSlash;
			bool bImageMap = false;
			sImageName = sImageName.Replace('\\','/');
			if ((nSlash = sImageName.IndexOf('/'))!=-1)
			{
				bImageMap = (sImageName.Substring(0,nSlash).ToLower() == DEFAULT_IMAGEMAP.ToLower());
			}
			if (!bImageMap && (sImageName.Length>0))
			{
				// An empty name skips the prefix and returns "".
				return BMP2GIF(DEFAULT_IMAGEMAP + '/' + sImageName);
			}
			return BMP2GIF(sImageName);
		}

	}
}
