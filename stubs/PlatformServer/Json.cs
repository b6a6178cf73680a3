// Stand-in for the remote learning platform: the JSON it reads and writes.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace PlatformServer
{
	static class Json
	{
		public static string ToString<T>(T value)
		{
			using (var ms = new MemoryStream())
			{
				new DataContractJsonSerializer(typeof(T)).WriteObject(ms, value);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		public static T FromString<T>(string text)
		{
			using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(text)))
			{
				return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
			}
		}

		public static T FromFile<T>(string path)
		{
			return FromString<T>(File.ReadAllText(path));
		}
	}

	/// <summary>
	/// data/settings.json: the user the login page signs in, and the user's media quota in bytes.
	/// </summary>
	[DataContract]
	class Settings
	{
		[DataMember(Name = "userId")] public int UserId;
		[DataMember(Name = "userName")] public string UserName;
		[DataMember(Name = "userEmail")] public string UserEmail;
		[DataMember(Name = "mediaQuota")] public long MediaQuota;
	}

	[DataContract]
	class JSession
	{
		[DataMember] public string id, serviceTicket, username, userEmail;
		[DataMember] public int userId, counter;
		[DataMember] public long modified, created;
	}

	[DataContract]
	class JLearnedCourse
	{
		[DataMember] public int id, allPages, introducedPages, selectedUnitNumber;
		[DataMember] public string guid, title, titlePrefix, titleSubtitle, author, rightsOwner, type, version, status, logoUrl;
		[DataMember] public string createDate, languageSource, languageTaught, treeGuid, defTreeGuid, pagesConfiguration, modified, modifiedUTC;
		[DataMember] public short treeNumber, defTreeNumber;
		[DataMember] public long courseSize;
		[DataMember] public List<JTree> trees;
	}

	[DataContract]
	class JTree
	{
		[DataMember] public int courseId;
		[DataMember] public short number;
		[DataMember] public string name, guid, typeName;
		[DataMember] public bool defaultTree;
	}

	[DataContract]
	class Notification
	{
		[DataMember] public int id;
		[DataMember] public bool disabled;
		[DataMember] public string validFrom, validTo, type, platform;
		[DataMember] public List<NotificationContent> content;
	}

	[DataContract]
	class NotificationContent
	{
		[DataMember] public string language, title, shortMessage, message;
	}

	[DataContract]
	class UpdateRequest
	{
		[DataMember] public UpdateApplication application;
	}

	[DataContract]
	class UpdateApplication
	{
		[DataMember] public string version;
	}

	[DataContract]
	class UpdateReply
	{
		[DataMember] public long size;
		[DataMember] public string version, crc, url;
	}

	[DataContract]
	class Mail
	{
		[DataMember] public int userId;
		[DataMember] public string type, brandName, body;
	}

	[DataContract]
	class DayStats
	{
		[DataMember] public string date;
		[DataMember] public int learnPagesCounter, repetitionPagesCounter;
		[DataMember] public long learnPagesTime, repetitionPagesTime;
	}

	[DataContract]
	class DictionaryHit
	{
		[DataMember] public string guid, name, question, answer;
		[DataMember] public int pageNumber;
	}
}
