using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace DORDANOR.Model {
    /// <summary>
    /// Routes of the local web server. A route is an HTTP method and a regular expression that must
    /// match the whole URL without its leading "/", query string included.
    /// </summary>
    public class HttpRequestHandlers {
        private readonly List<Tuple<string, Regex, Func<HttpListenerRequest, HttpListenerResponse, bool>>> routes =
            new List<Tuple<string, Regex, Func<HttpListenerRequest, HttpListenerResponse, bool>>>();

        public void Add( string httpMethod, string urlRegex, Func<HttpListenerRequest, HttpListenerResponse, bool> handler ) {
            routes.Add( Tuple.Create( httpMethod, new Regex( "^(?:" + urlRegex + ")$" ), handler ) );
        }

        /// <summary>
        /// The first route added that matches wins; null when none does.
        /// </summary>
        public Func<HttpListenerRequest, HttpListenerResponse, bool> Get( HttpListenerRequest req ) {
            string url = req.RawUrl.TrimStart( '/' );
            foreach ( var route in routes ) {
                if ( route.Item1 == req.HttpMethod && route.Item2.IsMatch( url ) ) {
                    return route.Item3;
                }
            }
            return null;
        }
    }
}
