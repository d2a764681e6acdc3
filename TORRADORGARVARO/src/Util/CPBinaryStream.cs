using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace TORRADOR.GARVARO.Util
{
	/// <summary>
	/// Summary description for CPBinaryStream.
	/// </summary>
    public class CPBinaryStream : Stream
	{
		/// <summary>
		/// Hard Way: Helper routines: copies a GUID...
		/// </summary>
		/// <param name="stm"></param>
		/// <param name="theGuid"></param>
		/// <returns></returns>
        [DllImport("ole32.dll",CharSet=CharSet.Unicode)]
        public static extern int WriteClassStm(IStream stm, ref Guid theGuid);

		/// <summary>
		/// Hard Way: Helper routines: reads a GUID...
		/// </summary>
		/// <param name="stm"></param>
		/// <param name="theGuid"></param>
		/// <returns></returns>
        [DllImport("ole32.dll",CharSet=CharSet.Unicode)]
        public static extern int ReadClassStm(IStream stm, out Guid theGuid);

		/// <summary>
		/// Member variables
		/// </summary>
		/// <param name="m_theStream"></param>
		private IStream m_theStream;
        /// <summary>
        /// Format version, the first short on the stream. The read constructor fills it; the write
        /// constructor writes it but leaves this field at zero.
        /// </summary>
        private short m_uiVersion;
        /// <summary>
        /// Counter of short reads
        /// </summary>
        private int _nEOFs = 0;

		public short Version
		{
			get { return m_uiVersion; }
		}

		public IStream Stream
		{
			get { return m_theStream; }
		}

        /// <summary>
        /// Creates object and reads the version
        /// </summary>
        /// <param name="theStream"></param>
        public CPBinaryStream(IStream theStream)
		{
			m_theStream = theStream;
			// The version short comes first, so it has to be read before any other field.
			Read(out m_uiVersion);
		}

		/// <summary>
		/// Constructor - called when writing.
		/// </summary>
		/// <param name="theStream"></param>
		public CPBinaryStream(IStream theStream, short version)
		{
			try
			{
				m_theStream = theStream;
				// Writes the version short first so a reader built with the one-argument
				// constructor finds it at the start.
				Write(version);
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::constructor(System.Runtime.InteropServices.ComTypes.IStream, short) ",e);
			}
		}

		/// <summary>
		/// Methods.
		/// </summary>
		/// <param name="i">1 element equals one word...</param>
		/// <returns></returns>
		public bool Read(out short i)
		{
			bool bRet = false;
			i = 0;

			try
			{
				byte[] arrData;

				// The two bytes come back in machine byte order, the same order Write(short)
				// produced with BitConverter.
				if (Read(out arrData, sizeof(short)))
				{
					i = BitConverter.ToInt16(arrData, 0);
					bRet = true;
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Read(out short) ", e);
			}

			return bRet;
		}

        /// <summary>
        /// Write a short
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
		public bool Write(short i)
		{
			bool bRet = false;

			try
			{
                System.IntPtr iWrote = new IntPtr(0); // unused

				byte[] arrData = System.BitConverter.GetBytes(i);
				m_theStream.Write(arrData, sizeof(short), iWrote);
				bRet = true;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(short) ", e);
			}

			return bRet;
		}
        /// <summary>
        /// Read a byte
        /// </summary>
        /// <param name="i">value</param>
        /// <returns>result</returns>
        public bool Read(out byte i)
        {
            bool OK = false;
            i = 0;

            try
            {
                byte[] pBytes;
                if (Read(out pBytes, sizeof(byte)))
                {
                    i = pBytes[0];
                    OK = true;
                }
            }
            catch (Exception e)
            {
                GARVAROLogger.Error(e);
            }

            return OK;
        }
        /// <summary>
        /// Write a byte
        /// </summary>
        /// <param name="i">value</param>
        /// <returns>Success</returns>
        public bool Write(byte i)
		{
			bool bRet = false;

			try
			{
                System.IntPtr iWrote = new IntPtr(0); // unused

                // Only the first byte of the two-byte buffer is written, which on a little-endian
                // machine is the byte value itself.
                byte[] arrData = System.BitConverter.GetBytes((short)i);
                m_theStream.Write(arrData, sizeof(byte), iWrote);
                bRet = true;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(int) ", e);
            }

			return bRet;
		}

        /// <summary>
        /// Read a bool
        /// </summary>
        /// <param name="b">value</param>
        /// <returns>success</returns>
        public bool Read(out bool b)
		{
			bool bRet = false;
			b = false;
			
			try
			{
				int i;
                // A bool takes four bytes on the stream, as written by Write(bool). Any nonzero
                // int reads back as true.
                bRet = Read(out i);
				b = (i == 0) ? false : true;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Read(out bool) ", e);
			}

			return bRet;
		}
        /// <summary>
        /// Writes a boolean
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
		public bool Write(bool b)
		{
			bool bRet = false;

			try
			{
                // Goes through Write(int), so true is stored as 1 and false as 0 in four bytes.
                Write(b ? 1 : 0);
				bRet = true;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(bool) ", e);
			}

			return bRet;
		}

        /// <summary>
        /// Read an int
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public bool Read(out int i)
		{
			bool bRet = false;
			i = 0;

			try
			{
				byte[] arrData;

				if (Read(out arrData, sizeof(int)))
				{
					i = BitConverter.ToInt32(arrData, 0);
					bRet = true;
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Read(out int) ", e);
			}

			return bRet;
		}

        /// <summary>
        /// Write an int
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
		public bool Write(int i)
		{
			bool bRet = false;

			try
			{
                System.IntPtr iWrote = new IntPtr(0); // unused

				byte[] arrData = System.BitConverter.GetBytes(i);
                m_theStream.Write(arrData, sizeof(int), iWrote);
				bRet = true;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(int) ", e);
			}

			return bRet;
        }

        /// <summary>
        /// Read an unsigned int
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public bool Read(out uint i)
		{
			bool bRet = false;
			i = 0;

			try
			{
				byte[] arrData;

				// Four bytes, the same width as int, decoded as unsigned.
				if (Read(out arrData, sizeof(int)))
				{
					i = BitConverter.ToUInt32(arrData, 0);
					bRet = true;
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Read(out uint) ", e);
			}

			return bRet;
		}
        /// <summary>
        /// Write an unsigned int
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public bool Write(uint i)
		{
			bool bRet = false;

			try
			{
                System.IntPtr iWrote = new IntPtr(0); // unused

				byte[] arrData = System.BitConverter.GetBytes(i);
                m_theStream.Write(arrData, sizeof(uint), iWrote);
				bRet = true;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(uint) ", e);
			}

			return bRet;
        }

        /// <summary>
        /// Read a long
        /// </summary>
        /// <param name="l"></param>
        /// <returns></returns>
        public bool Read(out long l)
        {
            bool bRet = false;
            l = 0;

            try
            {
                byte[] arrData;

                if (Read(out arrData, sizeof(long)))
                {
                    l = BitConverter.ToInt64(arrData, 0);
                    bRet = true;
                }
            }
            catch (Exception e)
            {
                GARVAROLogger.Error("CPBinaryStream::Read(out long) ", e);
            }

            return bRet;
        }

        /// <summary>
        /// Write a long
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public bool Write(long l)
        {
            bool bRet = false;

            try
            {
                System.IntPtr iWrote = new IntPtr(0); // unused

                byte[] arrData = System.BitConverter.GetBytes(l);
                m_theStream.Write(arrData, sizeof(long), iWrote);
                bRet = true;
            }
            catch (Exception e)
            {
                GARVAROLogger.Error("CPBinaryStream::Write(long) ", e);
            }

            return bRet;
                        
        }

        /// <summary>
        /// Read a double
        /// </summary>
        /// <param name="dbl"></param>
        /// <returns></returns>
        public bool Read(out double dbl)
        {
            bool bRet = false;
            dbl = 0;

            try
            {
                byte[] arrData;

                if (Read(out arrData, sizeof(double)))
                {
                    dbl = BitConverter.ToDouble(arrData, 0);
                    bRet = true;
                }
            }
            catch (Exception e)
            {
                GARVAROLogger.Error("CPBinaryStream::Read(out double) ", e);
            }

            return bRet;
        }

        /// <summary>
        /// Write a double
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public bool Write(double dbl)
        {
            bool bRet = false;

            try
            {
                System.IntPtr iWrote = new IntPtr(0); // unused

                byte[] arrData = System.BitConverter.GetBytes(dbl);
                m_theStream.Write(arrData, sizeof(double), iWrote);
                bRet = true;
            }
            catch (Exception e)
            {
                GARVAROLogger.Error("CPBinaryStream::Write(double) ", e);
            }

            return bRet;

        }

		/// <summary>
        /// Read DateTime
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		public bool Read(out System.DateTime dt)
		{
            bool bRet = false;

            try
            {
                short yr;
                short mo;
                short dow;
                short dy;
                short hr;
                short min;
                short sec;
                short millis;

                // Eight shorts in SYSTEMTIME order: year, month, day of week, day, hour, minute,
                // second, milliseconds. Write(DateTime) uses the same order.
                if (Read(out yr) &&
                    Read(out mo) &&
                    Read(out dow) &&
                    Read(out dy) &&
                    Read(out hr) &&
                    Read(out min) &&
                    Read(out sec) &&
                    Read(out millis))
                {
                    // Any field out of range is replaced by the matching field of the default
                    // DateTime, 0001-01-01 00:00:00.000.
                    System.DateTime dtMinimum = new System.DateTime();

                    if (yr < 1 || yr > 9999)
                    {
                        yr = (short)dtMinimum.Year;
                    }

                    if (mo < 1 || mo > 12)
                    {
                        mo = (short)dtMinimum.Month;
                    }

                    // The day of week is checked but never used to build the value.
                    if (dow < 0 || dow > 6)
                    {
                        dow = (short)dtMinimum.DayOfWeek;
                    }

                    if (dy < 1 || dy > 31)
                    {
                        dy = (short)dtMinimum.Day;
                    }

                    if (hr < 0 || hr > 23)
                    {
                        hr = (short)dtMinimum.Hour;
                    }

                    if (min < 0 || min > 59)
                    {
                        min = (short)dtMinimum.Minute;
                    }

                    if (sec < 0 || sec > 59)
                    {
                        sec = (short)dtMinimum.Second;
                    }

                    if (millis < 0 || millis > 999)
                    {
                        millis = (short)dtMinimum.Millisecond;
                    }


                    // A day in range 1 to 31 can still be invalid for its month, for example 31 in
                    // April. That throws, and the catch returns the default date.
                    dt = new System.DateTime((int)yr, (int)mo, (int)dy, (int)hr, (int)min, (int)sec, (int)millis);
                }
                else
                {
                    // A short read gives the default DateTime, and the method reports failure.
                    dt = new DateTime();
                    return false;
                }
				
				bRet = true;
            }
			catch (Exception e)
			{
                GARVAROLogger.Error("CPBinaryStream::Read(out DateTime) ", e);
                dt = new DateTime();
			}

			return bRet;
		}
		
        /// <summary>
        /// Write DateTime
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
		public bool Write(System.DateTime dt)
		{
			bool OK = false;
			try
			{
                // Sixteen bytes in all. DayOfWeek is written only to keep the SYSTEMTIME layout.
                if (Write((short)dt.Year) &&
                    Write((short)dt.Month) &&
                    Write((short)dt.DayOfWeek) &&
                    Write((short)dt.Day) &&
                    Write((short)dt.Hour) &&
                    Write((short)dt.Minute) &&
                    Write((short)dt.Second) &&
                    Write((short)dt.Millisecond))
                {
                    OK = true;
                }
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(DateTime) ", e);
			}
			return OK;
		}

        /// <summary>
        /// Read a SystemTime struct
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public bool Read(out SystemTime dt)
        {
            bool bRet = false;
            dt = new SystemTime();

            try
            {
                short wYear;
                short wMonth;
                short wDayOfWeek;
                short wDay;
                short wHour;
                short wMinute;
                short wSecond;
                short wMilliseconds;

                if (Read(out wYear) &&
                    Read(out wMonth) &&
                    Read(out wDayOfWeek) &&
                    Read(out wDay) &&
                    Read(out wHour) &&
                    Read(out wMinute) &&
                    Read(out wSecond) &&
                    Read(out wMilliseconds))
                {
                    // The fields are copied only when all eight shorts were read. Otherwise the
                    // struct keeps its default values, but success is still reported.
                    dt.wYear = wYear;
                    dt.wMonth = wMonth;
                    dt.wDayOfWeek = wDayOfWeek;
                    dt.wDay = wDay;
                    dt.wHour = wHour;
                    dt.wMinute = wMinute;
                    dt.wSecond = wSecond;
                    dt.wMilliseconds = wMilliseconds;
                }

                bRet = true;
            }
            catch (Exception e)
            {
                GARVAROLogger.Error("CPBinaryStream::Read(out SystemTime) ", e);
            }

            return bRet;
        }

        /// <summary>
        /// Write a SystemTime struct
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public bool Write(SystemTime dt)
        {
            bool bRet = false;

            try
            {
                if (Write(dt.wYear) &&
                    Write(dt.wMonth) &&
                    Write(dt.wDayOfWeek) &&
                    Write(dt.wDay) &&
                    Write(dt.wHour) &&
                    Write(dt.wMinute) &&
                    Write(dt.wSecond) &&
                    Write(dt.wMilliseconds))
                {
                    bRet = true;
                }
            }
            catch (Exception e)
            {
                GARVAROLogger.Error("CPBinaryStream::Write(SystemTime) ", e);
            }

            return bRet;
        }

		/// <summary>
		/// Read a size...
		/// </summary>
		/// <param name="sz"></param>
		/// <returns></returns>
		public bool Read(out Size sz)
		{
			bool bRet = false;
			sz = new Size(0, 0);

			try
			{
				int width;
				int height;

				// Width then height, each a four-byte int.
				if (Read(out width) &&
				    Read(out height))
				{
					sz = new Size(width, height);
					bRet = true;
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Read(out Size) ", e);
			}

			return bRet;
		}

		/// <summary>
		/// Write a size...
		/// </summary>
		/// <param name="sz"></param>
		/// <returns></returns>
		public bool Write(Size sz)
		{
			bool bRet = false;

			try
			{
				if (Write(sz.Width) && 
					Write(sz.Height))
				{
					bRet = true;
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(Size) ", e);
			}

			return bRet;
		}
		/// <summary>
		/// Read a Guid - hard way since the stream is in.
		/// </summary>
		/// <param name="theGuid"></param>
		/// <returns></returns>
		public bool Read(out Guid theGuid)
		{
			// The GUID is read through ole32 ReadClassStm, the counterpart of WriteClassStm in
			// Write(Guid); it fails unless ReadClassStm returns S_OK.
			return ReadClassStm(m_theStream, out theGuid) == 0;
		}

		/// <summary>
		/// Write a Guid...
		/// </summary>
		/// <param name="_guid"></param>
		/// <returns></returns>
		public bool Write(Guid _guid)
		{
			bool bRet = false;

			try
			{
				WriteClassStm(m_theStream, ref _guid);
				bRet = true;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(Guid) ", e);
			}

			return bRet;
		}

		/// <summary>
		/// Read an Array of bytes - the basic bit read routine.
		/// </summary>
		/// <param name="pv"></param>
		/// <param name="nCount"></param>
		/// <returns></returns>

        public unsafe bool Read(out byte[] pv, int nCount)
		{
			bool bRet = false;
			
			pv = null;

			try
			{
				// Basic read routine that every typed read goes through.
				byte[] arrRead = new byte[nCount];

				int iRead;
				// The byte count comes back through a pointer to a local, which is why the method
				// is unsafe.
				m_theStream.Read(arrRead, nCount, new IntPtr(&iRead));

				// Hand out the buffer only when it was filled
				if (iRead == nCount)
				{
					pv = arrRead;
					bRet = true;
				}
				// The first short read is not logged
				else if (++_nEOFs > 1)
				{
					GARVAROLogger.Error("EOF");
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Read(out byte[], int) ", e);
			}

			return bRet;
		}

		/// <summary>
		/// Write...
		/// </summary>
		/// <param name="pv"></param>
		/// <param name="nCount"></param>
		/// <returns></returns>
		public bool Write(byte[] pv, int nCount)
		{
			bool bRet = false;
			
			try
			{
                System.IntPtr iWrote = new IntPtr(0); // unused

				m_theStream.Write(pv, nCount, iWrote);
				bRet = true;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(byte[], int) ", e);
			}

			return bRet;
		}

		/// <summary>
		/// Read a byte array - outputs the number of bytes
		/// </summary>
		/// <param name="cActual"></param>
		/// <returns></returns>

		public bool Read(out byte[] pBuff, int cBytes, out int cActual)
		{
			bool bRet = false;
			cActual = 0;
			pBuff = null;
			
			try
			{
				// First read how many bytes are present...
				if (Read(out cActual) && cActual >= 0)
				{
					// determine how many we'll read, which might be less...
					int cRead = cActual < cBytes ? cActual : cBytes;

					// The stream has to hold at least that many bytes
					if (cRead <= BytesRemaining())
					{
	                    // Create a new buffer
	                    pBuff = new byte[cRead];

						// Read the buffer...
						if (Read(out pBuff, cRead))
						{
							// We didn't finish reading, be sure to skip the reminder...
							if (cRead < cActual)
								Skip(cActual-cRead);

							bRet = true;
						}
					}
				}
				else
					pBuff = null;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Read(out byte[], int, out int)", e);
			}

			return bRet;
		}

		/// <summary>
		/// Write a byte array inputs the number of bytes to write.
		/// </summary>
		/// <param name="cActual"></param>
		/// <returns></returns>
		public bool Write(byte[] pBuff, int cBytes, out int cActual)
		{
			bool bRet = false;
			cActual = 0;

			try
			{
                // The count prefix is written first so Read(out byte[], int, out int) can size and
                // skip the block.
                Write(cBytes);
                Write(pBuff, cBytes);
                cActual = cBytes;
				bRet = true;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(byte[], int, out int) ", e);
			}

			return bRet;
		}
		/// <summary>
		/// Functions that deal with the .NET Streams
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="dwLength"></param>
		/// <returns></returns>
		public bool Read(Stream stream, uint dwLength, bool bRewind)
		{
			bool bRet = false;

			try
			{
				if (bRewind)
				{
					stream.Seek(0, SeekOrigin.Begin);
				}

				byte[] arrBytes = new byte[1024];

				do
				{
					uint dwActualBytes = (dwLength > 1024u) ? 1024u : dwLength;
                    // A short read leaves arrBytes null, and the Write that follows throws into
                    // the catch.
                    Read(out arrBytes, (int)dwActualBytes);
					stream.Write(arrBytes, 0, (int)dwActualBytes);
					dwLength -= dwActualBytes;

				} while (dwLength > 0);

				bRet = true;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Read(out Stream, uint) ", e);
			}

			return bRet;
		}

		/// <summary>
		/// Write a Stream...
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		public bool Write(Stream stream, bool bRewind)
		{
			bool bRet = false;

			try
			{
				if (bRewind)
				{
					stream.Seek(0, SeekOrigin.Begin);
				}

				byte[] arrBytes = new byte[1024];
				int iBytesRead;

				// Raw bytes only, with no length prefix, so the reader has to know the length from
				// elsewhere.
				while ((iBytesRead = stream.Read(arrBytes, 0, 1024)) > 0)
				{
                    Write(arrBytes, iBytesRead);
				}

				bRet = true;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(Stream) ", e);
			}

			return bRet;
		}

        /// <summary>
        /// Write a Stream...
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public bool Write(Stream stream)
        {
            // Rewinds first, so the whole stream is written whatever its current position.
            return Write(stream, true); // rewinds the stream
        }

		/// <summary>
		/// Reads a rectangle (utility only)
		/// </summary>
		/// <param name="rRect"></param>
		/// <returns></returns>
		public bool Read(out Rectangle rRect)
		{
			bool bRet = false;
			rRect = new Rectangle(0,0,0,0);

			try
			{
				int iLeft = 0;
				int iTop = 0;
				int iRight = 0;
				int iBottom = 0;
				
				// Read in the pieces...
				if (
					// Left...
				Read(out iLeft) &&
				
				// Top...
				Read(out iTop) &&
				
				// Right...
				Read(out iRight) &&
				
				// Bottom...
				Read(out iBottom))
				{
					bRet = true;
				}

				// Stored as left, top, right, bottom. Width and height are recovered as right
				// minus left and bottom minus top, so (10,20,110,70) becomes a 100 by 50
				// rectangle.
				rRect.X = iLeft;
				rRect.Y = iTop;
				rRect.Width = iRight - iLeft;
				rRect.Height = iBottom - iTop;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Read(out Rectangle) ", e);
			}

			return bRet;
		}		

		/// <summary>
		/// Writes a rectangle (utility only)
		/// </summary>
		/// <param name="rRect"></param>
		/// <returns></returns>
		public bool Write(Rectangle rRect)
		{
			bool bRet = false;

			try
			{
				if (
					// Left...
					Write(rRect.X) &&
					
					// Top...
					Write(rRect.Y) &&
					
					// Right...
					Write(rRect.X + rRect.Width) &&
					
					// Bottom...
					Write(rRect.Y + rRect.Height))
				{
					bRet = true;
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(Rectangle) ", e);
			}

			return bRet;
		}

		/// <summary>
		/// Reads a string (utility only)
		/// </summary>
		/// <param name="sValue"></param>
		/// <returns></returns>
		public bool Read(out string sValue)
		{
			bool bRet = false;
			sValue = "";

			try
			{
				int iLen;

				if (Read(out iLen))
				{
					// The length is counted in UTF-16 characters, two bytes each. Zero, a negative
					// value, or more characters than the stream holds all give an empty string,
					// and the method still returns true.
					if (iLen > 0 && iLen <= BytesRemaining() / 2)
					{
						byte[] arrBytes = new byte[iLen * 2];
						
						if (Read(out arrBytes, iLen * 2))
						{
                            // Convert Unicode bytes to string
							sValue = System.Text.Encoding.Unicode.GetString(arrBytes);
						}
					}

					bRet = true;
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Read(out string) ", e);
			}

			return bRet;
		}		

		/// <summary>
		/// Writes a string (utility only)
		/// </summary>
		/// <param name="sValue"></param>
		/// <returns></returns>
		public bool Write(string sValue)
		{
			bool bRet = false;

			try
			{
				// A null string is written as an empty string, so it reads back as "" and not as
				// null.
				string s = sValue;
                if (s == null)
				{
					s = "";
				}

				// Convert from Unicode to bytes
				int iNumBytes = System.Text.Encoding.Unicode.GetByteCount(s);
				byte[] arrBytes = new byte[iNumBytes];
				int numIter = System.Text.Encoding.Unicode.GetBytes(s, 0, s.Length, arrBytes, 0);	

				// The prefix is the character count, not the byte count. Read(out string) doubles
				// it to get the bytes.
				Write(s.Length);

				Write(arrBytes, numIter);
				bRet = true;
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(string) ", e);
			}

			return bRet;
		}

        /// <summary>
        /// Write timezone info
        /// </summary>
        /// <param name="tzi"></param>
        /// <returns></returns>
        public bool Write(TimeZoneInformation tzi)
        {
            bool OK = false;
            try
            {
                // Layout: size, bias, a 64-byte UTF-16 standard name, SystemTime, standard bias, a
                // 64-byte daylight name, SystemTime, daylight bias.
                Write(tzi.SizeOf());
                Write(tzi.Bias);

                // A fixed 64 bytes holds 32 UTF-16 characters. Unused bytes stay zero, and a
                // longer name throws in GetBytes.
                byte[] bytesBuf = new byte[64];

                Encoding.Unicode.GetBytes(tzi.StandardName, 0, tzi.StandardName.Length, bytesBuf, 0);
                Write(bytesBuf, 64);

                Write(tzi.StandardDate);
                Write(tzi.StandardBias);

                bytesBuf = new byte[64];

                Encoding.Unicode.GetBytes(tzi.DaylightName, 0, tzi.DaylightName.Length, bytesBuf, 0);
                Write(bytesBuf, 64);

                Write(tzi.DaylightDate);
                Write(tzi.DaylightBias);

                OK = true;
            }
            catch (Exception e)
            {
                GARVAROLogger.Error("CPBinaryStream::Write(TimeZoneInformation) ", e);
            }

            return OK;
        }

        /// <summary>
        /// Read timezone info
        /// </summary>
        /// <param name="tzi"></param>
        /// <returns></returns>
        public bool Read(out TimeZoneInformation tzi)
        {
            bool OK = false;

            // Starts from the current zone, so a failure partway returns the current zone with
            // only the fields already read replaced.
            TimeZoneInformation tziLocal = TZI.GetCurrentTZ();
            try
            {
                int iSizeOf;

                // The stored size is read only to keep the stream aligned; it is not checked.
                Read(out iSizeOf);

                int iBias;

                Read(out iBias);
                tziLocal.Bias = iBias;

                byte[] bytesBuf = new byte[64];

                Read(out bytesBuf, 64);

                // The name keeps any trailing NUL characters from the 64-byte padding.
                tziLocal.StandardName = Encoding.Unicode.GetString(bytesBuf);

                Read(out tziLocal.StandardDate);

                int iNewStandardBias;

                Read(out iNewStandardBias);

                tziLocal.StandardBias = iNewStandardBias;

                Read(out bytesBuf, 64);

                tziLocal.DaylightName = Encoding.Unicode.GetString(bytesBuf);

                Read(out tziLocal.DaylightDate);

                int iDaylightBias;

                Read(out iDaylightBias);

                tziLocal.DaylightBias = iDaylightBias;

                OK = true;
            }
            catch (Exception e)
            {
                GARVAROLogger.Error("CPBinaryStream::Read(out TimeZoneInformation) ", e);
            }

            tzi = tziLocal;

            return OK;
        }


		/// <summary>
		/// Number of bytes between the current position and the end of the stream
		/// </summary>
		/// <returns></returns>
		private long BytesRemaining()
		{
			// Length and Position both query the COM stream, so each call costs two COM round
			// trips.
			return Length - Position;
		}

		/// <summary>
		/// Skips N bytes from the current position
		/// </summary>
		/// <param name="dwLong"></param>
		/// <returns></returns>
		public bool Skip(long dwLong)
		{
            System.IntPtr iNewPos = new IntPtr(0); // unused
			 
			long lNewPos = dwLong;
			// The offset is relative to the current position (STREAM_SEEK_CUR).
			m_theStream.Seek(lNewPos, (int)STREAM_SEEK.STREAM_SEEK_CUR, iNewPos);
			return true;
		}

		/// <summary>
		/// read bytes from the stream
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int bRet = 0;
			try
			{
				// No more is asked for than the stream holds, so a read at its end is only short.
				if (count > BytesRemaining())
					count = (int)BytesRemaining();
				// Read the stream in small pieces to deal with COM issue
				do
				{
                    byte[] arrData;
                    int n = (count > 500) ? 500 : count;
                    Read(out arrData, n);
                    System.Array.Copy(arrData, 0, buffer, offset, n);
					count -= n;
					offset += n;
					bRet += n;

				} while (count > 0);

			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Read(out Stream, uint) ", e);
			}

			return bRet;
		}

		/// <summary>
		/// write to the stream
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		public override void Write(byte[] buffer, int offset, int count)
		{
			try
			{
				byte[] arrBytes = new byte[1024];

				do
				{
					// Copies through a 1024-byte buffer because Write(byte[], int) always starts
					// at index 0.
					int n = (count > 1024) ? 1024 : count;
					System.Array.Copy(buffer, offset, arrBytes, 0, n);					
                    Write(arrBytes, n);
					count -= n;
					offset += n;

				} while (count > 0);
			}
			catch (Exception e)
			{
				GARVAROLogger.Error("CPBinaryStream::Write(Stream) ", e);
			}
		}

		#region Methods to override: System.IO.Stream
		/// <summary>
		/// Required: Determines if we can read...
		/// </summary>
		public override bool CanRead
		{
			get { return true; }
		}

		/// <summary>
		/// Required: determines if we can seek...
		/// </summary>
		public override bool CanSeek
		{
			// Reports false even though Seek and Position are implemented below.
			get { return false; }
		}

		/// <summary>
		/// Required: determines if we can write...
		/// </summary>
		public override bool CanWrite
		{
			get { return true; }
		}

		/// <summary>
		/// Required: nothing is buffered, so there is nothing to flush
		/// </summary>
		public override void Flush() { }
		
		/// <summary>
		/// Required: length of the stream...
		/// </summary>
		public override long Length
		{
			get
			{
				System.Runtime.InteropServices.ComTypes.STATSTG stat = new System.Runtime.InteropServices.ComTypes.STATSTG();
				// Flag 1 asks Stat to leave out the element name, which is not needed here.
				Stream.Stat(out stat, 1);
				return stat.cbSize;
			}
		}

		/// <summary>
		/// Required: set the length of the stream...
		/// </summary>
		/// <param name="value"></param>
		public override void SetLength(long value)
		{
			Stream.SetSize(value);
		}

		/// <summary>
		/// Required: seeking...
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="origin"></param>
		/// <returns></returns>
		public override unsafe long Seek(long offset, System.IO.SeekOrigin origin)
		{
			long iPosition = 0;
			// Seek reports the new position through a pointer to this local.
			IntPtr pPosition = new IntPtr(&iPosition);

			switch (origin)
			{
				case SeekOrigin.Begin:
					Stream.Seek(offset, (int) STREAM_SEEK.STREAM_SEEK_SET, pPosition);
					break;
				case SeekOrigin.Current:
					Stream.Seek(offset, (int) STREAM_SEEK.STREAM_SEEK_CUR, pPosition);
					break;
				case SeekOrigin.End:
					Stream.Seek(offset, (int) STREAM_SEEK.STREAM_SEEK_END, pPosition);
					break;
			}

			return iPosition;
		}

		/// <summary>
		/// Required: quick access to the stream position...
		/// </summary>
		public override long Position
		{
			get
			{
				return Seek(0, SeekOrigin.Current);
			}

			set 
			{
				Seek(value, SeekOrigin.Begin);
			}
		}
		#endregion
	}
}
