namespace TORRADOR.GARVARO.Util
{
    /// <summary>
    /// Request IDs that are supported by the code base. (that is the full list of options)
    /// </summary>        
    public enum GARVARORequestID
    {
        /// <summary>
        /// Used as the default ID when no args are given. Being first, it is also
        /// default(GARVARORequestID).
        /// </summary>
        RequestNone,
        /// <summary>
        /// Each comment shows the Data type the callee expects for that ID; null means no data.
        /// </summary>
        GetTrustOwner,      /* object Request(object requester, GARVARORequestID Id, null) */
        SetTrustOwner,      /* object Request(object requester, GARVARORequestID Id, bool isTrustOwner) */
        ScrollBarNeeded,    /* object Request(object requester, GARVARORequestID Id, bool yup) */
        GetBackgroundColor, /* object Request(object requester, GARVARORequestID Id, null) */
        Exposed,            /* object Request(object requester, GARVARORequestID Id, bool yup) */
        SetTopmost,         /* object Request(object requester, GARVARORequestID Id, bool yup) */
        /// <summary>
        /// Data is an int opacity. The callee is expected to cast it, so other types may fail and
        /// be logged.
        /// </summary>
        SetOpacity,         /* object Request(object requester, GARVARORequestID Id, int opacity) */
        GetMaxSize,         /* object Request(object requester, GARVARORequestID Id, null) */
        RichTextRequest,    /* object Request(object requester, GARVARORequestID Id, PrivGARVARO.CoreGARVARO.GARVARONote2.RichTextRequestOptions option) */
        /// <summary>
        /// No Data type is listed for these wheel IDs.
        /// </summary>
        MouseWheelUp,
        MouseWheelDown,
        IsFixed,            /* object Request(object requester, GARVARORequestID Id, null) */
        GetExposedColor,    /* object Request(object requester, GARVARORequestID Id, null) */
        GetUnexposedColor,  /* object Request(object requester, GARVARORequestID Id, null) */
        GetNoteType,          /* object Request(object requester, GARVARORequestID Id, null) */
        AttachModalDialog, /* object Request(object requester, GARVARORequestID Id, null)*/
        /// <summary>
        /// Members take implicit values by position, so inserting one shifts every later value.
        /// </summary>
        NoteContentChanged /* object Request(object requester, GARVARORequestID Id, null) */

    }
}
