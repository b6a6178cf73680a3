/*
 * JSON shape of an answer: a byte value, a long time, two flags and a nested partial-time object
 * that is created up front, so it is not null after construction.
 */
using System.Diagnostics;
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	[DataContract]
	[DebuggerDisplay("value={value}, time={time}")]
	public class JLearnAnswerReq
	{
		[DataMember(Name = "value")]
		public byte value;
		[DataMember(Name = "time")]
		public long time;
		[DataMember(Name = "dontAskAgain")]
		public bool dontAskAgain;
		[DataMember(Name = "dontMark")]
		public bool dontMark;
		[DataMember(Name = "partialTime")]
		public JLearnAnswerReqPartialTime partialTime = new JLearnAnswerReqPartialTime();
	}
}
