/*
 * Drives one client session with the remote form server through a WTSEConnect channel. Boot or
 * Attach must run first, because every other method sends through m_cWTSE, which starts null. Boot
 * asks the selector port for a session port and then sends a boot packet. LoadForm, Event,
 * ContinueEvent, UnloadForm and DisConnect each send one packet and keep the raw reply in
 * m_btResult. PackStruct decodes replies into the public fields the caller reads, and failures
 * store a message both in m_sErrMsg and in the current session's error string.
 */
using System;
using Fenmero.Connect;
using Fenmero.Structs;
using Fenmero.MemOp;

namespace Fenmero.Connect
{
    public class Connect
    {
        private WTSEConnect m_cWTSE;
        /// <summary>
        /// Starts at CONNECT_MAYBE_REBOOT (1). Boot raises it to 2 once a port is selected and sets
        /// CONNECT_OK (0) only after a successful boot reply.
        /// </summary>
        int m_nStatus = (int)Connect.enumStatus.CONNECT_MAYBE_REBOOT;

        /// <summary>
        /// Raw reply of the last exchange with the transport header stripped; null after a failed
        /// send.
        /// </summary>
        public byte[] m_btResult;
        /// <summary>
        /// These arrays are filled only when a reply reports a count above zero, so otherwise they
        /// keep the values of the previous form.
        /// </summary>
        public Fenmero.Structs.FenmeroControl[] m_controls;
        public Fenmero.Structs.FenmeroFont[] m_fonts;
        public Fenmero.Structs.FenmeroColor[] m_colors;
        public Fenmero.Structs.WindowDesc m_window;
        public Fenmero.Structs.FenmeroGrid[] m_grid;
        public uint m_dwDlgID;
        public string m_sErrMsg;

        public Connect()
        {
        }

        public int Boot(string sServer, int nPort, bool bLargeDevice, string sParams)
        {
            WTSSConnect wtscSelect = new WTSSConnect();
            byte[] byteSend = new byte[10];
            int nSelPort;
            int nSessionIndex;

            // The selector answers with a port number as text. -1 means the exchange or the parse
            // failed; a reported 0 first makes WTSSConnect ask for a service message.
            nSelPort = wtscSelect.Connect(sServer, nPort, byteSend, true);
            nSessionIndex = QUARARIX.Global.GetSessionIndex();
            if (nSelPort == (-1))
            {
                m_sErrMsg = wtscSelect.m_sError;
                QUARARIX.Global.m_cCommon[nSessionIndex].m_session.SetErrorString(m_sErrMsg);
                return (-1);
            }
            // 1 becomes 2 here, which matches the implicit CONNECT_FILL value.
            m_nStatus++;
            m_cWTSE = new WTSEConnect();
            m_cWTSE.SetINetAddr(sServer);
            // The selected port carries the session, while nPort is kept as the service port used
            // to fetch a server notice when a connection is refused.
            m_cWTSE.SetPort(nSelPort, nPort);
            Fenmero.Structs.BootDesc pBoot = new Fenmero.Structs.BootDesc();

            Fenmero.Structs.ProtoFld pProto = new Fenmero.Structs.ProtoFld();
            pBoot.dwFlags = 0x62;

            // Division binds before the shift, so a timeout of 1200 gives 20 << 16 = 0x140000 in
            // the upper half of the flags.
            pBoot.dwFlags |= QUARARIX.Global.m_cCommon[nSessionIndex].m_session.GetSessionTimeOut() / 60 << 16;
            if (bLargeDevice)
                pBoot.dwFlags |= 0x10;

            string sTemp;
            sTemp = "?";
            // User name and password are fixed literals; the caller's data travels in szParams.
            pBoot.szUserName = sTemp.ToCharArray();
            sTemp = "*wap*";
            pBoot.szPasswd = sTemp.ToCharArray();

            pBoot.szParams = sParams.ToCharArray();
            string sAgent, sHostIP;
            sAgent = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"] ?? "";
            sHostIP = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            // Both the work directory field and the first remote info field carry the browser's
            // user agent, and the second remote info field carries the client address.
            pBoot.szWorkDir = sAgent.ToCharArray();
            pBoot.szRemoteInf1 = sAgent.ToCharArray();
            pBoot.szRemoteInf2 = sHostIP.ToCharArray();

            // Bit 0x04 marks that szLang is filled and is set only when the request has an lng
            // parameter.
            if (System.Web.HttpContext.Current.Request.Params["lng"] != null)
            {
                sTemp = System.Web.HttpContext.Current.Request.Params["lng"];
                pBoot.dwFlags |= 0x04;
                pBoot.szLang = sTemp.ToCharArray();
            }

            pProto.nOpCode = (int)ProtoFld.enumProto.PROTO_BOOT;
            pProto.nUnionVar = 80;

            Fenmero.MemOp.PackStruct pstruct = new Fenmero.MemOp.PackStruct();

            m_btResult = m_cWTSE.Connect(pstruct.MakeBootPacket(pProto, pBoot));
            if (m_btResult == null)
            {
                m_sErrMsg = m_cWTSE.m_sError;
                QUARARIX.Global.m_cCommon[nSessionIndex].m_session.SetErrorString(m_sErrMsg);
                return (-1);
            }
            pProto = pstruct.ParseResult(m_btResult);

            // A reply opcode whose low 16 bits are all ones signals a refused boot, and the
            // server's text is appended to the message.
            if ((pProto.nOpCode & 0xffff) == 0xffff)
            {
                m_sErrMsg = String.Format("Kunde ej inititera systemet. {0}", pProto.GetErrMsg(m_btResult));
                QUARARIX.Global.m_cCommon[nSessionIndex].m_session.SetErrorString(m_sErrMsg);
                return (-1);
            }
            m_nStatus = (int)Connect.enumStatus.CONNECT_OK;
            // Returns the session port on success and -1 on every failure path.
            return nSelPort;
        }
        public bool ReBoot()
        {
            return true;
        }


