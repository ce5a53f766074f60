using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;

namespace QUARARIX 
{
	/// <summary>
	/// Log.cs implement logging functionality that can be used to log stuff into log text file.
	/// Stuff logged: 
	///         - device information (a users computer display information)
	///         - FENMERO session information such as user IP / port / server (IP / port)
	///         - generic system log / error information in case something happens.
	/// </summary>
	public class Log
	{
		private const string LOG_DIR = "c:\\tmp";
		private const string FILE_NAME = "quararix.txt";
		private const string FILE_NAME_ERR = "kraspr.txt";
		private string m_sLogDir;

		public Log()
		{
		}

		public void InitLogging(string sLogDir)
		{
			m_sLogDir = sLogDir;
		}

		public void LogString(string str)
		{
			StreamWriter fOut = null;  // log file
			string buf, sDir;
			bool bErr = false;

			// InitLogging must run first, because m_sLogDir is null until then. A non-empty
			// directory is concatenated as is, so it has to end with a path separator. An empty
			// one falls back to LOG_DIR with a separator appended.
			if (m_sLogDir.Length > 0)
				sDir = m_sLogDir;
			else
				sDir = Generic.AddSlash(LOG_DIR);
			buf = sDir + FILE_NAME;
			try 
			{
				// The file is opened, written and closed on every call, so each entry is a
				// separate append.
				if (File.Exists(buf))  // log file exists
					fOut = File.AppendText(buf);
				else
				{
					// log file does not exist, check if the log directory exists
					DirectoryInfo di = new DirectoryInfo(sDir);
					// If directory creation fails silently, bErr skips the write instead of using
					// a null writer.
					if (!di.Exists)
						di.Create();
					di.Refresh();

					if (di.Exists)        // log directory exists, create file
						fOut = File.CreateText(buf);
					else
						bErr = true;	// error
				}

				if (!bErr) 
				{
					// Each line has the form "<local date and time> <message>".
					fOut.Write(System.DateTime.Now);
					fOut.Write(" ");
					fOut.WriteLine(str);
					fOut.Close();
				}
			} catch (IOException)
			{ // we just catch this exception and discard it for now
				bErr = true;
			}
		}

		public void ErrorString(string str)
		{
			StreamWriter fOut = null;  // log file
			bool bErr = false;
			string buf;
			string sDir;

			// Same path rules as LogString but a different file. Exceptions here are not caught
			// and reach the caller.
			if (m_sLogDir.Length > 0)
				sDir = m_sLogDir;
			else
				sDir = Generic.AddSlash(LOG_DIR);
			buf = sDir + FILE_NAME_ERR;
			if (File.Exists(buf))  // log file exists
				fOut = File.AppendText(buf);
			else
			{
				// log file does not exist, check if the log directory exists
				DirectoryInfo di = new DirectoryInfo(sDir);
				if (!di.Exists)
					di.Create();
				di.Refresh();

				if (di.Exists)        // log directory exists, create file
					fOut = File.CreateText(buf);
				else
					bErr = true;
			}

			if (!bErr) 
			{
				fOut.Write(System.DateTime.Now);
				fOut.Write(" ");
				fOut.WriteLine(str);
				fOut.Close();
			}
		}



		public void LogDevice()
		{
			string sUserAgent;

			sUserAgent = (string)HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"];

			if (sUserAgent != null) 
			{
				LogString(string.Format("HTTP_USER_AGENT:{0}", sUserAgent));
			}

			// The browser capability data classes JavaScript support as any ECMAScript major
			// version of 1 or higher.
			if (HttpContext.Current.Request.Browser.EcmaScriptVersion.Major >= 1) 
				LogString(string.Format("Device info: JavaScript supportas"));
			else 
				LogString(string.Format("Device info: * JavaScript supportas ej *"));

			if (HttpContext.Current.Request.Browser.Cookies) 
				LogString(string.Format("Device info: cookie supportas"));
			else 
				LogString(string.Format("Device info: * cookie supportas ej *"));
		}
	}
}
