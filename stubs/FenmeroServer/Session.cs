// FENMERO stand-in (not the real server): one browser session on its own port. It keeps the
// dialogs loaded in the session with their current texts and states, stores what each event
// sends and runs the dialog file's actions for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Fenmero.Structs;

namespace FenmeroServer
{
    class Session
    {
        static readonly string[] FRAMES = { "M", "L", "T", "R", "B", "P" };
        static readonly int[] STATE_TYPES = { 22594, 21058, 17488, 17218, 17221, 19522, 18258, 16947 };
        static readonly Dictionary<string, int> MSGBOX = new Dictionary<string, int> { { "ok", 0 }, { "okcancel", 1 }, { "yesno", 4 }, { "retrycancel", 5 } };
        static readonly Dictionary<int, string> REPLY = new Dictionary<int, string> { { 1, "ok" }, { 2, "cancel" }, { 4, "retry" }, { 6, "yes" }, { 7, "no" } };

        readonly string m_sDir;
        readonly Dictionary<string, Dialog> m_dialogs = new Dictionary<string, Dialog>();
        readonly object m_lock = new object();
        TcpListener m_listener;
        Dialog m_cur;
        uint m_nNextId = 1;
        // Controls changed since the last answer that carried controls.
        readonly HashSet<Ctrl> Dirty = new HashSet<Ctrl>();

        // What one event does, collected while its actions run.
        class Run
        {
            public Dialog Dlg;
            public Event Ev;
            public Stream Stream;
            public byte[] Request;
            public int TextsOfs;
            public int Focus;
            public string Script = "", Attrs = "", Reply = "", Error;
            public byte[] Load;         // the load order, as LoadDesc lays it out
            public bool Quit, Abort;
        }

        public Session(string sDir)
        {
            m_sDir = sDir;
        }

