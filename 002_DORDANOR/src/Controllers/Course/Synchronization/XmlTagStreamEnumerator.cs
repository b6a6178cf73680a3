/*
 * Yields one parsed T for each element named like T's tag inside the course element whose
 * course-id equals the guid, reading from a readable, seekable stream. The stream is rewound on
 * each enumeration, so the same instance can be enumerated again.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace DORDANOR.Controllers.Course.Synchronization
{
	internal class XmlTagStreamEnumerator<T> : IEnumerable<T> where T : XmlTag, new()
	{
		private string guid;
		private Stream xmlStream;
		private string tagName;

		public XmlTagStreamEnumerator(string guid, Stream xmlStream)
		{
			this.guid = guid;
			this.xmlStream = xmlStream;
			this.tagName = new T().Name;
		}

		public IEnumerator<T> GetEnumerator()
		{
			if (string.IsNullOrEmpty(guid))
				yield break;

			if (xmlStream == null)
				yield break;
			if (!xmlStream.CanRead)
				yield break;
			if (!xmlStream.CanSeek)
				yield break;

			xmlStream.Position = 0;

			using (XmlTextReader reader = new XmlTextReader(xmlStream))
			{
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;

				// Courses with another course-id are skipped, and the search continues with the
				// next course element in the stream.
				while (reader.ReadToFollowing("course"))
				{
					string att = reader.GetAttribute("course-id");
					if (att != guid)
						continue;
					int topDepth = reader.Depth;

					while (reader.Read())
					{
						switch (reader.NodeType)
						{
							case XmlNodeType.Element:
								if (reader.Name == tagName)
								{
									T yieldTag = new T();
									yieldTag.Parse(reader);
									yield return yieldTag;
								}
								break;
							case XmlNodeType.EndElement:
								// Only the end tag at the matched course's own depth ends the
								// scan, so a nested element also named course does not stop it
								// early.
								if (reader.Depth == topDepth)
									if (reader.Name == "course")
										yield break;
								break;
						}
					}
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

	}
}
