/*
 * Lists the trailer entries, those of type "tra" in AppVars.locs, as coloured rows, and each tap
 * offers a menu of three actions. refreshList copies each entry into a decoratedClass row with pto
 * set to false, so the row colour comes from ign and spd alone. The constructor leaves the list
 * without items, so it stays empty until refreshList is called. Show Location centres the shared
 * map page and switches App.mapPg to its first child page. Position History and Set Notification
 * push new pages onto this page's navigation stack, passing the trailer id.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace MelsaTra.Pages.MapPages
{
    public class TrailerPage : ContentPage
    {
        ListView listView;


    

        public void refreshList()
        {
            // Builds a new list on each call; later changes to AppVars.locs appear only after the
            // next refresh.
            var decList = AppVars.locs.Where(it => it.type == "tra").Select(it => new decoratedClass
            {

                evd = it.evd,
                id = it.id,
                ign = it.ign,
                spd = it.spd,
                add = it.add,
                pto = false
                
                
            }).ToList();

            // Each row is a CustomCell, whose bindings read the lowercase properties of
            // decoratedClass.
            listView.ItemTemplate = new DataTemplate(typeof(CustomCell));
            listView.ItemsSource = decList;
        }

        public TrailerPage()
        {
            listView = new ListView();
            listView.ItemTapped += async (sender, e) =>
            {
                string action;
                // The result is the text of the chosen button; Cancel, or any other result that no
                // case matches, skips the switch and only clears the selection.
                action = await DisplayActionSheet("Action Menu", "Cancel", null, "Show Location", "Position History", "Set Notification");

                switch (action)
                {
                    case "Show Location":
                        {
                            // The cast holds because refreshList fills the list only with
                            // decoratedClass rows.
                            var selectedTrailerId = ((decoratedClass)e.Item).id;

                            // The loop does not stop at a match, so if an id appears twice the map
                            // ends centred on the last match. An entry with a null lat or lon is
                            // passed over.
                            for (var i = 0; i < AppVars.locs.Count; i++)
                            {
                                if (AppVars.locs[i].id == selectedTrailerId && AppVars.locs[i].type == "tra" && AppVars.locs[i].lat != null && AppVars.locs[i].lon != null)
                                {
                                    // Positions have to be cast from nullable values, which is why
                                    // the test above rules out null lat and lon first.
                                    App.mapPage.centerMap(new Position((double)AppVars.locs[i].lat, (double)AppVars.locs[i].lon));
                                }

                            }


                            // The centring is only visible if the first child of App.mapPg is the
                            // page App.mapPage refers to.
                            App.mapPg.CurrentPage = App.mapPg.Children[0];
                            break;
                        }

                    case "Position History":
                        {
                            var selectedTrailerId = ((decoratedClass)e.Item).id;

                            // The first argument is the vehicle id, left empty here, and the
                            // trailer id is the second.
                            var posHis = new PositionHistoryRequestPage("", selectedTrailerId)
                            {
                                Title = "Position History"
                            };
                            await Navigation.PushAsync(posHis);
                            break;
                        }
                    case "Set Notification":
                        {

                            var selectedTrailerId = ((decoratedClass)e.Item).id;

                            // Passes the same "tra" type tag that refreshList filters on.
                            var setAlarmPage = new GeoCodingPage(selectedTrailerId, "tra");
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

    /// <summary>
    /// A row for the trailer list, holding copied fields and working out its colour from them.
    /// </summary>
    public class decoratedClass
    {
        public DateTime? evd { get; set; }
        public string id { get; set; }
        public string add { get; set; }

        public bool? ign { get; set; }

        public bool? pto { get; set; }



        public double? spd { get; set; }

        Color _backgroundColor;

        

        /// <summary>
        /// Rules are checked in order: pto true gives aqua; ign true with spd 12 gives green; ign
        /// true with spd 3 gives yellow; ign false, ign null, or ign true with spd null gives red.
        /// </summary>
        public Color BackgroundColor
        {

            get
            {

                if (pto == true)
                {
                    return Color.Aqua;

                }
                // With spd null, both the >= 5 and the < 5 comparisons are false, so the getter
                // falls through to red.
                if (ign == true && spd >= 5)
                {
                    return Color.FromHex("#5cf53d");
                }

                if (ign == true && spd < 5)
                {
                    return Color.FromHex("#ffdd33");
                }

                return Color.FromHex("#ff2a1a");
              

            }
            set { _backgroundColor = value; }
        }
    }
}
