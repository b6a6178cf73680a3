// Stand-in for the remote learning platform: its user, sessions, courses and what clients sent it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace PlatformServer
{
	class Session
	{
		public string Id, Ticket;
		public int UserId, Counter;
		public DateTime Created;
	}

	/// <summary>
	/// The newest version of one synchronized row.
	/// </summary>
	class Item
	{
		public XmlElement Element;
		public DateTime Modified, Received;
		public string Device;
	}

	/// <summary>
	/// What one user synchronized for one course ("" holds the user's calendar days).
	/// </summary>
	class Progress
	{
		public Dictionary<string, Item> Items = new Dictionary<string, Item>();
		public List<XmlElement> History = new List<XmlElement>();
		public DateTime ClearDate = DateTime.MinValue;
		public string Type;
		public int Bucket;
	}

	class Code
	{
		public string Details;
		public int RedeemedBy;
	}

	/// <summary>
	/// The update a test set: its version and installer.
	/// </summary>
	class UpdateOffer
	{
		public string Version;
		public byte[] Data;
	}

	class Store
	{
		public readonly string UploadsDir;
		public readonly Settings Settings;
		public readonly List<Course> Courses = new List<Course>();
		public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
		public readonly Dictionary<string, string> Media = new Dictionary<string, string>();
		public readonly Dictionary<int, List<string>> Accesses = new Dictionary<int, List<string>>();
		public readonly Dictionary<string, Code> Codes = new Dictionary<string, Code>();
		public readonly Dictionary<string, List<string>> Agreements = new Dictionary<string, List<string>>();
		public readonly List<Mail> Mails = new List<Mail>();
		public readonly List<Notification> Notifications = new List<Notification>();
		public readonly HashSet<string> DisabledNotifications = new HashSet<string>();
		public string Branding;
		public UpdateOffer Update;
		private readonly Dictionary<string, Progress> progress = new Dictionary<string, Progress>();
		private readonly Dictionary<int, long> mediaBytes = new Dictionary<int, long>();
		private int lastBucket = 100000;

		private static readonly string[] RESET_TAGS = { "learned-course", "learned-page", "repetition", "drill" };

		/// <summary>
		/// Reads settings.json and the courses of the data folder; uploads/ is emptied, as every other state
		/// lives in memory.
		/// </summary>
		public Store(string dataDir)
		{
			UploadsDir = Path.Combine(dataDir, "uploads");
			Settings = Json.FromFile<Settings>(Path.Combine(dataDir, "settings.json"));
			foreach (string dir in Directory.GetDirectories(Path.Combine(dataDir, "courses")).OrderBy(d => d))
			{
				Courses.Add(Course.Load(dir));
			}
			if (Directory.Exists(UploadsDir))
			{
				Directory.Delete(UploadsDir, true);
			}
			Directory.CreateDirectory(UploadsDir);
		}

		public Course Find(string guid)
		{
			return Courses.FirstOrDefault(c => c.Guid == guid);
		}

		public Session NewSession()
		{
			var s = new Session { Id = Guid.NewGuid().ToString("N"), Ticket = "ST-" + Guid.NewGuid().ToString("N"), UserId = Settings.UserId, Created = DateTime.UtcNow };
			Sessions[s.Id] = s;
			return s;
		}

		/// <summary>
		/// A course the user may synchronize: one of the data folder, one already stored, or the user's own
		/// knowledge base.
		/// </summary>
		public bool Known(int uid, string guid)
		{
			return Find(guid) != null || progress.ContainsKey(uid + "|" + guid) || guid == "memocards_" + uid;
		}

		public Progress Get(int uid, string guid)
		{
			Progress p;
			if (!progress.TryGetValue(uid + "|" + guid, out p))
			{
				p = new Progress { Bucket = ++lastBucket };
				progress[uid + "|" + guid] = p;
			}
			return p;
		}

		private IEnumerable<KeyValuePair<string, Progress>> ofUser(int uid)
		{
			return progress.Where(kv => kv.Key.StartsWith(uid + "|") && kv.Key.Length > (uid + "|").Length)
				.Select(kv => new KeyValuePair<string, Progress>(kv.Key.Substring((uid + "|").Length), kv.Value));
		}

		public void Reset(int uid, string guid)
		{
			var p = Get(uid, guid);
			p.ClearDate = DateTime.Now;
			foreach (string key in p.Items.Keys.Where(k => RESET_TAGS.Contains(k.Split('|')[0])).ToList())
			{
				p.Items.Remove(key);
			}
			p.History.Clear();
		}

		/// <summary>
		/// The courses document: server date, then each course the user has, with its clear date.
		/// </summary>
		public string Guids(int uid)
		{
			var doc = new XmlDocument();
			var root = (XmlElement)doc.AppendChild(doc.CreateElement("courses"));
			root.SetAttribute("date", Course.Format(DateTime.Now));
			foreach (var c in Courses)
			{
				var e = guidsCourse(root, uid, c.Guid, "false", c.Type);
				foreach (string name in new[] { "title", "title-prefix", "title-subtitle" })
				{
					e.AppendChild(doc.CreateElement(name)).InnerText = c.Text(name);
				}
			}
			foreach (var kv in ofUser(uid).Where(kv => Find(kv.Key) == null))
			{
				guidsCourse(root, uid, kv.Key, "true", kv.Value.Type ?? "base");
			}
			return doc.OuterXml;
		}

		private XmlElement guidsCourse(XmlElement root, int uid, string guid, string own, string type)
		{
			var e = (XmlElement)root.AppendChild(root.OwnerDocument.CreateElement("course"));
			e.SetAttribute("guid", guid);
			e.SetAttribute("own", own);
			e.SetAttribute("type", type);
			Progress p;
			if (progress.TryGetValue(uid + "|" + guid, out p) && p.ClearDate > DateTime.MinValue)
			{
				e.SetAttribute("clear-date", Course.Format(p.ClearDate));
			}
			return e;
		}

		/// <summary>
		/// Keeps each row of an uploaded sync document unless a newer version of it is stored already.
		/// </summary>
		public bool Put(int uid, string guid, string device, string courseType, XmlDocument doc)
		{
			var wrapper = doc.GetElementsByTagName("course").OfType<XmlElement>().FirstOrDefault(e => e.GetAttribute("course-id") == guid);
			if (wrapper == null)
			{
				return false;
			}
			var p = Get(uid, guid);
			p.Type = courseType ?? p.Type;
			foreach (XmlElement e in wrapper.ChildNodes.OfType<XmlElement>())
			{
				if (e.LocalName == "repetition-history")
				{
					p.History.Add(e);
					continue;
				}
				if (e.LocalName == "file")
				{
					e.SetAttribute("url", MediaUrl(p, e.GetAttribute("url")));
				}
				keep(e.LocalName == "calendar-day" ? Get(uid, "") : p, e, device);
			}
			return true;
		}

		private static void keep(Progress p, XmlElement e, string device)
		{
			string key = e.LocalName == "calendar-day" ? "calendar-day|" + e.GetAttribute("date") :
				string.Join("|", e.LocalName, e.GetAttribute("number"), e.GetAttribute("tree-number"), e.GetAttribute("page-number"), e.GetAttribute("url"));
			DateTime modified;
			DateTime.TryParse(e.GetAttribute("modified"), out modified);
			Item old;
			if (p.Items.TryGetValue(key, out old) && old.Modified > modified)
			{
				return;
			}
			p.Items[key] = new Item { Element = e, Modified = modified, Received = DateTime.Now, Device = device };
		}

		/// <summary>
		/// Where a file a user sent is downloaded from: /media/{the user's course bucket}/{its name}.
		/// </summary>
		public static string MediaUrl(Progress p, string name)
		{
			return "/media/" + p.Bucket + "/" + name.TrimStart('/');
		}

		/// <summary>
		/// Stores an uploaded file and its file row; false when it would pass the user's quota.
		/// </summary>
		public bool PutMedia(int uid, string guid, Dictionary<string, string> fields, byte[] data)
		{
			var p = Get(uid, guid);
			string url = MediaUrl(p, fields["name"]), file;
			long used, old = Media.TryGetValue(url, out file) ? new FileInfo(file).Length : 0;
			mediaBytes.TryGetValue(uid, out used);
			if (used - old + data.Length > Settings.MediaQuota)
			{
				return false;
			}
			file = file ?? Path.Combine(UploadsDir, p.Bucket + "-" + Guid.NewGuid().ToString("N"));
			File.WriteAllBytes(file, data);
			Media[url] = file;
			mediaBytes[uid] = used - old + data.Length;

			var e = new XmlDocument().CreateElement("file", Course.SYNC_NS);
			e.SetAttribute("page-number", fields["pageNumber"]);
			e.SetAttribute("extension", Path.GetExtension(url));
			e.SetAttribute("media-id", fields["mediaId"]);
			e.SetAttribute("removed", "false");
			e.SetAttribute("type", fields["type"]);
			e.SetAttribute("url", url);
			e.SetAttribute("hash", Course.Md5(data));
			e.SetAttribute("length", data.Length.ToString());
			e.SetAttribute("modified", Course.Format(DateTime.Now));
			keep(p, e, null);
			return true;
		}

		/// <summary>
		/// The sync document of one course: the course's content and the rows stored after from, less those
		/// the asking device sent itself since then.
		/// </summary>
		public void Write(XmlWriter w, int uid, string guid, string device, DateTime from)
		{
			w.WriteStartElement("synchronization", Course.SYNC_NS);
			w.WriteStartElement("course", Course.SYNC_NS);
			w.WriteAttributeString("course-id", guid);
			var c = Find(guid);
			if (c != null)
			{
				c.WriteContent(w, from);
			}
			foreach (var item in Get(uid, guid).Items.Values.Concat(Get(uid, "").Items.Values))
			{
				if (item.Received > from && (from == DateTime.MinValue || item.Device != device))
				{
					copy(w, item.Element);
				}
			}
			w.WriteEndElement();
			w.WriteEndElement();
		}

		/// <summary>
		/// Writes an element in the sync namespace, its booleans in lower case.
		/// </summary>
		private static void copy(XmlWriter w, XmlElement e)
		{
			w.WriteStartElement(e.LocalName, Course.SYNC_NS);
			foreach (XmlAttribute a in e.Attributes)
			{
				if (a.Name != "xmlns" && a.Prefix != "xmlns")
				{
					w.WriteAttributeString(a.LocalName, a.Value == "True" || a.Value == "False" ? a.Value.ToLowerInvariant() : a.Value);
				}
			}
			foreach (XmlNode n in e.ChildNodes)
			{
				if (n is XmlElement)
				{
					copy(w, (XmlElement)n);
				}
				else if (n is XmlText || n is XmlCDataSection)
				{
					w.WriteString(n.Value);
				}
			}
			w.WriteEndElement();
		}

		public int IntroducedPages(int uid, string guid)
		{
			return Get(uid, guid).Items.Keys.Count(k => k.StartsWith("learned-page|"));
		}

		public string Attribute(int uid, string guid, string tag, string name)
		{
			var item = Get(uid, guid).Items.Values.FirstOrDefault(i => i.Element.LocalName == tag);
			return item == null ? string.Empty : item.Element.GetAttribute(name);
		}

		/// <summary>
		/// Learn statistics per day from the repetition history the user uploaded.
		/// </summary>
		public List<DayStats> LearnStats(int uid, DateTime from, DateTime to)
		{
			var days = new SortedDictionary<DateTime, DayStats>();
			foreach (var e in ofUser(uid).SelectMany(kv => kv.Value.History))
			{
				DateTime date;
				if (!DateTime.TryParse(e.GetAttribute("repetition-date"), out date) || date.Date < from || date.Date > to)
				{
					continue;
				}
				DayStats day;
				if (!days.TryGetValue(date.Date, out day))
				{
					day = days[date.Date] = new DayStats { date = date.ToString("yyyy-MM-dd") };
				}
				long time, grade;
				long.TryParse(e.GetAttribute("time-to-check"), out time);
				long.TryParse(e.GetAttribute("time-to-grade"), out grade);
				if (e.GetAttribute("first-learn") == "true")
				{
					day.learnPagesCounter++;
					day.learnPagesTime += time + grade;
				}
				else
				{
					day.repetitionPagesCounter++;
					day.repetitionPagesTime += time + grade;
				}
			}
			return days.Values.ToList();
		}
	}
}
