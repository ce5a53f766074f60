/*
 * Renders one list control of a dialog as a paged HTML table from a flat string array. Each row in
 * the array holds m_nCols cells, and row 0 is a header. CreateControl sets flags, restores the
 * page stored in the session and takes this control's columns from a shared grid description.
 * SetData then stores the array, and CreateTableData rebuilds the rows through CreateRows.
 * CreateRows reads markers in column 0 for row styling and hands each cell to AddCellContent,
 * which uses FindColType to choose text, a LinkButton, a checkbox, a text box or an image. SetPage
 * and SetCurSel change page and rebuild, and SyncData writes checkbox changes back into the array
 * and serialises it.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace QUARARIX
{
    /// <summary>
    /// User control for the mobile versions. Translates a csv (string array close to a csv) to a html table.
    /// Each element in the csv table can have a number of defined column and row spans.
    /// </summary>
    public class ListControlMob : System.Web.UI.UserControl
    {
        private const int DISPLAYLINKS_DEF = 15;    // Standard set, can be overridden.
        /// <summary>
        /// Instance limit on numbered page links in the footer; starts at DISPLAYLINKS_DEF and is
        /// set to 7 by CreateControl when the session reports a small device.
        /// </summary>
        private int DISPLAYLINKS = DISPLAYLINKS_DEF;
        // Cell content
        private const int TYPE_TEXT= 0;
        /// <summary>
        /// Cell types are compared with FenmeroGrid.nType in FindColType; TYPE_HIDDEN is what
        /// FindColType returns for any zero-width column, whatever its nType.
        /// </summary>
        private const int TYPE_LINK= 1;
        private const int TYPE_CHECK= 4;
        private const int TYPE_BITMAP= 8;
        private const int TYPE_EDIT = 3;
        private const int TYPE_HIDDEN = -1;
        private const int TYPE_NOSEL = -2;
        // Control flags
        private const int T_LCTYPE_ACTION = 0x00000800;     // Act as a button only
        /// <summary>
        /// CreateControl turns ACTION or ACTSEL into a flag value of just T_LCTYPE_ACTION, so
        /// T_LCTYPE_COLLINKS stays in m_nFlags only when neither of those bits was passed.
        /// </summary>
        private const int T_LCTYPE_ACTSEL = 0x00001000;     // Act as a select only
        private const int T_LCTYPE_COLLINKS = 0x00400000;

        /// <summary>
        /// Built by CreateTableData and its helpers; its rows are cleared and recreated on each
        /// SetData or SetPage, and SyncData reads checkboxes back from it by row and cell index.
        /// </summary>
        private System.Web.UI.WebControls.Table m_tab;
        private int m_nCtrlID;
        /// <summary>
        /// The table is added to this placeholder in CreateControl; the parent placeholder passed
        /// in is kept in m_parent and is only read to reach its Page as a MainForm for click
        /// handlers.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
        private System.Web.UI.WebControls.PlaceHolder m_parent;
        /// <summary>
        /// Only this control's entries from the full description, in their original order; entry i
        /// describes column i of every row in m_sItems, where nWidth 0 hides the column, nAlign 1
        /// right-aligns it and a non-text nType overrides the cell type.
        /// </summary>
        private Fenmero.Structs.FenmeroGrid[] m_desc;
        /// <summary>
        /// Both the number of description entries and the row width of m_sItems.
        /// </summary>
        private int m_nCols;
        /// <summary>
        /// Data rows without the header row, set by CreateTableData.
        /// </summary>
        private int m_nRows;
        /// <summary>
        /// Rows per page, 8 unless SetDisplayRows changes it.
        /// </summary>
        private int m_nDisplayRows;

        /// <summary>
        /// Count of columns with non-zero width; the footer's left cell spans this minus one.
        /// </summary>
        private int m_nVisibleCols;
        private bool m_bAsLinks;
        /// <summary>
        /// 1-based current page, restored from the session in CreateControl and stored back by
        /// SetPage.
        /// </summary>
        private int m_nCurPage;
        private int m_nTotalPages;
        /// <summary>
        /// Element r*m_nCols+c is row r, column c, with row 0 as the header; the caller's array
        /// itself is kept, so SyncData's edits land in it.
        /// </summary>
        private string[] m_sItems;
        private UInt32 m_dwDlgID;
        private int m_nFlags;
        /// <summary>
        /// 1-based index of the selected data row across all pages, or -2 for no selection.
        /// </summary>
        private int m_nSelected;
        /// <summary>
        /// Counter that keeps LinkButton IDs unique within one row; CreateRows resets it to 0 for
        /// every row.
        /// </summary>
        private int m_nIDWrk;
        /// <summary>
        /// m_bDblclk is set when ACTSEL is passed to CreateControl; m_bSelChange is set when ACTION
        /// is passed and decides WantEvent's result.
        /// </summary>
        private bool m_bDblclk;
        private bool m_bSelChange;
        protected static string SEP2 = "\t";


        /// <summary>
        /// Wired to Load by InitializeComponent; all building happens in CreateControl and SetData,
        /// so nothing is done here.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Gets called to scan a global description (several list controls) and extract the relevant parts
        /// to the current control.
        /// </summary>
        /// <param name="desc">Complete control description</param>
        private void ParseDesc(Fenmero.Structs.FenmeroGrid[]desc)
        {
            // Makes two passes over the shared description. The first counts entries whose nCtrlID
            // matches this control to size m_desc; the second copies them in order and counts the
            // visible ones. Example: entries for controls 5,7,5,5 with widths 10,20,0,30 and
            // m_nCtrlID 5 give m_nCols 3 and m_nVisibleCols 2. m_nCtrlID must already be set,
            // which CreateControl does before calling this.
            m_nVisibleCols = 0;
            m_nCols = 0;
            int ia =0;
            for (ia = 0; ia < desc.Length; ia++)
            {
                if (desc[ia].nCtrlID == m_nCtrlID)
                {
                    m_nCols++;
                }
            }
            m_desc = new Fenmero.Structs.FenmeroGrid[m_nCols];
            int j;
            ia= j =0;
            for (ia = 0; ia < desc.Length; ia++)
            {
                if (desc[ia].nCtrlID == m_nCtrlID)
                {
                    // j advances only on matching entries, so m_desc keeps the relative order of
                    // this control's columns.
                    m_desc[j++] = desc[ia];
                    if (desc[ia].nWidth != 0)
                    {
                        m_nVisibleCols++;
                    }
                }
            }


        }
        /// <summary>
        /// Method to invoke when Trinn creates a list control
        /// </summary>
        /// <param name="parent">ref to parent placeholder</param>
        /// <param name="dwDlgID">Current dialog</param>
        /// <param name="nCtrlID">control id</param>
        /// <param name="desc">Grid structure</param>
        /// <param name="nFlags">Flags, se Alloy.h</param>
        public bool CreateControl(System.Web.UI.WebControls.PlaceHolder parent,UInt32 dwDlgID,int nCtrlID, Fenmero.Structs.FenmeroGrid[]desc, int nFlags)
        {
            // Must run before SetData, since it creates the table and column layout the other
            // methods fill; selection starts at -2 (none) and pages show 8 rows.
            m_tab = new System.Web.UI.WebControls.Table();                 
            m_nCtrlID = nCtrlID;
            m_dwDlgID = dwDlgID;
            m_nFlags = nFlags;
            m_nSelected = -2;
            m_nDisplayRows = 8;
            m_bDblclk = m_bSelChange = false;
            // The session object is looked up by the current session index; small devices get
            // fewer numbered page links.
            if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bSmallDevice)
            {
                DISPLAYLINKS = 7;
            }

		    // With ACTION set, every other flag bit is dropped, so the ACTSEL test below then
		    // fails; m_bSelChange makes WantEvent return 7.
		    if((m_nFlags&T_LCTYPE_ACTION)==T_LCTYPE_ACTION)
            {
                m_bSelChange = true;
                m_nFlags = T_LCTYPE_ACTION;	// Brukes for Click event også
            }
            // Reached with success only when ACTION was not passed: ACTSEL sets m_bDblclk and is
            // also turned into plain ACTION, so both paths leave m_nFlags equal to
            // T_LCTYPE_ACTION.
            if((m_nFlags&T_LCTYPE_ACTSEL)==T_LCTYPE_ACTSEL)
            {
                m_bDblclk = true;
                m_nFlags = T_LCTYPE_ACTION;
            }
            if((m_nFlags&T_LCTYPE_ACTION)==T_LCTYPE_ACTION && (m_nFlags&T_LCTYPE_ACTSEL)==T_LCTYPE_ACTSEL)
            {
                m_nFlags &= T_LCTYPE_ACTSEL;
             }
                //Bygging av html-tabellen
            m_tab.Attributes["width"] ="100%";
            m_tab.CssClass = "ListControl";
            m_tab.CellPadding = 2;
            m_tab.CellSpacing = 0;
            // The ID LC plus the control id keeps tables of different list controls on one page
            // distinct.
            m_tab.ID = "LC" + nCtrlID.ToString();
            m_parent = parent;

            //Ser ut til å være helt nødvendig til slutt i SetData
            PlaceHolder1.Controls.Add(m_tab);   //Temp containerobjekt trengs inntil evt hide jobbes med.

            // The column layout must be known before anything reads m_desc or m_nCols.
            ParseDesc(desc);
            // Restores the page this dialog and control last showed, as stored in the session, so
            // paging survives postbacks; SetPage writes the value.
            m_nCurPage = Global.m_cCommon[Global.GetSessionIndex()].m_session.GetListControlPage(dwDlgID,nCtrlID);
            m_bAsLinks = false;
            // ACTION, which after the step above also covers ACTSEL, or COLLINKS turns on link
            // mode, in which FindColType makes the leading visible text column clickable.
            if((m_nFlags&T_LCTYPE_ACTION)==T_LCTYPE_ACTION ||
                (m_nFlags&T_LCTYPE_ACTSEL)==T_LCTYPE_ACTSEL ||
                (m_nFlags&T_LCTYPE_COLLINKS)==T_LCTYPE_COLLINKS)
                m_bAsLinks = true;      // First col contains links. If all cols are hidden, that's ok.
            return true;
        }

        /// <summary>
        /// Hidden column header row.
        /// </summary>
        private void CreateHeader(string[] sItems)
        {
            // Builds one header row from the first m_nCols entries of sItems, that is row 0,
            // adding cells only for columns FindColType does not hide, so the cell count equals
            // the visible column count.
            int i;
            System.Web.UI.WebControls.TableRow tr = new System.Web.UI.WebControls.TableRow();
            m_tab.Rows.Add(tr);
            tr.CssClass = "ListControl-header";
            for (i = 0; i < m_nCols; i++)
            {
                System.Web.UI.WebControls.TableCell tcl = new System.Web.UI.WebControls.TableCell();
                if(FindColType(i) != TYPE_HIDDEN)
                {
                    tr.Cells.Add(tcl);
                    tcl.Text = sItems[i];
                    tcl.HorizontalAlign = FindAdjust(i);
                    tcl.CssClass = "ListControl-header-link";
                    tcl.Wrap = false;	// Indicate that we want popup menus
                }
            }
        }

        /// <summary>
        /// Will create the column header row available as a normal row, typically the nRow=0.
        /// Header will be presented in different colors.
        /// </summary>
        private void CreateHeadLine(string[] sItems)
        {
            // Produces the same row as CreateHeader: header classes and one cell per non-hidden
            // column, text from sItems[i] for i below m_nCols.
            int i;
            System.Web.UI.WebControls.TableRow tr = new System.Web.UI.WebControls.TableRow();
            m_tab.Rows.Add(tr);
            tr.CssClass = "ListControl-header";
            for (i = 0; i < m_nCols; i++)
            {
                System.Web.UI.WebControls.TableCell tcl = new System.Web.UI.WebControls.TableCell();
                if (FindColType(i) != TYPE_HIDDEN)
                {
                    tr.Cells.Add(tcl);
                    tcl.Text = sItems[i];
                    tcl.HorizontalAlign = FindAdjust(i);
                    tcl.CssClass = "ListControl-header-link";
                    tcl.Wrap = false;	// Indicate that we want popup menus
                }
            }
        }

        /// <summary>
        /// Calling this will see what should be displayed.
        /// </summary>
        /// <param name="nCol">Column index</param>
        /// <returns>Type of display</returns>
        private int FindColType(int nCol)
        {
            // Decides a column's cell type in this order: zero width hides it whatever its nType;
            // a non-text nType is returned as it stands; otherwise the default is link in link
            // mode and text outside it.
            int nDefType;

            nDefType = TYPE_TEXT;							// Normal - text no action.
            if (m_bAsLinks)									// All columns can be pressed.
                nDefType = TYPE_LINK;
            if (nCol >= 0 && nCol < m_nCols)
            {
                if (m_desc[nCol].nWidth == 0)				// No writing, this cell is hidden
                    return TYPE_HIDDEN;

                if (m_desc[nCol].nType != TYPE_TEXT)		// Explicit default-override
                    return m_desc[nCol].nType;
            }

            // In link mode only columns up to the first visible TEXT-typed column stay links.
            // Example: widths 0,10,20 all typed TEXT give i=1, so column 0 is hidden, column 1 is
            // a link and column 2 (2 > 1) is plain text.
            if (m_bAsLinks)									// Controllist with linksupport, must find textdef cells and make subsequent textdefs
            {											    // into links. Used when entire row makes a onClick on columnZero
                int i;									
                for (i = 0; i < m_nCols; i++)
                {
                    if (m_desc[i].nType == TYPE_TEXT &&	    // Fant start up mot slutten på grid.
                        m_desc[i].nWidth != 0)			    // ... in-text-links doesn't count.
                        break;
                }
                if (nCol > i)								// Defs missing, cells after last expl. text def
                    return TYPE_TEXT;							// should make clickable
            }
            return nDefType;								// Default cell-content
        }

        /// <summary>
        /// Calculates left or right adjustions
        /// </summary>
        private System.Web.UI.WebControls.HorizontalAlign FindAdjust(int nCol)
        {

            // Bitmap columns return NotSet; nAlign 1 returns Right; everything else, including an
            // index outside the columns, returns Left.
            if (nCol >= 0 && nCol < m_nCols)						// Sanity
            {
		        // T_LCTYPE_BITMAP
		        if (m_desc[nCol].nType == TYPE_BITMAP)
			        return System.Web.UI.WebControls.HorizontalAlign.NotSet;
		        if (m_desc[nCol].nAlign == 1)							// 0==Left, 1==Right
			        return System.Web.UI.WebControls.HorizontalAlign.Right; // Styr med CSS.
            }
            return System.Web.UI.WebControls.HorizontalAlign.Left;								// Default value
        }

        /// <summary>
        /// Calculates the width in % from the gridlist
        /// </summary>
        private string FindRelWidth(int nCol)
        {

            // Returns a column's share of the summed widths of this control's columns as a whole
            // percent, truncated by integer division. Example: widths 10,30,0,60 sum to 100, so
            // column 1 gives 30%; widths 1 and 2 give 33% for column 0. Hidden columns add 0, and
            // a zero sum or bad index gives 0%.
            int nAcc ,i ;
            nAcc = 0;
            for (i = 0; i < m_nCols; i++)		                    // Summera alla relatva bredder
                nAcc += m_desc[i].nWidth;
            if (nCol >= 0 && nCol < m_nCols && nAcc != 0)
            {
                int nCellWidth;
                nCellWidth = (100 * m_desc[nCol].nWidth / nAcc);    // Kolonnebredd i %
                return string.Format("{0}%", nCellWidth);
            }
            return "0%";
        }

        /// <summary>
        /// Adds cell contents including formatting
        /// </summary>
        private void AddCellContent(	System.Web.UI.WebControls.TableRow row,
            string[] sItems,                    // Items, row, cols are a column described array         
            int nCurRowIndex,                   //  TextLine
            int nRow,                           //      NotUsed
            int nCol,                           //      TEXTLINE 11
                                                 //  TextLine            
                                                //      NotUsed         
                                                //      TEXTLINE 21

            bool bSelected, 
            bool bAddCSS, 
            string sColCSS,
            bool bDisableLink)
        {
            // Renders one cell. It locates the value in the flat array, picks the type with
            // FindColType, applies width and span markers, then creates the matching control.
            // Hidden columns produce no cell at all, which is why MapCol skips zero-width columns
            // to find a cell.
            System.Web.UI.WebControls.TableCell tcl;
            string sText = "";
            MainForm mfTemp;
            bool bEmpty = false;
            mfTemp = (MainForm)m_parent.Page;
            // The value index skips the header row (m_nCols), then whole pages, then rows within
            // the page, then the column. Example with 4 columns and 8 rows per page, page index 1,
            // row 2, column 3: 4+32+8 = 44, so nRealRow is 11 and the value index is 47.
            int nSumRow = m_nCols;                      // Current row (accumulated)

            nSumRow += m_nDisplayRows * nCurRowIndex * m_nCols;
            nSumRow += nRow * m_nCols;
            int nRealRow = nSumRow / m_nCols;           // Idx of sItems array for first element in purent row for current

            nSumRow += nCol;                            // Pekere i sItems-arrayen første prikk for gjeldende verdi
            // An index past the array end, as on the last page, shows a non-breaking space and is
            // forced to plain text below.
            if (nSumRow < sItems.Length)
            {
                sText = sItems[nSumRow];
            }
            else
            {
                sText = "&nbsp;";
                bEmpty = true;              // Empty cells shouldn't be clickable, means that we don't overrun a list
            }
            int type = FindColType(nCol);
            if (type == TYPE_HIDDEN)
            {
                return;
            }
            if (bEmpty)                     // If nothing to display, we won't let it be clickable in any case
            {
                type = TYPE_TEXT;
            }
            // bDisableLink comes from NOLINK: or @LCHEAD markers in column 0 of the row; links
            // become text here and checkboxes are left out further down.
            if (bDisableLink && type == TYPE_LINK)  // Not clickable, perhaps hidden at higher level
            {
                type = TYPE_TEXT;
            }

            tcl = new System.Web.UI.WebControls.TableCell();
            row.Cells.Add(tcl);
            // Right alignment is set as an inline style whether or not bAddCSS is set.
            if (m_desc[nCol].nAlign == 1)       // 0== left
            {
                tcl.Style.Add("text-align", "right");
            }
            // bAddCSS is CreateRows' odd flag, which stays true only until a row with an LCODD,
            // LCEVEN or @LC marker has been met in that call.
            if (bAddCSS)
            {
                tcl.Attributes["width"]= FindRelWidth(nCol);
                tcl.Wrap = false;
                tcl.HorizontalAlign = FindAdjust(nCol);
                tcl.CssClass = "ListcontrolTD";
            }
            // A non-empty column class taken from column 0 markers replaces ListcontrolTD.
            if (sColCSS.Length > 0)
            {
                tcl.CssClass = sColCSS;     // Overstyrer
            }
            // A [[value]] marker sets the cell's CSS width to value and is removed from the text.
            // Example: Name[[40%]] shows Name with width 40%.
            int nTSt = sText.IndexOf("[[");
            int nTSl = sText.IndexOf("]]");
            if (nTSt != -1 && nTSl != -1)
            {
                string w = sText.Substring(nTSt + 2, nTSl - nTSt - 2);
                tcl.Style.Add("width", w);
                sText = sText.Substring(0, nTSt) + sText.Substring(nTSl + 2);
            }

            // A {{n}} marker sets the column span and is removed. If n does not parse, iv stays -1
            // and the text is shown unchanged, braces included. Example: Total{{3}} shows Total
            // spanning three columns.
            int nTSct = sText.IndexOf("{{");   // Fleire kolonner ?
            int nTScl = sText.IndexOf("}}");
            if (nTSct != -1 && nTScl != -1)
            {
                int iv = -1;
                try
                {
                    iv = int.Parse(sText.Substring(nTSct + 2, nTScl - nTSct - 2));
                    sText = sText.Substring(0, nTSct) + sText.Substring(nTScl + 2);
                }
                catch
                {
                }
                if (iv >= 0)
                {
                    tcl.ColumnSpan = iv;    // Number of columns
                }
            }

            switch (type)
            {
                case TYPE_LINK:
                    {
                        // Empty cells and the past-the-end filler stay plain text, so no link is
                        // made for them.
                        if (sText.Equals("") || sText.Equals("&nbsp;"))
                        {
                            tcl.Text = sText;   // Do not clickable if empty
                            break;
                        }
                        System.Web.UI.WebControls.LinkButton lb = new System.Web.UI.WebControls.LinkButton();
                        // With COLLINKS, the whole cell also gets as onclick the JavaScript found
                        // in a hidden column of the same row, see GetClickCommand.
                        if ((m_nFlags&T_LCTYPE_COLLINKS) == T_LCTYPE_COLLINKS)
                        {
                            tcl.Attributes.Add("onclick", GetClickCommand(sItems,  nCurRowIndex, nRow));
                        }
                        // Text without an anchor becomes a LinkButton with ID C plus control id,
                        // array row number (header counted as 0) and the per-row link counter;
                        // MainForm.ListControl_Click receives its click.
                        if (sText.IndexOf("<a href") == -1)     // Check for A HREF syntax
                        {
                            tcl.Controls.Add(lb);
                            lb.Text = sText;
                            lb.ID = "C" + m_nCtrlID.ToString() + "_" + nRealRow.ToString() + "_" + m_nIDWrk.ToString();
                            m_nIDWrk++;
                            lb.Click += new System.EventHandler(mfTemp.ListControl_Click);
                        }
                        else    // Plain HREF HTML syntax
                        {
                            string sNew;
                            int nFi, nSi, nGt;
                            string sVal;

                            // Text that already holds <a href markup is written into the cell as
                            // HTML rather than wrapped in a LinkButton.
                            sNew = sText;
                            nFi = sText.IndexOf("=");
                            if (nFi > -1)
                            {
                                nSi = sText.IndexOf("=", nFi + 1);
                                if (nSi > -1)
                                {
                                    nGt = sText.IndexOf(">", nSi);
                                    sVal = sText.Substring(nSi + 1, nGt - nSi - 1);
                                    sNew = sText.Substring(0, nSi + 1) + sVal + sText.Substring(nGt);
                                }
                            }
                            tcl.Text = sNew;    
                        }
                    }
                    break;
                case TYPE_CHECK:
                    {
                        // Checkboxes are left out when the row's links are disabled, leaving the
                        // cell empty; J means checked, anything else unchecked, and the ID X plus
                        // control id, row and column lets SyncData's values be traced per cell.
                        if (!bDisableLink)
                        {
                            System.Web.UI.WebControls.CheckBox cb = new System.Web.UI.WebControls.CheckBox();
                            tcl.Attributes["align"] = "center";
                            tcl.Controls.Add(cb);
                            if (sText == "J")
                            {
                                cb.Checked = true;
                            }
                            cb.Text = "";
                            cb.ID = "X" + m_nCtrlID.ToString() + "_" + nRealRow.ToString() + "_" + nCol.ToString();
                        }
                    }
                    break;
                case TYPE_EDIT:
                    {
                        // Edit cells get a TextBox with the same X plus control id, row and column
                        // ID pattern as checkboxes.
                        System.Web.UI.WebControls.TextBox eb = new System.Web.UI.WebControls.TextBox();
                        tcl.Attributes["align"] = "center";
                        tcl.Controls.Add(eb);
                        eb.Text = sText;
                        eb.ID = "X" + m_nCtrlID.ToString() + "_" + nRealRow.ToString() + "_" + nCol.ToString();
                    }
                    break;
                case TYPE_BITMAP:
                    {
                        System.Web.UI.WebControls.Image img = new System.Web.UI.WebControls.Image();
                        tcl.Attributes["align"] = "center";
                        tcl.Controls.Add(img);
                        // An empty image name hides the image; otherwise the name is resolved
                        // under lcimage/ through the session's URL builder.
                        if (sText.Length == 0)
                        {
                            img.Visible = false;
                        }
                        else
                        {
                            img.ImageUrl = Global.m_cCommon[Global.GetSessionIndex()].m_gen.MakeImageURL("lcimage/" + sText);
                        }
                        img.AlternateText = "";
                    }
                    break;
                case TYPE_TEXT:
                    tcl.Text = sText;
                    break;
            }
        }


        /// <summary>
        /// For extra headercolunms that aren't row-bound, written inside row 0.
        /// </summary>
        private void AddHeaderCell(	System.Web.UI.WebControls.TableRow row,
            string[] sItems,					// Items, row, cols, actual textcell
            int nCurRowIndex,					// Indikerer side
            int nRow,							// Nope
            int nCol,							// Textcellekolonne
            bool bSelected)						// Inaktiv
        {
            // Fills an LCHEAD row. It adds a spacer cell of four non-breaking spaces, then one
            // cell holding the value of column nCol, which CreateRows passes as 2. Both cells copy
            // the row's background colour as an inline style when one is set. bSelected is not
            // read.
            System.Web.UI.WebControls.TableCell tcl;
            string sText = "";
            bool bEmpty = false;
             MainForm mfTemp;
            mfTemp = (MainForm)m_parent.Page;
            // Same index arithmetic as AddCellContent, so nRealRow counts the header as row 0.
            int nSumRow = m_nCols;		// Gjeldende rad (akkumulert)
            nSumRow += m_nDisplayRows * nCurRowIndex * m_nCols;
            nSumRow += nRow * m_nCols;
            int nRealRow = nSumRow / m_nCols;	// Indeks i sItems-arrayen for første element i gjeldende forelderrad
            nSumRow += nCol;					// Pekere i sItems-arrayen første prikk for gjeldende verdi
            if (nSumRow < sItems.Length)
            {
                sText = sItems[nSumRow];
            }
            else									// Nesten-overskriving av liste, siste side
            {
                sText = "&nbsp;";
                bEmpty = true;						// Ikke klikkefarlige, feks elementer etter headeren.
            }
            int type = FindColType(nCol);

            if (type == TYPE_HIDDEN)
            {
                return;
            }
            if (bEmpty)	// Aldri clickable da det finnes ingen headere for third cell
            {
                type = TYPE_TEXT;
            }
            tcl = new System.Web.UI.WebControls.TableCell();
            row.Cells.Add(tcl);
            tcl.Text = "&nbsp;&nbsp;&nbsp;&nbsp;";
            // row.BackColor was set from the colour name in the LCHEAD marker, so its Name gives
            // that name back for the style.
            if (row.BackColor != System.Drawing.Color.Empty)
            {
                tcl.Style.Add("background-color", row.BackColor.Name);
            }

            tcl = new System.Web.UI.WebControls.TableCell();
            row.Cells.Add(tcl);
            if (row.BackColor != System.Drawing.Color.Empty)
            {
                tcl.Style.Add("background-color", row.BackColor.Name);
            }
            tcl.HorizontalAlign = FindAdjust(nCol);
            tcl.Text = sText;

            // The text is set before the switch, so link and edit types show plain text here;
            // checkboxes are added here even when the row's links are off.
            switch (type)
            {
                case TYPE_CHECK:
                    {
                            System.Web.UI.WebControls.CheckBox cb = new System.Web.UI.WebControls.CheckBox();
                            tcl.Attributes["align"] = "center";
                            tcl.Controls.Add(cb);
                            if (sText == "J")
                            {
                                cb.Checked = true;
                            }
                            cb.Text = "";
                            cb.ID = "X" + m_nCtrlID.ToString() + "_" + nRealRow.ToString() + "_" + nCol.ToString();
                    }
                    break;
                case TYPE_BITMAP:
                    {
                        System.Web.UI.WebControls.Image img = new System.Web.UI.WebControls.Image();
                        tcl.Attributes["align"] = "center";
                        tcl.Controls.Add(img);
                        if (sText.Length == 0)
                        {
                            img.Visible = false;
                        }
                        else
                        {
                            img.ImageUrl = Global.m_cCommon[Global.GetSessionIndex()].m_gen.MakeImageURL("lcimage/" + sText);
                        }
                        img.AlternateText = "";
                    }
                    break;
                case TYPE_TEXT:
                    tcl.Text = sText;
                    break;
            }
         }
        /// <summary>
        /// Extracts the javascript from GridCommand
        /// </summary>
        private string GetClickCommand(string[] sItems, int nCurRowIndex, int nRow)
        {

            // Uses the same row index as AddCellContent, then scans this row's zero-width columns
            // left to right and returns the first value containing javascript, or an empty string
            // when none does or the row lies past the array end.
            int nIdx = m_nCols;
            nIdx += m_nDisplayRows * nCurRowIndex * m_nCols;
            nIdx += nRow * m_nCols;
            int nRealRow = nIdx / m_nCols;
 
            for (int i = 0; i < m_nCols; i++)
            {
                if (m_desc[i].nWidth == 0)
                {
                    if (sItems.Length > nIdx + i)
                    {
                        string cmd = sItems[nIdx + i];
                        if (cmd.IndexOf("javascript") != -1)
                        {
                            return cmd;
                        }
                    }
                }
            }
            return "";

        }

        /// <summary>
        /// Get value for a cell, but not able to clicked on
        /// </summary>
        private string GetHiddenVal(string[] sItems, int nCurRowIndex, int nRow)
        {
            // Returns column 0 of the given row only when column 0 is hidden (zero width); a
            // visible column 0, or a row past the array end, gives an empty string.
            string sText = "";
            MainForm mfTemp;
            mfTemp = (MainForm)m_parent.Page;
            int nSumRow = m_nCols;                                  // Current row (accumulated)

            nSumRow += m_nDisplayRows * nCurRowIndex * m_nCols;
            nSumRow += nRow * m_nCols;
            int nRealRow = nSumRow / m_nCols;                       // Idx of sItems array for first element in current row

            if (nSumRow < sItems.Length)
            {
                sText = sItems[nSumRow];
            }
            else
            {
                sText = "";
            }
            int type = FindColType(0);
            if (type != TYPE_HIDDEN)
            {
                return "";
            }
            return sText;
        }

        private void CreateRows(string[] sItems, int nCurIndex)
        {
            // Adds one table row per data row, m_nRows in all rather than one page's worth, so on
            // later pages the rows beyond the array end come out as filler cells. Column 0 is read
            // first for markers (LCHEAD:, LCSUBL:, LCODD, LCEVEN, NOLINK:, @LC) that set the row
            // class, the column class and link suppression. Every cell then goes to AddCellContent
            // unless an LCHEAD or LCSUBL row replaced the row's cells.
            bool odd = true;
            // sColCSS is declared outside the row loop and is reset only when column 0 has more
            // than six characters, so a shorter column 0 value keeps the previous row's column
            // class.
            string sColCSS = "";
            for (int i = 0; i < sItems.Length / m_nCols - 1; i++)      // Allow only buffer_size rows. Start at row 1, not 0
            {
                System.Web.UI.WebControls.TableRow tr = new System.Web.UI.WebControls.TableRow();
                m_tab.Rows.Add(tr);
                // Row IDs use the row's position in the table, not its array row number.
                tr.ID = m_nCtrlID.ToString() + "_" + i;
                tr.CssClass = "ListControlTR";
                bool bSel = false;
                // m_nSelected is 1-based across pages, so row i on zero-based page nCurIndex is
                // selected when i + nCurIndex*m_nDisplayRows equals m_nSelected-1; lists in link
                // mode never highlight.
                if(i+nCurIndex*m_nDisplayRows == m_nSelected-1 && !m_bAsLinks)
                {
                    tr.Style.Add("color","#ffffff");
                    // FromArgb gives an unnamed colour whose Name is eight hex digits with alpha
                    // first; dropping the first two leaves 000080.
                    tr.Style.Add("background-color", "#"+System.Drawing.Color.FromArgb(0,0,128).Name.Substring(2));
                    bSel = true;
                }
                m_nIDWrk = 0;
                bool bLinkOff = false;
                    // No header, all the rest of the rows are normal
                for (int j = 0; j < m_nCols; j++)
                {
                    if(j==0)
                    {
                        // Same index arithmetic as AddCellContent for column 0 of this row;
                        // markers are only looked for when that value has at least seven
                        // characters.
                        int nSumRowTemp = m_nCols;
                        bLinkOff = false;

                        nSumRowTemp += m_nDisplayRows * nCurIndex * m_nCols;
                        nSumRowTemp += i * m_nCols;
                        int nRealRowTemp = nSumRowTemp / m_nCols;
                            nSumRowTemp += j;
                            if (nSumRowTemp < sItems.Length)
                            {
                                if(sItems[nSumRowTemp].Length>6)
                                {
                                        // LCHEAD:<colour>:... turns the row into a section header.
                                        // The name between the first two colons becomes the
                                        // background, the fore colour is built from the name
                                        // #FFFFFF, and AddHeaderCell shows column 2 of the row.
                                        // Example: LCHEAD:Silver:x gives background Silver. The
                                        // break ends the column loop, so no other cells are added.
                                        if(sItems[nSumRowTemp].Substring(0,7).Equals("LCHEAD:"))
                                        {						
                                            tr.CssClass="ListControlHead";
                                            string sTemp, sTemp2;
                                            sTemp = sItems[nSumRowTemp].ToString();		// LCHEAD:
                                            int nSepIdx=	sTemp.IndexOf(":",0);
                                            if(nSepIdx>-1)
                                            {
                                                sTemp = sTemp.Substring(nSepIdx+1,sTemp.Length-nSepIdx-1);
                                                int nSepIdx2 =	sTemp.IndexOf(":",0);
                                                if(nSepIdx2>-1)
                                                {
                                                    sTemp2 = sTemp.Substring(0,nSepIdx2);// Idx 1 och idx 0
                                                    System.Console.WriteLine(sTemp2);
                                                    tr.BackColor	= Color.FromName(sTemp2);	// Backround color
                                                    tr.ForeColor	= Color.FromName("#FFFFFF");		// Forground
                                                    AddHeaderCell(tr,sItems,nCurIndex,i,j+2,bSel);	// Skip first cell and skip=1, extra header description
                                                    break;	
                                                }
                                            }
                                            
                                        }
                                        else
                                        {
                            
                                    sColCSS = "";
                                    // LCSUBL:<w1;w2;...>:... replaces the row with a spacer cell
                                    // and one cell holding an inner table. Each width from the
                                    // semicolon list pairs with the tab-separated part of the same
                                    // index in column 2 of this row. Example: widths 40;60 and
                                    // column 2 holding a, tab, b give cell a at 40% and cell b at
                                    // 60%. Column 2 must exist and hold at least as many parts as
                                    // there are widths.
                                    if(sItems[nSumRowTemp].Substring(0,7).Equals("LCSUBL:"))
                                    {						// Sub structure in cell xx0 containing rows<010>    6;4:<010>textval1<t>textval2<010>
                                        tr.CssClass ="";
                                        
                                        string sTemp, sTemp2;
                                        sTemp = sItems[nSumRowTemp].ToString();		// LCSUBL:
                                        int nSepIdx=	sTemp.IndexOf(":",0);
                                        if(nSepIdx>-1)
                                        {
                                            sTemp = sTemp.Substring(nSepIdx+1,sTemp.Length-nSepIdx-1);
                                            int nSepIdx2 =	sTemp.IndexOf(":",0);
                                            if(nSepIdx2>-1)
                                            {
                                                sTemp2 = sTemp.Substring(0,nSepIdx2);// Idx 1 och idx 0
                                                char cSep;
                                                cSep	= Convert.ToChar(";");
                                                string[] col = sTemp2.Split(cSep);	// Only one row !
                                                cSep	= Convert.ToChar("\t");
                                                string[] arr1 = sItems[nSumRowTemp+2].Split(cSep);

                                                sTemp2 = "<table width='100%' border='0' cellpadding='0' cellspacing='0'><tr>";
                                                for(int n=0;n<col.Length;n++)
                                                {
                                                    sTemp2+="<td width='"+col[n]+"%'>"+arr1[n]+"</td>";
                                                }
                                                sTemp2+="</tr></table>";
                                                System.Web.UI.WebControls.TableCell tcl;
                                                tcl = new System.Web.UI.WebControls.TableCell();
                                                tr.Cells.Add(tcl);
                                                tcl.Text = "&nbsp;&nbsp;&nbsp;&nbsp;";

                                                tcl = new System.Web.UI.WebControls.TableCell();
                                                tr.Cells.Add(tcl);
                                                tcl.Text = sTemp2;
                                                break;	
                                            }
                                        }
                                    
                                        
                                    }
                                    // LCODD and LCEVEN set the zebra row class and the LCColTD
                                    // column class, unless the character right after the prefix is
                                    // 2 (LCODD2, LCEVEN2), which leaves the column class empty.
                                    // Either one also sets odd to false for this and every later
                                    // row of the call.
                                    if(sItems[nSumRowTemp].StartsWith("LCODD"))	// Pair 1
                                    {
                                        tr.CssClass="ListControlTROdd";
                                        odd = false;
                                        sColCSS = "LCColTD";
                                        if(sItems[nSumRowTemp][5]=='2')	//	Pair 2{version}
                                            sColCSS="";
                                    }
                                    else if(sItems[nSumRowTemp].StartsWith("LCEVEN"))
                                    {
                                        tr.CssClass="ListControlTREven";
                                        odd = false;
                                        sColCSS = "LCColTD";
                                        if(sItems[nSumRowTemp][6]=='2')
                                            sColCSS="";
                                    }
                                    // NOLINK: anywhere in column 0 turns this row's links into
                                    // text and drops its checkboxes.
                                    if(sItems[nSumRowTemp].IndexOf("NOLINK:")!=-1)		// Mye bygg som ikke er med
                                    {
                                        bLinkOff = true;
                                    }
                                    // @LC<name>:... uses the text between the @ and the first
                                    // colon as both row and column class, e.g. @LCTotal:5 gives
                                    // class LCTotal; an @LCHEAD prefix in any letter case also
                                    // disables links.
                                    if(sItems[nSumRowTemp].Substring(0,3).Equals("@LC"))		// Vi vil ha spesialstyling
                                    {
                                        int nIdx = sItems[nSumRowTemp].IndexOf(":");
                                        if(nIdx>0)
                                        {
                                            tr.CssClass = sColCSS = sItems[nSumRowTemp].Substring(1,nIdx-1);
                                        }
                                        odd = false;
                                        if(sItems[nSumRowTemp].Substring(0,7).ToUpper().Equals("@LCHEAD"))
                                            bLinkOff = true;
                                    }
                                        }
                                }
                            }
                    }
                    // Runs for every column, including column 0, whose marker text is rendered
                    // like any other value unless that column is hidden.
                    AddCellContent(tr,sItems,nCurIndex,i,j,bSel,odd,sColCSS,bLinkOff);
                }
            }
        }

        /// <summary>
        /// Check criteria for creating a sum line (last line on the screen)
        /// </summary>
        private bool WantSum(string[] sItems)
        {
            // A sum row is wanted as soon as any column is right-aligned and not a bitmap, which
            // is how numeric columns are recognised here.
            int i;
            bool bWant = false;
            for (i = 0; i < m_nCols; i++)
            {
                if (m_desc[i].nAlign==1 && m_desc[i].nType != TYPE_BITMAP)        // Align 1 - Right-align - Numeric
                    bWant = true;
            }
            return bWant;
        }
        private string SumCol(string [] sItems,int nCol)
        {

            // Adds up one right-aligned, non-bitmap column over all m_nRows data rows, not only
            // the shown page; other columns and bad indexes give a non-breaking space.
            int i;
            double d;
            double dSum = 0.0;
            string sTemp="&nbsp;";

            if(nCol<0 || nCol>=m_nCols || 
                m_desc[nCol].nAlign!=1 || m_desc[nCol].nType == TYPE_BITMAP)// Not Right Align
                return sTemp;
            
            // Only condition 1) Must be rightaligned and not pictures.

            for (i = 0; i < m_nRows; i++)
            {
                int n = m_nCols + i*m_nCols;
                n += nCol;
                if (n < sItems.Length)
                {
                    sTemp = sItems[n];
                    try
                    {
                        // Leading spaces and commas are removed and dots become commas before
                        // double.Parse, which uses the current culture: 1,234.50 becomes 1234,50,
                        // read as 1234.5 under a culture whose decimal separator is a comma. A
                        // value that throws FormatException counts as 0.
                        sTemp = sTemp.TrimStart();
                        sTemp = sTemp.Replace(",", "");		// Remove the thousands separator.
                        sTemp = sTemp.Replace('.', ',');		// Trim, invert comma(.) to comma(,).
                        d = double.Parse(sTemp);
                    }
                    catch (System.FormatException ie)
                    {
                        string s = ie.Source;
                        d = 0.0;
                    }
                    dSum += d;
                }
            }
            // The f specifier gives two decimals in the current culture; a summable column with no
            // data rows shows 0 formatted this way.
            return string.Format("{0:f}",dSum);
        }
        private void CreateSum(string[] sItems, int nIndex)
        {
            // Appends a totals row, skipped on small devices or when WantSum finds no numeric
            // column. It has one cell per visible column, so it lines up with data rows that use
            // no column spans.
            int i;
            System.Web.UI.WebControls.TableCell tcl;
            System.Web.UI.WebControls.TableRow tr = new System.Web.UI.WebControls.TableRow();
            if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bSmallDevice)
                return;

            if (!WantSum(sItems))
                return;							// Not this time
             MainForm mfTemp;
            mfTemp = (MainForm)m_parent.Page;
            m_tab.Rows.Add(tr);
            for (i = 0; i < m_nCols; i++)
            {
                if (FindColType(i) != TYPE_HIDDEN)
                {
                    string sSum = SumCol(sItems, i);
                    tcl = new System.Web.UI.WebControls.TableCell();
                    tr.Cells.Add(tcl);
                    tcl.CssClass = "ListControl-sum";
                    tcl.Text = sSum;
                }
            }
        }

        /// <summary>
        /// This will create the foots for the listcontrol. Li 8.0 Like
        /// </summary>
        private void CreateFoot(string[] sItems, int nIndex)
        {
            // Builds the paging footer after appending the sum row. A left cell spanning all but
            // one visible column holds the page label, the previous and next image buttons and the
            // numbered page links; a right cell holds the first and last links. The IDs carry the
            // target: F and N with control id and page for previous and next, P with the slot for
            // numbered links, X for first and Y with the last page.
            int i,start,stop;
            System.Web.UI.WebControls.TableRow tr = new System.Web.UI.WebControls.TableRow();
            int nPages = m_nTotalPages;
            CreateSum(sItems, nIndex);      //Skal lages alltid her
             MainForm mfTemp;
            mfTemp = (MainForm)m_parent.Page;
            m_tab.Rows.Add(tr);             // This row should be 100% width
            System.Web.UI.WebControls.TableCell tcl = new System.Web.UI.WebControls.TableCell();
            tr.Cells.Add(tcl);


            tcl.ColumnSpan = m_nVisibleCols - 1;
            tcl.CssClass = "ListControl-foot";
            System.Web.UI.WebControls.Table subtab = new System.Web.UI.WebControls.Table();
            subtab.CellPadding = 0;
            subtab.CellSpacing = 0;
            subtab.ID = "F" + m_nCtrlID.ToString();
            tcl.Controls.Add(subtab);
            System.Web.UI.WebControls.LinkButton lb;
            System.Web.UI.WebControls.ImageButton im;
            System.Web.UI.WebControls.TableRow subRow = new System.Web.UI.WebControls.TableRow();
            subtab.Rows.Add(subRow);
            tcl = new System.Web.UI.WebControls.TableCell();
            subRow.Cells.Add(tcl);
            tcl.Text = "Sid " + m_nCurPage.ToString() + " av " + nPages.ToString();
            tcl.CssClass = "ListControl-foot-cell";
            im = new System.Web.UI.WebControls.ImageButton();
            tcl = new System.Web.UI.WebControls.TableCell();
            subRow.Cells.Add(tcl);
            tcl.Controls.Add(im);
            tcl.CssClass = "ListControl-foot-cell";
            im.ImageUrl = "image/lcleft.gif";
            im.ToolTip = "Förra sidan";
            // The previous and next buttons carry the neighbouring page numbers in their IDs.
            im.ID = "F" + m_nCtrlID.ToString() + "_" + (m_nCurPage - 1).ToString();
            im.Click += new System.Web.UI.ImageClickEventHandler(mfTemp.ListControlImage_Click);
            im = new System.Web.UI.WebControls.ImageButton();
            tcl = new System.Web.UI.WebControls.TableCell();
            subRow.Cells.Add(tcl);
            tcl.Controls.Add(im);
            tcl.CssClass = "ListControl-foot-cell";
            im.ImageUrl = "image/lcright.gif";
            im.ToolTip = "Nästa sida";
            im.ID = "N" + m_nCtrlID.ToString() + "_" + (m_nCurPage + 1).ToString();
            im.Click += new System.Web.UI.ImageClickEventHandler(mfTemp.ListControlImage_Click);
            // At most DISPLAYLINKS numbered links are shown.
            if (nPages > DISPLAYLINKS)
                nPages = DISPLAYLINKS;
            for (i = 0; i < nPages; i++)
            {
                lb = new System.Web.UI.WebControls.LinkButton();
                tcl = new System.Web.UI.WebControls.TableCell();
                subRow.Cells.Add(tcl);
                tcl.Controls.Add(lb);
                tcl.CssClass = "ListControl-foot-cell";
                int nPTotal = m_nTotalPages;
                // Chooses the window of pages. All pages start from 1 when they fit or the current
                // page is 3 or less; the last DISPLAYLINKS pages are shown when the current page
                // is near the end; otherwise the window centres on the current page. Example with
                // 15 links and 40 pages: page 20 gives 13..27, and page 38 gives 26..40 because 35
                // > 25.
                if (nPTotal <= DISPLAYLINKS || m_nCurPage <= 3)	// #nPages*2 minimum and, 
                {
                    start = i + 1; 
                }
                else if (m_nCurPage-3 > (nPTotal-DISPLAYLINKS))
                {
                    start = nPTotal - DISPLAYLINKS + i + 1;
                }
                else
                {
                    start = (i) + m_nCurPage-(nPages/2);	// First page nCurPage - nnPages/2 (0-39)
                }
                if (m_nCurPage == start)
                {
                    tcl.CssClass = "ListControl-foot-cell-hilight";
                }
                lb.Text = string.Format("{0}",start);
                lb.ToolTip = string.Format("Sidan {0} av {1}",start,nPTotal);
                // The ID carries the link's position in the bar (1..nPages), not the page number
                // it shows.
                lb.ID = "P" + m_nCtrlID.ToString() + "_" + (i + 1).ToString();
                lb.Click += new System.EventHandler(mfTemp.ListControl_Click);
            }
            subtab = new System.Web.UI.WebControls.Table();
            tcl = new System.Web.UI.WebControls.TableCell();
            // Last page for the Last link is m_nRows / m_nDisplayRows + 1, e.g. 20 rows at 8 per
            // page give 3.
            stop = m_nRows / m_nDisplayRows + 1;
            subtab.CellPadding = 1;
            subtab.CellSpacing = 1;
            tr.Cells.Add(tcl);
            tcl.CssClass = "ListControl-foot";
            tcl.Attributes["align"] = "right";
            tcl.Controls.Add(subtab);
            subRow = new System.Web.UI.WebControls.TableRow();
            subtab.Rows.Add(subRow);
            lb = new System.Web.UI.WebControls.LinkButton();
            tcl = new System.Web.UI.WebControls.TableCell();
            subRow.Cells.Add(tcl);
            tcl.Controls.Add(lb);
            // Small devices get image links and no separator between First and Last.
            if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bSmallDevice)
            {
                lb.Text = "<img src='image/gofirst.gif' border='0'>";
            }
            else
            {
                lb.Text = "Första";
            }
            lb.ID = "X" + m_nCtrlID.ToString() + "_1";
            lb.Click += new System.EventHandler(mfTemp.ListControl_Click);

            if (!Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bSmallDevice)
            {
                tcl = new System.Web.UI.WebControls.TableCell();
                subRow.Cells.Add(tcl);
                tcl.Text = "&nbsp;|&nbsp;";
            }
            lb = new System.Web.UI.WebControls.LinkButton();
            tcl = new System.Web.UI.WebControls.TableCell();
            subRow.Cells.Add(tcl);
            tcl.Controls.Add(lb);
            if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bSmallDevice)
            {
                lb.Text = "<img src='image/golast.gif' border='0'>";
            }
            else
            {
                lb.Text = "Sista";
            }
            lb.ID = "Y" + m_nCtrlID.ToString() + "_" + stop.ToString();
            lb.Click += new System.EventHandler(mfTemp.ListControl_Click);
        }

        private bool CreateTableData()
        {
            // Derives the row and page counts from the array and rebuilds all table rows for the
            // current page. Example: 4 columns and 44 items give 10 data rows after the header; at
            // 8 per page that is one full page plus a remainder, so 2 pages. Returns false when no
            // description entry matched this control, leaving the table as it was.
            if (m_nCols <= 0)		// Nothing to do
            {
                return false;
            }
            m_nRows = m_sItems.Length / m_nCols - 1;
            m_nTotalPages = m_nRows / m_nDisplayRows;
            if (m_nRows % m_nDisplayRows != 0)
            {
                m_nTotalPages++;
            }
            m_tab.Rows.Clear();
            // CreateRows takes a zero-based page index.
            CreateRows(m_sItems,m_nCurPage-1);
            return true;
        }

        /// <summary>
        /// Sets the data (an array), calles setpage, rebuilds
        /// </summary>
        /// <param name="sItems">The items to set</param>
        public bool SetData(string[] sItems)
        {
            // CreateControl must have run so that the table and column layout exist; the array's
            // length sets the row and page counts.
            m_sItems = sItems;
            return CreateTableData();
        }
        public void SetNewDesc(Fenmero.Structs.FenmeroGrid[]griddesc)
        {
            // Only replaces the column layout; the table is not rebuilt until the next SetData or
            // SetPage.
            ParseDesc(griddesc);
        }
        public int GetCols()
        {
            return m_nCols;
        }
        /// <summary>
        /// Set current page and generate new content based on new page
        /// </summary>
        /// <param name="nPage">Pagenr</param>
        /// <returns>Is ok</returns>
        public bool SetPage(int nPage)
        {
            // Pages outside 1..m_nTotalPages are ignored, but the table is rebuilt either way. A
            // valid page is written to the session so CreateControl restores it. m_nTotalPages
            // comes from the last CreateTableData, so SetData must run first.
            if (nPage > 0 && nPage <= m_nTotalPages)
            {
                Global.m_cCommon[Global.GetSessionIndex()].m_session.SetListControlPage(m_dwDlgID,m_nCtrlID, nPage);
                m_nCurPage = nPage;
            }
            bool retc = CreateTableData();
            return retc;
        }
        public void SetDisplayRows(int nDisplayRows)
        {
            // Takes effect on the next rebuild; call before SetData so the page counts use it.
            m_nDisplayRows = nDisplayRows;
        }
        /// <summary>
        /// In internal selection always -2 is first position in list
        /// </summary>
        
        public void SetCurSelInternal(int nCurSel)
        {
            // Any negative value becomes -2, the no-selection value.
            if ((nCurSel >= 0))
            {
                m_nSelected = nCurSel;
            }
            else
            {
                m_nSelected = -2;
            }
        }

        public int GetCurSelInternal()
        {
            int nRetVal;
            // Returns -2 in action mode or with nothing selected. Otherwise it returns
            // m_nSelected+1 and, as a side effect, switches to and rebuilds the page holding
            // m_nSelected. Example with 8 rows per page: m_nSelected 9 selects page (8/8)+1 = 2
            // and returns 10.
            if((m_nFlags&T_LCTYPE_ACTION)==T_LCTYPE_ACTION || m_nSelected < 0)
            {
                nRetVal = -2 ;
            }
            else
            {
                nRetVal = m_nSelected + 1;
                SetPage(((m_nSelected-1) / m_nDisplayRows)+1);
            }
            return nRetVal;
        }

        
        public void SetCurSel(int nCurSel)
        {
            // Only a changed selection moves the page, to the page holding row nCurSel; e.g. 17 at
            // 8 rows per page gives 16/8+1 = 3. Integer division truncates toward zero, so 0 or -2
            // gives page 1.
            if (m_nSelected != nCurSel)
            {
                m_nSelected = nCurSel;
                SetPage(((nCurSel-1)/m_nDisplayRows)+1);
            }
        }
        
        public void SetPosition(int x,int y,int cx, int cy)
        {
            // Places the table absolutely at x,y in pixels and sets its width to cx.
            m_tab.Style["Position"] = "Absolute";
            m_tab.Style["Top"] = string.Format("{0}px",y);
            m_tab.Style["Left"] = string.Format("{0}px",x);
            m_tab.Width = cx;
        }
        public int GetCurSel()
        {
            return m_nSelected;
        }
        public UInt16 WantEvent()
        {
            // 7 when the ACTION flag was passed to CreateControl, otherwise 6.
            if(m_bSelChange)
            {
                return 7;
            }
            return 6;                // DblClick
        }

        private int MapCol(int nCol)
        {
            // Converts a description column to its cell index in a rendered row by counting
            // visible columns before it, since hidden columns get no cell. Example: widths
            // 0,10,0,20 map column 3 to cell 1.
            int i, nRealCol=0;
            for (i = 0; i < nCol; i++)
            {
                if (m_desc[i].nWidth != 0)
                    nRealCol++;
            }
            return nRealCol;
        }
        
        /// <summary>
        /// Retrieve a complete set of items from the table (in memory)
        /// </summary>
        public string SyncData()			// Returnerar data som haltombuffer el NULL
        {
            System.Web.UI.WebControls.CheckBox thisBox;
            string sValue, str;
            int nRow;						// Index row, rad nr index concepts.
            int i, realrow ,idx,cols;
            bool bModified = false;
            // Copies checkbox states from the rendered rows into m_sItems as J or N. If any value
            // changed, it returns the whole array as one string, otherwise null. Only a checked
            // box over N or an empty value, or an unchecked box over J, changes a value.
            if (m_sItems == null)
            {
                return null;
            }
            // idx is the array offset of the current page; adding nRow*m_nCols with nRow from 1
            // skips the header and matches the index AddCellContent used for table row nRow-1.
            idx = m_nDisplayRows * (m_nCurPage - 1) * m_nCols;	// The table starts at the current page
            // Counts rows from the page start to the end of the data, which may be more than one
            // page because CreateRows renders all m_nRows rows.
            realrow = m_nRows - m_nDisplayRows * (m_nCurPage - 1);	// Rows from there on
            for (nRow = 1; nRow <= realrow; nRow++)	// 0=header,+curindex start att
            {
                for (i = 0; i < m_nCols; i++)		// Alla columner för raden
                {
                    if (FindColType(i) == TYPE_CHECK)   // We can't only check T_LCTYPE_CHECK because
                    {								    // visible/hidden-mechanism replaces checks
                        sValue = m_sItems[idx + nRow * m_nCols + i];
                        cols = MapCol(i);
                        // The cell must exist and hold a CheckBox first: LCHEAD and LCSUBL rows
                        // have fewer cells, and rows with links disabled have no checkbox.
                        if (m_tab.Rows[nRow-1].Cells.Count > cols && m_tab.Rows[nRow-1].Cells[cols].Controls.Count > 0 && m_tab.Rows[nRow-1].Cells[cols].Controls[0] is System.Web.UI.WebControls.CheckBox)	// header and sub-list rows have fewer cells
                        {
                            thisBox = (System.Web.UI.WebControls.CheckBox)m_tab.Rows[nRow - 1].Cells[cols].Controls[0];
                            if ((thisBox.Checked && (sValue == "N" || sValue == "")) ||
                                (!thisBox.Checked && sValue == "J"))
                                {
                                    if(thisBox.Checked)
                                        m_sItems[idx + nRow * m_nCols + i] = "J";
                                    else
                                        m_sItems[idx + nRow * m_nCols + i] = "N";
                                    bModified = true;
                                }
                        }
                    }
                }
            }
			
            // The result is eight spaces followed by every cell of every row, header included,
            // each ended by a NUL character. Example with 2 columns and one data row: eight
            // spaces, h0, NUL, h1, NUL, v0, NUL, v1, NUL.
            if(bModified)			// Build array 8 more than in SetData, extra chars added in front
            {
                str = "        ";	// Allow 8 character ahead
                for (i = 0; i < m_nRows + 1; i++)
                {
                    for (int j = 0; j < m_nCols; j++)
                    {
                        str += m_sItems[i * m_nCols + j];
                        str += "\0";
                    }
                }
                return str;
            }
            return null;
        }
		
        #region Web Form Designer generated code
        /// <summary>
        /// Hooks Page_Load through InitializeComponent before calling the base OnInit.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
