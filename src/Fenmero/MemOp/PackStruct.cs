/*
 * Builds outgoing protocol packets and decodes incoming ones as flat byte buffers. Builders
 * serialize an 80-byte ProtoFld header and payload structures with ToByte and place them at fixed
 * offsets. Decoders copy fixed-size slices into scratch arrays, using offsets and counts stored in
 * the header, and pass each slice to a structure's FromByte. Every copy goes through MemCopy,
 * which zero-pads short sources. The static Extract*Items methods read counted lists of
 * zero-terminated strings from a texts block.
 */
#pragma warning disable 29

using Fenmero.Structs;

namespace Fenmero.MemOp
{
	// Extract and combine protocol structures
	// Extract and combine data structures
	// Parse resultant packets - windows, controls, fonts, colors
	class PackStruct
	{
		/// <summary>
		/// Copies count bytes and zero-fills whatever src cannot supply: a 5-byte src with srcIndex
		/// 2 and count 6 copies 3 bytes, then writes 3 zeros. Null arrays or a dstIndex outside
		/// 0..dst.Length are logged to the current session's log, and nothing is written.
		/// </summary>
		public static unsafe void MemCopy( byte[] src, int srcIndex, byte [] dst, long dstIndex, long count)
		{

			if( src == null )
			{
				QUARARIX.Global.m_cCommon[ QUARARIX.Global.GetSessionIndex() ].m_log.ErrorString( "src == null ***************" ) ;
				return ;
			}

			if( dst == null )
			{
				QUARARIX.Global.m_cCommon[ QUARARIX.Global.GetSessionIndex() ].m_log.ErrorString( "dst == null ***************" ) ;
				return ;
			}

			if( dstIndex < 0 || dstIndex > dst.Length )
			{
				QUARARIX.Global.m_cCommon[ QUARARIX.Global.GetSessionIndex() ].m_log.ErrorString( "dstIndex out of range ***************" ) ;
				return ;
			}

			// An overrunning count is logged and shrunk to the room left in dst, which truncates
			// the copy.
			if( dst.Length < dstIndex + count )
			{
				QUARARIX.Global.m_cCommon[ QUARARIX.Global.GetSessionIndex() ].m_log.ErrorString( "dst.Length < dstIndex + count ***************" ) ;
				QUARARIX.Global.m_cCommon[ QUARARIX.Global.GetSessionIndex() ].m_log.ErrorString( dst.Length.ToString() + " " + dstIndex.ToString() + " " + count.ToString()  ) ;
				count = dst.Length - dstIndex ;
			}

			// A negative srcIndex, or one past the end, gives srcLen 0, so the whole range becomes
			// zeros.
			long srcLen = (long)src.Length - srcIndex ;
			if( srcIndex < 0 || srcLen < 0 )
				srcLen = 0 ;
			if( srcLen > count )
				srcLen = count ;

			// Empty arrays return before the zero fill, leaving dst untouched.
			if( dst.Length <= 0 || src.Length <= 0 )
				return ;

			unsafe
			{
				fixed( byte * pSrc=src, pDst=dst)
				{
					byte *s, d ;

					int ind = 0 ;
					for( d=pDst+dstIndex,s=pSrc+srcIndex,ind=0; ind<srcLen; d++,s++,ind++ )
						*d = *s ;

					// clear left over bytes
					for( ; ind<count; d++,ind++ )
						*d = 0x0 ;

				}
			}
		}

		public byte[] MakeBootPacket( ProtoFld p, BootDesc b )
		{
			// The 80-byte header goes at 0 and the 1118-byte boot descriptor at 80.
			byte[] dst = new byte[1118 + 80] ;
			byte[] cbyte = p.ToByte(),
				   tbyte = b.ToByte() ;

			MemCopy( cbyte, 0, dst, 0, 80 ) ;
			MemCopy( tbyte, 0, dst, 80, 1118 ) ;

			return dst ;
		}

		public byte[] MakeDisconnectPacket( ProtoFld p )
		{
			byte[] dst = new byte[80] ;
			byte[] cbyte = p.ToByte();

			MemCopy( cbyte, 0, dst, 0, 80 ) ;

			return dst ;
		}

		public static int MAKELONG( ushort nLow, ushort nHigh )
		{
			int retVal ;

			// Example: low 0x0001 and high 0x0002 give 0x00020001; a high word of 0x8000 or more
			// makes the int negative.
			retVal = nLow | ( nHigh << 16 );
			
			return retVal ;
		}

