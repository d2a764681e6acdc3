/*
 * Runs window procedures and cleanup calls so that most exceptions are logged through
 * GARVAROLogger rather than propagated. This covers COM release, disposal, closing connections,
 * streams and readers, mutex release and file deletion. Several helpers return null, which lets a
 * caller write x = Safe.Release(x) to clear a reference in one statement. ToInt32 is the
 * exception, since it throws on out-of-range input.
 */
using System;
using System.IO;
using System.Data.OleDb;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace TORRADOR.GARVARO.Util
{
	public class Safe
	{
        public delegate void SafeWndProc(ref Message m);

        /// <summary>
        /// Any exception from the window procedure is logged and swallowed, so m keeps whatever the
        /// procedure set before throwing.
        /// </summary>
        public static void CallWndProc(SafeWndProc WndProc, ref Message m)
        {
            try
            {
                WndProc(ref m);
            }
            catch (Exception e)
            {
                GARVAROLogger.Error(e);
            }
        }

		public static int ReleaseComObject(Object pUnk)
		{
			int result = 0;
			try
			{
				if (null != pUnk)
				{
					// The new reference count is returned; result stays 0 for null input or when
					// the release throws.
					result = Marshal.ReleaseComObject(pUnk);
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error(e);
			}
			return result;
		}

		public static Object	Dispose(Object obj)		
		{
			try
			{
				IDisposable	disp = obj as IDisposable;
                if (disp != null) disp.Dispose();
            }
            catch(Exception  e) 
			{ 
				GARVAROLogger.Error("Safe.Dispose: ", e); 
			}

			return null;
		}

        /// <summary>
        /// Closes before disposing; each step logs its own failure, and the result is always null.
        /// </summary>
        public static Object Dispose(Stream stm)
        {
            Close(stm);
            return Dispose((Object)stm);
        }
        public static OleDbConnection Dispose(OleDbConnection conn)
        {
            Close(conn);
            Dispose((Object)conn);
            return null;
        }

		public static string Str(string s)							{ return (null != s) ? s : "";		}

		public static int ToInt32(float f)							
		{ 
			int result;
			try
			{
				// The negated range test also rejects NaN, which fails every comparison; 3e9f
				// exceeds Int32.MaxValue and throws too.
				if (!(f >= Int32.MinValue &&
					  f <= Int32.MaxValue))
				{
					Exception e = new Exception("Float value out of Int32 range");
					throw e;
				}

				result = (int)f;
			}
			catch (Exception e)
			{
				throw e;
			}
			return result;
	
		}

        public static void Close(OleDbConnection conn)              { try { if  (null != conn) conn.Close();				} catch (Exception e) { GARVAROLogger.Error(e); } }
        public static void Close(Stream stm)			            { try { if  (null != stm ) stm.Close();					} catch (Exception e) { GARVAROLogger.Error(e); } }
        /// <summary>
        /// Readers that are already closed are skipped.
        /// </summary>
        public static void Close(OleDbDataReader rdr)               { try { if  (null != rdr && !rdr.IsClosed) rdr.Close();	} catch (Exception e) { GARVAROLogger.Error(e); } }

		public static Mutex Release(Mutex mtx)						
		{ 
			try
			{
				if (null != mtx)
				{
					mtx.ReleaseMutex();
				}
			}
			catch (Exception e) 
			{ 
				GARVAROLogger.Error(e); 
			}

			return null;
		}

        public static void DeleteFile(string sFile)
        {
            try
            {
                // Every failure, such as an access denial, is discarded without logging.
                File.Delete(sFile);
            }
            catch (Exception)
            {
                // Eat!
            }
        }

    }
}
