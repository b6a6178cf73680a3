/*
 * Reads and writes a file element describing one course file. Its page number, extension, media
 * id, removed flag, file type, url, hash, length and modified time are all attributes. Parse trims
 * text attributes and keeps the Clear defaults for any that are missing. ToXml writes all nine
 * attributes, so its output can be fed back to Parse.
 */
using System;
using System.Xml;

using DORDANOR.data.course;
using DORDANOR.Utils.Converters;

namespace DORDANOR.Controllers.Course.Synchronization
{
	internal class XmlTagSynchronizationFile : XmlTag
	{
		private int pageNumber;
		private string extension;
		private string mediaId;
		private bool removed;
		private COURSE_FILE_TYPE type;
		private string url;
		private string hash;
		private long length;

		#region Properties

		public int PageNumber
		{
			get
			{
				return pageNumber;
			}
			set
			{
				this.pageNumber = value;
			}
		}

		public string Extension
		{
			get
			{
				return extension;
			}
			set
			{
				this.extension = value;
			}
		}

		public string MediaId
		{
			get
			{
				return mediaId;
			}
			set
			{
				this.mediaId = value;
			}
		}

		public bool Removed
		{
			get
			{
				return removed;
			}
			set
			{
				this.removed = value;
			}
		}

		public COURSE_FILE_TYPE Type
		{
			get
			{
				return type;
			}
			set
			{
				this.type = value;
			}
		}

		public string Url
		{
			get
			{
				return url;
			}
			set
			{
				this.url = value;
			}
		}

		public string Hash
		{
			get
			{
				return hash;
			}
			set
			{
				this.hash = value;
			}
		}

		public long Length
		{
			get
			{
				return length;
			}
			set
			{
				this.length = value;
			}
		}

		#endregion

		public XmlTagSynchronizationFile() : base("file")
		{
			Clear();
		}

		public override void Parse(XmlTextReader reader)
		{
			if (reader == null || reader.Name != name)
				return;

			string att;

			att = reader.GetAttribute("modified");
			if (att != null)
				modified = DateTime.Parse(att);

			att = reader.GetAttribute("page-number");
			if (att != null)
				pageNumber = XmlConvert.ToInt32(att);

			att = reader.GetAttribute("extension");
			if (att != null)
				extension = att.Trim();

			att = reader.GetAttribute("media-id");
			if (att != null)
				mediaId = att.Trim();

			att = reader.GetAttribute("removed");
			if (att != null)
				removed = XmlConvert.ToBoolean(att);

			att = reader.GetAttribute("type");
			// EnumStringConverter turns the type text into a COURSE_FILE_TYPE; ToXml uses the same
			// converter in the other direction.
			if (att != null)
				type = EnumStringConverter.FromString<COURSE_FILE_TYPE>(att.Trim());

			att = reader.GetAttribute("url");
			if (att != null)
				url = att.Trim();

			att = reader.GetAttribute("hash");
			if (att != null)
				hash = att.Trim();

			att = reader.GetAttribute("length");
			// Length is a long, so sizes beyond the int range fit.
			if (att != null)
				length = XmlConvert.ToInt64(att);
		}

		public override string ToXml()
		{
			// string.Format inserts each value straight into the attribute text. Removed is
			// written as lowercase true or false, the form XmlConvert.ToBoolean reads back.
			// Modified uses DATE_TIME_FORMAT, while Parse reads it back with DateTime.Parse.
			return string.Format("<file page-number=\"{0}\" extension=\"{1}\" media-id=\"{2}\" removed=\"{3}\" type=\"{4}\" url=\"{5}\" hash=\"{6}\" length=\"{7}\" modified=\"{8}\" />",
				pageNumber,
				extension,
				mediaId,
				removed ? "true" : "false",
				EnumStringConverter.ToString<COURSE_FILE_TYPE>(type),
				url,
				hash,
				length,
				modified.ToString(DATE_TIME_FORMAT));
		}

		public override void Clear()
		{
			pageNumber = 0;
			extension = string.Empty;
			mediaId = string.Empty;
			removed = false;
			// UNDEFINED is the type a tag keeps when its element has no type attribute.
			type = COURSE_FILE_TYPE.UNDEFINED;
			url = string.Empty;
			hash = string.Empty;
			length = 0;
			modified = DateTime.MinValue;
		}
	}
}
