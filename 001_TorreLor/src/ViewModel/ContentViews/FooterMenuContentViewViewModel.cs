using TorreLor.Model;

namespace TorreLor.ViewModel.ContentViews
{
    /// <summary>
    /// Footer tab captions that follow the selected country's wording.
    /// </summary>
    internal class FooterMenuContentViewViewModel : BaseViewModel
    {
        public string Inspections => Culture.Inspections;
        public string Applications => Culture.Applications;
        public string MoveMeIn => Culture.MoveMeIn;
    }
}
