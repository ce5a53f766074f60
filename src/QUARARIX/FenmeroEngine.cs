/*
 * Keeps the per-session state of a web front end that talks to a Fenmero.Connect.Connect backend.
 * StartUp boots the connection with the address, port and arguments stored by SetStartupParams or
 * ReStart. SetLoadParams and Load then load a form, and the Get methods read the resulting
 * controls, grid, window, colours and fonts off the connection. Frame layouts and frame commands
 * are collected as "|"-joined strings that GetFrames and GetCmd hand out once. Page-view counts
 * and list-control pages are kept per dialog id in arrays that grow one entry at a time.
 */
using System;
using Fenmero.Structs;
using System.Web;
using System.Web.SessionState;

/// <summary>
/// Holds a control id, a page number and a dialog id together, all zero after construction.
/// </summary>
internal class ListID
{
    public int nCtrlID;
    public int nPage;
    public UInt32 dwDlgID;
    public ListID()
    {
        nCtrlID = 0;
        nPage = 0;
        dwDlgID = 0;
    }
}

/// <summary>
/// One dialog id with its page-view count; this is the element type of the array that IncPageHit
/// grows.
/// </summary>
internal class PageHit
{
    public int nHit;
    public UInt32 dwDlgID;
    public PageHit()
    {
        nHit = 0;
        dwDlgID = 0;
    }
}


namespace QUARARIX
{
    /// <summary>
    /// Summary description for FenmeroSession.
    /// </summary>
    /// 
    public class FenmeroSession
    {
        /// <summary>
        /// Values of m_nBootFlag: StartUp moves it from BOOT_NOTINIT to BOOT_SUCCEED or BOOT_FAIL,
        /// and ReStart sets it back to BOOT_NOTINIT.
        /// </summary>
        public const int BOOT_SUCCEED = 1;
        public const int BOOT_FAIL = -1;
        public const int BOOT_NOTINIT = 0;

        public Fenmero.Connect.Connect m_c;
        public MsgBoxDesc m_msg;

        public bool m_bDoMsgBox;
        public bool m_bPhoneDevice;
        public bool m_bSmallDevice;
        public bool m_bMSIE4;
        public bool m_bDontChangePhoneWidth;
        public int m_nPhoneFontSize;
        public bool m_bIphone;
        public bool m_bLogout;

        private String m_sInetAddr;
        private int m_nPort;

        private String m_sCurForm;
        private String m_sPrevForm;
        private String m_sCurArgs;
        private int m_nCurFlags;
        public int m_nBootFlag;
        /// <summary>
        /// Snapshot stored by SaveControls and returned as-is by GetSavedControls; these stay null
        /// until SaveControls runs.
        /// </summary>
        UInt32 m_dwDlgIDSaved;
        FenmeroControl[] m_controlsSaved;
        FenmeroGrid[] m_gridsaved;

        /// <summary>
        /// Pending frame layout and frame commands; AddFrame and AddFrameCmd append to them, and
        /// GetFrames and GetCmd return and empty them.
        /// </summary>
        private String m_sSetFrame;
        private String m_sFrameCmd;
        private int m_nElapse;
        private String m_sErrorStr;

        private String m_sSessionID;
        public int m_nPageHit;

        private int m_nServicePort;
        private String m_sBootParams;
        private String m_sBootDlg;
        private bool m_bRestarted;

        /// <summary>
        /// Parallel arrays in which index x of each describes one list control's page (dialog id,
        /// control id, page); they stay null until the first SetListControlPage call.
        /// </summary>
        private UInt32[] m_dwDlgID;
        private int[] m_nCtrlID;
        private int[] m_nPage;
        private PageHit[] m_ph;

