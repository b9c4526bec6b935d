/*
 * Backs a product entry form whose view model is built from the passed product and the page's
 * navigation. Strings the view model sends fill whichever entry last gained focus, images it sends
 * show in the photo view, and pressing return moves focus down a fixed chain of fields. When the
 * page is detached, it clears its binding context and, through a message to itself, removes its
 * subscriptions.
 */
using DORVOLIO.Models;
using DORVOLIO.ViewModels;
using csApp.Models;
using System;
using Xamarin.Forms;
using 常量 = csApp.Models.常量;

namespace csApp.Views
{
    public partial class ProductEntryPage : ContentPage
    {
        /// <summary>
        /// Holds the last entry that raised Editor_Focused. It starts as the barcode entry so
        /// incoming strings have a target before the user taps any field.
        /// </summary>
        private Entry focus_ctrl;

        public Products OneItem { get; set; }
        public ProductEntryPage(Products oneItem)
        {
            InitializeComponent();

            OneItem = oneItem;
            BindingContext = new ProductEntryViewModel(oneItem, this.Navigation);

            // Incoming text is upper-cased and trimmed, then written to the tracked entry, falling
            // back to the barcode entry when none is set.
            MessagingCenter.Subscribe<ProductEntryViewModel, string>(this, 常量.MsgType.扫描结果.ToString(), (sender, arg) =>
            {
                (focus_ctrl == null ? EditorBarcode : focus_ctrl).Text = arg.ToUpper().Trim();
            });
            MessagingCenter.Subscribe<ProductEntryViewModel, ImageSource>(this, 常量.MsgType.拍照结果.ToString(), (sender, arg) =>
            {
                PhotoImage.Source = arg;
            });
            // This handler first unsubscribes itself and then drops the other two subscriptions,
            // so its cleanup runs only once.
            MessagingCenter.Subscribe<ProductEntryPage>(this, 常量.MsgType.注销.ToString(), (sender) =>
            {
                MessagingCenter.Unsubscribe<ProductEntryPage>(this, 常量.MsgType.注销.ToString());
                MessagingCenter.Unsubscribe<ProductEntryViewModel, string>(this, 常量.MsgType.扫描结果.ToString());
                MessagingCenter.Unsubscribe<ProductEntryViewModel, ImageSource>(this, 常量.MsgType.拍照结果.ToString());
            });

            focus_ctrl = EditorBarcode;

            //回车光标跳到下一个控件
            EditorProductName.Completed += delegate
            {
                EditorBarcode.Focus();
            };
            EditorBarcode.Completed += delegate
            {
                EditorUsercode.Focus();
            };
            EditorUsercode.Completed += delegate
            {
                EditorPucharsePrice.Focus();
            };
            EditorPucharsePrice.Completed += delegate
            {
                EditorPrice.Focus();
            };
            EditorPrice.Completed += delegate
            {
                QuantityPerUnitEditor.Focus();
            };
            QuantityPerUnitEditor.Completed += delegate
            {
                QuantityPerUnit2ndEditor.Focus();
            };
        }

        private void Editor_Focused(object sender, FocusEventArgs e)
        {
            focus_ctrl = sender as Entry;
            var editor = sender as Entry;
            // The half-second delay lets the platform finish placing the cursor before the whole
            // text is selected. Returning false makes the timer fire only once, and null text
            // gives a selection length of 0.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    editor.CursorPosition = 0;
                    editor.SelectionLength = editor.Text?.Length ?? 0;
                });
                return false;
            });
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null parent means the page has been removed from its container, so cleanup runs
            // here.
            if (this.Parent == null)
            {
                DisposeBindingContext();
            }
        }
        protected void DisposeBindingContext()
        {
            BindingContext = null;
            // The handler registered in the constructor receives this message and removes the
            // subscriptions.
            MessagingCenter.Send<ProductEntryPage>(this, 常量.MsgType.注销.ToString());
        }
    }
}
