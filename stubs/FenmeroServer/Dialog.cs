// FENMERO stand-in (not the real server): a dialog file and its state in one session.
//
// A dialog file has one item a line ('#' starts a comment):
//   window flow=<0|1> color=<colour id> image=<file> text=<title>
//   font <id> size=<tenths of a point> flags=<1 underline, 2 bold, 4 italic> family=<name>
//   color <id> r=<0-255> g=<0-255> b=<0-255>
//   control <id> <type> x= y= cx= cy= parent= flags= fg= bg= font= value= intype= hidden=1 disabled=1 text=<rest of line>
//   items <control id> <item>|<item>|...          (combo, drop-down, select list)
//   column <control id> width= type= align= text=<header>   (list control; width 0 hides it)
//   row <control id> <cell>|<cell>|...
//   on <event> [<number>] <action> <arguments>     (see Session.Run)
// Types: label edit mle icon picture radio check button date combo dropdown list listctrl tab
// groupbox frame frameu box, or the type number.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Fenmero.Structs;

namespace FenmeroServer
{
    class Ctrl
    {
        public int Id, Type, Parent, X, Y, Cx, Cy, Flags, Fg, Bg, Font, Value, Intype;
        public bool Hidden, Disabled;
        public string Text = "";
        public List<string> Items = new List<string>();
        public List<string[]> Rows = new List<string[]>();
    }

    class Column
    {
        public int Ctrl, Width, Type, Align;
        public string Title = "";
    }

    class Action
    {
        public int Msg;
        public int Filter = -1;     // low word of wp (lp for the frame command), -1 any
        public string Verb = "";
        public string Args = "";
    }

    class Dialog
    {
        public static readonly Dictionary<string, int> TYPES = new Dictionary<string, int>
        {
            { "label", 84 }, { "edit", 68 }, { "mle", 17741 }, { "icon", 16973 }, { "picture", 16947 },
            { "radio", 21058 }, { "check", 22594 }, { "button", 20546 }, { "date", 17488 },
            { "combo", 17218 }, { "dropdown", 17221 }, { "list", 19522 }, { "listctrl", 18258 },
            { "tab", 21570 }, { "groupbox", 18242 }, { "frame", 18002 }, { "frameu", 18005 }, { "box", 22359 }
        };
        public static readonly Dictionary<string, int> EVENTS = new Dictionary<string, int>
        {
            { "select", 0 }, { "init", 0x110 }, { "command", 0x111 }, { "timer", 0x113 }, { "broadcast", 0x465 },
            { "flags", 0x467 }, { "framecmd", 0x46C }, { "device", 0x46D }
        };

        public string Name;
        public uint Id;
        public string Title = "";
        public string Args = "";
        public bool Flow = true;
        public int Color;
        public string Image = "";
        public List<FenmeroFont> Fonts = new List<FenmeroFont>();
        public List<FenmeroColor> Colors = new List<FenmeroColor>();
        public List<Ctrl> Ctrls = new List<Ctrl>();
        public List<Column> Columns = new List<Column>();
        public List<Action> Actions = new List<Action>();

        public Ctrl Find(int nId)
        {
            return Ctrls.FirstOrDefault(c => c.Id == nId);
        }

        static int Num(string s)
        {
            return s.StartsWith("0x") ? int.Parse(s.Substring(2), NumberStyles.HexNumber) : int.Parse(s);
        }

        // key=value words up to "text=", which takes the rest of the line.
        static Dictionary<string, string> Keys(string sRest)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            int nText = sRest.StartsWith("text=") ? 0 : sRest.IndexOf(" text=");
            if (nText >= 0)
            {
                d["text"] = sRest.Substring(nText + (nText == 0 ? 5 : 6));
                sRest = sRest.Substring(0, nText);
            }
            foreach (string w in sRest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = w.IndexOf('=');
                d[w.Substring(0, i)] = w.Substring(i + 1);
            }
            return d;
        }

        static int Get(Dictionary<string, string> d, string k)
        {
            return d.ContainsKey(k) ? Num(d[k]) : 0;
        }

