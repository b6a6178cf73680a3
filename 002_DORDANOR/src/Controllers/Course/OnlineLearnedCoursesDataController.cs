/*
 * Keeps a user's learned-courses JSON from the remote proxy in a per-user database record and
 * answers lookups by course guid from it. CheckAndUpdate refreshes the record for the session's
 * user and SwitchUser loads the stored one. Every read parses the stored text again.
 */
using System;
using System.Collections.Generic;

using System.Security.Cryptography;

using DORDANOR.Utils.Security.Cryptography;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Security.Cryptography;
using DORDANOR.Utils.Converters;


namespace DORDANOR.Controllers.Course
{
    public class OnlineLearnedCoursesDataController : Controller
    {
        private EntityOnlineServiceData data;

        public OnlineLearnedCoursesDataController(MainController ctrl)
            : base(ctrl)
        {
            data = new EntityOnlineServiceData();
        }

        public override void SwitchUser(int userId)
        {
            this.userId = userId;
            data.Load(userId);
        }

        public void CheckAndUpdate()
        {
            var session  = ctrl.User.Current;
            var response = SyroTroProxy.GetApiUsersLearnedCourses(session.UserId, session.SessionId);
            // An empty response leaves the stored data untouched.
            if (response != string.Empty)
            {
                var stored = data.Load(session.UserId);
                data.UserId = session.UserId;
                // Stored as received, without encryption.
                data.LearnedCoursesData = response;
                if (stored)
                    data.Update();
                else
                    data.Insert();
            }
        }

        public List<JLearnedCourses> GetAll()
        {
            var learnedCourses   = Json.TryFromString<List<JLearnedCourses>>(data.LearnedCoursesData);
            // A null parse result becomes an empty list, so callers never get null.
            return (learnedCourses ?? new List<JLearnedCourses>());
        }

        public JLearnedCourses Get(string guid)
        {
            // Returns null when no course has this guid, or the first match if several do.
            return GetAll().Find((c) => c.guid == guid);
        }

        /// <summary>
        /// The platform's modification time of the course; DateTime.MinValue when unknown.
        /// </summary>
        public DateTime GetRemoteCourseModifiedDate(string guid)
        {
            // A missing course gives a null string, so the parse fails. Either way modified keeps
            // its default, so the bool result need not be checked.
            DateTime.TryParse(Get(guid)?.modified, out var modified);
            return modified;
        }
    }
}
