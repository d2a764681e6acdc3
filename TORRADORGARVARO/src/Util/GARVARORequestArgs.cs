namespace TORRADOR.GARVARO.Util
{
    /// <summary>
    /// Args that are to be passed to the IPSNRequest::Request function. (that is if you make this request, more proper would be the attribute "ByRef" as in windows API calls);    
    /// </summary>        
    public class GARVARORequestArgs
    {
        /// <summary>
        /// Both fields are mutable, so a callee can write results back into the args it receives.
        /// </summary>
        private GARVARORequestID m_theID;
        private object m_theData;

        /// <summary>
        /// The default is RequestNone with null data. Invoke uses this for null args.
        /// </summary>
        public GARVARORequestArgs()
            : this(GARVARORequestID.RequestNone, null) { }

        public GARVARORequestArgs(GARVARORequestID theID)
            : this(theID, null) { }

        public GARVARORequestArgs(GARVARORequestID theID, object data)
        {
            ID = theID;
            Data = data;
        }

        public GARVARORequestID ID
        {
            get { return m_theID; }
            set { m_theID = value; }
        }

        public object Data
        {
            get { return m_theData; }
            set { m_theData = value; }
        }
    }
}