		// Macros to extract RGB components from a ulong
		public static byte GetRValue( ulong rgb ) 
		{
			byte retVal ;

			// Red is the lowest byte, green the next, blue the third: 0x00FF8040 gives R 0x40, G
			// 0x80, B 0xFF.
			retVal = ((byte)rgb) ;

			return retVal ;
		}

		public static byte GetGValue( ulong rgb ) 
		{
			byte retVal ;

			retVal = ((byte)(((ushort)(rgb)) >> 8)) ;

			return retVal ;
		}

		public static byte GetBValue( ulong rgb ) 
		{ 
			byte retVal;

			retVal = ((byte)((rgb)>>16)) ;

			return retVal ;
		}

		public static ushort HIWORD( uint nValue )
		{
			ushort retVal ;

			retVal = (ushort) ( nValue >> 16 ) ;
			return retVal;
		}
											


		// Input ( controls, texts ), output ( bytes )
		public byte[] MakeControlPacket( ProtoFld p, Event e, FenmeroControl[] controls, byte[] btTexts )
		{
			// Only controls with bModified set are sent. One pass counts them to size the buffers,
			// and a second serializes each as a 20-byte record. Layout: 80-byte header, 12-byte
			// event at 80, records at 92, then texts.
			int ind = 0,
				controlCount = 0, 
				controlLen = 0 ;
			int retLen=0 ;

			if( btTexts != null )
				retLen = controlLen = btTexts.Length ;

			if( controls != null )
			{
				for( ind=0; ind<controls.Length; ind++ )
				{
					if( controls[ind].bModified != false )
					{
						controlCount++ ;
					}
				}
			}
	
			ControlData  cd = new ControlData() ;

			byte[]		 btControl = new byte[controlCount * 20],
						 cdBytes ;

			int			 cdOffset=0 ;
			if( controls != null )
			{
				for( ind=0; ind<controls.Length; ind++ )
				{
					if( controls[ind].bModified != false )
					{
						cd.nCtrlID = controls[ind].nCtrlID ;
						cd.nTextOffset = controls[ind].nTextOffset;
						cd.dwState = MAKELONG( (ushort)controls[ind].dwStateLow, (ushort)controls[ind].dwStateHigh );

						cdBytes = cd.ToByte() ;
						MemCopy( cdBytes, 0, btControl, cdOffset, 20 ) ;

						cdOffset += 20 ;
					}
				}
			}
				
			// Example: 3 modified controls and 50 text bytes give 50 + 80 + 12 + 60 = 202 bytes,
			// with texts at 92 + 60 = 152.
			retLen += 80 ; 
			retLen += 12 ; 
			retLen += 20 *controlCount ;

			byte[] retBytes = new byte[retLen] ;
		
			// This changes the caller's header in place; these fields must be set before p.ToByte
			// below so the header carries the final counts and offsets.
			p.nOpCode = 5 ;
			p.nUnionVar = p.nStructSize = (short) 80 ;

			p.nControls = controlCount ;
			p.nOffsetControls = 92 ;
			p.nOffsetTexts = p.nOffsetControls + cdOffset ;

			MemCopy( p.ToByte(), 0, retBytes, 0, 80) ;
			MemCopy( e.ToByte(), 0, retBytes, 80, 12) ;
			MemCopy( btControl, 0, retBytes, p.nOffsetControls, cdOffset ) ;
			MemCopy( btTexts, 0, retBytes, p.nOffsetTexts, controlLen ) ;

			return retBytes ;
		}
				
		public ControlData[] ExtractControls( ProtoFld p, byte[] btData) 
		{
			// Reads the 20-byte records that MakeControlPacket writes; missing bytes come back as
			// zeros.
			ControlData[] retValue = new ControlData[p.nControls];
			byte[]		  btControl	= new byte[20] ;
			int			  offset = p.nOffsetControls ;

			for( int ind=0; ind<p.nControls; ind++ )
			{
				MemCopy( btData, offset, btControl, 0, 20 ) ;
				ControlData c = new ControlData() ;
				c.FromByte( btControl ) ;

				retValue[ind] = c ;

				offset += 20 ;
			}

			return retValue ;
		}

		public LoadDesc ExtractLoadPacket( ProtoFld p, byte[] btSrc )
		{
			LoadDesc retValue = new LoadDesc() ;
			byte[] ld = new byte[470] ;

			// The load descriptor's offset is carried in nExecCmd.
			MemCopy( btSrc, p.nExecCmd, ld, 0, 470 ) ;

			retValue.FromByte( ld ) ;

			return retValue ;
		}