        // Null when the folder has no such file.
        public static Dialog Load(string sDir, string sName)
        {
            string sFile = Path.Combine(sDir, Path.GetFileName(sName));
            if (sName.Length == 0 || !File.Exists(sFile))
                return null;
            Dialog dlg = new Dialog { Name = sName };
            foreach (string sRaw in File.ReadAllLines(sFile))
            {
                string sLine = sRaw.Trim();
                if (sLine.Length == 0 || sLine[0] == '#')
                    continue;
                string[] w = sLine.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
                string sAfter1 = w.Length > 1 ? sLine.Substring(sLine.IndexOf(' ') + 1).Trim() : "";
                string sAfter2 = w.Length > 2 ? sAfter1.Substring(sAfter1.IndexOf(' ') + 1).Trim() : "";
                switch (w[0])
                {
                    case "window":
                        Dictionary<string, string> wk = Keys(sAfter1);
                        dlg.Title = wk.ContainsKey("text") ? wk["text"] : "";
                        dlg.Flow = !wk.ContainsKey("flow") || wk["flow"] != "0";
                        dlg.Color = Get(wk, "color");
                        dlg.Image = wk.ContainsKey("image") ? wk["image"] : "";
                        break;
                    case "font":
                        Dictionary<string, string> fk = Keys(sAfter2);
                        dlg.Fonts.Add(new FenmeroFont { id = Num(w[1]), nPointSize = Get(fk, "size"), wFlags = Get(fk, "flags"), sFamily = fk.ContainsKey("family") ? fk["family"] : "" });
                        break;
                    case "color":
                        Dictionary<string, string> ck = Keys(sAfter2);
                        dlg.Colors.Add(new FenmeroColor { id = Num(w[1]), red = Get(ck, "r"), green = Get(ck, "g"), blue = Get(ck, "b") });
                        break;
                    case "control":
                        Dictionary<string, string> k = Keys(w.Length > 3 ? w[3] : "");
                        int nType = TYPES.ContainsKey(w[2]) ? TYPES[w[2]] : Num(w[2]);
                        // a list control without value= has no row selected: -2 on the wire
                        if (nType == 18258 && !k.ContainsKey("value"))
                            k["value"] = "-2";
                        dlg.Ctrls.Add(new Ctrl
                        {
                            Id = Num(w[1]), Type = nType,
                            X = Get(k, "x"), Y = Get(k, "y"), Cx = Get(k, "cx"), Cy = Get(k, "cy"), Parent = Get(k, "parent"),
                            Flags = Get(k, "flags"), Fg = Get(k, "fg"), Bg = Get(k, "bg"), Font = Get(k, "font"),
                            Value = Get(k, "value"), Intype = Get(k, "intype"), Hidden = Get(k, "hidden") == 1,
                            Disabled = Get(k, "disabled") == 1, Text = k.ContainsKey("text") ? k["text"] : ""
                        });
                        break;
                    case "items":
                        dlg.Find(Num(w[1])).Items.AddRange(sAfter2.Split('|'));
                        break;
                    case "column":
                        Dictionary<string, string> colk = Keys(sAfter2);
                        dlg.Columns.Add(new Column { Ctrl = Num(w[1]), Width = Get(colk, "width"), Type = Get(colk, "type"), Align = Get(colk, "align"), Title = colk.ContainsKey("text") ? colk["text"] : "" });
                        break;
                    case "row":
                        dlg.Find(Num(w[1])).Rows.Add(sAfter2.Split('|'));
                        break;
                    case "on":
                        Action a = new Action { Msg = EVENTS.ContainsKey(w[1]) ? EVENTS[w[1]] : Num(w[1]) };
                        string sRest = sAfter2;
                        int nFilter;
                        string sFirst = sRest.Split(' ')[0];
                        if (int.TryParse(sFirst, out nFilter))
                        {
                            a.Filter = nFilter;
                            sRest = sRest.Substring(sFirst.Length).Trim();
                        }
                        int nSp = sRest.IndexOf(' ');
                        a.Verb = nSp < 0 ? sRest : sRest.Substring(0, nSp);
                        a.Args = nSp < 0 ? "" : sRest.Substring(nSp + 1);
                        dlg.Actions.Add(a);
                        break;
                }
            }
            return dlg;
        }

