/*
 * Turns an interactive-video XML description into an object that is ready for JSON serialization.
 * Parse loads the text into an XmlDocument, then fills private DataMember fields from the stop,
 * goto, source, interaction and duration children of the interactive-video root. Each helper reads
 * only the attributes it knows and keeps defaults where one is missing. Stops, gotos and
 * interactions are appended to lists, so calling Parse twice on one instance adds to them. Sources
 * and duration are overwritten.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using DORDANOR.Global;

namespace DORDANOR.Controllers
{
	[DataContract]
	public class JInteractiveVideoData
	{
		[DataMember(Name = "stop")]
		List<JStop> stops;
		[DataMember(Name = "source")]
		JSource sources;
		[DataMember(Name = "interaction")]
		List<JInteraction> interactions;
        [DataMember(Name = "goto")]
        List<JInteractiveVideoGoto> goTos;
		[DataMember(Name = "duration")]
		string duration;

		public JInteractiveVideoData()
		{
			stops = new List<JStop>();
			sources = new JSource();
			interactions = new List<JInteraction>();
			goTos = new List<JInteractiveVideoGoto>();

			duration = string.Empty;
		}

		public void Parse(string content, int courseId, int movieId)
		{
			// Null or empty content leaves the instance as constructed, with empty lists and an
			// empty duration.
			if (string.IsNullOrEmpty(content))
			{
				return;
			}

			XmlDocument doc = new XmlDocument();

			using (StringReader sr = new StringReader(content))
			using (XmlTextReader xtr = new XmlTextReader(sr))
			{
				// With namespaces off, prefixed names stay literal and the plain XPath paths below
				// still match. A DOCTYPE is skipped instead of processed, and whitespace-only
				// nodes are dropped before loading.
				xtr.Namespaces = false;
                xtr.DtdProcessing = DtdProcessing.Ignore;
				xtr.WhitespaceHandling = WhitespaceHandling.None;
				doc.Load(xtr);
			}

			parseStops(doc);
			parseGoto(doc);
			parseSources(doc, courseId, movieId);
			parseInteractions(doc);
			parseDuration(doc);
		}

		void parseStops(XmlDocument doc)
		{
			// The path starts from the document node, so it matches only stop elements directly
			// under a root named interactive-video. A stop without an at attribute is still added,
			// keeping JStop's default.
			XmlNodeList stopElements = doc.SelectNodes("interactive-video/stop");

			if (stopElements.Count == 0)
			{
				return;
			}

			foreach (XmlElement stopElement in stopElements)
			{
				JStop s = new JStop();
				XmlAttribute attr = stopElement.Attributes["at"];

				if (attr != null)
					s.at = attr.Value;

				stops.Add(s);
			}
		}

		void parseGoto(XmlDocument doc)
		{
            XmlNodeList gotoElements = doc.SelectNodes("interactive-video/goto");

            if (gotoElements.Count == 0)
            {
                return;
            }

            foreach (XmlElement gotoElement in gotoElements)
			{
				JInteractiveVideoGoto g = new JInteractiveVideoGoto();
				XmlAttribute attr = gotoElement.Attributes["at"];

				if (attr != null)
					g.at = attr.Value;

				attr = gotoElement.Attributes["target"];

				if (attr != null)
					g.target = attr.Value;

				goTos.Add(g);
			}
			
		}

		/// <summary>
		/// Only the quality values low and high are kept, and any other value is ignored. Each
		/// match overwrites the file on the single sources object, so with two high sources the
		/// later one wins.
		/// </summary>
		void parseSources(XmlDocument doc, int courseId, int movieId)
		{
			XmlNodeList sourceElements = doc.SelectNodes("interactive-video/source");

			if (sourceElements.Count == 0)
			{
				return;
			}

			foreach (XmlElement sourceElement in sourceElements)
			{
				XmlAttribute attr = sourceElement.Attributes["quality"];
				string quality = attr != null ? attr.Value : string.Empty;
				attr = sourceElement.Attributes["file"];
				string file = attr != null ? attr.Value : string.Empty;

				switch (quality)
				{
					case "low":
						sources.low.file = file;
						break;

					case "high":
						sources.high.file = file;
						break;
				}
			}
		}

		void parseInteractions(XmlDocument doc)
		{
			XmlNodeList interactionElements = doc.SelectNodes("interactive-video/interaction");

			if (interactionElements.Count == 0)
			{
				return;
			}

			foreach (XmlElement interactionElement in interactionElements)
			{
				JInteraction i = new JInteraction();
				XmlAttribute attr = interactionElement.Attributes["at"];

				if (attr != null)
					i.at = attr.Value;

				attr = interactionElement.Attributes["end"];

				if (attr != null)
					i.end = attr.Value;

				attr = interactionElement.Attributes["type"];

				if (attr != null)
					i.type = attr.Value;

				attr = interactionElement.Attributes["on-fail"];

				if (attr != null)
					i.onFail = attr.Value;

				attr = interactionElement.Attributes["on-success"];

				if (attr != null)
					i.onSuccess = attr.Value;

				attr = interactionElement.Attributes["target"];

				if (attr != null)
					i.target = attr.Value;

				// The lang attribute picks one translation slot. A later command with the same
				// lang overwrites the earlier one, and a missing or unlisted lang is dropped.
				// InnerXml keeps any markup inside the command.
				XmlNodeList commandElements = interactionElement.SelectNodes("command");

				if (commandElements.Count > 0)
				{
					foreach (XmlElement commandElement in commandElements)
					{
						attr = commandElement.Attributes["lang"];
						string lang = attr != null ? attr.Value : string.Empty;

						switch (lang)
						{
							case "pl":
								{
									i.command.pl = commandElement.InnerXml;
									break;
								}
							case "en":
								{
									i.command.en = commandElement.InnerXml;
									break;
								}
							case "de":
								{
									i.command.de = commandElement.InnerXml;
									break;
								}
							case "es":
								{
									i.command.es = commandElement.InnerXml;
									break;
								}
							case "fr":
								{
									i.command.fr = commandElement.InnerXml;
									break;
								}
							case "it":
								{
									i.command.it = commandElement.InnerXml;
									break;
								}
							case "ru":
								{
									i.command.ru = commandElement.InnerXml;
									break;
								}
							case "zh":
								{
									i.command.zh = commandElement.InnerXml;
									break;
								}
							case "ja":
								{
									i.command.ja = commandElement.InnerXml;
									break;
								}
						}
					}
				}
				
				// Only the first content child is read.
				XmlNode contentElement = interactionElement.SelectSingleNode("content");

				if (contentElement != null)
				{
					i.content = contentElement.InnerXml;
				}

				XmlNodeList optionElements = interactionElement.SelectNodes("option");

				if (optionElements.Count > 0)
				{
					foreach (XmlElement optionElement in optionElements)
					{
						JOption o = new JOption();

						attr = optionElement.Attributes["target"];

						if (attr != null)
							o.target = attr.Value;

						// Only the first label of an option is read, and only pl or en labels are
						// stored. An option is added even when it has no label or target.
						XmlNode labelElement = optionElement.SelectSingleNode("label");

						if (labelElement != null)
						{
							attr = labelElement.Attributes["lang"];
							string lang = attr != null ? attr.Value : string.Empty;

							switch (lang)
							{
								case "pl":
									{
										o.label.pl = labelElement.InnerXml;
										break;
									}
								case "en":
									{
										o.label.en = labelElement.InnerXml;
										break;
									}
							}
						}

						i.options.Add(o);
					}
				}

				interactions.Add(i);
			}
		}

		void parseDuration(XmlDocument doc)
		{
			// Duration stays empty when the element is absent. Its text is stored as InnerXml,
			// without parsing.
			XmlNode durationNode = doc.SelectSingleNode("interactive-video/duration");

			if (durationNode != null)
			{
				duration = durationNode.InnerXml;
			}
		}

		static string calculateMD5Hash(string text)
		{
			return Utils.MD5Helper.ComputeMD5HashString(Encoding.ASCII.GetBytes(text));
		}
	}
}
