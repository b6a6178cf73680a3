/*
 * Holds one repetition record for a page and converts it to and from a repetition-history element.
 * Parse fills properties from whichever attributes are present and leaves the Clear defaults for
 * the rest. Writing needs the page's ITEM_TYPE, because the type decides which grading attributes
 * appear; the parameterless ToXml always throws.
 */
using System;
using System.Text;
using System.Xml;

using DORDANOR.data.course.items;

namespace DORDANOR.Controllers.Course.Synchronization
{
	internal class XmlTagRepetitionHistory : XmlTag
	{
		public int PageNumber { get; set; }
		public string RepetitionDate { get; set; }
		public int RepetitionDay { get; set; }
		public int LastInterval { get; set; }
		public int UsedInterval { get; set; }
		public int NextInterval { get; set; }
		public short Grade { get; set; }
		public long TimeToCheck { get; set; }
		public long TimeToGrade { get; set; }
		public bool FirstLearn { get; set; }
		public short AlgorithmVersion { get; set; }

		public XmlTagRepetitionHistory() : base("repetition-history")
		{
			Clear();
		}

		public override void Parse(XmlTextReader reader)
		{
			if (reader == null || reader.Name != name)
				return;

			string att;

			att = reader.GetAttribute("page-number");
			if (att != null)
				PageNumber = XmlConvert.ToInt32(att);

			att = reader.GetAttribute("repetition-date");
			// The repetition date is kept as trimmed text, not parsed, and is written back exactly
			// as stored.
			if (att != null)
				RepetitionDate = att.Trim();

			att = reader.GetAttribute("repetition-day");
			if (att != null)
				RepetitionDay = XmlConvert.ToInt32(att);

			att = reader.GetAttribute("last-interval");
			if (att != null)
				LastInterval = XmlConvert.ToInt32(att);

			att = reader.GetAttribute("used-interval");
			if (att != null)
				UsedInterval = XmlConvert.ToInt32(att);

			att = reader.GetAttribute("next-interval");
			if (att != null)
				NextInterval = XmlConvert.ToInt32(att);

			att = reader.GetAttribute("grade");
			if (att != null)
				Grade = XmlConvert.ToInt16(att);

			att = reader.GetAttribute("time-to-check");
			if (att != null)
				TimeToCheck = XmlConvert.ToInt64(att);

			att = reader.GetAttribute("time-to-grade");
			if (att != null)
				TimeToGrade = XmlConvert.ToInt64(att);

			att = reader.GetAttribute("first-learn");
			if (att != null)
				FirstLearn = XmlConvert.ToBoolean(att);

			att = reader.GetAttribute("algorithm-version");
			if (att != null)
				AlgorithmVersion = XmlConvert.ToInt16(att);
		}

		public override string ToXml()
		{
			// Callers have to use the ITEM_TYPE overload instead.
			throw new NotSupportedException("A page type is required to write repetition history.");
		}

		public string ToXml(ITEM_TYPE pageType)
		{
			StringBuilder xml = new StringBuilder();
			// Values go into the attribute text through string.Format, so RepetitionDate appears
			// exactly as stored.
			xml.Append(string.Format("<repetition-history page-number=\"{0}\" repetition-date=\"{1}\" repetition-day=\"{2}\" time-to-check=\"{3}\" time-to-grade=\"{4}\" first-learn=\"{5}\" algorithm-version=\"{6}\"",
				PageNumber,
				RepetitionDate,
				RepetitionDay,
				TimeToCheck,
				TimeToGrade,
                FirstLearn ? "true" : "false",
                AlgorithmVersion));
			// For example, with Grade 4: EXERCISE_REPEATIBLE adds last-interval, used-interval,
			// next-interval and grade="4"; EXERCISE_ONCE adds only grade="4"; any other type adds
			// neither, so reading that element back leaves the intervals and grade at 0.
			switch (pageType)
			{
				case ITEM_TYPE.EXERCISE_REPEATIBLE:
					xml.Append(string.Format(" last-interval=\"{0}\" used-interval=\"{1}\" next-interval=\"{2}\" grade=\"{3}\"",
						LastInterval,
						UsedInterval,
						NextInterval,
						Grade));
					break;
				case ITEM_TYPE.EXERCISE_ONCE:
					xml.Append(string.Format(" grade=\"{0}\"",
						Grade));
					break;
			}
			xml.Append(" />");

			return xml.ToString();
		}

		public override void Clear()
		{
			// These zero, empty and false values are also what Parse leaves for attributes that an
			// element omits.
			PageNumber = 0;
			RepetitionDate = string.Empty;
			RepetitionDay = 0;
			LastInterval = 0;
			UsedInterval = 0;
			NextInterval = 0;
			Grade = 0;
			TimeToCheck = 0;
			TimeToGrade = 0;
			FirstLearn = false;
            AlgorithmVersion = 0;
		}
	}
}
