/*
 * Copies the platform's notifications into the local OnlineNotifications table and serves them
 * back from it. CheckAndUpdate fetches the list with the signed-in session and stores each
 * notification by id, inserting or updating it. It then sends any disable that is still pending.
 * Get rebuilds the list from the table alone. DisableNotification only marks a row locally.
 * SynchronizeDisabledNotification tells the platform, whether called directly or through
 * CheckAndUpdate.
 */
using System;
using System.Collections.Generic;
using System.Data;

using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Converters;


namespace DORDANOR.Controllers.Course
{
    /// <summary>
    /// The platform's notifications, cached in OnlineNotifications so they are served offline too.
    /// A notification disabled here stays disabled, and Synchronized tells whether the platform
    /// knows it.
    /// </summary>
    public class OnlineNotificationsDataController : Controller
    {
        /// <summary>
        /// Round-trip format with the UTC offset, used by Get when writing the stored dates back
        /// out as strings.
        /// </summary>
        private const string DATE_FORMAT = "yyyy-MM-ddTHH:mm:sszzz";

        public OnlineNotificationsDataController(MainController ctrl)
            : base(ctrl)
        {
        }

        public void CheckAndUpdate()
        {
            var session  = ctrl.User.Current;
            var response = SyroTroProxy.GetApiUsersNotifications(session.UserId, session.SessionId);
            if (response == string.Empty)
                return;

            foreach (var n in Json.FromString<List<JNotification>>(response))
            {
                var e = new EntityOnlineNotification();
                // Load reports whether the row already exists, which later picks Update over
                // Insert; a loaded row keeps its Disabled and Synchronized values unless the
                // platform disables it.
                var stored = e.Load(n.id);
                e.Id = n.id;
                // A missing or unparsable date is stored as DateTime.MinValue rather than failing
                // the whole list.
                e.ValidFrom = DateTime.TryParse(n.validFrom, out var from) ? from : DateTime.MinValue;
                e.ValidTo = DateTime.TryParse(n.validTo, out var to) ? to : DateTime.MinValue;
                e.Type = n.type;
                e.Content = Json.ToString(n.content ?? new List<JNotificationContent>());
                // Only a platform-side disable sets these flags, so a disable made locally and not
                // yet sent is kept and then sent below.
                if (n.disabled)
                {
                    e.Disabled = true;
                    e.Synchronized = true;
                }
                if (stored)
                    e.Update();
                else
                    e.Insert();

                // A disable made while offline is sent now.
                if (e.Disabled && !e.Synchronized)
                    SynchronizeDisabledNotification(e.Id);
            }
        }

        public List<JNotification> Get()
        {
            // The ids are all read and the reader disposed, with the provider closed, before any
            // notification entity is loaded.
            var ids = new List<int>();
            IDatabaseProvider db = Database.GetProvider();
            using (IDataReader reader = db.ExecuteReader("SELECT Id FROM OnlineNotifications ORDER BY Id"))
            {
                while (reader.Read())
                    ids.Add(reader.GetInt32(0));
            }
            db.Close();

            var notifications = new List<JNotification>();
            foreach (var id in ids)
            {
                var e = new EntityOnlineNotification();
                // A row that can no longer be loaded is skipped.
                if (!e.Load(id))
                    continue;
                notifications.Add(new JNotification {
                    id = e.Id,
                    disabled = e.Disabled,
                    validFrom = e.ValidFrom.ToString(DATE_FORMAT),
                    validTo = e.ValidTo.ToString(DATE_FORMAT),
                    type = e.Type,
                    content = Json.TryFromString<List<JNotificationContent>>(e.Content) ?? new List<JNotificationContent>()
                });
            }
            return notifications;
        }

        /// <summary>
        /// Local only, so it works offline; SynchronizeDisabledNotification tells the platform.
        /// </summary>
        public void DisableNotification(int id)
        {
            var e = new EntityOnlineNotification();
            if (!e.Load(id))
                return;
            e.Disabled = true;
            e.Synchronized = false;
            e.Update();
        }

        public void SynchronizeDisabledNotification(int id)
        {
            var session = ctrl.User.Current;
            // Synchronized is set only after this call returns, so a call that throws leaves it
            // false and CheckAndUpdate sends it again.
            SyroTroProxy.DeleteApiUsersNotifications(session.UserId, id, session.SessionId);
            var e = new EntityOnlineNotification();
            if (e.Load(id))
            {
                e.Synchronized = true;
                e.Update();
            }
        }
    }
}
