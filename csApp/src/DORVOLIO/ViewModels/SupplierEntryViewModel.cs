/*
 * Exposes only whether the supplier entry page's save button is enabled. The value is taken once
 * at construction from the user permission on the GlobalValue service, which is resolved from the
 * app's service provider.
 */
using DORVOLIO.Models;
using Microsoft.Extensions.DependencyInjection;
using FreeSql;
using GalaSoft.MvvmLight;
using Xamarin.Forms;
using DORVOLIO.Services;
using Plugin.Media;
using static DORVOLIO.Models.Products;

namespace DORVOLIO.ViewModels
{
    public class SupplierEntryViewModel : ViewModelBase
    {
        private bool isEnabledPrimaryButton;


        private readonly GlobalValue 公共 = csApp.Startup.serviceProvider.GetRequiredService<GlobalValue>();
        private IFreeSql _fsql = csApp.Startup.serviceProvider.GetRequiredService<GlobalValue>().fsql;

        public SupplierEntryViewModel()
        {
            // Read once; later permission changes are not picked up.
            IsEnabledPrimaryButton = 公共.用户权限.Sale_Product_Customer;
        }


        /// <summary>
        /// 是否允许保存
        /// </summary>
        public bool IsEnabledPrimaryButton
        {
            get => isEnabledPrimaryButton;
            set
            {
                // Change is raised on every set, even when the value is unchanged.
                isEnabledPrimaryButton = value;
                RaisePropertyChanged(() => IsEnabledPrimaryButton);
            }
        }
    }
}
