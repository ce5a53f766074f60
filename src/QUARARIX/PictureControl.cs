/*
 * Renders a clickable picture button: a link wrapping a one-cell table whose panel holds an image,
 * a line break and a text literal. CreateControl must run before SetText, SetCurState, Font or
 * Visible, because they reach into those inner controls. SetText parses a spec into tooltip, image
 * and caption. SetCurState toggles a pressed look. The Enabled setter hooks or unhooks the owning
 * MainForm's click handler.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.IO;
using QUARARIX;

namespace QUARARIX
{
	public class PictureControl : LinkButton
	{
		int  m_nCtrlID;

		PlaceHolder m_parent;

		bool m_bFlat;
		bool m_b2State;
		bool m_bCenter;
		bool m_bEnable;
		bool m_bDouble;
		bool m_bPda;
		int  m_nPushState;
		int	 m_iHeight;

		string m_sText;

		string m_sImageURL;

		Table m_InnerTable;
		TableCell m_InnerCell;
		Panel m_Content;
		Literal m_LineBreak;
		Literal m_TextLiteral;
		Image m_Img;

		public PictureControl()
		{
			m_nPushState = 0;
			// m_bEnable starts false, so this sets only the base flag and skips the handler branch
			// that needs m_parent, which is still null.
			Enabled = false;
			// True only for a small device that is not a phone; it forces Width to 100% and lets
			// Height collapse when there is no text.
			m_bPda = !Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice && Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bSmallDevice;
		}

		public void CreateControl(PlaceHolder parent, int nCtrlID, int iWidth, int iHeight, bool bFlat, bool b2State, bool bCenter)
		{
			
			m_parent = parent;
			m_bFlat = bFlat;
			m_b2State = b2State;
			m_bCenter = bCenter;
			
			m_bDouble = false;
			
			m_nCtrlID = nCtrlID;

			this.Width = iWidth;
			this.Height = m_iHeight = iHeight;			
			this.CssClass = "PctBtn";
			if(!m_bFlat) {
				this.CssClass = "PctBtn PctBtnBorders";
			}
			
			m_InnerTable = new Table();
			m_InnerTable.CellPadding = 0;
			m_InnerTable.CellSpacing = 0;

    	m_InnerCell = new TableCell();
      // Non-flat buttons lose two pixels here, so height 24 gives a 22 cell; the Height setter
      // applies the same rule.
      m_InnerCell.Height =  m_iHeight - (m_bFlat ? 0 : 2); 

			TableRow innerRow = new TableRow();
			m_InnerTable.Rows.Add(innerRow);
			innerRow.Cells.Add(m_InnerCell);

			if(m_bCenter)
			{
				m_InnerCell.Style["text-align"] = "center";
			}
			
			m_Img = new Image();			
			m_Img.ID = "I" + nCtrlID;
			
			m_TextLiteral = new Literal();			
			
			m_LineBreak = new Literal();
			m_LineBreak.Text = "<br>";			
			m_LineBreak.Visible = false;
			
			m_Content = new Panel();

			m_Content.Controls.Add(m_Img);			
			m_Content.Controls.Add(m_LineBreak);
			m_Content.Controls.Add(m_TextLiteral);


			m_InnerCell.Controls.Add(m_Content);
			this.Controls.Add(m_InnerTable);
			

		}
		
		private void SetTextX(string sText)
		{
			string sTmp;
			int iIndex;

			iIndex = sText.IndexOf("<br>");
			if(iIndex >= 0)
				m_bDouble = true;
			else
				m_bDouble = false;

			// && becomes a literal & and a single & is removed, so "Sa&ve && Exit" becomes "Save &
			// Exit".
			sTmp = sText;
			sTmp = sTmp.Replace("&&","@@@");
			sTmp = sTmp.Replace("&","");
			sTmp = sTmp.Replace("@@@","&");
			m_sText = sTmp;

			if(m_bDouble)
			{
				if(m_Img.Visible) {
					m_LineBreak.Visible = true;					
				} else {
					m_LineBreak.Visible = false;
				}

				m_Content.CssClass = "PctBtnD";
				// A leading break tag is dropped, as m_LineBreak draws it; a later one stays.
				m_TextLiteral.Text = m_sText.StartsWith("<br>") ? m_sText.Substring(4) : m_sText;
			}
			else
			{
				m_LineBreak.Visible = false;
				m_Content.CssClass = null;
				m_TextLiteral.Text = m_sText;
			}
		}

		private void SetTextXImgButt(string sImageURL, string sText)
		{					
			m_sImageURL = sImageURL;

			// With neither image nor text the method returns early, so m_bDouble and m_LineBreak
			// keep their earlier values.
			if(m_sImageURL == "" && sText == "")
			{
				m_Img.Visible = false;
				m_sText = "";
				m_TextLiteral.Text = "";
				return;
			} 
			else 
			{
				if(m_sImageURL != "")
				{
					m_Img.Visible = true;					
					m_Img.ImageUrl = Global.m_cCommon[Global.GetSessionIndex()].m_gen.MakeImageURL(m_sImageURL);					
				}
				else
				{
					m_Img.Visible = false;
				}
				SetTextX(sText);
			}

		}		
		
		public void SetText(string sText)
		{
			int iIndex;

			// A [[...]] part becomes the tooltip, and everything from [[ onward is dropped. For
			// example, "a.gif,Save[[Store file]]" gives the tooltip "Store file" and the spec
			// "a.gif,Save".
			if ((iIndex = sText.IndexOf("[[")) != -1)
			{
				int iIndex2;

				if ((iIndex2 = sText.IndexOf("]]")) != -1)
				{
					string attText = sText.Substring(iIndex + 2, iIndex2 - iIndex - 2);
					sText = sText.Substring(0, iIndex);
					this.ToolTip = attText;
				}
			}

			// Without a comma, the image comes from SplitText part 2 and the text is empty. With a
			// comma, parts 1 and 2 give the image and the text.
			iIndex = sText.IndexOf(',');
			if(iIndex < 0)
			{
				SetTextXImgButt(Form.SplitText(sText, 2, 2), "");
			}
			else
			{
				SetTextXImgButt(Form.SplitText(sText, 1, 2), Form.SplitText(sText, 2, 2));
			}
			// Reapplying the stored height lets the Height setter's PDA rule see the new text.
			Height = m_iHeight;
		}

	protected override void Render(HtmlTextWriter writer) {
		StringWriter tw = new StringWriter();
		HtmlTextWriter thw = new HtmlTextWriter(tw);
		base.Render(thw);

		string html = tw.ToString();
		// When the base output contains a doPostBack call, each href becomes a no-op javascript
		// href followed by an onclick that makes the call and then returns false, so the link's
		// navigation is cancelled.
		System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(html, @"doPostBack\(.+\)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		if (m.Success)
			html = html.Replace("href", "href='javascript:{}' onclick").Replace(m.Value, m.Value + "; return false;");

		writer.Write(html);
	}
	
		public override bool Enabled
		{
			get
			{
				return m_bEnable;
			}
			set
			{
				base.Enabled = value;

				// Only a real change touches the event, so MF.PictureControl_Click is never
				// subscribed twice.
				if(value != m_bEnable)
				{
					m_bEnable = value;
					MainForm MF = (MainForm)(m_parent.Page);
					
					if (value)
						this.Click += new EventHandler(MF.PictureControl_Click);
					else
						this.Click -= new EventHandler(MF.PictureControl_Click);
				}
			}
		}
		
		public void SetCurState(int nPushState)
		{			
			// -1 toggles the state: 1 becomes 0 and any other state becomes 1, so 2 also becomes
			// 1.
			if (nPushState == -1)
				m_nPushState = m_nPushState == 1 ? 0 : 1;
			else
				m_nPushState = nPushState;

			if(m_nPushState == 1)
			{
				m_Content.Style["font-weight"] = "bold";
			}
			else
			{
				m_Content.Style.Remove("font-weight");
			}

			if(!m_bFlat)
			{
				if(m_nPushState == 0)
				{
					this.CssClass = "PctBtn PctBtnBorders";
				}
				else
				{
					this.CssClass = "PctBtn PctBtnBorders2";
				}
				
			}
		}

		public int GetCurState()
		{
			return m_nPushState;
		}


		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				if (value && (m_sImageURL == "" && m_TextLiteral.Text == ""))
					value = false;

				base.Visible = value;
			}
		}
		
		public override System.Web.UI.WebControls.Unit Height
		{
			get
			{
				return base.Height;
			}
			set {
				// m_iHeight is stored even when the height is cleared, so a later SetText can
				// restore it.
				m_iHeight = (int)value.Value;

				// On a PDA with empty text both heights become Unit.Empty; otherwise the cell
				// keeps the two-pixel reduction for non-flat buttons.
				if (m_bPda == false || (m_sText != null && m_sText.Length > 0)) {
					base.Height = value;

					if(m_InnerTable != null) {
				  	m_InnerCell.Height =  m_iHeight - (m_bFlat ? 0 : 2);
					}
				}
				else {
					base.Height = Unit.Empty;
					if(m_InnerTable != null) { 
						m_InnerCell.Height = Unit.Empty;            
					}
				}
			}
		}

		public override System.Web.UI.WebControls.Unit Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				if (m_bPda)
					value = System.Web.UI.WebControls.Unit.Percentage(100);
						
				base.Width = value;
			}
		}

		public override System.Drawing.Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				if(m_Img != null) {
					m_Img.BackColor = value;
				}
			}
		}

		public override FontInfo Font
		{
			get
			{
				return m_Content.Font;
			}
		}
	}
}
