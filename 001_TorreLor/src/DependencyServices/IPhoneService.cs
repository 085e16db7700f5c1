namespace TorreLor.DependencyServices
{
    public interface IPhoneService
    {
        /// <summary>
        /// The ISO country code of the SIM or network, e.g. "au"; empty when the device has none.
        /// </summary>
        string ICC { get; }
    }
}
