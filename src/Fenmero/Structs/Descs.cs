using System;

namespace Fenmero.Structs
{
	// Boot request (1118 bytes).
	public class BootDesc
	{
		public int dwFlags ;
		public char[] szUserName ;
		public char[] szPasswd ;
		public char[] szParams ;
		public char[] szWorkDir ;
		public char[] szRemoteInf1 ;
		public char[] szRemoteInf2 ;
		public char[] szLang ;

		public byte[] ToByte()
		{
			byte[] b = new byte[1118] ;
			WireField.PutInt( b, 0, dwFlags ) ;
			WireField.PutStr( b, 4, szUserName, 64 ) ;
			WireField.PutStr( b, 68, szPasswd, 64 ) ;
			WireField.PutStr( b, 132, szParams, 256 ) ;
			WireField.PutStr( b, 388, szWorkDir, 260 ) ;
			WireField.PutStr( b, 648, szRemoteInf1, 260 ) ;
			WireField.PutStr( b, 908, szRemoteInf2, 194 ) ;
			WireField.PutStr( b, 1102, szLang, 16 ) ;
			return b ;
		}
	}

	// Load request and the load order in an event answer (470 bytes).
	public class LoadDesc
	{
		public int dwFlags ;
		public char[] szProgram ;
		public char[] szArg ;
		public string sProgram = "" ;
		public string sArgs = "" ;
		public string sSpecs = "" ;

		public byte[] ToByte()
		{
			byte[] b = new byte[470] ;
			WireField.PutInt( b, 0, dwFlags ) ;
			WireField.PutStr( b, 4, szProgram, 260 ) ;
			WireField.PutStr( b, 264, szArg, 128 ) ;
			return b ;
		}

		public void FromByte( byte[] b )
		{
			dwFlags = WireField.GetInt( b, 0 ) ;
			sProgram = WireField.GetStr( b, 4, 260 ) ;
			sArgs = WireField.GetStr( b, 264, 128 ) ;
			sSpecs = WireField.GetStr( b, 392, 78 ) ;
		}
	}

	// One changed control in an event (20 bytes), both ways.
	public class ControlData
	{
		public int nCtrlID ;
		public int nTextOffset = -1 ;
		public int dwState ;
		public short intype ;

		public byte[] ToByte()
		{
			byte[] b = new byte[ProtoFld.T_SIZE_OF_CONTROL] ;
			WireField.PutInt( b, 0, nCtrlID ) ;
			WireField.PutInt( b, 4, nTextOffset ) ;
			WireField.PutInt( b, 8, dwState ) ;
			WireField.PutShort( b, 12, intype ) ;
			return b ;
		}

		public void FromByte( byte[] b )
		{
			nCtrlID = WireField.GetInt( b, 0 ) ;
			nTextOffset = WireField.GetInt( b, 4 ) ;
			dwState = WireField.GetInt( b, 8 ) ;
			intype = WireField.GetShort( b, 12 ) ;
		}
	}

	// The event itself (12 bytes).
	public class Event
	{
		public int uiMsg ;
		public int wp ;
		public int lp ;

		public byte[] ToByte()
		{
			byte[] b = new byte[12] ;
			WireField.PutInt( b, 0, uiMsg ) ;
			WireField.PutInt( b, 4, wp ) ;
			WireField.PutInt( b, 8, lp ) ;
			return b ;
		}
	}

	// The dialog window (224 bytes).
	public class WindowDesc
	{
		public int nClrb ;
		public bool bUseFlowLayout ;
		public string sBkgImage = "" ;

		public void FromByte( byte[] b )
		{
			nClrb = WireField.GetInt( b, 0 ) ;
			bUseFlowLayout = WireField.GetInt( b, 4 ) != 0 ;
			sBkgImage = WireField.GetStr( b, 8, 216 ) ;
		}
	}

	// A font (38 bytes); the size is in tenths of a point.
	public class FenmeroFont
	{
		public int id ;
		public int wFlags ;
		public int nPointSize ;
		public string sFamily = "" ;

		public void FromByte( byte[] b )
		{
			id = WireField.GetShort( b, 0 ) ;
			wFlags = WireField.GetShort( b, 2 ) ;
			nPointSize = WireField.GetShort( b, 4 ) ;
			sFamily = WireField.GetStr( b, 6, 32 ) ;
		}
	}

	// A colour (6 bytes).
	public class FenmeroColor
	{
		public int id ;
		public int red ;
		public int green ;
		public int blue ;

		public void FromByte( byte[] b )
		{
			id = WireField.GetShort( b, 0 ) ;
			red = b[2] ;
			green = b[3] ;
			blue = b[4] ;
		}
	}

	// One column of a list control (61 bytes); width 0 hides the column, align 1 is right.
	public class FenmeroGrid
	{
		public int nCtrlID ;
		public int nWidth ;
		public int nType ;
		public int nAlign ;

		public void FromByte( byte[] b )
		{
			nCtrlID = WireField.GetInt( b, 0 ) ;
			nWidth = WireField.GetShort( b, 4 ) ;
			nType = WireField.GetShort( b, 6 ) ;
			nAlign = b[8] ;
		}
	}

	// Message box block call: the type (MB_*) and the text.
	public class MsgBoxDesc
	{
		public int dwFlags ;
		public string sMsg = "" ;

		public void FromByte( byte[] b )
		{
			dwFlags = WireField.GetInt( b, 0 ) ;
			sMsg = WireField.GetStr( b, 4, -1 ) ;
		}
	}

	// Frame block calls: the frame and size come in the header, the text after it.
	public class SetFramesDesc
	{
		public int nFrame ;
		public int nSize ;
		public string sText = "" ;

		public void FromByte( byte[] b )
		{
			sText = WireField.GetStr( b, ProtoFld.T_SIZE, -1 ) ;
		}
	}

	// Frame numbers, as Generic's *_FRAME constants.
	public class FrameType
	{
		public const int MAINFRAME = 0 ;
		public const int LEFTFRAME = 1 ;
		public const int TOPFRAME = 2 ;
		public const int RIGHTFRAME = 3 ;
		public const int BOTTOMFRAME = 4 ;
		public const int TIMEOUT = 5 ;
	}

	// Control types, as the case labels of Form.MakeForm.
	public class FenmeroControlType
	{
		public const int FENMERO_CTRL_LABEL = 84 ;
		public const int FENMERO_CTRL_EDIT = 68 ;
		public const int FENMERO_CTRL_PASSWORD = 17741 ;		// the multi-line edit, a TextBox too
		public const int FENMERO_CTRL_BITMAP = 16973 ;		// icon: Image or HyperLink
		public const int FENMERO_CTRL_WINPICTR = 16947 ;		// PictureControl
		public const int FENMERO_CTRL_BUTTON = 20546 ;
		public const int FENMERO_CTRL_CHECKBOX = 22594 ;
		public const int FENMERO_CTRL_RADIOBUTTON = 21058 ;
		public const int FENMERO_CTRL_DATEPICK = 17488 ;
		public const int FENMERO_CTRL_COMBOBOX = 17218 ;
		public const int FENMERO_CTRL_COMBOBOX1 = 17221 ;
		public const int FENMERO_CTRL_SELECTLIST = 19522 ;
		public const int FENMERO_CTRL_LISTCTRL = 18258 ;
		public const int FENMERO_CTRL_TABCTRL = 21570 ;
		public const int FENMERO_CTRL_TABLECTRL = 22359 ;		// generic box
	}
}
