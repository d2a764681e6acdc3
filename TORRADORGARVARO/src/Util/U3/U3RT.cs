/*
 * Reads a set of U3_-prefixed environment variables from the current process. Each property reads
 * one variable and returns an empty string when it is unset. IsU3 treats a non-empty host
 * execution path as the sign that these variables are present.
 */
using System;

namespace TORRADOR.GARVARO.Util.U3
{
    public class U3RT
    {
        public static bool IsU3
        {
            get
            {
                string s = HostExecPath;
                // HostExecPath never yields null, so the length alone decides whether the
                // variables are present.
                return ( null != s && s.Length > 0 );
            }
        }
        private static string GetU3RTEnvVariable( string sVar )
        {
            // An unset variable comes back as null and is mapped to an empty string, so callers
            // never need a null check.
            string s = System.Environment.GetEnvironmentVariable(sVar);
            if ( s == null )
                s = "";
            return ( s );
        }
        public static string HostExecPath
        {
            get
            {
                return ( GetU3RTEnvVariable( "U3_HOST_EXEC_PATH" ) );
            }
        }
        public static string DeviceExecPath
        {
            get
            {
                return ( GetU3RTEnvVariable( "U3_DEVICE_EXEC_PATH" ) );
            }
        }
        public static string DeviceSerial
        {
            get
            {
                return ( GetU3RTEnvVariable( "U3_DEVICE_SERIAL" ) );
            }
        }
        public static string DeviceProduct
        {
            get
            {
                return ( GetU3RTEnvVariable( "U3_DEVICE_PRODUCT" ) );
            }
        }
        public static string DeviceVendor
        {
            get
            {
                return ( GetU3RTEnvVariable( "U3_DEVICE_VENDOR" ) );
            }
        }
        public static string AppDataPath
        {
            get
            {
                return ( GetU3RTEnvVariable( "U3_APP_DATA_PATH" ) );
            }
        }

    }
}
