/*
 * Describes one course as seen during synchronization: guid, titles, type, ownership and a clear
 * date. A collection of these is keyed by guid. String setters trim and turn null into an empty
 * string, so stored strings are never null. Equality and hashing use the guid alone, matching the
 * collection's key, so two infos with the same guid and different titles count as the same course.
 */
using DORDANOR.data;
using DORDANOR.data.course;
using System;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Synchronization
{
    [System.Diagnostics.DebuggerDisplay("Guid = {Guid}, Title = {Title}")]
    public class SynchronizationCourseInfo : IEquatable<SynchronizationCourseInfo>
    {
        private string guid;
        private string title;
        private string titlePrefix;
        private string titleSubtitle;
        private COURSE_TYPE type;
        private bool own;
        private DateTime clearDate;

        public string Guid
        {
            get { return guid; }
            // For example, " abc " is stored as "abc", and null is stored as an empty string.
            set { guid = value?.Trim() ?? string.Empty; }
        }
        public string Title
        {
            get { return title; }
            set { title = value?.Trim() ?? string.Empty; }
        }
        public string TitlePrefix
        {
            get { return titlePrefix; }
            set { titlePrefix = value?.Trim() ?? string.Empty; }
        }
        public string TitleSubtitle
        {
            get { return titleSubtitle; }
            set { titleSubtitle = value?.Trim() ?? string.Empty; }
        }
        public COURSE_TYPE Type
        {
            get { return type; }
            set { type = value; }
        }
        public bool Own
        {
            get { return own; }
            set { own = value; }
        }
        public DateTime ClearDate
        {
            get { return clearDate; }
            set { clearDate = value; }
        }
        /// <summary>
        /// True only for an owned course that is not the knowledge base; an owned BASE course gives
        /// false.
        /// </summary>
        public bool IsPrivate { get { return own && type != COURSE_TYPE.BASE; } }
        public bool IsKnowledgeBase { get { return type == COURSE_TYPE.BASE; } }

        /// <summary>
        /// Defaults: empty strings, not owned, REGULAR type and DateTime.MinValue as the clear
        /// date.
        /// </summary>
        public SynchronizationCourseInfo()
        {
            guid = string.Empty;
            own = false;
            title = string.Empty;
            titlePrefix = string.Empty;
            titleSubtitle = string.Empty;
            clearDate = DateTime.MinValue;
            type = COURSE_TYPE.REGULAR;
        }
#region IEquatable
        public bool Equals(SynchronizationCourseInfo info)
        {
            if(info == null)
            {
                return false;
            }
            if(object.ReferenceEquals(this, info))
            {
                return true;
            }
            // Uses ordinal, case-sensitive string equality, so guids that differ only in case are
            // different courses.
            return guid == info.guid;
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as SynchronizationCourseInfo);
        }
        public override int GetHashCode()
        {
            // Guid is never null, since both the constructor and the setter substitute an empty
            // string.
            return Guid.GetHashCode();
        }
#endregion
    }
    /// <summary>
    /// Dictionary of infos keyed by their trimmed Guid, with no internal locking.
    /// </summary>
    public class SynchronizationCourseInfoCollection : IEnumerable<SynchronizationCourseInfo>
    {
        Dictionary<string, SynchronizationCourseInfo> dic;
        public int Count { get { return dic.Count; } }

        public SynchronizationCourseInfoCollection()
        {
            dic = new Dictionary<string, SynchronizationCourseInfo>();
        }

        /// <summary>
        /// A null or empty guid returns null. The argument is not trimmed, so it must match the
        /// stored trimmed key exactly.
        /// </summary>
        public SynchronizationCourseInfo Get(string guid)
        {
            if (string.IsNullOrEmpty(guid) || !dic.ContainsKey(guid))
            {
                return null;
            }
            return dic[guid];
        }
        /// <summary>
        /// An info whose guid is already present is ignored, so the first one stays. Changing an
        /// info's Guid after adding it does not move its key.
        /// </summary>
        public void Add(SynchronizationCourseInfo info)
        {
            if (info != null)
            {
                if (!dic.ContainsKey(info.Guid))
                {
                    dic.Add(info.Guid, info);
                }
            }
        }
        public bool Remove(SynchronizationCourseInfo info)
        {
            // Removes by the info's current Guid; a null argument returns false.
            return info == null ? false : dic.Remove(info.Guid);
        }
        public void Clear()
        {
            dic.Clear();
        }

        #region IEnumerable
        public IEnumerator<SynchronizationCourseInfo> GetEnumerator()
        {
            return dic.Values.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
