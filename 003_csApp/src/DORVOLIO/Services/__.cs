using DORVOLIO.Models;

namespace DORVOLIO.Services
{
	public class 配置 : DORVOLIO.Models.ICfg
	{
		public 配置()
		{
		}
	}

}
