/*
 * Carries one client's request-reply traffic to the session port over TCP and serves the callbacks
 * the server makes in the middle of an exchange. Connect frames each outgoing packet with
 * AddHeader and reads the framed reply with ReceiveBuffered. While a reply carries flag 0x20,
 * Connect hands it to ParseBlockCall, and that method's answer becomes the next packet sent on the
 * same socket. The callbacks read or change state in the current web request and session: request
 * parameters, phone width, frames, timers, message boxes and files under the web root. WTSSConnect
 * is a short-lived helper that asks a selector port for a session port or a service notice.
 */
using System;

namespace Fenmero.Connect
{
    class WTSEConnect
    {
        /// <summary>
        /// Session port set by SetPort; every exchange connects here.
        /// </summary>
        private int m_nPort = -1;
        private string m_sServer = "localhost";
        /// <summary>
        /// Selector service port, used only to fetch a service notice after a refused connection.
        /// </summary>
        private int m_nServicePort = -1;

        public string m_sError;

        public WTSEConnect()
        {
        }

        /// <summary>
        /// Each frame starts with 8 bytes: a flag byte followed by seven ASCII decimal digits
        /// giving the payload length.
        /// </summary>
        const int HEADER_SIZE = (8);
        #region variables
        /// <summary>
        /// Set by MsgBox so that the next Connect reuses m_client instead of opening a new socket;
        /// Connect clears it when it does reuse the socket.
        /// </summary>
        private bool m_bKeepOpen;
        /// <summary>
        /// Set by a shutdown callback. Connect then abandons the web session, and Connect.Event
        /// sends a disconnect.
        /// </summary>
        public bool m_bTerminate;
        /// <summary>
        /// Serializes Connect calls on this instance; a second caller polls every 250 ms until the
        /// flag clears.
        /// </summary>
        private bool m_bBusy;
        private System.Net.Sockets.TcpClient m_client;
        /// <summary>
        /// Time of the last successful exchange, compared in the socket error handler to decide
        /// whether to report an automatic logout.
        /// </summary>
        private FENMEROTime m_wtstime = new FENMEROTime(0);
        #endregion
        public void SetPort(int nPort, int nServicePort)
        {
            m_nPort = nPort;
            m_nServicePort = nServicePort;
        }
        public void SetINetAddr(string sServer)
        {
            m_sServer = sServer;
        }
        /// <summary>
        /// Runs the crypt over btSend with mode 0 (RemoveHeader uses mode 1) and prefixes the
        /// length header. For 123 bytes the text is 00000123, and its first digit is replaced by
        /// flag 0x02, giving 0x02 followed by 0000123. The length must therefore fit in seven
        /// digits.
        /// </summary>
        private byte[] AddHeader(byte[] btSend)
        {
            Fenmero.Crypt.Crypt crypt = new Fenmero.Crypt.Crypt("CRYPT_KEY_PLACEHOLDER".ToCharArray());
            crypt.DoCrypt(btSend, btSend.Length, 0);
            byte[] out_data = new byte[btSend.Length + HEADER_SIZE];
            byte[] byteHeader;
            string sOut = btSend.Length.ToString();
            sOut = sOut.PadLeft(HEADER_SIZE, '0');
            byteHeader = Fenmero.MemOp.CvtAnsiToString.Cvt(sOut.ToCharArray());
            // Bit 0x02 in the flag byte tells the receiver that the payload is encrypted;
            // RemoveHeader tests the same bit.
            byteHeader[0] = 0x02;
            Fenmero.MemOp.PackStruct.MemCopy(byteHeader, 0, out_data, 0, byteHeader.Length);
            Fenmero.MemOp.PackStruct.MemCopy(btSend, 0, out_data, HEADER_SIZE, btSend.Length);
            return out_data;
        }

        /// <summary>
        /// Returns an array as long as the whole frame. The payload fills the first nRecv - 8 bytes
        /// and the last 8 stay zero. When bit 0x02 is set, decryption runs over the full array.
        /// </summary>
        private byte[] RemoveHeader(byte[] btRecv, int nRecv)
        {
            byte[] out_data = new byte[nRecv];
            bool bCrypt = (btRecv[0] & 0x02) == 0x02;
            Fenmero.MemOp.PackStruct.MemCopy(btRecv, HEADER_SIZE, out_data, 0, nRecv - HEADER_SIZE);
            if (bCrypt)
            {
                Fenmero.Crypt.Crypt crypt = new Fenmero.Crypt.Crypt("CRYPT_KEY_PLACEHOLDER".ToCharArray());
                crypt.DoCrypt(out_data, out_data.Length, 1);
            }
            return out_data;
        }
        /// <summary>
        /// Maps the stage counter from Connect to a message and appends sMess: 1 is connect (which
        /// also restarts the session), 2 is send, 3 is receive and 99 is a service notice. Any
        /// other value leaves only sMess.
        /// </summary>
        private void MakeErr(int nErr, string sMess, string server, int nPort)
        {
            m_sError = "";
            if (nErr == 1)
            {
                m_sError = String.Format("Kunde inte ansluta till '{0}:{1}'.", server, nPort);
                QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.ReStart();
            }
            if (nErr == 2)
                m_sError = String.Format("Kunde skicka data till '{0}:{1}'.", server, nPort);

            if (nErr == 3)
                m_sError = String.Format("Kunde ej läsa data från '{0}:{1}'.", server, nPort);
            if (nErr == 99)
                m_sError = String.Format("Servicemeddelande från '{0}:{1}'.<BR>", server, nPort);

            m_sError += sMess;
        }

