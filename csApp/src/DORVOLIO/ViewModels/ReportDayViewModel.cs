/*
 * Backs a daily report by querying orders with one status between a start and an end date, putting
 * the rows in Items and the totals in ItemsFoot. The dates come either from a year-month-day
 * string given to the constructor, which selects that single day, or from the month picker, which
 * selects a whole month in the start date's year. A search asked for while one runs is remembered
 * and run once that one ends.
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
    public class ReportDayViewModel : BaseBarcodescanAndTakePhotoViewModel
    {
        /// <summary>
        /// This stays false until the first query ends. Until then, a month set on the picker
        /// neither changes the dates nor searches, so with no date given the first query covers
        /// today only.
        /// </summary>
        private bool 已初始化 = false;


        public DateTime 起始日期 { get => _起始日期; set => SetProperty(ref _起始日期, value); }
        public DateTime 结束日期 { get => _结束日期; set => SetProperty(ref _结束日期, value); }
        private DateTime _起始日期 = DateTime.Now;
        private DateTime _结束日期 = DateTime.Now;

        public ReportDayViewModel(string 指定日期 = null)
        {
            Title = "日报表";
            Items = new List<Order>();
            ItemsFoot = new List<OrderTotal>();

            if (指定日期 != null)
            {
                // The month argument 1 is ignored when a date string is passed.
                日期选择(1, 指定日期);
            }
            else
            {
                PickerDatesSelectedIndex = DateTime.Now.Month - 1;
                搜索();
            }

        }

        public List<Order> Items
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
        private List<Order> items;
        private List<OrderTotal> itemsFoot;
        private int pickerDatesSelectedIndex;

        public int PickerDatesSelectedIndex
        {
            get => pickerDatesSelectedIndex;
            set
            {
                SetProperty(ref pickerDatesSelectedIndex, value);
                // -1, meaning no selection, is ignored; indexes 0 to 11 map to months 1 to 12.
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
                Items = await 全局Pos.日报表Async(
                    起始日期.Date, 结束日期.Date, 查询条件 + 状态, " ORDER BY Orders.OrderDate,Orders.OrderID");

                ItemsFoot = await 全局Pos.日报表合计Async(
                   起始日期.Date, 结束日期.Date, 查询条件 + 状态, "");

                Console.WriteLine("执行日报表查询");
            }
            finally
            {
                IsRefreshing = false;
            }

            已初始化 = true;
            // The flag is cleared before the rerun, so the rerun is not itself rejected.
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
                // Expects at least three '-'-separated integers with the year first; Parse or the
                // DateTime constructor throws on anything else.
                var a = 日期.Split("-");
                var year = Int32.Parse(a[0]);
                var month = Int32.Parse(a[1]);
                var day = Int32.Parse(a[2]);
                起始日期 = new DateTime(year, month, day);

                结束日期 = new DateTime(year, month, day);
                // The picker setter re-enters 日期选择 with only a month, but because 已初始化 is still
                // false at construction, it does not widen the single day to a whole month.
                PickerDatesSelectedIndex = month - 1;
                搜索();
            }
            else
            {
                if (已初始化)
                {
                    // Keeps the start date's year. For example, month 2 gives the 1st through the
                    // day before March 1st, which is the 29th in a leap year.
                    起始日期 = new DateTime(起始日期.Date.Year, 月份, 1);
                    结束日期 = 起始日期.AddMonths(1).AddDays(-1);
                    搜索();
                }
            }
        }
    }
}
