/*
 * Shows every location entry of type "veh" as a coloured row and, when a row is tapped, offers to
 * centre the map on it, open a position history form or set a notification. The constructor only
 * builds an empty list and its tap handler. refreshList fills the rows from AppVars.locs and must
 * run again to show newer data. Rows hold only the id, so each action passes that id on or looks
 * the vehicle up again in AppVars.locs.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace MelsaTra.Pages.MapPages
{
    public class VehiclePage : ContentPage
    {
        ListView listView;



        public void refreshList()
        {
            // Vehicles keep their pto flag, so a vehicle with pto on shows Aqua whatever its
            // speed.
            var decList = AppVars.locs.Where(it => it.type == "veh").Select(it => new decoratedClass
            {

                
                evd = it.evd,
                id = it.id,
                ign = it.ign,
                spd = it.spd,
                add = it.add,
                pto = it.pto


            }).ToList();

            // Template and source are replaced on each call, so old rows are dropped, and an empty
            // AppVars.locs gives an empty list.
            listView.ItemTemplate = new DataTemplate(typeof(CustomCell));
            listView.ItemsSource = decList;
        }

        public VehiclePage()
        {
            listView = new ListView();
            // Whatever the choice, the tapped row is deselected when the handler ends, so it is no
            // longer highlighted.
            listView.ItemTapped += async (sender, e) =>
            {
                string action;
                action = await DisplayActionSheet("Action Menu", "Cancel", null, "Show Location", "Position History", "Set Notification");

                // Cancel, or any result other than the three options, matches no case, so only the
                // selection is cleared.
                switch (action)
                {
                    case "Show Location":
                        {
                            var selectedVehicleId= ((decoratedClass)e.Item).id;

                            for (var i = 0; i < AppVars.locs.Count; i++)
                            {
                                if (AppVars.locs[i].id == selectedVehicleId && AppVars.locs[i].type == "veh" && AppVars.locs[i].lat != null && AppVars.locs[i].lon != null)
                                {
                                    // Same centring as the trailer list. Every matching entry
                                    // recentres in turn, and one with a null coordinate is passed
                                    // over.
                                    App.mapPage.centerMap(new Position((double)AppVars.locs[i].lat, (double)AppVars.locs[i].lon));
                                }

                            }

                            // The first tab is shown even when no entry matched, and then the map
                            // stays where it was.
                            App.mapPg.CurrentPage = App.mapPg.Children[0];

                             break;
                        }
                    case "Position History":
                        {
                            var selectedVehicleId = ((decoratedClass)e.Item).id;

                            // Vehicle id goes in the first slot, with an empty trailer id.
                            var posHis = new PositionHistoryRequestPage(selectedVehicleId, "")
                            {
                                Title = "Position History"
                            };
                            await Navigation.PushAsync(posHis);
                            break;
                        }
                    case "Set Notification":
                        {

                            var selectedVehicleId = ((decoratedClass)e.Item).id;

                            // The type tag "veh" goes with the id, as the trailer list passes
                            // "tra".
                            var setAlarmPage = new GeoCodingPage(selectedVehicleId, "veh");
                            await Navigation.PushAsync(setAlarmPage);
                            break;
                        }
                }

                ((ListView)sender).SelectedItem = null;
            };

            var stackLayout = new StackLayout();


            stackLayout.Children.Add(listView);

            Content = stackLayout;

        }

    }

}