        // The text a control carries in an event answer: list-type controls get their items.
        public byte[] AnswerText(Ctrl c)
        {
            List<byte> b = new List<byte>();
            if (c.Type == 17218 || c.Type == 17221 || c.Type == 19522)
            {
                b.AddRange(BitConverter.GetBytes(c.Items.Count));
                if (c.Type != 19522)
                    b.AddRange(new byte[35]);      // combos carry a 35-byte description first
                foreach (string s in c.Items)
                    b.AddRange(Wire.Ansi(s + "\0"));
            }
            else if (c.Type == 18258)
            {
                List<Column> cols = Columns.Where(col => col.Ctrl == c.Id).ToList();
                b.AddRange(BitConverter.GetBytes(c.Rows.Count + 1));
                foreach (Column col in cols)
                    b.AddRange(Wire.Ansi(col.Title + "\0"));
                foreach (string[] row in c.Rows)
                    for (int i = 0; i < cols.Count; i++)
                        b.AddRange(Wire.Ansi((i < row.Length ? row[i] : "") + "\0"));
            }
            else
                b.AddRange(Wire.Ansi(c.Text + "\0"));
            return b.ToArray();
        }

        public static int State(Ctrl c)
        {
            return (c.Value << 16) | ProtoFld.FENMERO_STATE_INDEX
                | (c.Hidden ? ProtoFld.FENMERO_STATE_DISPLAY : 0) | (c.Disabled ? ProtoFld.FENMERO_STATE_DISABLED : 0);
        }

        // Load answer: window at 80, then fonts, colours, controls, list columns and the texts.
        public byte[] LoadAnswer()
        {
            ProtoFld p = new ProtoFld { nUnionVar = ProtoFld.T_SIZE, dwDlgID = Id };
            List<byte> body = new List<byte>();
            List<byte> texts = new List<byte>();
            body.AddRange(new byte[ProtoFld.T_SIZE]);
            body.AddRange(Wire.Record(224, 0, Color, 4, Flow ? 1 : 0, 8, Image));
            p.nFonts = Fonts.Count; p.nOffsetFonts = body.Count;
            Fonts.ForEach(f => body.AddRange(Wire.Record(38, 0, (short)f.id, 2, (short)f.wFlags, 4, (short)f.nPointSize, 6, f.sFamily)));
            p.nColors = Colors.Count; p.nOffsetColors = body.Count;
            Colors.ForEach(c => body.AddRange(Wire.Record(6, 0, (short)c.id, 2, (byte)c.red, 3, (byte)c.green, 4, (byte)c.blue)));
            p.nControls = Ctrls.Count; p.nOffsetControls = body.Count;
            foreach (Ctrl c in Ctrls)
            {
                body.AddRange(Wire.Record(30, 0, c.Id, 4, (short)c.Type, 6, (short)c.Parent, 8, (short)c.X, 10, (short)c.Y,
                    12, (short)c.Cx, 14, (short)c.Cy, 16, c.Flags | (c.Hidden ? 0x00800000 : 0),
                    20, (byte)c.Fg, 21, (byte)c.Bg, 22, (byte)c.Font, 24, (short)c.Value, 26, texts.Count));
                texts.AddRange(Wire.Ansi(c.Text + "\0"));
            }
            p.nGridRows = Columns.Count; p.nOffsetGridCtrl = body.Count;
            Columns.ForEach(col => body.AddRange(Wire.Record(61, 0, col.Ctrl, 4, (short)col.Width, 6, (short)col.Type, 8, (byte)col.Align)));
            p.nOffsetTexts = body.Count;
            body.AddRange(texts);
            byte[] b = body.ToArray();
            p.ToByte().CopyTo(b, 0);
            return b;
        }
    }
}
