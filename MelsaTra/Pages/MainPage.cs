/*
 * Builds the app shell, with MenuPage as the side menu and the shared map page, wrapped for
 * navigation, as the detail.
 */
using Xamarin.Forms;

namespace MelsaTra.Pages
{
	public class MainPage : BaseContentPage
	{
		public MainPage ()
		{
			this.Master = new MenuPage {Title="Menu"};
			
			this.Detail = new NavigationPage(App.mapPg);
		}
		/// <summary>
		/// This only closes the menu; MenuPage calls it after every tap.
		/// </summary>
		public void toggleMenu()
		{
			this.IsPresented = false;
		}
	}
}