        /// <summary>
        /// Reads one whole frame. The first read parses the seven digits after the flag byte into
        /// the payload length, and the loop then runs until that length plus 8 bytes have arrived;
        /// for a header of 0x02 0000123 it stops at 131 bytes. The buffer starts at 5000 bytes and
        /// grows by 3000 whenever it fills. A read of 0 bytes throws EndOfStreamException, which
        /// the general handler in Connect reports.
        /// </summary>
        private byte[] ReceiveBuffered(System.Net.Sockets.NetworkStream stream)
        {
            int bufferSize = 5000;
            int nRead = 0;
            int nTotalRead = 0;
            // This large start value keeps the loop running until the first read supplies the real
            // length.
            int nSizeString = 99999;
            bool bFirst = true;
            String sSize;
            byte[] bufferOut = new byte[bufferSize];
            while (nSizeString + HEADER_SIZE > nTotalRead && bufferSize > 0)
            {
                nRead = stream.Read(bufferOut, nTotalRead, bufferSize);
                if (nRead == 0)
                    throw new System.IO.EndOfStreamException();
                nTotalRead += nRead;
                bufferSize -= nRead;
                if (bFirst)
                {
                    byte[] byteSize = new byte[8 + 17];
                    Fenmero.MemOp.PackStruct.MemCopy(bufferOut, 1, byteSize, 0, HEADER_SIZE - 1);
                    // Any byte that is not an ASCII digit is zeroed, including the unused tail of
                    // the 25-byte array, before the text is converted.
                    for (int i = 0; i < byteSize.Length; i++)
                        if (byteSize[i] < 48 || byteSize[i] > 57)
                            byteSize[i] = 0;
                    sSize = Fenmero.MemOp.CvtAnsiToString.Cvt(byteSize);
                    nSizeString = Convert.ToInt32(sSize);
                    bFirst = false;
                }
                if (bufferSize == 0)
                {
                    byte[] bufferTemp = new byte[nTotalRead + 3000];
                    Fenmero.MemOp.PackStruct.MemCopy(bufferOut, 0, bufferTemp, 0, nTotalRead);
                    bufferOut = bufferTemp;
                    bufferSize = 3000;
                }
            }
            Array.Resize(ref bufferOut, nTotalRead);
            return bufferOut;
        }

        private void MemCopy(byte[] src, int nOffsetSrc, byte[] dest, int nOffsetDest, int nLen)
        {
            for (int i = 0; i < nLen; i++)
                src[nOffsetSrc + i] = dest[nOffsetDest + i];
        }

        /// <summary>
        /// Reads a 260-byte name field that starts nOff bytes after the 80-byte header.
        /// </summary>
        private string ExtractTargetName(Fenmero.Structs.ProtoFld pRes, byte[] btResult, int nOff)
        {
            byte[] byteTarget = new byte[260];
            Fenmero.MemOp.PackStruct.MemCopy(btResult, 80 + nOff, byteTarget, 0, 260);
            return Fenmero.MemOp.CvtAnsiToString.Cvt(byteTarget);
        }

