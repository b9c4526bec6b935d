/*
 * Holds MsgType. The view models turn its members into MessagingCenter message names with
 * ToString.
 */
namespace csApp.Models
{
    public class 常量
    {
        /// <summary>
        /// A sender and its subscriber must use the same member, since renaming a member changes
        /// the message name.
        /// </summary>
        public enum MsgType
        {
            授权,
            显示编辑,
            隐藏编辑,
            删除,
            保存,
            更新缓存,
            添加,
            新建,
            选中行,
            TEST,
            SelectedIndexChanged,
            跳转销售,
            跳转功能,
            WebView,
            OnAppearing,
            OnDisappearing,
            切换角色,
            Authent,
            Login,
            Refresh,
            FinOrders,
            震动,
            注销,
            Search,
            完成,
            显示键盘,
            输入法,
            数量修改,
            确认,
            显示数量,
            数量改变,
            ItemTapped,
            SelectClient,
            EditProduct,
            扫描结果,
            拍照结果,
            SelectSupplier,
        }
    }
}
