/*
 * Returns the shared GlobalValue service, cast to 全局变量 with as.
 */
using DORVOLIO.Models;

namespace DORVOLIO.Services
{
	public class 配置 : DORVOLIO.Models.ICfg
	{
		public 配置()
		{
		}

		public 全局变量 app配置项() => csApp.Startup.serviceProvider.GetService(typeof(GlobalValue)) as 全局变量;
	}

}
