/*
 * Renders a list of strings as a table of link buttons, one row per item, and routes every click
 * to the hosting MainForm's SelectList_click. CreateControl must run before SetItems, because
 * SetItems uses the stored parent to reach the page. The selected index is stored separately from
 * the rows and is only changed through SetCurSel.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web;
using System.Web.SessionState;

namespace QUARARIX
{
    /// <summary>
    /// Summary description for SelectList.
    /// </summary>
    public class SelectList : Table
    {
        private System.Web.UI.WebControls.Table m_tab;
        private int m_nCtrlID;
        private PlaceHolder m_parent;
        private int m_nSel;

        public SelectList()
        {
        }
        public void CreateControl(PlaceHolder parent, int nCtrlID)
        {
            m_tab = this;
            m_nCtrlID = nCtrlID;
            m_tab.CellPadding = 1;   //Space around text (only in table)
            m_tab.CellSpacing = 1;
            m_tab.BorderWidth = 0;
            m_tab.CssClass = "SelectList";
            m_parent = parent;
            // -1 means nothing is selected, and SetItems leaves the selection unchanged.
            m_nSel = -1;
        }
        public void SetItems(String[] sItems)
        {
            TableRow tr;
            TableCell tc;
            LinkButton lb;

            // Removing the old rows makes each SetItems call replace the list rather than extend
            // it.
            m_tab.Rows.Clear();
            for (int i = 0; i < sItems.Length; i++)
            {
                tr = new TableRow();
                tc = new TableCell();
                m_tab.Rows.Add(tr);
                tr.Cells.Add(tc);
                lb = new LinkButton();
                tc.Controls.Add(lb);
                lb.Text = sItems[i];
                // Button ids combine the control id and the item index, e.g. control 12, item 3
                // gives "12_3".
                lb.ID = m_nCtrlID.ToString() + "_" + i.ToString();
                // The cast throws if the parent's page is not a MainForm.
                MainForm mf = (MainForm)m_parent.Page;
                lb.Click += new EventHandler(mf.SelectList_click);
            }
        }
        public void SetCurSel(int nSel)
        {
            m_nSel = nSel;
        }
        public int GetCurSel()
        {
            return m_nSel;
        }
    }
}