        /// <summary>
        /// Needs a live HttpContext, because GetDeviceType reads the request's user agent; the boot
        /// flag starts at BOOT_NOTINIT so that the first StartUp boots.
        /// </summary>
        public FenmeroSession()
        {
            m_ph = new PageHit[0];
            m_c = new Fenmero.Connect.Connect();
            m_nBootFlag = BOOT_NOTINIT;
            m_nCurFlags = 0;

            m_sSetFrame = m_sFrameCmd = "";
            m_nElapse = 0;
            m_sErrorStr = "";
            m_sSize = "";

            m_bMSIE4 = false;
            m_bSmallDevice = false;
            m_bRestarted = false;
            GetDeviceType();
        }

        private void GetDeviceType()
        {
            String userAgent = HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"];
            if (userAgent == null)
            {
                userAgent = "?";
            }

            // Case-insensitive substring match: a user agent containing any of these marks a small
            // device, and "msie 4" is checked only in that case.
            String[] typesSmallDevices = { "windows ce","palm","avantgo" };
            int i;

            string sLow = userAgent.ToLower();
            for (i = 0; i < typesSmallDevices.Length; i++)
            {
                if (sLow.IndexOf(typesSmallDevices[i]) != -1)
                {
                   m_bSmallDevice = true;
                   if (sLow.IndexOf("msie 4") != -1)
                   {
                       m_bMSIE4 = true;
                   }
                }
            }
            // The out parameter always overwrites m_nPhoneWidth, so its 210 initializer does not
            // survive construction; a result of 0 becomes 240.
            Generic.MatchPhoneDevice(userAgent, out m_nPhoneWidth);
            if (m_nPhoneWidth == 0)
            {
                m_nPhoneWidth = 240;  // Default phone width
            }
            if (sLow.IndexOf("iphone") != -1)
            {
                m_bIphone = true;
            }
        }
        ///
        /// <summary>
        /// Get HttpSession Time Out, Max Time HttpSession is alive
        /// </summary>
        /// <returns>HttpSession Time Out</returns>
        public int GetSessionTimeOut()
        {
           // Session.Timeout is in minutes, so a timeout of 20 gives 1200 seconds.
           return HttpContext.Current.Session.Timeout * 60;
        }


        public String GetCurForm(ref UInt32 dlgID)
        {
            // The dialog id comes from the connection's current state, not from the saved
            // snapshot.
            dlgID = m_c.m_dwDlgID;
            return m_sCurForm;
        }

