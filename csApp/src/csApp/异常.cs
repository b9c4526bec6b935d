/*
 * Exception types for packet-communication failures and failed subscriptions; only the first
 * carries extra data, a count.
 */
using System;

namespace csApp
{
    /// <summary>
    /// 这个异常发生，多半是设备重启等原因，导致没有回应了
    /// </summary>
    public class 包通讯错误异常 : Exception
    {
        public int count = 6;
        public 包通讯错误异常(int _count) { count = _count; }
    }
    public class 包通讯错误_无应答_异常 : Exception
    {
        public 包通讯错误_无应答_异常() { }
    }

    public class 订阅失败异常 : InvalidOperationException
    {
        public 订阅失败异常() { }
    }
}
