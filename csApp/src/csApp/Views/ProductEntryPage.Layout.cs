/*
 * Builds the product entry form in code instead of XAML. It adds toolbar buttons, a scrolling
 * four-column grid of captions, entries, pickers and labels, a tappable photo and a save button.
 * Every control binds by relative path to the page's binding context, mostly under OneItem. Static
 * helpers look up application resources and create and place the controls.
 */
using DORVOLIO.ViewModels;
using GalaSoft.MvvmLight.Command;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace csApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductEntryPage : ContentPage
    {
        /// <summary>
        /// Binding path shared by every toolbar item and the save button for IsEnabled, so one flag
        /// enables or disables all of them.
        /// </summary>
        const string PermissionPath = "公共.用户权限.Sale_Product_Customer";

        /// <summary>
        /// Kept as fields, while the other controls exist only as locals here.
        /// </summary>
        private Image PhotoImage;
        private Entry EditorProductName;
        private Entry EditorBarcode;
        private Entry EditorUsercode;
        private Entry EditorPucharsePrice;
        private Entry EditorPrice;
        private Entry QuantityPerUnitEditor;
        private Entry QuantityPerUnit2ndEditor;

        /// <summary>
        /// Makes 14 rows: rows 0–11 are 40 high, row 12 (the save button) is 65, row 13 is 60.
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetBinding(TitleProperty, "Title");

            ToolbarItems.Add(CreateToolbarItem("更多", "更多Command"));
            ToolbarItems.Add(CreateToolbarItem("盘点", "盘点Command"));
            ToolbarItems.Add(CreateToolbarItem("扫码", "扫描条码按钮"));
            ToolbarItems.Add(CreateToolbarItem("保存", "保存Command"));

            var grid = new Grid { RowSpacing = 1, ColumnSpacing = 1 };
            for (int i = 0; i < 12; i++)
                grid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 65 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 60 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            PhotoImage = new Image
            {
                Style = (Style)FindResource("leftImage"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.WhiteSmoke
            };
            PhotoImage.SetBinding(Image.SourceProperty, new Binding("OneItem.编号",
                converter: (IValueConverter)FindResource("imageConvert"),
                converterParameter: "Product"));
            var photoTap = new TapGestureRecognizer();
            photoTap.SetBinding(TapGestureRecognizer.CommandProperty, "拍照Command");
            PhotoImage.GestureRecognizers.Add(photoTap);
            Place(grid, PhotoImage, 0, 3, rowSpan: 4);

            Place(grid, CreateCaption("商品"), 0, 0);
            EditorProductName = CreateEntry("商品", "OneItem.商品");
            EditorProductName.TabIndex = 1;
            EditorProductName.Focused += Editor_Focused;
            Place(grid, EditorProductName, 0, 1, columnSpan: 2);

            Place(grid, CreateCaption("条码"), 1, 0);
            EditorBarcode = CreateEntry("条码", "OneItem.条码");
            EditorBarcode.MaxLength = 20;
            EditorBarcode.TabIndex = 2;
            EditorBarcode.Focused += Editor_Focused;
            Place(grid, EditorBarcode, 1, 1, columnSpan: 2);

            Place(grid, CreateCaption("编号"), 2, 0);
            EditorUsercode = CreateEntry("编号", "OneItem.编号");
            EditorUsercode.MaxLength = 20;
            EditorUsercode.TabIndex = 3;
            EditorUsercode.Focused += Editor_Focused;
            Place(grid, EditorUsercode, 2, 1, columnSpan: 2);

            Place(grid, CreateCaption("成本"), 3, 0);
            EditorPucharsePrice = CreateEntry("成本", "OneItem.成本");
            EditorPucharsePrice.Keyboard = Keyboard.Numeric;
            EditorPucharsePrice.MaxLength = 20;
            EditorPucharsePrice.SetBinding(IsVisibleProperty, "公共.用户权限.ReportHide");
            Place(grid, EditorPucharsePrice, 3, 1, columnSpan: 2);

            Place(grid, CreateCaption("价格"), 4, 0);
            EditorPrice = CreateEntry("价格", "OneItem.价格");
            EditorPrice.Keyboard = Keyboard.Numeric;
            EditorPrice.MaxLength = 20;
            EditorPrice.TabIndex = 4;
            Place(grid, EditorPrice, 4, 1);

            Place(grid, CreateCaption("价格2"), 5, 0);
            Place(grid, CreateNumericEntry("价格2", "OneItem.价格2"), 5, 1);

            Place(grid, CreateCaption("价格3"), 6, 0);
            Place(grid, CreateNumericEntry("价格3", "OneItem.价格3"), 6, 1);

            Place(grid, CreateCaption("价格4"), 7, 0);
            Place(grid, CreateNumericEntry("价格4", "OneItem.价格4"), 7, 1);

            Place(grid, CreateCaption("价格5"), 8, 0);
            Place(grid, CreateNumericEntry("价格5", "OneItem.价格5"), 8, 1);

            Place(grid, CreateCaption("折扣"), 4, 2);
            var discountEntry = CreateNumericEntry("折扣", "OneItem.折扣");
            discountEntry.MaxLength = 3;
            Place(grid, discountEntry, 4, 3);

            Place(grid, CreateCaption("库存"), 5, 2);
            var stockEntry = CreateEntry("库存", "OneItem.库存");
            stockEntry.IsReadOnly = true;
            Place(grid, stockEntry, 5, 3);

            Place(grid, CreateCaption("件/包"), 6, 2);
            QuantityPerUnitEditor = CreateNumericEntry("件/包", "OneItem.QuantityPerUnit");
            Place(grid, QuantityPerUnitEditor, 6, 3);

            Place(grid, CreateCaption("件/箱"), 7, 2);
            QuantityPerUnit2ndEditor = CreateNumericEntry("件/箱", "OneItem.QuantityPerUnit2nd");
            Place(grid, QuantityPerUnit2ndEditor, 7, 3);

            Place(grid, CreateCaption("包数"), 8, 2);
            Place(grid, CreateBoundLabel("OneItem.Unit2", "dateLabelLeft"), 8, 3);

            Place(grid, CreateCaption("箱数"), 9, 2);
            Place(grid, CreateBoundLabel("OneItem.Unit3", "dateLabelLeft"), 9, 3);

            Place(grid, CreateCaption("税率"), 9, 0);
            Place(grid, CreateNumericEntry("税率", "OneItem.Tax"), 9, 1);

            Place(grid, CreateCaption("类别"), 10, 0);
            var categoryPicker = CreatePicker("类别");
            categoryPicker.SetBinding(Picker.ItemsSourceProperty, "公共.类别list");
            categoryPicker.SetBinding(Picker.SelectedIndexProperty, "类别");
            Place(grid, categoryPicker, 10, 1);

            Place(grid, CreateCaption("状态"), 10, 2);
            var statusPicker = CreatePicker("状态");
            statusPicker.SetBinding(Picker.ItemsSourceProperty, "状态List");
            statusPicker.SetBinding(Picker.SelectedIndexProperty, "OneItem.MarketingNO");
            Place(grid, statusPicker, 10, 3);

            Place(grid, CreateCaption("日期"), 11, 0);
            Place(grid, CreateBoundLabel("OneItem.日期", "dateLabel"), 11, 1);

            Place(grid, CreateCaption("位置"), 11, 2);
            Place(grid, CreateEntry(null, "OneItem.StorageLocation"), 11, 3);

            var saveButton = new Button
            {
                Text = "保存",
                Style = (Style)FindResource("priBtn"),
                Visual = VisualMarker.Material,
                Margin = new Thickness(15, 15, 15, 0)
            };
            saveButton.SetBinding(Button.CommandProperty, "保存Command");
            saveButton.SetBinding(IsEnabledProperty, PermissionPath);
            Place(grid, saveButton, 12, 0, columnSpan: 4);

            Content = new ScrollView { Content = grid };
        }

        static object FindResource(string key)
        {
            // A missing key leaves value null, so a (Style) cast yields null, but the (Color)
            // unbox in CreatePicker would throw.
            Application.Current.Resources.TryGetValue(key, out var value);
            return value;
        }

        static ToolbarItem CreateToolbarItem(string text, string commandPath)
        {
            var item = new ToolbarItem { Text = text };
            item.SetBinding(MenuItem.CommandProperty, commandPath);
            item.SetBinding(MenuItem.IsEnabledProperty, PermissionPath);
            return item;
        }

        /// <summary>
        /// A span of 1 is the default, so spans are set only when larger.
        /// </summary>
        static void Place(Grid grid, View view, int row, int column, int rowSpan = 1, int columnSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            if (rowSpan > 1)
                Grid.SetRowSpan(view, rowSpan);
            if (columnSpan > 1)
                Grid.SetColumnSpan(view, columnSpan);
            grid.Children.Add(view);
        }

        static Label CreateCaption(string text)
        {
            return new Label { Text = text, Style = (Style)FindResource("dateLabel") };
        }

        static Label CreateBoundLabel(string path, string styleKey)
        {
            var label = new Label { Style = (Style)FindResource(styleKey) };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        static Entry CreateEntry(string placeholder, string path)
        {
            var entry = new Entry { Placeholder = placeholder, Style = (Style)FindResource("priceEntry") };
            entry.SetBinding(Entry.TextProperty, path);
            return entry;
        }

        static Entry CreateNumericEntry(string placeholder, string path)
        {
            var entry = CreateEntry(placeholder, path);
            entry.Keyboard = Keyboard.Numeric;
            return entry;
        }

        static Picker CreatePicker(string title)
        {
            return new Picker
            {
                Title = title,
                TitleColor = (Color)FindResource("PrimarySelectBtn"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker))
            };
        }
    }
}
