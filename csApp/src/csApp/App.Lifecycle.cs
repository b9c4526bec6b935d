/*
 * Builds the item templates for a list and a selector that picks one per item, and holds the app's
 * static network state. 检测网络断开 creates the three isNet probes that 偏好_连接远程网络 starts, so it must
 * run first, or the probe calls hit null fields. 网络测试成功带 records which network won in NetInUse. 收尾
 * saves the app settings through the service provider.
 */
using DORVOLIO.ViewModels;
using csApp.Convertor;
using csApp.Models;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace csApp
{
    /// <summary>
    /// App() 初始化、附初值
    /// OnStart() 启动、调用一次
    /// 即可连接远程数据库，也可以使用本地离线数据库
    /// </summary>

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static event EventHandler<Page> 页面写完成事件;
        public static event EventHandler<int> 树根首次初始化写完成事件;
        /// <summary>
        /// Passes null as the sender, and the null-conditional call does nothing when no one has
        /// subscribed.
        /// </summary>
        public static void 执行页面写完成事件(Page page) => 页面写完成事件?.Invoke(null, page);

        protected override void OnAppLinkRequestReceived(Uri uri) { }


        /// <summary>
        /// 普通项：显示绑定文本
        /// </summary>
        public DataTemplate DefaultItemTemplate => new DataTemplate(() =>
        {
            var label = new Label();
            // The "." path binds to the item itself, so the label shows the item's string form.
            label.SetBinding(Label.TextProperty, ".");
            // The resource indexer throws if "smallTextSize" is missing, and the cast throws if it
            // is not stored as a double.
            label.FontSize = (double)Resources["smallTextSize"];
            label.Margin = new Thickness(0, 0, 7, 0);
            return label;
        });

        /// <summary>
        /// 突出项：深红文本后接图标
        /// </summary>
        public DataTemplate XamarinFormsItemTemplate => new DataTemplate(() =>
        {
            // The getter makes a new DataTemplate on every read, as DefaultItemTemplate does.
            var label = new Label
            {
                FontSize = (double)Resources["smallTextSize"],
                Margin = new Thickness(0, 0, 7, 0)
            };
            var formatted = new FormattedString();
            var textSpan = new Span { TextColor = Color.DarkRed };
            textSpan.SetBinding(Span.TextProperty, ".");
            formatted.Spans.Add(textSpan);
            // The glyph comes from the font named by the "IconFontFamily" resource, so it renders
            // only when that font is loaded.
            var iconSpan = new Span
            {
                Text = "\uF004",
                TextColor = Color.DarkRed,
                FontFamily = (string)Resources["IconFontFamily"]
            };
            formatted.Spans.Add(iconSpan);
            label.FormattedText = formatted;
            return label;
        });

        void resumeWork()
        {
              
        }

        /// <summary>
        /// 关闭事项：存储 save
        /// </summary>
        Task 收尾()
        {
            Startup.serviceProvider.GetRequiredService<DORVOLIO.Services.GlobalValue>().appSetting.SaveSettingss();
            return Task.CompletedTask;
        }
        static isNet isN1, isN2, isN3;
        /// <summary>
        /// The network that the last successful probe chose; Cts cancels the probes still running,
        /// and mylog keeps their messages.
        /// </summary>
        public static string NetInUse;
        public static CancellationTokenSource Cts = new CancellationTokenSource();
        public static readonly StringBuilder mylog = new StringBuilder();
        //先初始最强网络
        static int detect网cnt = 0; //已经累计多少次了
        void 检测网络断开()
        {
            #region 网络订阅
            isN1 = new isNet("primaryNet", "relay.example");//first
            isN2 = new isNet("secondaryNet", "203.0.113.20");
            isN3 = new isNet("fallbackNet", "203.0.113.30"); //最弱
            Connectivity.ConnectivityChanged += (xx, ee) =>
            {
                var tp = ee.ConnectionProfiles;
            };
            #endregion
        }

        /// <summary>
        /// For example, level 2 shows a warning and sets NetInUse to "internet.DB127". Any level
        /// other than 1 to 3 leaves NetInUse unchanged and only writes a debug line.
        /// </summary>
        public static void 网络测试成功带(int level)
        {
            switch (level)
            {
                case 1:
                    NetInUse = "internet.DB127网";
                    break;

                case 2:
                    Toast.组态异常警告("pleNet走internet");
                    NetInUse = "internet.DB127";
                    break;

                case 3:
                    Toast.暗色("切换本地网络pleNet LAN局域网");
                    NetInUse = "pleNet LAN局域网";
                    break;

                default:
                    Debug.WriteLine("网络level处理不当");
                    break;
            }
        }

        public static async Task 偏好_连接远程网络(bool 要测试swap)
        {
            // A new source is made for each run, so cancelling one taken earlier does not reach
            // these probes.
            Cts = new CancellationTokenSource();
            Task t1, t2, t3;
            // All three probes start before any is awaited, so they run concurrently.
            t1 = isN1.网络畅通4_1();
            t2 = isN2.网络畅通4_2();
            t3 = isN3.网络畅通4_3();
            try
            {
                // The awaits go in order, so a fault in t1 surfaces before t2 or t3 is observed. A
                // cancellation caught here leaves the remaining tasks unawaited, and only
                // OperationCanceledException is logged; any other exception propagates.
                await t1;
                await t2;
                await t3;
            }
            catch (OperationCanceledException)
            {
                mylog.Append("isNet.网测试线程被中断异常");
            }
        }
       

        async Task<bool> 检查更新并获得(string GitHubTop5Item)
        {
            return false;
        }
        bool 回车刷新 = true;
        /// <summary>
        /// 加载web端 Git白名单黑名单 内容
        /// </summary>
        /// <param name="timeout"></param>
        async void 同步远端方法(int timeout = 300)
        {
          
        }

    }
    public class TechItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate XamarinFormsTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast throws if the item is not a string; a null item falls through to
            // DefaultTemplate.
            string itemStr = (string)item;
            // The match is exact and case-sensitive.
            if (itemStr == "Xamarin.Forms") { return XamarinFormsTemplate; }
            return DefaultTemplate;
        }
    }
}
