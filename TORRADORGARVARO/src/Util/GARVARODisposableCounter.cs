using System.Collections.Generic;

namespace TORRADOR.GARVARO.Util
{
	/// <summary>
	/// Counts the live objects of each named kind: one is added when a counter is made and taken
	/// away at its first OnDispose.
	/// </summary>
	public class GARVARODisposableCounter
	{
		private static Dictionary<string, int> s_live = new Dictionary<string, int>();
		private string m_sName;
		private bool m_bDisposed = false;

		public GARVARODisposableCounter(string sName)
		{
			m_sName = sName;
			lock (s_live)
			{
				int n;
				s_live.TryGetValue(sName, out n);
				s_live[sName] = n + 1;
			}
		}

		public void OnDispose()
		{
			lock (s_live)
			{
				if (m_bDisposed)
					return;
				m_bDisposed = true;
				s_live[m_sName] = s_live[m_sName] - 1;
				GARVAROLogger.Debug(m_sName + " live: " + s_live[m_sName]);
			}
		}
	}
}
