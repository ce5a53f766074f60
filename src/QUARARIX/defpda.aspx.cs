/*
 * Entry page for PDA clients. Browsers whose user agent matches none of the PDA keywords get a
 * static look page, English when an lng parameter is present. PDA browsers are redirected to
 * quararix.aspx with the requested dialog, language and debug flag, or to pda.htm when no dialog
 * or debug flag is given.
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
	public class Defpda : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
            string sa = (HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"] ?? "").ToLower();
			string[] pda = {"windows ce","palm","avantgo","sonyericsson","sharp","nokia"};
			bool pdaop = false;

			// Substring match on the lower-cased user agent. A missing user agent becomes "" and
			// matches nothing.
			for(int i=0;i<pda.Length;i++)
				if(sa.IndexOf(pda[i])!=-1)
					pdaop = true;

			string pdat = this.Page.Request.Params["lng"];

			if(!pdaop)
			{
				if(pdat!=null && pdat.Length>0)
					Server.Transfer("pdalooken.htm");
				else
					Server.Transfer("pdalook.htm");
				return;
			}

			string dlg = this.Page.Request.Params["dlg"];
			string debug = this.Page.Request.Params["debug"];
			string fnev = null;

			{
				// The language suffix is only used when a dlg parameter is present.
				if(pdat==null)
					pdat = "";
				else
					pdat="&lng="+pdat;
			}
			if(dlg!=null)
				fnev = "quararix.aspx?dlg="+dlg+pdat;

			// Only "1" or "yes" turn debug on, and without dlg the debug URL carries no dialog or
			// language.
			if(debug!=null)	
				if(debug == "1" || debug == "yes")				
					if(fnev!=null)
						fnev += "&debug=1";
					else
						fnev = "quararix.aspx?debug=1";

			if(fnev==null)
				fnev = "pda.htm";
		  
			HttpContext.Current.Response.Redirect(fnev);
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
