/*
 * Registers app-wide converters, colors and styles; colors come first because styles look them up
 * by key.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using csApp.Convertor;

namespace csApp
{
    public partial class App : Application
    {
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            resources.Add("countToBoolean", new CountToBoolenConverter());
            resources.Add("boolenInverted", new BoolenInvertedConverter());
            resources.Add("formatDto", new FormatDto());
            resources.Add("imageConvert", new CacheImageConvertDSID());
            resources.Add("Locator", new DORVOLIO.ViewModels.ViewModelLocator());

            resources.Add("Primary", Color.FromHex("#303030"));
            resources.Add("Accent", Color.White);
            resources.Add("LightTextColor", Color.FromHex("#999999"));
            resources.Add("toolBar", Color.WhiteSmoke);
            resources.Add("mainListView", Color.White);
            resources.Add("mainListViewItem", Color.White);
            resources.Add("darkAccentColor", Color.FromHex("#E1DDDA"));
            resources.Add("PrimarySelectBtn", Color.Red);
            resources.Add("NavigationPrimary", Color.FromHex("#303030"));
            resources.Add("NavigationTextColor", Color.White);
            resources.Add("TextCellText", Color.FromHex("#D96609"));
            resources.Add("TextCellDetail", Color.FromHex("#D96609"));
            resources.Add("TextCellID", Color.LightGray);
            resources.Add("bgEditorPrimary", Color.FromHex("#DDDDDD"));
            resources.Add("bgEditor", Color.FromHex("#EEEEEE"));
            resources.Add("fontEditor", Color.Black);
            resources.Add("brPriBtn", Color.FromHex("#FF7302"));
            resources.Add("fontPriBtn", Color.White);
            resources.Add("bgAddQty", Color.White);
            resources.Add("fontDto", Color.Red);
            resources.Add("mediumTextSize", 20d);
            resources.Add("smallTextSize", 14d);

            var labelHeading = new Style(typeof(Label));
            labelHeading.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = resources["Primary"] });
            labelHeading.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = resources["mediumTextSize"] });
            resources.Add("labelHeading", labelHeading);

            var nakedButton = new Style(typeof(Button));
            nakedButton.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            nakedButton.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = resources["Accent"] });
            nakedButton.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = Color.Transparent });
            nakedButton.Setters.Add(new Setter { Property = Button.BorderWidthProperty, Value = 0d });
            nakedButton.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 12d });
            resources.Add("nakedButton", nakedButton);

            var iconFontFamily = new OnPlatform<string>();
            iconFontFamily.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = "Font Awesome 5 Free" });
            iconFontFamily.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = "fa-solid-900.ttf#Font Awesome 5 Free" });
            resources.Add("IconFontFamily", iconFontFamily);

            resources.Add("defaultTemplate", DefaultItemTemplate);
            resources.Add("formsTemplate", XamarinFormsItemTemplate);

            var navigationPageStyle = new Style(typeof(NavigationPage));
            navigationPageStyle.Setters.Add(new Setter { Property = NavigationPage.BarBackgroundColorProperty, Value = resources["NavigationPrimary"] });
            navigationPageStyle.Setters.Add(new Setter { Property = NavigationPage.BarTextColorProperty, Value = Color.White });
            resources.Add(navigationPageStyle);

            var productnameEditor = new Style(typeof(Editor));
            productnameEditor.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditorPrimary"] });
            productnameEditor.Setters.Add(new Setter { Property = Editor.TextColorProperty, Value = resources["fontEditor"] });
            productnameEditor.Setters.Add(new Setter { Property = Editor.FontSizeProperty, Value = 14d });
            productnameEditor.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 20d });
            resources.Add("productnameEditor", productnameEditor);

            var priceEditor = new Style(typeof(Editor));
            priceEditor.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditor"] });
            priceEditor.Setters.Add(new Setter { Property = Editor.TextColorProperty, Value = resources["fontEditor"] });
            priceEditor.Setters.Add(new Setter { Property = Editor.FontSizeProperty, Value = 13d });
            priceEditor.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            resources.Add("priceEditor", priceEditor);

            var priceEntry = new Style(typeof(Entry));
            priceEntry.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditor"] });
            priceEntry.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = resources["fontEditor"] });
            priceEntry.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = 13d });
            resources.Add("priceEntry", priceEntry);

            var dateEditor = new Style(typeof(Editor));
            dateEditor.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditor"] });
            dateEditor.Setters.Add(new Setter { Property = Editor.TextColorProperty, Value = resources["fontEditor"] });
            dateEditor.Setters.Add(new Setter { Property = Editor.FontSizeProperty, Value = 13d });
            resources.Add("dateEditor", dateEditor);

            var dateEntry = new Style(typeof(Entry));
            dateEntry.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditor"] });
            dateEntry.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = resources["fontEditor"] });
            dateEntry.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = 13d });
            resources.Add("dateEntry", dateEntry);

            var dateStepper = new Style(typeof(Stepper));
            dateStepper.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditor"] });
            resources.Add("dateStepper", dateStepper);

            var dateLabel = new Style(typeof(Label));
            dateLabel.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditor"] });
            dateLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = resources["fontEditor"] });
            dateLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 13d });
            dateLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            dateLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            resources.Add("dateLabel", dateLabel);

            var dateLabelLeft = new Style(typeof(Label));
            dateLabelLeft.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditor"] });
            dateLabelLeft.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = resources["fontEditor"] });
            dateLabelLeft.Setters.Add(new Setter { Property = Label.PaddingProperty, Value = new Thickness(5d) });
            dateLabelLeft.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 13d });
            dateLabelLeft.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            dateLabelLeft.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            resources.Add("dateLabelLeft", dateLabelLeft);

            var pickerLabel = new Style(typeof(Picker));
            pickerLabel.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditor"] });
            pickerLabel.Setters.Add(new Setter { Property = Picker.TextColorProperty, Value = resources["fontEditor"] });
            pickerLabel.Setters.Add(new Setter { Property = Picker.FontSizeProperty, Value = 13d });
            resources.Add("pickerLabel", pickerLabel);

            var productnameLabel = new Style(typeof(Label));
            productnameLabel.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditorPrimary"] });
            productnameLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = resources["fontEditor"] });
            productnameLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 13d });
            productnameLabel.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(1d) });
            resources.Add("productnameLabel", productnameLabel);

            var codeLabel = new Style(typeof(Label));
            codeLabel.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditor"] });
            codeLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = resources["fontEditor"] });
            codeLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 13d });
            codeLabel.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(1d) });
            resources.Add("codeLabel", codeLabel);

            var priceLabel = new Style(typeof(Label));
            priceLabel.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditor"] });
            priceLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#FF7302") });
            priceLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15d });
            priceLabel.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Italic });
            priceLabel.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(1d) });
            resources.Add("priceLabel", priceLabel);

            var dtoLabel = new Style(typeof(Label));
            dtoLabel.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditor"] });
            dtoLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = resources["fontDto"] });
            dtoLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 13d });
            dtoLabel.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            dtoLabel.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(1d) });
            resources.Add("dtoLabel", dtoLabel);

            var leftImage = new Style(typeof(Image));
            leftImage.Setters.Add(new Setter { Property = Image.AspectProperty, Value = Aspect.AspectFill });
            leftImage.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 70d });
            leftImage.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 70d });
            leftImage.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["bgEditorPrimary"] });
            leftImage.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(2d) });
            resources.Add("leftImage", leftImage);

            var platformResources = new ResourceDictionary();
            var fontSize = new OnPlatform<double>();
            fontSize.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = "20" });
            fontSize.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = "22" });
            platformResources.Add("FontSize", fontSize);
            var borderRadius = new OnPlatform<double>();
            borderRadius.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = "15" });
            borderRadius.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = "15" });
            platformResources.Add("BorderRadius", borderRadius);
            resources.Add(platformResources);

            var btnAddQty = new Style(typeof(Button));
            btnAddQty.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["Accent"] });
            btnAddQty.Setters.Add(new Setter { Property = Button.BorderRadiusProperty, Value = 20 });
            btnAddQty.Setters.Add(new Setter { Property = Button.BorderWidthProperty, Value = 2d });
            btnAddQty.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 42d });
            btnAddQty.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 42d });
            btnAddQty.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = resources["Primary"] });
            btnAddQty.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 14d });
            resources.Add("btnAddQty", btnAddQty);

            var priBtn = new Style(typeof(Button));
            priBtn.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 13d });
            priBtn.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = resources["fontPriBtn"] });
            priBtn.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["brPriBtn"] });
            priBtn.Setters.Add(new Setter { Property = Button.BorderRadiusProperty, Value = 20 });
            priBtn.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(3d) });
            resources.Add("priBtn", priBtn);

            var secBtn = new Style(typeof(Button));
            secBtn.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 13d });
            secBtn.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = resources["fontPriBtn"] });
            secBtn.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["Primary"] });
            secBtn.Setters.Add(new Setter { Property = Button.BorderRadiusProperty, Value = 5 });
            secBtn.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(3d) });
            resources.Add("secBtn", secBtn);

            var orangeButton = new Style(typeof(Button));
            orangeButton.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = resources["brPriBtn"] });
            orangeButton.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["Accent"] });
            orangeButton.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = resources["mediumTextSize"] });
            orangeButton.Setters.Add(new Setter { Property = Button.BorderRadiusProperty, Value = 0 });
            resources.Add("orangeButton", orangeButton);
        }
    }
}