        // True when sPath, after resolving "..", lies inside the folder sDir.
        private bool InFolder(string sDir, string sPath)
        {
            // A trailing separator is added so that a sibling such as C:\web2 does not pass as
            // inside C:\web; the comparison ignores case.
            string sRoot = System.IO.Path.GetFullPath(sDir.Replace('\\', '/')).TrimEnd('/', '\\') + System.IO.Path.DirectorySeparatorChar;
            return System.IO.Path.GetFullPath(sPath.Replace('\\', '/')).StartsWith(sRoot, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates the directory part of sComplete, taken before the last backslash. A path without
        /// any backslash, including an empty one, returns false and creates nothing; an IOException
        /// is logged and also gives false.
        /// </summary>
        private bool DirCreate(string sComplete)
        {
            string sDir;
            int nIndex = sComplete.LastIndexOf("\\");
            if (nIndex < 0)
                return false;
            sDir = sComplete.Substring(0, nIndex);

            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(sDir);
            bool bRet = true;
            try
            {
                if (!di.Exists)
                    di.Create();
            }
            catch (System.IO.IOException e)
            {
                QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_log.LogString(e.Message);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Writes data the server pushes into a file under the web root. The block holds the
        /// 80-byte header, 8 further bytes, the 260-byte target name at offset 88, and then the
        /// data at 348 = 88 + 260. nExecItems gives the byte count and nFonts the mode: 0 creates
        /// or truncates, any other value appends. The reply is a 340-byte buffer holding the
        /// header, with the result code in nCtrlCurr, followed by the target name only on success.
        /// </summary>
        private byte[] PutFile(Fenmero.Structs.ProtoFld pRes, byte[] btResult)
        {
            byte[] btRet = new byte[80 + 260];
            string sWWW = System.Web.HttpContext.Current.Server.MapPath(null);
            string sTarget, sComplete = "";
            Fenmero.Structs.ProtoFld pParse = new Fenmero.Structs.ProtoFld();
            sTarget = ExtractTargetName(pRes, btResult, 8);

            if (sTarget.Length <= 0)
            {
                pParse.nCtrlCurr = (short)Fenmero.Structs.ProtoFld.enumGetFileErrCode.GET_FILE_NOSOURCE;
            }
            else
            {
                int nRead = pRes.nExecItems;
                int nOfs = pRes.nOffsetFonts;
                int nExeType = pRes.nFonts;

                sComplete = sWWW + "\\" + sTarget;
                sComplete.Trim();
                // A target that resolves outside the web root becomes an empty path, which
                // DirCreate rejects, so the result stays GET_FILE_OPENDEST_ERR.
                if (!InFolder(sWWW, sComplete))
                    sComplete = "";
                // Preset so that a failed DirCreate reports this code.
                pParse.nCtrlCurr = (short)Fenmero.Structs.ProtoFld.enumGetFileErrCode.GET_FILE_OPENDEST_ERR;
                if (DirCreate(sComplete))
                {
                    System.IO.FileStream fs = null;
                    try
                    {
                        if (nExeType == 0)
                            fs = System.IO.File.Create(sComplete);
                        else
                        {
                            fs = System.IO.File.OpenWrite(sComplete);
                            fs.Seek(0, System.IO.SeekOrigin.End);
                        }
                        fs.Write(btResult, 348, nRead);
                        fs.Close();
                        pParse.nCtrlCurr = (short)Fenmero.Structs.ProtoFld.enumGetFileErrCode.GET_FILE_NO_ERR;
                    }
                    catch (System.UnauthorizedAccessException e)
                    {
                        QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_log.LogString(e.Message);
                        pParse.nCtrlCurr = (short)Fenmero.Structs.ProtoFld.enumGetFileErrCode.GET_FILE_UNAUTH_ERR;
                    }
                    catch (ArgumentException e)
                    {
                        QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_log.LogString(e.Message);
                        pParse.nCtrlCurr = (short)Fenmero.Structs.ProtoFld.enumGetFileErrCode.GET_FILE_ARG_ERR;
                    }
                    catch (System.IO.IOException e)
                    {
                        QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_log.LogString(e.Message);
                        pParse.nCtrlCurr = (short)Fenmero.Structs.ProtoFld.enumGetFileErrCode.GET_FILE_IO_ERR;
                    }
                    finally
                    {
                        if (fs != null)
                            fs.Close();
                    }
                }
            }
            byte[] byteOut = pParse.ToByte();
            if (pParse.nCtrlCurr != (short)Fenmero.Structs.ProtoFld.enumGetFileErrCode.GET_FILE_NO_ERR)
                sTarget = "";
            byte[] byteTarget = new byte[sTarget.Length + 1];
            Fenmero.MemOp.PackStruct.MemCopy(Fenmero.MemOp.CvtAnsiToString.Cvt(sTarget.ToCharArray()), 0, byteTarget, 0, sTarget.Length);
            Fenmero.MemOp.PackStruct.MemCopy(byteOut, 0, btRet, 0, 80);
            Fenmero.MemOp.PackStruct.MemCopy(byteTarget, 0, btRet, 80, byteTarget.Length);
            // The path is handed to the session's AddTempFile on every path through the method,
            // including when it is empty.
            QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_gen.AddTempFile(sComplete);
            return btRet;
        }

        /// <summary>
        /// Sends a file under the web root back to the server. The name is the 260-byte field at
        /// offset 80; both the name and the web root are lowercased so that the containment test
        /// matches. The reply is the 80-byte header with nExecItems set to the file length, then 8
        /// zero bytes, then the file contents, so a 12000-byte file gives 12088 bytes. On failure
        /// only 88 bytes go back.
        /// </summary>
        private byte[] GetFile(Fenmero.Structs.ProtoFld pRes, byte[] btResult)
        {
            string sWWW = System.Web.HttpContext.Current.Server.MapPath(null).ToLower();
            string sComplete = "", sTarget = "";
            byte[] retByte = null;
            Fenmero.Structs.ProtoFld pParse = new Fenmero.Structs.ProtoFld();
            sTarget = ExtractTargetName(pRes, btResult, 0).ToLower();
            int nOffset;
            if (sTarget.Length <= 0)
            {
                pParse.nCtrlCurr = (short)Fenmero.Structs.ProtoFld.enumGetFileErrCode.GET_FILE_NOSOURCE;
            }
            else
            {
                nOffset = 0;
                // A name that already contains the web root is taken as a full path; otherwise it
                // is joined to the root.
                if (sTarget.IndexOf(sWWW) == -1)
                    sComplete = sWWW + "\\" + sTarget;
                else
                    sComplete = sTarget;
                sComplete.Trim();
                pParse.nCtrlCurr = (short)Fenmero.Structs.ProtoFld.enumGetFileErrCode.GET_FILE_OPENSOURCE_ERR;
                System.IO.FileStream fs = null;
                try
                {
                    // A path outside the root becomes empty, and OpenRead then throws
                    // ArgumentException, which is reported as GET_FILE_ARG_ERR.
                    if (!InFolder(sWWW, sComplete))
                        sComplete = "";
                    fs = System.IO.File.OpenRead(sComplete);
                    nOffset = 5000;
                    byte[] buffer = new byte[nOffset];
                    retByte = new byte[fs.Length];
                    long rd = 0;
                    pParse.nExecItems = (int)fs.Length;
                    // Copies in chunks of at most 5000 bytes, so a 12000-byte file is read as
                    // 5000, 5000 and 2000.
                    while (rd < fs.Length)
                    {
                        if (nOffset >= (fs.Length - rd))
                            nOffset = (int)(fs.Length - rd);
                        fs.Read(buffer, 0, nOffset);
                        Fenmero.MemOp.PackStruct.MemCopy(buffer, 0, retByte, rd, nOffset);
                        rd += nOffset;
                    }
                    fs.Close();
                    pParse.nCtrlCurr = (short)Fenmero.Structs.ProtoFld.enumGetFileErrCode.GET_FILE_NO_ERR;
                }
                catch (System.UnauthorizedAccessException e)
                {
                    QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_log.LogString(e.Message);
                    pParse.nCtrlCurr = (short)Fenmero.Structs.ProtoFld.enumGetFileErrCode.GET_FILE_UNAUTH_ERR;
                }
                catch (ArgumentException e)
                {
                    QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_log.LogString(e.Message);
                    pParse.nCtrlCurr = (short)Fenmero.Structs.ProtoFld.enumGetFileErrCode.GET_FILE_ARG_ERR;
                }
                catch (System.IO.IOException e)
                {
                    QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_log.LogString(e.Message);
                    pParse.nCtrlCurr = (short)Fenmero.Structs.ProtoFld.enumGetFileErrCode.GET_FILE_IO_ERR;
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                }
            }
            byte[] byteOut = pParse.ToByte();
            byte[] btRet = new byte[80 + 8 + pParse.nExecItems];
            Fenmero.MemOp.PackStruct.MemCopy(byteOut, 0, btRet, 0, 80);
            if (retByte != null)
                Fenmero.MemOp.PackStruct.MemCopy(retByte, 0, btRet, 80 + 8, retByte.LongLength);
            QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_gen.AddTempFile(sComplete);
            return btRet;
        }

        /// <summary>
        /// Reads the 250-byte parameter name that follows the 80-byte header.
        /// </summary>
        private string ExtractParam(byte[] btResult)
        {
            byte[] nameByte = new byte[250];
            Fenmero.MemOp.PackStruct.MemCopy(btResult, 80, nameByte, 0, 250);
            return Fenmero.MemOp.CvtAnsiToString.Cvt(nameByte);
        }

        /// <summary>
        /// Answers a server request for a named value. The name is checked case-insensitively, but
        /// the request lookup uses it as sent. SIZE always takes the session's size string, and any
        /// other name with a request value uses that value. Without a request value, VER gives the
        /// assembly version, DLG on a small device gives asppda.d, CURWIDTH gives the phone width,
        /// and any other name gets a GETCON_NO_PARAM reply of 81 bytes. A found value is sent as
        /// the 80-byte header plus the ANSI text and a terminating zero.
        /// </summary>
        private byte[] GetParam(Fenmero.Structs.ProtoFld pRes, byte[] btResult)
        {
            byte[] btRet;
            Fenmero.Structs.ProtoFld pParse = new Fenmero.Structs.ProtoFld();
            string sParam, retString;
            sParam = ExtractParam(btResult);
            retString = System.Web.HttpContext.Current.Request.Params[sParam];
            if (sParam.ToUpper() == "SIZE")
            {
                retString = QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.m_sSize;
                byte[] hdrByte = pParse.ToByte();
                btRet = new byte[80 + retString.Length + 1];
            }
            else if (retString != null)
            {
                // For DLG, a value of new or a leading "new," is dropped, so new,order.d becomes
                // order.d and the reply is 80 + 7 + 1 = 88 bytes. An empty result falls back to
                // the default dialog for the device size.
                if (sParam.ToUpper() == "DLG")
                {
                    if (retString == "new")
                        retString = "";
                    int i = retString.IndexOf(',');
                    int j = i;
                    if (i != (-1) && retString.Substring(0, j) == "new")
                        retString = retString.Substring(j + 1);
                    if (retString == "")
                    {
                        if (QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.m_bSmallDevice)
                            retString = "asppda.d";
                        else
                            retString = "aspmain.d";
                    }
                }
                byte[] hdrByte = pParse.ToByte();
                btRet = new byte[80 + retString.Length + 1];
            }
            else if (sParam.ToUpper() == "VER")
            {
                retString = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                byte[] hdrByte = pParse.ToByte();
                btRet = new byte[80 + retString.Length + 1];
            }
            else if (sParam.ToUpper() == "DLG" && QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.m_bSmallDevice)
            {
                retString = "asppda.d";
                byte[] hdrByte = pParse.ToByte();
                btRet = new byte[80 + retString.Length + 1];
            }
            else if (sParam.ToUpper() == "CURWIDTH")
            {
                retString = QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.m_nPhoneWidth.ToString();
                byte[] hdrByte = pParse.ToByte();
                btRet = new byte[80 + retString.Length + 1];
            }
            else
            {
                pParse.nOpCode = (int)Fenmero.Structs.ProtoFld.enumGetControl.GETCON_NO_PARAM;
                byte[] hdrByte = pParse.ToByte();
                btRet = new byte[80 + 1];
                Fenmero.MemOp.PackStruct.MemCopy(hdrByte, 0, btRet, 0, 80);
            }
            if (retString != null)
            {
                byte[] hdrByte = pParse.ToByte();
                byte[] nameByte = new byte[retString.Length + 1];
                Fenmero.MemOp.PackStruct.MemCopy(Fenmero.MemOp.CvtAnsiToString.Cvt(retString.ToCharArray()), 0, nameByte, 0, retString.Length);
                Fenmero.MemOp.PackStruct.MemCopy(hdrByte, 0, btRet, 0, 80);
                Fenmero.MemOp.PackStruct.MemCopy(nameByte, 0, btRet, 80, nameByte.Length);
            }
            return btRet;
        }

        /// <summary>
        /// Stores a value the server pushes into the session and acknowledges with nCtrlCurr = 0.
        /// The number is parsed from the parameter text read out of the block; if that text is not
        /// an integer, the current phone width is used instead. nCtrlCurr picks the target: phone
        /// width, unless the session forbids changing it, or font size. Other codes change nothing.
        /// </summary>
        private byte[] SetParam(Fenmero.Structs.ProtoFld pRes, byte[] btResult)
        {
            Fenmero.Structs.ProtoFld pParse = new Fenmero.Structs.ProtoFld();
            string sParam, valString;
            sParam = ExtractParam(btResult);
            valString = System.Web.HttpContext.Current.Request.Params[sParam];
            int nSessionIndex = QUARARIX.Global.GetSessionIndex();
            int nWidth = 0;
            if (!int.TryParse(sParam, out nWidth))
                nWidth = QUARARIX.Global.m_cCommon[nSessionIndex].m_session.m_nPhoneWidth;

            switch (pRes.nCtrlCurr)
            {
                case (int)Fenmero.Structs.ProtoFld.enumSetControl.SETCON_PHONEWIDTH:
                    if (!QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.m_bDontChangePhoneWidth)
                        QUARARIX.Global.m_cCommon[nSessionIndex].m_session.m_nPhoneWidth = nWidth;
                    break;
                case (int)Fenmero.Structs.ProtoFld.enumSetControl.SETCON_FONTSIZE:
                    QUARARIX.Global.m_cCommon[nSessionIndex].m_session.m_nPhoneFontSize = nWidth;
                    break;
            }

            pParse.nCtrlCurr = 0;
            byte[] btRet = pParse.ToByte();
            return btRet;

        }

        /// <summary>
        /// Sends a bare header with the reply code in nCtrlCurr. After a message box, this goes out
        /// on the socket that MsgBox kept open.
        /// </summary>
        public byte[] ContinueEvent(uint dlgID, int nReplyCode)
        {
            Fenmero.Structs.ProtoFld pRes = new Fenmero.Structs.ProtoFld();
            pRes.nCtrlCurr = (short)nReplyCode;
            byte[] btSend = pRes.ToByte();
            return Connect(btSend);
        }

        /// <summary>
        /// Stores a server message box in the session instead of answering it now. The copy starts
        /// at nUnionVar and is sized btResult.Length - 80. Setting m_bKeepOpen makes Connect end
        /// its loop without sending this result, which leaves the socket open for the later
        /// ContinueEvent.
        /// </summary>
        private byte[] MsgBox(Fenmero.Structs.ProtoFld pRes, byte[] btResult)
        {
            byte[] btRet;
            // Injektera inte in MsgBox, spara de till sist
            // Ta i stället ut och spara ned samt sätt sessionsvariabel
            btRet = new byte[btResult.Length - 80];
            Fenmero.MemOp.PackStruct.MemCopy(btResult, pRes.nUnionVar, btRet, 0, btResult.Length - 80);
            int nSessionIndex = QUARARIX.Global.GetSessionIndex();
            QUARARIX.Global.m_cCommon[nSessionIndex].m_session.m_msg = new Fenmero.Structs.MsgBoxDesc();
            QUARARIX.Global.m_cCommon[nSessionIndex].m_session.m_msg.FromByte(btRet);
            QUARARIX.Global.m_cCommon[nSessionIndex].m_session.m_bDoMsgBox = true;
            m_bKeepOpen = true;
            return btRet;
        }

        /// <summary>
        /// Records a frame setting in the session, with nFrame taken from nCtrlCurr and nSize from
        /// nCtrlNext, and acknowledges with nCtrlCurr = 0.
        /// </summary>
        private byte[] SetFrame(Fenmero.Structs.ProtoFld pRes, byte[] btResult)
        {
            Fenmero.Structs.SetFramesDesc pSetFrames = new Fenmero.Structs.SetFramesDesc();
            pSetFrames.FromByte(btResult);
            pSetFrames.nFrame = pRes.nCtrlCurr;
            pSetFrames.nSize = pRes.nCtrlNext;
            QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.AddFrame(pSetFrames);
            Fenmero.Structs.ProtoFld pParse = new Fenmero.Structs.ProtoFld();
            pParse.nCtrlCurr = 0;
            byte[] byteOut = pParse.ToByte();

            return byteOut;
        }
        /// <summary>
        /// Works like SetFrame, but passes the entry to AddFrameCmd and leaves nSize as parsed.
        /// </summary>
        private byte[] SetFrameCmd(Fenmero.Structs.ProtoFld pRes, byte[] btResult)
        {
            Fenmero.Structs.SetFramesDesc pSetFrames = new Fenmero.Structs.SetFramesDesc();
            pSetFrames.FromByte(btResult);
            pSetFrames.nFrame = pRes.nCtrlCurr;
            QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.AddFrameCmd(pSetFrames);

            Fenmero.Structs.ProtoFld pParse = new Fenmero.Structs.ProtoFld();
            pParse.nCtrlCurr = 0;
            byte[] byteOut = pParse.ToByte();

            return byteOut;
        }

        /// <summary>
        /// Sets the session timer to nExecItems, or to -1 when bSetOrKill is false, and
        /// acknowledges with nCtrlCurr = 0.
        /// </summary>
        private byte[] SetTimerVal(Fenmero.Structs.ProtoFld pRes, byte[] btResult, bool bSetOrKill)
        {
            if (bSetOrKill)
                QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.SetTimerVal(pRes.nExecItems);
            else
                QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.SetTimerVal(-1);

            Fenmero.Structs.ProtoFld pParse = new Fenmero.Structs.ProtoFld();
            pParse.nCtrlCurr = 0;
            byte[] byteOut = pParse.ToByte();

            return byteOut;
        }

        /// <summary>
        /// Dispatches one server callback by its opcode and returns the packet to send back.
        /// SERVER_INF is turned into an exception whose text joins nCtrlCurr, nCtrlNext and
        /// nCtrlPrev with slashes; the general handler in Connect catches it and returns null. An
        /// unknown opcode is logged and yields null.
        /// </summary>
        private byte[] ParseBlockCall(byte[] btResult)
        {
            Fenmero.Structs.ProtoFld pRes = new Fenmero.Structs.ProtoFld();
            pRes.FromByte(btResult);

            QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_log.LogString(String.Format("** ParseBlockCall * {0}", (pRes.nOpCode).ToString()));

            if (pRes.nOpCode == (int)Fenmero.Structs.ProtoFld.enumControl.SERVER_INF)
            {
                m_sError = String.Format("{0}/{1}/{2}", pRes.nCtrlCurr,
                    pRes.nCtrlNext, pRes.nCtrlPrev);
                QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.SetErrorString(m_sError);
                System.Exception outEx = new System.Exception(m_sError);
                throw (outEx);
            }
            switch (pRes.nOpCode)
            {
                case (int)Fenmero.Structs.ProtoFld.enumControl.MSGBOX_CTRL:
                    return MsgBox(pRes, btResult);
                case (int)Fenmero.Structs.ProtoFld.enumControl.GETPARAM_CTRL:
                    return GetParam(pRes, btResult);
                case (int)Fenmero.Structs.ProtoFld.enumControl.SETPARAM_CTRL:
                    return SetParam(pRes, btResult);
                case (int)Fenmero.Structs.ProtoFld.enumControl.SETFRAMES_CTRL_SET:
                    return SetFrame(pRes, btResult);
                case (int)Fenmero.Structs.ProtoFld.enumControl.SETFRAMES_CTRL_CLR:
                    return SetFrameCmd(pRes, btResult);
                case (int)Fenmero.Structs.ProtoFld.enumControl.SET_TIMER:
                    return SetTimerVal(pRes, btResult, true);
                case (int)Fenmero.Structs.ProtoFld.enumControl.CLR_TIMER:
                    return SetTimerVal(pRes, btResult, false);
                case (int)Fenmero.Structs.ProtoFld.enumControl.GETFILE_CTRL:
                    return GetFile(pRes, btResult);
                // A shutdown is answered like a parameter request and marks both the connection
                // for closing and the web session for ending.
                case (int)Fenmero.Structs.ProtoFld.enumControl.SHUT_DOWN_CTRL:
                    m_bKeepOpen = false;
                    m_bTerminate = true;
                    return GetParam(pRes, btResult);
                case (int)Fenmero.Structs.ProtoFld.enumControl.PUTFILE_CTRL:
                    return PutFile(pRes, btResult);
            }
            QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_log.LogString("Okänt ParseBlockCall!");
            return null;
        }

        private byte[] HandleBlockCall(byte[] btRecv)
        {
            return ParseBlockCall(btRecv);
        }

        private void ThreadSleep()
        {
            System.Threading.Thread.Sleep(250);
        }

        /// <summary>
        /// Performs one request plus everything the server asks in between. It returns the final
        /// reply with its header stripped, or null with m_sError set. nErrState records the stage
        /// reached: 1 while connecting, 2 while sending, 3 while receiving and 0 after success.
        /// </summary>
        public byte[] Connect(byte[] btSend)
        {
            int nErrState = 0x01;
            byte[] btRet = null;
            byte[] btSendHeader;
            int nTotalRead = 0;
            try
            {
                while (m_bBusy) ThreadSleep();
                // Taken after the polling wait above and cleared near the end of the method,
                // whatever the outcome.
                m_bBusy = true;
                // A socket left open by MsgBox is reused once; otherwise each call opens a new
                // connection.
                if (!m_bKeepOpen)
                {
                    m_client = new System.Net.Sockets.TcpClient(m_sServer, m_nPort);
                }
                else
                    m_bKeepOpen = false;
                nErrState++;
                bool bGoOn = true;
                do
                {
                    btSendHeader = AddHeader(btSend);
                    System.Net.Sockets.NetworkStream stream = m_client.GetStream();
                    // Send the message to the connected TcpServer.
                    stream.Write(btSendHeader, 0, btSendHeader.Length);

                    nErrState++;

                    btRet = ReceiveBuffered(stream);
                    nTotalRead = btRet.Length;
                    if (nTotalRead > HEADER_SIZE)
                    {
                        // Flag 0x20 marks a callback from the server, and its answer is sent on
                        // the same socket in the next pass.
                        if ((btRet[0] & 0x20) == 0x20)
                        {
                            btSend = HandleBlockCall(RemoveHeader(btRet, nTotalRead));
                            // A message box ends the loop without sending its result, and the
                            // callback frame becomes the returned reply.
                            if (m_bKeepOpen)
                                bGoOn = false;
                        }
                        else
                            bGoOn = false;
                    }
                    else
                        bGoOn = false;
                } while (bGoOn);
                nErrState = 0x00;
                m_wtstime.SetTime();
                // The socket is closed only when no handler asked to keep it open.
                if (!m_bKeepOpen)
                    m_client.Close();
            }
            catch (System.Net.Sockets.SocketException e)
            {
                int nSessionIndex = QUARARIX.Global.GetSessionIndex();
                if (nSessionIndex != (-1))
                    QUARARIX.Global.m_cCommon[nSessionIndex].m_log.ErrorString(String.Format("{0} (Socketfel:{1})", e.Message, e.ErrorCode));

                // When m_wtstime.Diff() reports 20 or more since the last success, the error is
                // treated as an automatic logout.
                if (m_wtstime.Diff() >= 20)
                    MakeErr(nErrState, "Du är automatiskt utloggad.", m_sServer, m_nPort);
                else
                {
                    System.String suggestedServerInfo = null;
                    // On connection refused, the service port is asked for a notice, which
                    // replaces the socket message when one comes back.
                    if (e.ErrorCode == 10061) // "No connection could be made" 
                    {
                        WTSSConnect sconnect = new WTSSConnect();
                        suggestedServerInfo = sconnect.Connect6(m_sServer, m_nServicePort);
                    }
                    if (suggestedServerInfo != null)
                        MakeErr(99, suggestedServerInfo, m_sServer, m_nPort);
                    else
                        MakeErr(nErrState, String.Format("{0} (Socketfel:{1})", e.Message, e.ErrorCode), m_sServer, m_nPort);
                }
            }
            catch (System.Exception e)
            {
                // Other exceptions, including SERVER_INF and a stream that ends early, use code -1
                // so that only their message is kept.
                MakeErr(-1, e.Message, m_sServer, m_nPort);
            }
            if (nErrState != 0x00 && m_client != null)
                m_client.Close();
            m_bBusy = false;
            // A shutdown callback seen in this call or an earlier one ends the ASP.NET session.
            if (m_bTerminate)
                System.Web.HttpContext.Current.Session.Abandon();
            if (nErrState == 0x00 && btRet != null)
                return RemoveHeader(btRet, nTotalRead);
            else
                return null;
        }
    }
    /// <summary>
    /// Opens a short-lived TCP connection for each exchange with the selector port: Connect obtains
    /// a session port number and Connect6 a service notice. Errors are stored in m_sError and also
    /// in the session's error string.
    /// </summary>
    class WTSSConnect
    {
        const int HEADER_SIZE = (8);
        public string m_sError;
        /// <summary>
        /// Uses the same stage codes as WTSEConnect.MakeErr, but stage 1 asks the user to check
        /// that the service is running and that the address and port are right, and the message is
        /// also set as the session error.
        /// </summary>
        private void MakeErr(int nErr, string sMess, string server, int nPort)
        {
            m_sError = "";
            if (nErr == 1)
                m_sError = String.Format("Kontrollera att FENMERO-tjänsten är startad och att inställd IP-adress ({0}) och port ({1}) är korrekt inställda.", server, nPort);
            if (nErr == 2)
                m_sError = String.Format("Kunde skicka data till '{0}:{1}'.", server, nPort);
            if (nErr == 3)
                m_sError = String.Format("Kunde läsas data från '{0}:{1}'.", server, nPort);
            if (nErr == 99)
                m_sError = String.Format("Servicemeddelande från '{0}:{1}'.<BR>", server, nPort);

            m_sError += sMess;
            QUARARIX.Global.m_cCommon[QUARARIX.Global.GetSessionIndex()].m_session.SetErrorString(m_sError);
        }
        /// <summary>
        /// As in WTSEConnect, the result has the full received length with the header bytes dropped
        /// from the front; no decryption happens here.
        /// </summary>
        private byte[] RemoveHeader(byte[] btRecv, int nRecv)
        {
            byte[] out_data = new byte[nRecv];
            Fenmero.MemOp.PackStruct.MemCopy(btRecv, HEADER_SIZE, out_data, 0, nRecv - HEADER_SIZE);
            return out_data;
        }

        /// <summary>
        /// First asks the selector, with the text supp, for a port. It then connects there, sends
        /// 6, and reads up to 1024 bytes whose text after the 8-byte header is the notice. It
        /// returns null if no port comes back or any step fails. Connect is called with bConnect6
        /// false so that a zero port cannot loop back into Connect6.
        /// </summary>
        public string Connect6(string server, int nPort)
        {
            int nErrState = 0x01;
            System.Net.Sockets.TcpClient client = null;

            try
            {
                byte[] btSend = new byte[10];
                string sData = "supp";
                Fenmero.MemOp.PackStruct.MemCopy(Fenmero.MemOp.CvtAnsiToString.Cvt(sData.ToCharArray()), 0, btSend, 0, sData.Length);
                int nPort2 = Connect(server, nPort, btSend, false);
                if (nPort2 <= 0)
                {
                    return null;
                }
                client = new System.Net.Sockets.TcpClient(server, nPort2);
                sData = "6";
                Fenmero.MemOp.PackStruct.MemCopy(Fenmero.MemOp.CvtAnsiToString.Cvt(sData.ToCharArray()), 0, btSend, 0, sData.Length);
                System.Net.Sockets.NetworkStream stream = client.GetStream();
                nErrState++;
                stream.Write(btSend, 0, btSend.Length);
                btSend = new byte[1024];
                nErrState++;
                Int32 nBytes = stream.Read(btSend, 0, btSend.Length);
                client.Close();
                string sServerInfo = Fenmero.MemOp.CvtAnsiToString.Cvt(RemoveHeader(btSend, nBytes));

                return sServerInfo;
            }
            catch (System.ArgumentNullException e)
            {
                MakeErr(nErrState, e.Message, server, nPort);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                MakeErr(nErrState, String.Format("{0} (Socketfel:{1})", e.Message, e.ErrorCode), server, nPort);
            }
            catch (System.IO.IOException e)
            {
                MakeErr(nErrState, e.Message, server, nPort);
            }
            finally
            {
                if (client != null)
                    client.Close();
            }
            return null;

        }
        /// <summary>
        /// Sends data once and reads up to 256 bytes, which are converted to text and parsed as the
        /// port number, so a reply of 5012 gives 5012. Returns -1 when connecting, sending,
        /// receiving or parsing fails.
        /// </summary>
        public int Connect(string server, int nPort, byte[] data, bool bConnect6)
        {
            int nPort2 = -1;
            int nErrState = 0x01;
            System.Net.Sockets.TcpClient client = null;
            try
            {
                int thePort = nPort;
                client = new System.Net.Sockets.TcpClient(server, thePort);
                System.Net.Sockets.NetworkStream stream = client.GetStream();
                nErrState++;
                stream.Write(data, 0, data.Length);
                data = new byte[256];
                nErrState++;
                Int32 nBytes = stream.Read(data, 0, data.Length);
                client.Close();
                nPort2 = -1;
                string sPort = Fenmero.MemOp.CvtAnsiToString.Cvt(data);
                try
                {
                    nPort2 = Convert.ToInt32(sPort);
                }
                catch (System.FormatException e)
                {
                    MakeErr(nErrState, String.Format("{0} (Fel port nummer returnerad från FENMERO)", e.Message), server, nPort);
                }
            }
            catch (System.ArgumentNullException e)
            {
                MakeErr(nErrState, e.Message, server, nPort);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                MakeErr(nErrState, String.Format("{0} (Socketfel:{1})", e.Message, e.ErrorCode), server, nPort);
            }
            catch (System.IO.IOException e)
            {
                MakeErr(nErrState, e.Message, server, nPort);
            }
            finally
            {
                if (client != null)
                    client.Close();
            }
            // A reported port of 0 makes the method, when bConnect6 is set, fetch the service
            // notice; if one arrives, it becomes the error and the result turns to -1. Otherwise 0
            // is returned as is.
            if (nPort2 == 0)
            {
                if (bConnect6)
                {
                    string sServerInfo = Connect6(server, nPort);
                    if (sServerInfo != null)
                    {
                        MakeErr(99, sServerInfo, server, nPort);
                        nPort2 = -1;
                    }
                }
            }
            return nPort2;
        }
    }
}
