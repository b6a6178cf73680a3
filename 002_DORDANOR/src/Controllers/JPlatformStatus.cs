/*
 * JSON reply telling whether the platform is online; it stays false until set.
 */
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	[DataContract]
	public class JPlatformStatus
	{
		[DataMember(Name = "online")]
		public bool online;

		public JPlatformStatus()
		{
			online = false;
		}
	}
}
