/*
 * JSON reply to an answer, giving the old interval and the new interval as integers.
 */
using System.Diagnostics;
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	[DataContract]
	[DebuggerDisplay("oldInterval={oldInterval}, newInterval={newInterval}")]
	public class JLearnAnswerRes
	{
		[DataMember(Name = "oldInterval")]
		public int oldInterval;
		[DataMember(Name = "newInterval")]
		public int newInterval;
	}
}
