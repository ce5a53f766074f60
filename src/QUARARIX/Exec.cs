/*
 * Carries one form event to the host and applies the host's reply to the page's web controls.
 * Before sending, it reads each control's current text, selection and check state into the shared
 * FenmeroControl records and packs changed text into a block of zero-terminated strings; the
 * session connection then sends a packet built from both. The reply is unpacked into grid layouts,
 * control texts, states and visibility, a window title and script, and page loads that redirect,
 * transfer or open a new window. The control array is set by ExecuteEvent, ContinueEvent or
 * SetListControlSel, and the other methods index into it. Results are read afterwards through the
 * getters, and cookies keep values for controls flagged to save them.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web;

using Fenmero.Structs;
using Fenmero.MemOp;

namespace QUARARIX
{
	/// <summary>
	/// Exec class
	/// </summary>
	public class Exec
	{
		// private members
		private FenmeroControl[]			m_controls;		// pointer from forms class
		/// <summary>
		/// Outgoing text block of zero-terminated strings, rebuilt for each event; controls refer
		/// to their text by offset into it.
		/// </summary>
		private byte[]					m_btTextBlock;
		/// <summary>
		/// Offset where AddControlData writes the next string; it is kept equal to m_nTextLen after
		/// each add.
		/// </summary>
		private int						m_nOffset;
		/// <summary>
		/// Total length of the text block, terminators included; AddControlData sizes each new
		/// array from it.
		/// </summary>
		private int						m_nTextLen;
		/// <summary>
		/// Dialog ID copied into every outgoing packet.
		/// </summary>
		private uint					m_dwDlgID;
		/// <summary>
		/// ASP.NET ID of the control the host named as current, or empty when that ID is not among
		/// the controls.
		/// </summary>
		private string					m_sFocusID;
		/// <summary>
		/// Set to "new" only when a cascade load asks for a new window; it stays null until then.
		/// </summary>
		private string					m_sNewDlg;
		/// <summary>
		/// True while the current event is a change event whose wp asks for a reload; SetItemState
		/// then leaves list control selections alone.
		/// </summary>
		private bool					m_bReloadMsg;
		/// <summary>
		/// Set when ParseEventResults returns 1, and read through CodeQuit.
		/// </summary>
		private bool					m_bQuit;
		/// <summary>
		/// True when the extracted script defines a BodyOnLoad function, so GetBodyOnload can
		/// return a call to it.
		/// </summary>
		private bool					m_bBodyOnLoad;
		/// <summary>
		/// Script from the JSCRIPTFILE section, wrapped in a script element, or empty.
		/// </summary>
		private string					m_sScript;
		/// <summary>
		/// Trimmed text from the WINDOW section; it keeps its last value when a reply has no such
		/// section.
		/// </summary>
		private string					m_sTitle;
		/// <summary>
		/// Feature string for a new window, built in LoadPage from the host's specs with defaults
		/// filled in.
		/// </summary>
		private string					m_sSpecs;

		/// <summary>
		/// constructor
		/// </summary>
		public Exec()
		{
			// m_sFocusID, m_sNewDlg and m_sSpecs are left null here, so their getters return null
			// until an event sets them.
			m_btTextBlock = null;
			m_sScript = m_sTitle = "";
			m_bQuit = m_bBodyOnLoad = false;
		} // procedure
		/// <summary>
		/// GetJScript()
		/// </summary>
		public string GetJScript() { return m_sScript; }
		/// <summary>
		/// GetBodyOnload()
		/// </summary>
		public string GetBodyOnload() {
			// Returns the call text only when ExtractJScriptFile found "function BodyOnLoad()" in
			// the script, so the page never calls a function it lacks.
			if(m_bBodyOnLoad) return("BodyOnLoad();");
			return("");
		}
		/// <summary>
		/// GetTitle()
		/// </summary>
		public string GetTitle() { return m_sTitle; }
		/// <summary>
		/// Compare Control values & states
		/// </summary>
		/// <param name="bFlag"></param>
		/// <returns></returns>
		private bool CompareState(bool bFlag)
		{
			// The reset always runs so stale modified flags and offsets are never sent; the
			// comparison runs only when bFlag is true, so with false every control goes out
			// unmodified.
			InitControlData();
			if(bFlag)
			{
				CompareControlStates();
				CompareControlData();
			}
			return(true);
		} // procedure
		/// <summary>
		/// Add a text to textblock
		/// </summary>
		/// <param name="sText"></param>
		/// <returns></returns>
		public int AddControlData(string sText)
		{
			byte[] btTemp;
			// Example: starting with m_nTextLen and m_nOffset at 0, adding "ab" makes a 3-byte
			// block with "ab" at 0 and returns 0; then adding "xyz" makes 7 bytes, copies the
			// first 3, puts "xyz" at 3 with byte 6 left zero, and returns 3.
			int nOffset = m_nOffset;

			// The extra byte is the zero terminator; it comes from the freshly allocated array,
			// which .NET fills with zeros.
			m_nTextLen += sText.Length+1;
			btTemp = new byte[m_nTextLen];
			// On the first add after InitControlData the one-byte placeholder block is not copied,
			// so the new block starts with this string.
			if(m_nOffset != 0) {
				PackStruct.MemCopy(m_btTextBlock, 0, btTemp, 0, m_nOffset);
			}
            // Copies sText.Length bytes from the converted text, so each character is taken to
            // give one byte.
            PackStruct.MemCopy(CvtAnsiToString.Cvt(sText.ToCharArray()), 0, btTemp, m_nOffset, sText.Length);
			m_nOffset = m_nTextLen;
			m_btTextBlock = btTemp;
			return(nOffset);
		} // procedure
		/// <summary>
		/// Initialize control data
		/// </summary>
		/// <returns></returns>
		private void InitControlData() {
			// Only the offset and the buffer are reset here; m_nTextLen keeps its value, and
			// AddControlData sizes the next block from it.
			m_nOffset = 0;
			m_btTextBlock = new byte[1];
			// control data modified flag gets cleared
			for(int i=0;i<m_controls.Length;i++)
			{
				// An offset of -1 marks a control with no text in the outgoing block.
				m_controls[i].bModified = false;
				m_controls[i].nTextOffset = -1;
			} // for
		} // procedure
		/// <summary>
		/// Upload files
		/// </summary>
		/// <param name="sDir"></param>
		/// <param name="ufile"></param>
		/// <returns></returns>
		private string MakeUploadFile(string sDir,HtmlInputFile ufile)
		{
			int nIdx;
			string sFileName = "";

			// The posted name may carry a full client path; everything up to the last backslash is
			// cut before GetFileName strips any remaining path.
			string sName = ufile.PostedFile.FileName;
			nIdx = sName.LastIndexOf('\\');
			string sDirName = System.Web.HttpContext.Current.Server.MapPath(null);
			// The target is the "doc\" folder under the application root, so sDirName ends with a
			// backslash and the file name can be appended directly.
			sDirName = sDirName + "\\" + sDir;
			if(nIdx != -1)
				sName = sName.Substring(nIdx+1);
			sName = System.IO.Path.GetFileName(sName);
			string sBaseDir = System.IO.Path.GetFullPath(sDirName);
			sFileName = System.IO.Path.GetFullPath(sDirName + sName);
			// The saved path must lie under the base folder and be longer than it; a name that
			// resolves elsewhere or to the folder itself throws an HTTP 400 before anything is
			// written.
			if(!sFileName.StartsWith(sBaseDir, StringComparison.OrdinalIgnoreCase) || sFileName.Length <= sBaseDir.Length)
				throw new HttpException(400, "Invalid upload file name");
			// An existing file with the same name is overwritten by SaveAs, and the returned full
			// server path becomes the control's text.
			ufile.PostedFile.SaveAs(sFileName);
			return(sFileName);
		} // procedure
		/// <summary>
		/// Handle Intype
		/// </summary>
		/// <param name="c"></param>
		/// <param name="intype"></param>
		private void HandleIntype(FenmeroControl c, short intype)
		{
			TextBox tbox = (TextBox)c.control;
            // Numeric fields get a client key-up handler that calls the page's OnlyNumeric script.
            if((intype & ProtoFld.T_OF_NUMBER) == ProtoFld.T_OF_NUMBER)
            {
                tbox.Attributes.Add("onkeyup", "javascript:return OnlyNumeric(this)");
            }
            // Bits 4 to 13 of intype carry the maximum length; example: intype 0x0320 gives
            // (0x0320 & 0x3FFF) >> 4 = 0x32 = 50 characters, while 0 leaves MaxLength unchanged.
            int nMaxLen = (intype & 0x3FFF) >> 4;
            if((intype & ProtoFld.T_OF_UPPER) == ProtoFld.T_OF_UPPER)
            {
                tbox.CssClass = "editupper";
            }
            if(nMaxLen > 0)
            {
                tbox.MaxLength = nMaxLen;
            }
		}
		/// <summary>
		/// Compare Control Data
		/// </summary>
		/// <returns></returns>
		private bool CompareControlData()
		{
			// Compares each text-bearing control with the text it last had, and for changed ones
			// sets bModified, stores the new text and appends it to the outgoing block.
			for(int i=0;i<m_controls.Length;i++)
			{
				switch(m_controls[i].nType)
				{
					case FenmeroControlType.FENMERO_CTRL_LISTCTRL :
						string sData;
						// Phone devices use the mobile list control class, so the cast follows the
						// session flag; the same switch recurs wherever a list control is touched.
						if(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
							sData = ((ListControlMob)m_controls[i].control).SyncData();
						else
							sData = ((ListControl)m_controls[i].control).SyncData();
						// SyncData returns null when there is nothing to send, and then the list
						// stays unmodified with no text offset.
						if(sData != null)
						{
							m_controls[i].bModified = true;
							m_controls[i].sText = sData;
							m_controls[i].nTextOffset = AddControlData(sData);
						} // if
						break;
					case FenmeroControlType.FENMERO_CTRL_DATEPICK :
						DatePick dpick = (DatePick)m_controls[i].control;
						// The date is sent only when it differs from the text the host last set,
						// and a changed date is also written to its cookie when the control is
						// flagged.
						if(dpick.Date != m_controls[i].sText)
						{
							m_controls[i].bModified = true;
							m_controls[i].sText = dpick.Date;
							m_controls[i].nTextOffset = AddControlData(dpick.Date);
							// save cookie
							SaveCookie(m_controls[i]);
						}
						break;
					case FenmeroControlType.FENMERO_CTRL_CHECKBOX :
						// A checkbox's state travels through CompareControlStates; here only its
						// cookie is refreshed on every event.
						SaveCookie(m_controls[i]);
						break;
					case FenmeroControlType.FENMERO_CTRL_EDIT :
					case FenmeroControlType.FENMERO_CTRL_PASSWORD :
						// Edit controls flagged for file handling hold an HtmlInputFile instead of
						// a TextBox, so the two kinds take different paths.
						if((m_controls[i].dwFlags1 & ProtoFld.WF_USER_HANDLEFILE) == ProtoFld.WF_USER_HANDLEFILE)
						{
							HtmlInputFile ufile = ((HtmlInputFile)m_controls[i].control);
							if(ufile.PostedFile != null) 
							{
								// A file is saved only when one is chosen and its posted name differs
								// from the stored text, which after a save is the saved server path.
								if(ufile.PostedFile.FileName != "" && ufile.PostedFile.FileName != m_controls[i].sText) 
								{
									m_controls[i].bModified = true;
									m_controls[i].sText = MakeUploadFile("doc\\",ufile);
									m_controls[i].nTextOffset = AddControlData(m_controls[i].sText);
								} // if
							} // if
						} // if
						else
						{
							TextBox tbox = (TextBox)m_controls[i].control;
							// Hidden text boxes are never sent, even when their text differs,
							// because bVisible comes from the host's last display state.
							if(tbox.Text != m_controls[i].sText && m_controls[i].bVisible)
							{
								m_controls[i].bModified = true;
								m_controls[i].sText = tbox.Text;
								m_controls[i].nTextOffset = AddControlData(tbox.Text);
							    // save cookie
							    SaveCookie(m_controls[i]);
							}
						} // if
						break;
				} // switch
			} // for
			return(true);
		} // procedure
		/// <summary>
		/// MakeCookieID
		/// </summary>
		private static string MakeCookieID(FenmeroControl c)
		{
			string sName;
			string sID;
			uint dwID = 0;

			// The form name comes from the session; the dialog ID returned through the reference
			// is not used.
			sID = Global.m_cCommon[Global.GetSessionIndex()].m_session.GetCurForm(ref dwID);
			// remove extension string
			int loc = sID.IndexOf('.');
			if(loc != -1) {
				sID = sID.Substring(0, loc);
			}
			sName = sID+c.nCtrlID.ToString();
			return(sName);
		} // procefure
		/// <summary>
		/// Save value to cookie
		/// </summary>
		/// <param name="c"></param>
		private void SaveCookie(FenmeroControl c)
		{
			// Nothing is written unless the control carries the save-cookie flag; every cookie
			// written here lasts 30 days.
			if((c.dwFlags1 & ProtoFld.WF_CA_ART_SAVECOOKIE) == ProtoFld.WF_CA_ART_SAVECOOKIE)
			{
				string sName = MakeCookieID(c);

				if(sName.Length > 0) {
					if(c.nType == FenmeroControlType.FENMERO_CTRL_CHECKBOX) {
						CheckBox cbox = (CheckBox)c.control;
						HttpCookie cookie = new HttpCookie(sName);
						// A checkbox is stored as "Y" or "N", which GetCookie reads back as
						// checked only for "Y".
						cookie.Value = (cbox.Checked ? "Y" : "N");
						cookie.Expires = DateTime.Now.AddDays(30);
                        System.Web.HttpContext.Current.Response.Cookies.Add(cookie);
						// save text
						if(c.nCtrlID == 10020 || c.nCtrlID == 10021) {
							int nIndex;
							for(nIndex=0;nIndex<m_controls.Length;nIndex++)
							{
								if((c.nCtrlID == 10020 && m_controls[nIndex].nCtrlID == 10001) ||
									(c.nCtrlID == 10021 && m_controls[nIndex].nCtrlID == 10002))
									break;
							} // for
							if(nIndex < m_controls.Length) {
								sName = MakeCookieID(m_controls[nIndex]);
								cookie = new HttpCookie(sName);
								TextBox tbox = (TextBox)m_controls[nIndex].control;
								// When the checkbox is cleared the partner's cookie is overwritten
								// with an empty value; the 10021 partner's text goes through
								// ProtectPassword first.
								if(cbox.Checked)
									cookie.Value = (c.nCtrlID == 10021 ? ProtectPassword(tbox.Text) : tbox.Text);
								else
									cookie.Value = "";
								cookie.Expires = DateTime.Now.AddDays(30);
                                System.Web.HttpContext.Current.Response.Cookies.Add(cookie);
							} // if
						} // if
					} // if
					else {
                        // Any other flagged control is read as a TextBox and its text stored as
                        // is.
                        TextBox tbox = (TextBox)c.control;
						HttpCookie cookie = new HttpCookie(sName);
						cookie.Value = tbox.Text;
						cookie.Expires = DateTime.Now.AddDays(30);
                        System.Web.HttpContext.Current.Response.Cookies.Add(cookie);
					}
				} // if
			} // if
		} // procedure
		/// <summary>
		/// The saved password goes into its cookie encrypted with the site's machine key; a
		/// value that does not decrypt (another key, an old cookie) restores nothing.
		/// </summary>
		private static string ProtectPassword(string sText)
		{
			// The purpose string must match the one in UnprotectPassword; UrlTokenEncode turns the
			// protected bytes into text that fits in a cookie.
			return HttpServerUtility.UrlTokenEncode(System.Web.Security.MachineKey.Protect(System.Text.Encoding.UTF8.GetBytes(sText), "password cookie"));
		} // procedure
		/// <summary>
		/// Reverses ProtectPassword; any exception from decoding or unprotecting, such as a
		/// malformed token or another machine key, yields an empty string.
		/// </summary>
		private static string UnprotectPassword(string sValue)
		{
			try {
				return System.Text.Encoding.UTF8.GetString(System.Web.Security.MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(sValue), "password cookie"));
			}
			catch(Exception) {
				return "";
			}
		} // procedure
		/// <summary>
		/// GetCookie
		/// </summary>
		/// <param name="c"></param>
		public static void GetCookie(FenmeroControl c)
		{
			// User ID and password controls load their cookies even without the save-cookie flag;
			// other controls need the flag.
			if(c.nCtrlID == ProtoFld.ID_USERID ||
				c.nCtrlID == ProtoFld.ID_USERPASSWD ||
				(c.dwFlags1 & ProtoFld.WF_CA_ART_SAVECOOKIE) == ProtoFld.WF_CA_ART_SAVECOOKIE) {

				string sName = MakeCookieID(c);

				if(sName.Length > 0) {

                    if (System.Web.HttpContext.Current.Request.Cookies[sName] != null) 
                    {
						string sData = System.Web.HttpContext.Current.Request.Cookies[sName].Value;
						// Only the password control's value is decrypted, so the other cookies are
						// plain text.
						if(c.nCtrlID == ProtoFld.ID_USERPASSWD)
							sData = UnprotectPassword(sData);
						// The cookie value is HTML-encoded before it reaches any control, so
						// markup in a cookie is shown as text.
						string sText = System.Web.HttpContext.Current.Server.HtmlEncode(sData);

						// Date pickers take the text as a date, checkboxes are checked only by
						// "Y", and every other type is treated as a TextBox.
						if(c.nType == FenmeroControlType.FENMERO_CTRL_DATEPICK) {
							((DatePick)c.control).Date = sText;
						}
						else if(c.nType == FenmeroControlType.FENMERO_CTRL_CHECKBOX) {
							((CheckBox)c.control).Checked = (sText == "Y" ? true : false);
						} // if
						else {
							TextBox tbox = (TextBox)c.control;
							tbox.Text = sText;
							// A password box never writes its Text into the page.
							if(tbox.TextMode == TextBoxMode.Password) tbox.Attributes["value"] = sText;
						} // if
					} // if

				} // if
			} // if
		} // procedure
		/// <summary>
		/// Compare Control State
		/// </summary>
		/// <returns></returns>
		private bool CompareControlStates()
		{
			// Records each control's current selection or check state in dwStateHigh, with
			// dwStateLow set to the index state and bModified raised, for MakeControlPacket to
			// send.
			for(int i=0;i<m_controls.Length;i++)
			{
				switch(m_controls[i].nType)
				{
					case FenmeroControlType.FENMERO_CTRL_SELECTLIST :
						// selectlist moved to JScrollList
						if((m_controls[i].dwFlags1 & ProtoFld.WF_CA_ART_SELECTLIST) == ProtoFld.WF_CA_ART_SELECTLIST) {
							SelectList slbox = (SelectList)m_controls[i].control;
							// A select list with no selection is skipped; continue inside the
							// switch moves on to the next control, leaving this one unmodified.
							if(slbox.GetCurSel() == -1) continue;
							m_controls[i].dwStateHigh = (short)slbox.GetCurSel();
							m_controls[i].dwStateLow  = ProtoFld.FENMERO_STATE_INDEX;
							m_controls[i].bModified = true;
						}
						else {
							ListBox slbox = (ListBox)m_controls[i].control;
							if(slbox.SelectedIndex == -1) continue;
							m_controls[i].dwStateHigh = (short)slbox.SelectedIndex;
							m_controls[i].dwStateLow  = ProtoFld.FENMERO_STATE_INDEX;
							m_controls[i].bModified = true;
						}
						break;
					case FenmeroControlType.FENMERO_CTRL_COMBOBOX :
					case FenmeroControlType.FENMERO_CTRL_COMBOBOX1 :
						DropDownList cbbox = (DropDownList)m_controls[i].control;
						// A combo box with no selection is skipped; both flag branches store the
						// same selected index.
						if(cbbox.SelectedIndex == -1) continue;
						if((m_controls[i].dwFlags1 & ProtoFld.WF_CA_ART_HEXCOMBO) == ProtoFld.WF_CA_ART_HEXCOMBO) {
							m_controls[i].dwStateHigh = (short)cbbox.SelectedIndex;
						} 
						else {
							m_controls[i].dwStateHigh = (short)cbbox.SelectedIndex;
						} // if
						m_controls[i].dwStateLow  = ProtoFld.FENMERO_STATE_INDEX;
						m_controls[i].bModified = true;
						break;
					case FenmeroControlType.FENMERO_CTRL_CHECKBOX :
						CheckBox chbox = (CheckBox)m_controls[i].control;
						// Checkboxes and radio buttons are always marked modified, with 1 for
						// checked and 0 for cleared.
						if(chbox.Checked)
							m_controls[i].dwStateHigh = (short)1;
						else
							m_controls[i].dwStateHigh = (short)0;
						m_controls[i].dwStateLow  = ProtoFld.FENMERO_STATE_INDEX;
						m_controls[i].bModified = true;
						break;
					case FenmeroControlType.FENMERO_CTRL_RADIOBUTTON :
						RadioButton rbutt = (RadioButton)m_controls[i].control;
						if(rbutt.Checked)
							m_controls[i].dwStateHigh = (short)1;
						else
							m_controls[i].dwStateHigh = (short)0;
						m_controls[i].dwStateLow  = ProtoFld.FENMERO_STATE_INDEX;
						m_controls[i].bModified = true;
						break;
					case FenmeroControlType.FENMERO_CTRL_TABCTRL :
						TabControl itab = (TabControl)m_controls[i].control;
						// Tab, picture and list controls are marked only when their selection
						// differs from the one last recorded.
						if(itab.GetCurSel() == m_controls[i].dwStateHigh) continue;
						m_controls[i].dwStateHigh = (short)itab.GetCurSel();
						m_controls[i].dwStateLow  = ProtoFld.FENMERO_STATE_INDEX;
						m_controls[i].bModified = true;
						break;
					case FenmeroControlType.FENMERO_CTRL_WINPICTR :
						if((m_controls[i].dwFlags1 & ProtoFld.WF_ST_MU_Bold) == ProtoFld.WF_ST_MU_Bold) {
							// Only picture controls carrying this flag report a state; others
							// never send one.
							if(((PictureControl)m_controls[i].control).GetCurState() != m_controls[i].dwStateHigh)  {
								m_controls[i].dwStateHigh = (short)((PictureControl)m_controls[i].control).GetCurState();
								m_controls[i].dwStateLow  = ProtoFld.FENMERO_STATE_INDEX;
								m_controls[i].bModified = true;
							}
						}
						break;
					case FenmeroControlType.FENMERO_CTRL_LISTCTRL :
						// The list's current selection is compared with the last recorded one
						// through the class that fits the device type.
						if(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice) {
							if(((ListControlMob)m_controls[i].control).GetCurSel() != m_controls[i].dwStateHigh)
							{
								m_controls[i].dwStateHigh = (short)((ListControlMob)m_controls[i].control).GetCurSel();
								m_controls[i].dwStateLow  = ProtoFld.FENMERO_STATE_INDEX;
								m_controls[i].bModified = true;
							}
						}
						else {
							if(((ListControl)m_controls[i].control).GetCurSel() != m_controls[i].dwStateHigh)
							{
								m_controls[i].dwStateHigh = (short)((ListControl)m_controls[i].control).GetCurSel();
								m_controls[i].dwStateLow  = ProtoFld.FENMERO_STATE_INDEX;
								m_controls[i].bModified = true;
							}
						}
						break;
				} // switch
			} // for
			return(true);
		} // procedure
		/// <summary>
		/// SetItemState
		/// </summary>
		/// <param name="cd"></param>
		/// <param name="iSlot"></param>
		private void SetItemState(ControlData cd, int iSlot)
		{
			// Applies one control's host state: bit flags in dwState give disabled, display and
			// default, and its high word gives the selection or check value.
			bool bVisible;
			// A set display bit hides the control; the result is stored in bVisible only after the
			// switch, and SetVisibleState applies it later.
			if((cd.dwState & ProtoFld.FENMERO_STATE_DISPLAY) == ProtoFld.FENMERO_STATE_DISPLAY)
				bVisible = false;
			else bVisible = true;
			switch(m_controls[iSlot].nType)
			{
				case FenmeroControlType.FENMERO_CTRL_LABEL :
					if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_CA_ART_HTMLLINK) == ProtoFld.WF_CA_ART_HTMLLINK) {
						if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_CA_ART_HTMLLINK2) == ProtoFld.WF_CA_ART_HTMLLINK2) {
							HyperLink hlink = (HyperLink)m_controls[iSlot].control;
							hlink.Enabled = ((cd.dwState & ProtoFld.FENMERO_STATE_DISABLED) == ProtoFld.FENMERO_STATE_DISABLED ? false : true);
						}
						else {
							LinkButton hlink = (LinkButton)m_controls[iSlot].control;
							hlink.Enabled = ((cd.dwState & ProtoFld.FENMERO_STATE_DISABLED) == ProtoFld.FENMERO_STATE_DISABLED ? false : true);
						}
					}
					else if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_CA_ART_LTRLLABEL) == ProtoFld.WF_CA_ART_LTRLLABEL) {
						Literal ltrl = (Literal)m_controls[iSlot].control;
					}					
					else {
						Label label = (Label)m_controls[iSlot].control;
						label.Enabled = ((cd.dwState & ProtoFld.FENMERO_STATE_DISABLED) == ProtoFld.FENMERO_STATE_DISABLED ? false : true);
					}
					break;
				case FenmeroControlType.FENMERO_CTRL_EDIT :
				case FenmeroControlType.FENMERO_CTRL_PASSWORD :
					if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_USER_HANDLEFILE) == ProtoFld.WF_USER_HANDLEFILE) {
						HtmlInputFile html = (HtmlInputFile)m_controls[iSlot].control;
						html.Disabled = ((cd.dwState & ProtoFld.FENMERO_STATE_DISABLED) == ProtoFld.FENMERO_STATE_DISABLED ? true : false);
					} // if
					else {
						TextBox tbox = (TextBox)m_controls[iSlot].control;
						// Input type rules are applied each time the host sends state, before the
						// enabled flag.
						HandleIntype(m_controls[iSlot], cd.intype);
						tbox.Enabled = ((cd.dwState & ProtoFld.FENMERO_STATE_DISABLED) == ProtoFld.FENMERO_STATE_DISABLED ? false : true);
					} // if
					break;
				case FenmeroControlType.FENMERO_CTRL_WINPICTR :
					PictureControl wpicture = (PictureControl)m_controls[iSlot].control;
					wpicture.Enabled = ((cd.dwState & ProtoFld.FENMERO_STATE_DISABLED) == ProtoFld.FENMERO_STATE_DISABLED ? false : true);
					// A picture control without the default bit is taken out of the tab order.
					if((cd.dwState & ProtoFld.FENMERO_STATE_DEFAULT) != ProtoFld.FENMERO_STATE_DEFAULT) {
						wpicture.TabIndex = -1;
					}
					if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_ST_MU_Bold) == ProtoFld.WF_ST_MU_Bold)
					{
						// The picture state is set only when it differs from the host's high word.
						if(((PictureControl)m_controls[iSlot].control).GetCurState() != (short)PackStruct.HIWORD((uint)cd.dwState))
						{
							m_controls[iSlot].dwStateHigh = (short)PackStruct.HIWORD((uint)cd.dwState);
							((PictureControl)m_controls[iSlot].control).SetCurState(m_controls[iSlot].dwStateHigh);
						} // if
					} // if
					break;
				case FenmeroControlType.FENMERO_CTRL_BUTTON :
					if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_CA_ART_WEBBUTTON) == ProtoFld.WF_CA_ART_WEBBUTTON) {
						Button button = (Button)m_controls[iSlot].control;
						button.Enabled = ((cd.dwState & ProtoFld.FENMERO_STATE_DISABLED) == ProtoFld.FENMERO_STATE_DISABLED ? false : true);
					}
					else {
						HtmlButton button = (HtmlButton)m_controls[iSlot].control;
						button.Disabled = ((cd.dwState & ProtoFld.FENMERO_STATE_DISABLED) == ProtoFld.FENMERO_STATE_DISABLED ? true : false);
					} // if
					break;
				case FenmeroControlType.FENMERO_CTRL_CHECKBOX :
					CheckBox chbox = (CheckBox)m_controls[iSlot].control;
					// A checkbox that saves a cookie keeps its current check state instead of the
					// host's, but dwStateHigh still records the host's value.
					if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_CA_ART_SAVECOOKIE) != ProtoFld.WF_CA_ART_SAVECOOKIE) {
						chbox.Checked = (PackStruct.HIWORD((uint)cd.dwState) == 1 ? true : false);
					} // if
					m_controls[iSlot].dwStateHigh = (short)PackStruct.HIWORD((uint)cd.dwState);
					chbox.Enabled = ((cd.dwState & ProtoFld.FENMERO_STATE_DISABLED) == ProtoFld.FENMERO_STATE_DISABLED ? false : true);
					break;
				case FenmeroControlType.FENMERO_CTRL_RADIOBUTTON :
					RadioButton rbutton = (RadioButton)m_controls[iSlot].control;
					rbutton.Checked = (PackStruct.HIWORD((uint)cd.dwState) == 1 ? true : false);
					m_controls[iSlot].dwStateHigh = (short)PackStruct.HIWORD((uint)cd.dwState);
					rbutton.Enabled = ((cd.dwState & ProtoFld.FENMERO_STATE_DISABLED) == ProtoFld.FENMERO_STATE_DISABLED ? false : true);
					break;
				case FenmeroControlType.FENMERO_CTRL_COMBOBOX :
				case FenmeroControlType.FENMERO_CTRL_COMBOBOX1 :
					DropDownList cbbox = (DropDownList)m_controls[iSlot].control;
					cbbox.Enabled  = ((cd.dwState & ProtoFld.FENMERO_STATE_DISABLED) == ProtoFld.FENMERO_STATE_DISABLED ? false : true);
					// The high word is cast to short, so 0xFFFF becomes -1; example: with 3 items,
					// -1 passes the check and clears the selection, while 5 fails it and leaves
					// both the selection and dwStateHigh unchanged.
					short tmp = (short)PackStruct.HIWORD((uint)cd.dwState);
					if(tmp < cbbox.Items.Count)
					{
						cbbox.SelectedIndex = (int)(m_controls[iSlot].dwStateHigh = tmp);
					} // if
					break;
				case FenmeroControlType.FENMERO_CTRL_SELECTLIST :
					// selectlist moved to JScrollList
					if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_CA_ART_SELECTLIST) != ProtoFld.WF_CA_ART_SELECTLIST) {
						// used to be jscrolllist(list machine)
						ListBox slbox = (ListBox)m_controls[iSlot].control;
						// Only plain ListBox select lists take state here; the other select list
						// kind is left to its own control.
						slbox.Enabled  = ((cd.dwState & ProtoFld.FENMERO_STATE_DISABLED) == ProtoFld.FENMERO_STATE_DISABLED ? false : true);
						slbox.SelectedIndex = (int)(m_controls[iSlot].dwStateHigh = (short)PackStruct.HIWORD((uint)cd.dwState));
					}
					break;
				case FenmeroControlType.FENMERO_CTRL_TABCTRL :
					TabControl tstrip = (TabControl)m_controls[iSlot].control;
					// dwStateHigh is updated first, and the tab is switched only when it differs.
					m_controls[iSlot].dwStateHigh = (short)PackStruct.HIWORD((uint)cd.dwState);
					if(tstrip.GetCurSel() != m_controls[iSlot].dwStateHigh) {
						tstrip.SetCurSel(m_controls[iSlot].dwStateHigh);
					} // if
					break;
				case FenmeroControlType.FENMERO_CTRL_LISTCTRL :
					// During a reload request list selections are not changed, so the list keeps
					// what the user had.
					if(!m_bReloadMsg) {
						if(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice) {
							m_controls[iSlot].dwStateHigh = (short)PackStruct.HIWORD((uint)cd.dwState);
							if(((ListControlMob)m_controls[iSlot].control).GetCurSel() != m_controls[iSlot].dwStateHigh)
							{
								((ListControlMob)m_controls[iSlot].control).SetCurSel(m_controls[iSlot].dwStateHigh);
							}
						}
						else {
							m_controls[iSlot].dwStateHigh = (short)PackStruct.HIWORD((uint)cd.dwState);
							if(((ListControl)m_controls[iSlot].control).GetCurSel() != m_controls[iSlot].dwStateHigh)
							{
								((ListControl)m_controls[iSlot].control).SetCurSel(m_controls[iSlot].dwStateHigh);
							}
						}
					} // if
					break;
			} // switch
			// Stored for every control type, including those the switch does not handle.
			m_controls[iSlot].bVisible = bVisible;
		} // procedure
		/// <summary>
		/// Get visible state of parent window
		/// </summary>
		/// <param name="iSlot"></param>
		/// <param name="bDefVal"></param>
		/// <returns></returns>
		private bool GetParentVisible(int iSlot, bool bDefVal)
		{
			// Returns false as soon as the control or any ancestor is hidden; example: a visible
			// control whose parent is hidden recurses with the parent's false flag and returns
			// false.
			bool bVisibleValue = bDefVal;
			int iIndex;

			// A hidden control is hidden regardless of its parents.
			if(!bDefVal) return(bDefVal);
			if(m_controls[iSlot].nParentID != 0)
			{
				// Each step recurses on the parent's slot, so parent IDs must form a chain that
				// ends; a parent ID not found among the controls stops the walk at this control's
				// own flag.
				if((iIndex = FindCtrlID((int)m_controls[iSlot].nParentID)) != -1)
				{
					return(GetParentVisible(iIndex, m_controls[iIndex].bVisible));
				}
				else bVisibleValue = m_controls[iSlot].bVisible;
			} // if
			else bVisibleValue = m_controls[iSlot].bVisible;
			return(bVisibleValue);
		} // procedure
		/// <summary>
		/// Find Control
		/// </summary>
		/// <param name="nCtrlID"></param>
		/// <returns></returns>
		private int FindCtrlID(int nCtrlID)
		{
			// Linear search returning the first slot with that ID, or -1 when none matches.
			for(int i=0;i<m_controls.Length;i++)
				if(m_controls[i].nCtrlID == nCtrlID)
					return(i);
			return(-1);
		} // procedure
		/// <summary>
		/// Table color setting
		/// </summary>
		/// <param name="iSlot"></param>
		private void SetTableColor(int iSlot)
		{
			switch(m_controls[iSlot].nType)
			{
				case FenmeroControlType.FENMERO_CTRL_TABLECTRL :
					// When a table is hidden, the background of the TableCell holding it is
					// cleared; table.Parent must be a TableCell or the cast throws.
					if(m_controls[iSlot].control != null && m_controls[iSlot].table != null) {
						// get cell
						TableCell cell = (TableCell)m_controls[iSlot].table.Parent;
						if(cell != null && !m_controls[iSlot].table.Visible) {
							if(cell != null) cell.BackColor = System.Drawing.Color.Empty;
						} // if
					} // if
					break;
			} // switch
		} // procedure
		/// <summary>
		/// Set visibility of controls
		/// </summary>
		/// <param name="iSlot"></param>
		private void SetVisibleState(int iSlot)
		{
			bool bParentVisible = true;

			// The control's own flag goes in as the default, so a hidden control or any hidden
			// ancestor hides it.
			bParentVisible = GetParentVisible(iSlot, m_controls[iSlot].bVisible);

			switch(m_controls[iSlot].nType)
			{
				case FenmeroControlType.FENMERO_CTRL_BITMAP :
					// A bitmap with no text is hidden whatever its parents say.
					if(m_controls[iSlot].sText.Length == 0)
					{
						m_controls[iSlot].control.Visible = false;
					}
					else
					{
						m_controls[iSlot].control.Visible = bParentVisible;
					} // if
					break;
				case FenmeroControlType.FENMERO_CTRL_TABCTRL :
					TabControl itab = (TabControl)m_controls[iSlot].control;
					itab.SetVisible(bParentVisible);
					break;
				case FenmeroControlType.FENMERO_CTRL_TABLECTRL :
					if(m_controls[iSlot].control != null) {
						m_controls[iSlot].control.Visible = bParentVisible;
						if(m_controls[iSlot].table != null) {
							// get cell
							TableCell cell = (TableCell)m_controls[iSlot].table.Parent;
							m_controls[iSlot].table.Visible = bParentVisible;
							// Hiding a table also clears its cell's background color, as
							// SetTableColor does.
							if(!bParentVisible && cell != null) {
								cell.BackColor = System.Drawing.Color.Empty;
							}
						} // if
					} // if
					break;
				default :
					if(m_controls[iSlot].control != null) {
						m_controls[iSlot].control.Visible = bParentVisible;
					} // if
					break;
			} // switch
		} // procedure
		/// <summary>
		/// Set text to control
		/// </summary>
		/// <param name="iSlot"></param>
		/// <param name="nTextOffset"></param>
		/// <param name="btTexts"></param>
		private void SetItemText(int iSlot,int nTextOffset,byte[] btTexts)
		{
			// Plain controls read one zero-terminated string at the offset; list, select list and
			// combo box controls instead read several items from the same text area.
			if( m_controls[iSlot].nType != FenmeroControlType.FENMERO_CTRL_COMBOBOX &&
				m_controls[iSlot].nType != FenmeroControlType.FENMERO_CTRL_COMBOBOX1 &&
				m_controls[iSlot].nType != FenmeroControlType.FENMERO_CTRL_SELECTLIST &&
				m_controls[iSlot].nType != FenmeroControlType.FENMERO_CTRL_LISTCTRL)
			{
				int nSize = 0;
				int i;
				// The scan stops at a zero byte or the array's end, so a string without a
				// terminator runs to the end of the text area.
				for(i=nTextOffset;i<btTexts.Length;i++)
				{
					if(btTexts[i] == 0) break;
					nSize++;
				} // for
				byte[] btText = new byte[nSize];
				PackStruct.MemCopy(btTexts, nTextOffset, btText, 0, nSize);
				m_controls[iSlot].sText = CvtAnsiToString.Cvt(btText);
				switch(m_controls[iSlot].nType)
				{
					case FenmeroControlType.FENMERO_CTRL_LABEL :
						// A label text starting with the HTLINK marker loses the marker and gets
						// the htlink CSS class.
						if(m_controls[iSlot].sText.StartsWith("[[HTLINK]]")) {
							m_controls[iSlot].sText = m_controls[iSlot].sText.Substring("[[HTLINK]]".Length);
							WebControl wctrl = (WebControl)m_controls[iSlot].control;
							wctrl.CssClass = "htlink";
						}
						if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_CA_ART_HTMLLINK) == ProtoFld.WF_CA_ART_HTMLLINK) {
							if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_CA_ART_HTMLLINK2) == ProtoFld.WF_CA_ART_HTMLLINK2) {
								HyperLink hlink = (HyperLink)m_controls[iSlot].control;
								// A leading '@' is dropped before the text is split into link text
								// and URL.
								string val = m_controls[iSlot].sText;
								// use hyperlink as image
								if(val.Length > 0 && val[0] == '@') {
									val = val.Substring(1);
								}
								// The first piece from SplitText becomes the link text and the
								// second the URL.
								hlink.Text = Form.SplitText(val, 1, 1);
								hlink.NavigateUrl = Form.SplitText(val, 2, 1);
							}
							else {
								LinkButton lbtn = (LinkButton)m_controls[iSlot].control;
								lbtn.Text = m_controls[iSlot].sText;
							}
						} 
						else if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_CA_ART_LTRLLABEL) == ProtoFld.WF_CA_ART_LTRLLABEL) {
							Literal ltrl = (Literal)m_controls[iSlot].control;
							ltrl.Text = m_controls[iSlot].sText;
						}
						else {
							Label label = (Label)m_controls[iSlot].control;
							label.Text = m_controls[iSlot].sText;
						}
						break;
					case FenmeroControlType.FENMERO_CTRL_WINPICTR :
						PictureControl wpicture = (PictureControl)m_controls[iSlot].control;
						wpicture.SetText(m_controls[iSlot].sText);
						break;
					case FenmeroControlType.FENMERO_CTRL_BUTTON :
						if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_CA_ART_WEBBUTTON) == ProtoFld.WF_CA_ART_WEBBUTTON) {
							Button button = (Button)m_controls[iSlot].control;
							// StripAnd is applied to button, checkbox and radio captions before
							// they are shown.
							button.Text = CvtAnsiToString.StripAnd(m_controls[iSlot].sText);
						}
						else {
							HtmlButton hbutton = (HtmlButton)m_controls[iSlot].control;
							hbutton.InnerText = CvtAnsiToString.StripAnd(m_controls[iSlot].sText);
						} // if
						break;
					case FenmeroControlType.FENMERO_CTRL_DATEPICK :
						((DatePick)m_controls[iSlot].control).Date = m_controls[iSlot].sText;
						break;
					case FenmeroControlType.FENMERO_CTRL_EDIT :
					case FenmeroControlType.FENMERO_CTRL_PASSWORD :
						if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_USER_HANDLEFILE) == ProtoFld.WF_USER_HANDLEFILE)
						{
						}
						else {
							TextBox tbox = (TextBox)m_controls[iSlot].control;
							// File inputs are not given text; only plain TextBoxes are.
							tbox.Text = m_controls[iSlot].sText;
						} // if
						break;
					case FenmeroControlType.FENMERO_CTRL_CHECKBOX :
						CheckBox cbox = (CheckBox)m_controls[iSlot].control;
						cbox.Text = CvtAnsiToString.StripAnd(m_controls[iSlot].sText);
						break;
					case FenmeroControlType.FENMERO_CTRL_RADIOBUTTON :
						RadioButton rbutton = (RadioButton)m_controls[iSlot].control;
						rbutton.Text = CvtAnsiToString.StripAnd(m_controls[iSlot].sText);
						break;
					case FenmeroControlType.FENMERO_CTRL_TABCTRL :
						((TabControl)m_controls[iSlot].control).SetTabs(m_controls[iSlot].sText);
						break;
					case FenmeroControlType.FENMERO_CTRL_BITMAP :
						// The first piece of the text is the image name; when it is empty the
						// whole text is used for the image URL instead.
						string imgUrl = Form.SplitText(m_controls[iSlot].sText, 1, 1);
						if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_CA_ART_HTMLLINK) == ProtoFld.WF_CA_ART_HTMLLINK) {
							HyperLink hlink = (HyperLink)m_controls[iSlot].control;
							// Empty text hides the image; SetVisibleState applies the same rule
							// again later.
							if(m_controls[iSlot].sText.Length == 0) {
								hlink.Visible = false;
							}
							else {
								hlink.Visible = true;
							}
							if(imgUrl.Length <= 0) {
								hlink.ImageUrl = Global.m_cCommon[Global.GetSessionIndex()].m_gen.MakeImageURL(m_controls[iSlot].sText);
							} // if
							else
							{
								hlink.ImageUrl = Global.m_cCommon[Global.GetSessionIndex()].m_gen.MakeImageURL(imgUrl);
								// The second piece is the link target for linked images and the
								// alternate text for plain ones.
								hlink.NavigateUrl = Form.SplitText(m_controls[iSlot].sText, 2, 1);
							} // if
						}
						else {
							Image simage = (Image)m_controls[iSlot].control;
							if(m_controls[iSlot].sText.Length == 0) {
								simage.Visible = false;
							}
							else {
								simage.Visible = true;
							}
							if(imgUrl.Length <= 0) {
								simage.ImageUrl = Global.m_cCommon[Global.GetSessionIndex()].m_gen.MakeImageURL(m_controls[iSlot].sText);
							} // if
							else
							{
								simage.ImageUrl = Global.m_cCommon[Global.GetSessionIndex()].m_gen.MakeImageURL(imgUrl);
								simage.AlternateText = Form.SplitText(m_controls[iSlot].sText, 2, 1);
							} // if
						} // if
						break;
				} // switch
			}
			else if(m_controls[iSlot].nType == FenmeroControlType.FENMERO_CTRL_LISTCTRL)
			{
				// Grid, select list and combo box items are unpacked by the matching Add method
				// from the same offset.
				AddGridItems(iSlot, nTextOffset, btTexts);
			} // if
			else if(m_controls[iSlot].nType == FenmeroControlType.FENMERO_CTRL_SELECTLIST)
			{
				AddListboxItems(iSlot, nTextOffset, btTexts);
			} // if
			else if(m_controls[iSlot].nType == FenmeroControlType.FENMERO_CTRL_COMBOBOX || 
				m_controls[iSlot].nType == FenmeroControlType.FENMERO_CTRL_COMBOBOX1)
			{
				AddComboboxItems(iSlot, nTextOffset, btTexts);
			} // if
		} // procedure
		/// <summary>
		/// Add items to listbox
		/// </summary>
		/// <param name="iSlot"></param>
		/// <param name="nTextOffset"></param>
		/// <param name="btTexts"></param>
		private void AddListboxItems(int iSlot,int nTextOffset,byte[] btTexts)
		{
			string[] sItems;
			int nIndex;
			ListItemCollection lcItems;

			// The item list replaces the existing items in both select list kinds.
			sItems = PackStruct.ExtractListItems(nTextOffset, btTexts);
			if((m_controls[iSlot].dwFlags1 & ProtoFld.WF_CA_ART_SELECTLIST) == ProtoFld.WF_CA_ART_SELECTLIST)
			{
				SelectList slist = (SelectList)m_controls[iSlot].control;
				slist.SetItems(sItems);
			}
			else {
				ListBox slist = (ListBox)m_controls[iSlot].control;
				lcItems = slist.Items;
				lcItems.Clear();
				for(nIndex = 0; nIndex < sItems.Length; nIndex++)
				{
					lcItems.Add(sItems[nIndex]);
				} // for
			}
		} // procedure
		/// <summary>
		/// Add Items to listing window
		/// </summary>
		/// <param name="iSlot"></param>
		/// <param name="nTextOffset"></param>
		/// <param name="btTexts"></param>
		private void AddGridItems(int iSlot,int nTextOffset,byte[] btTexts)
		{
			// The column count comes from the list control, so ModifyListControl must have applied
			// any new layout first.
			int nCols = 0;

			if(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
				nCols = ((ListControlMob)m_controls[iSlot].control).GetCols();
			else
				nCols = ((ListControl)m_controls[iSlot].control).GetCols();
			// ExtractGridItems splits the text into cells using the column count just read.
			string[] sItems = PackStruct.ExtractGridItems(nTextOffset, btTexts, nCols);
			Control oControl = m_controls[iSlot].control;
			if(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
				((ListControlMob)oControl).SetData(sItems);
			else
				((ListControl)oControl).SetData(sItems);
		} // procedure
		/// <summary>
		/// Add items to combobox
		/// </summary>
		/// <param name="iSlot"></param>
		/// <param name="nTextOffset"></param>
		/// <param name="btTexts"></param>
		private void AddComboboxItems(int iSlot,int nTextOffset,byte[] btTexts)
		{
			// Existing items are cleared first, so each reply fully replaces the combo box
			// contents.
			string[] sItems = PackStruct.ExtractComboItems(nTextOffset, btTexts);
			DropDownList cbbox = (DropDownList)m_controls[iSlot].control;
			ListItemCollection lcItems = cbbox.Items;
			lcItems.Clear();
			for(int i=0;i<sItems.Length;i++)
			{
				lcItems.Add(sItems[i]);
			} // for
		} // procedure
		/// <summary>
		/// Extract focus control location
		/// </summary>
		/// <param name="sText"></param>
		private void ExtractJSControls(string sText)
		{
			int nStart;
			int nEnd;
			int nIdx;
			int nCtrlId;
			int nCtrlIdx;

			// extract control locations
			nStart = sText.IndexOf("[[JSCRIPTCTRL]]");
			nEnd = sText.IndexOf("[[/JSCRIPTCTRL]]");
			if(nStart == -1 || nEnd == -1) return;
			// The section runs from the start of the opening tag up to the closing tag, so the
			// opening tag stays in sValues but no CTRLID marker can match inside it.
			string sValues = sText.Substring(nStart, nEnd-nStart);
			// get control location
			string sVal;
			string sVal2;
			string sAttrName;
			string sAttrVal;
			// Example: "[[CTRLID=5]]onclick=go()[[CTRLID=7]]title=x" gives control 5 the attribute
			// onclick with value go(), then control 7 the attribute title with value x.
			nStart = sValues.IndexOf("[[CTRLID=");
			while(nStart != -1) {
				// Each pass drops everything up to and including the marker, so nStart always
				// refers to the current, shortened string.
				sValues = sValues.Substring(nStart+"[[CTRLID=".Length);
				nEnd = sValues.IndexOf("]]");
				sVal = sValues.Substring(0, nEnd);
				// int.Parse throws on a control ID that is not a number.
				nCtrlId = int.Parse(sVal);
				nStart = sValues.IndexOf("[[CTRLID=");
				// The last entry takes the rest of the section; earlier entries stop at the next
				// marker.
				if(nStart == -1) {
					sVal2 = sValues.Substring(nEnd+2);
				}
				else {
					sVal2 = sValues.Substring(nEnd+2, nStart-nEnd-2);
				} // if
				// The attribute name ends at the first '=', so the value itself may contain
				// further '=' signs.
				nIdx = sVal2.IndexOf("=");
				if(nIdx != -1) {
					sAttrName = sVal2.Substring(0, nIdx);
					sAttrVal = sVal2.Substring(nIdx+1);
				} // if
				else {
					sAttrName = "";
					sAttrVal = "";
				} // if
				// Unknown control IDs and entries without '=' are skipped; literal labels and file
				// inputs take no attributes.
				if((nCtrlIdx = FindCtrlID(nCtrlId)) != -1 && sAttrName.Length > 0) {
					switch(m_controls[nCtrlIdx].nType) {
						case FenmeroControlType.FENMERO_CTRL_LABEL :
							if((m_controls[nCtrlIdx].dwFlags1 & ProtoFld.WF_CA_ART_HTMLLINK) == ProtoFld.WF_CA_ART_HTMLLINK) {
								if((m_controls[nCtrlIdx].dwFlags1 & ProtoFld.WF_CA_ART_HTMLLINK2) == ProtoFld.WF_CA_ART_HTMLLINK2) {
									HyperLink hlink = (HyperLink)m_controls[nCtrlIdx].control;
									hlink.Attributes.Add(sAttrName, sAttrVal);
								}
								else {
									LinkButton lbtn = (LinkButton)m_controls[nCtrlIdx].control;
									lbtn.Attributes.Add(sAttrName, sAttrVal);
								}
							} 
							else if((m_controls[nCtrlIdx].dwFlags1 & ProtoFld.WF_CA_ART_LTRLLABEL) == ProtoFld.WF_CA_ART_LTRLLABEL) {
							}
							else {
								Label label = (Label)m_controls[nCtrlIdx].control;
								label.Attributes.Add(sAttrName, sAttrVal);
							}
							break;
						case FenmeroControlType.FENMERO_CTRL_WINPICTR :
							PictureControl wpicture = (PictureControl)m_controls[nCtrlIdx].control;
							wpicture.Attributes.Add(sAttrName, sAttrVal);
							break;
						case FenmeroControlType.FENMERO_CTRL_BUTTON :
							if((m_controls[nCtrlIdx].dwFlags1 & ProtoFld.WF_CA_ART_WEBBUTTON) == ProtoFld.WF_CA_ART_WEBBUTTON) {
								Button button = (Button)m_controls[nCtrlIdx].control;
								button.Attributes.Add(sAttrName, sAttrVal);
							}
							else {
								HtmlButton hbutton = (HtmlButton)m_controls[nCtrlIdx].control;
								hbutton.Attributes.Add(sAttrName, sAttrVal);
							} // if
							break;
						case FenmeroControlType.FENMERO_CTRL_EDIT :
						case FenmeroControlType.FENMERO_CTRL_PASSWORD :
							if((m_controls[nCtrlIdx].dwFlags1 & ProtoFld.WF_USER_HANDLEFILE) == ProtoFld.WF_USER_HANDLEFILE) {
							}
							else {
								TextBox tbox = (TextBox)m_controls[nCtrlIdx].control;
								tbox.Attributes.Add(sAttrName, sAttrVal);
							} // if
							break;
						case FenmeroControlType.FENMERO_CTRL_CHECKBOX :
							CheckBox cbox = (CheckBox)m_controls[nCtrlIdx].control;
							cbox.Attributes.Add(sAttrName, sAttrVal);
							break;
						case FenmeroControlType.FENMERO_CTRL_RADIOBUTTON :
							RadioButton rbutton = (RadioButton)m_controls[nCtrlIdx].control;
							rbutton.Attributes.Add(sAttrName, sAttrVal);
							break;
						case FenmeroControlType.FENMERO_CTRL_TABCTRL :
							((TabControl)m_controls[nCtrlIdx].control).Attributes.Add(sAttrName, sAttrVal);
							break;
						case FenmeroControlType.FENMERO_CTRL_BITMAP :
							if((m_controls[nCtrlIdx].dwFlags1 & ProtoFld.WF_CA_ART_HTMLLINK) == ProtoFld.WF_CA_ART_HTMLLINK) {
								HyperLink hlink = (HyperLink)m_controls[nCtrlIdx].control;
								hlink.Attributes.Add(sAttrName, sAttrVal);
							}
							else {
								Image simage = (Image)m_controls[nCtrlIdx].control;
								simage.Attributes.Add(sAttrName, sAttrVal);
							} // if
							break;
					} // switch
				} // if
			} // while
		} // procedure
		/// <summary>
		/// Extract JavaScript
		/// </summary>
		/// <param name="sText"></param>
		private void ExtractJScriptFile(string sText)
		{
			int nStart;
			int nEnd;
			int nTagLen = 15;	//strlen("[[JSCRIPTFILE]]");
			int nIdx;

			// The flag is cleared before the tag check, so a reply without the section leaves the
			// previous script but no BodyOnLoad call.
			nStart = sText.IndexOf("[[JSCRIPTFILE]]");
			nEnd = sText.IndexOf("[[/JSCRIPTFILE]]");
			m_bBodyOnLoad = false;
			if(nStart == -1 || nEnd == -1) return;
			// The text between the tags is the raw script.
			string sVal = sText.Substring(nStart+nTagLen, nEnd-nStart-nTagLen);
			m_sScript = sVal;
			m_sScript = m_sScript.Trim();
			// Only non-empty script is wrapped in a script element; whitespace-only script leaves
			// m_sScript empty.
			if(m_sScript.Length > 0)
				m_sScript = "<script language=javascript> "+m_sScript+" </script>";
			// Example: "function BodyOnLoad() {...}" finds the name at 9, takes the first 8
			// characters, "function", and sets the flag; a script that starts with the name, at
			// index 0, never sets it.
			if((nIdx = sVal.IndexOf("BodyOnLoad()")) > 0) {
				// Substring drops the character before the name, and the empty character array
				// makes TrimEnd remove trailing whitespace.
				sVal = sVal.Substring(0, nIdx-1).TrimEnd(new char[] { });
				if(sVal.Length >= 8 && sVal.Substring(sVal.Length-8) == "function")
					m_bBodyOnLoad = true;
			} // if
		} // procedure
		/// <summary>
		/// Extract window title
		/// </summary>
		/// <param name="sText"></param>
		private void ExtractTitle(string sText)
		{
			int nStart;
			int nEnd;
			int nTagLen = 10;	// strlen("[[WINDOW]]");

			// The title is taken from the first opening tag and the first closing tag.
			nStart = sText.IndexOf("[[WINDOW]]");
			nEnd = sText.IndexOf("[[/WINDOW]]");
			if(nStart == -1 || nEnd == -1) return;
			string sVal = sText.Substring(nStart+nTagLen, nEnd-nStart-nTagLen);
			m_sTitle = sVal;
			m_sTitle = m_sTitle.Trim();
		} // procedure
		/// <summary>
		/// Extract interested information from HTML
		/// </summary>
		/// <param name="sText"></param>
		private void ExtractJavaScripts(string sText)
		{
			// Title, control attributes and script come from the same dialog text, each looking
			// for its own tags.
			ExtractTitle(sText);
			ExtractJSControls(sText);
			ExtractJScriptFile(sText);
		} // procedure
		/// <summary>
		/// Set texts on window
		/// </summary>
		/// <param name="nTextOffset"></param>
		/// <param name="btTexts"></param>
		private void SetDlgTexts(int nTextOffset, byte[] btTexts)
		{
			// An offset of -1 means the host sent no dialog text.
			if(nTextOffset == -1)
				return;
			int nSize = 0;
			int i;
			// The dialog text ends at the first zero byte or at the end of the text area.
			for(i=nTextOffset;i<btTexts.Length;i++)
			{
				if(btTexts[i] == 0) break;
				nSize++;
			} // for
			byte[] btText = new byte[nSize];
			PackStruct.MemCopy(btTexts, nTextOffset, btText, 0, nSize);
			string sVal = CvtAnsiToString.Cvt(btText);
			ExtractJavaScripts(sVal);
		} // procedure
		/// <summary>
		/// Set each control on a form window
		/// </summary>
		/// <param name="ctrls"></param>
		/// <param name="btTexts"></param>
		/// <returns></returns>
		private int SetControlDataX(ControlData[] ctrls, byte[] btTexts)
		{
			// set control values
			for(int i=0;i<ctrls.Length;i++)
			{
				int nJ;
				// Text is set before state, so combo box and list items exist before SetItemState
				// selects an index among them.
				if((nJ = FindCtrlID(ctrls[i].nCtrlID)) != -1)
				{
					if(ctrls[i].nTextOffset >= 0)
						SetItemText(nJ, ctrls[i].nTextOffset, btTexts);
					SetItemState(ctrls[i], nJ);
				} // if
				else if(ctrls[i].nCtrlID == -9999) {
					// An entry with ID -9999 matches no control and carries the dialog text with
					// title, attributes and script.
					SetDlgTexts(ctrls[i].nTextOffset, btTexts);
				}
			} // for
			// set control visibility
			for(int i=0;i<m_controls.Length;i++)
			{
				// Visibility runs in a second pass after every bVisible is set, because a
				// control's visibility depends on its parents' flags.
				SetVisibleState(i);
				// special code for table color
				SetTableColor(i);
			} // for
			return(0);
		} // procedure
		/// <summary>
		/// Get text from offset
		/// </summary>
		/// <param name="iSlot"></param>
		/// <param name="nTextOffset"></param>
		/// <param name="btTexts"></param>
		/// <returns></returns>
		private string GetItemText(int iSlot, int nTextOffset,byte[] btTexts)
		{
			int nSize = 0;
			int i;
			for(i=nTextOffset;i<btTexts.Length;i++)
			{
				if(btTexts[i] == 0) break;
				nSize++;
			} // for
			byte[] btText = new byte[nSize];
			PackStruct.MemCopy(btTexts, nTextOffset, btText, 0, nSize);
			return(CvtAnsiToString.Cvt(btText));
		} // procedure
		/// <summary>
		/// For frame support
		/// </summary>
		/// <param name="btResult"></param>
		/// <returns></returns>
		public string MakeFrameCtrlData(byte[] btResult)
		{
			// Builds "KR<id>|0|<text>" for every control with text, joined by '|'; example:
			// control 5 with "abc" and control 9 with "" give "KR5|0|abc|KR9|0|".
			string sText = "";
			ProtoFld pRes = new ProtoFld();
			PackStruct pct = new PackStruct();

			pRes.FromByte(btResult);
			if(pRes.nControls > 0) {
				// extract dialog parameters from server
				ControlData[] ctrls = pct.ExtractControls(pRes, btResult);
				// The text area follows the control records; example: records at offset 40, 3
				// controls and a record size of 32 put it at 136, so a 200-byte reply has 64 bytes
				// of text.
				int nSize = btResult.Length - (pRes.nOffsetControls + pRes.nControls * ProtoFld.T_SIZE_OF_CONTROL);
				byte[] btLastSrc = new byte[nSize];
				PackStruct.MemCopy(btResult, pRes.nOffsetControls + pRes.nControls * ProtoFld.T_SIZE_OF_CONTROL, btLastSrc, 0, nSize);
				for(int i=0;i<ctrls.Length;i++) {
					if(ctrls[i].nTextOffset >= 0) {
						if(sText.Length > 0)
							sText += "|";
						// Text offsets are taken relative to the copied text area, not to the
						// whole reply.
						sText += "KR"+ctrls[i].nCtrlID.ToString();
						sText += "|";
						sText += "0";
						sText += "|";
						sText += GetItemText(i, ctrls[i].nTextOffset, btLastSrc);
					} // if
				} // for
			} // if
			return(sText);
		} // procedure
		/// <summary>
		/// Parse Host Data
		/// </summary>
		/// <param name="btResult"></param>
		/// <returns></returns>
		private int SetControlData(byte[] btResult)
		{
			// Returns 0 when the reply has no controls or after applying them.
			int nRet = 0;
			ProtoFld pRes = new ProtoFld();
			PackStruct pct = new PackStruct();

			pRes.FromByte(btResult);
			if(pRes.nControls > 0) {
				// extract dialog parameters from server
				ControlData[] ctrls = pct.ExtractControls(pRes, btResult);
				int nSize = btResult.Length - (pRes.nOffsetControls + pRes.nControls * ProtoFld.T_SIZE_OF_CONTROL);
				byte[] btLastSrc = new byte[nSize];
				PackStruct.MemCopy(btResult, pRes.nOffsetControls + pRes.nControls * ProtoFld.T_SIZE_OF_CONTROL, btLastSrc, 0, nSize);
				nRet = SetControlDataX(ctrls, btLastSrc);
			} // if
			return(nRet);
		} // procedure
		/// <summary>
		/// Change scroll list format
		/// </summary>
		/// <param name="griddesc"></param>
		private void ModifyListControl(FenmeroGrid[] griddesc)
		{
			// Layout rows arrive grouped by control ID; each new ID gets the whole description
			// array once, and IDs not on the page are skipped.
			int nCtrlID;
			int nIndex;

			nCtrlID = -1;
			for(int i=0;i<griddesc.Length;i++)
			{
				if(nCtrlID != griddesc[i].nCtrlID)
				{
					nCtrlID = griddesc[i].nCtrlID;
					if((nIndex = FindCtrlID(nCtrlID)) != -1)
					{
						if(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
							((ListControlMob)m_controls[nIndex].control).SetNewDesc(griddesc);
						else
							((ListControl)m_controls[nIndex].control).SetNewDesc(griddesc);
					} // if
				} // if
			} // for
		} // function
		/// <summary>
		/// Parse event results
		/// </summary>
		/// <param name="btResult"></param>
		/// <returns></returns>
		private int ParseEventResults(byte[] btResult)
		{
			// Returns -1 for a system error with the message stored in the session, 1 for an exec
			// reply outside message-box mode, and otherwise the result of applying the reply,
			// normally 0.
			ProtoFld pRes = new ProtoFld();
			int nRet = 0;

			pRes.FromByte(btResult);
			int sessionIdx = Global.GetSessionIndex();
			// The high word of the opcode marks system errors, which stop parsing before anything
			// on the page changes.
			if(PackStruct.HIWORD((uint)pRes.nOpCode) == ProtoFld.OpCode.FENMERO_OP_SYSTEM) {
				Global.m_cCommon[sessionIdx].m_session.SetErrorString(pRes.GetErrMsg(btResult));
				return(-1);
			}
			// An exec reply when no message box is pending is reported as 1, which ExecuteEvent
			// turns into a quit request.
			if(!Global.m_cCommon[sessionIdx].m_session.m_bDoMsgBox && pRes.nOpCode == ProtoFld.OpCode.FENMERO_OP_EXEC) {
				return(1);
			} // if
			// Grid layouts are applied before control data, so AddGridItems reads the new column
			// counts.
			if(pRes.nGridRows > 0)
			{
				ModifyListControl(Global.m_cCommon[sessionIdx].m_session.m_c.m_grid);
			} // if
			if(pRes.nControls > 0) {
				// set control data
				nRet = SetControlData(btResult);
			} // if
			// When the reply also loads a page, LoadPage's result replaces the one from
			// SetControlData.
			if(pRes.nExecItems > 0) {
				nRet = LoadPage(btResult);
			} // if
			// hooking focus control
			GetCtrlFocus(pRes);
			return(nRet);
		} // procedure
		/// <summary>
		/// Get control focus
		/// </summary>
		/// <param name="pRes"></param>
		private void GetCtrlFocus(ProtoFld pRes)
		{
			// With no control array, m_sFocusID keeps its previous value.
			if(m_controls!=null){
			int nIndex;
			if((nIndex = FindCtrlID(pRes.nCtrlCurr)) != -1)
				m_sFocusID = m_controls[nIndex].control.ID;
			else m_sFocusID = "";
			}
		} // procedure
		/// <summary>
		/// ExtractSpec
		/// </summary>
		/// <param name="sItem"></param>
		/// <returns></returns>
		private string ExtractSpec(string sText, string sItem)
		{
			int nStart;
			int nEnd;
			// Returns the item plus its value up to the next comma or the end; example:
			// "width=300,height=200" with "width=" gives "width=300", and a missing item gives "".
			int nLen = sItem.Length;

			nStart = sText.IndexOf(sItem);
			if(nStart == -1) return("");
			nEnd = sText.IndexOf(",", nStart);
			if(nEnd == -1) nEnd = sText.Length;
			string sVal = sText.Substring(nStart+nLen, nEnd-nStart-nLen);
			return(sItem+sVal);
		} // procedure
		/// <summary>
		/// Load new page
		/// </summary>
		/// <param name="btResult"></param>
		/// <returns></returns>
		private int LoadPage(byte[] btResult)
		{
			// Stores the program, arguments and flags in the session before navigating, so the new
			// dialog page can read them.
			ProtoFld pRes = new ProtoFld();
			PackStruct pct = new PackStruct();

			pRes.FromByte(btResult);
			if(pRes.nExecItems > 0) {
				LoadDesc ld = pct.ExtractLoadPacket(pRes, btResult);
				Global.m_cCommon[Global.GetSessionIndex()].m_session.SetLoadParams(ld.sProgram, ld.sArgs, ld.dwFlags);
				// Any load other than a cascade replaces the current page with a new dialog; a
				// cascade keeps this page and opens another window.
				if(ld.dwFlags != (uint)ProtoFld.LoadFlags.LF_DLGCASCADE) {
					// A debug value of "1" or "yes" redirects with debug=yes kept; any other debug
					// value is handled like none.
					if(System.Web.HttpContext.Current.Request.Params["debug"] != null) 
					{
						if(System.Web.HttpContext.Current.Request.Params["debug"] == "1" ||
							System.Web.HttpContext.Current.Request.Params["debug"].ToString() == "yes") 
						{
							System.Web.HttpContext.Current.Response.Redirect("quararix.aspx?dlg=new&debug=yes");
						}
						else {
						    if(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
						        System.Web.HttpContext.Current.Server.Transfer("quararix.aspx?dlg=new");
						    else
						        System.Web.HttpContext.Current.Response.Redirect("quararix.aspx?dlg=new");
						}
					}
					else {
						// Phone devices are transferred on the server, and other devices get a
						// browser redirect.
						if(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
						    System.Web.HttpContext.Current.Server.Transfer("quararix.aspx?dlg=new");
						else
						    System.Web.HttpContext.Current.Response.Redirect("quararix.aspx?dlg=new");
					}
				} else {
					// The page reads this through GetNewDlg to open the new window with GetSpecs
					// as its features.
					m_sNewDlg = "new";
					m_sSpecs = ld.sSpecs.ToLower();
					if(m_sSpecs.Length > 0) {
						string sSpecs = "";
						// Example: specs "Width=400,Status=yes" are lowercased and become
						// "width=400,toolbar=yes,status=yes,menubar=yes,location=yes,resizable=yes",
						// with defaults for each feature not given; empty specs stay empty.
						if(m_sSpecs.IndexOf("width") != -1) {
							sSpecs += ExtractSpec(m_sSpecs, "width=");
							sSpecs += ",";
						}
						if(m_sSpecs.IndexOf("height") != -1) {
							sSpecs += ExtractSpec(m_sSpecs, "height=");
							sSpecs += ",";
						}
						if(m_sSpecs.IndexOf("toolbar") == -1) {
							sSpecs += "toolbar=yes";
						}
						else {
							sSpecs += ExtractSpec(m_sSpecs, "toolbar=");
						}
						sSpecs += ",";
						if(m_sSpecs.IndexOf("status") == -1) {
							sSpecs += "status=no";
						}
						else {
							sSpecs += ExtractSpec(m_sSpecs, "status=");
						}
						sSpecs += ",";
						if(m_sSpecs.IndexOf("menubar") == -1) {
							sSpecs += "menubar=yes";
						}
						else {
							sSpecs += ExtractSpec(m_sSpecs, "menubar=");
						}
						sSpecs += ",";
						if(m_sSpecs.IndexOf("location") == -1) {
							sSpecs += "location=yes";
						}
						else {
							sSpecs += ExtractSpec(m_sSpecs, "location=");
						}
						sSpecs += ",";
						if(m_sSpecs.IndexOf("resizable") == -1) {
							sSpecs += "resizable=yes";
						}
						else {
							sSpecs += ExtractSpec(m_sSpecs, "resizable=");
						}
						m_sSpecs = sSpecs;
					} // if
				} // if
			} // if
			return(0);
		} // procedure
		/// <summary>
		/// Send Event
		/// </summary>
		/// <param name="dwDlgID"></param>
		/// <param name="controls"></param>
		/// <param name="iMsg"></param>
		/// <param name="wp"></param>
		/// <param name="lp"></param>
		/// <param name="nFlags"></param>
		/// <returns></returns>
		public bool ExecuteEvent(uint dwDlgID, FenmeroControl[] controls, int iMsg, int wp, int lp, int nFlags)
		{
			// Sends one event: it captures control state, sends the packet through the session
			// connection, then parses the reply or navigates away on failure; it always returns
			// true.
			PackStruct pct = new PackStruct();
			ProtoFld pkt = new ProtoFld();
			Fenmero.Structs.Event ev = new Fenmero.Structs.Event();
			int nRet = -1;

			m_controls = controls;
			m_dwDlgID = dwDlgID;
			// Device events and pages without controls skip state capture; a change event that is
			// not a scroll clears the flags without comparing, so controls go out unmodified.
			if(controls!=null && iMsg != ProtoFld.EventType.FENMERO_E_DEVICE)
			{
				CompareState((iMsg == ProtoFld.EventType.FENMERO_E_CHANGE && nFlags != ProtoFld.EventChangeType.FENMERO_E_C_SCROLL) ? false : true);
			} // if
			// event dispatch
			pkt.dwDlgID = m_dwDlgID;
			ev.uiMsg = iMsg;
			ev.wp = wp;
			ev.lp = lp;
			// The reload flag is set before the reply is parsed, because SetItemState reads it
			// while applying list states.
			m_bReloadMsg = false;
			if(iMsg == ProtoFld.EventType.FENMERO_E_CHANGE && wp == ProtoFld.EventChangeType.FENMERO_E_C_RELOADME)
				m_bReloadMsg = true;
			// The packet carries the dialog ID, the event, the control records and the text block
			// built by CompareState.
			if(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_c.Event(pct.MakeControlPacket(pkt, ev, m_controls, m_btTextBlock))) {
				// Button-up and resend events do not parse a reply and count as success.
				switch(iMsg) {
					case ProtoFld.EventType.FENMERO_E_LBUTTONUP :
					case ProtoFld.EventType.FENMERO_E_SENDRESEND :
						nRet = 0;
						break;
					default :
						nRet = ParseEventResults(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_c.m_btResult);
						break;
				} // switch
			} // if
			// A failed send or a system error goes to the boot dialog when the session's boot flag
			// is 0, and to the error page otherwise.
			if(nRet == -1)
			{
				if(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_nBootFlag == 0) {
					string url = string.Format("quararix.aspx?dlg={0}", Global.m_cCommon[Global.GetSessionIndex()].m_session.GetBootDlg());
					System.Web.HttpContext.Current.Response.Redirect(url);
				}
				else {
					System.Web.HttpContext.Current.Server.Transfer("SysErr.aspx");
				}
			} // if
			// A quit request stays set for later CodeQuit calls.
			if(nRet == 1) m_bQuit = true;
			return(true);
		} // procedure
		/// <summary>
		/// Code quit request
		/// </summary>
		/// <returns></returns>
		public bool CodeQuit()
		{
			return(m_bQuit);
		} // procedure
		/// <summary>
		/// Continue event
		/// </summary>
		/// <param name="dwDlgID"></param>
		/// <param name="controls"></param>
		/// <param name="iReplyCode"></param>
		/// <returns></returns>
		public bool ContinueEvent(uint dwDlgID, FenmeroControl[] controls, int iReplyCode)
		{
			// Answers a pending host request with a reply code; no control state is captured, and
			// the reply is parsed as for ExecuteEvent.
			int nRet = -1;
			m_controls = controls;
			m_dwDlgID = dwDlgID;

			PackStruct pct = new PackStruct();
			ProtoFld pkt = new ProtoFld();
			pkt.dwDlgID = m_dwDlgID;

			if(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_c.ContinueEvent(m_dwDlgID, iReplyCode)) {
				nRet = ParseEventResults(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_c.m_btResult);
			} // if
			// Any failure, including a system error reply, transfers to the error page.
			if(nRet == -1) {
				System.Web.HttpContext.Current.Server.Transfer("SysErr.aspx");
			}
			return(true);
		} // procedure
		/// <summary>
		/// Get control focus variable
		/// </summary>
		/// <returns></returns>
		public string GetFocus()
		{
			return(m_sFocusID);
		} // procedure
		/// <summary>
		/// GetNewDlg()
		/// </summary>
		public string GetNewDlg() { return(m_sNewDlg);	}
		/// <summary>
		/// GetSpecs()
		/// </summary>
		/// <returns></returns>
		public string GetSpecs() { return(m_sSpecs); }
		/// <summary>
		/// Set list control selection items
		/// </summary>
		/// <param name="controls"></param>
		/// <param name="sStr"></param>
		public void SetListControlSel(FenmeroControl[] controls, string sStr)
		{
			// Parses "id=sel" pairs separated by commas; example: "12=3,15=0" sets list 12 to 3
			// and list 15 to 0, and an empty string changes nothing.
			if(sStr.Length == 0) return;
			string sSel;
			int nIdx;
			int nIdx2;
			int nCtrlID;
			int nCurSel;

			m_controls = controls;
			// The loop ends after the piece that has no comma after it, so the last pair is also
			// handled.
			do {
				if((nIdx = sStr.IndexOf(",")) != -1) {
					sSel = sStr.Substring(0, nIdx);
					sStr = sStr.Substring(nIdx+1);
				} // if
				else {
					sSel = sStr;
				} // if
				// int.Parse throws on non-numeric parts; a piece without '=' uses ID -1, which
				// FindCtrlID looks up like any other.
				if((nIdx2 = sSel.IndexOf("=")) != -1) {
					nCtrlID = int.Parse(sSel.Substring(0, nIdx2));
					nCurSel = int.Parse(sSel.Substring(nIdx2+1));
				} // if
				else {
					nCtrlID = -1;
					nCurSel = -1;
				} // if
				if((nIdx2 = FindCtrlID(nCtrlID)) >= 0) {
					if(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
						((ListControlMob)m_controls[nIdx2].control).SetCurSelInternal(nCurSel);
					else
						((ListControl)m_controls[nIdx2].control).SetCurSelInternal(nCurSel);
				} // if
			} while(nIdx != -1);
		} // procedure
		/// <summary>
		/// Get list control selection items
		/// </summary>
		/// <returns></returns>
		public string GetListControlSel()
		{
			// Lists only list controls whose internal selection is above 0, writing it minus one;
			// example: internal 4 on control 12 gives "12=3". It uses the control array from the
			// last call that set it.
			string sSel = "";
			string sResult = "";

			for(int i=0;i<m_controls.Length;i++){
				if(m_controls[i].nType == FenmeroControlType.FENMERO_CTRL_LISTCTRL) {
					if(Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice) {
						// Phone devices read the selection from the mobile list class, others from
						// the desktop one.
						if(((ListControlMob)m_controls[i].control).GetCurSelInternal() > 0) {
							if(sResult.Length > 0)
								sResult += ",";
							sSel = string.Format("{0}={1}", m_controls[i].nCtrlID.ToString(), ((ListControlMob)m_controls[i].control).GetCurSelInternal()-1);
							sResult += sSel;
						} // if
					}
					else if(((ListControl)m_controls[i].control).GetCurSelInternal() > 0) {
						if(sResult.Length > 0)
							sResult += ",";
						sSel = string.Format("{0}={1}", m_controls[i].nCtrlID.ToString(), ((ListControl)m_controls[i].control).GetCurSelInternal()-1);
						sResult += sSel;
					} // if
				} // if
			} // for
			return(sResult);
		} // procedure
	} // class
} // namespace
