/*
 * Holds one Item; its Text becomes the Title, and a null item gives a null Title.
 */
using DORVOLIO.Models;

namespace DORVOLIO.ViewModels
{
    public class ItemDetailViewModel : BaseViewModel
    {
        public Item Item { get; set; }
        public ItemDetailViewModel(Item item = null)
        {
            Title = item?.Text;
            Item = item;
        }
    }
}
