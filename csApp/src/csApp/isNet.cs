using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace csApp
{
    /// <summary>
    /// One network route to probe: a name and the host that answers on it. 网络畅通4_1 to 4_3 probe
    /// it as level 1 (strongest) to 3; the first that answers picks the network in use and cancels
    /// the others through App.Cts.
    /// </summary>
    public class isNet
    {
        public string Name { get; }
        public string Host { get; }

        public isNet(string name, string host)
        {
            Name = name;
            Host = host;
        }

        public Task 网络畅通4_1() => 探测(1);
        public Task 网络畅通4_2() => 探测(2);
        public Task 网络畅通4_3() => 探测(3);

        async Task 探测(int level)
        {
            var token = App.Cts.Token;
            token.ThrowIfCancellationRequested();
            PingReply reply;
            try
            {
                using (var ping = new Ping())
                    reply = await ping.SendPingAsync(Host, 3000);
            }
            catch (PingException ex)
            {
                App.mylog.AppendLine($"{Name} {Host}: {ex.Message}");
                return;
            }
            token.ThrowIfCancellationRequested();
            App.mylog.AppendLine($"{Name} {Host}: {reply.Status}");
            if (reply.Status == IPStatus.Success)
            {
                App.网络测试成功带(level);
                App.Cts.Cancel();
            }
        }
    }

    /// <summary>
    /// Short notices to the user. Nothing here draws a toast, so each notice is written to the
    /// console.
    /// </summary>
    public static class Toast
    {
        public static void 组态异常警告(string msg) => Console.WriteLine("[警告] " + msg);

        public static void 暗色(string msg) => Console.WriteLine("[提示] " + msg);
    }
}
