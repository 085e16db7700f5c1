/*
 * Holds a list of tips and a loading flag for a tips page, and both raise change notifications for
 * their bindings.
 */
using System.Collections.Generic;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Tips
{
    public class TipListPageViewModel : BaseNavigationPageViewModel
    {
        private bool isLoading;
        private List<TipModel> tipList;
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                // Notifies only on an actual change, so setting the same value twice raises
                // nothing.
                if (isLoading != value)
                {
                    isLoading = value;
                    NotifyPropertyChanged(nameof(IsLoading));
                }
            }
        }

        public List<TipModel> TipList
        {
            get { return tipList; }
            // Notifies on every set, even when the same list instance is assigned again. Because
            // List does not report Add, refreshing the view means assigning a list here.
            set {
                tipList = value;
                NotifyPropertyChanged(nameof(TipList));
            }
        }

        public TipListPageViewModel(BindableObject page)
            : base(page)
        {
            // Starts with an empty list rather than null, so bindings have something to read
            // before data arrives.
            TipList = new List<TipModel>();
        }
    }
}
