using System.Drawing;
using System.Xml;

namespace TORRADOR.GARVARO.Util
{
	/// <summary>
	/// Reads and writes values as the text of named child elements.
	/// </summary>
	public class XMLUtil
	{
		/// <summary>
		/// Creates the named child, or replaces the text of the one already there.
		/// </summary>
		public static XmlElement SetChildElement(XmlElement parent, string sName, string sValue)
		{
			XmlElement child = GetChildElement(parent, sName);
			if (child == null)
				child = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(sName));
			child.InnerText = Safe.Str(sValue);
			return child;
		}

		public static XmlElement SetChildElement(XmlElement parent, string sName, int nValue)
		{
			return SetChildElement(parent, sName, nValue.ToString());
		}

		/// <summary>
		/// A size is written as "width,height".
		/// </summary>
		public static XmlElement SetChildElement(XmlElement parent, string sName, Size sz)
		{
			return SetChildElement(parent, sName, sz.Width + "," + sz.Height);
		}

		/// <summary>
		/// The first child element of that name, or null.
		/// </summary>
		public static XmlElement GetChildElement(XmlElement parent, string sName)
		{
			if (parent == null)
				return null;
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node is XmlElement && node.Name == sName)
					return (XmlElement)node;
			}
			return null;
		}

		/// <summary>
		/// Reads the child's text; a missing child leaves sValue as it was and returns false.
		/// </summary>
		public static bool GetChildElement(XmlElement parent, string sName, ref string sValue)
		{
			XmlElement child = GetChildElement(parent, sName);
			if (child == null)
				return false;
			sValue = child.InnerText;
			return true;
		}

		public static bool GetChildElement(XmlElement parent, string sName, ref uint dwValue)
		{
			string s = null;
			uint dw;
			if (!GetChildElement(parent, sName, ref s) || !uint.TryParse(s.Trim(), out dw))
				return false;
			dwValue = dw;
			return true;
		}
	}
}
