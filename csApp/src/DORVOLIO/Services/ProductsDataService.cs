using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DORVOLIO.Models.Entity;
using DORVOLIO.ViewModels;
using Xamarin.Forms;

namespace DORVOLIO.Services
{
    /// <summary>
    /// The public product search (ProductsPublicPage): products whose barcode, code or name holds
    /// the search text, shown a page at a time as a list or as cards.
    /// </summary>
    public class ProductsDataService : BaseViewModel
    {
        int pageSize = 10;
        List<ProductsLite> 结果 = new List<ProductsLite>();

        public ObservableCollection<ProductsLite> ItemListOb { get; } = new ObservableCollection<ProductsLite>();
        public ICommand 更多Command { get; }
        public ICommand 切换风格Command { get; }

        bool styleListView, styleCardView, isBusy, ctrl后一页;
        int ctrl记录, ctrl页码;
        public bool StyleListView { get => styleListView; set => SetProperty(ref styleListView, value); }
        public bool StyleCardView { get => styleCardView; set => SetProperty(ref styleCardView, value); }
        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }
        /// <summary>True while more pages are left.</summary>
        public bool Ctrl后一页 { get => ctrl后一页; set => SetProperty(ref ctrl后一页, value); }
        /// <summary>How many products match.</summary>
        public int Ctrl记录 { get => ctrl记录; set => SetProperty(ref ctrl记录, value); }
        /// <summary>How many pages are shown.</summary>
        public int Ctrl页码 { get => ctrl页码; set => SetProperty(ref ctrl页码, value); }

        public ProductsDataService(GlobalValue 公共, IDBConnector 连接, UserAuthority userAuthority)
        {
            this.公共 = 公共;
            this.连接 = 连接;
            Title = "查询";
            更多Command = new Command(() => 下一页());
            切换风格Command = new Command(() =>
            {
                StyleListView = !StyleListView;
                StyleCardView = !StyleListView;
            });
        }

        /// <summary>
        /// Sets the database, the style, the page size and whether a changed SearchText searches at
        /// once (autosearch, unless reset); 初始搜索 shows the first page now. 保留1 and 保留2 are
        /// kept for the caller's shape.
        /// </summary>
        public void Init(IFreeSql fsql, bool styleListView, bool styleCardView, bool 初始搜索, bool reset, bool 保留1, bool 保留2, int pageSize, bool autosearch)
        {
            _fsql = fsql;
            StyleListView = styleListView;
            StyleCardView = styleCardView;
            _reset = reset;
            _autosearch = autosearch;
            this.pageSize = pageSize;
            if (初始搜索)
                搜索();
        }

        public override async void 搜索()
        {
            if (IsBusy || _fsql == null)
                return;
            IsBusy = true;
            try
            {
                string text = SearchText ?? "";
                结果 = await _fsql.Select<ProductsLite>()
                    .WhereIf(text != "", a => a.BarCode.Contains(text) || a.UserCode.Contains(text) || a.ProductName.Contains(text))
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("查询失败: " + ex.Message);
                结果 = new List<ProductsLite>();
            }
            ItemListOb.Clear();
            Ctrl记录 = 结果.Count;
            Ctrl页码 = 0;
            IsBusy = false;
            下一页();
        }

        /// <summary>Adds the next page to ItemListOb.</summary>
        void 下一页()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            foreach (var p in 结果.Skip(Ctrl页码 * pageSize).Take(pageSize))
                ItemListOb.Add(p);
            if (Ctrl页码 * pageSize < 结果.Count)
                Ctrl页码++;
            Ctrl后一页 = Ctrl页码 * pageSize < 结果.Count;
            IsBusy = false;
        }
    }
}
