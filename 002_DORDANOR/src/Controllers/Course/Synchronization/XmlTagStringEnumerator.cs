/*
 * Yields one parsed T for each element named like T's tag inside the course element whose
 * course-id equals the guid, reading from an XML string. Each enumeration builds a new reader, so
 * it can be repeated. An empty guid or string yields nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace DORDANOR.Controllers.Course.Synchronization
{
	internal class XmlTagStringEnumerator<T> : IEnumerable<T> where T : XmlTag, new()
	{
		private string guid;
		private string courseXml;
		private string tagName;

		public XmlTagStringEnumerator(string guid, string courseXml)
		{
			this.guid = guid;
			this.courseXml = courseXml;
			this.tagName = new T().Name;
		}

		public IEnumerator<T> GetEnumerator()
		{
			if (string.IsNullOrEmpty(guid))
				yield break;
			if (string.IsNullOrEmpty(courseXml))
				yield break;

			using (StringReader sr = new StringReader(courseXml))
			{
				using (XmlTextReader reader = new XmlTextReader(sr))
				{
					reader.XmlResolver = null;
					reader.WhitespaceHandling = WhitespaceHandling.None;

					while (reader.ReadToFollowing("course"))
					{
						if (reader.GetAttribute("course-id") != guid)
							continue;

						while (reader.Read())
						{
							switch (reader.NodeType)
							{
								case XmlNodeType.Element:
									if (reader.Name == tagName)
									{
										T yieldTag = new T();
										// Parse may move the reader into the tag's child, and the
										// loop continues reading from wherever Parse left the
										// reader.
										yieldTag.Parse(reader);
										yield return yieldTag;
									}
									break;
								case XmlNodeType.EndElement:
									// Any end tag named course stops the scan, at whatever depth
									// it appears.
									if (reader.Name == "course")
										yield break;
									break;
							}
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
