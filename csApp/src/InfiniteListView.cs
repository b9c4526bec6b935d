/*
 * A ListView with a bindable LoadMoreCommand, defaulting to null and bound one-way, that
 * subscribes to its own ItemAppearing event when constructed.
 */
using System.Windows.Input;
using Xamarin.Forms;

public class InfiniteListView : ListView
{
    public InfiniteListView()
        : base()
    {
        this.ItemAppearing += InfiniteListView_ItemAppearing;
    }


    private void InfiniteListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
    {
    }

    public ICommand LoadMoreCommand
    {
        get { return (ICommand)GetValue(LoadMoreCommandProperty); }
        set { SetValue(LoadMoreCommandProperty, value); }
    }

    /// <summary>
    /// Registration key for LoadMoreCommand; the CLR property above only reads and writes through
    /// it, so XAML bindings target this field.
    /// </summary>
    public static readonly BindableProperty LoadMoreCommandProperty =
        BindableProperty.Create(
            propertyName: "LoadMoreCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(InfiniteListView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: null);
}
