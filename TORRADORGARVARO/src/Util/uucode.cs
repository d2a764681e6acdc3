using System.IO;

namespace TORRADOR.GARVARO.Util
{
	/// <summary>
	/// Unix-to-Unix encoding of binary data as printable text: lines of up to 45 bytes, each led by
	/// its length character, closed by an empty line ("`").
	/// </summary>
	public class uucode
	{
		private const int LINE_BYTES = 45;

		private static byte Enc(int c)
		{
			// Zero is written as '`' rather than a space, so no line ends in blanks.
			c &= 0x3F;
			return (byte)(c == 0 ? '`' : c + ' ');
		}

		private static int Dec(byte c)
		{
			return (c - ' ') & 0x3F;
		}

		public static bool uuencode(byte[] data, uint length, ref byte[] encoded, ref uint encodedLength)
		{
			if (data == null || length > data.Length)
				return false;
			MemoryStream stm = new MemoryStream();
			for (int iLine = 0; iLine < length; iLine += LINE_BYTES)
			{
				int n = (int)System.Math.Min(LINE_BYTES, length - iLine);
				stm.WriteByte(Enc(n));
				for (int i = iLine; i < iLine + n; i += 3)
				{
					int b0 = data[i];
					int b1 = i + 1 < iLine + n ? data[i + 1] : 0;
					int b2 = i + 2 < iLine + n ? data[i + 2] : 0;
					stm.WriteByte(Enc(b0 >> 2));
					stm.WriteByte(Enc((b0 << 4) | (b1 >> 4)));
					stm.WriteByte(Enc((b1 << 2) | (b2 >> 6)));
					stm.WriteByte(Enc(b2));
				}
				stm.WriteByte((byte)'\n');
			}
			stm.WriteByte(Enc(0));
			stm.WriteByte((byte)'\n');
			encoded = stm.ToArray();
			encodedLength = (uint)encoded.Length;
			return true;
		}

		public static bool uudecode(byte[] encoded, ref byte[] data, ref uint length)
		{
			if (encoded == null)
				return false;
			MemoryStream stm = new MemoryStream();
			int pos = 0;
			while (pos < encoded.Length)
			{
				// Line breaks of either kind between lines are passed over.
				if (encoded[pos] == '\r' || encoded[pos] == '\n')
				{
					pos++;
					continue;
				}
				int n = Dec(encoded[pos++]);
				if (n == 0)
					break;
				for (int done = 0; done < n; done += 3, pos += 4)
				{
					if (pos + 4 > encoded.Length)
						return false;
					int c0 = Dec(encoded[pos]), c1 = Dec(encoded[pos + 1]);
					int c2 = Dec(encoded[pos + 2]), c3 = Dec(encoded[pos + 3]);
					stm.WriteByte((byte)((c0 << 2) | (c1 >> 4)));
					if (done + 1 < n)
						stm.WriteByte((byte)((c1 << 4) | (c2 >> 2)));
					if (done + 2 < n)
						stm.WriteByte((byte)((c2 << 6) | c3));
				}
			}
			data = stm.ToArray();
			length = (uint)data.Length;
			return true;
		}
	}
}
