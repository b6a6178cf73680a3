using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DORDANOR.data;

namespace DORDANOR.Model {
    /// <summary>
    /// The local web server on loopback. Each request context goes to the processor on its own thread.
    /// </summary>
    public static class HttpServer {
        private static HttpListener listener;

        /// <summary>
        /// Base address of the server, "http://127.0.0.1:port", without a trailing "/".
        /// </summary>
        public static string ADRESS { get; private set; }

        /// <summary>
        /// Listens on a free loopback port and sets ADRESS.
        /// </summary>
        public static void Start( IHttpRequestProcessor processor ) {
            // Port 0 lets the system pick a free port.
            TcpListener probe = new TcpListener( IPAddress.Loopback, 0 );
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            ADRESS = "http://127.0.0.1:" + port;
            HttpListener l = new HttpListener();
            l.Prefixes.Add( ADRESS + "/" );
            l.Start();
            listener = l;

            new Thread( () => listen( l, processor ) ) { IsBackground = true }.Start();
        }

        public static void Stop() {
            listener?.Close();
            listener = null;
        }

        private static void listen( HttpListener l, IHttpRequestProcessor processor ) {
            while ( l.IsListening ) {
                HttpListenerContext ctx;
                try {
                    ctx = l.GetContext();
                }
                catch ( Exception ) {
                    return; // stopped
                }
                new Thread( () => process( ctx, processor ) ) { IsBackground = true }.Start();
            }
        }

        private static void process( HttpListenerContext ctx, IHttpRequestProcessor processor ) {
            try {
                processor.Process( ctx );
            }
            catch ( Exception ex ) {
                // An exception here would end the program; the reply is dropped instead (Mono's Abort still
                // answers, so it answers 500 where the reply has not started).
                Txt.logException( ex );
                try {
                    ctx.Response.StatusCode = 500;
                }
                catch ( InvalidOperationException ) {
                }
                ctx.Response.Abort();
            }
        }
    }
}
