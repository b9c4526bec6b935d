namespace DORVOLIO.ViewModels
{
    /// <summary>
    /// Each read of SupplierEntry builds a new view model; nothing is cached.
    /// </summary>
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
        }

        /// <summary>SupplierEntryPage's view model (its XAML binds Locator.SupplierEntry).</summary>
        public SupplierEntryViewModel SupplierEntry => new SupplierEntryViewModel();
    }
}
