/*
 * Data contract for environment settings sent as JSON: a debug flag, language, media, sound, SSO
 * and app URLs, version, OS, device, time zone, zone and a nested feature set. Every string starts
 * empty, so a newly constructed instance serializes without nulls.
 */
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	[DataContract]
	public class JEnvironment
	{
		[DataMember(Name = "debug")]
		public bool debug;
		[DataMember(Name = "env")]
		public string env = string.Empty;
		[DataMember(Name = "lang")]
		public string lang = string.Empty;
		[DataMember(Name = "mediaMoviesUrl")]
		public string mediaMoviesUrl = string.Empty;
		[DataMember(Name = "mediaUrl")]
		public string mediaUrl = string.Empty;
		[DataMember(Name = "onlineMediaUrl")]
		public string onlineMediaUrl = string.Empty;
		[DataMember(Name = "soundsUrl")]
		public string soundsUrl = string.Empty;
		[DataMember(Name = "ssoUrl")]
		public string ssoUrl = string.Empty;
		[DataMember(Name = "ssoService")]
		public string ssoService = string.Empty;
		[DataMember(Name = "ssoLayout")]
		public string ssoLayout = string.Empty;
		[DataMember(Name = "version")]
		public string version = string.Empty;
		[DataMember(Name = "appUrl")]
		public string appUrl = string.Empty;
		[DataMember(Name = "ecommerceApi")]
		public string ecommerceApi = string.Empty;
		[DataMember(Name = "smUrl")]
		public string smUrl = string.Empty;
		[DataMember(Name = "os")]
		public string os = string.Empty;
		[DataMember(Name = "device")]
		public string device = string.Empty;
		[DataMember(Name = "timezone")]
		public string timezone = string.Empty;
		[DataMember(Name = "zone")]
		public string zone = string.Empty;
		/// <summary>
		/// Created up front so callers can set feature flags on a new instance without a null
		/// check.
		/// </summary>
		[DataMember(Name = "features")]
		public JEnvironmentFeatures features = new JEnvironmentFeatures();
	}
}
