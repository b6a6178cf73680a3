// Stand-in for the remote learning platform: a course of its data folder, its archive and its sync XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace PlatformServer
{
	/// <summary>
	/// One course folder: course.xml (metadata and tree), pages/*.xml (one page each, its media named by
	/// &lt;media path=".."/&gt;) and media/ (the files; logo.jpg is the logo, page 0).
	/// </summary>
	class Course
	{
		public const string SYNC_NS = "http://learnsync.example/synchronization/1.0";
		public const string DATE_TIME_FORMAT = "yyyy-MM-ddTHH:mm:sszzz";

		public int Id;
		public string Guid, Type, Version, CreateDate, Dir;
		public Dictionary<string, string> Texts = new Dictionary<string, string>();
		public XmlElement Tree;
		public DateTime TreeModified;
		public List<Node> Nodes = new List<Node>();
		public List<Page> Pages = new List<Page>();
		public List<MediaFile> Files = new List<MediaFile>();
		public byte[] Archive;
		public string ArchiveHash;

		public class Node { public int Page, Lt, Rt, Depth; }
		public class Page { public int Number; public XmlElement Element; public DateTime Modified; }
		public class MediaFile { public string Path; public int Page; public long Offset; public byte[] Data; public string Hash; public DateTime Modified; }

		public DateTime Modified
		{
			get { return new[] { TreeModified }.Concat(Pages.Select(p => p.Modified)).Concat(Files.Select(f => f.Modified)).Max(); }
		}

		public string Text(string name)
		{
			string value;
			return Texts.TryGetValue(name, out value) ? value : string.Empty;
		}

		public static Course Load(string dir)
		{
			var doc = new XmlDocument();
			doc.Load(Path.Combine(dir, "course.xml"));
			var root = doc.DocumentElement;
			var c = new Course();
			c.Dir = dir;
			c.Id = int.Parse(root.GetAttribute("id"));
			c.Guid = root.GetAttribute("guid");
			c.Type = root.GetAttribute("type");
			c.Version = root.GetAttribute("version");
			c.CreateDate = root.GetAttribute("create-date");
			foreach (XmlElement e in root.ChildNodes.OfType<XmlElement>().Where(e => e.Name != "tree"))
			{
				c.Texts[e.Name] = e.InnerText;
			}
			c.Tree = (XmlElement)root.SelectSingleNode("tree");
			c.TreeModified = Seconds(File.GetLastWriteTime(Path.Combine(dir, "course.xml")));
			int counter = 0;
			c.number(c.Tree, 1, ref counter);

			foreach (string file in Directory.GetFiles(Path.Combine(dir, "pages"), "*.xml").OrderBy(f => f))
			{
				var pageDoc = new XmlDocument();
				pageDoc.Load(file);
				var page = new Page { Element = pageDoc.DocumentElement, Number = int.Parse(pageDoc.DocumentElement.GetAttribute("number")), Modified = Seconds(File.GetLastWriteTime(file)) };
				c.Pages.Add(page);
				foreach (XmlElement m in page.Element.GetElementsByTagName("media"))
				{
					c.addFile(m.GetAttribute("path"), page.Number);
				}
			}
			// media that no page names (the logo among them) belongs to the course: page 0
			string mediaDir = Path.Combine(dir, "media");
			foreach (string file in Directory.GetFiles(mediaDir, "*", SearchOption.AllDirectories).OrderBy(f => f))
			{
				string path = file.Substring(mediaDir.Length + 1).Replace('\\', '/');
				if (!c.Files.Any(f => f.Path == path))
				{
					c.addFile(path, 0);
				}
			}
			c.buildArchive();
			return c;
		}

		/// <summary>
		/// Nested-set numbers of the tree: top nodes are units (depth 1), their children pages.
		/// </summary>
		private void number(XmlElement parent, int depth, ref int counter)
		{
			foreach (XmlElement e in parent.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "node"))
			{
				var node = new Node { Page = int.Parse(e.GetAttribute("page")), Depth = depth, Lt = ++counter };
				number(e, depth + 1, ref counter);
				node.Rt = ++counter;
				Nodes.Add(node);
			}
		}

		private void addFile(string path, int page)
		{
			string file = Path.Combine(Dir, "media", path);
			Files.Add(new MediaFile { Path = path, Page = page, Data = File.ReadAllBytes(file), Modified = Seconds(File.GetLastWriteTime(file)) });
		}

		/// <summary>
		/// course.bin: the guid as ASCII padded with spaces to 40 bytes, then the files one after another.
		/// </summary>
		private void buildArchive()
		{
			var bin = new MemoryStream();
			byte[] header = Encoding.ASCII.GetBytes(Guid.PadRight(40, ' '));
			bin.Write(header, 0, 40);
			Files = Files.OrderBy(f => f.Page).ToList();
			foreach (var f in Files)
			{
				f.Offset = bin.Position;
				f.Hash = Md5(f.Data);
				bin.Write(f.Data, 0, f.Data.Length);
			}
			Archive = bin.ToArray();
			ArchiveHash = Md5(Archive);
		}

		public MediaFile FindFile(string path)
		{
			return Files.FirstOrDefault(f => f.Path == path);
		}

		public string Manifest(string archiveUrl)
		{
			var sb = new StringBuilder();
			using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				w.WriteStartElement("archive");
				w.WriteAttributeString("url", archiveUrl);
				w.WriteAttributeString("hash", ArchiveHash);
				w.WriteAttributeString("length", Archive.Length.ToString());
				w.WriteStartElement("course");
				w.WriteAttributeString("guid", Guid);
				foreach (var f in Files)
				{
					w.WriteStartElement("file");
					w.WriteAttributeString("page-number", f.Page.ToString());
					w.WriteAttributeString("offset", f.Offset.ToString());
					w.WriteAttributeString("length", f.Data.Length.ToString());
					w.WriteAttributeString("hash", f.Hash);
					w.WriteAttributeString("path", f.Path);
					w.WriteEndElement();
				}
				w.WriteEndElement();
				w.WriteEndElement();
			}
			return sb.ToString();
		}

		/// <summary>
		/// The course's own sync elements changed after from: tree with all its nodes, pages, page contents
		/// and page media files.
		/// </summary>
		public void WriteContent(XmlWriter w, DateTime from)
		{
			if (TreeModified > from)
			{
				w.WriteStartElement("tree", SYNC_NS);
				w.WriteAttributeString("guid", Tree.GetAttribute("guid"));
				w.WriteAttributeString("number", Tree.GetAttribute("number"));
				w.WriteAttributeString("name", Tree.GetAttribute("name"));
				w.WriteAttributeString("default", "true");
				w.WriteAttributeString("type", Tree.GetAttribute("type"));
				w.WriteAttributeString("modified", Format(TreeModified));
				w.WriteEndElement();
				foreach (var n in Nodes)
				{
					w.WriteStartElement("tree-node", SYNC_NS);
					w.WriteAttributeString("tree-number", Tree.GetAttribute("number"));
					w.WriteAttributeString("page-number", n.Page.ToString());
					w.WriteAttributeString("lt", n.Lt.ToString());
					w.WriteAttributeString("rt", n.Rt.ToString());
					w.WriteAttributeString("depth", n.Depth.ToString());
					w.WriteAttributeString("modified", Format(TreeModified));
					w.WriteEndElement();
				}
			}
			foreach (var p in Pages.Where(p => p.Modified > from))
			{
				w.WriteStartElement("page", SYNC_NS);
				foreach (XmlAttribute a in p.Element.Attributes)
				{
					w.WriteAttributeString(a.Name, a.Value);
				}
				if (!p.Element.HasAttribute("disabled"))
				{
					w.WriteAttributeString("disabled", "false");
				}
				w.WriteAttributeString("modified", Format(p.Modified));
				w.WriteEndElement();
				w.WriteStartElement("page-content", SYNC_NS);
				w.WriteAttributeString("page-number", p.Number.ToString());
				w.WriteAttributeString("modified", Format(p.Modified));
				foreach (XmlElement e in p.Element.ChildNodes.OfType<XmlElement>().Where(e => e.Name != "media"))
				{
					w.WriteElementString(e.Name, SYNC_NS, e.InnerText);
				}
				w.WriteEndElement();
			}
			foreach (var f in Files.Where(f => f.Page > 0 && f.Modified > from))
			{
				w.WriteStartElement("file", SYNC_NS);
				w.WriteAttributeString("page-number", f.Page.ToString());
				w.WriteAttributeString("extension", Path.GetExtension(f.Path));
				w.WriteAttributeString("media-id", Path.GetFileNameWithoutExtension(f.Path));
				w.WriteAttributeString("removed", "false");
				w.WriteAttributeString("type", "page-media");
				w.WriteAttributeString("url", "/media/" + Id + "/" + f.Path);
				w.WriteAttributeString("hash", f.Hash);
				w.WriteAttributeString("length", f.Data.Length.ToString());
				w.WriteAttributeString("modified", Format(f.Modified));
				w.WriteEndElement();
			}
		}

		/// <summary>
		/// Pages whose question or answer holds the phrase, ignoring case.
		/// </summary>
		public IEnumerable<Page> Search(string phrase)
		{
			return Pages.Where(p => p.Element.ChildNodes.OfType<XmlElement>().Any(e => e.Name != "media" && e.InnerText.IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0));
		}

		public static string Md5(byte[] data)
		{
			using (var md5 = MD5.Create())
			{
				return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
			}
		}

		public static string Format(DateTime d)
		{
			return d.ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
		}

		public static DateTime Seconds(DateTime d)
		{
			return new DateTime(d.Ticks - d.Ticks % TimeSpan.TicksPerSecond, d.Kind);
		}
	}
}
