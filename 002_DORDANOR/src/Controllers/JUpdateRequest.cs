/*
 * JSON body of an update request: the user ID, the operating system version, architecture and
 * language, the .NET version string, the URL zone, and a nested application type and version. Both
 * classes are internal and start every string empty.
 */
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	[DataContract]
	class JUpdateRequest
	{
		[DataMember(Name = "user_id")]
		public int user_id;
		[DataMember(Name = "os_ver")]
		public string os_ver = string.Empty;
		[DataMember(Name = "os_arch")]
		public string os_arch = string.Empty;
		[DataMember(Name = "os_lang")]
		public string os_lang = string.Empty;
		[DataMember(Name = "dot_net")]
		public string dot_net = string.Empty;
		[DataMember(Name = "url_zone")]
		public string url_zone = string.Empty;
		[DataMember(Name = "application")]
		public JUpdateRequestApplication application = new JUpdateRequestApplication();
	}

	[DataContract]
	class JUpdateRequestApplication
	{
		[DataMember(Name = "type")]
		public string type = string.Empty;
		[DataMember(Name = "version")]
		public string version = string.Empty;
	}
}
