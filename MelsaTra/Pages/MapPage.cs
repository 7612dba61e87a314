/*
 * Groups the shared map, trailer and vehicle pages held on App into tabs, setting each page's
 * title before adding it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;


namespace MelsaTra.Pages
{
	public class MapPage : TabbedPage
	{
		public MapPage ()
		{
			App.mapPage.Title = "Map";
			App.trailerPage.Title = "Trailers";
			App.vehPage.Title = "Vehicles";
			Children.Add (App.mapPage);
			Children.Add (App.trailerPage);
			Children.Add (App.vehPage);
		}
	}
}
