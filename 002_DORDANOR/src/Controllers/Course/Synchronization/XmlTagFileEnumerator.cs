/*
 * Enumerates tags of type T for one course from an XML file, opening the file anew on each
 * enumeration and passing the parsing to XmlTagStreamEnumerator. An empty guid or path, or a
 * missing file, yields nothing. The file stays open until the enumeration finishes or its
 * enumerator is disposed.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace DORDANOR.Controllers.Course.Synchronization
{
	internal class XmlTagFileEnumerator<T> : IEnumerable<T> where T : XmlTag, new()
	{
		private string guid;
		private string xmlFilePath;
		private string tagName;

		public XmlTagFileEnumerator(string guid, string xmlFilePath)
		{
			this.guid = guid;
			this.xmlFilePath = xmlFilePath;
			this.tagName = new T().Name;
		}

		public IEnumerator<T> GetEnumerator()
		{
			if (string.IsNullOrEmpty(guid))
				yield break;

			if (string.IsNullOrEmpty(xmlFilePath))
				yield break;

			if (!File.Exists(xmlFilePath))
				yield break;

			using (FileStream fs = File.OpenRead(xmlFilePath))
			{
				foreach (T tag in new XmlTagStreamEnumerator<T>(guid, fs))
					yield return tag;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
