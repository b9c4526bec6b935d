/*
 * Declares an empty locator class whose constructor does nothing.
 */
namespace DORVOLIO.ViewModels
{
    public class VmLocator
    {
        public VmLocator()
        {
        }
    }
}