		public byte[] MakeLoadPacket( ProtoFld p, LoadDesc l )
		{
			byte[] dst = new byte[550] ;
			byte[] cbyte = p.ToByte(),
				   tbyte = l.ToByte() ;

			MemCopy( cbyte, 0, dst, 0, 80 ) ;
			MemCopy( tbyte, 0, dst, 80, 470 ) ;

			return dst ;
		}

		public ProtoFld ParseResult( byte[] btResult )
		{
			ProtoFld value = new ProtoFld() ;

			value.FromByte( btResult ) ;
			return value ;
		}

		public WindowDesc GetWindow( ProtoFld krp, byte[] btResult )
		{
			byte[]		btWindow = new byte[224] ;
			WindowDesc w= new WindowDesc();

			// The window descriptor's offset is carried in nUnionVar.
			MemCopy( btResult, krp.nUnionVar, btWindow, 0, 224 ) ;
			w.FromByte( btWindow ) ;
			return w ;
		}


		public FenmeroFont[] GetFonts( ProtoFld krp, byte[] btResult )
		{
			FenmeroFont[]	value = new FenmeroFont[krp.nFonts];

			byte[]		btFont = new byte[38] ;
			int			offset=0;

			for( int ind=0;ind<krp.nFonts;ind++ )
			{
				MemCopy( btResult, krp.nOffsetFonts+offset, btFont, 0, 38 ) ;
				FenmeroFont	num = new FenmeroFont();
				
				num.FromByte( btFont ) ;

				value[ind] = num ;

				offset += 38 ;
			}

			return value ;
		}

		public FenmeroColor[] GetColors( ProtoFld krp, byte[] btResult )
		{
			FenmeroColor[]	value = new FenmeroColor[krp.nColors];
			byte[]		btColor = new byte[6];
			int			offset=0;

			for( int ind=0;ind<krp.nColors;ind++)
			{
				MemCopy( btResult, krp.nOffsetColors+offset, btColor, 0, 6 ) ;
				FenmeroColor num = new FenmeroColor();
				
				num.FromByte( btColor ) ;

				value[ind] = num ;

				offset += 6 ;
			}

			return value;
		}


		public FenmeroControl[] GetControls( ProtoFld krp, byte[] btResult )
		{
			// Incoming control records are 30 bytes, unlike the 20-byte ControlData records sent
			// out.
			FenmeroControl[] retValue = new FenmeroControl[krp.nControls];
			byte []		 btControl = new byte[30] ;
			
			byte []		 texts = null;

			int			 offset=0;
			// All bytes from nOffsetTexts to the end form the texts block given to each FromByte;
			// it stays null when none follow.
			int			 txtLen = btResult.Length - krp.nOffsetTexts;
			if( txtLen > 0 )
			{
				texts = new byte[txtLen] ;
				MemCopy( btResult, krp.nOffsetTexts, texts, 0, txtLen ) ;
			}

			for( int ind=0;ind<krp.nControls;ind++)
			{
				MemCopy( btResult, krp.nOffsetControls+offset, btControl, 0, 30 ) ;
				FenmeroControl	wc = new FenmeroControl();

				wc.FromByte( btControl, texts ) ;

				retValue[ind] = wc ;

				offset += 30 ;
			}

			return retValue;
		}

		// Extract FenmeroGrid structures from iBindTrip
		public FenmeroGrid[] GetGridDesc( ProtoFld krp, byte[] btResult )
		{
			// Grid rows are consecutive 61-byte records starting at nOffsetGridCtrl.
			FenmeroGrid[] retValue = new FenmeroGrid[krp.nGridRows];
			byte [] btFenmeroGrid = new byte[61] ;
			int offset = 0;

			for( int ind=0; ind<krp.nGridRows; ind++)
			{
				MemCopy( btResult, krp.nOffsetGridCtrl+offset, btFenmeroGrid, 0, 61 ) ;
				FenmeroGrid g = new FenmeroGrid();
				offset += 61 ;

				g.FromByte( btFenmeroGrid );

				retValue[ind] = g;
			}

			return retValue;
		}


