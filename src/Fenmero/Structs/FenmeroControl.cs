using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Fenmero.Structs
{
	/// <summary>
	/// A control of a loaded dialog: 30 bytes on the wire, plus what the page builds for it.
	/// </summary>
	public class FenmeroControl
	{
		public int nCtrlID ;
		public int nType ;
		public uint nParentID ;
		public int x ;
		public int y ;
		public int cx ;
		public int cy ;
		public int dwFlags1 ;
		public int nClrf ;
		public int nClrb ;
		public int nFont ;
		public short dwStateLow ;
		public short dwStateHigh ;
		public int nTextOffset ;
		public string sText = "" ;

		// Page side
		public bool bModified ;
		public bool bVisible ;
		public Control control ;
		public Table table ;
		public TableCell cell ;
		public TableRow[] spc_rows ;
		public int nColSpan ;
		public int nRowSpan ;
		public int nTableCell ;
		public int nTableRow ;

		// btTexts is the text block of the answer; nTextOffset points into it.
		public void FromByte( byte[] b, byte[] btTexts )
		{
			nCtrlID = WireField.GetInt( b, 0 ) ;
			nType = (ushort)WireField.GetShort( b, 4 ) ;
			nParentID = (ushort)WireField.GetShort( b, 6 ) ;
			x = WireField.GetShort( b, 8 ) ;
			y = WireField.GetShort( b, 10 ) ;
			cx = WireField.GetShort( b, 12 ) ;
			cy = WireField.GetShort( b, 14 ) ;
			dwFlags1 = WireField.GetInt( b, 16 ) ;
			nClrf = b[20] ;
			nClrb = b[21] ;
			nFont = b[22] ;
			dwStateHigh = WireField.GetShort( b, 24 ) ;
			nTextOffset = WireField.GetInt( b, 26 ) ;
			sText = nTextOffset >= 0 ? WireField.GetStr( btTexts, nTextOffset, -1 ) : "" ;
			bVisible = ( dwFlags1 & 0x00800000 ) == 0 ;
		}
	}
}