        public String GetBootDlg()
        {
            return m_sBootDlg;
        }
        // Page view count per dialog id
        public int IncPageHit(UInt32 mhp)
        {
            // Linear search by dialog id. An unseen id grows the array by one, copying the
            // existing entries, and starts counting at 1, so calls with 7, 7, 9 return 1, 2, 1.
            int x;
            for (x = 0; x < m_ph.Length; x++)
            {
                if (m_ph[x].dwDlgID == mhp)
                {
                    return ++m_ph[x].nHit;
                }
            }
            PageHit[] ph = new PageHit[m_ph.Length + 1];
            for (x = 0; x < m_ph.Length; x++)
            {
                ph[x] = m_ph[x];
            }
            ph[x] = new PageHit();
            ph[x].dwDlgID = mhp;
            ph[x].nHit++;
            m_ph = ph;
            return ph[x].nHit;
        }
        // Page view count per dialog id
        public int GetPageHit(UInt32 mhp)
        {
            for (int x = 0; x < m_ph.Length; x++)
            {
                if (m_ph[x].dwDlgID == mhp)
                {
                    return m_ph[x].nHit;
                }
            }
            // An id never passed to IncPageHit counts as 0.
            return 0;
        }
        public void SetStartupParams(String sInetAddr, int nPort, String sDlg, String sArgs, bool bPhone)
        {
            m_sCurForm = sDlg;
            m_sBootParams = m_sCurArgs = sArgs;
            // m_nServicePort keeps the configured port, while StartUp may replace m_nPort with the
            // value returned by Boot.
            m_nServicePort = m_nPort = nPort;
            m_sInetAddr = sInetAddr;
            m_bPhoneDevice = bPhone;
        }
        public bool StartUp()
        {
            // Boot runs only while the flag is BOOT_NOTINIT. After a success or a failure, later
            // calls skip Boot and report the stored result until ReStart resets the flag.
            if (m_nBootFlag == BOOT_NOTINIT)
            {
                int nb;
                String userAgent = HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"];
                if (userAgent == null)
                {
                    userAgent = "?";
                }
                // The stored id has the user agent appended in parentheses, and this is the value
                // SessionID returns.
                m_sSessionID = HttpContext.Current.Session.SessionID + "("+userAgent.ToString()+")";
                Global.m_cCommon[Global.GetSessionIndex()].m_log.LogString("STARTAR NY WTSE " + HttpContext.Current.Session.SessionID);
                if ((nb = m_c.Boot(m_sInetAddr, m_nPort, true, m_sCurArgs)) == BOOT_FAIL)
                {
                    m_nBootFlag = BOOT_FAIL;
                    return false;
                }
                m_nBootFlag = BOOT_SUCCEED;
                // Any return from Boot other than BOOT_FAIL is kept as the new port and logged.
                m_nPort = nb;
                Global.m_cCommon[Global.GetSessionIndex()].m_log.LogString(String.Format("{0} port={1}",HttpContext.Current.Session.SessionID,nb.ToString()));
            }
            if (m_nBootFlag == BOOT_FAIL)
            {
                return false;
            }
            return true;
        }
        public bool IsRestarted()
        {
            return m_bRestarted;
        }
        public bool ReStart()
        {

            // GetStartParams refills the start fields through ref parameters, and SetStartupParams
            // then copies them into the current form, arguments and ports.
            Global.m_cCommon[Global.GetSessionIndex()].m_gen.GetStartParams(ref m_sInetAddr, ref m_nServicePort, ref m_sBootDlg, ref m_sBootParams, ref m_bPhoneDevice);
            SetStartupParams(m_sInetAddr, m_nServicePort, m_sBootDlg, m_sBootParams, m_bPhoneDevice);
            // Clearing the previous form makes the next Load report bDoInit, and the reset flag
            // makes the next StartUp boot again.
            m_sPrevForm = "";
            m_nBootFlag = BOOT_NOTINIT;
            m_bRestarted = true;
            return true;
        }

        public bool Load(ref bool bDoInit)
        {
            // The first form loaded becomes the boot dialog when none has been set.
            if (m_sBootDlg == null)
                m_sBootDlg = m_sCurForm;
            // bDoInit is true only when the form differs from the last one loaded and the flags
            // are not 4096. The previous form is recorded before LoadForm runs, even if loading
            // then fails.
            bDoInit = !(m_sCurForm == m_sPrevForm) && !(m_nCurFlags == 4096);
            m_sPrevForm = m_sCurForm;
            if (m_c.LoadForm(m_sCurForm, m_sCurArgs, m_nCurFlags))
            {
                if (m_sCurForm == "asplogut.d")
                {
                    m_bLogout = true;
                }
                return true;
            }
            return false;
        }

        public void DisConnect(int nSessionIndex)
        {
            m_c.DisConnect(nSessionIndex);
        }

        public FenmeroControl[] GetSavedControls(ref UInt32 dlgID, ref FenmeroGrid[] grid)
        {
            dlgID = m_dwDlgIDSaved;
            grid = m_gridsaved;
            return m_controlsSaved;
        }
        public void SaveControls(UInt32 dlgID, FenmeroControl[] controls, FenmeroGrid[] grid)
        {
            m_controlsSaved = controls;
            m_dwDlgIDSaved = dlgID;
            m_gridsaved = grid;
        }
        public FenmeroControl[] GetControls(ref UInt32 dlgID)
        {
            dlgID = m_c.m_dwDlgID;
            return m_c.m_controls;
        }
        public FenmeroGrid[] GetGridDesc()
        {
            return m_c.m_grid;
        }
        public WindowDesc GetWindow()
        {
            return m_c.m_window;
        }
        public FenmeroColor[] GetColors()
        {
            return m_c.m_colors;
        }
        public FenmeroFont[] GetFonts()
        {
            return m_c.m_fonts;
        }

