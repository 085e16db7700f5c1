using System;

namespace TorreLor.ItemViewModels
{
    /// <summary>
    /// Runs its action once when disposed, e.g. to clear a busy flag at the end of a using block.
    /// </summary>
    public sealed class DisposableAction : IDisposable
    {
        private Action action;

        public DisposableAction(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            action?.Invoke();
            action = null;
        }
    }
}
