/*
 * Builds the product order-entry page in code as a four-column grid, wrapped in a ScrollView, with
 * every control bound to the page's BindingContext. The controls include captions, bound values, a
 * price picker, quantity, discount and tax entries, two quantity steppers and a save button.
 * Styles and colours are read from Application.Current.Resources, so those keys must exist before
 * the page is constructed.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace csApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdersProductEntryPage : ContentPage
    {
        private Entry qty;

        public OrdersProductEntryPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rows 0–9 are 40 high for caption/value pairs, rows 10–11 hold the steppers and row 12
        /// the save button. Columns alternate a fixed 60-wide caption column with a star value
        /// column, and the image fills column 3 over rows 0–2.
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetBinding(TitleProperty, "Title");
            BackgroundColor = Color.White;

            var grid = new Grid { RowSpacing = 1, ColumnSpacing = 1 };
            for (int i = 0; i < 10; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            }
            grid.RowDefinitions.Add(new RowDefinition { Height = 60 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 60 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 90 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var image = new Image
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Style = Resource<Style>("leftImage"),
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.WhiteSmoke
            };
            image.SetBinding(Image.SourceProperty, new Binding("OneItem.编号", converter: Resource<IValueConverter>("imageConvert"), converterParameter: "Product"));
            var imageTap = new TapGestureRecognizer();
            imageTap.SetBinding(TapGestureRecognizer.CommandProperty, "查看图片Command");
            image.GestureRecognizers.Add(imageTap);
            Place(grid, image, 0, 3);
            Grid.SetRowSpan(image, 3);

            Place(grid, CaptionLabel("商品"), 0, 0);
            var productLabel = ValueLabel("OneItem.商品");
            productLabel.HeightRequest = 100;
            productLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            Place(grid, productLabel, 0, 1, 2);

            Place(grid, CaptionLabel("条码"), 1, 0);
            Place(grid, ValueLabel("OneItem.条码"), 1, 1, 2);

            Place(grid, CaptionLabel("编号"), 2, 0);
            Place(grid, ValueLabel("OneItem.编号"), 2, 1, 2);

            Place(grid, CaptionLabel("价格"), 3, 0);
            var pricePicker = new Picker
            {
                Title = "价格",
                TitleColor = Resource<Color>("PrimarySelectBtn"),
                Style = Resource<Style>("pickerLabel")
            };
            pricePicker.SetBinding(Picker.ItemsSourceProperty, "PriceList");
            pricePicker.SetBinding(Picker.SelectedItemProperty, "SelectedPrice");
            pricePicker.SetBinding(IsEnabledProperty, "OneItem.可编辑");
            Place(grid, pricePicker, 3, 1, 3);

            Place(grid, CaptionLabel("数量"), 4, 0);
            qty = new Entry
            {
                StyleId = "qty",
                Style = Resource<Style>("priceEntry"),
                Keyboard = Keyboard.Numeric,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)),
                TextColor = Color.Red
            };
            qty.SetBinding(Entry.TextProperty, "OneItem.数量");
            qty.SetBinding(IsEnabledProperty, "OneItem.可编辑");
            Place(grid, qty, 4, 1, 3);

            Place(grid, CaptionLabel("库存"), 5, 0);
            Place(grid, ValueLabel("OneItem.库存"), 5, 1, 3);

            Place(grid, CaptionLabel("折扣"), 6, 0);
            var discountEntry = new Entry
            {
                Placeholder = "折扣",
                Style = Resource<Style>("priceEntry"),
                Keyboard = Keyboard.Numeric,
                TextColor = Color.Red,
                MaxLength = 3
            };
            discountEntry.SetBinding(Entry.TextProperty, "OneItem.折扣");
            discountEntry.SetBinding(IsEnabledProperty, "DiscountEnable");
            Place(grid, discountEntry, 6, 1);

            Place(grid, CaptionLabel("税率"), 6, 2);
            var taxEntry = new Entry
            {
                Placeholder = "税率",
                Style = Resource<Style>("priceEntry"),
                Keyboard = Keyboard.Numeric
            };
            taxEntry.SetBinding(Entry.TextProperty, "OneItem.Tax");
            taxEntry.SetBinding(IsEnabledProperty, "OneItem.可编辑");
            Place(grid, taxEntry, 6, 3);

            Place(grid, CaptionLabel("件/包"), 7, 0);
            Place(grid, ValueLabel("OneItem.QuantityPerUnit"), 7, 1);
            Place(grid, CaptionLabel("件/箱"), 7, 2);
            Place(grid, ValueLabel("OneItem.QuantityPerUnit2nd"), 7, 3);

            Place(grid, CaptionLabel("包数"), 8, 0);
            Place(grid, ValueLabel("OneItem.Unit2"), 8, 1);
            Place(grid, CaptionLabel("箱数"), 8, 2);
            Place(grid, ValueLabel("OneItem.Unit3"), 8, 3);

            Place(grid, CaptionLabel("类别"), 9, 0);
            Place(grid, ValueLabel("类别"), 9, 1);
            Place(grid, CaptionLabel("状态"), 9, 2);
            Place(grid, ValueLabel("状态"), 9, 3);

            Place(grid, QuantityStepper("OneItem.QuantityPerUnit", "OneItem.数量2"), 10, 0, 4);
            Place(grid, QuantityStepper("OneItem.QuantityPerUnit2nd", "OneItem.数量3"), 11, 0, 4);

            var saveButton = new Button
            {
                Text = "保存",
                BackgroundColor = Resource<Color>("Primary"),
                TextColor = Resource<Color>("Accent"),
                Visual = VisualMarker.Material,
                Margin = new Thickness(20)
            };
            saveButton.SetBinding(Button.CommandProperty, "保存Command");
            saveButton.SetBinding(IsEnabledProperty, "OneItem.可编辑");
            Place(grid, saveButton, 12, 0, 4);

            Content = new ScrollView { Content = grid };
        }

        private static T Resource<T>(string key)
        {
            // A missing key or a resource of another type throws here, during page construction.
            return (T)Application.Current.Resources[key];
        }

        private static void Place(Grid grid, View view, int row, int column, int columnSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            // A span of 1 is the grid default, so only wider spans are set.
            if (columnSpan > 1)
            {
                Grid.SetColumnSpan(view, columnSpan);
            }
            grid.Children.Add(view);
        }

        private static Label CaptionLabel(string text)
        {
            return new Label { Text = text, Style = Resource<Style>("dateLabel") };
        }

        private static Label ValueLabel(string path)
        {
            var label = new Label { Style = Resource<Style>("dateLabelLeft") };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        private static Grid QuantityStepper(string perUnitPath, string quantityPath)
        {
            var stepper = new Grid();
            // The 6:1:6 star ratio gives the middle quantity label 1/13 of the width.
            stepper.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            stepper.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            stepper.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });

            Place(stepper, StepButton("- {0}", perUnitPath, "下单减按钮"), 0, 0);

            var quantityLabel = new Label
            {
                Style = Resource<Style>("dateLabel"),
                BackgroundColor = Resource<Color>("Accent"),
                TextColor = Color.Red
            };
            quantityLabel.SetBinding(Label.TextProperty, quantityPath);
            Place(stepper, quantityLabel, 0, 1);

            Place(stepper, StepButton("+ {0}", perUnitPath, "下单加按钮"), 0, 2);
            return stepper;
        }

        private static Button StepButton(string format, string perUnitPath, string commandPath)
        {
            var button = new Button
            {
                BackgroundColor = Resource<Color>("Accent"),
                TextColor = Resource<Color>("Primary"),
                Visual = VisualMarker.Material,
                Margin = new Thickness(20, 10, 20, 10)
            };
            // A per-unit value of 12 with "+ {0}" shows "+ 12", and the same value is sent as the
            // command parameter.
            button.SetBinding(Button.TextProperty, new Binding(perUnitPath, stringFormat: format));
            button.SetBinding(Button.CommandProperty, commandPath);
            button.SetBinding(Button.CommandParameterProperty, perUnitPath);
            button.SetBinding(IsEnabledProperty, "OneItem.可编辑");
            return button;
        }
    }    
}