		// Extract list items out of texts packet
		public static unsafe string[] ExtractListItems( int nTextOffset, byte[] btTexts )
		{
			// At nTextOffset there is a 4-byte int count in machine byte order, then that many
			// zero-terminated strings. Example on a little-endian machine: bytes
			// 2,0,0,0,'a','b',0,'c',0 give "ab" and "c", with offset moving 4, 7, 9.
			string[] retVal ;

			if( btTexts == null || nTextOffset < 0 || nTextOffset > btTexts.Length - sizeof( int ) )
				return new string[0] ;

			unsafe
			{
				fixed( byte *p = btTexts )
				{
					int offset=0 ;
					int count=0 ;

					offset += nTextOffset ;

					count = *( ( int *) ( p+offset ) );
					offset += sizeof( int );

					if( count < 0 )
						count = 0 ;
					// Each string needs at least its terminator byte, so count cannot usefully
					// exceed the bytes left.
					if( count > btTexts.Length - offset )
						count = btTexts.Length - offset ;

					retVal = new string[count];

					for( int ind=0; ind<count; ind++ )
					{
						// find length
						int len = 0;
						int cb ;
						// Once offset passes the buffer end, len is 0 and the remaining entries
						// become empty strings.
						for( cb = offset; cb < btTexts.Length && p[cb]!=0; cb++ )
							len++ ;

						// copy out
						string s ;
						byte[] str = new byte[len];
						MemCopy( btTexts, offset, str, 0, len ) ;

						// convert to string
						s = CvtAnsiToString.Cvt( str ) ;
						retVal[ind]= s;
						
						// skip the \0
						offset += len+1;
					}
				}
			}

			return retVal;
		}

		public static unsafe  string[] ExtractGridItems( int nTextOffset, byte[] btTexts, int nCols )
		{
			// Same layout as ExtractListItems, but count is rows of nCols strings each, stored row
			// by row: 2 rows of 3 columns give 6 strings.
			string[] retVal ;

			if( btTexts == null || nTextOffset < 0 || nTextOffset > btTexts.Length - sizeof( int ) )
				return new string[0] ;

			unsafe
			{
				fixed( byte *p = btTexts )
				{
					int offset=0 ;
					int count=0 ;

					offset += nTextOffset ;

					count = *( ( int *) ( p+offset ) );
					offset += sizeof( int );

					// An nCols of 0 or less gives an empty array and avoids dividing by zero;
					// otherwise count * nCols is kept within the bytes left.
					if( count < 0 || nCols <= 0 )
						count = 0 ;
					else if( count > ( btTexts.Length - offset ) / nCols )
						count = ( btTexts.Length - offset ) / nCols ;

					retVal = new string[count*nCols];

					for( int ind=0; ind<count*nCols; ind++ )
					{
						// find length
						int len = 0;
						int cb ;
						for( cb = offset; cb < btTexts.Length && p[cb]!=0; cb++ )
							len++ ;

						// copy out
						string s ;
						byte[] str = new byte[len];
						MemCopy( btTexts, offset, str, 0, len ) ;

						// convert to string
						s = CvtAnsiToString.Cvt( str ) ;
						retVal[ind]= s;
						
						// skip the \0
						offset += len+1;
					}
				}
			}

			return retVal;
		}
		public static unsafe  string[] ExtractComboItems( int nTextOffset, byte[] btTexts )
		{
			// Like ExtractListItems, but the strings begin 35 bytes after the count.
			string[] retVal ;

			if( btTexts == null || nTextOffset < 0 || nTextOffset > btTexts.Length - sizeof( int ) )
				return new string[0] ;

			unsafe
			{
				fixed( byte *p = btTexts )
				{
					int offset=0 ;
					int count=0 ;

					offset += nTextOffset ;

					// skip the SHCT in the packet
					count = *( ( int *) ( p+offset ) );
					offset += sizeof( int );
					offset += 35;

					// If the 35-byte skip runs past the end, count turns negative, so the array
					// below is empty and the loop never runs.
					if( count > btTexts.Length - offset )
						count = btTexts.Length - offset ;

					if( count < 0 )
						retVal = new string[0];
					else
						retVal = new string[count];

					for( int ind=0; ind<count; ind++ )
					{
						// find length
						int len = 0;
						int cb ;
						for( cb = offset; cb < btTexts.Length && p[cb]!=0; cb++ )
							len++ ;

						// copy out
						string s ;
						byte[] str = new byte[len];
						MemCopy( btTexts, offset, str, 0, len ) ;

						// convert to string
						s = CvtAnsiToString.Cvt( str ) ;
						retVal[ind]= s;
						
						// skip the \0
						offset += len+1;
					}
				}
			}

			return retVal;
		}
	}
}
