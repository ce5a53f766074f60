/*
 * Builds a full-width, borderless table of one-pixel rows that span eight columns, each styled as
 * a shadow or highlight line. Phone devices get one row. Other devices get a second row with the
 * opposite style.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace QUARARIX
{
	public class FrameControl : Table
	{
		Table m_tab = null;
		int   m_nCtrlID;
		

		public FrameControl()
		{
		}

		public void CreateControl(int nCtrlID, bool bUpOrDown)
		{
			m_tab = this;
			
			m_nCtrlID = nCtrlID;

			m_tab.Attributes["width"] = "100%";
			m_tab.CellPadding = 0;
			m_tab.CellSpacing = 0;
			m_tab.BorderWidth = 0;

			if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
			{
				AddFrame(0, 1, bUpOrDown);
				return;
			}

			AddFrame(0,1, bUpOrDown);
			// The flag is reversed here, so passing true gives shadow above highlight.
			AddFrame(0,1, !bUpOrDown);
		}

		private void AddFrame(int nWidth, int nHeight, bool bUpOrDown)
		{
			TableRow cellRow = new TableRow();
			m_tab.Rows.Add(cellRow);

			TableCell  cell = new TableCell();
			cellRow.Cells.Add(cell);

			if (bUpOrDown)
				cell.CssClass = "buttonshad";
			else
				cell.CssClass = "buttonhili";

			if (nHeight != 0)
				cell.Height = nHeight;

			if (nWidth != 0)
				cell.Width = nWidth;

			cell.ColumnSpan = 8;
		}
	}
}
