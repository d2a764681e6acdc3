namespace TORRADOR.GARVARO.Util
{
	#region GARVAROEventID (enum)
	/// <summary>
	/// EventNone is zero so a default value means no event; the other members follow in order, so
	/// inserting one shifts every later value.
	/// </summary>
	public enum GARVAROEventID
	{
		EventNone = 0,
		AlarmTriggered,			// Alarm triggered
		AlarmCleared,			// Alarm should be cleared
		SizeChanged,			// Note dimensions have changed
		ImageResizeStart,		// Notification that note is resizing
		ImageResizeStop,		// Notification that the image resizing has stopped
		NoteActivated,			// Notification that the note has been activated
		NoteContentsChanged,	// Notification that content has changed
		ImageChanged,			// Notification that image content changed
		ImageProperties,		// Send request for image properties
		FontProperties,			// Send request for font properties
		TrashNote,				// Remove note
		ControlKeyChange,		// Control key (ascii) has changed
		AOTChange,				// Always on Top change 
		ImageLoadBegin,			// The picture is about to be (re)loaded or resized
		ImageLoadEnd,			// The picture has been (re)loaded or resized
		SetFocus,				// The picture wants the focus
		Image2Clip,				// The picture was cut to the clipboard
		ChangeImageSize,		// Request for a new picture size
		NoteImageResize,		// The note's picture was replaced
	}
	#endregion
}
