using System.Diagnostics;
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	/// <summary>
	/// Learning state and position of one course page.
	/// </summary>
	[DebuggerDisplay("PageNum={number}, LT={lt}, RT={rt}")]
	[DataContract]
	public class JCoursePage
	{
		[DataMember(Name = "introducedToday")]
		public bool introducedToday;   // Czy wprowadzona w dniu dzisiejszym
		[DataMember(Name = "introduced")]
		public bool introduced;   // Czy wprowadzona
		[DataMember(Name = "drill")]
		public bool drill;   // Czy Drill
		[DataMember(Name = "repetition")]
		public bool repetition;   // Czy do powtórzenia
		[DataMember(Name = "dismissed")]
		public bool dismissed;   // Czy odłożona
		/// <summary>
		/// lt and rt are shown beside the page number in the debugger display.
		/// </summary>
		[DataMember(Name = "lt")]
		public int lt;  // LT
		[DataMember(Name = "rt")]
		public int rt;  // RT
		[DataMember(Name = "courseId")]
		public int courseId;  // ID kursu
		[DataMember(Name = "depth")]
		public int depth; // Jak głęboko jest w strukturze kursu (0 - element zwykły, 1 - wewnątrz jednego elementu nadrzędnego, 2 - wewnątrz dwóch elementów nadrzędnych itp.)
		[DataMember(Name = "number")]
		public int number;    // Numer strony
		/// <summary>
		/// Starts empty rather than null, so a page without a mode still serializes a string.
		/// </summary>
		[DataMember(Name = "mode")]
		public string mode = string.Empty; // Moduł uczenia (simple, knowledge, cloze)
	}
}
