/*
 * Checks PackStruct's packet layouts against hand-built byte arrays, the session connection's
 * length-framed read against a local TCP peer, and the crypt round trip. The Put helpers write
 * ints, shorts and ASCII text at fixed offsets, so a load answer can be assembled by hand and
 * parsed back. The event, load and boot tests go the other way, building packets and reading
 * fields out at their offsets. Exchange runs one request and answer over loopback, with the answer
 * split into delayed chunks.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Fenmero.MemOp;
using Fenmero.Structs;
using Xunit;

namespace QUARARIX.Tests
{
    // The packet layouts PackStruct builds and reads, and the encryption the wire rests on.
    public class WireTests
    {
        /// <summary>
        /// Copies v's BitConverter bytes to ofs; an offset fewer than 4 bytes from the end throws.
        /// </summary>
        static void PutInt(byte[] b, int ofs, int v) { Array.Copy(BitConverter.GetBytes(v), 0, b, ofs, 4); }
        static void PutShort(byte[] b, int ofs, short v) { Array.Copy(BitConverter.GetBytes(v), 0, b, ofs, 2); }
        /// <summary>
        /// No terminator is added, so a zero has to come from the text itself or from the zeroed
        /// array.
        /// </summary>
        static void PutText(byte[] b, int ofs, string s) { Encoding.ASCII.GetBytes(s).CopyTo(b, ofs); }

        [Fact]
        public void LoadAnswerIsReadAtTheOffsetsTheHeaderGives()
        {
            // The header points into the same 600-byte buffer: control records from 304 at 30
            // bytes each (304 and 334), texts at 364, one font at 500, one colour at 540 and one
            // grid column at 546.
            byte[] b = new byte[600];
            PutInt(b, 4, 80);                       // nUnionVar: window
            PutInt(b, 16, 77);                      // dwDlgID
            PutInt(b, 20, 2); PutInt(b, 24, 304);   // controls
            PutInt(b, 28, 364);                     // texts
            PutInt(b, 32, 1); PutInt(b, 36, 500);   // fonts
            PutInt(b, 40, 1); PutInt(b, 44, 540);   // colours
            PutInt(b, 48, 1); PutInt(b, 52, 546);   // grid columns
            // The window record at 80 gives colour 3, the flag read back as flow layout, and the
            // background image name.
            PutInt(b, 80, 3); PutInt(b, 84, 1); PutText(b, 88, "bg.gif");
            // control 11: label at (5,6) 40x10, hidden, colour 3, font 2, text "Namn"
            PutInt(b, 304, 11); PutShort(b, 308, 84); PutShort(b, 310, 0);
            // Within a control record, position and size are shorts from offset 8, the state int
            // sits at 16 (here giving bVisible false), colour and font bytes sit at 21 and 22, the
            // high state short at 24 and the text offset int at 26.
            PutShort(b, 312, 5); PutShort(b, 314, 6); PutShort(b, 316, 40); PutShort(b, 318, 10);
            PutInt(b, 320, 0x00800000); b[325] = 3; b[326] = 2; PutShort(b, 328, 1); PutInt(b, 330, 0);
            // control 12: a tab inside 11, text at offset 5
            PutInt(b, 334, 12); PutShort(b, 338, 21570); PutShort(b, 340, 11); PutInt(b, 360, 5);
            PutText(b, 364, "Namn\0Ett,Tva");
            // A font record is id, flags and point size as shorts, then the family name. A colour
            // record is an id short, then red, green and blue bytes. A grid record is control id,
            // width and type, then an alignment byte.
            PutShort(b, 500, 2); PutShort(b, 502, 2); PutShort(b, 504, 90); PutText(b, 506, "Arial");
            PutShort(b, 540, 3); b[542] = 255; b[543] = 128; b[544] = 1;
            PutInt(b, 546, 12); PutShort(b, 550, 60); PutShort(b, 552, 1); b[554] = 1;

            PackStruct ps = new PackStruct();
            ProtoFld p = ps.ParseResult(b);
            FenmeroControl[] c = ps.GetControls(p, b);
            WindowDesc w = ps.GetWindow(p, b);
            FenmeroFont f = ps.GetFonts(p, b)[0];
            FenmeroColor col = ps.GetColors(p, b)[0];
            FenmeroGrid g = ps.GetGridDesc(p, b)[0];

            Assert.Equal(77u, p.dwDlgID);
            // dwStateHigh comes back as the short at 328, while bVisible follows the state int, as
            // control 12 with a zero state shows.
            Assert.Equal(new object[] { 11, 84, 0u, 5, 6, 40, 10, 3, 2, (short)1, "Namn", false },
                new object[] { c[0].nCtrlID, c[0].nType, c[0].nParentID, c[0].x, c[0].y, c[0].cx, c[0].cy, c[0].nClrb, c[0].nFont, c[0].dwStateHigh, c[0].sText, c[0].bVisible });
            Assert.Equal(new object[] { 12, 21570, 11u, "Ett,Tva", true },
                new object[] { c[1].nCtrlID, c[1].nType, c[1].nParentID, c[1].sText, c[1].bVisible });
            Assert.Equal(new object[] { 3, true, "bg.gif" }, new object[] { w.nClrb, w.bUseFlowLayout, w.sBkgImage });
            Assert.Equal(new object[] { 2, 2, 90, "Arial" }, new object[] { f.id, f.wFlags, f.nPointSize, f.sFamily });
            Assert.Equal(new[] { 3, 255, 128, 1 }, new[] { col.id, col.red, col.green, col.blue });
            Assert.Equal(new[] { 12, 60, 1, 1 }, new[] { g.nCtrlID, g.nWidth, g.nType, g.nAlign });
        }

        [Fact]
        public void EventPacketCarriesOnlyModifiedControlsAndTheirTexts()
        {
            Exec exec = new Exec();
            // Control 8 is unmodified and left out of the packet. AddControlData gives a offset 0
            // and b offset 2, the byte after x and its zero.
            FenmeroControl a = new FenmeroControl { nCtrlID = 7, bModified = true, dwStateLow = ProtoFld.FENMERO_STATE_INDEX, dwStateHigh = 2 };
            FenmeroControl skipped = new FenmeroControl { nCtrlID = 8 };
            a.nTextOffset = exec.AddControlData("x");
            int nOfs = exec.AddControlData("hello");
            FenmeroControl b = new FenmeroControl { nCtrlID = 9, bModified = true, nTextOffset = nOfs };
            byte[] texts = Encoding.ASCII.GetBytes("x\0hello\0");
            ProtoFld p = new ProtoFld { dwDlgID = 44 };
            // The event is three ints written after the 80-byte header, at 80, 84 and 88.
            Fenmero.Structs.Event ev = new Fenmero.Structs.Event { uiMsg = 0x111, wp = 9, lp = 1 };

            byte[] pkt = new PackStruct().MakeControlPacket(p, ev, new[] { a, skipped, b }, texts);

            ProtoFld back = new ProtoFld();
            back.FromByte(pkt);
            // The length is 80 + 12 + 2 * 20 + 8 = 140: header, event, two 20-byte control entries
            // and the text block. So controls start at 92 and texts at 92 + 40 = 132.
            Assert.Equal(80 + 12 + 2 * 20 + texts.Length, pkt.Length);
            Assert.Equal(new[] { 5, 2, 92, 132, 44 }, new[] { back.nOpCode, back.nControls, back.nOffsetControls, back.nOffsetTexts, (int)back.dwDlgID });
            Assert.Equal(new[] { 0x111, 9, 1 }, new[] { BitConverter.ToInt32(pkt, 80), BitConverter.ToInt32(pkt, 84), BitConverter.ToInt32(pkt, 88) });
            ControlData[] cd = new PackStruct().ExtractControls(back, pkt);
            // The packed state puts dwStateHigh in the upper 16 bits over dwStateLow, here (2 <<
            // 16) | FENMERO_STATE_INDEX.
            Assert.Equal(new[] { 7, 0, (2 << 16) | ProtoFld.FENMERO_STATE_INDEX }, new[] { cd[0].nCtrlID, cd[0].nTextOffset, cd[0].dwState });
            Assert.Equal(new[] { 9, 2 }, new[] { cd[1].nCtrlID, cd[1].nTextOffset });
            Assert.Equal("hello", Encoding.ASCII.GetString(pkt, back.nOffsetTexts + cd[1].nTextOffset, 5));
        }

        [Fact]
        public void LoadAndBootRequestsPutTheirTextsAtFixedOffsets()
        {
            PackStruct ps = new PackStruct();
            // A load packet is the 80-byte header plus a 470-byte LoadDesc, 550 bytes in all, and
            // its first int reads back as 2.
            byte[] load = ps.MakeLoadPacket(new ProtoFld { nOpCode = (int)ProtoFld.enumProto.PROTO_LOAD, nUnionVar = 80 },
                new LoadDesc { szProgram = "aspmain.d".ToCharArray(), szArg = "'a' 'b'".ToCharArray(), dwFlags = 16384 });
            LoadDesc ld = new LoadDesc();
            byte[] body = new byte[470];
            Array.Copy(load, 80, body, 0, 470);
            ld.FromByte(body);
            Assert.Equal(new object[] { 550, 2, 16384, "aspmain.d", "'a' 'b'" },
                new object[] { load.Length, BitConverter.ToInt32(load, 0), ld.dwFlags, ld.sProgram, ld.sArgs });

            // A boot packet is 1198 bytes with dwFlags at 80. The 300-character user name is cut
            // to fit its field.
            byte[] boot = ps.MakeBootPacket(new ProtoFld(), new BootDesc { dwFlags = 0x62, szUserName = new string('u', 300).ToCharArray() });
            Assert.Equal(1198, boot.Length);
            Assert.Equal(0x62, BitConverter.ToInt32(boot, 80));
            Assert.Equal(0, boot[80 + 4 + 63]);     // a long text is cut and still ends with a zero
        }

        [Fact]
        public void ItemTextsPastTheEndOfTheBlockGiveNoItems()
        {
            // With 62 and a 64-byte block the texts would run past the end, and an empty result
            // comes back rather than an exception.
            Assert.Empty(PackStruct.ExtractListItems(62, new byte[64]));
        }

        // One exchange of the session connection with a peer that reads the request, then writes
        // the chunks with a pause between them and hangs up.
        static byte[] Exchange(params string[] chunks)
        {
            // Port 0 lets the system pick a free loopback port, which is read back for the client.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Task.Run(() =>
            {
                using (TcpClient c = l.AcceptTcpClient())
                {
                    NetworkStream s = c.GetStream();
                    // Waits for 88 request bytes however they are split, 8 more than the 80-byte
                    // packet passed to Connect.
                    for (int n = 0; n < 88; n += s.Read(new byte[88], 0, 88 - n)) { }
                    foreach (string sChunk in chunks)
                    {
                        s.Write(Encoding.ASCII.GetBytes(sChunk), 0, sChunk.Length);
                        // The pause makes the answer arrive in separate reads, so the client has
                        // to keep reading until the header's length is reached.
                        Thread.Sleep(200);
                    }
                }
                l.Stop();
            });
            Fenmero.Connect.WTSEConnect w = new Fenmero.Connect.WTSEConnect();
            w.SetINetAddr("127.0.0.1");
            w.SetPort(((IPEndPoint)l.LocalEndpoint).Port, 0);
            Task<byte[]> t = Task.Run(() => w.Connect(new byte[80]));
            // The 10-second wait turns a read that never ends into a failed assertion instead of a
            // hung test.
            Assert.True(t.Wait(10000), "the read never ends");
            return t.Result;
        }

        [Fact]
        public void AnswerIsReadAsLongAsItsHeaderSays()
        {
            // header: a flag byte (no encryption here), then the body length in seven digits
            Assert.Equal("abcdefghijklmnopqrst", Encoding.ASCII.GetString(Exchange("\00000020abcdefghijkl", "mnopqrst"), 0, 20));
            // Here 0000004 announces four bytes, which arrive in one chunk; above, 0000020
            // announces 20 bytes split 12 and 8.
            Assert.Equal("1234", Encoding.ASCII.GetString(Exchange("\000000041234"), 0, 4));
            // The header promises 100 bytes but only 10 arrive before the hang-up, so Connect
            // returns null.
            Assert.Null(Exchange("\00000100abcdefghij"));        // hung up short of the length
        }

        [Fact]
        public void CryptRoundTripChangesOnlyPrintableBytes()
        {
            // After the 13 characters Hej Anna 123 and a space come a zero byte, 0x01 and ~, at
            // indexes 13, 14 and 15.
            byte[] plain = Encoding.ASCII.GetBytes("Hej Anna 123 \0\x01~");
            byte[] data = (byte[])plain.Clone();
            // The last argument chooses the direction, 0 here and 1 below to restore, and the
            // array is changed in place.
            new Fenmero.Crypt.Crypt("CRYPT_KEY_PLACEHOLDER".ToCharArray()).DoCrypt(data, data.Length, 0);
            Assert.NotEqual(plain, data);
            // The zero and 0x01 bytes pass through unchanged while the printable text changes.
            Assert.Equal(new byte[] { 0, 1 }, new[] { data[13], data[14] });
            new Fenmero.Crypt.Crypt("CRYPT_KEY_PLACEHOLDER".ToCharArray()).DoCrypt(data, data.Length, 1);
            Assert.Equal(plain, data);
        }
    }
}
