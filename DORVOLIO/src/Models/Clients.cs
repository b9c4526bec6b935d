using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DORVOLIO.Models
{
    public class Clients : INotifyPropertyChanged
    {
        int id;
        /// <summary>Set by the save of a new client; the entry page shows it.</summary>
        public int ID
        {
            get => id;
            set { id = value; OnPropertyChanged(); }
        }
        public string 客户名称 { get; set; } = "";
        public string 电话 { get; set; } = "";
        public string 税号 { get; set; } = "";
        public string 地址 { get; set; } = "";
        string vip卡号 = "";
        /// <summary>Set by the card scan; the entry page shows it.</summary>
        public string VIP卡号
        {
            get => vip卡号;
            set { vip卡号 = value; OnPropertyChanged(); }
        }
        public string 备注 { get; set; } = "";
        public int 价格方式 { get; set; } = 1;
        public double 消费合计 { get; set; }
        public DateTime 最后消费日期 { get; set; }
        public byte[] Picture { get; set; }
        /// <summary>
        /// 添加或更新 writes Picture to the database only when this is set.
        /// </summary>
        public bool UpdateImage { get; set; }

        int pic;
        /// <summary>
        /// The cached photo's file name stem (the ID), set once the photo is there.
        /// </summary>
        public int PIC
        {
            get => pic;
            set { pic = value; OnPropertyChanged(); }
        }

        /// <summary>A copy, so the entry page can tell whether the client was changed.</summary>
        public Clients Clone() => (Clients)MemberwiseClone();

        /// <summary>The same client with the same fields that the entry page edits.</summary>
        public override bool Equals(object obj) => obj is Clients c &&
            (ID, 客户名称, 电话, 税号, 地址, VIP卡号, 备注, 价格方式) == (c.ID, c.客户名称, c.电话, c.税号, c.地址, c.VIP卡号, c.备注, c.价格方式);

        public override int GetHashCode() => ID;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
