/*
 * Lists items from DataStore. LoadItemsCommand refills the collection, and an 添加 message from
 * NewItemPage appends a new item and stores it.
 */
using DORVOLIO.Models;

using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;

using static csApp.Models.常量;

namespace DORVOLIO.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        public ObservableCollection<Item> Items { get; set; }
        public Command LoadItemsCommand { get; set; }

        public ItemsViewModel()
        {
            Title = "今日推荐";
            Items = new ObservableCollection<Item>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            MessagingCenter.Subscribe<csApp.Views.NewItemPage, Item>(this, MsgType.添加.ToString(), async (obj, item) =>
            {
                var newItem = item as Item;
                Items.Add(newItem);
                // The item appears in the list before the store save finishes.
                await DataStore.AddItemAsync(newItem);
            });
        }
        async Task ExecuteLoadItemsCommand()
        {
            // A load started while another is running returns at once.
            if (IsRefreshing)
                return;

            IsRefreshing = true;

            try
            {
                // The list is cleared before fetching, so if the fetch fails it stays empty.
                Items.Clear();
                var items = await DataStore.GetItemsAsync(true);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                // Runs even after an error, so later loads are not blocked.
                IsRefreshing = false;
            }
        }
    }
}
