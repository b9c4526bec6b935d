using System.Collections.Generic;

namespace DORVOLIO.Models
{
    public class OrderDetails : OrderDetailsB
    {
        public string 商品ID { get; set; }

        float 数量_;
        /// <summary>
        /// Two-way bound; 数量2 and 数量3 follow it.
        /// </summary>
        public new float 数量
        {
            get => 数量_;
            set
            {
                数量_ = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(数量2));
                OnPropertyChanged(nameof(数量3));
            }
        }

        /// <summary>
        /// 数量 in packs.
        /// </summary>
        public float 数量2 => QuantityPerUnit == 0 ? 0 : 数量 / QuantityPerUnit;
        /// <summary>
        /// 数量 in boxes.
        /// </summary>
        public float 数量3 => QuantityPerUnit2nd == 0 ? 0 : 数量 / QuantityPerUnit2nd;

        /// <summary>
        /// The price list to choose from: 价格1 to 价格5 as "N2", then "自定价格".
        /// </summary>
        public List<string> ToStringList()
        {
            return new List<string> { 价格1.ToString("N2"), 价格2.ToString("N2"), 价格3.ToString("N2"), 价格4.ToString("N2"), 价格5.ToString("N2"), "自定价格" };
        }
    }
}
