/*
 * Shows one map and keeps its pins in step with the shared AppVars.locs list, one pin per entry.
 * The constructor builds the map with a fixed starting view, then calls addLocs, which clears and
 * rebuilds the pins and moves the view to the first entry. centerMap only moves the view, and
 * other pages call it through App.mapPage to focus on one position.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace MelsaTra.Pages.MapPages
{
    public class MainMapPage : ContentPage
    {
              
        public Map map;

        public void addLocs()
        {
            
            // Clearing first lets addLocs be called again without leaving duplicate pins.
            map.Pins.Clear();

            for (var i = 0; i < AppVars.locs.Count; i++)
            {
                

                try
                {
                    // Only lon is tested, so an entry with no longitude is pinned at latitude 0,
                    // longitude 0.
                    var position = AppVars.locs[i].lon == null ? new Position(0, 0) : new Position((double)AppVars.locs[i].lat, (double)AppVars.locs[i].lon);
                    var pin = new Pin
                    {
                        Type = PinType.SavedPin,
                        Position = position,
                        Label = AppVars.locs[i].id,
                        Address = $"Last Location Time: {AppVars.locs[i].evd}"
                        

                    };
                    // The first entry sets the starting view, with a one-mile radius, even when it
                    // was placed at 0,0.
                    if (i == 0)
                    {
                        map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(1.0)));
                    }

                    map.Pins.Add(pin);

                }
                catch (Exception ex)
                {
                }



            }

            
           
        }

        public void centerMap(Position position)
        {
            // A 0.3-mile radius, tighter than the one-mile view addLocs uses, for zooming to one
            // entry.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(0.3)));
        }

        public MainMapPage()
        {

            map = new Map
                (
                     MapSpan.FromCenterAndRadius(new Position(44, -80), Distance.FromMiles(0.3))
                )

            {

                HeightRequest = 100,
                WidthRequest = 960,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };


            // addLocs uses map, so it has to run after the map is built; AppVars.locs must already
            // hold data at this point.
            addLocs();


                var stack = new StackLayout { Children = { map } };
                Content = stack;
           
        }
    }
}
