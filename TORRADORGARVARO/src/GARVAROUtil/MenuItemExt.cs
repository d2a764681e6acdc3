/*
 * A Windows Forms menu item that carries a caller-supplied object in Data and can subscribe a
 * Click handler when it is built.
 */
using System;
using System.Windows.Forms;

namespace TORRADOR.GARVARO.GARVAROUtil
{
	/// <summary>
	/// Summary description for DEVMenu.
	/// </summary>
	public class MenuItemExt : System.Windows.Forms.MenuItem
	{
		private Object _obj;

		public MenuItemExt(string s) : this(s, null, null) {}
		public MenuItemExt(string s, Object obj) : this(s, obj, null) {}
		public MenuItemExt(string s, Object obj, EventHandler eh) : base(s)
		{
			_obj = obj;
			// A null handler leaves Click unsubscribed.
			if (eh != null)
			{
				this.Click += eh;
			}
		}

		public Object Data
		{ get { return _obj; } set { _obj = value; } }

	}
}
