/*
 * Analytics contract: logs named events, optionally with a value to sum and one key-value pair,
 * and sets or clears the user ID.
 */
namespace TorreLor.DependencyServices
{
    public interface IFacebookAnalytics
    {
        void LogEvent(string eventName);

        void LogEvent(string eventName, double valueToSum, string key, string value);

        void SetUserID(string userID);

        void SetUserID(string userID, string key, string value);

        void ClearUserID();
    }
}
