/*
 * Holds a product image as raw bytes with an ID; 图片 starts as an empty string, not null.
 */
namespace DORVOLIO.Models
{
    public class ProductsImage
    {
        public int ID { get; set; }
        public string 图片 { get; set; } = "";
        public byte[] Image { get; set; }
    }
}
