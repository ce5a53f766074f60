namespace Fenmero.Crypt
{
	public class Crypt {
		public const		int CR_ENCRYPT	= 0;
		public const		int CR_DECRYPT	= 1;

		private			long				lKey;	// Key changing with each char
		private			long				iSalt;	// Salt changing with each char

        /// <summary>
        /// Each char keeps only its low byte. State starts from the key length, then encrypting a
        /// copy of the key advances it; that ciphertext is discarded.
        /// </summary>
        public Crypt(char[] key)
        {
            byte[] bytes = new byte[key.Length];

            for (int i = 0; i < key.Length; i++)
            {
                bytes[i] = (byte)key[i];
            }

			// Init key value
            DoCrypt(null, key.Length, 0);

			// Encrypt seed to init (give better distribution of character)
            DoCrypt(bytes, key.Length, 0);
        }


		private long			mod26(long val) {
			while (val >= 26 * 100)		val -= 26 * 100;
			while (val >= 26 * 10)		val -= 26 * 10;
			while (val >= 26)			val -= 26;
			while (val < 0)				val += 26;

			return val;
		}

		private long			mod95(long val) {
			while (val >= 95 * 100)		val -= 95 * 100;
			while (val >= 95 * 10)		val -= 95 * 10;
			while (val >= 95)			val -= 95;
			while (val < 0)				val += 95;

			return val;
		}

		public void	DoCrypt(byte[] bptr, long len, long decrypt)
		{
			long a;
			long i = 0;

			if (bptr == null)
			{	// Init variables
				lKey  = len;	// Init value for Key
				iSalt = len;	// Init salt
				return;
			}

			while (len-- > 0)
			{
				a = bptr[i];
				
				// Chars outside 32..126 are written back unchanged and leave key and salt
				// untouched.
				if (a >= 32 && a <= 126)
				{	// Only valid ANCII characters in the range 32 - 126
					lKey &= 0x1FFFFFFF;			// Max 29 bits 536870912L
					// lKey stays below 2^29, so lKey % 95 is 0..94 and the output stays 32..126.
					// Example: lKey % 95 = 10 with 'A' (65) gives mod95(-23) + 32 = 104, and the
					// same key state maps 104 back to 65.
					if ((lKey & 0x10000000) == 0x10000000)
						lKey ^= 0x40A001L;
					
					// Shift key in range 0-95 then adjusted to ANCII range 32-127
					a = mod95((lKey % 95)- (a - 32)) + 32;

					// Advance salt
					if (++iSalt >= 20857)
						iSalt = 0;						// Restart if counter to high

					// Scramble key by changing key, current char, and salt
					lKey +=	lKey + a + bptr[i] + iSalt;

					// Both modes add the plaintext char here, so encrypt and decrypt advance the
					// key identically.
					lKey += (decrypt == CR_DECRYPT) ? a : bptr[i];
				}

				bptr[i] = (byte) a;
				i++;
			}
    	}
    }
}
