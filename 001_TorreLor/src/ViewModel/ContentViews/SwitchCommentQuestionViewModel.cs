/*
 * Page-bound view model for a switch comment question. It passes the page to its base and records
 * today's date once, when the object is created.
 */
using System;
using Xamarin.Forms;

namespace TorreLor.ViewModel.ContentViews
{
    public class SwitchCommentQuestionViewModel : BaseNavigationPageViewModel
    {

        /// <summary>
        /// This is the date at construction, with the time removed; it does not advance if the view
        /// stays open past midnight.
        /// </summary>
        public DateTime DateNow = DateTime.Now.Date;
        public SwitchCommentQuestionViewModel(BindableObject page) : base(page)
        {
            Console.WriteLine("");
        }
    }
}
