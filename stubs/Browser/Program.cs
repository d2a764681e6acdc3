// Stand-in for the web browser that hosts the toolbar band (the browser is not on these
// machines). It does the browser's part and no more: it shows a page, loads the registered
// toolbar bands beside it, hands them its site and routes focus and keys to them, and offers
// the band's context-menu entry. It also does the registration tool's part for an assembly.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BrowserStandIn
{
    public static class Program
    {
        /// <summary>
        /// BrowserStandIn [--64bit] page.html [address] | --register assembly | --unregister assembly
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 2 && (args[0] == "--register" || args[0] == "--unregister"))
            {
                return Register(args[1], args[0] == "--register");
            }

            bool b64Bit = args.Length > 0 && args[0] == "--64bit";
            int first = b64Bit ? 1 : 0;
            if (args.Length <= first)
            {
                Console.Error.WriteLine("usage: BrowserStandIn [--64bit] page.html [address] | --register assembly | --unregister assembly");
                return 2;
            }
            string url = args.Length > first + 1 ? args[first + 1] : new Uri(System.IO.Path.GetFullPath(args[first])).AbsoluteUri;
            Application.Run(new BrowserForm(args[first], url, b64Bit));
            return 0;
        }

        /// <summary>
        /// As the registration tool does: each class with a GUID is handed to the first
        /// [ComRegisterFunction] (or [ComUnregisterFunction]) method of it or its bases.
        /// </summary>
        public static int Register(string assemblyPath, bool bRegister)
        {
            Type attribute = bRegister ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
            try
            {
                foreach (Type t in Assembly.LoadFrom(assemblyPath).GetExportedTypes())
                {
                    if (!t.IsClass || t.IsAbstract || !t.IsDefined(typeof(GuidAttribute), false))
                        continue;
                    MethodInfo function = FindFunction(t, attribute);
                    if (function != null)
                    {
                        function.Invoke(null, new object[] { t });
                        Console.WriteLine((bRegister ? "Registered " : "Unregistered ") + t.FullName);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Registration failed: " + (e.InnerException ?? e).Message);
                return 1;
            }
            return 0;
        }

        private static MethodInfo FindFunction(Type t, Type attribute)
        {
            for (Type b = t; b != null; b = b.BaseType)
            {
                foreach (MethodInfo m in b.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.IsDefined(attribute, false))
                        return m;
                }
            }
            return null;
        }
    }
}
