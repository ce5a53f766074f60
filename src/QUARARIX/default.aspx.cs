/*
 * Entry page that sends the browser to a static start page chosen from the user agent: pda.htm for
 * small devices, otherwise pc.htm. With a reconnect parameter it first restarts the session state
 * and redirects instead: to the login dialog for phones, to the PDA dialog for small devices, or
 * otherwise back to default.aspx, which without the parameter then transfers to the start page.
 */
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
	/// Summary description for _default.
	/// </summary>
	public class _default : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{

            // A missing user agent becomes an empty string, which matches no small-device marker.
            string userAgent = (System.Web.HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"] ?? "").ToLower();
 
            String[] typesSmallDevices = { "windows ce", "palm", "avantgo" };
            String pageToRedirectMainPage = "pc.htm";

            string bReConnect = Request.Params["reconnect"];
            
            // The first visit marks the session as started; both branches leave pc.htm as the
            // default page.
            if (Session["LoggedOn"] == null) 
                Session["LoggedOn"] = "started";
            else
                pageToRedirectMainPage = "pc.htm";

            for (int i = 0; i < typesSmallDevices.Length; i++)
            {
                if (userAgent.IndexOf(typesSmallDevices[i]) != -1)
                {
                    pageToRedirectMainPage = "pda.htm";
                }
            }
            // Any value of reconnect, even an empty one, takes this path.
            if (bReConnect != null)
            {
                // ReStart reloads the start parameters and resets the boot flag, so the next
                // dialog request boots the connection again.
                Global.m_cCommon[Global.GetSessionIndex()].m_session.ReStart();
                String sDlg;
                if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bPhoneDevice)
                {
                    sDlg = String.Format("quararix.aspx?dlg={0}", "htlogin.d");
                }
                else
                {
                    if (Global.m_cCommon[Global.GetSessionIndex()].m_session.m_bSmallDevice)
                        sDlg = String.Format("quararix.aspx?dlg={0}", "asppda.d");
                    else
                        sDlg = String.Format("default.aspx");
                }
                Response.ClearContent();
                Response.ClearHeaders();
                Response.Redirect(sDlg);
                // Returning here keeps the Server.Transfer below from running after the redirect.
                return;
            }
            Response.ClearContent();
            Response.ClearHeaders();

            // Server.Transfer serves the chosen page on the server side without a new browser
            // request.
            Server.Transfer(pageToRedirectMainPage);
		}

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

	}
}
