/*
 * Builds the dependency-injection container and stores it in a static property, then sets an
 * app-wide default culture; Init must run before anything resolves from serviceProvider, which is
 * null until then.
 */
using DORVOLIO.Helpers;
using DORVOLIO.Models;
using DORVOLIO.Services;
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
        /// Set only by Init; calling Init again replaces it with a new provider whose singletons
        /// are new instances.
        /// </summary>
        public static IServiceProvider serviceProvider { get; set; }
        public static void Init()
        {
            //注册服务
            var services = new ServiceCollection();
            ConfigureServices(services);
            serviceProvider = services.BuildServiceProvider();
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            services.AddLogging(logger =>
            {
                logger.AddConsole();
                logger.AddDebug();
            });
            services.AddSingleton<GlobalValue>();
            services.AddSingleton<AppSetting>();
            services.AddSingleton<UserAuthority>();
            services.AddTransient<ProductsDataService>();


            // Maps the open generic, so any ILogger<T> resolves to one shared Logger<T> per T.
            services.AddSingleton(typeof(ILogger<>),typeof(Logger<>));


            // Each resolve creates a new Connector, while IDBConnector and IPos share one instance
            // each.
            services.AddTransient<Connector>();
            services.AddSingleton<IDBConnector, DBConnectorApp>();
            services.AddSingleton<IPos,sqlserverPos>();

            var culture = new CultureInfo("zh-CN");//显示欧元
            culture.NumberFormat.CurrencySymbol = "€";
            culture.NumberFormat.NumberDecimalSeparator = ".";//和微信小程序里匹配
            culture.NumberFormat.CurrencyDecimalSeparator = ".";

            // Affects parsing as well as formatting on threads without an explicitly set culture.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;

        }

     
    }
}
