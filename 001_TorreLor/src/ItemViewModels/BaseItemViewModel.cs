/*
 * Gives item view models a shared IsBusy guard. The wrappers skip work while busy and set IsBusy
 * around the work. They log any exception through LoggerService without rethrowing and clear the
 * flag in finally.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TorreLor.Services;
using MvvmHelpers;

namespace TorreLor.ItemViewModels
{
	public class BaseItemViewModel : BaseViewModel
	{
		#region Methods

		/// <summary>
		/// Shaped as a command's can-execute predicate: the argument is ignored and only the busy
		/// flag decides.
		/// </summary>
		protected bool CanExecuteCommand(object arg)
		{
			return IsNotBusy;
		}

		/// <summary>
		/// Sets IsBusy at once and returns a disposable built around a callback that clears it, so
		/// a using block brackets the busy span.
		/// </summary>
		protected IDisposable Busy()
		{
			IsBusy = true;

			return new DisposableAction(() => IsBusy = false);
		}

		protected void TryCatchWrapper(Action action)
		{
			// Calls made while busy are dropped, not queued, and leave the other call's IsBusy alone.
			if (IsBusy)
			{
				return;
			}

			// A null action is not checked here, so invoking it throws inside the try and is
			// logged like any other failure.
			try
			{
				IsBusy = true;

				action.Invoke();
			}
			catch (Exception ex)
			{
				LoggerService.TrackError(ex);
			}
			finally
			{
				IsBusy = false;
			}
		}

		protected void IsBusyWrapper(Action action)
		{
			if (action == null ||
				IsBusy)
			{
				return;
			}

			try
			{
				IsBusy = true;
				action.Invoke();
			}
			catch (Exception ex)
			{
				LoggerService.TrackError(ex);
			}
			finally
			{
				IsBusy = false;
			}
		}

        /// <summary>
        /// The task is already running when it is passed in. If the model is busy it is never
        /// awaited here, so its faults are not logged by this method.
        /// </summary>
        protected async Task IsBusyWrapperAsync(Task task)
        {
            if (task == null ||
                IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                await task;
            }
            catch (Exception ex)
            {
				LoggerService.TrackError(ex);
			}
            finally
            {
                IsBusy = false;
            }
        }

		#endregion
	}
}
