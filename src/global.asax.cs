/*
 * Holds a session identifier and a command string, with no behavior.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Net.Sockets;
using System.Web.UI;

public class SessionStartup
{
    public String m_SessionID;
    public String m_sCmd;
}
