// Stand-in for the cookie store of the embedded Gecko browser control.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gecko
{
	/// <summary>
	/// The browser's cookies, shared by all its controls.
	/// </summary>
	public static class CookieManager
	{
		private class Cookie
		{
			public string Host, Path, Name, Value;
		}

		private static readonly List<Cookie> cookies = new List<Cookie>();

		public static void Add(string host, string path, string name, string value, bool isSecure, bool isHttpOnly, bool isSession, long expiry)
		{
			lock (cookies)
			{
				Remove(host, name, path, false);
				cookies.Add(new Cookie { Host = host, Path = path, Name = name, Value = value });
			}
		}

		public static void Remove(string host, string name, string path, bool blocked)
		{
			lock (cookies)
			{
				cookies.RemoveAll(c => c.Host == host && c.Name == name && c.Path == path);
			}
		}

		/// <summary>
		/// The Cookie header for a request to the address, or null when no cookie matches.
		/// </summary>
		internal static string GetHeader(Uri uri)
		{
			lock (cookies)
			{
				var matching = cookies.Where(c => (uri.Host == c.Host.TrimStart('.') || (c.Host.StartsWith(".") && uri.Host.EndsWith(c.Host)))
					&& uri.AbsolutePath.StartsWith(c.Path)).Select(c => c.Name + "=" + c.Value).ToList();
				return matching.Count > 0 ? string.Join("; ", matching) : null;
			}
		}
	}
}
