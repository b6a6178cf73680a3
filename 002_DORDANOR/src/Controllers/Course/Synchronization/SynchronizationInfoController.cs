/*
 * Fetches the server's list of synchronizable courses for the current user and session and turns
 * the returned XML into a SynchronizationInfo. The root element must be named courses; otherwise
 * the result has no courses and a default ServerDate. Each course element found below the root
 * becomes one SynchronizationCourseInfo, in document order.
 */
using System;
using System.Xml;

namespace DORDANOR.Controllers.Course.Synchronization
{
	public class SynchronizationInfoController : Controller
	{
		public SynchronizationInfoController(MainController ctrl) : base(ctrl) { }

		public override void SwitchUser(int userId)
		{
			this.userId = userId;
		}

		#region Service Calls

		public SynchronizationInfo GetInfo()
		{
			SynchronizationInfo info = new SynchronizationInfo();

			string xml = SynchronizableService.GETGuids(ctrl.User.Current.UserId, ctrl.User.Current.SessionId);

			XmlDocument doc = new XmlDocument();
			// A null resolver keeps the parser from fetching any external DTD or entity that the
			// response names.
			doc.XmlResolver = null;
			doc.LoadXml(xml);

			XmlElement coursesElement = (XmlElement)doc.SelectSingleNode("courses");
			if (coursesElement != null)
			{
				string att = coursesElement.GetAttribute("date");
				// GetAttribute returns an empty string for a missing attribute, so an absent date
				// yields DateTime.MinValue; a present one is parsed with the current culture.
				info.ServerDate = att != string.Empty ? DateTime.Parse(att) : DateTime.MinValue;

				foreach (XmlElement courseElement in coursesElement.GetElementsByTagName("course"))
				{
					SynchronizationCourseInfo courseInfo = new SynchronizationCourseInfo();

					courseInfo.Guid = courseElement.GetAttribute("guid");
					// Only the exact lowercase text true counts as true; True, 1 or a missing
					// attribute give false.
					courseInfo.Own = courseElement.GetAttribute("own") == "true" ? true : false;
					courseInfo.Type = Utils.Converters.EnumStringConverter.FromString<DORDANOR.data.course.COURSE_TYPE>(courseElement.GetAttribute("type"));

					att = courseElement.GetAttribute("clear-date");
					if (att != string.Empty)
						courseInfo.ClearDate = DateTime.Parse(att);

					XmlNode child;

					child = courseElement.SelectSingleNode("title");
					// InnerXml keeps any markup and entity escapes inside the element rather than
					// returning plain text.
					if (child != null)
						courseInfo.Title = child.InnerXml;

					child = courseElement.SelectSingleNode("title-prefix");
					if (child != null)
						courseInfo.TitlePrefix = child.InnerXml;

					child = courseElement.SelectSingleNode("title-subtitle");
					if (child != null)
						courseInfo.TitleSubtitle = child.InnerXml;

					info.CourseInfos.Add(courseInfo);
				}
			}

			return info;
		}

		#endregion
	}
}
