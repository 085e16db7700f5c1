/*
 * Shows an entry pass whose QR code encodes the signed-in user's identity as JSON. The constructor
 * feeds the optional inspection data to the view model, binds it, builds the XAML, and then fills
 * the named controls. When no inspection data is given, it collapses the grid rows that would show
 * it.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using TorreLor.ViewModel.Inspections;
using TorreLor.Extensions;
using Newtonsoft.Json;
using TorreLor.Model;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryPassPage : ContentPage
    {
        EntryPageViewModel vm;
        ZXingBarcodeImageView barcode;

        public EntryPassPage(InspectionData inspectionData = null)
        {
            vm = new EntryPageViewModel(this);
            vm.InspData = inspectionData;
            vm.LoadData(inspectionData);
            BindingContext = vm;
            // The named controls lblInspectionPass, gridMainView and frmQr exist only after this
            // call, so every later step must stay below it.
            InitializeComponent();

            lblInspectionPass.Text = Culture.Inspection.ToUpper() + " ENTRY PASS FOR";

            GenerateQrCode();
            if(inspectionData == null)
            {
                // With no inspection, row 2 becomes a 5-unit spacer and rows 3 to 5 collapse. This
                // needs the XAML grid to define at least six rows.
                gridMainView.RowDefinitions[2].Height = 5;
                gridMainView.RowDefinitions[3].Height = 0;
                gridMainView.RowDefinitions[4].Height = 0;
                gridMainView.RowDefinitions[5].Height = 0;
            }
        }

        void GenerateQrCode()
        {
            try
            {
                var qrData = new QRModel()
                {
                    userID = App.User.UserID.ToString(),
                    firstName = App.User.FirstName,
                    lastName = App.User.LastName,
                    email = App.User.Email,
                    mobile = App.User.Mobile
                };
                // Each QRModel field is written into a JSON string, and that string is the
                // barcode's value.
                string content = JsonConvert.SerializeObject(qrData);
                barcode = new ZXingBarcodeImageView
                {
                    AutomationId = "zxingBarcodeImageView",
                    BarcodeFormat = ZXing.BarcodeFormat.QR_CODE,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The QR image is rendered at 220 by 220 with no margin around it.
                barcode.BarcodeOptions.Width = 220;
                barcode.BarcodeOptions.Height = 220;
                barcode.BarcodeOptions.Margin = 0;
                barcode.BarcodeValue = content;
                frmQr.Content = barcode;
            }
            catch (Exception ex)
            {
                // If building the code fails, the error is logged and the frame keeps the content
                // it was given in XAML.
                Logger.LogError("InspectionsEntryPass", "BuildQRCode", ex);
            }
        }
    }
}
