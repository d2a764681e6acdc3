namespace TORRADOR.GARVARO.Util
{
	/// <summary>
	/// Character formatting of a rich-text selection, passed through IFontProperties.
	/// </summary>
	public struct CharFormat
	{
	}

	/// <summary>
	/// Paragraph formatting of a rich-text selection, passed through IFontProperties.
	/// </summary>
	public struct ParaFormat
	{
	}
}
