/*
 * Backs a product search page that searches either on a query passed to PerformSearch or on a
 * barcode scanned with ZXing. The navigate command opens the scanner for the key "Barcodescan",
 * and the scan result is put into SearchTxt and run through PerformSearch on the main thread.
 * Navigation must be set before a scan, since the scanner page is pushed and popped on it.
 */
using DORVOLIO.Services;
using System;
using System.Collections.Generic;
using DORVOLIO.Models;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace DORVOLIO.ViewModels
{
    public class SearchViewModel : BaseViewModel
    {
        #region
        List<Products> searchResults;

        public INavigation Navigation { get; internal set; }
        public ICommand NavigateCommand { get; private set; }
        string searchTxt = "";
        #endregion
        public SearchViewModel()
        {
            NavigateCommand = new Command<string>(async (key) =>
            {
                // Any other key is ignored.
                if (key == "Barcodescan")
                {
                    await btnBarcodescanAsync();
                }
            });
        }
        #region
        /// <summary>
        /// A new Command is created each time this property is read.
        /// </summary>
        public ICommand PerformSearch => new Command<string>(async (query) =>
        {
            SearchResults = await 全局Pos.商品查询Async(query, false, "");
        });

        public List<Products> SearchResults { get => searchResults; set => SetProperty(ref searchResults, value); }
        public string SearchTxt { get => searchTxt; set => SetProperty(ref searchTxt, value); }
        #endregion


        public async Task btnBarcodescanAsync()
        {
            ZXingScannerPage QRScanner;
            try
            {
                MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions
                {
                    AutoRotate = false,
                    UseFrontCameraIfAvailable = false,
                    TryHarder = true
                };
                options.PossibleFormats = new List<ZXing.BarcodeFormat>()
                        {
                            ZXing.BarcodeFormat.CODE_128,
                            ZXing.BarcodeFormat.QR_CODE,
                            ZXing.BarcodeFormat.EAN_8,
                            ZXing.BarcodeFormat.EAN_13
                        };

                ZXingDefaultOverlay overlay = new ZXingDefaultOverlay
                {
                    TopText = "请扫描条码",
                    BottomText = "请对准红线,支持格式\r\nCode128,PDF417,QR,EAN8,EAN13."
                };
                QRScanner = new ZXingScannerPage(options, overlay);
                await Navigation.PushModalAsync(QRScanner);

                QRScanner.OnScanResult += (result) =>
                {
                    csApp.App.震动();

                    // Scanning stops at the first result, so further reads do not run the handler
                    // again while the page closes.
                    QRScanner.IsScanning = false;
                    // Closing the page, updating the bound text and searching all happen on the
                    // main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PopModalAsync(true);
                        // The scanned text is trimmed and upper-cased, shown and searched.
                        SearchTxt = result.Text.ToUpper().Trim();
                        PerformSearch.Execute(SearchTxt);
                    });
                };
            }
            catch (Exception ex)
            {
                // Any failure while setting up or pushing the scanner is shown as an alert with
                // the exception text.
                await Application.Current.MainPage.DisplayAlert("ERROR", "Opening ZXing Failed: " + ex, "OK");
            }

        }
    }
}
