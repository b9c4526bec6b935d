namespace DORVOLIO.Models
{
    /// <summary>
    /// The interface of 全局变量; no caller reads through it.
    /// </summary>
    public interface I全局变量
    {
    }
}
