/*
 * Keeps one Common object per live session in a static slot array shared by all requests, and uses
 * the slot's index as the session's handle. Session_Start claims the first empty slot or grows the
 * array by one, and Session_End disconnects the session and empties its slot. GetSessionIndex
 * finds the current session's slot by its session ID. Claiming and releasing slots happen under
 * m_lock, but lookups do not take it.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Reflection;

namespace QUARARIX
{
	public class Global : System.Web.HttpApplication
	{
        /// <summary>
        /// Indexed by session slot. A null entry is a free slot that the next session reuses.
        /// </summary>
        public static Common[] m_cCommon;
        public static SessionStartup[] m_sStartUpParams;
        /// <summary>
        /// Tracks the array length: it only rises when the array grows and never falls when slots
        /// are freed.
        /// </summary>
        private static int m_nCnt;
        /// <summary>
        /// Created with the first session. Session_End later points it at the log of the session it
        /// ends, and Application_End writes to that log.
        /// </summary>
        private static Log m_log;
        private static readonly object m_lock = new object();     // guards m_cCommon and m_nCnt
        private System.ComponentModel.IContainer components;

        public Global()
		{
			InitializeComponent();
		}	
		protected void Application_Start(Object sender, EventArgs e)
		{
		}

		protected void Session_Start(Object sender, EventArgs e)
		{
			int nID;				// Session Index
			bool bReConn = false;	// Flag for reconnection

			lock (m_lock)
			{
				if (m_cCommon == null)
				{	// First session
					m_cCommon = new Common[1];
					m_cCommon[0] = new Common();
					m_nCnt = 1;
					nID = 0;

					Generic _gen = new Generic();
					m_log = new Log();
					m_log.InitLogging(_gen.GetLogDir());
				}
				else
					for (nID = 0; nID < m_cCommon.Length; nID++)
					{
						if (m_cCommon[nID] == null)
						{
							m_cCommon[nID] = new Common();
							break;
						}
					}

				// True only when the scan found no free slot. For example, with three taken slots
				// nID ends at 3, m_nCnt becomes 4 and the copy loop leaves nID at 3, the new last
				// index. The first-session branch leaves nID at 0, so it never grows here.
				if (nID == m_cCommon.Length)
				{
					m_nCnt++;
					Common[] cCommonHold = new Common[m_nCnt];
					for (nID = 0; nID < m_cCommon.Length; nID++)
						cCommonHold[nID] = m_cCommon[nID];
					cCommonHold[nID] = new Common();
					m_cCommon = cCommonHold;
				}
			}

            // Runs outside the lock, which is safe because the slot is already non-null and no
            // other session can claim it.
            m_cCommon[nID].Init(Session.SessionID, bReConn);

            if (bReConn)
                m_cCommon[nID].m_log.LogString("**Reconnect**");

            m_cCommon[nID].m_log.LogString(String.Format("Session_Start ID: {0} m_nCnt={1}", Session.SessionID, m_nCnt.ToString()));
		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{
		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{
		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{
		}

		protected void Application_Error(Object sender, EventArgs e)
		{
            int nID;
            Exception lastErr = Server.GetLastError().GetBaseException();

            try
            {
                nID = GetSessionIndex();
            }
            catch (NullReferenceException)
            {
                // Reached when no session state or slot array exists yet, so nothing is logged.
                return ;
            }

            try
            {
                // If no slot matched, GetSessionIndex returns -1, this index throws, and logging
                // is skipped.
                Log logPtr = m_cCommon[nID].m_log;

                logPtr.ErrorString(lastErr.Message);
                logPtr.ErrorString(lastErr.Source);
                logPtr.ErrorString(lastErr.StackTrace);
            }
            catch (IndexOutOfRangeException)
            {
                // For some reason we do not get Session_End() call on local host
            }
		}

        /// <summary>
        /// This is a linear scan done without the lock. It throws NullReferenceException if no
        /// session has started yet, and Application_Error catches that.
        /// </summary>
        public static int GetSessionIndex()
        {
            string sessID;				// Session ID

            if (System.Web.HttpContext.Current == null)
                return -1;

            sessID = System.Web.HttpContext.Current.Session.SessionID;
            for (int nID = 0; nID < m_cCommon.Length; nID++)
            {
                if (m_cCommon[nID] != null && sessID == m_cCommon[nID].GetSessionID())
                    return nID;
            }

            return -1;
        }
		
        protected void Session_End(Object sender, EventArgs e)
		{
			int nID;					// Session Index
            string sessID = Session.SessionID;				// Session ID

			lock (m_lock)
			{
				for (nID = 0; nID < m_cCommon.Length; nID++)
					if (m_cCommon[nID] != null && sessID == m_cCommon[nID].GetSessionID())
						break;
				// The session has no slot, so there is nothing to disconnect.
				if (nID == m_cCommon.Length)
					return;
			}

            // The slot stays this session's until it is cleared, so the disconnect runs unlocked.
            m_cCommon[nID].m_log.LogString(String.Format("Disconnect Session ID: {0}", Session.SessionID));
            m_cCommon[nID].m_gen.EraseTempFiles();
            m_cCommon[nID].m_session.DisConnect(nID);
            // Keeps the log so the message below can still be written after the slot is cleared.
            m_log = m_cCommon[nID].m_log;
            lock (m_lock)
                m_cCommon[nID] = null;
            m_log.LogString("Testar");

		}

		protected void Application_End(Object sender, EventArgs e)
		{
            if (m_log == null)
                return;
            m_log.LogString("Application_End");
            // Reads private HttpRuntime fields by reflection to log the recorded shutdown message
            // and stack. It returns early if the runtime instance comes back null.
            HttpRuntime runtime = (HttpRuntime)typeof(HttpRuntime).InvokeMember(
                "_theRuntime",
                BindingFlags.NonPublic
                 | BindingFlags.Static
                 | BindingFlags.GetField,
                null,
                null,
                null);

            if (runtime == null)
                return;

            string shutDownMessage = (string)runtime.GetType().InvokeMember(
                "_shutDownMessage",
                BindingFlags.NonPublic
                 | BindingFlags.Instance
                 | BindingFlags.GetField,
                null,
                runtime,
                null);

            string shutDownStack = (string)runtime.GetType().InvokeMember(
                "_shutDownStack",
                BindingFlags.NonPublic
                 | BindingFlags.Instance
                 | BindingFlags.GetField,
                null,
                runtime,
                null);
            m_log.LogString(String.Format( "{0} {1}", shutDownMessage , shutDownStack));
		}
			
		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
