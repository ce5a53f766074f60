/*
 * Turns an array of FenmeroControl descriptors, each with a numeric type code, flag bits,
 * coordinates and colour and font IDs, into ASP.NET server controls for one page. ModifyWindow
 * styles the page body and decides whether layout is absolute. MakeForm then builds a control for
 * each descriptor and either positions each one with CSS or, in flow layout, derives grid columns
 * and rows from the coordinates and nests the controls in HTML tables through AddToTable. Colours
 * and fonts are resolved by ID against tables held in the current session, found through
 * Global.GetSessionIndex. The descriptors are written back as the work proceeds: fields such as
 * control, nParentID, nTableCell, nTableRow, nColSpan and spc_rows are set here and read by later
 * steps.
 */
using System;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Fenmero.Structs;
using Fenmero.MemOp;

namespace QUARARIX
{
    public class Form
    {
        /// <summary>
        /// Size of the list of distinct parent IDs in FindTablePositions, so a form may hold at
        /// most this many distinct containers, the top level (ID 0) included.
        /// </summary>
        const int MAX_CONTAINERS = 100;

        /// <summary>
        /// Used by FindWidest: a control counts toward the current column's width only when its x
        /// is less than the leftmost unassigned x plus this.
        /// </summary>
        const int XSPAN = 4; // Maximum distance for expansion columns
        /// <summary>
        /// Row band in FindTablePositionsX: controls whose y is at most the topmost unassigned y
        /// plus this share a row; frames use 2 instead.
        /// </summary>
        const int YSPAN = 5; // Maximum distance for expansion rows

        /// <summary>
        /// Used by Width for every type except -1, e.g. cx 100 becomes 140 px; CheckLeadingColSpace
        /// also uses it for the leading gap.
        /// </summary>
        const double WFACT = 1.4; // multiplier - WBT width to HTML width
        /// <summary>
        /// Used by Width(-1, ...) for column cell widths in AddToTable, e.g. a widest control of cx
        /// 100 gives (100 + 5) * 1.6 = 168 px.
        /// </summary>
        const double CELLFACT = 1.6; // multiplier - cell width less white space

        // Y-factors for size of text areas, view over PC and Phone
        const double HFACT = 2.0;
        /// <summary>
        /// Besides text-area heights on small non-phone devices, MapX and MapY scale every absolute
        /// position and size by this factor.
        /// </summary>
        const double HFACT_PDA = 1.5;
        
        /// <summary>
        /// Also the divisor for multi-line rows (cy 56 gives 4 rows) and for spacer rows in
        /// CheckSpace, and the offset used inside tab containers.
        /// </summary>
        const int CYSPACE = 14; // White space under textbox

        /// <summary>
        /// Set by ModifyWindow and copied at the start of MakeForm, so ModifyWindow has to run
        /// first; true places each control with absolute CSS, false lays them out in nested tables.
        /// </summary>
        bool m_bUsePosition = false;
        
        // Construction
		public Form()
		{
        }

        /// <summary>
        /// Splits at the first comma: part 1 is the text before it, any other part number the text
        /// after it, e.g. "logo.gif,Home" gives "logo.gif" and "Home". Without a comma the whole
        /// text comes back unless the requested part and the default part are 1 and 2 in either
        /// order, in which case the result is empty, so "logo.gif" asked for part 2 with default 1
        /// gives "".
        /// </summary>
        public static string SplitText(string sText, int nPart, int nDefPart)
        {
            int nIndex = sText.IndexOf(',');
            if (nIndex < 0)
            {
                if ((nPart == 1 && nDefPart == 2) || (nPart == 2 && nDefPart == 1))
                {
                    return "";
                }
                return sText;
            }
            else
            {
                if (nPart == 1)
                {
                    return sText.Substring(0, nIndex);
                }
                return sText.Substring(nIndex + 1);
            }

        }

        /// <summary>
        /// Applies the window descriptor to the page body: background image and colour, the layout
        /// mode MakeForm will use, and an onload call passing the session timeout and "pc" or "pda"
        /// to the client script InitialCheck. Always returns true.
        /// </summary>
        public bool ModifyWindow(System.Web.UI.HtmlControls.HtmlControl theBody, WindowDesc w)
        {
            int nSes = Global.GetSessionIndex();

            // An empty image name sets no background image.
            if (w.sBkgImage.Length > 0)
            {
                // Small devices get the image as a CSS style; other browsers get the body's
                // background attribute.
                if (Global.m_cCommon[nSes].m_session.m_bSmallDevice)
                {
                    theBody.Style.Add("background-image", Global.m_cCommon[nSes].m_gen.MakeImageURL(w.sBkgImage));
                }
                else
                {
                    theBody.Attributes.Add("background", Global.m_cCommon[nSes].m_gen.MakeImageURL(w.sBkgImage));
                }
            }

            // Colour ID 0 means no colour; an ID missing from the session table also leaves the
            // body unchanged.
            if (w.nClrb != 0)
            {
                FenmeroColor wc = null;
                wc = FindColor(w.nClrb);
                if (wc != null)
                {
                    // Color.Name of a colour built from components is its ARGB hex text, so
                    // dropping the first two characters removes the alpha, e.g. 255,0,0 gives
                    // "ffff0000" and then "ff0000".
                    theBody.Style.Add("background-color", "#" + Color.FromArgb(wc.red, wc.green, wc.blue).Name.Substring(2));
                    // The bgColor attribute gets the same hex value without the leading '#'.
                    theBody.Attributes.Add("bgColor", Color.FromArgb(wc.red, wc.green, wc.blue).Name.Substring(2));
                }
            }

            // Small devices always get flow layout (tables); other browsers follow the
            // descriptor's flow-layout setting.
            if (Global.m_cCommon[nSes].m_session.m_bSmallDevice)
            {
                m_bUsePosition = false;
            }
            else
            {
                m_bUsePosition = !w.bUseFlowLayout;
            }

            string xss = "pc";
            if (Global.m_cCommon[nSes].m_session.m_bSmallDevice)
            {
                xss = "pda";
            }


            // The timeout and device kind are inserted between single quotes as string arguments
            // of the script call.
            theBody.Attributes.Add("onload", "InitialCheck('" + Global.m_cCommon[nSes].m_session.GetSessionTimeOut() + "','" + xss + "');");

            return true;
        }

