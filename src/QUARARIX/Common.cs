using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using QUARARIX;

namespace QUARARIX 
{
	/// <summary>
	/// Class Common holds all information as well as all major control objects that need to be passed from
	/// different parts of the application.
	/// Each Page has an object of type Common.
	/// </summary>
	public class Common
	{
		// Major control objects
		public Log m_log;
		public Generic m_gen;
		public FenmeroSession m_session;


		// information useful to all at some of the points in work (startup server parameters, user supplied starup parameters etc.)
		private string m_sInetAddr;      // INET server address
		private int m_nPort;     // port of INET server FENMERO
		private string m_sBootDlg;       // boot dialog DLL
		private string m_sArgs;          // dialog arguments
		private string m_sSessionID;     // unique session ID
		private bool m_bPhoneDevice;

	
		/// <summary>
		/// Class Common constructor.
		/// </summary>
		public Common()
		{
		}	

		
		public string GetSessionID()
		{
			return m_sSessionID;
		}

		/// <summary>
		/// Init method initializes control objects and creates start parameters needed to connect a user with the XTE.
		/// It also collects connection and client device information that will be logged into log file.
		/// </summary>
		public void Init(string sSessionID, bool bReConnected)
		{
			// create major control objects
			m_session = new FenmeroSession();
			m_gen = new Generic();
			m_log = new Log();
			m_sSessionID = sSessionID;

			// The start parameters are filled by reference and must be read before they are handed
			// to the session.
			m_gen.GetStartParams(ref m_sInetAddr, ref m_nPort, ref m_sBootDlg, ref m_sArgs, ref m_bPhoneDevice);
			m_session.SetStartupParams(m_sInetAddr, m_nPort, m_sBootDlg, m_sArgs, m_bPhoneDevice);

			// set up logging
			m_log.InitLogging(m_gen.GetLogDir());

			// log remote user access information
			m_log.LogString(string.Format("Session ID: {0} User IP:{3} FENMERO address:{1}:{2}",HttpContext.Current.Session.SessionID, m_sInetAddr, m_nPort, HttpContext.Current.Request.UserHostAddress));
			m_log.LogString(string.Format("Start: {0} {1}", m_sBootDlg, m_sArgs));
			m_log.LogDevice();
			// The phone width is logged after SetStartupParams has given the session its
			// parameters.
			m_log.LogString(string.Format("Device info: PhoneWidth={0}", m_session.m_nPhoneWidth));
		}
		public void SetInetAddr(string sAddr)
		{
			m_sInetAddr = sAddr;
		}
		
		public string GetInetAddr()
		{
			return m_sInetAddr;
		}

		public int GetPort()
		{
			return m_nPort;
		}

		public void SetPort(int nPort)
		{
			m_nPort = nPort;
		}
	}
}//namespace
