/*
 * Declares an empty Cache class with no members or behavior.
 */
namespace csApp.Services
{
    public class Cache
    {
    }
}
