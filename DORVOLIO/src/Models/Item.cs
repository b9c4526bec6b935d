/*
 * Plain data holder with a string ID, a text and a description.
 */
namespace DORVOLIO.Models
{
    public class Item
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }
}
