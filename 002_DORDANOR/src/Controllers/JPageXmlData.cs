/*
 * JSON text fields of a page: question and answer, their -en variants, a question title and its
 * -en variant, chapter and lesson titles, and a source string. Hyphenated JSON names map to
 * camel-case fields, and every field starts empty so a new instance serializes no nulls.
 */
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	[DataContract]
	public class JPageXmlData
	{
		[DataMember(Name = "question")]
		public string question;
		[DataMember(Name = "answer")]
		public string answer;
		[DataMember(Name = "question-en")]
		public string questionEn;
		[DataMember(Name = "answer-en")]
		public string answerEn;
		[DataMember(Name = "question-title")]
		public string questionTitle;
		[DataMember(Name = "question-title-en")]
		public string questionTitleEn;
		[DataMember(Name = "chapter-title")]
		public string chapterTitle;
		[DataMember(Name = "lesson-title")]
		public string lessonTitle;
		[DataMember(Name = "source")]
		public string source;

		public JPageXmlData()
		{
			answer = string.Empty;
			answerEn = string.Empty;
			chapterTitle = string.Empty;
			lessonTitle = string.Empty;
			question = string.Empty;
			questionEn = string.Empty;
			questionTitle = string.Empty;
			questionTitleEn = string.Empty;
			source = string.Empty;
		}
	}
}
