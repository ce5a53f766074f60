using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace QUARARIX
{
	/// <summary>
	/// Summary description for WebForm.
	/// </summary>
	public class SysErr : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.LinkButton LinkButton1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.HyperLink ReLogin1;

		#region Web Form Designer generated code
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

		/// <summary>
		/// Shows the session's last server error and points the relogin link at the reconnect entry
		/// for the device type.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			int sess = Global.GetSessionIndex();
			if (Global.m_cCommon[sess].m_session.GetErrorString().Length != 0)
			{
				String s = Global.m_cCommon[sess].m_session.GetErrorString();
				// A message starting with a digit is treated as an error code and wrapped in a
				// Swedish sentence; other text is shown as it is.
				if (s[0]>='0' && s[0]<='9')
				{
					Label2.Text = "Systemfel " + s + " har uppstått på servern <BR>";
				}
				else
				{
					Label2.Text = s;
				}
			}
			else
              Label2.Text = "Okänt serverfel";

			// Phones reconnect through their own entry page instead of the default one.
			ReLogin1.NavigateUrl = "Default.aspx?reconnect=1";
			if (Global.m_cCommon[sess].m_session.m_bPhoneDevice)
			{
				ReLogin1.NavigateUrl = "DefPhone.aspx?reconnect=1";
			}
		}
	}
}
