/*
 * Maps a calendar-day element to an int day count plus disabled and modified values, and writes it
 * back in the same shape. Parse reads attributes only and leaves the reader on the element, so the
 * enumerators continue from there.
 */
using System;
using System.Globalization;
using System.Xml;

using DORDANOR.Utils.Converters;

namespace DORDANOR.Controllers.Course.Synchronization
{
	internal class XmlTagCalendarDay : XmlTag
	{
		private int date;
		private bool disabled;

		#region Properties

		public int Date
		{
			get
			{
				return date;
			}
			set
			{
				this.date = value;
			}
		}

		public bool Disabled
		{
			get
			{
				return disabled;
			}
			set
			{
				this.disabled = value;
			}
		}

		#endregion

		public XmlTagCalendarDay() : base("calendar-day")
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

			att = reader.GetAttribute("disabled");
			// XmlConvert.ToBoolean accepts true, false, 1 and 0 and throws on anything else, such
			// as True.
			if (att != null)
				disabled = XmlConvert.ToBoolean(att);

			att = reader.GetAttribute("date");
			// The date must match DATE_FORMAT exactly in the invariant culture. Any other text
			// falls back to DateInDays.ZeroDate before conversion instead of throwing.
			if (att != null)
			{
				DateTime parsedDate;
				if (!DateTime.TryParseExact(
						att,
						XmlTag.DATE_FORMAT, CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out parsedDate))
				{
					parsedDate = DateInDays.ZeroDate;
				}

				date = DateInDays.ToDays(parsedDate);
			}
		}

		public override string ToXml()
		{
			return string.Format("<calendar-day date=\"{0}\" disabled=\"{1}\" modified=\"{2}\" />",
				DateInDays.FromDays(date).ToString(DATE_FORMAT, CultureInfo.InvariantCulture),
				disabled ? "true" : "false",
				modified.ToString(DATE_TIME_FORMAT));
		}

		public override void Clear()
		{
			date = 0;
			disabled = false;
			modified = DateTime.MinValue;
		}
	}
}
