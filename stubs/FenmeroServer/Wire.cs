// FENMERO stand-in (not the real server): packet framing of the session ports.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace FenmeroServer
{
    static class Wire
    {
        const string KEY = "CRYPT_KEY_PLACEHOLDER";
        public const byte FLAG_CRYPT = 0x02;
        public const byte FLAG_BLOCKCALL = 0x20;

        public static byte[] ReadFully(Stream s, int n)
        {
            byte[] b = new byte[n];
            int nRead = 0;
            while (nRead < n)
            {
                int r = s.Read(b, nRead, n - nRead);
                if (r <= 0)
                    throw new EndOfStreamException();
                nRead += r;
            }
            return b;
        }

        // Client to server: byte 0 flags, bytes 1-7 the body length; the body encrypted.
        public static byte[] Read(Stream s)
        {
            byte[] header = ReadFully(s, 8);
            int nLen = int.Parse(Encoding.ASCII.GetString(header, 1, 7));
            byte[] body = ReadFully(s, nLen);
            if ((header[0] & FLAG_CRYPT) != 0)
                new Fenmero.Crypt.Crypt(KEY.ToCharArray()).DoCrypt(body, body.Length, Fenmero.Crypt.Crypt.CR_DECRYPT);
            return body;
        }

        // Server to client: the same header.
        public static void Write(Stream s, byte[] body, bool bBlockCall)
        {
            byte[] packet = new byte[8 + body.Length];
            Encoding.ASCII.GetBytes(body.Length.ToString().PadLeft(8, '0')).CopyTo(packet, 0);
            packet[0] = (byte)(FLAG_CRYPT | (bBlockCall ? FLAG_BLOCKCALL : 0));
            byte[] crypted = (byte[])body.Clone();
            new Fenmero.Crypt.Crypt(KEY.ToCharArray()).DoCrypt(crypted, crypted.Length, Fenmero.Crypt.Crypt.CR_ENCRYPT);
            crypted.CopyTo(packet, 8);
            s.Write(packet, 0, packet.Length);
        }

        // Texts go one byte per character (Latin-1), as CvtAnsiToString reads them.
        public static byte[] Ansi(string s)
        {
            byte[] b = new byte[s.Length];
            for (int i = 0; i < s.Length; i++)
                b[i] = (byte)s[i];
            return b;
        }

        // A record of nSize bytes: pairs of offset and value, an int, short, byte or text (ended
        // by the record's zero bytes), written with the client's own WireField.
        public static byte[] Record(int nSize, params object[] fields)
        {
            byte[] b = new byte[nSize];
            for (int i = 0; i < fields.Length; i += 2)
            {
                int ofs = (int)fields[i];
                object v = fields[i + 1];
                if (v is int) Fenmero.Structs.WireField.PutInt(b, ofs, (int)v);
                else if (v is short) Fenmero.Structs.WireField.PutShort(b, ofs, (short)v);
                else if (v is byte) b[ofs] = (byte)v;
                else Fenmero.Structs.WireField.PutStr(b, ofs, ((string)v).ToCharArray(), nSize - ofs);
            }
            return b;
        }

        public static string Str(byte[] b, int ofs)
        {
            return Fenmero.Structs.WireField.GetStr(b, ofs, -1);
        }
    }
}
