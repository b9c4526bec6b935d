using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DORVOLIO.Models
{
    public class Products : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public string 条码 { get; set; }
        public string 编号 { get; set; }
        public string 商品 { get; set; }
        public double 成本 { get; set; }
        public double 价格 { get; set; }
        public double 价格2 { get; set; }
        public double 价格3 { get; set; }
        public double 价格4 { get; set; }
        public double 价格5 { get; set; }
        public double Tax { get; set; }
        public int 折扣 { get; set; }
        public float 库存 { get; set; }
        public int QuantityPerUnit { get; set; } = 1;
        public int QuantityPerUnit2nd { get; set; } = 1;
        public int CategoryID { get; set; }
        public int MarketingNO { get; set; }
        public string 图片 { get; set; } = "";
        public string StorageLocation { get; set; } = "";
        public DateTime 日期 { get; set; }
        public byte[] Image { get; set; }
        /// <summary>
        /// 添加或更新 writes Image to the database only when this is set.
        /// </summary>
        public bool UpdateImage { get; set; }

        /// <summary>
        /// 包数: the stock in packs.
        /// </summary>
        public float Unit2 => QuantityPerUnit == 0 ? 0 : 库存 / QuantityPerUnit;
        /// <summary>
        /// 箱数: the stock in boxes.
        /// </summary>
        public float Unit3 => QuantityPerUnit2nd == 0 ? 0 : 库存 / QuantityPerUnit2nd;

        string pic;
        /// <summary>
        /// The cached photo's file name stem, set once the photo is there.
        /// </summary>
        public string PIC
        {
            get => pic;
            set { pic = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
