// Stand-in for the ZXing.Net.Mobile.Forms package (not served here): only the members the app calls.
// The barcode types come from the served ZXing.Net package. The view is a plain Forms Image that holds
// the format, the encoding options and the value to encode. It cannot draw the picture, so its image is
// named after what it encodes ("QR_CODE {value}"), which a text host shows.
using Xamarin.Forms;
using ZXing;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeFormatProperty = BindableProperty.Create(
            nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE);

        public static readonly BindableProperty BarcodeOptionsProperty = BindableProperty.Create(
            nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView),
            defaultValueCreator: _ => new EncodingOptions());

        public static readonly BindableProperty BarcodeValueProperty = BindableProperty.Create(
            nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), string.Empty,
            propertyChanged: (b, _, value) => ((ZXingBarcodeImageView)b).Source = ImageSource.FromFile($"{((ZXingBarcodeImageView)b).BarcodeFormat} {value}"));

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        /// <summary>The text the barcode encodes.</summary>
        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }
    }
}

namespace ZXing.Mobile
{
    // Keeps the imported namespace present; the app uses nothing from it.
    internal static class NamespaceMarker
    {
    }
}
