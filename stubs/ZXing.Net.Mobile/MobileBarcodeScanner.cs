// Stand-in for the ZXing.Net.Mobile package (not served): the phone camera's barcode scanner. What the
// camera reads is the text of STANDIN_SCAN; with it unset the user cancels the scan.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }
        public bool? UseFrontCameraIfAvailable { get; set; }
        public bool? TryHarder { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }

    public class MobileBarcodeScanner
    {
        public string TopText { get; set; }
        public string BottomText { get; set; }
        public string FlashButtonText { get; set; }
        public string CameraUnsupportedMessage { get; set; }
        public string CancelButtonText { get; set; }

        public void Torch(bool on) => Console.WriteLine("[device] scanner torch " + (on ? "on" : "off"));

        /// <summary>The code read, in the first of the possible formats; null for a cancelled scan.</summary>
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var text = Environment.GetEnvironmentVariable("STANDIN_SCAN");
            Console.WriteLine("[device] scan: " + (string.IsNullOrEmpty(text) ? "cancelled" : text));
            return Task.FromResult(string.IsNullOrEmpty(text) ? null
                : new Result(text, null, new ResultPoint[0], options?.PossibleFormats?.FirstOrDefault() ?? BarcodeFormat.QR_CODE));
        }
    }
}
