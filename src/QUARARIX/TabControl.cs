using System;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace QUARARIX
{
	/// <summary>
	/// TabControl class defines and generates Tab control in a tree within a placeholder object.
	/// Tab control is made out of tables, hyperlinks and images that hold Tab labels and 1 x 1 pixel images for manipulating colors
	/// </summary>
	public class TabControl : Table 
	{
		private Table m_tab;            // hold Tab table object
		private TableRow m_row;         // hold Tab row object
		private int m_nTabs;            // total number of tabs created
		private int m_nCnt;             // current number of tabs in creation
		private int m_nCtrlID;          // control ID
		private int m_nSelected;        // currently selected tab
		private PlaceHolder m_parent;   // parent who holds this Tab object


		// constructor initiates all of its members
		public TabControl()
		{
			m_nCnt = 0;
			m_nSelected = -1;
		}


		/// <summary>
		/// SetVisible makes Tab control visible or invisible
		/// </summary>
		/// <param name="bVisible">true if visible, false if not</param>
		public void SetVisible(bool bVisible)
		{
			m_tab.Visible = bVisible;
		}


		/// <summary>
		/// GetCurSel returns an idex to the currently selected tab
		/// </summary>
		/// <returns>integer value representing currently selected tab, 1 for first, 2 for second etc.</returns>
		public int GetCurSel()
		{
			return m_nSelected;
		}



		/// <summary>
		/// SetSel sets current selected tab to nSel
		/// </summary>
		/// <param name="nSel">index of a tab that will be set to selected state</param>
		public void SetCurSel(int nSel)
		{
			// Tab indexes are 1-based and bounded by the tabs added so far. Out-of-range values
			// leave the selection unchanged.
			if (nSel < 1 || nSel > m_nCnt)	
				return;  // tab does not exist, we refuse to set it

			// The index maps straight to Cells[n] because the left margin occupies cell 0. Inside
			// each tab table, Rows[1].Cells[1] holds the link and Rows[2].Cells[1..2] are the
			// bottom shadow cells.
			if (m_nSelected != -1)
			{ // set prev tab unselected
				TableCell cell = (TableCell)m_tab.Rows[0].Cells[m_nSelected];
				Table tab = (Table)cell.Controls[0];
				LinkButton link = (LinkButton)((TableCell)tab.Rows[1].Cells[1]).Controls[0];
				link.CssClass = "tab";
				((TableRow)tab.Rows[2]).Cells[1].CssClass = "shad";
				((TableRow)tab.Rows[2]).Cells[2].CssClass = "shad";
			}

			m_nSelected = nSel;
			TableCell cellnew = (TableCell)m_tab.Rows[0].Cells[m_nSelected];
			Table tabnew = (Table)cellnew.Controls[0];
			LinkButton linknew = (LinkButton)((TableCell)tabnew.Rows[1].Cells[1]).Controls[0];
			// A selected tab clears its bottom shadows so it looks open toward the content below.
			linknew.CssClass = "tabsel";
			((TableRow)tabnew.Rows[2]).Cells[1].CssClass = "";
			((TableRow)tabnew.Rows[2]).Cells[2].CssClass = "";
		}


		// ClearAll() clears all tab controls
		private void ClearAll()
		{
			// Replacing the row drops every tab and both margin cells in one step. The counters
			// are then reset so the next AddTab draws a left margin again.
			m_tab.Rows.Remove(m_row);
			m_row = new TableRow();
			m_tab.Rows.Add(m_row);
			m_nCnt = 0;           // current number of tabs
			m_nSelected = -1;
			m_nTabs = 0;          // reset count
		}


		/// <summary>
		/// SetTab redefines tabs by overwritting current set of tabs with a new set received as an argument.
		/// </summary>
		/// <param name="sTabStr">a string containing a set of comma seperated tabs with a tab string
		/// containing all selected and deselected tab information</param>
		public void SetTabs (string sTabStr)   // tab names are delimited as "strTab1,strTab2,strTab3"
		{
		string str;  // tab name
		string strOption;   // option string
		int i;
	    int nSel = 0;

			// clear previously created tabs
			ClearAll();

			// The last comma-separated field is always taken as the option string "count mask",
			// even when it has no space. For example, "A,B,C,3 5" gives three tabs with mask 5.
			i = sTabStr.LastIndexOf(',');
			m_nTabs = 1;  // reset the counter
			// With no comma at all, the whole string is one tab name and the count stays 1.
			if (i != -1)  // option string found
			{
				strOption = sTabStr.Substring(i + 1);
				sTabStr = sTabStr.Substring(0, i);
				i = strOption.IndexOf(' ');
				if (i != -1)
				{ // retreive CurSel information and number of tabs information, calculate Tab enable string 
					string bufCurSel;

					bufCurSel = strOption.Substring(i + 1);
					strOption = strOption.Substring(0, i);

					// Non-numeric options fall back to one tab and an empty mask.
					try 
					 {
					  m_nTabs = Int32.Parse(strOption);
					  nSel = Int32.Parse(bufCurSel);
					 }
					catch (Exception) 
					{
						m_nTabs = 1;
						nSel = 0;
					}
				}
			}

			// get current position of tab
			do 
			{
				// Tabs stop when names run out or the count is reached, whichever comes first. If
				// there are fewer names than the count, m_nCnt never equals m_nTabs and no right
				// margin is added.
				i = sTabStr.IndexOf(',', 0);
				if (i != -1)
				{
					str = sTabStr.Substring(0, i);
					sTabStr = sTabStr.Substring(i + 1);
				} else
					str = sTabStr;

				// A doubled "&&" becomes a literal "&" and a single "&" is dropped. For example,
				// "R&&D" becomes "R&D" and "&File" becomes "File".
				str = str.Replace("&&", "@@@");
				str = str.Replace("&", "");
				str = str.Replace("@@@", "&");

				bool bEnable = false;
				
				// m_nCnt has not been incremented yet, so tab k tests bit k-1. Mask 5 (binary 101)
				// sets the flag for tabs 1 and 3.
				int currSel = 1<<m_nCnt;
				bEnable = ((nSel & currSel) == currSel);

				// The mask flag goes into the bDisabled parameter, so a set bit draws the tab with
				// "tabdis" and no click handler.
				AddTab(str, false, bEnable);
			} while (i != -1 && m_nCnt < m_nTabs);

			// Selection is reset to the first tab after every rebuild.
			SetCurSel(1);	// we will use first tab as a default selection tab
		}



		/// <summary>
		/// CreateControl method takes care of defining Tab control object and making it a part of the system
		/// </summary>
		/// <param name="parent">place holder that will hold Tab control</param>
		public void CreateControl(PlaceHolder parent, int nCtrlID)
		{
			// The control renders itself: m_tab is this Table, so this method must run before any
			// other member that touches m_tab, m_row or m_parent.
			m_tab = this;         // new Table tab
			m_nTabs = 0;          // reset count
			m_nCtrlID = nCtrlID;  // assign unique control ID

			m_tab.CellPadding = 0;
			m_tab.CellSpacing = 0;
			// The 2px top margin applies only to small devices that are not phones.
			if (!Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice && Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bSmallDevice)
				m_tab.Style["margin-top"] = "2px";

			m_row = new TableRow();

			// Everything goes into the single row m_row. Cell 0 is the left margin, so tab n sits
			// at Cells[n].
			m_tab.Rows.Add(m_row);     // add Tab table to a placeholder
			parent.Controls.Add(m_tab);
			m_parent = parent;
		}

		private void AddHili(TableRow row, string sClass)
		{
			System.Web.UI.WebControls.Image img;
			TableCell cell = new TableCell();
			img = new System.Web.UI.WebControls.Image();

			if (sClass != null)
				cell.CssClass = sClass;

			// add 1 pixel image to a table cell
			img.ImageUrl = "image/1pixel.gif";  // assign image source

			// each table cell contains an image     
			cell.Controls.Add(img);

			// add cell object to a row object
			row.Cells.Add(cell);
		}

		private void AddLink(TableRow row, string sTabName, bool bSelected, bool bDisabled)
		{
			LinkButton link;
			TableCell cell;
			string sPageName = HttpContext.Current.Request.ServerVariables["URL"];
			int nIndex = sPageName.LastIndexOf('/');
			if (nIndex <= 0)
				sPageName = "quararix.aspx"; // this should not happen
			else
				sPageName = sPageName.Substring(nIndex + 1);

			cell = new TableCell();
			cell.Wrap = false;
			link = new LinkButton();
			if (!bDisabled)
			{
				if (!bSelected)
					link.CssClass = "tab";
				else
					link.CssClass = "tabsel";
			} else
				link.CssClass = "tabdis";

			link.Text = "&nbsp;" + sTabName + "&nbsp;&nbsp;";
			cell.Controls.Add(link);
			row.Cells.Add(cell);

			// The ID has the form "controlID,tabIndex" with a 1-based index, because m_nCnt is
			// already incremented by AddTab.
			link.ID = m_nCtrlID.ToString() + "," + m_nCnt.ToString();
			// Only enabled tabs get a Click handler, and that handler requires the hosting page to
			// be a MainForm.
			if (!bDisabled)
			{
				MainForm form = (MainForm)m_parent.Page;
				link.Click += new System.EventHandler(form.Tab_Click);
			}
		}


		// AddLeftTab method adds additional 1 pixel empty tab before the first tab to offset all Tab control
		private void AddLeftMarg()
		{
			TableCell cellAll = new TableCell();  // new cell
			Table tableAll;                       // table will hold Tab control
			TableRow rowAll;                      // table row will hold all bells and whistles of extra spacing blank tab
			TableCell cell = new TableCell();     // cell for table row

			tableAll = new Table();
			rowAll = new TableRow();

			tableAll.CellPadding = 0;
			tableAll.CellSpacing = 0;


			cellAll.Controls.Add(tableAll);
			tableAll.Rows.Add(rowAll);

			AddHili(rowAll, null);                           // -----

			rowAll = new TableRow();
			tableAll.Rows.Add(rowAll);

			// add empty image to a table cell
			cell = new TableCell();
			cell.Text = "&nbsp;&nbsp;";
			rowAll.Cells.Add(cell);

			rowAll = new TableRow();
			tableAll.Rows.Add(rowAll);
			AddHili(rowAll, "shad");   //        -----
			m_row.Cells.Add(cellAll);
		}


		// AddRightTab method adds additional 1 pixel empty tab after the last tab to offset the whole tab control
		private void AddRightMarg()
		{
			TableCell cellAll = new TableCell();  // new cell
			Table tableAll;                       // table will hold Tab control
			TableRow rowAll;                      // table row will hold all bells and whistles of extra spacing blank tab
			TableCell cell = new TableCell();     // cell for table row

			tableAll = new Table();
			rowAll = new TableRow();

			tableAll.CellPadding = 0;
			tableAll.CellSpacing = 0;


			// The right margin stretches to 100% width to fill the remainder of the strip.
			tableAll.Attributes["width"] = "100%";
			cellAll.Width = Unit.Percentage(100);
			cellAll.Controls.Add(tableAll);
			tableAll.Rows.Add(rowAll);

			AddHili(rowAll, null);                           // -----

			rowAll = new TableRow();
			tableAll.Rows.Add(rowAll);

			// add empty image to a table cell
			cell = new TableCell();
			cell.Text = "&nbsp;&nbsp;";
			rowAll.Cells.Add(cell);

			rowAll = new TableRow();
			tableAll.Rows.Add(rowAll);
			AddHili(rowAll, "shad");   //        -----
			m_row.Cells.Add(cellAll);
		}




		/// <summary>
		/// AddTab adds a tab (dynamically, at run time, to an existing Tab control.
		/// </summary>
		/// <param name="sTabName">name of a tab (ie: "Connection")</param>
		/// <param name="bSelected">true if this tab will be selected, false if it is not</param>
		/// <param name="bDisabled">true if tab is disabled, false if it is not</param>
		public void AddTab(string sTabName, bool bSelected, bool bDisabled)

		// Tab control design
		// Table->TableRow(1st)-|->TableCell->Table(2nd)-|->TableRow(1st)-|->TableCell->Table  -|>TableRow(1st)->TableCell
		//                      |                        |               |                      |->TableRow(2nd)->TableCell
		//                      |                        |               |
		//                      |->TableCell             |->TableRow(2nd)|->TableCell->Text       |>TableRow(2nd)->TableCell
		//                      |                        |               |                      |->TableRow(2nd)->TableCell
		//                      |->TableCell             |               |
		//                                               |->TableRow(3rd)|->TableCell->Table     -|>TableRow(1st)->TableCell
		//                                                               |                       |->TableRow(2nd)->TableCell
		{

			TableCell cellAll = new TableCell();  // new cell
			// Increment first, so the new tab's 1-based index is m_nCnt for the rest of the
			// method.
			m_nCnt++;  // increment current number of tabs

			// The left margin has to be the first cell so that the tab indexes line up with the
			// cell indexes.
			if (m_nCnt == 1)         // first tab
				AddLeftMarg();

			// An existing selection wins over bSelected. Only the first tab requested as selected
			// becomes selected.
			if (m_nSelected != -1)	// tabs have been preselected
				bSelected = false;		// do not change those selections

			// this tabs will hold all necessary information we need to handle kewl Tab control
			if (bSelected || m_nSelected == m_nCnt)
				m_nSelected = m_nCnt;   // assign currently selected tab

			TableCell cellEmpty = new TableCell();
			Table tableHili = new Table();
			TableRow rowHili = new TableRow();

			tableHili.CellPadding = 0;
			tableHili.CellSpacing = 0;


			cellAll.Controls.Add(tableHili);
			tableHili.Rows.Add(rowHili);

			// Each tab is a 3x3 table: a top highlight row, then a middle row of highlight, link
			// and shadow, then a bottom row.
			AddHili(rowHili, "hili");
			AddHili(rowHili, "hili");
			AddHili(rowHili, "hili");         // -----

			rowHili = new TableRow();
			tableHili.Rows.Add(rowHili);
			AddHili(rowHili, "hili");         //  /

			AddLink(rowHili, sTabName, m_nSelected == m_nCnt, bDisabled); 
						// create a link to a JavaScript code calling Tab in time of Click and a text as a Link for label of a tab

			AddHili(rowHili, "shad");        // |

			rowHili = new TableRow();
			tableHili.Rows.Add(rowHili);
			AddHili(rowHili, "hili");       //  /
			// The bottom row gets shadows for unselected tabs and uncoloured cells for the
			// selected one. SetCurSel later toggles these same two cells.
			if (m_nSelected != m_nCnt)
			{ // if current tab is deselected draw shadows at the bottom
				AddHili(rowHili, "shad");   // |
				AddHili(rowHili, "shad");   //  ---                 
			}
			else
			{  // otherwise "open" bottom 
				AddHili(rowHili, null);
				AddHili(rowHili, null);		//	 --- 
			}

			m_row.Cells.Add(cellAll);

			// The right margin is appended only when the declared tab count is reached exactly.
			if (m_nCnt == m_nTabs)   // end tab
				AddRightMarg();
		}


		public bool Clicked()
		{
		    String sID;
		    String sControlID = "ID";

		    sID = m_parent.Page.Request.QueryString[sControlID];
		    sID = m_parent.Page.Request.Params[sControlID];
		    // TAB is read only when the posted ID matches this control. Int32.Parse throws if
		    // either value is not numeric.
		    if (sID != null && Int32.Parse(sID) == m_nCtrlID)
		    { // current tab recognized, find out what tab is clicked by examining TAB argument which was a part of a link
				sID = m_parent.Page.Request.Params["TAB"];
				m_nSelected = Int32.Parse(sID);
		    }

			return false;
		}
	}
}
