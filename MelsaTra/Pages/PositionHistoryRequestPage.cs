/*
 * Collects a start date, an end date and a granularity from 0 to 60 minutes, then opens
 * PositionHistoryPage with those values. The vehicle id and the trailer id are only held for the
 * button's handler. That handler passes them to PositionHistoryPage in the opposite order from
 * this constructor's parameters, trailer id first.
 */
using System;
using Xamarin.Forms;

namespace MelsaTra.Pages
{
    public class PositionHistoryRequestPage : ContentPage
    {
        public PositionHistoryRequestPage(string vehicleId, string trailerId)
        {
            // "D" is the .NET long date pattern, so each picker shows the full written date.
            var fromDate = new DatePicker() { Format = "D" };
            var toDate = new DatePicker() { Format = "D" };
            // The slider gives a double that can fall between whole minutes, and it is passed on
            // unrounded.
            var granBar = new Slider() { Maximum = 60, Minimum = 0 };

            var reportButton = new Button
            {
                Text = "Run Report",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("77D065"),
            };
            reportButton.Clicked += async (sender, args) =>
            {
                // This page is removed once the report is pushed, so Back from the report goes to
                // the list, not to this form. No check is made that the start date is on or before
                // the end date.
                var nextPage = new PositionHistoryPage(trailerId, vehicleId, fromDate.Date, toDate.Date, granBar.Value)
                {
                    Title = "Position History"
                };

                // The push is awaited before removal, so this form is no longer the top page when
                // it is taken out.
                await Navigation.PushAsync(nextPage);
                Navigation.RemovePage(this);
            };

            var stackLayout = new StackLayout
            {
                Spacing = 20,
                Padding = 50,
                VerticalOptions = LayoutOptions.Start,
                Children =
               {
                 
                  new Label { Text = "Start Date", Font = Font.BoldSystemFontOfSize(15), HorizontalOptions = LayoutOptions.Center },
                  fromDate,
                  new Label { Text = "End Date", Font = Font.BoldSystemFontOfSize(15) , HorizontalOptions = LayoutOptions.Center},
                  toDate,
                  new Label { Text = "Granularity(mins)", Font = Font.BoldSystemFontOfSize(15) , HorizontalOptions = LayoutOptions.Center},
                  granBar,
                  reportButton,

    }

            };



            // The button comes last in the stack, so the dates and the granularity are set above
            // it before a report is run.
            Content = stackLayout;

        }

    }
}
