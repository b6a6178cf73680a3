using DORDANOR.Controllers;

namespace DORDANOR.Global
{
    public static class ServiceOnlineChecker
    {
        /// <summary>
        /// Asks the status service of the current zone on every call, since the zone can change.
        /// </summary>
        public static bool IsOnline
        {
            get { return new SyroTroServiceAvailabilityChecker(URLZoneConfiguration.STATUS_CHECK_URL).CheckServiceAvailability(); }
        }
    }
}
