using DORVOLIO.Helpers;
using DORVOLIO.Models;
using DORVOLIO.Services;
using DORVOLIO.Services.Interfaces;
using FreeSql;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.Net.Http;
using System.Runtime.InteropServices.ComTypes;

namespace csApp
{
    public static class Startup
    {
        /// <summary>
        /// 4320 minutes is three days; a pooled IFreeSql instance not used for that long is
        /// disposed and rebuilt on next access.
        /// </summary>
        private static IdleBus<IFreeSql> ib = new IdleBus<IFreeSql>(TimeSpan.FromMinutes(4320));//三天都不刷新一下就结束。
        private static StaticValue staticValue = new StaticValue();
        public static IServiceProvider serviceProvider { get; set; }
        private static SessionState _state;
        public static void Init()
        {
            //注册服务
            var services = new ServiceCollection();
            ConfigureServices(services);
            // serviceProvider stays null until Init has run; resolving services before that fails.
            serviceProvider = services.BuildServiceProvider();
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            services.AddLogging(logger =>
            {
                logger.AddConsole();
                logger.AddDebug();
            });
            // The existing field instance is registered, so code reading the static field and code
            // resolving StaticValue see the same object.
            services.AddSingleton<StaticValue>(staticValue);
            services.AddSingleton<GlobalValue>();
            services.AddSingleton<AppSetting>();
            services.AddTransient<MainDataService>();
            services.AddSingleton<UserAuthority>();
            services.AddTransient<ProductsDataService>();
            services.AddTransient<OrderDataService>();
            services.AddTransient<OrderDetailsDataService>();
            services.AddTransient<CategoriesDataService>();
            services.AddTransient<CustomersDataService>();
            services.AddTransient<SuppliersDataService>();
            services.AddTransient<UsersDataService>();

            // Scoped services resolved straight from the root provider built in Init behave as
            // singletons, since no scope is ever created here.
            services.AddScoped<VIPLoginDataService>();
            services.AddScoped<VIPOrderDataService>();
            services.AddTransient<VOrderDetailsDataService>();

            services.AddScoped<AppLinksDataService>();

            services.AddScoped<MiniProgramOrderDataService>();
            services.AddScoped<MiniProgramOrderDetailsDataService>();
            services.AddScoped<MiniProgramStaticDataService>();
            services.AddScoped<IndexDataService>();

            services.AddScoped<CategoriesParentsDataService>();
            services.AddScoped<LogrecordsDataService>();

            services.AddScoped<OrderPickupListDataService>();
            services.AddTransient<OrderPickupDataService>();



            services.AddScoped<NoteItemService>();
            services.AddScoped<MiniUsersDataService>();
            services.AddScoped<MiniUsersAddresDataService>();

            services.AddScoped<SellerDataService>();
            services.AddScoped<SellerInfosDataService>();
            services.AddScoped<SellerPicsDataService>();
            services.AddScoped<SellerSupportDataService>();

            services.AddScoped<SignalRService>();

            services.AddTransient<IQRCodeService,QRCodeService>();
            services.AddTransient<IMessageService, MessageService>();



            // The same bus instance is registered so every resolver shares one pool of
            // connections.
            services.AddSingleton<IdleBus<IFreeSql>>(ib);


            services.AddSingleton(typeof(ILogger<>),typeof(Logger<>));


            services.AddTransient<Connector>();
            services.AddSingleton<IDBConnector, DBConnectorApp>();
            services.AddSingleton<IPos,sqlserverPos>();

            services.AddScoped<SessionState>();

            services.AddScoped<SystemInit>();

            var culture = new CultureInfo("zh-CN");//显示欧元
            culture.NumberFormat.CurrencySymbol = "€";
            // The zh-CN culture is kept but decimals are forced to a dot so values like 12.50
            // match what the WeChat mini-program sends and parses.
            culture.NumberFormat.NumberDecimalSeparator = ".";//和微信小程序里匹配
            culture.NumberFormat.CurrencyDecimalSeparator = ".";

            // Default thread cultures apply only to threads that have not set their own culture,
            // so this must run before pages and services format numbers or currency.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;

        }

     
    }
}