        public int Start()
        {
            m_listener = new TcpListener(IPAddress.Loopback, 0);
            m_listener.Start();
            Thread t = new Thread(Accept);
            t.IsBackground = true;
            t.Start();
            return ((IPEndPoint)m_listener.LocalEndpoint).Port;
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    Thread t = new Thread(() => Serve(client));
                    t.IsBackground = true;
                    t.Start();
                }
            }
            catch (Exception) { }       // the session ended: its listener is stopped
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    while (true)
                    {
                        byte[] req = Wire.Read(stream);
                        byte[] answer;
                        lock (m_lock)
                            answer = Handle(stream, req);
                        if (answer == null)
                            return;
                        Wire.Write(stream, answer, false);
                    }
                }
                catch (IOException) { }
                catch (Exception e) { Console.Error.WriteLine("session: " + e); }
            }
        }

        byte[] Handle(Stream stream, byte[] req)
        {
            ProtoFld p = new ProtoFld();
            p.FromByte(req);
            switch (p.nOpCode)
            {
                case (int)ProtoFld.enumProto.PROTO_LOAD:
                    LoadDesc ld = new LoadDesc();
                    ld.FromByte(req.Skip(p.nUnionVar).ToArray());
                    return LoadAnswer(ld.sProgram.Trim(), ld.sArgs);
                case (int)ProtoFld.enumProto.PROTO_EVENT:
                    return Event(stream, p, req);
                case (int)ProtoFld.enumProto.PROTO_UNLOAD:
                    foreach (Dialog d in m_dialogs.Values.Where(d => d.Id == p.dwDlgID).ToList())
                        m_dialogs.Remove(d.Name);
                    return new ProtoFld().ToByte();
                case (int)ProtoFld.enumProto.PROTO_DISCONNECT:
                    m_listener.Stop();
                    return new ProtoFld().ToByte();
                default:            // boot
                    return new ProtoFld().ToByte();
            }
        }

        byte[] LoadAnswer(string sName, string sArgs)
        {
            Dialog dlg;
            if (!m_dialogs.TryGetValue(sName, out dlg))
            {
                dlg = Dialog.Load(m_sDir, sName);
                if (dlg == null)
                    return WithText(new ProtoFld { nOpCode = 0xffff }, "no dialog " + sName);
                dlg.Id = m_nNextId++;
                m_dialogs[sName] = dlg;
            }
            m_cur = dlg;
            dlg.Args = sArgs;
            return dlg.LoadAnswer();
        }

        static byte[] Load(int nFlags, string sProgram, string sArgs, string sSpecs)
        {
            return Wire.Record(470, 0, nFlags, 4, sProgram, 264, sArgs, 392, sSpecs);
        }

        static byte[] WithText(ProtoFld p, string sText)
        {
            return p.ToByte().Concat(Wire.Ansi(sText + "\0")).ToArray();
        }

        byte[] Event(Stream stream, ProtoFld p, byte[] req)
        {
            Run run = new Run { Stream = stream, Request = req, TextsOfs = p.nOffsetTexts };
            run.Dlg = m_dialogs.Values.FirstOrDefault(d => d.Id == p.dwDlgID) ?? m_cur;
            run.Ev = new Event { uiMsg = BitConverter.ToInt32(req, ProtoFld.T_SIZE), wp = BitConverter.ToInt32(req, ProtoFld.T_SIZE + 4), lp = BitConverter.ToInt32(req, ProtoFld.T_SIZE + 8) };
            if (run.Dlg == null)
                return new ProtoFld().ToByte();

            // store what the browser sent; on WM_INITDIALOG no states and no date texts: the
            // page draws a date box empty and fills it from the answer
            for (int i = 0; i < p.nControls; i++)
            {
                ControlData cd = new ControlData();
                cd.FromByte(req.Skip(p.nOffsetControls + i * ProtoFld.T_SIZE_OF_CONTROL).Take(ProtoFld.T_SIZE_OF_CONTROL).ToArray());
                Ctrl c = run.Dlg.Find(cd.nCtrlID);
                if (c == null)
                    continue;
                if (c.Type != 18258 && cd.nTextOffset >= 0 && (run.Ev.uiMsg != 0x110 || c.Type != 17488))
                    c.Text = Wire.Str(req, p.nOffsetTexts + cd.nTextOffset);
                else if (c.Type == 18258 && cd.nTextOffset >= 0)     // list data: 8 characters, the header, the rows
                {
                    int nCols = run.Dlg.Columns.Count(col => col.Ctrl == c.Id);
                    int nAt = p.nOffsetTexts + cd.nTextOffset + 8;
                    string[] cells = Encoding.GetEncoding(28591).GetString(req, nAt, req.Length - nAt).Split('\0');
                    c.Rows = c.Rows.Select((row, r) => cells.Skip((r + 1) * nCols).Take(nCols).ToArray()).ToList();
                }
                if ((cd.dwState & ProtoFld.FENMERO_STATE_INDEX) != 0 && run.Ev.uiMsg != 0x110)
                    c.Value = (short)(cd.dwState >> 16);
            }

            int nKey = run.Ev.uiMsg == 0x46C ? run.Ev.lp : run.Ev.wp & 0xffff;
            foreach (Action a in run.Dlg.Actions.Where(a => a.Msg == run.Ev.uiMsg && (a.Filter < 0 || a.Filter == nKey)).ToList())
            {
                if (!Do(run, a) || run.Abort)
                    break;
            }
            if (run.Abort)
                return null;
            if (run.Error != null)
                return WithText(new ProtoFld { nOpCode = ProtoFld.OpCode.FENMERO_OP_SYSTEM << 16 }, run.Error);
            if (run.Quit)
                return new ProtoFld { nOpCode = ProtoFld.OpCode.FENMERO_OP_EXEC }.ToByte();
            return EventAnswer(run);
        }

        byte[] EventAnswer(Run run)
        {
            ProtoFld p = new ProtoFld { dwDlgID = run.Dlg.Id, nCtrlCurr = (short)run.Focus, nOffsetControls = ProtoFld.T_SIZE };
            List<byte> records = new List<byte>();
            List<byte> texts = new List<byte>();
            // The record links and SystemTools send the generic-flags event (0x467 = 1127) with no
            // controls on the page side: its answer carries none, and what it changed goes with
            // the next answer.
            if (run.Ev.uiMsg != 0x467)
            {
                // The page draws texts from the load; every answer but device data brings what
                // the load cannot carry: states, items and dates, disabled controls, input types.
                if (run.Ev.uiMsg != 0x46D)
                    run.Dlg.Ctrls.Where(c => STATE_TYPES.Contains(c.Type) || c.Hidden || c.Disabled || c.Intype != 0).ToList().ForEach(c => Dirty.Add(c));
                foreach (Ctrl c in run.Dlg.Ctrls.Where(c => Dirty.Contains(c)))
                {
                    records.AddRange(new ControlData { nCtrlID = c.Id, nTextOffset = texts.Count, dwState = Dialog.State(c), intype = (short)c.Intype }.ToByte());
                    texts.AddRange(run.Dlg.AnswerText(c));
                }
                Dirty.Clear();
                if (run.Ev.uiMsg != 0x46D)      // device data goes back as a list of control texts
                {
                    string sTags = "[[WINDOW]]" + run.Dlg.Title + "[[/WINDOW]]";
                    if (run.Script.Length > 0)
                        sTags += "[[JSCRIPTFILE]]" + run.Script + "[[/JSCRIPTFILE]]";
                    if (run.Attrs.Length > 0)
                        sTags += "[[JSCRIPTCTRL]]" + run.Attrs + "[[/JSCRIPTCTRL]]";
                    records.AddRange(new ControlData { nCtrlID = -9999, nTextOffset = texts.Count }.ToByte());
                    texts.AddRange(Wire.Ansi(sTags + "\0"));
                }
            }
            p.nControls = records.Count / ProtoFld.T_SIZE_OF_CONTROL;
            p.nOffsetTexts = ProtoFld.T_SIZE + records.Count;
            List<byte> body = new List<byte>(p.ToByte());
            body.AddRange(records);
            body.AddRange(texts);
            if (run.Load != null)
            {
                p.nExecItems = 1;
                p.nExecCmd = body.Count;
                body.AddRange(run.Load);
            }
            byte[] b = body.ToArray();
            p.ToByte().CopyTo(b, 0);
            return b;
        }

        // Placeholders: {<id>} a control's text, {<id>.value} its state, {wp}, {lp}, {reply},
        // {args} the arguments the dialog was loaded with,
        // {data} the text the page added for the event (broadcast, device data): the last one.
        string Expand(Run run, string s)
        {
            return Regex.Replace(s, @"\{(\w+)(\.value)?\}", m =>
            {
                string k = m.Groups[1].Value;
                if (k == "wp") return run.Ev.wp.ToString();
                if (k == "lp") return run.Ev.lp.ToString();
                if (k == "reply") return run.Reply;
                if (k == "args") return run.Dlg.Args;
                if (k == "data")
                    return Encoding.GetEncoding(28591).GetString(run.Request, run.TextsOfs, Math.Max(0, run.Request.Length - run.TextsOfs))
                        .Split('\0').LastOrDefault(x => x.Length > 0) ?? "";
                Ctrl c = run.Dlg.Find(int.Parse(k));
                return c == null ? "" : m.Groups[2].Success ? c.Value.ToString() : c.Text;
            });
        }

        // A block call: the server asks the client in the middle of an event; returns its answer.
        byte[] Call(Run run, ProtoFld p, byte[] data)
        {
            p.nUnionVar = ProtoFld.T_SIZE;
            Wire.Write(run.Stream, p.ToByte().Concat(data).ToArray(), true);
            return Wire.Read(run.Stream);
        }

        static byte[] Field(string s, int nSize)
        {
            byte[] b = new byte[nSize];
            byte[] a = Wire.Ansi(s);
            Array.Copy(a, b, Math.Min(a.Length, nSize - 1));
            return b;
        }

        // Runs one action; false stops the event's remaining actions. Actions:
        //   settext <id> <text>, setvalue <id> <n>, inc <id>, hide|show|enable|disable <id>,
        //   focus <id>, attr <id> <name>=<value>, rows <id> <cell>|<cell>;<row>..., title <text>,
        //   script <js>, load <dialog> [args], cascade <dialog> <width> <height>, syserror <text>,
        //   quit, msgbox <ok|okcancel|yesno|retrycancel> <text>, stopunless <reply>,
        //   frame <M|L|T|R|B> <size|*> <dialog>, framecmd <letter> <address>, settimer <ms>,
        //   killtimer, getparam <id> <name>, setparam <width|fontsize> <value>,
        //   getfile <id> <file>, putfile <file> <text>, dispatch, shutdown, serverinf <a> <b> <c>
        bool Do(Run run, Action a)
        {
            string[] w = a.Args.Split(new[] { ' ' }, 2);
            string sRest = Expand(run, w.Length > 1 ? w[1] : "");
            Ctrl c = null;
            int nId;
            if (int.TryParse(w[0], out nId))
            {
                c = run.Dlg.Find(nId);
                if (c != null)
                    Dirty.Add(c);
            }
            ProtoFld p = new ProtoFld();
            switch (a.Verb)
            {
                case "settext": c.Text = sRest; break;
                case "setvalue": c.Value = int.Parse(sRest); break;
                case "inc": int n; int.TryParse(c.Text, out n); c.Text = (n + 1).ToString(); break;
                case "hide": c.Hidden = true; break;
                case "show": c.Hidden = false; break;
                case "disable": c.Disabled = true; break;
                case "enable": c.Disabled = false; break;
                case "focus": run.Focus = nId; break;
                case "attr": run.Attrs += "[[CTRLID=" + nId + "]]" + sRest; break;
                case "rows": c.Rows = sRest.Split(';').Select(r => r.Split('|')).ToList(); break;
                case "title": run.Dlg.Title = Expand(run, a.Args); break;
                case "script": run.Script += Expand(run, a.Args); break;
                case "load":
                    run.Load = Load(0, w[0], sRest, "");
                    break;
                case "cascade":
                    string[] size = sRest.Split(' ');
                    run.Load = Load((int)ProtoFld.LoadFlags.LF_DLGCASCADE, w[0], "", "width=" + size[0] + ",height=" + size[1]);
                    break;
                case "syserror": run.Error = Expand(run, a.Args); break;
                case "quit": run.Quit = true; break;
                case "stopunless": return run.Reply == a.Args.Trim();
                case "frame":           // frame <letter> <size|*> <dialog>
                case "framecmd":        // framecmd <letter> <address>
                    string[] fw = sRest.Split(new[] { ' ' }, 2);
                    p.nOpCode = (int)(a.Verb == "frame" ? ProtoFld.enumControl.SETFRAMES_CTRL_SET : ProtoFld.enumControl.SETFRAMES_CTRL_CLR);
                    p.nCtrlCurr = (short)Array.IndexOf(FRAMES, w[0]);
                    p.nCtrlNext = (short)(a.Verb == "frame" && fw[0] != "*" ? int.Parse(fw[0]) : -1);
                    Call(run, p, Wire.Ansi((a.Verb == "frame" ? (fw.Length > 1 ? fw[1] : "") : sRest) + "\0"));
                    break;
                case "settimer":
                    p.nOpCode = (int)ProtoFld.enumControl.SET_TIMER;
                    p.nExecItems = int.Parse(w[0]);
                    Call(run, p, new byte[0]);
                    break;
                case "killtimer":
                    p.nOpCode = (int)ProtoFld.enumControl.CLR_TIMER;
                    Call(run, p, new byte[0]);
                    break;
                case "getparam":        // getparam <id> <name>: the answer becomes the control's text
                    p.nOpCode = (int)ProtoFld.enumControl.GETPARAM_CTRL;
                    byte[] param = Call(run, p, Field(sRest, 250));
                    c.Text = BitConverter.ToInt32(param, 0) == (int)ProtoFld.enumGetControl.GETCON_NO_PARAM ? "(saknas)" : Wire.Str(param, ProtoFld.T_SIZE);
                    break;
                case "setparam":        // setparam <width|fontsize> <value>
                    p.nOpCode = (int)ProtoFld.enumControl.SETPARAM_CTRL;
                    p.nCtrlCurr = (short)(w[0] == "width" ? ProtoFld.enumSetControl.SETCON_PHONEWIDTH : ProtoFld.enumSetControl.SETCON_FONTSIZE);
                    Call(run, p, Field(sRest, 250));
                    break;
                case "getfile":         // getfile <id> <file>: the file's content becomes the control's text
                    p.nOpCode = (int)ProtoFld.enumControl.GETFILE_CTRL;
                    byte[] file = Call(run, p, Field(sRest, 260));
                    ProtoFld fp = new ProtoFld();
                    fp.FromByte(file);
                    c.Text = fp.nCtrlCurr == 0 ? Fenmero.MemOp.CvtAnsiToString.Cvt(file.Skip(88).Take(fp.nExecItems).ToArray()) : "Fel " + fp.nCtrlCurr;
                    break;
                case "putfile":         // putfile <file> <text>
                    byte[] data = Wire.Ansi(sRest);
                    p.nOpCode = (int)ProtoFld.enumControl.PUTFILE_CTRL;
                    p.nExecItems = data.Length;
                    Call(run, p, new byte[8].Concat(Field(w[0], 260)).Concat(data).ToArray());
                    break;
                case "dispatch":        // the browser side names the dialog to start (small devices: asppda.d)
                    p.nOpCode = (int)ProtoFld.enumControl.GETPARAM_CTRL;
                    string sDlg = Wire.Str(Call(run, p, Field("dlg", 250)), ProtoFld.T_SIZE).Trim();
                    if (sDlg.Length > 0 && sDlg != run.Dlg.Name && File.Exists(Path.Combine(m_sDir, Path.GetFileName(sDlg))))
                        run.Load = Load(0, sDlg, "", "");
                    break;
                case "shutdown":
                    p.nOpCode = (int)ProtoFld.enumControl.SHUT_DOWN_CTRL;
                    Call(run, p, Field("", 250));
                    break;
                case "serverinf":       // serverinf <a> <b> <c>: the client reports it and hangs up
                    string[] codes = a.Args.Split(' ');
                    p.nOpCode = (int)ProtoFld.enumControl.SERVER_INF;
                    p.nCtrlCurr = short.Parse(codes[0]);
                    p.nCtrlNext = short.Parse(codes[1]);
                    p.nCtrlPrev = short.Parse(codes[2]);
                    Wire.Write(run.Stream, p.ToByte(), true);
                    run.Abort = true;
                    break;
                case "msgbox":
                    p.nOpCode = (int)ProtoFld.enumControl.MSGBOX_CTRL;
                    ProtoFld reply = new ProtoFld();
                    reply.FromByte(Call(run, p, BitConverter.GetBytes(MSGBOX[w[0]]).Concat(Wire.Ansi(sRest + "\0")).ToArray()));
                    run.Reply = REPLY.ContainsKey(reply.nCtrlCurr) ? REPLY[reply.nCtrlCurr] : "";
                    break;
            }
            return true;
        }
    }
}
