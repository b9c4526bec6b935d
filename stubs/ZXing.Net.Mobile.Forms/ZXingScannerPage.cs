// Stand-in for the ZXing.Net.Mobile.Forms package (not served): the scanner page and its overlay. The
// page shows the overlay; its camera reads through ZXing.Mobile's MobileBarcodeScanner, which reads
// STANDIN_SCAN.
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        private readonly MobileBarcodeScanningOptions _options;
        private ScanResultDelegate _onScanResult;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            _options = options;
            Content = customOverlay;
        }

        /// <summary>Scanning runs while the page is up, until a caller turns it off.</summary>
        public bool IsScanning { get; set; } = true;

        /// <summary>
        /// The callers listen once the page is shown: a code is read then, while scanning, and handed
        /// to the listeners. With nothing to read the page stays until it is closed.
        /// </summary>
        public event ScanResultDelegate OnScanResult
        {
            add
            {
                _onScanResult += value;
                var result = IsScanning ? new MobileBarcodeScanner().Scan(_options).Result : null;
                if (result != null)
                    _onScanResult(result);
            }
            remove => _onScanResult -= value;
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        public string TopText { get; set; }
        public string BottomText { get; set; }
        public bool ShowFlashButton { get; set; }
    }
}
