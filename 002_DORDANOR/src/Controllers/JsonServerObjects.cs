/*
 * Defines data-contract classes whose DataMember names set the key under which each field is
 * written and read, including keys such as "content-type" that are not valid C# identifiers. Most
 * classes only hold data, and their constructors and field initializers fill in zeros, false,
 * empty strings and empty collections. Several classes nest inside one another: environment flags
 * hold access, course and admin objects; notifications hold per-language content; search results
 * hold page hits; course units hold child units; and video interactions hold commands and options.
 * The one method with behaviour, JInteractiveVideo.Fill, loads a page's stored interactions for a
 * course and page and parses them into its private data object.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using DORDANOR.data;
using DORDANOR.Model.Databases.Entities;

namespace DORDANOR.Controllers
{
    /// <summary>
    /// Progress report for a synchronization, with done and total kept as long counters next to a
    /// status text. A new instance reads status "undefined" with 0 of 0 until the caller fills it.
    /// </summary>
    [DataContract]
    public class JCourseSynchronizeProgress
    {
        [DataMember(Name = "statusCode")]
        [IgnoreDataMember]
        public HttpStatusCode statusCode;

        [DataMember(Name = "done")]
        public long done;

        [DataMember(Name = "total")]
        public long total;

        [DataMember(Name = "status")]
        public string status;

        public JCourseSynchronizeProgress()
        {
            // default(HttpStatusCode) is the numeric zero, which matches no named HTTP status, so
            // an unfilled progress object carries no real status.
            statusCode = default(HttpStatusCode);
            status = "undefined";
            done = 0;
            total = 0;
        }
    }

    /// <summary>
    /// Daily limits tied to one userId and courseId pair. Every field is zero after construction,
    /// and nothing here checks that the limits are positive.
    /// </summary>
    [DataContract]
    public class JLearnedCourseConfiguration
    {
        [DataMember(Name = "userId")]
        public int userId;

        [DataMember(Name = "courseId")]
        public int courseId;

        [DataMember(Name = "pagesPerDay")]
        public int pagesPerDay;

        [DataMember(Name = "repetitionsPerDay")]
        public int repetitionsPerDay;

        public JLearnedCourseConfiguration()
        {
            courseId = 0;
            userId = 0;
            pagesPerDay = 0;
            repetitionsPerDay = 0;
        }
    }

    /// <summary>
    /// Same fields as JLearnedCourseConfiguration except repetitionsPerDay, so a payload built from
    /// this type carries only the page limit.
    /// </summary>
    [DataContract]
    public class JLearnedCourseConfigurationPages
    {
        [DataMember(Name = "userId")]
        public int userId;

        [DataMember(Name = "courseId")]
        public int courseId;

        [DataMember(Name = "pagesPerDay")]
        public int pagesPerDay;

        public JLearnedCourseConfigurationPages()
        {
            courseId = 0;
            userId = 0;
            pagesPerDay = 0;
        }
    }

    /// <summary>
    /// Holds a course id, tree number and page number together with lt, rt and depth. All six
    /// fields start at zero, so an unset instance cannot be told apart from one that really points
    /// at zero values.
    /// </summary>
    [DataContract]
    public class JLearnedCourseLastPagePosition
    {
        [DataMember(Name = "courseId")]
        public int courseId;

        [DataMember(Name = "treeNumber")]
        public int treeNumber;

        [DataMember(Name = "pageNumber")]
        public int pageNumber;

        [DataMember(Name = "lt")]
        public int lt;

        [DataMember(Name = "rt")]
        public int rt;

        [DataMember(Name = "depth")]
        public int depth;

        public JLearnedCourseLastPagePosition()
        {
            courseId = 0;
            treeNumber = 0;
            pageNumber = 0;
            lt = 0;
            rt = 0;
            depth = 0;
        }
    }

    /// <summary>
    /// Per-course counters that all start at zero, including scheduledRepetitions, which the
    /// constructor skips but which an int field gets by default.
    /// </summary>
    [DataContract]
    public class JLearnedCourseStats
    {
        [DataMember(Name = "doneNewPages")]
        public int doneNewPages;

        [DataMember(Name = "doneOldRepetitions")]
        public int doneOldRepetitions;

        [DataMember(Name = "doneNewRepetitions")]
        public int doneNewRepetitions;

        [DataMember(Name = "scheduledRepetitions")]
        public int scheduledRepetitions;

        [DataMember(Name = "leftRepetitions")]
        public int leftRepetitions;

        public JLearnedCourseStats()
        {
            doneNewPages = 0;
            doneOldRepetitions = 0;
            doneNewRepetitions = 0;
            leftRepetitions = 0;
        }
    }

    /// <summary>
    /// guid and dateFrom are plain strings rather than Guid or DateTime, so their format is
    /// whatever the code filling them writes. The empty-string initializers mean a new instance
    /// carries "" instead of null.
    /// </summary>
    [DataContract]
    public class JLearnedCourseSynchronizedDate
    {
        [DataMember(Name = "guid")]
        public string guid = string.Empty;

        [DataMember(Name = "dateFrom")]
        public string dateFrom = string.Empty;

        public JLearnedCourseSynchronizedDate()
        {
        }
    }

    /// <summary>
    /// Describes one tree of a course. number is a short, unlike int tree numbers such as
    /// JLearnedCourseLastPagePosition.treeNumber, so a value above 32767 cannot be copied into it
    /// without overflow.
    /// </summary>
    [DataContract]
    public class JLearnedCourseTree
    {
        [DataMember(Name = "courseId")]
        public int courseId;

        [DataMember(Name = "number")]
        public short number;

        /// <summary>
        /// type is numeric while typeName is text, and nothing in this class keeps the two in step.
        /// </summary>
        [DataMember(Name = "type")]
        public int type;

        [DataMember(Name = "name")]
        public string name = string.Empty;

        [DataMember(Name = "guid")]
        public string guid = string.Empty;

        [DataMember(Name = "defaultTree")]
        public bool defaultTree;

        [DataMember(Name = "typeName")]
        public string typeName = string.Empty;

        public JLearnedCourseTree()
        {
        }
    }

    /// <summary>
    /// One day of learning counters for a user and course. day is an int rather than a date type,
    /// and every counter starts at zero.
    /// </summary>
    [DataContract]
    public class JLearnStatsDetails
    {
        [DataMember(Name = "userId")]
        public int userId;

        [DataMember(Name = "courseId")]
        public int courseId;

        [DataMember(Name = "day")]
        public int day;

        [DataMember(Name = "doneLapses")]
        public int doneLapses;

        [DataMember(Name = "doneNewExercises")]
        public int doneNewExercises;

        [DataMember(Name = "doneNewPages")]
        public int doneNewPages;

        [DataMember(Name = "doneNewRepetitions")]
        public int doneNewRepetitions;

        [DataMember(Name = "doneOldRepetitions")]
        public int doneOldRepetitions;

        [DataMember(Name = "introducedPages")]
        public int introducedPages;

        [DataMember(Name = "introducedRepetitions")]
        public int introducedRepetitions;

        [DataMember(Name = "learnPagesCounter")]
        public int learnPagesCounter;

        /// <summary>
        /// The two time totals are long while the page counters next to them are int, so the totals
        /// can grow past int.MaxValue (2147483647) without overflow.
        /// </summary>
        [DataMember(Name = "learnPagesTime")]
        public long learnPagesTime;

        [DataMember(Name = "repetitionPagesCounter")]
        public int repetitionPagesCounter;

        [DataMember(Name = "repetitionPagesTime")]
        public long repetitionPagesTime;

        [DataMember(Name = "scheduledRepetitions")]
        public int scheduledRepetitions;

        public JLearnStatsDetails()
        {
            userId = 0;
            courseId = 0;
            day = 0;
            doneLapses = 0;
            doneNewExercises = 0;
            doneNewPages = 0;
            doneNewRepetitions = 0;
            doneOldRepetitions = 0;
            introducedPages = 0;
            introducedRepetitions = 0;
            learnPagesCounter = 0;
            learnPagesTime = 0;
            repetitionPagesCounter = 0;
            repetitionPagesTime = 0;
            scheduledRepetitions = 0;
        }
    }

    /// <summary>
    /// One entry in a repetition list. DebuggerDisplay only changes how the debugger shows an
    /// instance and has no effect on the serialized keys.
    /// </summary>
    [DataContract]
    [DebuggerDisplay("courseId={courseId}, number={number}")]
    public class JRepetition
    {
        [DataMember(Name = "courseId")]
        public int courseId;

        [DataMember(Name = "number")]
        public int number;

        [DataMember(Name = "name")]
        public string name;

        [DataMember(Name = "level")]
        public string level;

        [DataMember(Name = "lt")]
        public int lt;

        [DataMember(Name = "rt")]
        public int rt;

        [DataMember(Name = "depth")]
        public int depth;

        [DataMember(Name = "introduced")]
        public bool introduced;

        [DataMember(Name = "introducedToday")]
        public bool introducedToday;

        [DataMember(Name = "repetition")]
        public bool repetition;

        [DataMember(Name = "drill")]
        public bool drill;

        [DataMember(Name = "mode")]
        public string mode;

        public JRepetition()
        {
            // Strings start empty and flags false, so a new instance carries "" and false instead
            // of null for name, level and mode.
            name = string.Empty;
            level = string.Empty;
            introduced = false;
            mode = string.Empty;
            introducedToday = false;
            repetition = false;
            drill = false;

            courseId = 0;
            number = 0;
            depth = 0;
            lt = 0;
            rt = 0;
        }
    }

    /// <summary>
    /// Aggregate learning figures. date is an int, like day in JLearnStatsDetails, and every field
    /// is zeroed by the constructor.
    /// </summary>
    [DataContract]
    public class JLearnStats
    {
        [DataMember(Name = "learnPagesCounter")]
        public int learnPagesCounter;

        [DataMember(Name = "learnPagesTime")]
        public long learnPagesTime;

        [DataMember(Name = "repetitionPagesCounter")]
        public int repetitionPagesCounter;

        [DataMember(Name = "repetitionPagesTime")]
        public long repetitionPagesTime;

        [DataMember(Name = "days")]
        public int days;

        [DataMember(Name = "date")] 
        public int date;

        [DataMember(Name = "learnStreak")]
        public int learnStreak;

        [DataMember(Name = "plannedRepetitions")]
        public int plannedRepetitions;

        public JLearnStats()
        {
            date = 0;
            days = 0;
            learnPagesCounter = 0;
            learnPagesTime = 0;
            repetitionPagesCounter = 0;
            repetitionPagesTime = 0;
            learnStreak = 0;
            plannedRepetitions = 0;
        }
    }

    /// <summary>
    /// Three independent counters; nothing here checks that doneReps stays within limit or relates
    /// either to number.
    /// </summary>
    [DataContract]
    public class JRepetitionsNumber
    {
        [DataMember(Name = "number")]
        public int number;

        [DataMember(Name = "doneReps")]
        public int doneReps;

        [DataMember(Name = "limit")]
        public int limit;

        public JRepetitionsNumber()
        {
            number = 0;
            doneReps = 0;
            limit = 0;
        }
    }

    /// <summary>
    /// One calendar cell split into year, month and day integers plus a count. The empty
    /// constructor leaves every field at zero, which is not a valid month or day.
    /// </summary>
    [DataContract]
    [DebuggerDisplay("Day={day}, Count={count}")]
    public class JCalendarDay
    {
        [DataMember(Name = "userId")]
        public int userId;

        [DataMember(Name = "courseId")]
        public int courseId;

        [DataMember(Name = "year")]
        public int year;

        [DataMember(Name = "month")]
        public int month;

        [DataMember(Name = "day")]
        public int day;

        [DataMember(Name = "count")]
        public int count;

        public JCalendarDay()
        {
        }
    }

    /// <summary>
    /// A planned day with its date kept as a string; disabled starts false and repetitions starts
    /// at zero.
    /// </summary>
    [DataContract]
    public class JCalendarPlanDay
    {
        [DataMember(Name = "repetitions")]
        public int repetitions;

        [DataMember(Name = "disabled")]
        public bool disabled;

        [DataMember(Name = "date")]
        public string date = string.Empty;

        public JCalendarPlanDay()
        {
        }
    }

    [DataContract]
    public class JCalendarTag
    {
        [DataMember(Name = "interval")]
        public int interval;

        [DataMember(Name = "tag")]
        public string tag = string.Empty;

        /// <summary>
        /// The field is named intervalHistory but is written under the key "intervalsHistory", so
        /// renaming the field leaves the wire key unchanged while editing Name changes it. The
        /// empty array keeps it from being null on a new instance.
        /// </summary>
        [DataMember(Name = "intervalsHistory")]
        public string[] intervalHistory = new string[] { };

        public JCalendarTag()
        {
        }
    }

    /// <summary>
    /// A lt, rt and depth triple built only through the three-argument constructor, as the class
    /// has no parameterless one.
    /// </summary>
    [DataContract]
    public class JPosition
    {
        [DataMember(Name = "lt")]
        public int lt;

        [DataMember(Name = "rt")]
        public int rt;

        [DataMember(Name = "depth")]
        public int depth;

        /// <summary>
        /// Parameters come as rt, lt, depth, with rt before lt. For example, new JPosition(7, 2, 1)
        /// gives lt = 2 and rt = 7, so swapping the arguments silently swaps the two fields.
        /// </summary>
        public JPosition(int rt, int lt, int depth)
        {
            this.rt = rt;
            this.lt = lt;
            this.depth = depth;
        }
    }

    /// <summary>
    /// Course description sent as one flat object. createDate is a long rather than a date type,
    /// and isMovie is an int rather than a bool.
    /// </summary>
    [DataContract]
    public class JUserCourse
    {
        [DataMember(Name = "id")]
        public int id;

        [DataMember(Name = "ownerId")]
        public int ownerId;

        [DataMember(Name = "baseCourseId")]
        public int baseCourseId;

        [DataMember(Name = "guid")]
        public string guid;

        [DataMember(Name = "collectionGuid")]
        public string collectionGuid;

        [DataMember(Name = "collectionOrder")]
        public int collectionOrder;

        [DataMember(Name = "version")]
        public string version;

        [DataMember(Name = "title")]
        public string title;

        [DataMember(Name = "titlePrefix")]
        public string titlePrefix;

        [DataMember(Name = "titleSubtitle")]
        public string titleSubtitle;

        [DataMember(Name = "languageSource")]
        public int languageSource;

        [DataMember(Name = "languageTaught")]
        public int languageTaught;

        [DataMember(Name = "createDate")]
        public long createDate;

        [DataMember(Name = "author")]
        public string author;

        [DataMember(Name = "translator")]
        public string translator;

        [DataMember(Name = "rightsOwner")]
        public string rightsOwner;

        [DataMember(Name = "defaultPagesPerDay")]
        public int defaultPagesPerDay;

        [DataMember(Name = "defaultLessonsPerDay")]
        public int defaultLessonsPerDay;

        [DataMember(Name = "type")]
        public string type;

        [DataMember(Name = "isMovie")]
        public int isMovie;

        public JUserCourse()
        {
            // All numbers start at zero and all strings empty, so a newly built course carries no
            // nulls.
            id = 0;
            isMovie = 0;
            languageSource = 0;
            languageTaught = 0;
            ownerId = 0;

            author = string.Empty;
            baseCourseId = 0;
            collectionGuid = string.Empty;
            collectionOrder = 0;
            createDate = 0;
            defaultLessonsPerDay = 0;
            defaultPagesPerDay = 0;
            guid = string.Empty;
            rightsOwner = string.Empty;
            title = string.Empty;
            titlePrefix = string.Empty;
            titleSubtitle = string.Empty;
            translator = string.Empty;
            type = string.Empty;
            version = string.Empty;
        }
    }

    /// <summary>
    /// Feature switches, all false by default. The nested objects are created up front, so access,
    /// course and admin are never null on a new instance and appear as objects even when none of
    /// their flags are set.
    /// </summary>
    [DataContract]
    public class JEnvironmentFeatures
    {
        [DataMember(Name = "calendar")]
        public bool calendar;

        [DataMember(Name = "plan")]
        public bool plan;

        [DataMember(Name = "stats")]
        public bool stats;

        [DataMember(Name = "challenges")]
        public bool challenges;

        [DataMember(Name = "files")]
        public bool files;

        [DataMember(Name = "feedback")]
        public bool feedback;

        [DataMember(Name = "orders")]
        public bool orders;

        [DataMember(Name = "dictionary")]
        public bool dictionary;

        [DataMember(Name = "notifications")]
        public bool notifications;

        [DataMember(Name = "mixRepetition")]
        public bool mixRepetition;

        [DataMember(Name = "mixRepetitionTitle")]
        public bool mixRepetitionTitle;

        [DataMember(Name = "tests")]
        public bool tests;

        [DataMember(Name = "access")]
        public JEnvironmentAccess access = new JEnvironmentAccess();

        [DataMember(Name = "course")]
        public JEnvironmentCourse course = new JEnvironmentCourse();

        [DataMember(Name = "admin")]
        public JEnvironmentAdmin admin = new JEnvironmentAdmin();

        public JEnvironmentFeatures()
        {
        }
    }

    /// <summary>
    /// Two long durations for checking and grading an answer; the class does not state their unit.
    /// </summary>
    [DataContract]
    public class JLearnAnswerReqPartialTime
    {
        [DataMember(Name ="timeToCheck")]
        public long timeToCheck;

        [DataMember(Name = "timeToGrade")]
        public long timeToGrade;

        public JLearnAnswerReqPartialTime()
        {
        }
    }


    /// <summary>
    /// A notification with its validity window kept as strings and one JNotificationContent per
    /// entry in content. The list starts empty rather than null, so items can be added straight
    /// away.
    /// </summary>
    [DataContract]
    public class JNotification
    {
        [DataMember(Name="id")]
        public int id;

        [DataMember(Name = "disabled")]
        public bool disabled;

        [DataMember(Name = "validFrom")]
        public string validFrom= string.Empty;

        [DataMember(Name = "validTo")]
        public string validTo= string.Empty;

        [DataMember(Name = "type")]
        public string type= string.Empty;

        [DataMember(Name = "platform")]
        public string platform= string.Empty;

        [DataMember(Name = "content")]
        public List<JNotificationContent> content = new List<JNotificationContent>();

        public JNotification()
        {
        }
    }

    [DataContract]
    public class JNotificationContent
    {
        /// <summary>
        /// language is plain text that tells apart the entries of JNotification.content; nothing
        /// here stops two entries from sharing a language.
        /// </summary>
        [DataMember(Name = "language")]
        public string language = string.Empty;

        [DataMember(Name = "title")]
        public string title = string.Empty;

        [DataMember(Name = "shortMessage")]
        public string shortMessage = string.Empty;

        [DataMember(Name = "message")]
        public string message = string.Empty;

        public JNotificationContent()
        {
        }
    }

    /// <summary>
    /// Per-user settings for one page of a course. configuration and speech are opaque strings that
    /// start empty.
    /// </summary>
    [DataContract]
    public class JPageConfiguration
    {
        [DataMember(Name = "userId")]
        public int userId;

        [DataMember(Name = "courseId")]
        public int courseId;

        [DataMember(Name = "pageNumber")]
        public int pageNumber;

        [DataMember(Name = "configuration")]
        public string configuration= string.Empty;

        [DataMember(Name = "speech")]
        public string speech= string.Empty;

        public JPageConfiguration()
        {
        }
    }

    /// <summary>
    /// A file attached to a page. path is an int while file, type and hash are strings that start
    /// empty.
    /// </summary>
    [DataContract]
    public class JPageFile
    {
        [DataMember(Name = "id")]
        public int id;

        [DataMember(Name = "path")]
        public int path;

        [DataMember(Name = "type")]
        public string type = string.Empty;

        [DataMember(Name = "file")]
        public string file = string.Empty;

        [DataMember(Name = "hash")]
        public string hash= string.Empty;

        public JPageFile()
        {
        }
    }

    /// <summary>
    /// One search hit. DebuggerDisplay only affects the debugger view of number and keywords.
    /// </summary>
    [DataContract]
    [DebuggerDisplay("Number = {number}, Keywords = {keywords}")]
    public class JPageSearch
    {
        [DataMember(Name = "number")]
        public int number;

        [DataMember(Name = "lt")]
        public int lt;

        [DataMember(Name = "rt")]
        public int rt;

        [DataMember(Name = "keywords")]
        public string keywords= string.Empty;

        public JPageSearch()
        {
        }
    }

    /// <summary>
    /// Search result wrapper. count is a plain field, and nothing here keeps it equal to
    /// pages.Count, so the code filling the object must set both.
    /// </summary>
    [DataContract]
    public class JPagesSearch
    {
        [DataMember(Name = "count")]
        public int count;

        [DataMember(Name = "pages")]
        public List<JPageSearch> pages= new List<JPageSearch>();

        /// <summary>
        /// stemmedWords starts as an empty list, so the wrapper carries an empty array rather than
        /// null when no words are added.
        /// </summary>
        [DataMember(Name = "stemmedWords")]
        public List<string> stemmedWords = new List<string>();
        
        public JPagesSearch()
        {
        }
    }

    /// <summary>
    /// A node in a tree of course units, linked downward through children and upward through
    /// parent.
    /// </summary>
    [DataContract]
    [DebuggerDisplay("number={number}, name={name}")]
    public class JCourseUnit
    {
        /// <summary>
        /// parent has no DataMember, so it stays out of the contract. Because children already link
        /// downward, writing parent as well would lead straight back up the tree. No code here sets
        /// it.
        /// </summary>
        public JCourseUnit parent = null;

        [DataMember(Name = "background")]
        public string background;

        [DataMember(Name = "name")]
        public string name;

        [DataMember(Name = "level")]
        public string level;

        [DataMember(Name = "introduced")]
        public bool introduced;

        [DataMember(Name = "courseId")]
        public int courseId;

        [DataMember(Name = "number")]
        public int number;

        [DataMember(Name = "lt")]
        public int lt;

        [DataMember(Name = "rt")]
        public int rt;

        [DataMember(Name = "depth")]
        public int depth;

        [DataMember(Name = "access")]
        public bool access;

        [DataMember(Name = "pagesNumber")]
        public int pagesNumber;

        [DataMember(Name = "introducedNumber")]
        public int introducedNumber;

        [DataMember(Name = "disabled")]
        public bool disabled;

        /// <summary>
        /// Created empty in the constructor, so a leaf unit carries an empty children list and code
        /// can add to it without a null check.
        /// </summary>
        [DataMember(Name = "children")]
        public List<JCourseUnit> children;

        public JCourseUnit()
        {
            parent = null;
            name = string.Empty;
            background = string.Empty;
            level = string.Empty;
            introduced = false;

            courseId = 0;
            number = 0;
            depth = 0;
            lt = 0;
            rt = 0;
            pagesNumber = 0;
            introducedNumber = 0;
            access = false;
            disabled = false;

            children = new List<JCourseUnit>();
        }
    }

    /// <summary>
    /// An interactive video page. The constructor fills every member, so no field starts as null.
    /// </summary>
    [DataContract]
    public class JInteractiveVideo
    {
        [DataMember(Name = "position")]
        public JPosition position;

        /// <summary>
        /// Private, so outside code can change it only through Fill; the DataMember attribute still
        /// puts it in the contract under "data".
        /// </summary>
        [DataMember(Name = "data")]
        private JInteractiveVideoData data;

        [DataMember(Name = "files")]
        public List<string> files;

        [DataMember(Name = "name")]
        public string name;

        [DataMember(Name = "type")]
        public string type;

        [DataMember(Name = "courseId")]
        public int courseId;

        [DataMember(Name = "number")]
        public int number;

        [DataMember(Name = "disabled")]
        public bool disabled;

        /// <summary>
        /// The key "content-type" contains a hyphen, which no C# identifier can, so the field is
        /// named contentType and mapped through Name.
        /// </summary>
        [DataMember(Name = "content-type")]
        public string contentType;

        public JInteractiveVideo()
        {
            // Built with JPosition(0, 0, 0), so the rt-before-lt order of that constructor makes
            // no difference here.
            position = new JPosition(0, 0, 0);
            data = new JInteractiveVideoData();
            files = new List<string>();
            contentType = string.Empty;
            disabled = false;
            name = string.Empty;
            type = string.Empty;
            courseId = 0;
            number = 0;
        }

        /// <summary>
        /// Loads the stored interaction content for courseId and pageNum and parses it into data.
        /// The arguments are not copied into this object's courseId and number fields, so callers
        /// set those separately if they need them.
        /// </summary>
        public void Fill(int courseId, int pageNum)
        {
            // A fresh entity is created and loaded on each call. Any exception from Load is not
            // caught here and reaches the caller.
            EntityPageInteractions pi = new EntityPageInteractions();
            pi.Load(courseId, pageNum);
            try
            {
                // Parse receives the raw content along with the same course and page numbers that
                // were used for loading.
                data.Parse(pi.Content, courseId, pageNum);
            }
            catch (XmlException e)
            {
                // Only XmlException is caught. It is logged and swallowed, so Fill returns
                // normally and data keeps whatever state Parse left it in, while other exceptions
                // propagate.
                Txt.logException(e);
            }
        }
    }

    /// <summary>
    /// Internal, so only code in the same assembly can use it; it holds a single "at" string that
    /// starts empty.
    /// </summary>
    [DataContract]
    internal class JStop
    {
        [DataMember(Name ="at")]
        public string at = string.Empty;

        public JStop()
        {
        }
    }

    /// <summary>
    /// Internal wrapper around a single url string that starts empty.
    /// </summary>
    [DataContract]
    internal class JUrl
    {
        [DataMember(Name ="url")]
        public string url = string.Empty;

        public JUrl()
        {
        }
    }

    /// <summary>
    /// Two JFileQuality entries under "low" and "high", both created up front so neither is null on
    /// a new instance.
    /// </summary>
    [DataContract]
    internal class JSource
    {
        [DataMember(Name="low")]
        public JFileQuality low = new JFileQuality();

        [DataMember(Name="high")]
        public JFileQuality high = new JFileQuality();

        public JSource()
        {
        }

    }

    /// <summary>
    /// Internal holder of a single file name that starts empty.
    /// </summary>
    [DataContract]
    internal class JFileQuality
    {
        [DataMember(Name="file")]
        public string file = string.Empty;

        public JFileQuality()
        {
        }
    }

    /// <summary>
    /// One interaction with its timing, type, content and targets as strings, plus a command and a
    /// list of options.
    /// </summary>
    [DataContract]
    internal class JInteraction
    {
        [DataMember(Name="at")]
        public string at = string.Empty;

        [DataMember(Name="end")]
        public string end = string.Empty;

        [DataMember(Name="type")]
        public string type = string.Empty;

        [DataMember(Name="content")]
        public string content = string.Empty;

        [DataMember(Name="on-fail")]
        public string onFail = string.Empty;

        [DataMember(Name="on-success")]
        public string onSuccess = string.Empty;

        [DataMember(Name="target")]
        public string target = string.Empty;

        /// <summary>
        /// Created up front, so command is present with all its language strings empty even when
        /// the interaction has none.
        /// </summary>
        [DataMember(Name="command")]
        public JCommand command = new JCommand();

        /// <summary>
        /// The list is named options but uses the singular key "option", so the wire key must stay
        /// as written.
        /// </summary>
        [DataMember(Name="option")]
        public List<JOption> options = new List<JOption>();


        public JInteraction()
        {
        }
    }

    /// <summary>
    /// One string per language key; languages that are not filled stay as empty strings rather than
    /// null.
    /// </summary>
    [DataContract]
    internal class JCommand
    {
        [DataMember(Name="en")]
        public string en = string.Empty;

        [DataMember(Name="pl")]
        public string pl = string.Empty;

        [DataMember(Name="de")]
        public string de = string.Empty;

        [DataMember(Name="es")]
        public string es = string.Empty;

        [DataMember(Name="fr")]
        public string fr = string.Empty;

        [DataMember(Name="it")]
        public string it = string.Empty;

        [DataMember(Name="ru")]
        public string ru = string.Empty;

        [DataMember(Name="zh")]
        public string zh = string.Empty;

        [DataMember(Name="ja")]
        public string ja = string.Empty;

        public JCommand()
        {
        }
    }
    
    /// <summary>
    /// Only "en" and "pl" keys exist here, fewer than in JCommand, so option labels carry just
    /// those two languages.
    /// </summary>
    [DataContract]
    internal class JLabel
    {
        [DataMember(Name="en")]
        public string en = string.Empty;
        [DataMember(Name="pl")]
        public string pl = string.Empty;

        public JLabel()
        {
        }
    }

    /// <summary>
    /// An option with a target and a label; the label is created up front so it is never null on a
    /// new instance.
    /// </summary>
    [DataContract]
    internal class JOption
    {
        [DataMember(Name="target")]
        public string target = string.Empty;

        [DataMember(Name="label")]
        public JLabel label = new JLabel();

        public JOption()
        {
        }
    }

    /// <summary>
    /// Public, unlike the other video helper types, and holds an "at" time and a target as strings.
    /// </summary>
    [DataContract]
    public class JInteractiveVideoGoto
    {
        [DataMember(Name="at")]
        public string at = string.Empty;

        [DataMember(Name="target")]
        public string target = string.Empty;

        public JInteractiveVideoGoto()
        {
        }
    }

    /// <summary>
    /// Last synchronization time of a course; empty when the course was never synchronized.
    /// </summary>
    [DataContract]
    public class JCourseSynchronizeDate
    {
        /// <summary>
        /// Kept as a string rather than a DateTime, so its format is set by whoever fills it.
        /// </summary>
        [DataMember(Name = "date")]
        public string date = string.Empty;
    }

    /// <summary>
    /// Due repetitions of one course.
    /// </summary>
    [DataContract]
    public class JCourseRepetitionsNumber
    {
        /// <summary>
        /// Neither field has an initializer, so both read zero until they are set.
        /// </summary>
        [DataMember(Name = "courseId")]
        public int courseId;

        [DataMember(Name = "number")]
        public int number;
    }

    /// <summary>
    /// A single code flag that is false by default.
    /// </summary>
    [DataContract]
    public class JEnvironmentAccess
    {
        [DataMember(Name = "code")]
        public bool code;
    }

    /// <summary>
    /// Course feature flags, with page and reset sub-objects created up front so neither is null on
    /// a new instance.
    /// </summary>
    [DataContract]
    public class JEnvironmentCourse
    {
        [DataMember(Name = "add")]
        public bool add;

        [DataMember(Name = "trees")]
        public bool trees;

        [DataMember(Name = "search")]
        public bool search;

        [DataMember(Name = "relocate")]
        public bool relocate;

        [DataMember(Name = "page")]
        public JEnvironmentCoursePage page = new JEnvironmentCoursePage();

        [DataMember(Name = "reset")]
        public JEnvironmentCourseReset reset = new JEnvironmentCourseReset();
    }

    /// <summary>
    /// Page-level feature flags, all false on a new instance.
    /// </summary>
    [DataContract]
    public class JEnvironmentCoursePage
    {
        [DataMember(Name = "add")]
        public bool add;

        [DataMember(Name = "notes")]
        public bool notes;

        [DataMember(Name = "dismiss")]
        public bool dismiss;

        [DataMember(Name = "fragments")]
        public bool fragments;

        [DataMember(Name = "spellpadKeyboard")]
        public bool spellpadKeyboard;

        [DataMember(Name = "shuffledRepetition")]
        public bool shuffledRepetition;

        [DataMember(Name = "gradeTime")]
        public bool gradeTime;
    }

    /// <summary>
    /// Holds only the progress flag, which starts false.
    /// </summary>
    [DataContract]
    public class JEnvironmentCourseReset
    {
        [DataMember(Name = "progress")]
        public bool progress;
    }

    /// <summary>
    /// Administration features; none are set by the client.
    /// </summary>
    [DataContract]
    public class JEnvironmentAdmin
    {
    }
}
