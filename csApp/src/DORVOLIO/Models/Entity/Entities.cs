using System.ComponentModel;
using FreeSql.DataAnnotations;

namespace DORVOLIO.Models.Entity
{
    /// <summary>
    /// The whole supplier record; ID is the name of its photo. The entry page binds the client
    /// page's names, which stand for the columns here; a field without a column stays empty.
    /// </summary>
    [Table(Name = "Suppliers")]
    public class Suppliers
    {
        [Column(IsPrimary = true, IsIdentity = true)]
        public int SupplierID { get; set; }
        public string CompanyName { get; set; }
        public string Phone { get; set; }
        public string City { get; set; }
        public string Address { get; set; }

        [Column(IsIgnore = true)]
        public int ID => SupplierID;
        [Column(IsIgnore = true)]
        public string 客户名称 { get => CompanyName; set => CompanyName = value; }
        [Column(IsIgnore = true)]
        public string 电话 { get => Phone; set => Phone = value; }
        [Column(IsIgnore = true)]
        public string 地址 { get => Address; set => Address = value; }
    }

    /// <summary>A supplier as the list shows it, read from the Suppliers table through FreeSql.</summary>
    [Table(Name = "Suppliers")]
    public class SuppliersLite : Suppliers
    {
    }

    /// <summary>A product as the public search shows it, read from the Products table.</summary>
    [Table(Name = "Products")]
    public class ProductsLite : INotifyPropertyChanged
    {
        string pic;
        public string UserCode { get; set; }
        public string BarCode { get; set; }
        public string ProductName { get; set; }
        public int QuantityPerUnit { get; set; }
        public int QuantityPerUnit2nd { get; set; }
        /// <summary>The photo's file name stem, set once the photo is on this device.</summary>
        [Column(IsIgnore = true)]
        public string PIC
        {
            get => pic;
            set { pic = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PIC))); }
        }
        /// <summary>True once the photo was looked for.</summary>
        [Column(IsIgnore = true)]
        public bool Synced { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