        // Build form 
        public bool MakeForm(PlaceHolder placeholder, uint dwDlgID, FenmeroControl[] controls, FenmeroGrid[] griddes)
        {
            // Builds one server control per descriptor by switching on nType and stores it in the
            // descriptor's control field. In absolute mode each control is positioned and added to
            // the placeholder at once; otherwise the whole array is laid out in tables after the
            // loop. The page behind the placeholder must be a MainForm, whose handlers receive the
            // button, text, list and check events wired below.
            int ii;
            MainForm form;
            // True until a radio button starts a group; every non-radio control resets it, so each
            // unbroken run of radio descriptors shares one group name: radio, radio, edit, radio
            // gives Group1, Group1, Group2.
            bool bFirst = true;
            string sGroupName = "";
            int nGroup = 1; // count of radio button groups
            // Copied once here; the drop-down case reads the field itself, which holds the same
            // value.
            bool bUsePos = m_bUsePosition;
            int nSes = Global.GetSessionIndex();

            form = (MainForm) placeholder.Page;
            for (ii = 0; ii < controls.Length; ii++)
            {
                if (controls[ii].nType != 21058) 
                {
                    bFirst = true;
                }
                switch (controls[ii].nType)
                {
                    // Static text becomes a HyperLink, a LinkButton, a phone link Label, a Literal
                    // or a plain Label, chosen by the hyperlink flag 0x0800, then the 0x2000 bit,
                    // then the HTML-tag flag 0x4000000.
                    case 84: // Static
                        // Every candidate control is created up front; only the one stored in
                        // control is used.
                        bool bHyperLink = false;
                        Label l = new Label();
                        HyperLink h = new HyperLink();
                        LinkButton lb = new LinkButton();
                        Literal hl = new Literal();
                        string sTemp;
                        // The marker is removed from sText itself, so the stored text changes too.
                        // The CSS class is set at the end, once the control type is known; an HTML
                        // tag is a Literal, which has no class.
                        if (controls[ii].sText.StartsWith("[[HTLINK]]"))
                        {
                            controls[ii].sText = controls[ii].sText.Substring("[[HTLINK]]".Length);
                            bHyperLink = true;
                        }
                        if ((controls[ii].dwFlags1 & 0x0800) == 0x0800) // Hyperlink
                        {
                            // Without 0x2000 the link is a plain HyperLink whose text and target
                            // come from "text,url" in sText.
                            if ((controls[ii].dwFlags1 & 0x2000) != 0x2000)
                            {
                                sTemp = controls[ii].sText;
                                // A leading '@' is dropped before the split, e.g. "@Help,help.htm"
                                // shows "Help" and links to "help.htm".
                                if (sTemp.Length > 0 && sTemp[0] == '@')
                                {
                                    sTemp = sTemp.Substring(1);
                                }
                                // Setting 0x100 records that this descriptor holds a HyperLink, so
                                // SetAbsPosition casts to HyperLink rather than LinkButton.
                                controls[ii].dwFlags1 = (int)(controls[ii].dwFlags1 | 0x100);
                                h.Text = Form.SplitText(sTemp, 1, 1);
                                h.NavigateUrl = Form.SplitText(sTemp, 2, 1);
                                // With no comma there is no URL (part 2 with default 1 is empty),
                                // so the link is styled as plain text with the TextHyper class.
                                if (h.NavigateUrl.Length == 0)
                                {
                                    h.CssClass = "TextHyper";
                                }
                                // A clear 0x0008 bit means no tab stop, so the control is taken
                                // out of the tab order; the same test recurs for most types below.
                                if ((controls[ii].dwFlags1 & 0x0008) != 0x0008)
                                {
                                    h.TabIndex = -1;
                                }
                                controls[ii].control = h;

                                h.ForeColor = GetColor(controls[ii], true, h.ForeColor);
                                h.BackColor = GetColor(controls[ii], false, h.BackColor);

                                HandleFont(controls[ii], h.Font);
                            }
                            else if ((Global.m_cCommon[nSes].m_session.m_bPhoneDevice) && ((controls[ii].dwFlags1 & 0x2000) == 0x2000))
                            {
                                l = new Label();
                                uint x = 0;
                                string sCurForm = Global.m_cCommon[nSes].m_session.GetCurForm(ref x);
                                l.Text = "<a href='quararix.aspx?dlg=" + sCurForm + "&link_click=true&ctrl=" + controls[ii].nCtrlID + "'>" + controls[ii].sText + "</a>";
                                controls[ii].control = l;
                            }
                            else
                            {
                                // Otherwise a LinkButton posts back to ButtonX_Click; its ID is
                                // "A" plus the control ID rather than the usual "KR" prefix.
                                lb.Text = controls[ii].sText;
                                controls[ii].control = lb;
                                if ((controls[ii].dwFlags1 & 0x0008) != 0x0008)
                                {
                                    lb.TabIndex = -1;
                                }
                                lb.Click += new System.EventHandler(form.ButtonX_Click);

                                lb.ForeColor = GetColor(controls[ii], true, lb.ForeColor);
                                lb.BackColor = GetColor(controls[ii], false, lb.BackColor);

                                lb.ID = "A" + controls[ii].nCtrlID;

                                HandleFont(controls[ii], lb.Font);
                            }
                        }
                        else if ((controls[ii].dwFlags1 & 0x4000000) == 0x4000000) // HTML TAG
                        {
                            // The text goes out as markup unchanged; the Literal gets no colour,
                            // font or position.
                            hl.Text = controls[ii].sText;
                            controls[ii].control = hl;
                            hl.ID = String.Format("KR{0}", controls[ii].nCtrlID);
                        }
                        else
                        {
                            int nLsq, nRsq;

                            // Text of the form "[...]caption" shows only what follows the ']' in a
                            // label styled 3px wide, e.g. "[x]Name" displays "Name"; the ']' must
                            // come after the first '['.
                            nLsq = controls[ii].sText.IndexOf('[');
                            nRsq = controls[ii].sText.IndexOf(']');
                            if (nLsq != -1 && nRsq > nLsq)
                            {
                                string sHTMLhref = controls[ii].sText.Substring(nLsq, nRsq-nLsq);
                                l.Text = controls[ii].sText.Substring(nRsq+1);
                                l.Style.Add("width", "3px");
                            }
                            else
                            {
                                l.Text = controls[ii].sText;
                            }
                            controls[ii].control = l;

                            HandleFont(controls[ii], l.Font);

                            l.ForeColor = GetColor(controls[ii], true, l.ForeColor);
                            l.BackColor = GetColor(controls[ii], false, l.BackColor);

                            // Besides BackColor, the colour is also written as a CSS
                            // background-color in #rrggbb form, using the same Name trim as
                            // ModifyWindow.
                            if (!l.BackColor.IsEmpty)
                            {
                                l.Style["background-color"] = "#" + l.BackColor.Name.ToString().Substring(2);
                            }

                            // Labels with control IDs of 31500 and up get no ID here, so ASP.NET
                            // assigns one.
                            if (controls[ii].nCtrlID < 31500)
                            {
                                l.ID = String.Format("KR{0}", controls[ii].nCtrlID);
                            }
                            if ((controls[ii].dwFlags1 & 0x0040) == 0x0040) // Right justify 
                            {
                                l.Style.Add("text-align", "right");
                            }
                            if ((controls[ii].dwFlags1 & 0x0020) == 0x0020) // Center
                            {
                                l.Style.Add("text-align", "center");
                            }
                        }

                        if (bHyperLink && controls[ii].control is WebControl)
                        {
                            WebControl myHyperLink = (WebControl)controls[ii].control;
                            myHyperLink.CssClass = "htlink";
                        }
                        break;
                    // The tab control is given the placeholder and its ID, hidden when flag
                    // 0x00800000 is set, and given its tab captions from sText and the selected
                    // tab from dwStateHigh. nColSpan 99 makes its cell span all remaining columns
                    // in AddToTable and keeps it out of column-width calculations.
                    case 21570: // Tab
                        TabControl tab = new TabControl();
                        tab.CreateControl(placeholder, controls[ii].nCtrlID);
                        tab.SetVisible((controls[ii].dwFlags1 & 0x00800000) == 0);
                        tab.SetTabs(controls[ii].sText);
                        tab.SetCurSel(controls[ii].dwStateHigh);
                        controls[ii].nColSpan = 99;
                        controls[ii].control = tab;
                        break;
                    // Edits and multi-line edits share this case; flag 0x1000 turns either into a
                    // file-upload input.
                    case 68: // Edit
                    case 17741: // MLE
                        TextBox e = new TextBox();
                        HtmlInputFile f = new HtmlInputFile();
                        if ((controls[ii].dwFlags1 & 0x1000) == 0x1000) // Upload
                        {
                            f.ID = String.Format("KR{0}", controls[ii].nCtrlID);
                            // Width scales cx by 1.4, e.g. cx 100 gives Size 140.
                            f.Size = Width(controls[ii].nType, controls[ii].cx);
                            controls[ii].control = f;
                        }
                        else
                        {
                            e.Text = Fenmero.MemOp.CvtAnsiToString.StripCRLF(controls[ii].sText);
                            // The text box is sized twice: Width in pixels (cx * 1.4) and the HTML
                            // size attribute in characters (cx / 7), e.g. cx 70 gives 98 px and
                            // size 10.
                            e.Width = Width(controls[ii].nType, controls[ii].cx);
                            e.Attributes.Add("size", Size(controls[ii].nType, controls[ii].cx));
                            e.CssClass = "edit";

                        
                            HandleFont(controls[ii], e.Font);

                            e.ForeColor = GetColor(controls[ii], true, e.ForeColor);
                            e.BackColor = GetColor(controls[ii], false, e.BackColor);

                            e.ID = String.Format("KR{0}", controls[ii].nCtrlID);
                            if ((controls[ii].dwFlags1 & 4) == 4) // Read only
                            {
                                e.ReadOnly = true;
                                e.CssClass = "editro";
                            }
                            if ((controls[ii].dwFlags1 & 8) != 8) // No tab stop
                            {
                                e.TabIndex = -1;
                            }
                            // A multi-line box keeps its raw cy as its pixel height, unlike
                            // Height(), which scales it, and gets one row per CYSPACE pixels, e.g.
                            // cy 70 gives 5 rows. On phones its width becomes 80% of the
                            // container.
                            if (controls[ii].nType == 17741) // MultiLine
                            {
                                e.TextMode = TextBoxMode.MultiLine;
                                e.Height = (int)controls[ii].cy;
                                e.Rows = controls[ii].cy / CYSPACE;
                                if (Global.m_cCommon[nSes].m_session.m_bPhoneDevice)
                                {
                                    e.Style["width"] = "80%";
                                }
                            }
                            // The password mode is set after the multi-line mode, so it wins when
                            // both apply.
                            if ((controls[ii].dwFlags1 & 0x0800) == 0x0800) // Password
                            {
                                e.TextMode = TextBoxMode.Password;
                                e.Attributes["AutoComplete"] = "Off";
                            }
                            // Auto post-back routes text changes to the page's TextChanged
                            // handler.
                            if ((controls[ii].dwFlags1 & 0x0400) == 0x0400) // Auto post-back
                            {
                                e.AutoPostBack = true;
                                e.TextChanged += new System.EventHandler(form.TextChanged);
                            }
                            controls[ii].control = e;
                            // Runs after the control is stored, because it works on the control
                            // through the FenmeroControl.
                            Exec.GetCookie(controls[ii]);
                        }
                        break;
                    // sText holds "image,second part": the image name goes through MakeImageURL,
                    // and the part after the comma is the link target for a hyperlink icon or the
                    // alternate text for a plain image; with no comma that part is empty.
                    case 16973: // Icon
                        if ((controls[ii].dwFlags1 & 0x0800) == 0x0800) // Hyperlink
                        {
                            HyperLink hi = new HyperLink();
                            hi.ImageUrl = Global.m_cCommon[Global.GetSessionIndex()].m_gen.MakeImageURL(Form.SplitText(controls[ii].sText, 1, 1));
                            hi.NavigateUrl = Form.SplitText(controls[ii].sText, 2, 1);
                            controls[ii].control = hi;
                            if ((controls[ii].dwFlags1 & 0x0008) != 0x0008)
                            {
                                hi.TabIndex = -1;
                            }
                            hi.ID = String.Format("KR{0}", controls[ii].nCtrlID);
                        }
                        else
                        {

                            System.Web.UI.WebControls.Image m = new System.Web.UI.WebControls.Image();
                            m.ImageUrl = Global.m_cCommon[Global.GetSessionIndex()].m_gen.MakeImageURL(Form.SplitText(controls[ii].sText, 1, 1));
                            m.AlternateText = Form.SplitText(controls[ii].sText, 2, 1);
                            // Width and height are set only when flag 0x200000 is present;
                            // otherwise neither is set.
                            if ((controls[ii].dwFlags1 & 0x200000) == 0x200000)
                            {
                                m.Width = Width(controls[ii].nType, controls[ii].cx);
                                m.Height = Height(controls[ii].nType, controls[ii].cy);
                            }
                            m.ID = String.Format("KR{0}", controls[ii].nCtrlID);
                            if ((controls[ii].dwFlags1 & 0x0008) != 0x0008)
                            {
                                m.TabIndex = -1;
                            }
                            controls[ii].control = m;
                        }
                        break;
                    case 16947: // Bitmap
                        // The three booleans passed are the sunken, metafile and hide-picture bits
                        // 0x0004, 0x0100 and 0x0020. A picture with empty text is also taken out
                        // of the tab order, and its ID uses the PC prefix.
                        PictureControl pc = new PictureControl();
                        pc.CreateControl(
                            placeholder,
                            controls[ii].nCtrlID,
                            Width(controls[ii].nType, controls[ii].cx),
                            Height(controls[ii].nType, controls[ii].cy),
                            (controls[ii].dwFlags1 & 0x0004) == 0x0004, // Sunken 
                            (controls[ii].dwFlags1 & 0x0100) == 0x0100, // Metafile 
                            (controls[ii].dwFlags1 & 0x0020) == 0x0020  // Hide picture 
                            );
                        pc.SetText(controls[ii].sText);
                        pc.Enabled = true;
                        pc.ForeColor = GetColor(controls[ii], true, pc.ForeColor);
                        pc.BackColor = GetColor(controls[ii], false, pc.BackColor);

                        HandleFont(controls[ii], pc.Font);
                        pc.ID = String.Format("PC{0}", controls[ii].nCtrlID);
                        if ((controls[ii].dwFlags1 & 0x0008) != 0x0008 || controls[ii].sText == "")
                        {
                            pc.TabIndex = -1;
                        }
                        controls[ii].control = pc;
                        break;
                    case 21058: // Radio
                        RadioButton r = new RadioButton();
                        if (bFirst)
                        {
                            bFirst = false;
                            sGroupName = String.Format("Group{0}", nGroup);
                            nGroup++;
                        }
                        r.GroupName = sGroupName;
                        r.Text = controls[ii].sText;
                        r.Width = Width(controls[ii].nType, controls[ii].cx);

                        r.ForeColor = GetColor(controls[ii], true, r.ForeColor);
                        r.BackColor = GetColor(controls[ii], false, r.BackColor);

                        r.ID = String.Format("KR{0}", controls[ii].nCtrlID);

                        HandleFont(controls[ii], r.Font);
                        if ((controls[ii].dwFlags1 & 0x0040) == 0x0040) // Right justify 
                        {
                            r.TextAlign = TextAlign.Right;
                        }
                        else
                        {
                            r.TextAlign = TextAlign.Left;
                        }
                        if ((controls[ii].dwFlags1 & 0x0008) != 0x0008)
                        {
                            r.TabIndex = -1;
                        }
                        // Notify bit 0x2000 posts back on change to CheckBox_CheckedChanged, the
                        // same handler the check box uses.
                        if ((controls[ii].dwFlags1 & 0x2000) == 0x2000) // Notify 
                        {
                            r.AutoPostBack = true;
                            r.CheckedChanged += new System.EventHandler(form.CheckBox_CheckedChanged);
                        }
                        controls[ii].control = r;
                        break;
                    case 22594: /* Check Box */
                        CheckBox b = new CheckBox();

                        // The caption goes through StripAnd before display, as push-button
                        // captions do.
                        b.Text = Fenmero.MemOp.CvtAnsiToString.StripAnd(controls[ii].sText);

                        b.Width = Width(controls[ii].nType, controls[ii].cx);

                        HandleFont(controls[ii], b.Font);

                        if ((controls[ii].dwFlags1 & 0x0040) == 0x0040) // Right justify 
                        {
                            b.TextAlign = TextAlign.Right;
                        }
                        else
                        {
                            b.TextAlign = TextAlign.Left;
                        }
                        if ((controls[ii].dwFlags1 & 0x0008) != 0x0008)
                        {
                            b.TabIndex = -1;
                        }
                        if ((controls[ii].dwFlags1 & 0x2000) == 0x2000) // Notify 
                        {
                            b.AutoPostBack = true;
                            b.CheckedChanged += new System.EventHandler(form.CheckBox_CheckedChanged);
                        }

                        b.ForeColor = GetColor(controls[ii], true, b.ForeColor);
                        b.BackColor = GetColor(controls[ii], false, b.BackColor);

                        b.ID = String.Format("KR{0}", controls[ii].nCtrlID);

                        controls[ii].control = b;
                        // Exec.GetCookie runs after the control is stored, as for edits and date
                        // entry.
                        Exec.GetCookie(controls[ii]);
                        break;
                    // Only buttons with the notify bit 0x2000 become server Buttons that post back
                    // to ButtonX_Click; the others become an HtmlButton with just text and ID and
                    // no server click handler.
                    case 20546: /* Push button */
                        Button p = new Button();
                        HtmlButton bb = new HtmlButton();
                        if ((controls[ii].dwFlags1 & 0x2000) == 0x2000) 
                        {
                            // Notify 

                            p.Text = Fenmero.MemOp.CvtAnsiToString.StripAnd(controls[ii].sText);

                            p.Width = Width(controls[ii].nType, controls[ii].cx);
                            if ((controls[ii].dwFlags1 & 0x0008) != 0x0008) // No tab stop
                            {
                                p.TabIndex = -1;
                            }
                            p.CssClass = "pushbtn";

                            p.ForeColor = GetColor(controls[ii], true, p.ForeColor);
                            p.BackColor = GetColor(controls[ii], false, p.BackColor);

                            // Buttons whose caption starts with "FrameCmd" are rendered but
                            // hidden, and SetAbsPosition leaves them unpositioned.
                            if (p.Text.StartsWith("FrameCmd"))
                            {
                                p.Style.Add("visibility", "hidden");
                            }

                            HandleFont(controls[ii], p.Font);
                            p.Click += new System.EventHandler(form.ButtonX_Click);

                            p.ID = String.Format("KR{0}", controls[ii].nCtrlID);
                            controls[ii].control = p;
                        }
                        else
                        {
                            bb.InnerText = Fenmero.MemOp.CvtAnsiToString.StripAnd(controls[ii].sText);
                            bb.ID = String.Format("KR{0}", controls[ii].nCtrlID);
                            controls[ii].control = bb;
                        }
                        break;
                    case 17488: /* Date entry */
                        DatePick dp = new DatePick();
                        // The width is cx scaled by 1.4; in absolute mode SetAbsPosition later
                        // sets it to the 1.5-scaled width minus 20.
                        dp.CreateControl(controls[ii].nCtrlID, Width(controls[ii].nType, controls[ii].cx));
                        controls[ii].control = dp;
                        Exec.GetCookie(controls[ii]);
                        break;
                    case 17218: // Combo box
                    case 17221: // Drop down
                        DropDownList dd = new DropDownList();
                        // In absolute mode no width is set here; SetAbsPosition sets it as a CSS
                        // width instead.
                        if (!m_bUsePosition)
                        {
                            dd.Width = Width(controls[ii].nType, controls[ii].cx);
                        }
                        // Drop-downs and list boxes use 0x0800 as the notify bit, not 0x2000 as
                        // buttons, radios and check boxes do.
                        if ((controls[ii].dwFlags1 & 0x0800) == 0x0800) // Notify 
                        {
                            dd.AutoPostBack = true;
                            dd.SelectedIndexChanged += new System.EventHandler(form.List_SelectedIndexChanged);
                        }
                        if ((controls[ii].dwFlags1 & 0x0008) != 0x0008) // No Tab stop
                        {
                            dd.TabIndex = -1;
                        }
                        dd.ForeColor = GetColor(controls[ii], true, dd.ForeColor);
                        dd.BackColor = GetColor(controls[ii], false, dd.BackColor);

                        HandleFont(controls[ii], dd.Font);
                        dd.ID = String.Format("KR{0}", controls[ii].nCtrlID);
                        controls[ii].control = dd;
                        break;
                    case 19522: // List box
                        SelectList list = new SelectList();
                        ListBox ll = new ListBox();
                        // The new-style list is always used; the other flag bits, hidden included,
                        // stay for the Visible and span checks below.
                        controls[ii].dwFlags1 |= 0x0100;
                        if ((controls[ii].dwFlags1 & 0x0100) == 0x0100) // New style list
                        {
                            // The SelectList is given the placeholder and the control ID; no ID is
                            // assigned here.
                            list.CreateControl(placeholder, controls[ii].nCtrlID);
                            controls[ii].control = list;

                            list.ForeColor = GetColor(controls[ii], true, list.ForeColor);
                            list.BackColor = GetColor(controls[ii], false, list.BackColor);

                            HandleFont(controls[ii], list.Font);
                        }
                        else
                        {
                            ll.Width = Width(controls[ii].nType, controls[ii].cx);
                            if ((controls[ii].dwFlags1 & 0x0800) == 0x0800) // Notify 
                            {
                                ll.AutoPostBack = true;
                                ll.SelectedIndexChanged += new System.EventHandler(form.List_SelectedIndexChanged);
                            }
                            if ((controls[ii].dwFlags1 & 0x0008) != 0x0008)  // No tab stop
                            {
                                ll.TabIndex = -1;
                            }
                            ll.ForeColor = GetColor(controls[ii], true, ll.ForeColor);
                            ll.BackColor = GetColor(controls[ii], false, ll.BackColor);

                            HandleFont(controls[ii], ll.Font);
                            ll.ID = String.Format("KR{0}", controls[ii].nCtrlID);
                            controls[ii].control = ll;
                        }
                        break;
                    case 18258: // List control
                        // The plain Control is replaced at once by the loaded user control:
                        // ListControlMob.ascx on phones, ListControl.ascx otherwise, both given
                        // the dialog ID, the grid descriptions and the flags.
                        System.Web.UI.Control uc = new System.Web.UI.Control();
                        if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
                        {
                            uc = (System.Web.UI.Control)form.LoadControl("ListControlMob.ascx");
                            ((ListControlMob)uc).CreateControl(placeholder, dwDlgID, controls[ii].nCtrlID, griddes, controls[ii].dwFlags1);

                            // One display row per 16 pixels of cy, rounded down, e.g. cy 100 gives
                            // 6 rows.
                            int nGridRows;

                            // Calculate number of rows of text which will display under
                            // our hourglass stuff.
                            nGridRows = controls[ii].cy / 16;
                            ((ListControlMob)uc).SetDisplayRows(nGridRows);
                        }
                        else
                        {
                            uc = (System.Web.UI.Control)form.LoadControl("ListControl.ascx");
                            ((ListControl)uc).CreateControl(placeholder, dwDlgID, controls[ii].nCtrlID, griddes, controls[ii].dwFlags1);

                            int nGridRows;

                            // Calculate number of rows of text which will display under
                            // our hourglass stuff.
                            nGridRows = controls[ii].cy / 16;
                            ((ListControl)uc).SetDisplayRows(nGridRows);
                        }
                        // The user control's ID uses the LC prefix.
                        uc.ID = String.Format("LC{0}", controls[ii].nCtrlID);
                        controls[ii].control = uc;
                        break;
                    // AddToTable uses this GroupBox control itself as the Table for the controls
                    // inside the box, and nColSpan 99 gives its cell the remaining columns of its
                    // row.
                    case 18242: // Group box
                        GroupBox gb = new GroupBox();
                        gb.CreateControl(controls[ii].nCtrlID);
                        controls[ii].control = gb;
                        controls[ii].nColSpan = 99;
                        break;
                    case 18002: // Group frame
                    case 18005: // Group box
                        FrameControl gf = new FrameControl();
                        // The flag passed is true only for type 18002, the group frame.
                        gf.CreateControl(controls[ii].nCtrlID, controls[ii].nType == 18002);
                        controls[ii].control = gf;
                        // On phones the frame fills its container; elsewhere it gets the scaled cx
                        // width.
                        if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
                        {
                            gf.Style["width"] = "100%";
                        }
                        else
                        {
                            gf.Width = Width(controls[ii].nType, controls[ii].cx);
                        }
                        break;
                    // A generic box is an empty PlaceHolder; AddToTable nests a table for its
                    // children in its cell when it has visible children. Off phones it spans the
                    // remaining columns.
                    case 22359: // Generic BOX
                        controls[ii].control = new PlaceHolder();
                        if (!Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
                        {
                            controls[ii].nColSpan = 99;
                        }
                        break;
                }

                // Descriptors left with no control get no spans, visibility or position.
                if (controls[ii].control != null)
                {
                    // Flag 0x02000000 forces a full column span and 0x01000000 a row span of 99.
                    if ((controls[ii].dwFlags1 & 0x02000000) == 0x02000000)
                    {
                        controls[ii].nColSpan = 99;
                    }
                    if ((controls[ii].dwFlags1 & 0x01000000) == 0x01000000)
                    {
                        controls[ii].nRowSpan = 99;
                    }

                    // View state is turned off for every generated control; the hidden flag
                    // 0x00800000 makes a control invisible but keeps it in the control tree.
                    controls[ii].control.EnableViewState = false;

                    controls[ii].control.Visible = ((controls[ii].dwFlags1 & 0x00800000) == 0);

                    // Absolute mode adds every control as a direct child of the placeholder
                    // whatever its nParentID; the parent chain only offsets the coordinates.
                    if (bUsePos)
                    {
                        SetAbsPosition(controls, ii);
                        placeholder.Controls.Add((System.Web.UI.Control)controls[ii].control);
                    }
                }
            }
            // The flow-layout order matters: group boxes must adopt the controls inside them
            // before columns and rows are computed per parent, and only then are the tables built,
            // starting from container 0, the top level.
            if (!bUsePos)
            {
                FindGroupBoxRects(controls);
                FindTablePositions(controls);
                AddToTable(placeholder, controls, 0);
            }
            return true;
        }

        /// <summary>
        /// Scales dialog units to pixels: type -1 is passed for table cells and gets CELLFACT,
        /// every real type gets WFACT, e.g. cx 50 gives 80 or 70. The result is truncated toward
        /// zero.
        /// </summary>
        private int Width(int nType, int cx)
        {
            if (nType == -1)
            {
                return (int)(cx * CELLFACT);
            }
            return (int)(cx * WFACT);
        }

        /// <summary>
        /// Only small devices that are not phones use the 1.5 factor; phones and full browsers use
        /// 2.0, e.g. cy 30 gives 45 or 60.
        /// </summary>
        private int Height(int nType, int cy)
        {
            if ((!Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice) && Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bSmallDevice)
            {
                return (int)(cy * HFACT_PDA);
            }
            return (int)(cy * HFACT);
        }

        /// <summary>
        /// Returns cx / 7 as text for the size attribute, using integer division, e.g. cx 100 gives
        /// "14".
        /// </summary>
        private string Size(int nType, int cx)
        {
            String s = "5";
            s = (cx / 7).ToString();
            return s;
        }

        /// <summary>
        /// Returns the array index of the visible child of the container with the smallest x that
        /// has no column yet (nTableCell 0), keeping the first on ties, or -1 when none is left.
        /// FindTablePositionsX calls it repeatedly until it returns -1.
        /// </summary>
        int FindLeftMost(FenmeroControl[] controls, uint nContainerID)
        {
            int nPos = -1;
            for (int ii = 0; ii < controls.Length; ii++)
            {
                if ((IsParent(controls[ii], (int)nContainerID, false)) && (controls[ii].nTableCell == 0) && ((controls[ii].dwFlags1 & 0x00800000) == 0))
                {
                    if (nPos == -1)
                    {
                        nPos = ii;
                    }
                    if (controls[ii].x < controls[nPos].x)
                    {
                        nPos = ii;
                    }
                }
            }
            return nPos;
        }

        /// <summary>
        /// Among the container's visible, unassigned children that do not span all columns and
        /// start before nXVal + XSPAN, returns the index of the widest, the later one on equal
        /// width because of &gt;=, or -1 if none. Since nXVal is the smallest unassigned x, the
        /// candidates are those starting less than 4 units to its right.
        /// </summary>
        int FindWidest(FenmeroControl[] controls, uint nContainerID, int nXVal)
        {
            int nPos = -1;
            int nWid = 0;

            for (int ii = 0; ii < controls.Length; ii++)
            {
                if ((IsParent(controls[ii], (int)nContainerID, false)) && (controls[ii].nColSpan != 99) && (controls[ii].x < (nXVal + Form.XSPAN)) && (controls[ii].cx >= nWid) && (controls[ii].nTableCell == 0) && ((controls[ii].dwFlags1 & 0x00800000) == 0))
                {
                    nPos = ii;
                    nWid = controls[ii].cx;
                }
            }
            return nPos;
        }

        /// <summary>
        /// Returns the index of the child with the smallest y that has no row yet, the last one on
        /// ties because of &lt;=, or -1. Unlike the column search, hidden children count here, so
        /// every child of the container ends up with a row.
        /// </summary>
        int FindTopMost(FenmeroControl[] controls, uint nContainerID)
        {
            int nPos = -1;
            for (int ii = 0; ii < controls.Length; ii++)
            {
                if ((IsParent(controls[ii], (int)nContainerID, false)) && (controls[ii].nTableRow == 0))
                {
                    if (nPos == -1)
                    {
                        nPos = ii;
                    }
                    if (controls[ii].y <= controls[nPos].y)
                    {
                        nPos = ii;
                    }
                }
            }
            return nPos;
        }

        /// <summary>
        /// Assigns 1-based column and row numbers (nTableCell, nTableRow) to the children of one
        /// container from their coordinates; children must start with both at 0. Columns: take the
        /// leftmost unassigned visible child and the width of the widest child starting within
        /// XSPAN of it, then give the next column number to every unassigned child, hidden ones
        /// included, whose x is at most the leftmost x plus half that width. Rows work the same way
        /// on y with a band of YSPAN, or 2 when the topmost is a frame.
        /// </summary>
        void FindTablePositionsX(FenmeroControl[] controls, uint nContainerID)
        {
            int f, y;
            short nCol = 1;
            short nRow = 1;
            int nWidth, nHeight;
            
            while ((f = FindLeftMost(controls, nContainerID)) >= 0)
            {

                y = FindWidest(controls, nContainerID, controls[f].x);

                // With no width candidate the leftmost child itself decides: 8 units if it spans
                // all columns, else its own cx.
                if (y < 0)
                {
                    if (controls[f].nColSpan == 99)
                    {
                        nWidth = 8;
                    }
                    else
                    {
                        nWidth = controls[f].cx;
                    }
                }
                else
                {
                    nWidth = controls[y].cx;
                }
                // Example: leftmost x 10 and widest cx 60 put every unassigned child with x up to
                // 40 in this column. The leftmost child passes whenever the width is not negative,
                // so each pass assigns at least one child and the loop ends. A hidden child to the
                // right of every visible one never gets a column and keeps 0, so AddToTable never
                // places it.
                for (int ii = 0; ii < controls.Length; ii++)
                {
                    if ((IsParent(controls[ii], (int)nContainerID, false)) && (controls[ii].nTableCell == 0) && (controls[ii].x <= (controls[f].x + nWidth / 2)))
                    {
                        controls[ii].nTableCell = nCol;
                    }
                }
                nCol++;
            }
            while ((f = FindTopMost(controls, nContainerID)) >= 0)
            {
                // Example: topmost y 20 puts every unassigned child with y up to 25 in this row;
                // for a frame only up to 22.
                nHeight = Form.YSPAN;
                if (controls[f].nType == 18002 || controls[f].nType == 18005)
                {
                    nHeight = 2;
                }
                for (int ii = 0; ii < controls.Length; ii++)
                {
                    if ((IsParent(controls[ii], (int)nContainerID, false)) && (controls[ii].nTableRow == 0) && (controls[ii].y <= (controls[f].y + nHeight)))
                    {
                        controls[ii].nTableRow = nRow;
                    }
                }
                nRow++;
            }
        }

        /// <summary>
        /// Reparents to a group box (type 18242) every control that shares the box's parent and
        /// whose top-left corner lies inside the box, edges included, e.g. a box at (10,10) sized
        /// 100 by 50 takes a sibling at (20,30). Coordinates are not changed. A box wholly inside
        /// another ends up owning the controls inside it in either array order: if the outer box
        /// runs first it takes both, then the inner box, now sharing their parent, takes its own;
        /// if the inner runs first, the outer later takes only the inner box and what is left.
        /// </summary>
        void FindGroupBoxRects(FenmeroControl[] controls)
        {
            for (int ii = 0; ii < controls.Length; ii++)
            {
                if (controls[ii].nType == 18242)
                {
                    for (int jj = 0; jj < controls.Length; jj++)
                    {
                        if ((ii != jj) && (controls[ii].nParentID == controls[jj].nParentID) && ((controls[jj].x >= controls[ii].x && controls[jj].x <= controls[ii].x + controls[ii].cx) && (controls[jj].y >= controls[ii].y && controls[jj].y <= controls[ii].y + controls[ii].cy)))
                        {
                            controls[jj].nParentID = (uint)controls[ii].nCtrlID;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the row and column assignment once for each distinct nParentID, in order of first
        /// appearance, so every container, the top level (0) included, gets its own grid. At most
        /// MAX_CONTAINERS distinct parent IDs fit in the list.
        /// </summary>
        void FindTablePositions(FenmeroControl[] controls)
        {
            uint[] arParentID = new uint[MAX_CONTAINERS];
            int iNumParents = 0;

            for (int ii = 0; ii < controls.Length; ii++)
            {
                bool bExist = false;
                for (int jj = 0; jj < iNumParents; jj++)
                {
                    if (arParentID[jj] == controls[ii].nParentID)
                    {
                        bExist = true;
                    }
                }
                if (!bExist)
                {
                    arParentID[iNumParents] = controls[ii].nParentID;
                    this.FindTablePositionsX(controls, arParentID[iNumParents]);
                    iNumParents++;
                }
            }
        }

        /// <summary>
        /// Returns true only when the container has at least one visible child that does not span
        /// all columns and all such children share the same cx; a different width sets the count to
        /// -1, which also stops the loop.
        /// </summary>
        private bool TableWidthEven(FenmeroControl[] controls, int nContainerID)
        {
            int nWidth = -1;
            int nCnt = 0;
            for (int ii = 0; ii < controls.Length && nCnt >= 0; ii++)
            {
                if (IsParent(controls[ii], nContainerID, false) && ((controls[ii].dwFlags1 & 0x00800000) == 0) && (controls[ii].nColSpan != 99))
                {
                    if (nWidth == -1)
                    {
                        nWidth = controls[ii].cx;
                    }
                    if (controls[ii].cx == nWidth)
                    {
                        nCnt++;
                    }
                    else
                    {
                        nCnt = -1;
                    }
                }
            }

            if (nCnt <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the largest cx among the visible, non-spanning children in column nCol of the
        /// container, or -1 when there are none; AddToTable turns it into the cell's pixel width.
        /// </summary>
        private int FindTableWidth(FenmeroControl[] controls, int nContainerID, int nCol)
        {
            int nWidth = -1;

            for (int ii = 0; ii < controls.Length; ii++)
            {
                if ((IsParent(controls[ii], nContainerID, false) && controls[ii].nTableCell == nCol) && ((controls[ii].dwFlags1 & 0x00800000) == 0 && (controls[ii].nColSpan != 99)) && (controls[ii].cx > nWidth))
                {
                    nWidth = controls[ii].cx;
                }
            }
            return nWidth;
        }

        /// <summary>
        /// Reports the highest row and column numbers among the container's children, hidden ones
        /// included, which sets the table size; both are 0 when the container has no children.
        /// </summary>
        private void GetRowsCols(FenmeroControl[] controls, int nContainerID, ref int nRows, ref int nCols)
        {
            int maxRow = 0, maxCol = 0;
            for (int ii = 0; ii < controls.Length; ii++)
            {
                if (IsParent(controls[ii], nContainerID, false))
                {
                    if (controls[ii].nTableRow > maxRow)
                    {
                        maxRow = controls[ii].nTableRow;
                    }
                    if (controls[ii].nTableCell > maxCol)
                    {
                        maxCol = controls[ii].nTableCell;
                    }
                }
            }
            nRows = maxRow;
            nCols = maxCol;
        }

        /// <summary>
        /// Adds blank spacer rows to the table before grid row nRow when the gap between the
        /// largest bottom edge in row nRow - 1 and the largest y in row nRow is at least CYSPACE,
        /// one spacer per CYSPACE pixels after subtracting nInBetween. nInBetween is the group
        /// box's own y for a group box, CYSPACE for a tab and 0 otherwise. For row 1 nothing lies
        /// in row 0, so the gap is the first row's y.
        /// </summary>
        private void CheckSpace(Table tab, FenmeroControl[] controls, int nContainerID, int nRow)
        {
            TableRow row;
            TableCell col;
            int nRows = 0;
            int nY2 = 0;
            int nInBetween = 0;
            int nTopOf = 0;
            FenmeroControl ctlContainer = null;

            for (int ii = 0; ii < controls.Length; ii++)
            {
                if (controls[ii].nCtrlID == nContainerID)
                {
                    ctlContainer = controls[ii];
                    if (controls[ii].nType == 18242)
                    {
                        nInBetween = controls[ii].y;
                    }
                    if (controls[ii].nType == 21570) // It's a tab
                    {
                        nInBetween = Form.CYSPACE;
                    }
                }
            }
            for (int ii = 0; ii < controls.Length; ii++)
            {
                if (IsParent(controls[ii], nContainerID, false))
                {
                    if ((controls[ii].nTableRow == nRow - 1) && ((controls[ii].y + controls[ii].cy) > nY2))
                    {
                        nY2 = controls[ii].y + controls[ii].cy;
                    }
                    if ((controls[ii].nTableRow == nRow) && (controls[ii].y > nTopOf))
                    {
                        nTopOf = controls[ii].y;
                    }
                }
            }

            // Example at the top level: the previous row ends at y 40 and this row's largest y is
            // 80, so (80 - 40 - 0) / 14 = 2 spacer rows. A result of zero or less, e.g. from a
            // large nInBetween, adds none.
            if (nTopOf - nY2 >= Form.CYSPACE)
            {
                nRows = (nTopOf - nY2 - nInBetween) / Form.CYSPACE;
            }

            // The container's spc_rows is replaced by a new array holding just these spacer rows;
            // AddToTable then appends the grid row after them.
            if (nRows > 0 && ctlContainer != null)
            {
                ctlContainer.spc_rows = new TableRow[nRows];
            }

            for (int ii = 0; ii < nRows; ii++)
            {
                row = new TableRow();
                col = new TableCell();
                row.Cells.Add(col);
                // A non-breaking space gives the spacer cell content so the row keeps a height.
                col.Text = "&nbsp;";
                if ((ctlContainer != null))
                {
                    ctlContainer.spc_rows[ii] = row;
                }
                tab.Rows.Add(row);
            }
        }

        /// <summary>
        /// True when ctrl is not null and its nParentID equals nContainerID; with bTestVisible a
        /// child hidden by flag 0x00800000 does not count.
        /// </summary>
        private bool IsParent(FenmeroControl ctrl, int nContainerID, bool bTestVisible)
        {
            if (ctrl != null && ctrl.nParentID == nContainerID)
            {
                if (bTestVisible && ((ctrl.dwFlags1 & 0x00800000) == 0x00800000))
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        private int SetParentSpan(FenmeroControl[] controls, int iSlot, int nCnt)
        {
            int xSpan = 0;

            if (controls[iSlot].nParentID != 0)
            {
                FindCtrlID(controls, (int)controls[iSlot].nParentID);
            }
            return xSpan;
        }

        /// <summary>
        /// Counts the visible children of a container; AddToTable nests a generic box's table only
        /// when this is above zero.
        /// </summary>
        private int ChildCount(FenmeroControl[] controls, int nCtrlID)
        {
            int nChild = 0;
            for (int ii = 0; ii < controls.Length; ii++)
            {
                if (IsParent(controls[ii], nCtrlID, true))
                {
                    nChild++;
                }
            }
            return nChild;
        }

        /// <summary>
        /// Default spacing is padding 0 and spacing 1. On phones the top-level table is fixed to
        /// the session's phone width in pixels, and nested tables fill their cell with no spacing.
        /// The container's descriptor, if one exists, gets this table in its table field and the
        /// table gets the ID "CONT" plus the container ID.
        /// </summary>
        private void TableSettings(Control parCtrl, Table tab, FenmeroControl[] controls, int nContainerID)
        {
            tab.CellPadding = 0;
            tab.CellSpacing = 1;
            if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
            {
                tab.CellPadding = 0;
                if (nContainerID == 0)
                {
                    String s;
                    s = Global.m_cCommon[Global.GetSessionIndex()].m_session.m_nPhoneWidth.ToString() + "px";
                    tab.Style.Add("width", s);
                    tab.CellSpacing = 1;
                }
                else
                {
                    tab.Style.Add("width", "100%");
                    tab.CellSpacing = 0;
                }
            }
            
            for (int ii = 0; ii < controls.Length; ii++)
            {
                if (controls[ii].nCtrlID == nContainerID)
                {
                    tab.ID = String.Format("CONT{0}", controls[ii].nCtrlID);
                    controls[ii].table = tab;

                    // A container background colour goes on both the table and the cell holding
                    // it, so parCtrl must be a TableCell here, as it is for the nested calls from
                    // AddToTable.
                    if (controls[ii].nClrb != 0)
                    {
                        TableCell cell = (TableCell)parCtrl;
                        tab.BackColor = GetColor(controls[ii], false, tab.BackColor);                        
                        cell.BackColor = GetColor(controls[ii], false, tab.BackColor);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// When the container's leftmost child starts more than 4 units from its left edge, a
        /// spacer cell of that scaled width is inserted at the front of every row already in the
        /// table, spacer rows included, e.g. leftmost x 20 gives a 28 px cell. 999999 marks a
        /// container with no children.
        /// </summary>
        private void CheckLeadingColSpace(Table tab, FenmeroControl[] controls, int nContainerID)
        {
            TableRow row;
            TableCell col;
            int nWidth = 0;
            int nX1 = 999999;

            for (int ii = 0; ii < controls.Length; ii++)
            {
                if (IsParent(controls[ii], nContainerID, false) && (controls[ii].x < nX1))
                {
                    nX1 = controls[ii].x;
                }
            }

            if (nX1 > 4 && nX1 != 999999)
            {
                nWidth = Width(0, nX1);
                for (int ii = 0; ii < tab.Rows.Count; ii++)
                {
                    row = (TableRow)tab.Rows[ii];
                    col = new TableCell();
                    col.Style["width"] = String.Format("{0}px", nWidth);
                    row.Cells.AddAt(0, col);
                }
            }
        }

        /// <summary>
        /// Appends row to the descriptor's spc_rows by copying into an array one longer, or creates
        /// a one-element array when there is none yet.
        /// </summary>
        private void AddTableRow(FenmeroControl[] controls, int iSlot, TableRow row)
        {
            TableRow[] newArray;
            if (controls[iSlot].spc_rows == null)
            {
                newArray = new TableRow[1];
            }
            else
            {
                newArray = new TableRow[controls[iSlot].spc_rows.Length + 1];
                for (int ii = 0; ii < controls[iSlot].spc_rows.Length; ii++)
                {
                    newArray[ii] = controls[iSlot].spc_rows[ii];
                }
            }
            newArray[newArray.Length - 1] = row;
            controls[iSlot].spc_rows = newArray;
        }

        // Add controls array to table object
        private void AddToTable(System.Web.UI.Control parCtrl, FenmeroControl[] controls, int nContainerID)
        {
            // Builds the table for one container and adds it to parCtrl, recursing for tabs, group
            // boxes and generic boxes with visible children, whose tables go into the same cell as
            // the container control. Every child whose row and column match a cell is added to it,
            // so several controls can share one cell. Rows run from 1 to the largest row number,
            // each preceded by any spacer rows CheckSpace finds.
            Table tab;
            TableRow row;
            TableCell col;
            int nRows = 0, nCols = 0;
            int ii;
            int iSlot = -1;
            int nWidths = 0;
            int nSes = Global.GetSessionIndex();

            tab = new Table();
            // A group box container reuses its GroupBox control as the table; any other container,
            // including the top level with no descriptor, keeps the new Table. iSlot stays -1 when
            // no descriptor has the container ID.
            for (ii = 0; ii < controls.Length; ii++)
            {
                if (controls[ii].nCtrlID == nContainerID)
                {
                    iSlot = ii;
                    if (controls[ii].nType != 18242)
                    {
                        break;
                    }
                    else
                    {
                        tab = (Table)controls[ii].control;
                    }
                    break;
                }
            }

            this.TableSettings(parCtrl, tab, controls, nContainerID);


            this.GetRowsCols(controls, nContainerID, ref nRows, ref nCols);
            // Row and column numbers start at 1, so loop index ii stands for grid row ii + 1 and
            // jj for column jj + 1.
            for (ii = 0; ii < nRows; ii++)
            {
                this.CheckSpace(tab, controls, nContainerID, ii + 1);

                row = new TableRow();

                // Each grid row is also recorded in the container descriptor's spc_rows, after the
                // spacer rows CheckSpace stored there for it.
                if (iSlot != -1)
                {
                    this.AddTableRow(controls, iSlot, row);
                }

                tab.Rows.Add(row);

                // Every column gets a cell, whether or not a control falls in it.
                for (int jj = 0; jj < nCols; jj++)
                {
                    col = new TableCell();
                    row.Cells.Add(col);
                    bool bAlignRight = false;

                    for (int kk = 0; kk < controls.Length; kk++)
                    {
                        if ((this.IsParent(controls[kk], nContainerID, false) && 
                            controls[kk].nTableCell == jj + 1) && controls[kk].nTableRow == ii + 1)
                        {
                            if (controls[kk].control != null)
                            {
                                col.Controls.Add((System.Web.UI.Control)controls[kk].control);

                                // The cell takes the control's background colour only when the
                                // control is visible, but it is recorded in the descriptor's cell
                                // field either way.
                                if (controls[kk].nClrb != 0)
                                {
                                    if ((controls[kk].dwFlags1 & 0x00800000) == 0)
                                    {
                                        col.BackColor = GetColor(controls[kk], false, col.BackColor);
                                    }
                                    controls[kk].cell = col;
                                }

                                // A label whose text is exactly "{{EXPAND}}" is a width marker: it
                                // is removed from the cell, which is widened to the phone width
                                // minus 320 px when that width is over 400, e.g. 480 gives 160 px.
                                // "{{EXPAND2}}" makes the cell 100% wide instead.
                                if (controls[kk].nType == 84 && controls[kk].sText == "{{EXPAND}}")
                                {
                                    int nWidth = Global.m_cCommon[nSes].m_session.m_nPhoneWidth;
                                    if (nWidth > 400)
                                    {
                                        col.Style["width"] = (nWidth - 320).ToString() + "px";
                                    }
                                    col.Controls.Remove((System.Web.UI.Control)controls[kk].control);
                                }
                                if (controls[kk].nType == 84 && controls[kk].sText == "{{EXPAND2}}")
                                {
                                    col.Style["width"] = "100%";
                                    col.Controls.Remove((System.Web.UI.Control)controls[kk].control);
                                }

                                // Row spans are used as given, so a forced span of 99 goes
                                // straight into RowSpan.
                                if (controls[kk].nRowSpan > 0)
                                {
                                    col.RowSpan = controls[kk].nRowSpan;
                                }
                                // Both branches give the cell every column from this one to the
                                // end, e.g. in the second of four columns a ColumnSpan of 3.
                                if (controls[kk].nColSpan > 0)
                                {
                                    if (controls[kk].nType == 18005 || 
                                        controls[kk].nType == 18002)
                                    {
                                        col.ColumnSpan = nCols-jj;
                                    }
                                    else
                                    {
                                        col.ColumnSpan = nCols - jj;
                                    }
                                }
                                else
                                {
                                    // Cells of non-spanning controls get a fixed width from the
                                    // widest control in their column, padded by 5 and scaled by
                                    // 1.6; phone cells get no width here.
                                    if (nWidths == 0 && (!Global.m_cCommon[nSes].m_session.m_bPhoneDevice))
                                    {
                                        col.Style["width"] = String.Format("{0}px", this.Width(-1, this.FindTableWidth(controls, nContainerID, jj+1) + 5));
                                    }
                                }

                                // Bit 0x0020 top-aligns the cell for any control type; on phones
                                // it also centres the cell horizontally.
                                if ((controls[kk].dwFlags1 & 0x0020) == 0x0020) // Top align
                                {
                                    col.VerticalAlign = VerticalAlign.Top;
                                }

                                if ((controls[kk].dwFlags1 & 0x0020) == 0x0020 && Global.m_cCommon[nSes].m_session.m_bPhoneDevice)
                                {
                                    // Center aligned
                                    col.HorizontalAlign = HorizontalAlign.Center;
                                }

                                // A phone label with the right-justify bit right-aligns its cell,
                                // but only if the cell holds exactly one control once all controls
                                // are placed.
                                if ((controls[kk].nType == 84) && ((controls[kk].dwFlags1 & 0x0040) == 0x0040) && Global.m_cCommon[nSes].m_session.m_bPhoneDevice) // Label and right justified on phone
                                {
                                    bAlignRight = true;
                                }

                                // Generic boxes with visible children, tabs and group boxes get a
                                // nested table in this cell, built from their own children.
                                if ((controls[kk].nType == 22359 && this.ChildCount(controls, controls[kk].nCtrlID) > 0)
                                    || (controls[kk].nType == 21570 
                                    || controls[kk].nType == 18242))
                                {
                                    this.AddToTable(col, controls, controls[kk].nCtrlID);
                                }
                            }
                            else
                            {
                                controls[kk].control = null;
                            }
                        }
                    }
                    if (bAlignRight && col.Controls.Count == 1)
                    {
                        col.HorizontalAlign = HorizontalAlign.Right;
                    }
                }
            }
            // Runs after all rows exist so the leading spacer cell goes into every row, spacer
            // rows included.
            this.CheckLeadingColSpace(tab, controls, nContainerID);
            parCtrl.Controls.Add(tab);
        }

        /// <summary>
        /// Expects parCtrl's first child to be a Table and sets its CSS width in pixels.
        /// </summary>
        public void SetTableWidth(Control parCtrl, FenmeroControl[] controls, int nWidth)
        {
            Table tab = (Table)parCtrl.Controls[0];
            String s;
            s = nWidth.ToString() + "px";
            tab.Style.Add("width", s);
        }

        // Get control color for QUARARIX from FenmeroColor
        Color GetColor(FenmeroControl c, bool bForeColor, Color def)
        {
            // Resolves the control's foreground (nClrf) or background (nClrb) colour ID against
            // the session colour table; an ID of 0 or less, or one not in the table, returns def,
            // so the control keeps its current colour.
            Color retColor;
            FenmeroColor wc = null;

            if (bForeColor && (c.nClrf > 0))
            {
                wc = FindColor(c.nClrf);
            }
            if (!bForeColor && (c.nClrb > 0))
            {
                wc = FindColor(c.nClrb);
            }

            if (wc != null)
            {
                retColor = Color.FromArgb(wc.red, wc.green, wc.blue);
            }
            else
            {
                retColor = def;
            }
            return retColor;
        }

        /// <summary>
        /// Linear search of the session colour table for the first entry with this ID; null when
        /// the table is missing or has no match.
        /// </summary>
        private FenmeroColor FindColor(int id)
        {
            FenmeroColor[] wc = Global.m_cCommon[Global.GetSessionIndex()].m_session.GetColors();

            if (wc != null)
            {
                for (int ii = 0; ii < wc.Length; ii++)
                {
                    if (id == wc[ii].id)
                    {
                        return wc[ii];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as FindColor, over the session font table.
        /// </summary>
        private FenmeroFont FindFont(int id)
        {
            FenmeroFont[] wf = Global.m_cCommon[Global.GetSessionIndex()].m_session.GetFonts();

            if (wf != null)
            {
                for (int ii = 0; ii < wf.Length; ii++)
                {
                    if (id == wf[ii].id)
                    {
                        return wf[ii];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Bit 2 of the font's wFlags means bold; a font ID of 0 or one not found gives false.
        /// </summary>
        private bool IsBold(FenmeroControl c)
        {
            if (c.nFont != 0)
            {
                FenmeroFont wf = FindFont(c.nFont);
                if (wf != null)
                {
                    if ((wf.wFlags & 2) == 2)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Bit 4 of the font's wFlags means italic, with the same lookup as IsBold.
        /// </summary>
        private bool IsItalic(FenmeroControl c)
        {
            if (c.nFont != 0)
            {
                FenmeroFont wf = FindFont(c.nFont);
                if (wf != null)
                {
                    if ((wf.wFlags & 4) == 4)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the family to apply, or null to leave the control's font name alone: null for
        /// font ID 0 and for Tahoma in any letter case, the family for any other non-empty family,
        /// and sName unchanged when the font is not found or has no family.
        /// </summary>
        private string FontName(FenmeroControl c, String sName)
        {
            if (c.nFont != 0)
            {
                FenmeroFont wf = FindFont(c.nFont);
                if (wf != null && wf.sFamily.Length > 0)
                {
                    if (wf.sFamily.ToUpper() == "Tahoma".ToUpper())
                    {
                        return null;
                    }
                    return wf.sFamily;
                }
            }
            else
            {
                sName = null;
            }
            return sName;
        }

        /// <summary>
        /// Sets bold, italic, family and size on the control's FontInfo. Font sizes are in tenths
        /// of a point and divided by 10 with integer division, so 95 gives 9 pt. A session phone
        /// font size replaces 80 as the base for fonts of 80 and up, e.g. 100 with phone size 120
        /// becomes 140, which is 14 pt; without one, an iPhone raises exactly 80 to 100.
        /// </summary>
        private void HandleFont(FenmeroControl c, FontInfo f)
        {
            int nSes = Global.GetSessionIndex();

            FontUnit fu = new FontUnit(FontSize.NotSet);
            if (c.nFont != 0)
            {
                FenmeroFont wf = FindFont(c.nFont);
                if (wf != null && wf.nPointSize > 0)
                {
                    int nSetSize = wf.nPointSize;

                    if (Global.m_cCommon[nSes].m_session.m_nPhoneFontSize != 0 && nSetSize >= 80)
                    {
                        nSetSize += (Int16)(Global.m_cCommon[nSes].m_session.m_nPhoneFontSize - 80);
                    }
                    else if (Global.m_cCommon[nSes].m_session.m_bIphone && nSetSize == 80)
                    {
                        nSetSize += 20;
                    }
                        fu = FontUnit.Point(nSetSize / 10);
                }
            }
            string sName = FontName(c, f.Name);
            if (IsBold(c))
            {
                f.Bold = true;
            }
            if (IsItalic(c))
            {
                f.Italic = true;
            }
            if (sName != null)
            {
                f.Name = sName;
            }
            // Controls with no font ID take the phone font size, or 10 pt on an iPhone; a font ID
            // that is not found leaves the size NotSet even on phones, as plain browsers get for
            // default fonts.
            if (Global.m_cCommon[nSes].m_session.m_nPhoneFontSize != 0 && c.nFont == 0)
            {
                fu = FontUnit.Point(Global.m_cCommon[nSes].m_session.m_nPhoneFontSize / 10);
            }
            else if (Global.m_cCommon[nSes].m_session.m_bIphone && c.nFont == 0)
            {
                fu = FontUnit.Point(10);
            }
            f.Size = fu;
        }


        /// <summary>
        /// Absolute-layout scaling of x and widths by 1.5 with truncation, e.g. 100 gives 150.
        /// </summary>
        private int MapX(int nType, int xVal)
        {
            return (int)(xVal * Form.HFACT_PDA);
        }

        /// <summary>
        /// The same 1.5 scaling for y and heights.
        /// </summary>
        private int MapY(int nType, int yVal)
        {
            return (int)(yVal * Form.HFACT_PDA);
        }

        /// <summary>
        /// Returns the array index of the first descriptor with this control ID, or -1.
        /// </summary>
        int FindCtrlID(FenmeroControl[] controls, int nCtrlID)
        {
            for (int ii = 0; ii < controls.Length; ii++)
            {
                if (controls[ii].nCtrlID == nCtrlID)
                {
                    return ii;
                }
            }
            return -1;
        }

        /// <summary>
        /// Adds the control's x (bXorY true) or y (false) to the same coordinate of each ancestor
        /// found through nParentID, giving a page-level position, e.g. a control at x 10 in a box
        /// at x 30 on the top level gives 40. A parent ID with no matching descriptor ends the
        /// chain there. The parent chain must not loop back on itself, or the recursion never ends.
        /// </summary>
        int GetParentPos(FenmeroControl[] controls, int iSlot, bool bXorY)
        {
            int nPos = 0;
            if (controls[iSlot].nParentID != 0)
            {
                int iSlot2;
                if ((iSlot2 = FindCtrlID(controls, (int)controls[iSlot].nParentID)) != -1)
                {
                    if (bXorY)
                    {
                        return GetParentPos(controls, iSlot2, bXorY) + controls[iSlot].x;
                    }
                    return GetParentPos(controls, iSlot2, bXorY) + controls[iSlot].y;
                }
            }
            if (bXorY)
            {
                nPos = controls[iSlot].x;
            }
            else
            {
                nPos = controls[iSlot].y;
            }
            return nPos;
        }

        /// <summary>
        /// Places one built control with absolute CSS top and left at its scaled page position and
        /// sets its scaled width, and for most types its height. Each cast depends on the class
        /// MakeForm chose for the same type code and flags, so the two switches must change
        /// together. Types not listed, such as group boxes and generic boxes, are added to the
        /// placeholder without a position.
        /// </summary>
        private void SetAbsPosition(FenmeroControl[] controls, int ii)
        {
            int nX = this.MapX(controls[ii].nType, GetParentPos(controls, ii, true));
            int nY = this.MapY(controls[ii].nType, GetParentPos(controls, ii, false));
            int nCX = this.MapX(controls[ii].nType, controls[ii].cx);
            int nCY = this.MapY(controls[ii].nType, controls[ii].cy);
            
            switch (controls[ii].nType)
            {
                case 84: /* Static */
                    if ((controls[ii].dwFlags1 & 0x0800) == 0x0800) // Hyperlink is label and is hyperlink flag should be in cbSize
                    {
                        if ((controls[ii].dwFlags1 & 0x0100) == 0x0100) // Hyperlink is label and is hyperlink flag should be in cbSize
                        {
                            HyperLink h = (HyperLink)controls[ii].control;
                            h.Style["Position"] = "Absolute";
                            h.Style["Top"] = String.Format("{0}px", nY);
                            h.Style["Left"] = String.Format("{0}px", nX);
                            h.Width = nCX;
                            break;
                        }
                        LinkButton lb = (LinkButton)controls[ii].control;
                        lb.Style["Position"] = "Absolute";
                        lb.Style["Top"] = String.Format("{0}px", nY);
                        lb.Style["Left"] = String.Format("{0}px", nX);
                        lb.Width = nCX;
                        break;
                    }
                    // The HTML-tag Literal has no style, so it gets no position and flows in
                    // place.
                    if ((controls[ii].dwFlags1 & 0x4000000) == 0x4000000)
                    {
                        Literal myLit = (Literal)controls[ii].control;
                        break;
                    }
                    Label l = (Label)controls[ii].control;
                    l.Style["Position"] = "Absolute";
                    l.Style["Top"] = String.Format("{0}px", nY);
                    l.Style["Left"] = String.Format("{0}px", nX);
                    l.Width = nCX;
                    // An empty label becomes a sized block at z-index 0.
                    if (l.Text.Length == 0)
                    {
                        l.Height = nCY;
                        l.Style.Add("z-index", "0");
                    }
                    break;
                case 16947: // Bitmap
                    PictureControl pc = (PictureControl)controls[ii].control;
                    pc.Style["Position"] = "Absolute";
                    pc.Style["Top"] = String.Format("{0}px", nY);
                    pc.Style["Left"] = String.Format("{0}px", nX);
                    pc.Width = nCX;
                    pc.Height = nCY;
                    break;
                case 20546: // Button */
                    if ((controls[ii].dwFlags1 & 0x2000) == 0x2000) // Notify 
                    {
                        // Notify 

                        Button pb = (Button)controls[ii].control;
                        if (pb.Text.StartsWith("FrameCmd"))
                        {
                            break;
                        }
                        pb.Style["Position"] = "Absolute";
                        pb.Style["Top"] = String.Format("{0}px", nY);
                        pb.Style["Left"] = String.Format("{0}px", nX);
                        pb.Width = nCX;
                        pb.Height = nCY;
                    }
                    else
                    {
                        // An HtmlButton gets a position but no size.
                        HtmlButton hb = (HtmlButton)controls[ii].control;
                        hb.Style["Position"] = "Absolute";
                        hb.Style["Top"] = String.Format("{0}px", nY);
                        hb.Style["Left"] = String.Format("{0}px", nX);
                    }
                    break;
                case 68: // Edit
                    if ((controls[ii].dwFlags1 & 0x1000) == 0x1000) // Upload
                    {
                        HtmlInputFile hif = (HtmlInputFile)controls[ii].control;
                        hif.Style["Position"] = "Absolute";
                        hif.Style["Top"] = String.Format("{0}px", nY);
                        hif.Style["Left"] = String.Format("{0}px", nX);
                        // The file input's Size is set to the scaled width.
                        hif.Size = nCX;
                    }
                    else
                    {
                        TextBox e = (TextBox)controls[ii].control;
                        e.Style["Position"] = "Absolute";
                        e.Style["Top"] = String.Format("{0}px", nY);
                        e.Style["Left"] = String.Format("{0}px", nX);
                        e.Width = nCX;
                    }
                    break;
                case 17741: // MLE
                    if ((controls[ii].dwFlags1 & 0x1000) == 0x1000) // Upload: an HtmlInputFile, placed as an edit's
                        goto case 68;
                    TextBox m = (TextBox)controls[ii].control;
                    m.Style["Position"] = "Absolute";
                    m.Style["Top"] = String.Format("{0}px", nY);
                    m.Style["Left"] = String.Format("{0}px", nX);
                    m.Width = nCX;
                    m.Height = nCY;
                    break;
                case 22594: /* Check Box */
                    CheckBox cb = (CheckBox)controls[ii].control;
                    cb.Style["Position"] = "Absolute";
                    cb.Style["Top"] = String.Format("{0}px", nY);
                    cb.Style["Left"] = String.Format("{0}px", nX);
                    cb.Width = nCX;
                    cb.Height = nCY;
                    break;
                case 21058: // Radio
                    RadioButton r = (RadioButton)controls[ii].control;
                    r.Style["Position"] = "Absolute";
                    r.Style["Top"] = String.Format("{0}px", nY);
                    r.Style["Left"] = String.Format("{0}px", nX);
                    r.Width = nCX;
                    r.Height = nCY;
                    break;
                case 17488: /* Date entry */
                    DatePick dp = (DatePick)controls[ii].control;
                    dp.Style["Position"] = "Absolute";
                    dp.Style["Top"] = String.Format("{0}px", nY);
                    dp.Style["Left"] = String.Format("{0}px", nX);
                    // The date picker is made 20 px narrower than its scaled width.
                    dp.Width = nCX - 20;
                    dp.Height = nCY;
                    break;
                case 19522: // List box
                    if ((controls[ii].dwFlags1 & 0x0100) == 0x0100) // New style list
                    {
                        SelectList list = (SelectList)controls[ii].control;
                        list.Style["Position"] = "Absolute";
                        list.Style["Top"] = String.Format("{0}px", nY);
                        list.Style["Left"] = String.Format("{0}px", nX);
                        list.Width = nCX;
                    }
                    else
                    {
                        ListBox lb = (ListBox)controls[ii].control;
                        lb.Style["Position"] = "Absolute";
                        lb.Style["Top"] = String.Format("{0}px", nY);
                        lb.Style["Left"] = String.Format("{0}px", nX);
                        lb.Width = nCX;
                        lb.Height = nCY;
                    }
                    break;
                case 17218: // Combo box
                case 17221: // Drop down
                    DropDownList dl = (DropDownList)controls[ii].control;
                    dl.Style["Position"] = "Absolute";
                    dl.Style["Top"] = String.Format("{0}px", nY);
                    dl.Style["Left"] = String.Format("{0}px", nX);
                    // The width goes through the style because MakeForm left Width unset in
                    // absolute mode.
                    dl.Style["Width"] = String.Format("{0}px", nCX);
                    break;
                case 18002: // Group frame
                case 18005: // Group box
                    FrameControl gf = (FrameControl)controls[ii].control;
                    gf.Style["Position"] = "Absolute";
                    gf.Style["Top"] = String.Format("{0}px", nY);
                    gf.Style["Left"] = String.Format("{0}px", nX);
                    gf.Width = nCX;
                    gf.Height = nCY;
                    break;
                case 18258: // List control
                    ListControl lc = (ListControl)controls[ii].control;
                    // The list control positions itself through SetPosition with the scaled
                    // values.
                    lc.SetPosition(nX, nY, nCX, nCY);
                    break;
                case 21570: // Tab control
                    TabControl tc = (TabControl)controls[ii].control;
                    tc.Style["Position"] = "Absolute";
                    tc.Style["Top"] = String.Format("{0}px", nY);
                    tc.Style["Left"] = String.Format("{0}px", nX);
                    tc.Width = nCX;
                    break;
                case 16973: // Icon
                    if ((controls[ii].dwFlags1 & 0x0800) == 0x0800) // Hyperlink
                    {
                        HyperLink h = (HyperLink)controls[ii].control;
                        h.Style["Position"] = "Absolute";
                        h.Style["Top"] = String.Format("{0}px", nY);
                        h.Style["Left"] = String.Format("{0}px", nX);
                        h.Width = nCX;
                        h.Height = nCY;
                    }
                    else
                    {
                        System.Web.UI.WebControls.Image img = (System.Web.UI.WebControls.Image)controls[ii].control;
                        img.Style["Position"] = "Absolute";
                        img.Style["Top"] = String.Format("{0}px", nY);
                        img.Style["Left"] = String.Format("{0}px", nX);
                        // Images are sized only under the same 0x200000 flag MakeForm tests.
                        if ((controls[ii].dwFlags1 & 0x200000) == 0x200000)
                        {
                            img.Width = nCX;
                            img.Height = nCY;
                        }
                    }
                    break;
            }
        }
    }
}
