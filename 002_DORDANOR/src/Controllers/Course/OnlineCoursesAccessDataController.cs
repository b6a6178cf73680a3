/*
 * Fetches a user's course-access data from the remote proxy with the current session's ids, stores
 * it encrypted in a per-user database record and decrypts it on read. SwitchUser loads the record
 * for Get, and CheckAndUpdate refreshes it.
 */
using System.Security.Cryptography;

using DORDANOR.Utils.Security.Cryptography;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Security.Cryptography;
using DORDANOR.Utils.Converters;


namespace DORDANOR.Controllers.Course
{
    public class OnlineCoursesAccessDataController : Controller
    {
        private EntityOnlineServiceData data;

        public OnlineCoursesAccessDataController(MainController ctrl)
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
            var response = SyroTroProxy.GetApiUsersAccesses(session.UserId, session.SessionId);
            // An empty response skips the write, so Get keeps returning the last stored data.
            if (response != string.Empty)
            {
                // Whether a record already exists for this user decides between updating it and
                // inserting a new one.
                var stored = data.Load(session.UserId);
                data.UserId = session.UserId;
                data.CoursesAccessData = OnlineDataEncryptor.EncryptData(response);
                if (stored)
                    data.Update();
                else
                    data.Insert();
            }
        }

        public string Get()
        {
            return OnlineDataEncryptor.DecryptData(data.CoursesAccessData);
        }
    }
}
