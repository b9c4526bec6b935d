/*
 * Lists yearly report entries; tapping one opens a ReportMounthPage for that entry's 日期, and
 * detaching the page clears its binding context and sends a 注销 message.
 */
using System;
using DORVOLIO.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace csApp.Views {
    public partial class ReportYearPage : ContentPage {


        public ReportYearPage() {

            this.InitializeComponent();

            listViewOrdersList.ItemTapped += async (s, e) => {

                // Reading 日期 from a null item would throw.
                if (e.Item == null) {
                    return;
                }
                await Navigation.PushAsync(new ReportMounthPage(((ReportsMounthApp)e.Item).日期));
            };
        }

        protected override void OnParentSet() {

            base.OnParentSet();

            // A null Parent means the page was detached.
            if (Parent == null)
                this.DisposeBindingContext();
        }


        protected void DisposeBindingContext() {


            BindingContext = null;

            // The message name is the enum member's ToString text.
            MessagingCenter.Send<ReportYearPage>(this, csApp.Models.常量.MsgType.注销.ToString());


        }

    }

}
