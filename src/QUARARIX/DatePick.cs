/*
 * Builds a one-row table for entering a date: a text box whose browser-side blur handler checks
 * the value, followed by a calendar image that is added only when the session is not flagged as a
 * small device. CreateControl must run before the Date property is used, because Date reads the
 * text box from the first cell of the first row.
 */
using System;
using System.Web.UI.WebControls;

namespace QUARARIX
{
    public class DatePick : Table
    {
        private System.Web.UI.WebControls.Table m_tab;
        private int m_nCtrlID;
        private String m_sEditID;


        public DatePick()
        {
        }
        public void CreateControl(int nCtrlID, int nWidth)
        {
            m_tab = this;
            m_nCtrlID = nCtrlID;

            // The table is 20 pixels wider than the text box to leave room for the image, so a
            // width of 100 gives "120".
            m_tab.Attributes["width"] = (nWidth + 20).ToString();
            m_tab.CellPadding = 0;
            m_tab.CellSpacing = 2;
            m_tab.BorderWidth = 0;

            // The text box, its blur check and the calendar script all refer to the field by this
            // id, e.g. control 7 gives "DP7".
            m_sEditID = "DP" + m_nCtrlID.ToString();
            AddEdit(nWidth);
            if (!Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bSmallDevice)
            {
                AddImage();
            }
        }
        private void AddEdit(int nWidth)
        {
            System.Web.UI.WebControls.TableRow tr = new System.Web.UI.WebControls.TableRow();
            m_tab.Rows.Add(tr);
            System.Web.UI.WebControls.TableCell tc = new System.Web.UI.WebControls.TableCell();
            tr.Cells.Add(tc);
            System.Web.UI.WebControls.TextBox et = new System.Web.UI.WebControls.TextBox();
            et.CssClass = "edit";
            et.Attributes.Add("onblur", "javascript:DateCheck('" + m_sEditID + "','YYMMDD')");
            et.ID = m_sEditID;
            if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bSmallDevice)
            {
                et.Attributes.Add("size", "10");
            }
            else
            {
                et.Width = nWidth;
            }
            tc.Controls.Add(et);
        }
        private void AddImage()
        {
            System.Web.UI.WebControls.TableCell tc = new System.Web.UI.WebControls.TableCell();
            // The image cell goes into row 0 beside the text box, so this needs the row that
            // AddEdit created.
            m_tab.Rows[0].Cells.Add(tc);
            System.Web.UI.WebControls.Image im = new System.Web.UI.WebControls.Image();
            im.ImageUrl = "image/datepick.gif";
            im.CssClass = "DateImage";
            // The script locates the field as "Form1." plus the edit id.
            im.Attributes.Add("onclick", "javascript:show_office_calendar('Form1." + m_sEditID + "', null, null, 'YYMMDD')");
            tc.Controls.Add(im);
        }
        public String Date
        {
            set
            {
                // Controls[0] of the first cell is the text box added by AddEdit; before
                // CreateControl there is no row, and indexing Rows[0] throws.
                System.Web.UI.WebControls.TextBox et = (System.Web.UI.WebControls.TextBox)m_tab.Rows[0].Cells[0].Controls[0];
                et.Text = value;
            }
            get
            {
                System.Web.UI.WebControls.TextBox et = (System.Web.UI.WebControls.TextBox)m_tab.Rows[0].Cells[0].Controls[0];
                return et.Text;
            }
        }
    }
}
