/*
 * Static event hub: any code can signal that activity data changed, and subscribers receive the
 * sender.
 */
using System;

namespace TorreLor.Services
{
    public static class DataChangedEventService
    {
        public static event EventHandler ActivityDataChanged;

        public static void RaiseActivityDataChanged(object sender)
        {
            ActivityDataChanged?.Invoke(sender, EventArgs.Empty);
        }
    }
}
