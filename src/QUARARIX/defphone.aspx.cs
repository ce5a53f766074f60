/*
 * Entry page for phone and tablet clients. A reconnect parameter restarts the session and goes to
 * the login dialog before anything else. Otherwise the user agent is checked for mobile keywords.
 * Non-mobile agents get the tablet or phone look page, chosen by a tablet parameter. Mobile agents
 * are redirected to quararix.aspx with the requested dialog and debug flag, defaulting to the
 * htlogin.d dialog.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Security.Principal;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.Win32;

namespace QUARARIX
{
	public class Defphone : System.Web.UI.Page
	{
		
        private void Page_Load(object sender, System.EventArgs e)
		{
            string deviceUserAgent = (HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"] ?? "").ToLower();
            string[] device = { "mobile", "tablet",  "android", "wp7", "sensation"};
            string[] computers= { "macintosh", "windows nt"};
            bool deviceop = false;
            bool isMobileBrowser = false;

            // The first keyword contained in the lower-cased user agent marks it as mobile.
            foreach (string device_ua in device)
            {
                if (deviceUserAgent.Contains(device_ua))
                {
                    isMobileBrowser = true;
                    break;
                }
            }
            // The loop body runs on the first entry and sets deviceop, so every agent not matched
            // as mobile takes the look-page branch.
            if(!isMobileBrowser)
            {
                foreach (string computer_ua in computers)
                {
                    deviceop = true;
                    break;
                }
            }


			// Any value, even an empty one, triggers the restart, because only presence is tested.
			string dlg = this.Page.Request.Params["reconnect"];
			if(dlg!=null)
			{
                Global.m_cCommon[Global.GetSessionIndex()].m_session.ReStart();
				string fnev = String.Format("quararix.aspx?dlg=htlogin.d");
				Response.Redirect(fnev);
				return;
			}
                
            // The presence of a tablet parameter, not its value, picks tabletlook.htm over
            // phonelook.htm.
            if (deviceop)
            {
                if (this.Page.Request.Params["tablet"] != null)
                {
                    Server.Transfer("tabletlook.htm");
                    return;
                }
                else
                {
                    Server.Transfer("phonelook.htm");
                    return;
                }
            }


			dlg = this.Page.Request.Params["dlg"];
			string debug = this.Page.Request.Params["debug"];
			string fnev2 = null;
			if(dlg!=null)
				fnev2 = "quararix.aspx?dlg="+dlg;

			if(debug!=null)	
				if(debug == "1" || debug == "yes")				
					if(fnev2!=null)
						fnev2 += "&debug=1";
					else
						fnev2 = "quararix.aspx?debug=1";

			// With neither dlg nor a debug value, mobile clients start at the login dialog.
			if(fnev2==null)
				fnev2 = "quararix.aspx?dlg=htlogin.d";
		  
			

			HttpContext.Current.Response.Redirect(fnev2);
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
