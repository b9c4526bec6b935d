/*
 * Backs a yearly report: the year picker sets the dates to January 1 through December 31 of the
 * chosen year and searches, loading rows into Items and order totals into ItemsFoot. The
 * constructor starts with the current year. A search asked for while one runs is dropped rather
 * than queued.
 */
using DORVOLIO.Models;
using DORVOLIO.Services;
using csApp.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DORVOLIO.ViewModels
{
    public class ReportYearViewModel : BaseBarcodescanAndTakePhotoViewModel
    {
        public DateTime 起始日期 { get => _起始日期; set => SetProperty(ref _起始日期, value); }
        public DateTime 结束日期 { get => _结束日期; set => SetProperty(ref _结束日期, value); }
        private DateTime _起始日期 = DateTime.Now;
        private DateTime _结束日期 = DateTime.Now;
        public ReportYearViewModel()
        {
            Title = "年报表";
            Items = new List<ReportsMounthApp>();
            ItemsFoot = new List<OrderTotal>();
            // Setting the property runs 日期选择 and so the first search.
            PickerDatesSelectedItem = DateTime.Now.Year;
        }

        public List<ReportsMounthApp> Items
        {
            get { return items; }
            set { SetProperty(ref items, value); }
        }

        public List<OrderTotal> ItemsFoot
        {
            get { return itemsFoot; }
            set { SetProperty(ref itemsFoot, value); }
        }

        public override void 搜索()
        {
            初始化();
        }

        private string _扫描结果;
        private List<ReportsMounthApp> items;
        private List<OrderTotal> itemsFoot;
        private int pickerDatesSelectedItem;

        public int PickerDatesSelectedItem
        {
            get => pickerDatesSelectedItem;
            set
            {
                SetProperty(ref pickerDatesSelectedItem, value);
                // Both 0 and -1 count as no year chosen.
                if (PickerDatesSelectedItem != 0 && PickerDatesSelectedItem != -1)
                {
                    日期选择(PickerDatesSelectedItem);
                }
            }
        }

        private async void 初始化()
        {
            // A search asked for during a running one is dropped.
            if (IsRefreshing) { return; }
            IsRefreshing = true;
            try
            {
                string 状态 = " and (Orders.Status=N'已结账')";
                string 查询条件 = "";
                //开始日期+状态+Where+排序
                Items = await 全局Pos.年报表Async(
                    起始日期.Date, 结束日期.Date);

                ItemsFoot = await 全局Pos.日报表合计Async(
                   起始日期.Date, 结束日期.Date, 查询条件 + 状态, "");

                Console.WriteLine("执行年报表查询");
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        public override string 扫描结果
        {
            get => _扫描结果;
            set
            {
                SetProperty(ref _扫描结果, value);
                SearchText = 扫描结果;
            }
        }

        private void 日期选择(int 年份)
        {
            起始日期 = new DateTime(年份, 1, 1);
            // Twelve months on from January 1, less one day, is December 31 of the same year.
            结束日期 = 起始日期.AddMonths(12).AddDays(-1);
            搜索();
        }
    }
}
