/*
 * Builds a list cell that makes its view model, passing the cell itself, binds to it, then loads
 * its XAML layout, logging any failure instead of throwing.
 */
using System;
using TorreLor.Extensions;
using TorreLor.ViewModel.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.Applications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchCommentQuestionView : ViewCell
    {
        SwitchCommentQuestionViewModel vm = null;
        
        public SwitchCommentQuestionView()
        {
            try
            {
				vm = new SwitchCommentQuestionViewModel(this);
                // Set before InitializeComponent, so bindings created while the layout loads
                // already see the view model.
                BindingContext = vm;
                InitializeComponent();
                
            }
            catch (System.Exception ex)
            {
				// After a failure the cell is left partly built, with vm possibly still null.
				Logger.LogError("SwitchCommentQuestionView", "SwitchCommentQuestionView", ex);
			}
        }

    }
}
