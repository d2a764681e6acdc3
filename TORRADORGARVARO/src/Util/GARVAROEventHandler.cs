namespace TORRADOR.GARVARO.Util
{
	#region GARVAROEventHandler (delegate)
	/// <summary>
	/// Carries a GARVAROEventArgs whose GARVAROEventID tells listeners which note event happened.
	/// </summary>
	public delegate void GARVAROEventHandler(object sender,GARVAROEventArgs args);
	#endregion
}
