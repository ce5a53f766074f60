/*
 * Renders a paged HTML table inside an ASP.NET user control from a flat string array. The first
 * m_nCols entries of the array are column headers, and the rest are data rows of m_nCols values
 * each. CreateControl must run first: it builds the table, stores the flags and the page saved in
 * the session, and filters the column descriptors for this control id. SetData then stores the
 * array, and CreateTableData rebuilds the header, one page of rows, an optional sum row and a
 * pager footer. SetPage, SetCurSel and GetCurSelInternal rebuild the same way, and SyncData copies
 * checkbox states back into the stored array. Clicks go to handlers on the hosting MainForm, and
 * the generated control IDs carry the control id together with row, column, slot or page numbers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


using Fenmero.Structs;


namespace QUARARIX
{
	public class ListControl : System.Web.UI.UserControl
	{
		const int DISPLAYLINKS_DEF = 15;
		/// <summary>
		/// Maximum number of page-number links CreateFoot shows; CreateControl lowers it to 7 when
		/// the session marks a small device.
		/// </summary>
		int DISPLAYLINKS = 15;

		/// <summary>
		/// Cell kinds read from FenmeroGrid.nType; AddCellContent has branches for link, checkbox,
		/// bitmap and text cells.
		/// </summary>
		const int TYPE_TEXT=0;
		const int TYPE_LINK=1;
		const int TYPE_CHECK=4;
		const int TYPE_BITMAP=8;
		const int TYPE_EDIT=3;

		/// <summary>
		/// Internal sentinels rather than descriptor types: TYPE_HIDDEN marks a zero-width column
		/// that gets no cell, and TYPE_NOSEL marks that no row is selected.
		/// </summary>
		const int TYPE_HIDDEN=-1;
		const int TYPE_NOSEL=-2;

		/// <summary>
		/// Control id for which WantSum never adds a sum row.
		/// </summary>
		const int CTRLID_SPECIAL=27000;
		// Controls
		Table						m_tab;
			
		// Own controls
		int							m_nCtrlID;

		/// <summary>
		/// Placeholder declared in the markup; CreateControl adds the table to it.
		/// </summary>
		protected PlaceHolder PlaceHolder1;

		// Flags
		PlaceHolder					m_parent;
		/// <summary>
		/// Descriptors whose nCtrlID matches this control, kept in input order, so entry j
		/// describes column j of every row in sItems.
		/// </summary>
		FenmeroGrid[]					m_desc;
		/// <summary>
		/// m_nCols counts all matching descriptors, hidden ones included, and is the stride through
		/// sItems; m_nRows is the number of data rows, with the header excluded.
		/// </summary>
		int							m_nCols;
		int							m_nRows;
		/// <summary>
		/// Rows per page, 8 unless SetDisplayRows changes it; CreateRows always emits this many
		/// rows and pads short pages.
		/// </summary>
		int							m_nDisplayRows;
		/// <summary>
		/// Number of columns with nonzero width, the only ones that get cells; the footer uses it
		/// for its column span.
		/// </summary>
		int							m_nVisibleCols;

		/// <summary>
		/// True when rows act as links instead of selectable rows; in that mode row onclick
		/// handlers and selection highlighting are left out.
		/// </summary>
		bool						m_bAsLinks;
		/// <summary>
		/// m_nCurPage is 1-based; m_nTotalPages is the rounded-up page count from CreateTableData.
		/// </summary>
		int							m_nCurPage;
		int							m_nTotalPages;

		/// <summary>
		/// Dialog id that, together with m_nCtrlID, keys the page number stored in the session.
		/// </summary>
		uint						m_dwDlgID;
		/// <summary>
		/// After CreateControl, bit 0x800 here marks the selection-change or double-click mode.
		/// </summary>
		int							m_nFlags;
		/// <summary>
		/// 1-based index of the selected data row across all pages, or TYPE_NOSEL.
		/// </summary>
		int							m_nSelected;
		/// <summary>
		/// Counter for link IDs within one row; CreateRows resets it before each row.
		/// </summary>
		int							m_nIDWrk;
		/// <summary>
		/// Set from flag bit 0x1000; m_bSelChange comes from bit 0x800 and decides what WantEvent
		/// returns.
		/// </summary>
		bool						m_bDblclk;
		bool						m_bSelChange;

		/// <summary>
		/// InitializeComponent hooks this handler to Load; all building happens in CreateControl
		/// and SetData.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Works in two passes: the first counts matching descriptors to size m_desc, the second
		/// copies them and counts the visible ones. Example: descriptors for controls 5, 7, 5, with
		/// this control being 5 and widths 10 and 0, give m_nCols 2 and m_nVisibleCols 1. Both
		/// counters are reset first, so SetNewDesc can call it again.
		/// </summary>
		void ParseDesc(FenmeroGrid[] desc)
		{
			m_nVisibleCols = 0;
			m_nCols = 0;
			int i;

			for (i = 0; i < desc.Length; i++)
			{
				if (desc[i].nCtrlID == m_nCtrlID)
				{
					m_nCols++;
				}
			}
			
			m_desc = new FenmeroGrid[m_nCols];
			int j;
			for (i = j = 0; i < desc.Length; i++)
			{
				if (desc[i].nCtrlID == m_nCtrlID)
				{
					m_desc[j++] = desc[i];
					if (desc[i].nWidth != 0)
					{
						m_nVisibleCols++;
					}
				}
			}
		}

		/// <summary>
		/// Must be called before any other method. It sets defaults, registers the table under
		/// PlaceHolder1 and reads the saved page for this dialog and control. Always returns true.
		/// </summary>
		public bool CreateControl(  PlaceHolder parent,
									uint dwDlgID,
									int nCtrlID,
									FenmeroGrid[] desc,
									int nFlags )
		{
			m_tab	= new Table();

			m_nCtrlID = nCtrlID;
			m_dwDlgID = dwDlgID;
			m_nFlags = nFlags;
			m_nSelected = TYPE_NOSEL;
			m_nDisplayRows = 8;
			m_bDblclk = false;
			m_bSelChange = false;

			if ((Global.m_cCommon[Global.GetSessionIndex()].m_session).m_bSmallDevice)
			{
				DISPLAYLINKS = 7;
			}

			// When bit 0x800 or 0x1000 is present, m_nFlags is replaced by exactly 0x800, which
			// drops every other bit passed in, including 0x400000. Bit 0x1000 alone sets m_bDblclk
			// but not m_bSelChange.
			if ((m_nFlags & 0x00000800) == 0x00000800)
			{
				m_bSelChange = true;
				m_nFlags = 0x00000800;
			}

			if ((m_nFlags & 0x00001000) == 0x00001000)
			{
				m_bDblclk = true;
				m_nFlags = 0x00000800;
			}

			if ((m_nFlags & 0x00000800) == 0x00000800 &&
				(m_nFlags & 0x00001000) == 0x00001000)
			{
				m_nFlags &= 0x00001000;
			}

			m_tab.Attributes["width"]	= "100%";
			m_tab.CssClass				= "ListControl";
			m_tab.CellPadding			= 1;
			m_tab.CellSpacing			= 1;
			// The ID is "LC" plus the control id, for example "LC12", so several list controls on
			// one page get distinct IDs.
			m_tab.ID					= "LC" + nCtrlID.ToString();

			m_parent = parent;
			PlaceHolder1.Controls.Add(m_tab);

			// Must come after m_nCtrlID is set, because ParseDesc filters on it.
			ParseDesc(desc);

			// Restores the page that SetPage last stored for this dialog and control;
			// CreateTableData uses it without a range check.
			m_nCurPage = (Global.m_cCommon[Global.GetSessionIndex()].m_session).GetListControlPage(
														dwDlgID, 
														nCtrlID );
			// Link mode applies when 0x800 survived the reduction above, or when 0x400000 was
			// passed without 0x800 and without 0x1000.
			m_bAsLinks =	( (m_nFlags & 0x00000800) == 0x00000800 ) ||
							( (m_nFlags & 0x00001000) == 0x00001000 ) ||
							( (m_nFlags & 0x00400000) == 0x00400000 );

			return true;
		}

		/// <summary>
		/// Header texts are sItems[0] to sItems[m_nCols - 1]. A cell is added only for visible
		/// columns, so the header cells line up with the data cells.
		/// </summary>
		void CreateHeader(string[] sItems)
		{
			TableRow row = new TableRow();
			m_tab.Rows.Add(row);
			row.CssClass = "ListControl-header";
			TableCell cell;
			for (int i = 0; i < m_nCols; i++)
			{
				cell = new TableCell();
                if (FindColType(i) != TYPE_HIDDEN)
				{
					row.Cells.Add(cell);
					cell.Text = sItems[i];
					cell.HorizontalAlign = FindAdjust(i);
					cell.CssClass = "ListControl-header-link";
					cell.Wrap = false;
				}
			}
		}

        /// <summary>
        /// Returns TYPE_HIDDEN for zero width, or any nonzero nType as it stands. Visible text
        /// columns return TYPE_TEXT, except in link mode, where only the first visible text column
        /// becomes TYPE_LINK. Example in link mode with columns [width 0, text, text]: the search
        /// stops at i = 1, so column 1 is a link and column 2 is text.
        /// </summary>
        private int FindColType(int nCol)
        {
            int type;
            if (m_bAsLinks)
            {
                type = TYPE_LINK;
            }
            else
            {
                type = TYPE_TEXT;
            }

            if (nCol >= 0 && nCol < m_nCols)
            {
                if (m_desc[nCol].nWidth == 0)
                {
                    return TYPE_HIDDEN;
                }

                if (m_desc[nCol].nType != TYPE_TEXT)
                {
                    return m_desc[nCol].nType;
                }
            }

            if (m_bAsLinks)
            {
                int i;
                for (i = 0; i < m_nCols; i++)
                {
                    if (m_desc[i].nType == TYPE_TEXT && m_desc[i].nWidth != 0)
                    {
                        break;
                    }
                }
                if (nCol > i)
                {
                    return TYPE_TEXT;
                }
            }
            return type;
        }

		/// <summary>
		/// Bitmap columns (type 8) get no alignment and nAlign 1 means right; everything else,
		/// including out-of-range columns, is left-aligned.
		/// </summary>
		HorizontalAlign FindAdjust(int nCol)
		{
			if (nCol >= 0 && nCol < m_nCols)
			{
				if (m_desc[nCol].nType == 8)
				{
					// Bilder ska inte justeras
					return HorizontalAlign.NotSet;
				}
				if (m_desc[nCol].nAlign == 1)
				{
					return HorizontalAlign.Right;
				}
			}
			return HorizontalAlign.Left;
		}

		/// <summary>
		/// Computes the column's share of the summed widths with truncating integer division:
		/// widths 30, 10, 20 give 50%, 16% and 33%. Hidden columns add nothing, and all-zero widths
		/// or an out-of-range column give "0%".
		/// </summary>
		string FindRelWidth(int nCol)
		{
			int i;
			int sum = 0;
			for (i = 0; i < m_nCols; i++)
			{
				sum += m_desc[i].nWidth;
			}

			if (nCol >= 0 && nCol < m_nCols && sum != 0)
			{
				return string.Format("{0}%", 100 * m_desc[nCol].nWidth / sum);
			}
			else
			{
				return "0%";
			}
		}

		/// <summary>
		/// Builds the cell for column nCol of display row nRow on zero-based page nCurRowIndex. The
		/// sItems index skips the header row, and the method returns early for hidden columns.
		/// </summary>
		void AddCellContent(TableRow row, string[] sItems,
							int nCurRowIndex, int nRow, int nCol, bool bSelected)
		{
			TableCell cell;
			string sContent = "";
			MainForm procmain;
			procmain = (MainForm) m_parent.Page;
			bool bFakeRow = false;

			// Hämta data
			int index = m_nCols;
			// Example with 3 columns, 8 rows per page, page index 1, row 2 and column 1: index = 3
			// + 24 + 6 = 33, so rowindex = 11 (data rows start at 1 because the header is row 0),
			// and the value is read at 34.
			index += m_nDisplayRows * nCurRowIndex * m_nCols;
			index += nRow * m_nCols;
            // Vilken rad data tillhör, första raden är rubrik, första datat har index 0
			int rowindex = index / m_nCols;
			index += nCol;

			// Positions past the data mark a fake row, so the last page is padded with
			// non-breaking spaces rendered as plain text.
			if (index < sItems.Length)
			{
				sContent = sItems[index];
			}
			else
			{
				sContent = "&nbsp;";
				bFakeRow = true;
			}

			int celltype = FindColType(nCol);
			// Hidden columns return before a cell is created, even in fake rows, so each row holds
			// m_nVisibleCols cells in column order, which MapCol relies on.
			if (celltype == TYPE_HIDDEN)
			{	// Hoppa dolda kolumnen
				return;
			}

			if (bFakeRow == true)
			{	// Fejka vanliga rader
				celltype = TYPE_TEXT;
			}

			cell = new TableCell();
			row.Cells.Add(cell);
			cell.Attributes["width"] = FindRelWidth(nCol);
			cell.Wrap = false;
			cell.HorizontalAlign = FindAdjust(nCol);

			if (celltype == TYPE_LINK)
			{
				LinkButton link = new LinkButton();
                
				// With flag 0x400000, the whole cell also gets the javascript found in the row's
				// hidden columns as its onclick.
				if ((m_nFlags & 0x00400000) == 0x00400000)
				{
                    // Erat hack :-D
                    
					cell.Attributes.Add("onclick", GetClickCommand(sItems, nCurRowIndex, nRow));
				}

				// Content without anchor markup becomes a LinkButton. Its ID encodes the control
				// id, the 1-based data row and the link's position within the row (for example
				// "C12_11_0"), and its click goes to MainForm.ListControl_Click.
				if (sContent.IndexOf("<a href") == -1)
				{
					// DEFAULT
					cell.Controls.Add(link);
					link.Text = sContent;
					link.ID = "C" + m_nCtrlID.ToString() + "_" + rowindex.ToString() +
						"_" + m_nIDWrk.ToString();
					m_nIDWrk++;
					link.Click += new EventHandler(procmain.ListControl_Click);
				}
				else
				{	// FUSKA
					// Content that already holds anchor markup is written into the cell as raw
					// HTML instead of a LinkButton.
					string lala = sContent;
					int ix = sContent.IndexOf("=");
					if (ix > -1)
					{
						int ix1 = sContent.IndexOf("=", ix + 1);
						if (ix1 > -1)
						{
							int end = sContent.IndexOf(">", ix1);
							string slask = sContent.Substring(ix1 + 1, end - ix1 - 1);
							lala = sContent.Substring(0, ix1 + 1) + slask + sContent.Substring(end);
						}
					}
					cell.Text = lala;  
				}
			}
			if (celltype == TYPE_CHECK)
			{
				CheckBox chk = new CheckBox();

				cell.Attributes["align"] = "center";
				
				cell.Controls.Add(chk);

				// Only the exact value "J" checks the box. The ID combines the control id, the
				// 1-based data row and the column, for example "X12_11_3".
				if (sContent == "J")
				{
					chk.Checked = true;
				}
				chk.Text		= "";
				chk.ID			= "X" + m_nCtrlID.ToString() + "_" + rowindex.ToString() + "_" + nCol.ToString();
			}
			if (celltype == TYPE_BITMAP)
			{
				System.Web.UI.WebControls.Image image = new System.Web.UI.WebControls.Image();
				cell.Attributes["align"] = "center";
				
				cell.Controls.Add(image);
				
				// Empty content shows a one-pixel placeholder image; otherwise the value names a
				// file under lcimage/. Both paths are resolved through MakeImageURL.
				if (sContent.Length == 0)
				{
					// Tom bild
                    image.ImageUrl = Global.m_cCommon[Global.GetSessionIndex()].m_gen.MakeImageURL("1pixel.gif");
				}
				else
				{
                    image.ImageUrl = Global.m_cCommon[Global.GetSessionIndex()].m_gen.MakeImageURL("lcimage/" + sContent);
				}
				image.AlternateText	= "";
			}
			// Text cells in unselected rows are forced to blue inline, while selected rows keep
			// the white text that CreateRows set on the row.
			if (celltype == TYPE_TEXT)
			{
				cell.Text = sContent;
				if (!bSelected)
				{
					cell.Style.Add("color", "#0000FF");
				}
			}
		}

		/// <summary>
		/// Indexes the row the same way as AddCellContent, pointing at its column 0. Returns the
		/// first value in a zero-width column that contains "javascript", or "" when there is none
		/// or the row lies past the data.
		/// </summary>
		string GetClickCommand(	string[] sItems, int nCurRowIndex, int nRow)
		{
			int index = m_nCols;
			index += m_nDisplayRows * nCurRowIndex * m_nCols;
			index += nRow * m_nCols;
			// Vilken rad data tillhör, första raden är rubrik, första datat har index 0
			int rowindex = index / m_nCols;
			
			int i;
			for (i = 0; i < m_nCols; i++)
			{
				if (m_desc[i].nWidth == 0)
				{	// Kolumnen är dold söker efter javascript
					if (sItems.Length > index + i)
					{
						string javapart = sItems[index + i];
						if (javapart.IndexOf("javascript") != -1)
						{
							return javapart;
						}
					}
				}
			}	// Inte hittat javascript
			return "";
		}

		/// <summary>
		/// Returns column 0 of the row only when that column is hidden, and "" otherwise or for
		/// rows past the data; CreateRows passes it to the client-side SetSel call.
		/// </summary>
		string GetHiddenVal(string[] sItems, int nCurRowIndex, int nRow)
		{
			string text = "";
			MainForm procmain = (MainForm) m_parent.Page;
			// Hämta data
			int index = m_nCols;
			index += m_nDisplayRows * nCurRowIndex * m_nCols;
			index += nRow * m_nCols;
			// Vilken rad data tillhör, första raden är rubrik, första datat har index 0
			int rowindex = index / m_nCols;

			if (index < sItems.Length)
			{
				text = sItems[index];
			}
			else
			{
				text = "";
			}
			int celltype = FindColType(0);
			if (celltype != TYPE_HIDDEN)
			{	// Det skall inte finnas text
				return "";
			}
			return text;
		}

		/// <summary>
		/// Escapes a value for a single-quoted JavaScript string inside an HTML attribute.
		/// Backslashes are doubled, quotes, &lt;, &gt; and &amp; become \x hex escapes, and CR and
		/// LF become \r and \n; for example O'Neil becomes O\x27Neil. Null gives "".
		/// </summary>
		private static string JsStringContent(string s)
		{
			if (s == null)
				return "";
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char c in s)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '\'': sb.Append("\\x27"); break;
					case '"': sb.Append("\\x22"); break;
					case '<': sb.Append("\\x3c"); break;
					case '>': sb.Append("\\x3e"); break;
					case '&': sb.Append("\\x26"); break;
					case '\r': sb.Append("\\r"); break;
					case '\n': sb.Append("\\n"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// nCurIndex is the zero-based page. Emits exactly m_nDisplayRows rows, even on a short
		/// last page.
		/// </summary>
		void CreateRows(string[] sItems, int nCurIndex)
		{
			int i;
			for (i = 0; i < m_nDisplayRows; i++)
			{
				TableRow row = new TableRow();
				m_tab.Rows.Add(row);
				row.ID = m_nCtrlID.ToString() + "_" + i;
				// In selection mode each row calls SetSel with the control id, the 1-based
				// absolute row and the escaped hidden value; page index 1, 8 rows per page and i =
				// 2 give row '11'.
				if (m_bAsLinks == false)
				{
					row.Attributes.Add("onclick", "javascript:SetSel(this, false, '" + m_nCtrlID.ToString() +
						"','" + (1 + i + nCurIndex * m_nDisplayRows).ToString() + "', '" +
						JsStringContent(GetHiddenVal(sItems, nCurIndex, i)) + "')");
				}
				if (i % 2 == 0)
				{
					row.CssClass = "ListControl-even";
				}
				else
				{
					row.CssClass = "ListControl-odd";
				}

				bool bSel = false;
				// m_nSelected is 1-based, so row i of page p is highlighted when i + p *
				// m_nDisplayRows equals m_nSelected - 1. For example, selection 11 matches page 1,
				// row 2.
				if (i + nCurIndex * m_nDisplayRows == m_nSelected - 1 && m_bAsLinks == false)
				{
					row.Style.Add("color", "#ffffff");
					// Color.FromArgb(0, 0, 128) is not a named color, so its Name is the ARGB hex
					// "ff000080", and Substring(2) leaves "#000080".
					row.Style.Add("background-color", "#" + System.Drawing.Color.FromArgb(0, 0, 128).Name.Substring(2));
					bSel = true;
				}
				// Resets the link counter so LinkButton IDs restart at 0 in each row.
				m_nIDWrk = 0;
				for (int j = 0; j < m_nCols; j++)
				{
					AddCellContent(row, sItems, nCurIndex, i, j, bSel);
				}
			}
		}

		/// <summary>
		/// A sum row is wanted when any column is right-aligned and not a bitmap, except for
		/// control CTRLID_SPECIAL.
		/// </summary>
		bool WantSum(string[] sItems)
		{
			// Lägga till summer
			int i;
			bool bSum = false;

			if (m_nCtrlID != CTRLID_SPECIAL)
			{
				for (i = 0; i < m_nCols; i++)
				{
					if (m_desc[i].nAlign == 1 &&
						m_desc[i].nType != TYPE_BITMAP)
					{
						bSum = true;
					}
				}
			}

			return bSum;
		}

		/// <summary>
		/// Sums the column over all m_nRows data rows, not just the current page; columns that are
		/// not summed return "&amp;nbsp;".
		/// </summary>
		string SumCol(string[] sItems, int nCol)
		{
			int i;
			string ret = "&nbsp;";

			string sContent;
			double dValue;
			double dSum = 0.0;

			if (nCol < 0 || nCol >= m_nCols || m_desc[nCol].nAlign != 1 ||
				m_desc[nCol].nType == TYPE_BITMAP)
			{
				return ret;
			}

			for (i = 0; i < m_nRows; i++)
			{	// Räkna summan för kolumnen nCol
				int index = m_nCols + i * m_nCols;
				index += nCol;

				if (index < sItems.Length)
				{
					sContent = sItems[index];
					try
					{
						// Drops commas and turns dots into commas before double.Parse, which uses
						// the current culture, so "1,234.50" becomes "1234,50". A value that
						// throws FormatException counts as 0.
						sContent = sContent.TrimStart(null);
						sContent = sContent.Replace(",", "");
						sContent = sContent.Replace('.', ',');
						dValue = double.Parse(sContent);
					}
					catch (System.FormatException fe)
					{
						string source = fe.Source;
						dValue = 0.0;
					}
					dSum += dValue;
				}
			}
			// "{0:f}" formats the sum with two decimals in the current culture.
			return string.Format("{0:f}", dSum);
		}

		/// <summary>
		/// Skipped on small devices; otherwise adds one sum cell per visible column, so the cells
		/// line up with the data.
		/// </summary>
		void CreateSum(string[] sItems, int nIndex)
		{
			TableRow footrow = new TableRow();
			if ((Global.m_cCommon[Global.GetSessionIndex()].m_session).m_bSmallDevice == true || WantSum(sItems) == false)
			{
				return;
			}

			MainForm procmain = (MainForm) m_parent.Page;
			
			m_tab.Rows.Add(footrow);

			for (int i = 0; i < m_nCols; i++)
			{
				if (FindColType(i) != TYPE_HIDDEN)
				{
					string sCell = SumCol(sItems, i);
					
					TableCell cell = new TableCell();
					footrow.Cells.Add(cell);
					cell.CssClass = "ListControl-sum";
					cell.Text = sCell;
				}
			}
		}

		/// <summary>
		/// Adds a footer row with two cells. The left cell spans m_nVisibleCols - 1 columns and
		/// holds the page label, the previous and next image buttons and the numbered links; the
		/// right cell holds the first and last links. The previous and next IDs carry the target
		/// page: on page 5 of control 12 they are "F12_4" and "N12_6".
		/// </summary>
		void CreateFoot(string[] sItems, int nIndex)
		{
			TableRow footrow = new TableRow();
			int		nPages = m_nTotalPages;
			MainForm procmain = (MainForm) m_parent.Page;

			m_tab.Rows.Add(footrow);
			
			// Lägga till sidbläddringen
			TableCell cell = new TableCell();
			footrow.Cells.Add(cell);
			cell.ColumnSpan = m_nVisibleCols - 1;
			cell.CssClass = "ListControl-foot";

			Table innertab = new Table();
			innertab.CellPadding = 0;
			innertab.CellSpacing = 0;

			innertab.ID = "F" + m_nCtrlID.ToString();

			cell.Controls.Add(innertab);

			TableRow	irow;
			TableCell	icell;
			LinkButton	link;
			ImageButton ilink;

			irow = new TableRow();
			innertab.Rows.Add(irow);
			icell = new TableCell();
			irow.Cells.Add(icell);
			icell.Text = "Sid " + m_nCurPage.ToString() + " av " + nPages.ToString();
			icell.CssClass = "ListControl-foot-cell";

			ilink = new ImageButton();
			icell = new TableCell();
			irow.Cells.Add(icell);
			icell.Controls.Add(ilink);
			icell.CssClass = "ListControl-foot-cell";
			ilink.ImageUrl = "image/lcleft.gif";
			ilink.ToolTip = "Förra sidan";
			ilink.ID = "F" + m_nCtrlID.ToString() + "_" + (m_nCurPage - 1).ToString();
			ilink.Click += new System.Web.UI.ImageClickEventHandler(procmain.ListControlImage_Click);

			ilink = new ImageButton();
			icell = new TableCell();
			irow.Cells.Add(icell);
			icell.Controls.Add(ilink);
			icell.CssClass = "ListControl-foot-cell";
			ilink.ImageUrl = "image/lcright.gif";
			ilink.ToolTip = "Nästa sida";
			ilink.ID = "N" + m_nCtrlID.ToString() + "_" + (m_nCurPage + 1).ToString();
			ilink.Click += new System.Web.UI.ImageClickEventHandler(procmain.ListControlImage_Click);

			// Caps the numbered links at DISPLAYLINKS.
			if (nPages > DISPLAYLINKS)
			{
				nPages = DISPLAYLINKS;
			}
			int i, row;
			int nCell;
			for (i = 0; i < nPages; i++)
			{
				link = new LinkButton();
				icell = new TableCell();
				irow.Cells.Add(icell);
				icell.Controls.Add(link);
				icell.CssClass = "ListControl-foot-cell";
				row = m_nTotalPages;
				// Picks the window of page numbers, here with 40 pages and 15 links. Page 5 shows
				// 1–15, page 20 shows 13–27 centred on the current page, and page 29 satisfies 26
				// > 25, so it shows the last fifteen, 26–40.
				if (row <= DISPLAYLINKS || m_nCurPage <= nPages / 2)
				{
					nCell = i + 1;
				}
				else
				{
					if (m_nCurPage - 3 > row - DISPLAYLINKS)
					{
						nCell = row - DISPLAYLINKS + i + 1;
					}
					else
					{
						nCell = i + m_nCurPage - nPages / 2;
					}
				}

				if (m_nCurPage == nCell)
				{
					icell.CssClass = "ListControl-foot-cell-hilight";
				}

				link.Text		= string.Format("{0}", nCell);
				link.ToolTip	= string.Format("Sidan {0} av {1}", nCell, row);
				// The ID holds the slot position i + 1, not the page number nCell shown in the
				// link text.
				link.ID			= "P" + m_nCtrlID.ToString() + "_" + (i + 1).ToString();
				link.Click		+= new System.EventHandler(procmain.ListControl_Click);
			}
			// ***** DEL 2 av sidbläddring
			// First och Last
			innertab = new Table();
			cell = new TableCell();
			// Restores the full page count so the last link targets the final page.
			nPages = m_nTotalPages;

			innertab.CellPadding = 1;
			innertab.CellSpacing = 1;

			footrow.Cells.Add(cell);
			cell.CssClass = "ListControl-foot";
			cell.Attributes["align"] = "right";

			cell.Controls.Add(innertab);
			irow = new TableRow();
			innertab.Rows.Add(irow);

			link = new LinkButton();
			icell = new TableCell();
			irow.Cells.Add(icell);
			icell.Controls.Add(link);
			if ((Global.m_cCommon[Global.GetSessionIndex()].m_session).m_bSmallDevice == true)
			{
				// On small devices, image markup in the link text replaces the words, and no
				// separator cell is added.
				link.Text = "<img src='image/gofirst.gif' border='0'>";
			}
			else
			{
				link.Text = "Första";
			}
			// The first link always targets page 1; the last link's ID carries the total page
			// count.
			link.ID	= "X" + m_nCtrlID.ToString() + "_1";
			link.Click += new System.EventHandler(procmain.ListControl_Click);

			if ((Global.m_cCommon[Global.GetSessionIndex()].m_session).m_bSmallDevice == false)
			{
				icell = new TableCell();
				irow.Cells.Add(icell);
				icell.Text = "&nbsp;|&nbsp;";
			}

			link = new LinkButton();
			icell = new TableCell();
			irow.Cells.Add(icell);
			icell.Controls.Add(link);
			if ((Global.m_cCommon[Global.GetSessionIndex()].m_session).m_bSmallDevice == true)
			{
				link.Text = "<img src='image/golast.gif' border='0'>";
			}
			else
			{
				link.Text = "Sista";
			}
			link.ID	= "Y" + m_nCtrlID.ToString() + "_" + nPages.ToString();
			link.Click += new System.EventHandler(procmain.ListControl_Click);
		}

		/// <summary>
		/// Needs m_nCols &gt; 0. Integer division drops a trailing partial row: with 3 columns, 30
		/// items give 9 data rows, which at 8 per page make 2 pages, and no data rows give 0 pages.
		/// The table is cleared and rebuilt in order header, rows, sum, foot, so Rows[0] is the
		/// header and data starts at Rows[1], as SyncData expects.
		/// </summary>
		bool CreateTableData()
		{
			if (m_nCols <= 0)
				return false;

			m_nRows = m_sItems.Length / m_nCols - 1;
			
			m_nTotalPages = m_nRows / m_nDisplayRows;
			
			if (m_nRows % m_nDisplayRows != 0)
				m_nTotalPages++;

			m_tab.Rows.Clear();
			
			CreateHeader(m_sItems);

			CreateRows(m_sItems, m_nCurPage - 1);
			
			CreateSum(m_sItems, m_nCurPage - 1);

			CreateFoot(m_sItems, m_nCurPage - 1);
			
			return true;
		}
		
		/// <summary>
		/// The array passed to SetData, kept by reference; SyncData writes changed checkbox values
		/// into it.
		/// </summary>
		string[]					m_sItems;
		/// <summary>
		/// Returns false when no columns match this control.
		/// </summary>
		public bool SetData(string[] sItems)
		{
			m_sItems = sItems;
			return CreateTableData();
		}

		/// <summary>
		/// Only re-filters the descriptors; nothing is rebuilt until SetData or SetPage runs.
		/// Relies on m_nCtrlID from CreateControl.
		/// </summary>
		public void SetNewDesc(FenmeroGrid[] griddesc)
		{
			ParseDesc(griddesc);
		}

		public int GetCols()
		{
			return m_nCols;
		}

		/// <summary>
		/// An out-of-range page leaves the current page unchanged but still rebuilds the table; a
		/// valid page is also saved in the session.
		/// </summary>
		public bool SetPage(int nPage)
		{
			if (nPage > 0 && nPage <= m_nTotalPages)
			{
				(Global.m_cCommon[Global.GetSessionIndex()].m_session).
														SetListControlPage(
														m_dwDlgID, 
														m_nCtrlID,
														nPage);
				m_nCurPage = nPage;
			}
			bool bSucc = CreateTableData();
			return bSucc;
		}

		/// <summary>
		/// Takes effect at the next build, so call it before SetData.
		/// </summary>
		public void SetDisplayRows(int nDisplayRows)
		{
			m_nDisplayRows = nDisplayRows;
		}

		/// <summary>
		/// Any negative value maps to TYPE_NOSEL; unlike SetCurSel, this switches no page and
		/// rebuilds nothing.
		/// </summary>
		public void SetCurSelInternal(int nCurSel)
		{
			if (nCurSel >= 0)
			{
				m_nSelected = nCurSel;
				return;
			}
			m_nSelected = TYPE_NOSEL;
		}

		/// <summary>
		/// Returns TYPE_NOSEL in 0x800 mode or when nothing is selected. Otherwise it moves to the
		/// page holding the selection, which rebuilds the table, and returns m_nSelected + 1:
		/// selection 10 with 8 rows per page goes to page 2 and returns 11.
		/// </summary>
		public int GetCurSelInternal()
		{
			int nSel;
			if (((m_nFlags & 0x00000800) == 0x00000800) || (m_nSelected < 0))	// Behöver vi sätta om?
			{
				nSel = TYPE_NOSEL;
			}
			else
			{
				nSel = m_nSelected + 1;
				SetPage((m_nSelected - 1) / m_nDisplayRows + 1);
			}
			return nSel;
		}

		/// <summary>
		/// Acts only on a change, switching to the page of the 1-based row: 9 with 8 per page gives
		/// page 2, while 0 gives (-1) / 8 = 0 by truncation, so page 1.
		/// </summary>
		public void SetCurSel(int nCurSel)
		{
			if (m_nSelected != nCurSel)
			{
				m_nSelected = nCurSel;
				if (m_nDisplayRows + 1 == 0)
				{
					SetPage(1);
				}
				else
				{
					SetPage(((nCurSel - 1) / m_nDisplayRows) + 1);
				}
			}
		}


		// Sätter objektet positition precis som i Windows
		public void SetPosition(int x, int y, int cx, int cy)
		{
			// Positions the table absolutely with inline style and sets its width to cx.
			m_tab.Style["Position"] = "Absolute";
			m_tab.Style["Top"] = string.Format("{0}px", y);
			m_tab.Style["Left"] = string.Format("{0}px", x);
			m_tab.Width = cx;
		}

		public int GetCurSel()
		{
			return m_nSelected;
		}

		/// <summary>
		/// Returns an event mask; 0x0001 is added only in selection-change mode.
		/// </summary>
		public UInt16 WantEvent()
		{
			if (m_bSelChange)
				return 0x0006 | 0x0001;
			else
				return 0x0006;
		}

		// Hitta den kontrollcell som anges av nCol
		int MapCol(int nCol)
		{
			// Maps a descriptor column to its cell index by counting the visible columns before
			// it: widths [0, 20, 30] put column 2 in cell 1.
			int i;
			int nIndex = 0;
			for (i = 0; i < nCol; i++)
			{
				if (m_desc[i].nWidth != 0)
				{
					nIndex++;
				}
			}
			return nIndex;
		}

		/// <summary>
		/// Copies checkbox states from the current page's table back into m_sItems. Returns null
		/// when no data is set or nothing changed.
		/// </summary>
		public string SyncData()
		{
			int start;
			int rows;
			string sContent;
			string res;
			bool changed = false;

			if (m_sItems == null)
				return null;

			// With i starting at 1, start + i * m_nCols skips the header, and table row i matches
			// because Rows[0] is the header.
			start = m_nDisplayRows * (m_nCurPage - 1) * m_nCols;
			// Counts the data rows on this page: with 19 rows, 8 per page and page 3 of 3, rows is
			// 19 % 8 = 3.
			if (m_nDisplayRows < m_nRows)
			{
				rows = m_nDisplayRows;
				if (m_nCurPage == m_nTotalPages)
				{
					rows = m_nRows % m_nDisplayRows;
					if (rows == 0)
						rows = m_nDisplayRows;
				}
			}
			else
			{
				rows = m_nRows;
			}

			int i, j;

			for (i = 1; i <= rows; i++)
			{	
				for (j = 0; j < m_nCols; j++)
				{	// Kolla om
					if (FindColType(j) == TYPE_CHECK)
					{
						sContent = m_sItems[start + i * m_nCols + j];

						int ic;
						ic = MapCol(j);
						CheckBox chk = (CheckBox) m_tab.Rows[i].Cells[ic].Controls[0];
						// A checked box over "N" or "" becomes "J", and an unchecked box over "J"
						// becomes "N"; all other values stay untouched.
						if ((chk.Checked && (sContent == "N" || sContent == "")) ||
							(!chk.Checked && sContent == "J"))
						{
							if (chk.Checked)
							{
								m_sItems[start + i * m_nCols + j] = "J";
							}
							else
							{
								m_sItems[start + i * m_nCols + j] = "N";
							}
							changed = true;
						}
					}
				}
			}

			if (changed)
			{
				// Serializes the header and every row as eight spaces followed by each value and a
				// NUL character.
				res = "        ";
				for (i = 0; i < m_nRows + 1; i++)
				{	// Skapa ny sträng
					for (j = 0; j < m_nCols; j++)
					{
						res += m_sItems[i * m_nCols + j];
						res += "\0";
					}
				}
				return res;
			}
			else
			{
				return null;
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent hooks Page_Load before base.OnInit runs.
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
