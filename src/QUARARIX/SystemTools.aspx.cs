using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace QUARARIX {
	public class SystemTools : System.Web.UI.Page {
		protected System.Web.UI.WebControls.LinkButton LinkButton2;
		protected System.Web.UI.WebControls.LinkButton LinkButton1;

		private void Page_Load(object sender, System.EventArgs e) {
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {    
			this.LinkButton1.Click += new System.EventHandler(this.LinkButton1_Click);
			this.LinkButton2.Click += new System.EventHandler(this.LinkButton2_Click);
		}
		#endregion

		/// <summary>
		/// Sends command 1127 with argument 1 to the current session, which GetControls fills in
		/// before the call.
		/// </summary>
		private void LinkButton1_Click(object sender, System.EventArgs e) {
			Exec ee = new Exec();
			uint nSession = 0;

			Global.m_cCommon[Global.GetSessionIndex()].m_session.GetControls(ref nSession);
			ee.ExecuteEvent(nSession, null, 1127, 1, 0, 0);
		}

		/// <summary>
		/// Same command as the first link but with argument 0, so the two links switch the setting
		/// on and off.
		/// </summary>
		private void LinkButton2_Click(object sender, System.EventArgs e) {
			Exec ee = new Exec();
			uint nSession = 0;

			Global.m_cCommon[Global.GetSessionIndex()].m_session.GetControls(ref nSession);
			ee.ExecuteEvent(nSession, null, 1127, 0, 0, 0);
		}
	}
}
