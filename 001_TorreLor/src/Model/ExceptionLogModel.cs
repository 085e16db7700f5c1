/*
 * Carries an exception's message and stack trace together with the user ID, location, comment, app
 * version and OS, for logging.
 */
using System;
namespace TorreLor.Model
{
    public class ExceptionLogModel
    {
        public Guid UserID { get; set; }
        public string Location { get; set; }
        public string Comment { get; set; }
        public string ExMessage { get; set; }
        public string ExStackTrace { get; set; }
        public string Version { get; set; }
        public string OS { get; set; }
    }
}
