using DORDANOR.Model.Databases.Entities;


namespace DORDANOR.Controllers.Course
{
    /// <summary>
    /// The user's branding from the platform, cached in OnlineServiceData so it is served offline too.
    /// </summary>
    public class OnlineBrandingDataController : Controller
    {
        private EntityOnlineServiceData data;

        public OnlineBrandingDataController(MainController ctrl)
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
            var response = SyroTroProxy.GetApiUsersBranding(session.UserId, session.SessionId);
            if (response != string.Empty)
            {
                var stored = data.Load(session.UserId);
                data.UserId = session.UserId;
                data.ApplicationBrandingData = response;
                if (stored)
                    data.Update();
                else
                    data.Insert();
            }
        }

        /// <summary>
        /// The platform's JSON as it came (the page reads it), empty when nothing is cached.
        /// </summary>
        public string Get()
        {
            return data.ApplicationBrandingData;
        }
    }
}
