/*
 * Backs a monthly report: for orders with one status in a calendar month, it loads rows grouped
 * per order day into Items and the period totals into ItemsFoot. The month comes either from a
 * date string given to the constructor or from the month picker. Either way, the dates are set to
 * the month's first and last day and a search is run. A search asked for while one runs is run
 * once that one ends.
 */
using DORVOLIO.Models;
using DORVOLIO.Services;
using csApp.Models;
using FreeSql;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DORVOLIO.ViewModels
{
    public class ReportMounthViewModel : BaseBarcodescanAndTakePhotoViewModel
    {
        public DateTime 起始日期 { get => _起始日期; set => SetProperty(ref _起始日期, value); }
        public DateTime 结束日期 { get => _结束日期; set => SetProperty(ref _结束日期, value); }
        private DateTime _起始日期 = DateTime.Now;
        private DateTime _结束日期 = DateTime.Now;

        public ReportMounthViewModel(string 指定日期 = null)
        {
            Title = "月报表";
            Items = new List<ReportsMounthApp>();
            ItemsFoot = new List<OrderTotal>();

            if (指定日期 != null)
            {
                // The month argument is ignored when a date string is given.
                日期选择(DateTime.Now.Month, 指定日期);
            }
            else
            {
                // The setter selects this month and starts the first search; the constructor does
                // not call 搜索 itself.
                PickerDatesSelectedIndex = DateTime.Now.Month - 1;
            }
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
        private int pickerDatesSelectedIndex;

        public int PickerDatesSelectedIndex
        {
            get => pickerDatesSelectedIndex;
            set
            {
                SetProperty(ref pickerDatesSelectedIndex, value);
                // -1 is ignored; indexes 0 to 11 map to months 1 to 12.
                if (PickerDatesSelectedIndex != -1)
                {
                    日期选择(PickerDatesSelectedIndex + 1);
                }
            }
        }

        private bool 再查;
        private async void 初始化()
        {
            // A search asked for while one runs is run once that one ends.
            if (IsRefreshing) { 再查 = true; return; }
            IsRefreshing = true;
            try
            {
                // Only orders whose Status equals this one value are counted.
                string 状态 = " and (Orders.Status=N'已结账')";
                string 查询条件 = "";
                //开始日期+状态+Where+排序
                Items = await 全局Pos.月报表Async(
                    起始日期.Date, 结束日期.Date, 查询条件 + 状态,
                    " group by CONVERT(VARCHAR(10), OrderDate, 121) Order by CONVERT(VARCHAR(10), OrderDate, 121) ");

                // The totals reuse the daily report's totals query over the same range.
                ItemsFoot = await 全局Pos.日报表合计Async(
                   起始日期.Date, 结束日期.Date, 查询条件 + 状态, "");

                Console.WriteLine("执行月报表查询");
            }
            finally
            {
                IsRefreshing = false;
            }
            if (再查) { 再查 = false; 初始化(); }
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

        private void 日期选择(int 月份, string 日期 = null)
        {
            if (日期 != null)
            {
                // Only the year and month are read, so any day part is ignored.
                var a = 日期.Split("-");
                var year = Int32.Parse(a[0]);
                var month = Int32.Parse(a[1]);
                起始日期 = new DateTime(year, month, 1);
                结束日期 = 起始日期.AddMonths(1).AddDays(-1);
                // The backing field is set directly, bypassing the setter, so the picker does not
                // re-enter 日期选择 and start a second search.
                pickerDatesSelectedIndex = month - 1;
                搜索();
            }
            else
            {
                // Keeps the start date's year. For example, month 4 gives the 1st to the 30th.
                起始日期 = new DateTime(起始日期.Date.Year, 月份, 1);
                结束日期 = 起始日期.AddMonths(1).AddDays(-1);
                搜索();
            }
        }
    }
}
