/*
 * Binds a course guid to an XML file path and creates enumerators over one tag type inside that
 * course. GetFirst returns the first tag found, or null when there is none.
 */
namespace DORDANOR.Controllers.Course.Synchronization
{
	internal class XmlTagCourseParser
	{
		private string guid;
		private string xmlFilePath;

		public XmlTagCourseParser(string xmlFilePath, string guid)
		{
			this.guid = guid;
			this.xmlFilePath = xmlFilePath;
		}

		public T GetFirst<T>() where T : XmlTag, new()
		{
			foreach (T obj in GetEnumerator<T>())
				return obj;

			return default(T);
		}

		public XmlTagFileEnumerator<T> GetEnumerator<T>() where T : XmlTag, new()
		{
			return new XmlTagFileEnumerator<T>(guid, xmlFilePath);
		}
	}
}
