/*
 * Builds a dialog page for the session picked by Global.GetSessionIndex(), using that session's
 * object in Global.m_cCommon. Each request either resumes a pending message box from saved
 * controls, or loads the dialog, builds its controls into PlaceHolder1 with Form and sends it the
 * attach event through Exec. Every later event goes through ExecuteEvent, which copies Exec's
 * results back into hidden inputs for the client script: commands, timer, frames, list selection,
 * focus, new dialog, title and script. The postback handlers run after Page_Load, find the clicked
 * control in m_controls and send it a command event. A page-hit counter marks old pages invalid,
 * and once a page is invalid ExecuteEvent drops every message except the attach event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Fenmero.Structs;

namespace QUARARIX
{
	public class MainForm : System.Web.UI.Page
	{
        /// <summary>
        /// Created fresh in each Page_Load; it builds the controls into PlaceHolder1 and applies
        /// the session's window settings to Body1.
        /// </summary>
        private Form m_form;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
        /// <summary>
        /// Descriptors for the current dialog's controls, filled in Page_Load. The handlers below
        /// search it either by control reference or by nCtrlID.
        /// </summary>
        private Fenmero.Structs.FenmeroControl [] m_controls;
		private Fenmero.Structs.FenmeroGrid[]	m_griddesc;
		/// <summary>
		/// One Exec per request. Each event passes through it, and its results (focus, title,
		/// script, list selection, quit state) are read back after every call.
		/// </summary>
		private Exec			        m_exec;
		/// <summary>
		/// Set by CheckPageValidate. The attach event in Page_Load is sent before that check, so
		/// the flag only blocks events sent afterwards through ExecuteEvent: frame commands, timer
		/// and postback handlers.
		/// </summary>
		private bool            m_bPageInvalid;
        protected System.Web.UI.HtmlControls.HtmlInputHidden Alert;
        protected System.Web.UI.HtmlControls.HtmlInputHidden CtrlFocus;
        protected System.Web.UI.HtmlControls.HtmlInputHidden Lostgotfocus;
        protected System.Web.UI.HtmlControls.HtmlInputHidden Frames;
        protected System.Web.UI.HtmlControls.HtmlInputHidden Cmd;
		public System.Web.UI.HtmlControls.HtmlInputHidden dlg;
        protected System.Web.UI.HtmlControls.HtmlInputHidden CmdArgs;
		/// <summary>
		/// Filled through ref parameters by GetSavedControls, GetCurForm or GetControls, and passed
		/// with every event for this request.
		/// </summary>
		private uint		m_dwDlgID;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected System.Web.UI.HtmlControls.HtmlInputHidden Timer;
        protected System.Web.UI.HtmlControls.HtmlInputHidden TimerElapsed;
        protected System.Web.UI.HtmlControls.HtmlInputHidden List;
        protected System.Web.UI.HtmlControls.HtmlInputHidden NewDialog;
        protected System.Web.UI.WebControls.LinkButton StartRecord;
        protected System.Web.UI.WebControls.LinkButton StopRecord;
        protected System.Web.UI.HtmlControls.HtmlInputHidden PageHit;
        protected System.Web.UI.WebControls.Label InvalidPage;
        protected System.Web.UI.HtmlControls.HtmlInputHidden mhp;
		protected System.Web.UI.WebControls.TextBox TextBox1;
        protected System.Web.UI.WebControls.Literal litStyle;
		protected System.Web.UI.HtmlControls.HtmlInputHidden size;
		protected System.Web.UI.HtmlControls.HtmlInputHidden PDAValue;
		protected System.Web.UI.HtmlControls.HtmlInputHidden DlgId;
		protected System.Web.UI.HtmlControls.HtmlControl Body1;
		protected System.Web.UI.WebControls.Literal litJS1;
        protected Literal litJS2;
		/// <summary>
		/// Set from the "br" query parameter in CheckQueryString. When it is non-empty, Page_Load
		/// sends it to the dialog right after the attach event.
		/// </summary>
		private string        m_sBroadCast = "";
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Startup is decided from m_nBootFlag before StartUp is called on the session.
			bool bStartup = false;
			int nSessionIndex = Global.GetSessionIndex();


			// Put user code to initialize the page here
			this.EnableViewState = false;

            // The stylesheet and script includes depend only on the session's device flags, so
            // they are set before the dialog is loaded.
            SetCSS();
            SetJS();

            // Should we load startup dialog or should we load the current dialog
            //  based on the status of the first HIT.
            bStartup = ((Global.m_cCommon[nSessionIndex].m_session.m_nBootFlag == 0));
   			
            // Host the session
			if (!Global.m_cCommon[nSessionIndex].m_session.StartUp())
				Server.Transfer("syserr.aspx");

			// Passed by ref to Load and then overwritten below. It becomes the wp of the attach
			// event: 0 when shown, 1 otherwise.
			bool bShow = false;

			// Host form and Exec classes
            m_form = new Form();
			m_exec = new Exec();

            // Are we doing a msgbox
            if (Global.m_cCommon[nSessionIndex].m_session.m_bDoMsgBox)
            {
                // Message box path: the controls saved when the box was raised are restored
                // instead of reloading the dialog. ContinueMsgBox then resumes the event with the
                // user's answer. No page-hit check, frame command or timer runs on this path.
                m_controls = Global.m_cCommon[nSessionIndex].m_session.GetSavedControls(ref m_dwDlgID, ref m_griddesc);
				m_form.MakeForm(PlaceHolder1, m_dwDlgID, m_controls, m_griddesc);
                m_form.ModifyWindow(Body1, Global.m_cCommon[nSessionIndex].m_session.GetWindow());
                ContinueMsgBox();
            }
            else
            {
                // Clear out any frames
			    Frames.Value = "";

                // Check query string for a prefilled dlg id
			    CheckQueryString(bStartup);

                if (bStartup)
				{
					// On startup any posted dialog name is dropped, so the current form name is
					// read back from the session after Load.
					dlg.Value = String.Empty;
					Global.m_cCommon[nSessionIndex].m_log.LogString("startup");
				}
				else
					Global.m_cCommon[nSessionIndex].m_log.LogString("querystring EJ startup");

				// What size window are we in
				if (size.Value != null)
					Global.m_cCommon[nSessionIndex].m_session.m_sSize = size.Value;

                // Phone devices ignore the posted size and use the session's phone width instead.
                if (Global.m_cCommon[nSessionIndex].m_session.m_bPhoneDevice)
                    Global.m_cCommon[nSessionIndex].m_session.m_sSize = Global.m_cCommon[nSessionIndex].m_session.m_nPhoneWidth.ToString();


                // Load needed dialog
				if ((dlg.Value.Length > 0)||(this.Page.Request.Params["link_click"] == "true"))
					Global.m_cCommon[nSessionIndex].m_session.SetLoadParams(dlg.Value, "", 16384);
                

				// A failed Load transfers to syserr.aspx, and processing of this page stops there.
				if (!Global.m_cCommon[nSessionIndex].m_session.Load(ref bShow))
					Server.Transfer("syserr.aspx");


				// An empty dlg means the client named no dialog. The current form's name and ID
				// are taken from the session, and mhp carries the ID to the client. On non-phone
				// devices bShow becomes true, so the attach event gets wp 0.
				if (dlg.Value.Length == 0)
				{
					dlg.Value = Global.m_cCommon[nSessionIndex].m_session.GetCurForm(ref m_dwDlgID);
					mhp.Value = m_dwDlgID.ToString();
					
					if (!Global.m_cCommon[nSessionIndex].m_session.m_bPhoneDevice)
						bShow = true;
				}
				else
					bShow = false;

				// GetControls sets m_dwDlgID again, together with the control descriptors.
				m_controls = Global.m_cCommon[nSessionIndex].m_session.GetControls(ref m_dwDlgID);
				m_griddesc = Global.m_cCommon[nSessionIndex].m_session.GetGridDesc();

                // Make the form and load it into the placeholder
                m_form.ModifyWindow(Body1, Global.m_cCommon[nSessionIndex].m_session.GetWindow());
				// This path applies window settings before building the form; the message box path
				// builds first.
				m_form.MakeForm(PlaceHolder1, m_dwDlgID, m_controls, m_griddesc);

				// A link click sends a command event for the control named by the "ctrl" parameter
				// in place of the attach event, so no broadcast or phone resize happens on that
				// request.
				if (this.Page.Request.Params["link_click"] == "true")
				{
					int nCtrlID = Convert.ToInt32(this.Page.Request.Params["ctrl"].ToString());
					ExecuteEvent(m_dwDlgID, m_controls, 0x111, nCtrlID, 1);
				}
				else 
				{

					// Execute the attach event
				
					ExecuteEvent(m_dwDlgID, m_controls, 0x110, bShow ? 0 : 1, 0);

                    // Example: a broadcast "a|b" becomes "a\tb". The length returned by
                    // AddControlData becomes the lp of message 0x465.
                    if (m_sBroadCast != "")
                    {
                        m_sBroadCast = m_sBroadCast.Replace('|', '\t');

                        // unmungle
                        int nBufLen = m_exec.AddControlData(m_sBroadCast);

                        ExecuteEvent(m_dwDlgID, m_controls, 0x465, 0, nBufLen);
                    }

                    if (Global.m_cCommon[nSessionIndex].m_session.m_bPhoneDevice)
                    {
                        // Resize the table so that it fits
                        m_form.SetTableWidth(PlaceHolder1, m_controls,
                            Global.m_cCommon[nSessionIndex].m_session.m_nPhoneWidth);
                    }
				}

                // Since IE4 doesn't support the body margin-left etc. attribute
                Body1.Style.Add("margin-left", "0px");
                // Margins are set as inline styles on the body so they apply whatever the
                // stylesheet says.
                Body1.Style.Add("margin-top", "0px");
                Body1.Style.Add("margin-bottom", "0px");
                
				// Put the required onload code in the body tag
				AddBodyOnLoad(Body1);

				// Are we doing an ajax callback for external code
				if (this.Page.Request.Params["ajax"] == "true")
				{
					// Execute code and write out response
					Response.Write(ExecAjax());
					// For an ajax request only ExecAjax's string is sent back. Response.End stops
					// the page, so DlgId, the page-hit check, the PDA, frame and timer steps and
					// normal rendering are all skipped.
					Response.End();
				}

				// output DlgId
				DlgId.Value = m_dwDlgID.ToString();
				// Runs after the attach event, so attach always executes; only the steps below and
				// the postback handlers are affected.
				CheckPageValidate(DlgId.Value, nSessionIndex);

				// Order: PDA data first, then any frame command, then any elapsed timer. Each may
				// update the hidden fields again.
				ExecPDAOptimize();
				ExecFrameCmd();
				ExecTimer();

			}

			// No-cache headers are added on both the message box path and the dialog path, so a
			// reload always reaches the server.
			Response.AddHeader("Pragma", "no-cache"); 
			Response.CacheControl = "no-cache"; 
			Response.Expires=-1;
			Response.Cache.SetCacheability(HttpCacheability.NoCache);
		}

		/// <summary>
		/// Writes a doctype ahead of the page: phones get the mobile XHTML doctype, other small
		/// devices get none, and all others get the HTML 4.01 frameset doctype.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			string	str = writer.InnerWriter.ToString();
			string sDoctype = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Frameset//EN\" \"http://www.w3.org/TR/html4/frameset.dtd\">";
            string sDoctypeMobile = "<!DOCTYPE html PUBLIC \"-//WAPFORUM//DTD XHTML Mobile 1.0//EN\"  \"http://www.wapforum.org/DTD/xhtml-mobile10.dtd\">";

			int nSessionIndex = Global.GetSessionIndex();
			if (Global.m_cCommon[nSessionIndex].m_session.m_bPhoneDevice)
			{
                writer.Write(sDoctypeMobile);
			}
			else if (!(Global.m_cCommon[nSessionIndex].m_session.m_bSmallDevice)) 
                writer.Write(sDoctype);
			
			// The page renders through a new writer over the same inner writer, with an empty tab
			// string, so no indentation is added to the output.
			base.Render (new HtmlTextWriter(writer.InnerWriter, ""));
		}

        /// <summary>
        /// Phones get menuphone.css by default, menuphone2.css when the font size is exactly 100,
        /// and menuphone4.css at 120 or more; a size such as 110 keeps the default. Small devices
        /// get menu4.css under MSIE4 and menu.css otherwise; all others get menupc.css.
        /// </summary>
        private void SetCSS()
        {
            int nSessionIndex = Global.GetSessionIndex();

            if (Global.m_cCommon[nSessionIndex].m_session.m_bPhoneDevice)
            {
                litStyle.Text = "<LINK href=\"css/menuphone.css\" type=\"text/css\" rel=\"stylesheet\">";
                if (Global.m_cCommon[nSessionIndex].m_session.m_nPhoneFontSize == 100) {
                    litStyle.Text = "<LINK href=\"css/menuphone2.css\" type=\"text/css\" rel=\"stylesheet\">";
                }
                if (Global.m_cCommon[nSessionIndex].m_session.m_nPhoneFontSize >= 120) {
                    litStyle.Text = "<LINK href=\"css/menuphone4.css\" type=\"text/css\" rel=\"stylesheet\">";
                }
            }
            else if (Global.m_cCommon[nSessionIndex].m_session.m_bSmallDevice)
            {
                if (Global.m_cCommon[nSessionIndex].m_session.m_bMSIE4)
                    litStyle.Text = "<LINK href=\"css/menu4.css\" type=\"text/css\" rel=\"stylesheet\">";
                else
                    litStyle.Text = "<LINK href=\"css/menu.css\" type=\"text/css\" rel=\"stylesheet\">";
            }
            else
            {
                litStyle.Text = "<LINK href=\"css/menupc.css\" type=\"text/css\" rel=\"stylesheet\">";
            }
        }

        /// <summary>
        /// Both literals are cleared first. Phones get only JScriptPhone.js; other devices get
        /// JScript1.js, plus DatePick.js only when they are not small devices.
        /// </summary>
        private void SetJS()
        {
            int nSessionIndex = Global.GetSessionIndex();
            // Include JScript
            this.litJS1.Text = "";
            this.litJS2.Text = "";
            if (Global.m_cCommon[nSessionIndex].m_session.m_bPhoneDevice)
            {
                this.litJS1.Text = "<script src='JScriptPhone.js'></script>";
            }
            else
            {   
                this.litJS1.Text = "<script src='JScript1.js'></script>";
                if (!Global.m_cCommon[nSessionIndex].m_session.m_bSmallDevice)
                    this.litJS2.Text = "<script src='DatePick.js'></script>";

            }            
        }

		/// <summary>
		/// PDAValue holds "dlgid,notify,data" and is split at its first two commas, so the data may
		/// itself contain commas. Example: "12,3,a,b" gives dialog 12, notify code 3 and data
		/// "a,b". Message 0x46D goes straight to m_exec, skipping ExecuteEvent, its page-invalid
		/// check and its hidden-field updates.
		/// </summary>
		private void ExecPDAOptimize()
		{
			int nIndex;
			string sDlgCtrlID, sNotifyCode, sRetData;
			string sFrameCtrl = "";
        
			if (PDAValue.Value.Length == 0)
				return;

			if ((nIndex = PDAValue.Value.IndexOf(',')) != -1)
			{
				sDlgCtrlID = PDAValue.Value.Substring(0, nIndex);
				sRetData = PDAValue.Value.Substring(nIndex + 1);

				if ((nIndex = sRetData.IndexOf(',')) != -1)
				{
					sNotifyCode = sRetData.Substring(0, nIndex);

					sRetData = sRetData.Substring(nIndex + 1);

					if (sRetData.Length > 0)
					{
						m_exec.AddControlData(sRetData);
						m_exec.ExecuteEvent(UInt32.Parse(sDlgCtrlID), null, 0x46D, Int32.Parse(sNotifyCode), 0, 0);
		
                        sFrameCtrl = m_exec.MakeFrameCtrlData(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_c.m_btResult);
					}
				}
			}

			// Frame data built from the session's result is written back. Empty, malformed or
			// data-less input leaves the field cleared.
			PDAValue.Value = sFrameCtrl;
		}

		// Execute any ajax code
		private string ExecAjax()
		{
			int nIndex;
			string sDlgCtrlID, sNotifyCode, sRetData;
			string sFrameCtrl = "";
			
			// Same "dlgid,notify,data" format as ExecPDAOptimize, read from the ajaxdata request
			// parameter. The result becomes the whole response body.
			if (String.IsNullOrEmpty(this.Page.Request.Params["ajaxdata"]))
				return "";

			string sParams = this.Page.Request.Params["ajaxdata"];

			if ((nIndex = sParams.IndexOf(',')) != -1)
			{
				sDlgCtrlID = sParams.Substring(0, nIndex);
				sRetData = sParams.Substring(nIndex + 1);

				if ((nIndex = sRetData.IndexOf(',')) != -1)
				{
					sNotifyCode = sRetData.Substring(0, nIndex);

					sRetData = sRetData.Substring(nIndex + 1);

					if (sRetData.Length > 0)
					{
						m_exec.AddControlData(sRetData);
						m_exec.ExecuteEvent(UInt32.Parse(sDlgCtrlID), null, 0x46D, Int32.Parse(sNotifyCode), 0, 0);

                        sFrameCtrl = m_exec.MakeFrameCtrlData(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_c.m_btResult);
					}
				}
			}

			return sFrameCtrl;
		}

		// Execute the frame cmd
		private bool ExecFrameCmd()
		{
			string sPage;
			bool bResult = false;

			// Check if we received a frame id from client
			if (CmdArgs.Value.Length == 0)
				return false;

			// CmdArgs is a one-letter kind followed by a number. Example: "F3" sends 0x46C with lp
			// 3. Any other letter is ignored, and CmdArgs is cleared either way.
			sPage = CmdArgs.Value.Substring(1);

			if (CmdArgs.Value.Substring(0, 1) == "F")
			{
				ExecuteEvent(m_dwDlgID, m_controls, 0x46C, 0, Int32.Parse(sPage));
				
				bResult = true;
			}			

			CmdArgs.Value = "";

			return bResult;
		}


		// Execute the timeout event if required
		private void ExecTimer()
		{
			if (TimerElapsed.Value.Length == 0)
				return;
	
			// Reset timer value
			TimerElapsed.Value = "";
			// TimerElapsed is cleared before the event, so the same elapsed timer is not sent
			// twice.
			ExecuteEvent(m_dwDlgID, m_controls, 0x113, 0, 0);
		}

		// Add a frame instruction
		private void AddFrame(string sCmd)
		{
			// Instructions are joined with "|": "a" then "b" gives "a|b". Frames is cleared at the
			// start of the dialog path, so entries pile up across all events of one request.
			if (Frames.Value.Length != 0)
				Frames.Value += "|";

			Frames.Value += sCmd;
		}

		// Check the query string for a dialog id
		private void CheckQueryString(bool bStartup)
		{
			// The query parameters are read once; all of them may be null when absent.
			string sDlg = (string)this.Page.Request.Params["dlg"];
			string sSize = (string)this.Page.Request.Params["size"];
			string sAjax = (string)this.Page.Request.Params["ajax"];
			string sPhone = (string)this.Page.Request.Params["phone"];
			string sBr = (string)this.Page.Request.Params["br"];

			int nSessionIndex = Global.GetSessionIndex();

			// Size suggestion
			if ((sSize != null)&&(size.Value.Length == 0))
				size.Value = sSize;

			// "dlg=new" clears the dialog name. With ajax=true the trimmed query name is posted as
			// dlg instead.
			if ((sDlg != null)&&(sDlg.Length != 0))
			{
				if (sDlg == "new")
					dlg.Value = "";

				if ((sAjax != "")&&(sAjax == "true"))
				{
					dlg.Value = sDlg.Trim().ToString();
				}
			}

			// See if we need to load the dialog named in the query string

			if ((!bStartup)&&(!Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)||(!bStartup)&&(sPhone == "true"))
			{
				if (sDlg != null && sDlg != "new")
				{
					int nFlags = 0;
					if (sBr != null)
					{
						nFlags = 4096;
						
						m_sBroadCast = sBr;
					}

					Global.m_cCommon[nSessionIndex].m_session.SetLoadParams(sDlg, "", nFlags);
				}

			}


			// Check for phone startup
			if ((bStartup)&&(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice))
			{
				string sLogin = "";
				string sPasswd = "";
				string sStart = "";

				if (this.Page.Request.Params["LOGIN"] != null)
					sLogin = this.Page.Request.Params["LOGIN"];

				if (this.Page.Request.Params["PASSWD"] != null)
					sPasswd = this.Page.Request.Params["PASSWD"];

				if (this.Page.Request.Params["START"] != null)
					sStart = this.Page.Request.Params["START"];

				if (this.Page.Request.Params["phonewidth"] != null)
				{
					Global.m_cCommon[Global.GetSessionIndex()].m_session.m_nPhoneWidth = Int32.Parse(this.Page.Request.Params["phonewidth"]);

					Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bDontChangePhoneWidth = true;
				}

				Global.m_cCommon[nSessionIndex].m_session.SetLoadParams("htlogin.d", sLogin + " " + sPasswd + " " + sStart, 0);
				
			}

            // Check for debug field - Enable debug
			string sDebug = (string)this.Page.Request.Params["debug"];

            // debug=1 or debug=yes shows the recording buttons handled by StartRecord_Click and
            // StopRecord_Click.
            if (sDebug != null) {
            	if ((sDebug == "1")||(sDebug == "yes"))
				{
					StartRecord.Visible = true;
					StopRecord.Visible = true; 
				}
            }
		}
	

		// Add Application frames
		private void AddAppFrames()
		{
			AddFrame(Global.m_cCommon[Global.GetSessionIndex()].m_session.GetFrames());
		}

		// Add Application timers
		private void AddAppTimer()
		{
			// A positive timer value goes to the client as "S,n" (for example 500 gives "S,500")
			// and is reset to 0 in the session, so it is sent once. A negative value clears Timer,
			// and zero leaves the posted value.
			if (Global.m_cCommon[Global.GetSessionIndex()].m_session.GetTimerVal() > 0)
			{
				Timer.Value = String.Format("S,{0}", Global.m_cCommon[Global.GetSessionIndex()].m_session.GetTimerVal().ToString());
				Global.m_cCommon[Global.GetSessionIndex()].m_session.SetTimerVal(0);
			}

			if (Global.m_cCommon[Global.GetSessionIndex()].m_session.GetTimerVal() < 0)
				Timer.Value = "";
		}

		// Add App special commands
		private void AddAppCmd()
		{
			// Cmd is overwritten on each event. ExecuteEvent may then append QUIT.
			Cmd.Value = Global.m_cCommon[Global.GetSessionIndex()].m_session.GetCmd();
		}

		/// <summary>
		/// Only the low four bits of the message flags select the box type. Example: flags 0x24
		/// mask to 4, which is MB_YESNO.
		/// </summary>
		private const int MB_TYPEMASK = 0x0F;
		private const int MB_OK = 0;
		private const int MB_OKCANCEL = 1;
		private const int MB_YESNOCANCEL = 3;
		private const int MB_YESNO = 4;
		private const int MB_RETRYCANCEL = 5;
		private const int MB_CANCELTRYCONTINUE = 6;

		private const int IDOK = 1;
		private const int IDCANCEL = 2;
		private const int IDRETRY = 4;
		private const int IDYES = 6;
		private const int IDNO = 7;

		/// <summary>
		/// Alert "1" means the positive button was chosen. Yes/No types give IDYES or IDNO, with no
		/// cancel reply even for MB_YESNOCANCEL. Retry/Cancel gives IDRETRY or IDCANCEL, OK/Cancel
		/// gives IDOK or IDCANCEL, and MB_OK always gives IDOK. Any other type, such as 2 or
		/// MB_CANCELTRYCONTINUE, yields 0.
		/// </summary>
		private int GetReplyCode()
		{
			int nResult = 0;

            int dwFlags = Global.m_cCommon[Global.GetSessionIndex()].m_session.m_msg.dwFlags & MB_TYPEMASK;

            if ((dwFlags == MB_YESNOCANCEL)||(dwFlags == MB_YESNO))
			{
				if (Alert.Value == "1")
					nResult = IDYES;
				else
					nResult = IDNO;
			}

            if (dwFlags == MB_RETRYCANCEL)
			{
				if (Alert.Value == "1")
					nResult = IDRETRY;
				else
					nResult= IDCANCEL;
			}
    
            if (dwFlags == MB_OKCANCEL)
			{
				if (Alert.Value == "1")
					nResult = IDOK;
				else
					nResult = IDCANCEL;
			}

            if (dwFlags == MB_OK)
				nResult = IDOK;

			return nResult;
		}

		// Set the msgbox text
		private void SetMsg()
		{
            int dwFlags = Global.m_cCommon[Global.GetSessionIndex()].m_session.m_msg.dwFlags & MB_TYPEMASK;

            // Types 1 to 5 ask a question, so the text is prefixed with "?". MB_OK, 6 and higher
            // get "!". Example: an MB_OK box with text "Done" gives "!Done".
            if ((dwFlags > MB_OK)&&(dwFlags < MB_CANCELTRYCONTINUE))
                Alert.Value = "?" + Global.m_cCommon[Global.GetSessionIndex()].m_session.m_msg.sMsg;
            else
                Alert.Value = "!" + Global.m_cCommon[Global.GetSessionIndex()].m_session.m_msg.sMsg;
		}

        // Continue MsgBox processing
        private void ContinueMsgBox()
        {
            // The reply is read before Alert is cleared. m_bDoMsgBox is reset before
            // ContinueEvent, so a new box raised during the continuation shows as the flag turning
            // true again. That new box is then saved and its text set, like in ExecuteEvent.
            int nMessageData = GetReplyCode();
            Alert.Value = "";
            Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bDoMsgBox = false;

            // This goes straight to Exec, not through ExecuteEvent, so Cmd, timer, frames, list
            // selection and title are not updated on this path.
            m_exec.ContinueEvent(m_dwDlgID, m_controls, nMessageData);

            if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bDoMsgBox)
            {
                Global.m_cCommon[Global.GetSessionIndex()].m_session.SaveControls(m_dwDlgID, m_controls, m_griddesc);
                SetMsg();
            }
            CtrlFocus.Value = m_exec.GetFocus();
        }
		private void AddBodyOnLoad(HtmlControl theBody)
		{
			// InitialCheck is only added when Exec supplies body onload code. It receives the
			// session timeout and "pda" for small devices or "pc" otherwise; onresize is added in
			// every case.
			if (m_exec.GetBodyOnload() != "")
			{
				int nSessionIndex = Global.GetSessionIndex();

				string sType = "pc";
				
				if (Global.m_cCommon[nSessionIndex].m_session.m_bSmallDevice)
					sType = "pda";

				theBody.Attributes.Add("onload", "InitialCheck('" + Global.m_cCommon[nSessionIndex].m_session.GetSessionTimeOut() + "','" + sType + "');" + m_exec.GetBodyOnload());
			}

			theBody.Attributes.Add("onresize", "Resize();");
		}

		// Execute the wanted event in exec.cs
		private bool ExecuteEvent(uint dwDlgID, FenmeroControl [] controls, int iMsg, int wp, int lp)
		{
			// Synchronize the list box selection
			if (m_bPageInvalid && (iMsg != 0x110)) 
				return false;

			// The client's posted list selection is applied to the controls before the event, so
			// handlers see what the user selected.
			m_exec.SetListControlSel(controls, List.Value);

			// Execute the message to see if it was handled
			bool bHandled = m_exec.ExecuteEvent(dwDlgID, controls, iMsg, wp, lp, 0);

			// Synchronize the list box selection again after a page attach
			if ((iMsg == 0x110)&&(wp == 1))
				m_exec.SetListControlSel(controls, List.Value);

			// Add Application commands
			AddAppCmd();
			// When Exec reports quit, QUIT is appended to Cmd after any application command ("X"
			// becomes "X|QUIT"), and no other field is updated.
			if (m_exec.CodeQuit())
			{
				if (Cmd.Value.Length > 0)
					Cmd.Value += "|";

				Cmd.Value += "QUIT";
			}
			else
			{
				// Add Application Timer
				AddAppTimer();

				// Add Application Frames
				AddAppFrames();
			

				// Set the list select info
				List.Value = m_exec.GetListControlSel();

                // See if this was a msgbox message
                if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bDoMsgBox)
                {
                    // Controls are saved so the next request takes the message box path and
                    // rebuilds this form.
                    Global.m_cCommon[Global.GetSessionIndex()].m_session.SaveControls(m_dwDlgID, m_controls, m_griddesc);

                    // Generate the msg text for the client
                    SetMsg();
                }
                else
                {
                    // Check for needing to set the focus to a specific control
				    CtrlFocus.Value = m_exec.GetFocus();

                    // Did we say we want another form
                    if (m_exec.GetNewDlg() != null)
                    {						
						// NewDialog is only set when no message box is pending and Exec names a
						// new dialog.
						NewDialog.Value = m_exec.GetSpecs();
						
         			}
                }

				// Execute any required javascript
				this.Page.ClientScript.RegisterStartupScript(this.GetType(), "Title" + m_exec.GetTitle(), "<script>window.top.document.title = '" + m_exec.GetTitle() + "';</script>");

				if (m_exec.GetJScript() != "")
					this.Page.ClientScript.RegisterStartupScript(this.GetType(), "Application" + m_exec.GetJScript(), m_exec.GetJScript());
			}

			return bHandled;
		}
		


		/// <summary>
		/// An empty PageHit (first view) is always accepted. Otherwise the posted value must equal
		/// the session's counter for this dialog. On a mismatch the warning label shows, the flag
		/// is set, and neither the counter nor PageHit changes. On a match the value from
		/// IncPageHit is written back, so a copy of the page holding the old value is rejected next
		/// time.
		/// </summary>
		private void CheckPageValidate(string sDlg, int nSessionIndex)
		{
			uint dlgid = (uint)Int32.Parse(sDlg);

			// Test if page is not valid anymore
			InvalidPage.Visible = false;
			if (this.PageHit.Value != "")
			{
				if (this.PageHit.Value != Global.m_cCommon[nSessionIndex].m_session.GetPageHit(dlgid).ToString())
				{
					// Invalid page
					InvalidPage.Visible = true;

					m_bPageInvalid = true;
					return;
				}
			}

			m_bPageInvalid = false;
			this.PageHit.Value = Global.m_cCommon[nSessionIndex].m_session.IncPageHit(dlgid).ToString();
		}

        public void ButtonX_Click(object sender, System.EventArgs e)
        {
            // Finds the descriptor whose control raised the event and sends a command event with
            // that control's ID and lp 1. If no descriptor matches, nothing is sent.
            for (int nIndex = 0; nIndex < m_controls.Length; nIndex++)
            {
                if (m_controls[nIndex].control == sender)
                {
                    ExecuteEvent(m_dwDlgID, m_controls, 0x111, m_controls[nIndex].nCtrlID, 1);
                    return;
                }
            }
        }

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent wires Page_Load and the recording handlers before the base
			// initialisation runs.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.StartRecord.Click += new System.EventHandler(this.StartRecord_Click);
			this.StopRecord.Click += new System.EventHandler(this.StopRecord_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		
		/// <summary>
		/// Same lookup and command event as ButtonX_Click, for image buttons.
		/// </summary>
		public void ImageButton1_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{          
            for (int nIndex = 0; nIndex < m_controls.Length; nIndex++)
            {
                if (m_controls[nIndex].control == sender)
                {
                    ExecuteEvent(m_dwDlgID, m_controls, 0x111, m_controls[nIndex].nCtrlID, 1);
                    return;
                }
            }
		}


		/// <summary>
		/// The button ID must contain a comma; otherwise the click is ignored. The control ID and
		/// the tab to select are the first and second parts given by Form.SplitText. The tab is
		/// selected before message 0 is sent.
		/// </summary>
		public void Tab_Click(object sender, System.EventArgs e)
		{
			int nCtrlID, nSel;
			int nIndex;

			LinkButton theBtn = (LinkButton)sender;

			if ((nIndex = theBtn.ID.IndexOf(',')) == -1)
				return;

			nCtrlID = Int32.Parse(QUARARIX.Form.SplitText(theBtn.ID, 1, 2));
			nSel = Int32.Parse(QUARARIX.Form.SplitText(theBtn.ID, 2, 2));

			for (int i = 0; i < m_controls.Length; i++)
			{
				if (m_controls[i].nCtrlID == nCtrlID)
				{
					TabControl pTab = (TabControl)m_controls[i].control;
					pTab.SetCurSel(nSel);
					ExecuteEvent(m_dwDlgID, m_controls, 0, nCtrlID, 0);
					return;
				}
			}
		}


        /// <summary>
        /// Controls with bit 0x100 set in dwFlags1 get their state reset to -1 before the command
        /// event is sent.
        /// </summary>
        private void PictureClick(int nCtrlID)
		{
			for (int i = 0; i < m_controls.Length; i++)
			{
				if (m_controls[i].nCtrlID == nCtrlID)
				{
					if ((m_controls[i].dwFlags1 & 0x100) == 0x100)
					{
						PictureControl pPict = (PictureControl)m_controls[i].control;
						pPict.SetCurState(-1);
					}

					ExecuteEvent(m_dwDlgID, m_controls, 0x111, m_controls[i].nCtrlID, 1);
					return;
				}
			}
		}


		// Go to user selection
		public void PictureImageControl_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			ImageButton theBtn = (ImageButton)sender;
			
			// The control ID is the button ID after its first character.
			PictureClick(Int32.Parse(theBtn.ID.Substring(1)));
		}

		// Go to user selection
		public void PictureControl_Click(object sender, System.EventArgs e)
		{
			LinkButton theBtn = (LinkButton)sender;

            String sTemp = theBtn.ID;

            // Leading non-digit characters are stripped. Example: "ab12" gives 12.
            while (!Char.IsDigit(sTemp[0]))
                sTemp = sTemp.Substring(1);

			PictureClick(Int32.Parse(sTemp));
		}



		// Go to user selection
		public void ListControl_Click(object sender, System.EventArgs e)
		{
			LinkButton theBtn = (LinkButton)sender;

			int i;
			int theID, nSel;
			int nIndex;
            int nPage;

            

			// The ID is one prefix character, then the control ID up to the first underscore, then
			// a page value, optionally followed by "_sel". Example: "C7_2" gives control 7 and
			// page value 2. An ID with no underscore is ignored.
			if ((nIndex = theBtn.ID.IndexOf('_')) != -1)
			{	
				theID = Int32.Parse(theBtn.ID.Substring(1, nIndex-1));

                String sVal = theBtn.ID.Substring(nIndex+1);

                if ((nIndex = sVal.IndexOf('_')) >= 0)
                {
                    nSel = Int32.Parse(sVal.Substring(nIndex + 1));
                    nPage = Int32.Parse(sVal.Substring(0, nIndex));
                }
                else
                {
                    nPage = Int32.Parse(sVal);
                }

				// Find the ctrl in the list
				for (i = 0; i < m_controls.Length; i++)
				{
					if (m_controls[i].nCtrlID == theID)
						break;
				}

				if (i == m_controls.Length)
					return;


                if (!Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
                {
				    // On non-phone devices, prefixes P, F and N take the page from the button's
				    // text, while X and Y keep the page from the ID. Message 0 is sent before the
				    // list moves to that page.
				    if ((theBtn.ID.Substring(0, 1) == "P") ||(theBtn.ID.Substring(0, 1) == "F")||(theBtn.ID.Substring(0, 1) == "N") || (theBtn.ID.Substring(0, 1) == "X") || (theBtn.ID.Substring(0, 1) == "Y"))
                    {
                        // Did we click the label?
                        if ((theBtn.ID.Substring(0, 1) != "X") && (theBtn.ID.Substring(0, 1) != "Y"))
					        nPage = Int32.Parse(theBtn.Text);

					
				        // Allow user to change event
				        ExecuteEvent(m_dwDlgID, m_controls, 0, 0, 0);

				        // Directly go the correct page
				        ((ListControl)m_controls[i].control).SetPage(nPage);
                    }
                }


				if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
				{
					// Prefix C is a row selection: the page value is used as the selection index.
					// The command packs the control ID with the code from WantEvent, and lp
					// carries the control ID.
					if (theBtn.ID.Substring(0, 1) == "C")
					{
						ushort wParam = ((ListControlMob)m_controls[i].control).WantEvent();

						((ListControlMob)m_controls[i].control).SetCurSelInternal(nPage);
					
						ExecuteEvent(m_dwDlgID, m_controls, 0x111, 
							Fenmero.MemOp.PackStruct.MAKELONG((ushort)m_controls[i].nCtrlID, wParam), m_controls[i].nCtrlID);
					}
				}
				else
				{
					// Same as the phone case above, but for ListControl in place of
					// ListControlMob.
					if (theBtn.ID.Substring(0, 1) == "C")
					{
						ushort wParam = ((ListControl)m_controls[i].control).WantEvent();

						((ListControl)m_controls[i].control).SetCurSelInternal(nPage);

						ExecuteEvent(m_dwDlgID, m_controls, 0x111, 
							Fenmero.MemOp.PackStruct.MAKELONG((ushort)m_controls[i].nCtrlID, wParam), m_controls[i].nCtrlID);
					}
				}
			}
		}

		public void ListControlImage_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			ImageButton theBtn = (ImageButton)sender;

			int i;
			int theID, nPage;
			int nIndex;

			// The ID is a prefix character, then the control ID, an underscore and the page
			// number. Example: "X4_3" moves control 4 to page 3 after message 0 is sent.
			if ((nIndex = theBtn.ID.IndexOf('_')) != -1)
			{	
				theID = Int32.Parse(theBtn.ID.Substring(1, nIndex-1));
				nPage = Int32.Parse(theBtn.ID.Substring(nIndex + 1));

				for (i = 0; i < m_controls.Length; i++)
				{
					if (m_controls[i].nCtrlID == theID)
						break;
				}

				if (i == m_controls.Length)
					return;

				// Allow user to change event
				ExecuteEvent(m_dwDlgID, m_controls, 0, 0, 0);

				// Directly go the correct page
				((ListControl)m_controls[i].control).SetPage(nPage);

			}
		}

		/// <summary>
		/// Same lookup and command event as ButtonX_Click, for check boxes.
		/// </summary>
		public void CheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
            for (int nIndex = 0; nIndex < m_controls.Length; nIndex++)
            {
                if (m_controls[nIndex].control == sender)
                {
                    ExecuteEvent(m_dwDlgID, m_controls, 0x111, m_controls[nIndex].nCtrlID, 1);
                    return;
                }
            }
		}


		/// <summary>
		/// Sends a command that packs the control ID with code 1, with the control ID again as lp.
		/// </summary>
		public void List_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			for (int i = 0; i < m_controls.Length; i++)
			{
				if (m_controls[i].control == sender)
				{
					ExecuteEvent(m_dwDlgID, m_controls, 0x111, 
						Fenmero.MemOp.PackStruct.MAKELONG((ushort)m_controls[i].nCtrlID, 1), 
						m_controls[i].nCtrlID);

					return;
				}
			}
		}

		public void SelectList_click(object sender, System.EventArgs e)
		{
			LinkButton theBtn = (LinkButton)sender;

			int theID;
			int nSel;
			int nIndex;

			// Here the ID has no prefix character: "9_3" selects entry 3 of control 9, then sends
			// a command that packs the ID with code 2.
			if ((nIndex = theBtn.ID.IndexOf('_')) != -1)
			{	
				theID = Int32.Parse(theBtn.ID.Substring(0, nIndex));
				nSel = Int32.Parse(theBtn.ID.Substring(nIndex + 1));

				for (int i = 0; i < m_controls.Length; i++)
				{
                    if (m_controls[i].nCtrlID == theID)
                    {
                        ((SelectList)m_controls[i].control).SetCurSel(nSel);

						ExecuteEvent(m_dwDlgID, m_controls, 0x111, 
							Fenmero.MemOp.PackStruct.MAKELONG((ushort)m_controls[i].nCtrlID, 2), m_controls[i].nCtrlID);

                        return;
                    }
				}
			}
		}

		// User has left an edit window - Check for change
		public void TextChanged(object sender, System.EventArgs e)
		{
			// Sends a command that packs the control ID with code 30, with the control ID as lp.
			for (int i = 0; i < m_controls.Length; i++)
			{
				if (m_controls[i].control == sender)
				{				
					ExecuteEvent(m_dwDlgID, m_controls, 0x111, 
					    Fenmero.MemOp.PackStruct.MAKELONG((ushort)m_controls[i].nCtrlID, 30), m_controls[i].nCtrlID);
					return;
				}
			}
		}
		// Stop recording
		private void StopRecord_Click(object sender, System.EventArgs e)
		{
			// A separate Exec is used and the dialog ID is taken from the session. Message 0x467
			// with wp 0 goes straight to it, so no hidden fields are updated.
			Exec exec = new Exec();
			uint dwDlgID = 0;

			Global.m_cCommon[Global.GetSessionIndex()].m_session.GetControls(ref dwDlgID);
			exec.ExecuteEvent(dwDlgID, null, 0x467, 0, 0, 0);

		}

		// Start recording
		private void StartRecord_Click(object sender, System.EventArgs e)
		{
			// Same as StopRecord_Click, but wp 1 starts recording.
			Exec exec = new Exec();
			uint dwDlgID = 0;

			Global.m_cCommon[Global.GetSessionIndex()].m_session.GetControls(ref dwDlgID);
			exec.ExecuteEvent(dwDlgID, null, 0x467, 1, 0, 0);
		}
	}
}
