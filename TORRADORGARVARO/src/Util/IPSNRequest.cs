using System;

namespace TORRADOR.GARVARO.Util
{
    /// <summary>
    /// Inherit from this interface to give yourself the ability to act as a "State Manager"
    /// </summary>    
    ///
    public interface IPSNRequest
    {
        /// <summary>
        /// Anyone who implements this interface must implement this function
        /// that responds to requests to get "shared properties"
        /// </summary>
        /// <param name="requester">The object that we are responding to in our reply. null/nothing is pointless here b/c nobody would implement this interface and not need to know whom it is responding to</param>
        /// <param name="args">The GARVARORequestArgs that the callee is passing to us to let us know what it wants</param>        
        /// <returns>Object that contains the return value of the request</returns>
        ///
        object Request(object requester, GARVARORequestArgs args);
    }
}
