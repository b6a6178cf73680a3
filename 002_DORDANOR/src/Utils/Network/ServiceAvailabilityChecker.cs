namespace DORDANOR.Utils.Network {
    /// <summary>
    /// Tells whether a remote service answers.
    /// </summary>
    public abstract class ServiceAvailabilityChecker {
        public abstract bool CheckServiceAvailability();
    }
}
