namespace TORRADOR.GARVARO.GARVAROUtil
{
	/// <summary>
	/// The form behind a window that receives commands from other processes.
	/// </summary>
	public class CommandWindow : System.Windows.Forms.Form
	{
	}
}