        public void SetLoadParams(String sDlg, String sArgs, int nFlags)
        {
            // When no separate arguments are given, text after the first space of sDlg becomes the
            // arguments, e.g. "a.d x y" gives form "a.d" and arguments "x y".
            if (sArgs.Length == 0)
            {
                int i = sDlg.IndexOf(' ');
                if (i != -1)
                {
                    sArgs = sDlg.Substring(i + 1);
                    sDlg = sDlg.Substring(0, i);
                }
            }
            if (sDlg.Length > 0)
            {
                // Requesting the current form again appends a space, so after a Load of "a.d" the
                // form becomes "a.d ", which differs from m_sPrevForm and makes Load report
                // bDoInit. An empty sDlg keeps the current form but still replaces the arguments
                // and flags.
                if (m_sCurForm == sDlg)
                    sDlg = sDlg + " ";
                m_sCurForm = sDlg;
            }
            m_sCurArgs = sArgs;
            m_nCurFlags = nFlags;
        }

        public String GetFrames()
        {
            // The layout collected by AddFrame is returned and then emptied, so each layout is
            // handed out once.
            String s = m_sSetFrame;
            if (s.Length > 0)
            {
                s.IndexOf('B');
            }
            m_sSetFrame = (String)"";
            return s;
        }

        public String GetCmd()
        {
            // Same hand-out-once rule as GetFrames, for the commands collected by AddFrameCmd.
            String s = m_sFrameCmd;
            m_sFrameCmd = "";
            return s;
        }

        public void SetTimerVal(int nElapse)
        {
            m_nElapse = nElapse;
        }

        public int GetTimerVal()
        {
            return m_nElapse;
        }

        public String m_sSize;
        /// <summary>
        /// Appends "letter,text" entries joined by "|", e.g. "M,x.d|P,30"; TIMEOUT maps to "P", any
        /// unlisted frame type falls back to "L", and a null descriptor discards all pending
        /// commands.
        /// </summary>
        public void AddFrameCmd(SetFramesDesc sfd)
        {
            if (sfd == null)
            {
                m_sFrameCmd = "";
                return;
            }
            String qs;
            String frame = (String)"L";
            switch (sfd.nFrame)
            {
                case FrameType.MAINFRAME:
                    frame = (String)"M";
                    break;
                case FrameType.LEFTFRAME:
                    frame = (String)"L";
                    break;
                case FrameType.TOPFRAME:
                    frame = (String)"T";
                    break;
                case FrameType.RIGHTFRAME:
                    frame = (String)"R";
                    break;
                case FrameType.BOTTOMFRAME:
                    frame = (String)"B";
                    break;
                case FrameType.TIMEOUT:
                    frame = (String)"P";
                    break;
            }
            qs = string.Format("{0},{1}", frame, sfd.sText);
            if (m_sFrameCmd.Length > 0)
            {
                m_sFrameCmd += "|";
            }
            m_sFrameCmd += qs;
        }
        /// <summary>
        /// Appends "letter,size,url" with "*" for a negative size, e.g.
        /// "T,40,quararix.aspx?dlg=x.d|M,*,"; empty text leaves the url empty, and null clears the
        /// layout.
        /// </summary>
        public void AddFrame(SetFramesDesc sfd)
        {
            if (sfd == null)
            {
                m_sSetFrame = "";
                return;
            }
            String qs;
            String newfile = "";
            // TIMEOUT and other unlisted frame types produce "L" here.
            String frame = "L";
            switch (sfd.nFrame)
            {
                case FrameType.MAINFRAME:
                    frame = (String)"M";
                    break;
                case FrameType.LEFTFRAME:
                    frame = (String)"L";
                    break;
                case FrameType.TOPFRAME:
                    frame = (String)"T";
                    break;
                case FrameType.RIGHTFRAME:
                    frame = (String)"R";
                    break;
                case FrameType.BOTTOMFRAME:
                    frame = (String)"B";
                    break;
            }
            if (sfd.sText.Length > 0)
            {
                newfile = String.Format("quararix.aspx?dlg={0}", sfd.sText);
            }
            if (sfd.nSize >= 0)
            {
                qs = string.Format("{0},{1},{2}", frame, sfd.nSize.ToString(), newfile);
            }
            else
            {
                qs = string.Format("{0},*,{1}", frame, newfile);
            }
            if (m_sSetFrame.Length > 0)
            {
                m_sSetFrame += "|";
            }
            m_sSetFrame += qs;
        }

