namespace DORVOLIO.ViewModels
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
        }
    }
}
