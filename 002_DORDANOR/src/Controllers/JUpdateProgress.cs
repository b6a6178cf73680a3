/*
 * JSON progress report with total and done counts as longs, and a status text that reads undefined
 * until set.
 */
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	[DataContract]
	public class JUpdateProgress
	{
		[DataMember(Name = "total")]
		public long total;
		[DataMember(Name = "done")]
		public long done;
		[DataMember(Name = "status")]
		public string status;

		public JUpdateProgress()
		{
			total = 0;
			done = 0;
			status = "undefined";
		}
	}
}
