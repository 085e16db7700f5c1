/*
 * Times code with a Stopwatch that starts in StartNew. LogDuration marks the running total, and
 * GetDuration reports the milliseconds since that mark, or since start if no mark was made.
 */
using System.Diagnostics;

namespace TorreLor.Services
{
    public class DurationLoggerService
    {
        private Stopwatch stopwatch;
        private long elapsedMilliseconds;
        private string methodName;

        private DurationLoggerService(string methodName)
        {
            elapsedMilliseconds = 0;
            stopwatch = Stopwatch.StartNew();
            this.methodName = methodName;
        }

        public static DurationLoggerService StartNew(string methodName)
        {
            return new DurationLoggerService(methodName);
        }

        public void Start()
        {
            stopwatch.Start();
        }

        public void Stop()
        {
            stopwatch.Stop();
        }

        /// <summary>
        /// The stopwatch keeps its running total across this stop and restart; only the mark moves.
        /// For example, LogDuration at 120 ms followed by GetDuration at 200 ms reports 80.
        /// </summary>
        public void LogDuration(string actionName)
        {
            stopwatch.Stop();
            elapsedMilliseconds = stopwatch.ElapsedMilliseconds;

            stopwatch.Start();
        }

        public string GetDuration()
        {
            return $"Duration(milliseconds): {stopwatch.ElapsedMilliseconds - elapsedMilliseconds}";
        }
    }
}
