using System;
using System.Text;
using Fenmero.MemOp;

namespace Fenmero.Structs
{
	/// <summary>
	/// Little-endian field access shared by the wire structures. Texts are ANSI bytes, one per
	/// character, ended by a zero byte.
	/// </summary>
	public class WireField
	{
		public static int GetInt( byte[] b, int ofs )
		{
			return ( b == null || ofs < 0 || ofs + 4 > b.Length ) ? 0 : BitConverter.ToInt32( b, ofs );
		}

		public static short GetShort( byte[] b, int ofs )
		{
			return ( b == null || ofs < 0 || ofs + 2 > b.Length ) ? (short)0 : BitConverter.ToInt16( b, ofs );
		}

		public static void PutInt( byte[] b, int ofs, int nValue )
		{
			Array.Copy( BitConverter.GetBytes( nValue ), 0, b, ofs, 4 );
		}

		public static void PutShort( byte[] b, int ofs, short nValue )
		{
			Array.Copy( BitConverter.GetBytes( nValue ), 0, b, ofs, 2 );
		}

		// Reads the zero-ended text at ofs, at most nMax bytes (-1: to the end of the buffer).
		public static string GetStr( byte[] b, int ofs, int nMax )
		{
			if( b == null || ofs < 0 || ofs >= b.Length )
				return "" ;
			int nEnd = ( nMax < 0 || ofs + nMax > b.Length ) ? b.Length : ofs + nMax ;
			int n = ofs ;
			while( n < nEnd && b[n] != 0 )
				n++ ;
			byte[] s = new byte[n - ofs] ;
			Array.Copy( b, ofs, s, 0, s.Length ) ;
			return CvtAnsiToString.Cvt( s ) ;
		}

		// Writes the text at ofs in a field of nMax bytes, cut so that a zero byte always ends it.
		public static void PutStr( byte[] b, int ofs, char[] c, int nMax )
		{
			if( c == null )
				return ;
			int n = Math.Min( c.Length, nMax - 1 ) ;
			for( int i = 0; i < n; i++ )
				b[ofs + i] = (byte)c[i] ;
		}
	}

	/// <summary>
	/// The 80-byte header of every packet between the client and the FENMERO server.
	/// </summary>
	public class ProtoFld
	{
		public const int T_SIZE = 80 ;
		public const int T_SIZE_OF_CONTROL = 20 ;		// one ControlData record

		public enum enumProto
		{
			PROTO_BOOT = 1,
			PROTO_LOAD = 2,
			PROTO_UNLOAD = 3,
			PROTO_DISCONNECT = 4,
			PROTO_EVENT = 5
		}

		// Block calls: the server calls the client while it answers an event. The low byte of
		// the opcode stays below 32, so the first body byte is never an ASCII digit.
		public enum enumControl
		{
			MSGBOX_CTRL = 1,
			GETPARAM_CTRL = 2,
			SETPARAM_CTRL = 3,
			SETFRAMES_CTRL_SET = 4,
			SETFRAMES_CTRL_CLR = 5,
			SET_TIMER = 6,
			CLR_TIMER = 7,
			GETFILE_CTRL = 8,
			PUTFILE_CTRL = 9,
			SHUT_DOWN_CTRL = 10,
			SERVER_INF = 11
		}

		public enum enumGetControl
		{
			GETCON_NO_PARAM = 1
		}

		public enum enumSetControl
		{
			SETCON_PHONEWIDTH = 1,
			SETCON_FONTSIZE = 2
		}

		public enum enumGetFileErrCode
		{
			GET_FILE_NO_ERR = 0,
			GET_FILE_NOSOURCE = 1,
			GET_FILE_OPENSOURCE_ERR = 2,
			GET_FILE_OPENDEST_ERR = 3,
			GET_FILE_UNAUTH_ERR = 4,
			GET_FILE_ARG_ERR = 5,
			GET_FILE_IO_ERR = 6
		}

		public class OpCode
		{
			public const int FENMERO_OP_SYSTEM = 1 ;		// in the high word: the answer is an error text
			public const int FENMERO_OP_EXEC = 2 ;		// the application has quit
		}

		public class EventType
		{
			public const int FENMERO_E_CHANGE = 0x0401 ;
			public const int FENMERO_E_LBUTTONUP = 0x0202 ;
			public const int FENMERO_E_SENDRESEND = 0x046D ;	// device data (WM_FRAMECTRL): answer read as KR list
			public const int FENMERO_E_DEVICE = 0x0465 ;		// broadcast: its text is added before the event
		}

		public class EventChangeType
		{
			public const int FENMERO_E_C_SCROLL = 1 ;
			public const int FENMERO_E_C_RELOADME = 2 ;
		}

		public enum LoadFlags
		{
			LF_DLGCASCADE = 0x0100
		}

