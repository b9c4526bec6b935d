/*
 * Shows a product list bound to ProductsDataService, which serves as both the data source and the
 * binding context, in either a ListView or a CollectionView card layout. A barcode scan is passed
 * on to the service's SearchText. More pages load when the last list row appears or when the
 * collection's remaining-items threshold is reached. Product photos are prepared lazily: a cached
 * local jpg is used if present, otherwise a background SyncDropBox download runs. When the page
 * leaves its parent, the binding context is cleared and a MsgType.注销 message detaches the scanner
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static csApp.Models.常量;
using System.IO;
using DORVOLIO.Services;
using DORVOLIO.ViewModels;
using DORVOLIO.Models;
using DORVOLIO.Models.Entity;
using Microsoft.Extensions.DependencyInjection;

namespace csApp.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProductsPublicPage : ContentPage
{
	private ProductsDataService dataService = Startup.serviceProvider.GetRequiredService<ProductsDataService>();
	private GlobalValue 公共 = Startup.serviceProvider.GetRequiredService<GlobalValue>();
	private IDBConnector 连接 = Startup.serviceProvider.GetRequiredService<IDBConnector>();
	private UserAuthority userAuthority = Startup.serviceProvider.GetRequiredService<UserAuthority>(); 

	/// <summary>
	/// Subfolder name shared by the local cache path and the sync call, so both point at the same
	/// folder.
	/// </summary>
	private string 子目录 { get; } = "Product";

	/// <summary>
	/// One sync instance is shared by every background photo download started from either scroll
	/// handler.
	/// </summary>
	SyncDropBox syncDropBoxWithEvent = new SyncDropBox();

	BaseBarcodescanAndTakePhotoViewModel Barcodescan ;

	public ProductsPublicPage()
    {
        InitializeComponent();

        if (dataService == null)
        {
            dataService = new ProductsDataService(公共,连接, userAuthority);
        }
        dataService.Init(公共.fsql, false, true, true, false, false, false, 10, true);
		
		this.BindingContext = dataService;

        // On WPF, list mode is forced, so LoadMoreListView_ItemAppearing does the paging and photo
        // work and OnCollectionViewScrolled returns at once.
        if (Device.RuntimePlatform == Device.WPF)
        {
            dataService.StyleListView = true;
            dataService.StyleCardView = false; 
        }

        // The scanner view model drives the 扫码 element, and its BarcodeEvent is routed to 扫码结果.
        扫码.BindingContext = Barcodescan = new BaseBarcodescanAndTakePhotoViewModel();
        Barcodescan.BarcodeEvent += 扫码结果;

        // This is async void and not awaited, so the constructor carries on before the storage
        // write completes.
        安全存储();


        
        //注意取消订阅   还需要在调用返回页面时候取消订阅  方法需要自定义
        MessagingCenter.Subscribe<ProductsPublicPage>(this, MsgType.注销.ToString(), (sender) =>
        {
            // Runs when DisposeBindingContext sends the message, so scans stop reaching this page
            // after teardown; unsubscribing here means the handler runs only once.
            Barcodescan.BarcodeEvent -= 扫码结果;
            MessagingCenter.Unsubscribe<ProductsPublicPage>(this, MsgType.注销.ToString());
        });
    }

    private void 扫码结果(string 条码)
    {
        (this.BindingContext as ProductsDataService).SearchText = 条码;
    }


	/// <summary>
	/// Visit the base implementation and stop tracking this view model state
	/// </summary>
	protected override void OnParentSet()
	{
		base.OnParentSet();

		// Parent is null once the page has been removed from its container, which is the cue to
		// tear down.
		if (Parent == null) DisposeBindingContext();
	}
    /// <summary>
    /// Stop tracking view model state and set binding context to null
    /// </summary>
    protected void DisposeBindingContext()
    {
        this.BindingContext = null;

        // This is sent after the binding context is cleared, which triggers the subscription set
        // up in the constructor.
        MessagingCenter.Send(this, MsgType.注销.ToString());
    }




    private async void LoadMoreListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
    {
        if (dataService.StyleListView == false)
        {
            return; 
        }
        ListView listView = sender as ListView;
        // The item source is snapshotted, and the appearing item is compared with the last entry:
        // with 10 rows loaded, the appearance of the tenth row asks for the next page.
        List<ProductsLite> Items = listView.ItemsSource.Cast<ProductsLite>().ToList();
        if (e.Item == Items[Items.Count() - 1])
        {
            await Task.Run(() =>
            {
                // Only requests a page when the service reports a next page and is not already
                // busy, so repeated appearances don't stack loads.
                if (dataService.Ctrl后一页 && dataService.IsBusy == false)
                {
                    dataService.更多Command.Execute(null);
                }
            });

        }
        // Lazy mode applies only when AutoDownloadPhoto is on and ProductsShowPhoto is off;
        // otherwise every item gets its PIC at once.
        if (公共.appSetting.AutoDownloadPhoto && 公共.appSetting.ProductsShowPhoto == false)
        {
            //图片生成延迟到此，可以加快翻页速度
            foreach (var item in Items) 
            {
                // Synced marks an item as already checked, so later appearances skip the file
                // check and the download.
                if (item.Synced == false)
                {
                    // The cache path is built as FolderPath/DSID/Product/<UserCode>.jpg.
                    var tmp = Path.Combine(公共.FolderPath,公共.appSetting.DSID, 子目录, item.UserCode + ".jpg");
                    if (File.Exists(tmp))
                    {
                        item.PIC = item.UserCode;
                    }
                    else
                    {
                        // This is fire-and-forget; Synced is set at 140 before the download ends,
                        // so a failed download is not started again by this handler.
                        Task.Run(async () => {

                            string 单个文件 = item.UserCode + ".jpg";
                            int OK = await syncDropBoxWithEvent.StartSyncDropBoxOne(公共.FolderPath, 公共.appSetting.DSID, 子目录, "/APP", Device.RuntimePlatform == Device.Android, null, Startup.serviceProvider.GetRequiredService<GlobalValue>().fsql_dropbox, 单个文件, null);
                            System.Console.WriteLine($"图片异步下载{OK}: {单个文件}");

                            // Any non-zero result counts as success here, whereas the card handler
                            // requires exactly 1.
                            if (OK != 0)
                            {
                                item.PIC = item.UserCode;
                            }

                        });
                    }
                    item.Synced = true;
                }
            }
        }
        else
        {
            foreach (var item in Items)
            {
                item.PIC = item.UserCode;
            }
        }
    }





    /// <summary>
    /// https://docs.microsoft.com/zh-cn/xamarin/get-started/quickstarts/datatemplate-selector-fade
    /// CollectionView 的  VisualState 有问题 https://docs.microsoft.com/zh-cn/xamarin/xamarin-forms/app-fundamentals/visual-states
    /// 翻页处理， https://docs.microsoft.com/zh-cn/xamarin/xamarin-forms/user-interface/collectionview/populate-data
    /// 更多增加长按快捷菜单 https://docs.microsoft.com/zh-cn/xamarin/xamarin-forms/user-interface/context-actions/list-view
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnCollectionViewScrolled(object sender, ItemsViewScrolledEventArgs e)
    {
        if (dataService.StyleCardView == false)
        {
            return;
        }
        var Items = (sender as CollectionView).ItemsSource.Cast<ProductsLite>().ToList();
        // The window starts at the first visible index and takes last minus first plus 9 items:
        // with first 4 and last 7 it takes 12, indices 4 to 15, preparing rows just below the
        // screen.
        var items_当前屏 = Items.Skip(e.FirstVisibleItemIndex).Take(e.LastVisibleItemIndex - e.FirstVisibleItemIndex + 9);  

        if (公共.appSetting.AutoDownloadPhoto && 公共.appSetting.ProductsShowPhoto == false)
        {
            //图片生成延迟到此，可以加快翻页速度
            foreach (var item in items_当前屏)
            {
                System.Console.WriteLine($"检查{items_当前屏.Count()}张图片缓存 ");
                if (item.Synced == false)
                {
                    var tmp = Path.Combine(公共.FolderPath, 公共.appSetting.DSID, 子目录, item.UserCode + ".jpg");
                    System.Console.WriteLine("检查图片缓存: " + tmp);
                    if (File.Exists(tmp))
                    {
                        item.PIC = item.UserCode;
                    }
                    else
                    {
                        Task.Run(async () => {

                            // Unlike the list handler, this passes the bare UserCode and the
                            // BarCode, not UserCode plus ".jpg".
                            int OK = await syncDropBoxWithEvent.StartSyncDropBoxOne(公共.FolderPath, 公共.appSetting.DSID, 子目录, "/APP", 公共.IsAndroid, null, 公共.fsql_dropbox, item.UserCode, item.BarCode);


                            if (OK == 1) // 成功下载
                            {
                                item.PIC = item.UserCode;
                            }
                        });
                    }
                    item.Synced = true;
                }
            }
        }
        else
        {
            foreach (var item in items_当前屏)
            {
                item.PIC = item.UserCode;
            }
        }
    }








    private async void CollectionView_RemainingItemsThresholdReached(object sender, EventArgs e)
    {
        // Uses the same guarded page request as the list handler, on a worker thread.
        await Task.Run(() =>  
        {
            if (dataService.Ctrl后一页 && dataService.IsBusy == false)
            {
                dataService.更多Command.Execute(null);
            }
        });
    }







	private async void 安全存储()
	{
		// SecureStorage is skipped on WPF; elsewhere a token is stored under the "oauth_token"
		// key.
		if (Device.RuntimePlatform != Device.WPF)
		{
			await SecureStorage.SetAsync("oauth_token", "secret-oauth-token-value");
		}
	}

	private async void 从安全存储中检索()
	{
		if (Device.RuntimePlatform != Device.WPF)
		{
			// The retrieved value is awaited and then discarded.
			await SecureStorage.GetAsync("oauth_token");
		}
	}




	/// <summary>
	/// 长按调出使用
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	public async void OnMore(object sender, EventArgs e)
    {
      // This is not awaited, so sharing starts without waiting for the lookup.
      从安全存储中检索();
		var mi = ((MenuItem)sender);
		// CommandParameter must be a ProductsLite, or this cast throws.
		var product = ((ProductsLite)mi.CommandParameter);

		await Share.RequestAsync(new ShareTextRequest
		{
			Text = product.ProductName,
			Title = product.BarCode
		});
	}

	public void OnDelete(object sender, EventArgs e)
    {
        var mi = ((MenuItem)sender);
        // The alert is not awaited and only echoes the command parameter.
        DisplayAlert("Delete Context Action", mi.CommandParameter + " delete context action", "OK");
    }

    private void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        // The slider value is truncated to a whole column count, so 2.7 gives a span of 2, and the
        // whole items layout is replaced.
        var newSpan = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
        {
            Span = (int)e.NewValue
        };
		 collectionViewItemsLayout.SetValue(StructuredItemsView.ItemsLayoutProperty, newSpan);
    }


}
