/*
 * Holds image heights for the move-in success summary page and checks a move-in application with
 * the server. IsInProgress and AddConnectionLog each call a MoveIn endpoint with the application
 * ID and read the reply as a JSON boolean.
 */
using System.Threading.Tasks;

using Xamarin.Forms;
using Newtonsoft.Json;

using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;

namespace TorreLor.ViewModel.MoveIn
{
    class MoveInSuccessSummaryPageViewModel : BaseNavigationPageViewModel
    {
        private bool isLoading;
        /// <summary>
        /// Heights the page sets for its logo, icons and image; each setter notifies only when the
        /// value actually changes.
        /// </summary>
        private double mmiLogoHeight;
        private double mmiProsIconsHeight;
        private double mmiDominosHeight;

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    NotifyPropertyChanged(nameof(IsLoading));
                }
            }
        }

        public double MmiLogoHeight
        {
            get => mmiLogoHeight;
            set
            {
                if (mmiLogoHeight != value)
                {
                    mmiLogoHeight = value;
                    NotifyPropertyChanged(nameof(MmiLogoHeight));
                }
            }
        }

        public double MmiProsIconsHeight
        {
            get => mmiProsIconsHeight;
            set
            {
                if (mmiProsIconsHeight != value)
                {
                    mmiProsIconsHeight = value;
                    NotifyPropertyChanged(nameof(MmiProsIconsHeight));
                }
            }
        }

        public double MmiDominosHeight
        {
            get => mmiDominosHeight;
            set
            {
                if (mmiDominosHeight != value)
                {
                    mmiDominosHeight = value;
                    NotifyPropertyChanged(nameof(MmiDominosHeight));
                }
            }
        }
        public MoveInSuccessSummaryPageViewModel(BindableObject page) : base(page)
        {
        }

        public async Task<bool> IsInProgress(int applicationID)
        {
            var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn?applicationID={applicationID}", false);
            // True only if a response came back without error and its value is non-empty JSON
            // true. "true" gives true, while "false" or an empty value gives false. A value that
            // is not a JSON boolean makes the deserializer throw, and nothing here catches it.
            return response != null && !response.Error && !string.IsNullOrEmpty(response.Value) && JsonConvert.DeserializeObject<bool>(response.Value);
        }

        public async Task<bool> AddConnectionLog(int applicationID)
        {
            // Posts an empty body with the ID in the query string; the reply is judged the same
            // way as in IsInProgress.
            var response = await RemoteDataService.Instance.HttpPost($"api/MoveIn/ConnectionLogFromApplicationID/Add?applicationID={applicationID}", string.Empty);
            return response != null && !response.Error && !string.IsNullOrEmpty(response.Value) && JsonConvert.DeserializeObject<bool>(response.Value);
        }
    }
}
