// Stand-in for the navigating event arguments of the embedded Gecko browser control.
using System;
using System.ComponentModel;

namespace Gecko
{
	/// <summary>
	/// A navigation that is about to start; setting Cancel stops it.
	/// </summary>
	public class GeckoNavigatingEventArgs : CancelEventArgs
	{
		public Uri Uri { get; }

		public GeckoNavigatingEventArgs(Uri uri)
		{
			Uri = uri;
		}
	}
}
