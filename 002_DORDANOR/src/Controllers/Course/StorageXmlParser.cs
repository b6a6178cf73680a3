/*
 * Reads a prefetch XML stream forward-only and fills an XmlTagArchive from three element names:
 * archive, course and file. Nesting is not checked, so each element is handled by its name
 * wherever it appears, and a later archive or course element overwrites earlier values. File
 * entries that fail IsValid are dropped silently. A malformed number throws from XmlConvert to the
 * caller, which StorageXmlDownloader logs before returning null.
 */
using System.IO;
using System.Xml;
namespace DORDANOR.Controllers.Course
{
    public class StorageXmlParser
    {
        public XmlTagArchive FromStream(Stream stream)
        {
            // A null or unreadable stream gives null, while XML without any of these elements
            // gives an archive with only default values.
            if (stream == null || !stream.CanRead)
                return null;
            XmlTagArchive archive = new XmlTagArchive();
            using (XmlTextReader xmlReader = new XmlTextReader(stream))
            {
                xmlReader.WhitespaceHandling = WhitespaceHandling.None;
                // A DOCTYPE is skipped rather than processed.
                xmlReader.DtdProcessing = DtdProcessing.Ignore;
                // With namespaces off, prefixed names are matched literally, so "x:file" is not
                // treated as "file".
                xmlReader.Namespaces = false;
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        switch (xmlReader.Name)
                        {
                            case "archive":
                                // Missing url or hash become empty strings, and a missing length
                                // leaves Length at 0, which no downloaded file length can match
                                // unless it is empty.
                                archive.Url = xmlReader.GetAttribute("url") ?? string.Empty;
                                archive.Hash = xmlReader.GetAttribute("hash") ?? string.Empty;
                                string lenAttribute = xmlReader.GetAttribute("length");
                                if (lenAttribute != null)
                                {
                                    // XmlConvert parses invariant XML number text, so "1048576"
                                    // becomes 1048576 and text such as "1,048,576" throws.
                                    archive.Length = XmlConvert.ToInt64(lenAttribute);
                                }
                                break;
                            case "course":
                                archive.Course.Guid = xmlReader.GetAttribute("guid") ?? string.Empty;
                                break;
                            case "file":
                                // Each file element gets a new entry, and any attribute it lacks
                                // keeps the constructor default.
                                XmlTagFile file = new XmlTagFile();
                                string attribute = xmlReader.GetAttribute("page-number");
                                if (attribute != null)
                                {
                                    file.PageNumber = XmlConvert.ToInt32(attribute);
                                }
                                attribute = xmlReader.GetAttribute("offset");
                                if (attribute != null)
                                {
                                    file.Offset = XmlConvert.ToInt64(attribute);
                                }
                                attribute = xmlReader.GetAttribute("length");
                                if (attribute != null)
                                {
                                    file.Length = XmlConvert.ToInt64(attribute);
                                }
                                file.Hash = xmlReader.GetAttribute("hash") ?? string.Empty;
                                file.Path = xmlReader.GetAttribute("path") ?? string.Empty;
                                // Dropped entries never reach attachArchive, so those files are
                                // not registered for the course.
                                if (file.IsValid())
                                {
                                    archive.Course.Files.Add(file);
                                }
                                break;
                        }
                    }
                }
            }
            return archive;
        }
    }
}