        /// <summary>
        /// Points a fresh WTSEConnect at an already selected session port, skipping the selector
        /// exchange and the boot packet that Boot performs.
        /// </summary>
        public void Attach(string sServer, int nPort, int nServicePort)
        {
            m_cWTSE = new WTSEConnect();
            m_cWTSE.SetINetAddr(sServer);
            m_cWTSE.SetPort(nPort, nServicePort);
        }
        /// <summary>
        /// Sends a disconnect packet and swallows any exception, so it always returns true;
        /// nSessionIndex is used only for logging.
        /// </summary>
        public bool DisConnect(int nSessionIndex)
        {
            Fenmero.Structs.ProtoFld pProto = new Fenmero.Structs.ProtoFld();
            QUARARIX.Global.m_cCommon[nSessionIndex].m_log.LogString("KALLAR PÅ DISCONNECT");
            pProto.nOpCode = (int)ProtoFld.enumProto.PROTO_DISCONNECT;
            Fenmero.MemOp.PackStruct pstruct = new Fenmero.MemOp.PackStruct();
            try
            {
                m_btResult = m_cWTSE.Connect(pstruct.MakeDisconnectPacket(pProto));
            }
            catch (Exception)
            {
            }
            return true;
        }
        /// <summary>
        /// Answers a message box the server raised: the reply code goes back over the connection
        /// that WTSEConnect kept open for it.
        /// </summary>
        public bool ContinueEvent(uint dlgID, int nReplyCode)
        {
            m_btResult = m_cWTSE.ContinueEvent(dlgID, nReplyCode);
            if (m_btResult == null)
            {
                m_sErrMsg = m_cWTSE.m_sError;
                QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.SetErrorString(m_sErrMsg);
            }
            return (m_btResult != null);
        }
        /// <summary>
        /// btEvent must already be a complete packet. Only grid rows are decoded from the reply,
        /// and a server shutdown request seen during the exchange triggers DisConnect.
        /// </summary>
        public bool Event(byte[] btEvent)
        {
            m_btResult = m_cWTSE.Connect(btEvent);
            if (m_btResult == null)
            {
                m_sErrMsg = m_cWTSE.m_sError;
                QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.SetErrorString(m_sErrMsg);
            }
            else
            {
                Fenmero.Structs.ProtoFld pRes = new Fenmero.Structs.ProtoFld();
                Fenmero.MemOp.PackStruct pstruct = new Fenmero.MemOp.PackStruct();
                pRes = pstruct.ParseResult(m_btResult);
                if (pRes.nGridRows > 0)
                    m_grid = pstruct.GetGridDesc(pRes, m_btResult);
            }
            if (m_cWTSE.m_bTerminate)
                DisConnect(QUARARIX.Global.GetSessionIndex());
            return m_btResult != null;
        }
        public bool LoadForm(string sForm, string sArgs, int dwFlags)
        {
            Fenmero.Structs.ProtoFld pProto = new Fenmero.Structs.ProtoFld();
            Fenmero.Structs.LoadDesc pLoad = new Fenmero.Structs.LoadDesc();
            pProto.nOpCode = (int)ProtoFld.enumProto.PROTO_LOAD;
            pProto.nUnionVar = 80;
            pLoad.szProgram = sForm.ToCharArray();
            pLoad.szArg = sArgs.ToCharArray();
            pLoad.dwFlags = dwFlags;
            Fenmero.MemOp.PackStruct pstruct = new Fenmero.MemOp.PackStruct();
            m_btResult = m_cWTSE.Connect(pstruct.MakeLoadPacket(pProto, pLoad));
            if (m_btResult == null)
            {
                m_sErrMsg = m_cWTSE.m_sError;
                QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.SetErrorString(m_sErrMsg);
                return (false);
            }
            pProto = pstruct.ParseResult(m_btResult);
            // Any nonzero opcode in the reply counts as a failed load.
            if (pProto.nOpCode != 0)
            {
                m_sErrMsg = String.Format("Kunde ej starta {0}", sForm);
                QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.SetErrorString(m_sErrMsg);
                return (false);
            }
            if (pProto.nFonts > 0)
                m_fonts = pstruct.GetFonts(pProto, m_btResult);

            if (pProto.nColors > 0)
                m_colors = pstruct.GetColors(pProto, m_btResult);

            if (pProto.nControls > 0)
            {
                m_controls = pstruct.GetControls(pProto, m_btResult);
                // The dialog id is taken only when the form has controls, so a form without them
                // leaves the previous id in place.
                m_dwDlgID = pProto.dwDlgID;
            }
            if (pProto.nGridRows > 0)
                m_grid = pstruct.GetGridDesc(pProto, m_btResult);

            m_window = pstruct.GetWindow(pProto, m_btResult);
            // Flag value 0 resets list paging for the dialog; with any other flags the stored page
            // survives.
            if (dwFlags == 0)
                QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.SetListControlPage(m_dwDlgID, 0, 0);
            return true;
        }
        public bool UnloadForm(uint dwMHP)
        {
            Fenmero.Structs.ProtoFld pProto = new Fenmero.Structs.ProtoFld();
            pProto.dwDlgID = dwMHP;
            pProto.nOpCode = (int)ProtoFld.enumProto.PROTO_UNLOAD;
            pProto.nUnionVar = 80;
            Fenmero.MemOp.PackStruct pstruct = new Fenmero.MemOp.PackStruct();
            // Only the ProtoFld header is sent. The reply is stored but not checked, so the result
            // is always true.
            m_btResult = m_cWTSE.Connect(pProto.ToByte());

            return true;
        }

        enum enumStatus : int
        {
            CONNECT_OK = 0x0,
            CONNECT_MAYBE_REBOOT = 0x01,
            /// <summary>
            /// Takes the implicit value 2.
            /// </summary>
            CONNECT_FILL
        }
    }
}
