using System;
using System.Windows.Forms;

namespace TORRADOR.GARVARO.Util
{
    /// <summary>
    /// Helper class to make using the IPSNRequest interface more 
    /// dynamic/easy to use for various enum types using our 
    /// "GARVARORequestID" type enumeration
    /// </summary>    
    ///
    public class GARVARORequest
    {
        /// <summary>
        /// Invoke the "Request" function on the interface IPSNRequest
        /// </summary>
        /// <param name="iRequest">Interface that is implemented by the callee</param>
        /// <param name="requester">The object that is requesting the data/service</param>
        /// <param name="args">The args you are passing to the callee so it knows what you are asking for</param>        
        /// <returns>Object that contains the return value of the request</returns>
        public static object Invoke(IPSNRequest iRequest, object requester, GARVARORequestArgs args)
        {

            // Exceptions thrown by the callee are logged and turned into null, so a null result
            // can mean failure, no handler, or a real null answer.
            try
            {
                // Null args are swapped for a RequestNone args object, so callees never receive
                // null args.
                if (args != null)
                        return iRequest == null ? null : iRequest.Request(requester, args);
                else return iRequest == null ? null : iRequest.Request(requester, new GARVARORequestArgs());
            }
            catch (System.Exception ex)
            {
                GARVAROLogger.Error("GARVARORequest Invoke", ex);
                return null;
            }    
        }

        /// <summary>
        /// Invoke the "Request" function on the interface IPSNRequest
        /// </summary>
        /// <param name="frmParent">System.Windows.Forms.Form that implements the IPSNRequest interface. This was a form b/c a lot of our main top level windows are forms.</param>
        /// <param name="requester">The object that is requesting the data/service</param>
        /// <param name="args">The args you are passing to the callee so it knows what you are asking for</param>        
        /// <returns>Object that contains the return value of the request</returns>
        public static object Invoke(System.Windows.Forms.Form frmParent, object requester, GARVARORequestArgs args)
        {            
            // A form that does not implement IPSNRequest becomes null, and the call returns null
            // without logging.
            return Invoke(frmParent as IPSNRequest, requester, args);
        }

        /// <summary>
        /// Invoke the "Request" function on the interface IPSNRequest
        /// </summary>
        /// <param name="ctrlParent">System.Windows.Forms.Control that implements the IPSNRequest interface. </param>
        /// <param name="requester">The object that is requesting the data/service</param>
        /// <param name="args">The args you are passing to the callee so it knows what you are asking for</param>        
        /// <returns>Object that contains the return value of the request</returns>
        public static object Invoke(System.Windows.Forms.Control ctrlParent, object requester, GARVARORequestArgs args)
        {            
            // Non-implementing controls and null controls both give null quietly.
            return Invoke(ctrlParent as IPSNRequest, requester, args);
        }

        /// <summary>
        /// Invoke the "Request" function on the interface IPSNRequest
        /// </summary>
        /// <param name="ctrlParent">System.Windows.Forms.Control that implements the IPSNRequest interface. </param>
        /// <param name="requester">The object that is requesting the data/service</param>
        /// <param name="id">The ID of the request type, see: GARVARORequestID</param>        
        /// <returns>Object that contains the return value of the request</returns>
        public static object Invoke(System.Windows.Forms.Control ctrlParent, object requester, GARVARORequestID id)
        {
            // This outer catch only sees failures while building the args, because the inner
            // overload already catches and logs callee errors.
            try
            {
                return Invoke(ctrlParent as IPSNRequest, requester, new GARVARORequestArgs(id));
            }
            catch (System.Exception ex)
            {
                GARVAROLogger.Error("GARVARORequest Invoke", ex);
                return null;
            }
        }

        /// <summary>
        /// Invoke the "Request" function on the interface IPSNRequest
        /// </summary>
        /// <param name="ctrlParent">The interface that implements the  IPSNRequest interface. </param>
        /// <param name="requester">The object that is requesting the data/service</param>
        /// <param name="id">The ID of the request type, see: GARVARORequestID</param>        
        /// <returns>Object that contains the return value of the request</returns>
        public static object Invoke(IPSNRequest ctrlParent, object requester, GARVARORequestID id)
        {
            try
            {
                // Forwards to the overload that takes args, which handles a null target and logs
                // errors.
                return Invoke(ctrlParent, requester, new GARVARORequestArgs(id));
            }
            catch (System.Exception ex)
            {
                GARVAROLogger.Error("GARVARORequest Invoke", ex);
                return null;
            }
        }

        /// <summary>
        /// Invoke the "Request" function on the interface IPSNRequest
        /// </summary>
        /// <param name="ctrlParent">The interface that implements the  IPSNRequest interface. </param>
        /// <param name="requester">The object that is requesting the data/service</param>
        /// <param name="id">The ID of the request type, see: GARVARORequestID</param> 
        /// <param name="obj">A object that is a "parameter" used by the request</param>               
        /// <returns>Object that contains the return value of the request</returns>
        public static object Invoke(IPSNRequest ctrlParent, object requester, GARVARORequestID id, Object obj)
        {
            try
            {
                // obj is passed to the callee as-is with no type check. Its expected type depends
                // on the ID.
                return Invoke(ctrlParent, requester, new GARVARORequestArgs(id, obj));
            }
            catch (System.Exception ex)
            {
                GARVAROLogger.Error("GARVARORequest Invoke", ex);
                return null;
            }
        }

        /// <summary>
        /// Invoke the "Request" function on the interface IPSNRequest
        /// </summary>
        /// <param name="ctrlParent">The control that implements the  IPSNRequest interface. </param>
        /// <param name="requester">The object that is requesting the data/service</param>
        /// <param name="id">The ID of the request type, see: GARVARORequestID</param> 
        /// <param name="obj">A object that is a "parameter" used by the request</param>                
        /// <returns>Object that contains the return value of the request</returns>
        public static object Invoke(System.Windows.Forms.Control ctrlParent, object requester, GARVARORequestID id, Object obj)
        {
            try
            {
                // Same path as the interface overload, after a cast that may yield null.
                return Invoke(ctrlParent as IPSNRequest, requester, new GARVARORequestArgs(id, obj));
            }
            catch (System.Exception ex)
            {
                GARVAROLogger.Error("GARVARORequest Invoke", ex);
                return null;
            }
        }
    }
}
