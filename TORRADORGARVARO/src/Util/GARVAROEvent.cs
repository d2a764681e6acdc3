/*
 * Helpers to raise a GARVAROEventHandler safely, and the argument type carried with it. Each Fire
 * overload does nothing when there are no subscribers, builds a GARVAROEventArgs from an ID and
 * optional data when needed, and hands off to the overload taking finished args. Exceptions are
 * logged instead of propagating to the sender.
 */
using System;

namespace TORRADOR.GARVARO.Util
{
    /// <summary>
    /// Summary description for GARVAROEvent.
    /// </summary>
    public class GARVAROEvent
    {
        /// <summary>
        /// A throwing subscriber stops the rest of a multicast list; the exception is logged and
        /// not rethrown.
        /// </summary>
        public static void Fire(GARVAROEventHandler ev, object sender, GARVAROEventArgs args)
        {
            try
            {
                if (ev != null)
                {
                    ev(sender, args);
                }
            }
            catch (Exception e)
            {
                GARVAROLogger.Error("GARVAROEvent.Fire", e);
            }
        }
        /// <summary>
        /// The args object is only built when someone is subscribed; the message is left empty.
        /// </summary>
        public static void Fire(GARVAROEventHandler ev, object sender, GARVAROEventID id, Object data)
        {
            try
            {
                if (ev != null)
                {
                    Fire(ev, sender, new GARVAROEventArgs(id, data));
                }
            }
            catch (Exception e)
            {
                GARVAROLogger.Error("GARVAROEvent.Fire", e);
            }
        }

        /// <summary>
        /// Same as above with null data.
        /// </summary>
        public static void Fire(GARVAROEventHandler ev, object sender, GARVAROEventID id)
        {
            try
            {
                if (ev != null)
                {
                    Fire(ev, sender, new GARVAROEventArgs(id));
                }
            }
            catch (Exception e)
            {
                GARVAROLogger.Error("GARVAROEvent.Fire", e);
            }
        }
    }

    /// <summary>
    /// Summary description for GARVAROEventArgs.
    /// </summary>
    public class GARVAROEventArgs : EventArgs
    {
        /// <summary>
        /// Member Variables
        /// </summary>
        /// <param name="theID"></param>
        private GARVAROEventID m_theID;
        private Object m_theData;
        private string m_theMessage;

        /// <summary>
        /// These public fields are not set by any constructor, so they keep their defaults (empty
        /// rectangle, null, false) unless a sender assigns them.
        /// </summary>
        public System.Drawing.Rectangle rectBounds;
        /// <summary>
        /// Separate from the Message property; setting one does not change the other.
        /// </summary>
        public String message;
        public bool boolVal;

        /// <summary>
        /// Default args carry EventNone, null data and an empty message.
        /// </summary>
        public GARVAROEventArgs() : this(GARVAROEventID.EventNone, null, "") { }

        public GARVAROEventArgs(GARVAROEventID theID) : this(theID, null, "") { }

        public GARVAROEventArgs(GARVAROEventID theID, object data) : this(theID, data, "") { }

        /// <summary>
        /// Every other constructor chains to this one.
        /// </summary>
        public GARVAROEventArgs(GARVAROEventID theID, Object data, string message)
        {
            ID = theID;
            Data = data;
            m_theMessage = message;
        }

        /// <summary>
        /// Properties
        /// </summary>
        public GARVAROEventID ID
        {
            get { return m_theID; }
            set { m_theID = value; }
        }
        public Object Data
        {
            get { return m_theData; }
            set { m_theData = value; }
        }
        public string Message
        {
            get { return m_theMessage; }
            set { m_theMessage = value; }
        }
    }
}
