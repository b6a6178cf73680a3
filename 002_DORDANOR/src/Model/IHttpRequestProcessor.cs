/*
 * Declares a handler that processes one HttpListenerContext, the request and response of a single
 * HTTP listener call.
 */
using System.Net;

namespace DORDANOR.Model {
    public interface IHttpRequestProcessor {
        void Process( HttpListenerContext ctx );
    }
}
