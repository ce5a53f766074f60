/*
 * Converts between zero-terminated byte buffers and strings at one byte per char, and cleans
 * display text: carriage returns become spaces, line feeds are dropped, and single ampersands are
 * removed while doubled ones collapse to one.
 */
using System;

namespace Fenmero.MemOp
{
	class CvtAnsiToString
	{
		public static string Cvt(byte[] b )
		{
			int ind=0 ;

			for( ind=0; ind<b.Length && b[ind]!=0; ind++ )
				;

			char[] c = new char[ind] ;

			for( int i=0; i<ind && b[i]!=0; i++ )
				c[i] = ( char ) b[i];

			return new String(c) ;
		}

		public static byte[] Cvt( char[] c )
		{
			byte[] retVal ;
			int num = c.GetLength(0) ;

			retVal = new byte[num] ;

			for( int ind=0; ind<num; ind++ )
				retVal[ind] = ( byte ) c[ind] ;

			return retVal ;
		}

		public static string StripCRLF( string s )
		{
			int count = s.Length ;
			string ret = "" ;
			
			for( int ind=0; ind<count; ind++ )
			{
				if( s[ind] == '\r' )
					ret += ' ' ;
				else if( s[ind] != '\n' )
					ret += s[ind] ;
			}

			return ret ;
		}

		public static string StripAnd( string s )
		{
			string retVal = "" ;
			
			// protect escaped && with a temp marker
			retVal = s;
			// Example: "A&&B&C" becomes "A@@@BC", then "A&BC".
			retVal = retVal.Replace( "&&", "@@@" );

			// strip off all remaining &
			retVal = retVal.Replace( "&", "" );

			// convert back temp
			retVal = retVal.Replace( "@@@", "&" );

			return retVal ;
		}

	}
}
