/*
 * Reports whole minutes elapsed since the last SetTime call, by local clock time.
 */
using System;

namespace Fenmero.Connect
{
	class FENMEROTime
	{
		DateTime	m_last;

		public FENMEROTime( Int32 nValue )
		{
			SetTime();
		}

		public void SetTime()
		{
			m_last = DateTime.Now ;
		}

		public Int32 Diff()
		{
			TimeSpan t = new TimeSpan( DateTime.Now.Ticks - m_last.Ticks );

			// Truncates: 119 seconds gives 1.
			return (Int32)t.TotalMinutes ;
		}
	}


}