        public void SetErrorString(String s)
        {
            m_sErrorStr = s;
            // The message is also written to the session's error log, and GetErrorString returns
            // it later, as the system error page does.
            Global.m_cCommon[Global.GetSessionIndex()].m_log.ErrorString(m_sErrorStr);
        }

        public String GetErrorString()
        {
            return m_sErrorStr;
        }

        public void SetListControlPage(UInt32 dwDlgID, int nCtrlID,int nPage)
        {
            // The first call creates one-slot arrays and writes at index 0. Later calls look for
            // the (dialog, control) pair: a match is overwritten in place, and otherwise the
            // arrays grow by one and the new entry goes at the end.
            int x = 0;
            if (m_dwDlgID == null)
            {
                m_dwDlgID = new uint[1];
                m_nCtrlID = new int[1];
                m_nPage = new int[1];
            }
            else
            {
                for (x = 0; x < m_dwDlgID.Length; x++)
                {
                    // With control id 0, every entry of that dialog is reset to control 0 and page
                    // 0, and the loop runs to the end, so a new entry is appended; e.g. [(5,3,2)]
                    // with (5,0,1) gives [(5,0,0),(5,0,1)].
                    if (nCtrlID == 0)
                    {
                        if (m_dwDlgID[x] == dwDlgID)
                        {
                            m_nCtrlID[x] = 0;
                            m_nPage[x] = 0;
                        }

                    }
                    else if (m_dwDlgID[x] == dwDlgID && m_nCtrlID[x] == nCtrlID)
                        break;
                }
                if (x == m_dwDlgID.Length)
                {
                    uint[] dlg = new uint[m_dwDlgID.Length + 1];
                    int[] ctrl = new int[m_nCtrlID.Length + 1];
                    int[] page = new int[m_nPage.Length + 1];

                    for (x = 0; x < m_dwDlgID.Length; x++)
                    {
                        dlg[x] = m_dwDlgID[x];
                        ctrl[x] = m_nCtrlID[x];
                        page[x] = m_nPage[x];
                    }
                    m_dwDlgID = dlg;
                    m_nCtrlID = ctrl;
                    m_nPage = page;
                }
            }
            m_dwDlgID[x] = dwDlgID;
            m_nCtrlID[x] = nCtrlID;
            m_nPage[x] = nPage;
        }
        public int GetListControlPage(UInt32 dwDlgID, int nCtrlID)
        {
            if (m_dwDlgID != null)
            {
                for (int x = 0; x < m_dwDlgID.Length; x++)
                {
                    if (m_dwDlgID[x] == dwDlgID && m_nCtrlID[x] == nCtrlID)
                    {
                        return m_nPage[x];
                    }
                }
            }
            // Page 1 is the default when no entry matches or nothing has been stored yet.
            return 1;
        }
        public String SessionID()
        {
            // The literal text "null" is returned until StartUp has stored an id.
            if (m_sSessionID == null)
            {
                return "null";
            }
            return m_sSessionID;
        }

        public int m_nPhoneWidth = 210;
    }
}
