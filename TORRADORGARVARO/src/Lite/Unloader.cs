/*
 * Unloads objects implementing IUnloadable; other objects and null are skipped.
 */
using System;
using TORRADOR.GARVARO.Util;

namespace TORRADOR.GARVARO.Lite {
	public class Unloader {
		public static void Unload(Object obj) {
			try {
				IUnloadable tmpObj = obj as IUnloadable;
				if (tmpObj != null) {
					tmpObj.Unload();
				}
			} catch (Exception err) {
				// Exceptions from Unload are logged and swallowed, so the caller continues.
				GARVAROLogger.Error(err);
			}
		}
    }
}