		// ControlData.dwState: low word flags, high word the value (index, check state).
		public const int FENMERO_STATE_DISABLED = 0x0001 ;
		public const int FENMERO_STATE_DISPLAY = 0x0002 ;		// set: hidden
		public const int FENMERO_STATE_DEFAULT = 0x0004 ;
		public const int FENMERO_STATE_INDEX = 0x0008 ;

		// FenmeroControl.dwFlags1 bits, as Form.MakeForm reads them.
		public const int WF_ST_MU_Bold = 0x0100 ;			// two-state picture button
		public const int WF_CA_ART_SELECTLIST = 0x0100 ;	// list box drawn as SelectList
		public const int WF_CA_ART_SAVECOOKIE = 0x0200 ;
		public const int WF_CA_ART_HTMLLINK = 0x0800 ;		// label / icon is a link
		public const int WF_CA_ART_HTMLLINK2 = 0x0100 ;		// the link was made a HyperLink
		public const int WF_USER_HANDLEFILE = 0x1000 ;		// upload
		public const int WF_CA_ART_WEBBUTTON = 0x2000 ;		// push button with notify
		public const int WF_CA_ART_HEXCOMBO = 0x4000 ;
		public const int WF_CA_ART_LTRLLABEL = 0x4000000 ;	// HTML tag

		// ControlData.intype: bits 4 to 13 hold the maximum length.
		public const int T_OF_NUMBER = 0x0001 ;
		public const int T_OF_UPPER = 0x0002 ;

		public const int ID_USERID = 10001 ;
		public const int ID_USERPASSWD = 10002 ;

		public int nOpCode ;
		public int nUnionVar ;
		public short nStructSize ;
		public short nCtrlCurr ;
		public short nCtrlNext ;
		public short nCtrlPrev ;
		public uint dwDlgID ;
		public int nControls ;
		public int nOffsetControls ;
		public int nOffsetTexts ;
		public int nFonts ;
		public int nOffsetFonts ;
		public int nColors ;
		public int nOffsetColors ;
		public int nGridRows ;
		public int nOffsetGridCtrl ;
		public int nExecItems ;
		public int nExecCmd ;

		public byte[] ToByte()
		{
			byte[] b = new byte[T_SIZE] ;
			WireField.PutInt( b, 0, nOpCode ) ;
			WireField.PutInt( b, 4, nUnionVar ) ;
			WireField.PutShort( b, 8, nStructSize ) ;
			WireField.PutShort( b, 10, nCtrlCurr ) ;
			WireField.PutShort( b, 12, nCtrlNext ) ;
			WireField.PutShort( b, 14, nCtrlPrev ) ;
			WireField.PutInt( b, 16, (int)dwDlgID ) ;
			WireField.PutInt( b, 20, nControls ) ;
			WireField.PutInt( b, 24, nOffsetControls ) ;
			WireField.PutInt( b, 28, nOffsetTexts ) ;
			WireField.PutInt( b, 32, nFonts ) ;
			WireField.PutInt( b, 36, nOffsetFonts ) ;
			WireField.PutInt( b, 40, nColors ) ;
			WireField.PutInt( b, 44, nOffsetColors ) ;
			WireField.PutInt( b, 48, nGridRows ) ;
			WireField.PutInt( b, 52, nOffsetGridCtrl ) ;
			WireField.PutInt( b, 56, nExecItems ) ;
			WireField.PutInt( b, 60, nExecCmd ) ;
			return b ;
		}

		public void FromByte( byte[] b )
		{
			nOpCode = WireField.GetInt( b, 0 ) ;
			nUnionVar = WireField.GetInt( b, 4 ) ;
			nStructSize = WireField.GetShort( b, 8 ) ;
			nCtrlCurr = WireField.GetShort( b, 10 ) ;
			nCtrlNext = WireField.GetShort( b, 12 ) ;
			nCtrlPrev = WireField.GetShort( b, 14 ) ;
			dwDlgID = (uint)WireField.GetInt( b, 16 ) ;
			nControls = WireField.GetInt( b, 20 ) ;
			nOffsetControls = WireField.GetInt( b, 24 ) ;
			nOffsetTexts = WireField.GetInt( b, 28 ) ;
			nFonts = WireField.GetInt( b, 32 ) ;
			nOffsetFonts = WireField.GetInt( b, 36 ) ;
			nColors = WireField.GetInt( b, 40 ) ;
			nOffsetColors = WireField.GetInt( b, 44 ) ;
			nGridRows = WireField.GetInt( b, 48 ) ;
			nOffsetGridCtrl = WireField.GetInt( b, 52 ) ;
			nExecItems = WireField.GetInt( b, 56 ) ;
			nExecCmd = WireField.GetInt( b, 60 ) ;
		}

		// The error text of a failed answer follows the header.
		public string GetErrMsg( byte[] btResult )
		{
			return WireField.GetStr( btResult, T_SIZE, -1 ) ;
		}
	}
}
