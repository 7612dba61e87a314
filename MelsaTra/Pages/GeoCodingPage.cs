/*
 * Builds a form that takes an address and a distance in metres for a piece of equipment. On
 * submit, it checks the distance and geocodes the address with the Xamarin.Forms.Maps Geocoder. It
 * sends the first match's latitude and longitude, with the distance and the two constructor
 * arguments, to App.setNotification, and it leaves the page when the reply is "suc".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
namespace MelsaTra.Pages
{
    public class GeoCodingPage : ContentPage
    {
        /// <summary>
        /// equip and type are only stored by the click handler and passed on unchanged to
        /// setNotification.
        /// </summary>
        public GeoCodingPage(string equip, string type)
        {
            Title = "Set Notifications";

            Entry placeAddress = new Entry { Placeholder = "Enter Address" };
            Entry metres = new Entry { Placeholder = "Metres from location", Keyboard = Keyboard.Numeric };
            var submitBtn = new Button
            {
                Text = "Submit",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("77D065")
          
            };


            submitBtn.Clicked += async (sender, args) =>
            {
                var geoCoder = new Geocoder();
                int i;

                // Only whole numbers pass, so "1.5" is rejected, while "0" and "-5" are accepted;
                // the original text, not the parsed value, is what gets sent.
                if(string.IsNullOrEmpty(metres.Text)||!(Int32.TryParse(metres.Text,out i)))
                {
                    await DisplayAlert("Error", "Invalid metres","OK");
                }
                else
                {
  
                
         
                    // Runs only after the distance is valid, so a bad number never triggers a
                    // geocoding lookup. An address never typed is looked up as an empty one.
                    IEnumerable<Position> approximateLocations = await geoCoder.GetPositionsForAddressAsync(placeAddress.Text ?? "");

                // Only the first geocoder match is used; if an address yields three positions, the
                // first one's coordinates are sent and the rest are ignored.
                if (approximateLocations.ToList().Count == 0)
                {
                    await DisplayAlert("Error", "No Locations found", "OK");
                }
                else
                {
                     string ret = await App.setNotification(approximateLocations.ToList()[0].Latitude, approximateLocations.ToList()[0].Longitude, metres.Text, type, equip);
                        // Only the exact reply "suc" counts as success; any other string shows the
                        // generic failure alert and keeps the form open.
                        if (ret == "suc")
                        {
                            await DisplayAlert("Success", "Notificated Added.", "OK");
                            // Leaving needs this page to have been pushed onto a navigation stack.
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            await DisplayAlert("Error","Could not set the notification","OK");
                        }
                }
                }
            };

            var stack = new StackLayout
            {
                Spacing = 20,
                Padding = 50,
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    placeAddress,
                    metres,
                    submitBtn
                }
            };

            Content = stack;
        }
    }
}
