/*
 * Provides the side menu's three commands. Refresh reloads locations and redraws the map, trailer
 * and vehicle pages. Notifications opens a modal page. Logout clears the session in AppVars,
 * redraws the pages empty, shows the login page and removes the stored credentials. After any tap
 * the menu closes and the selection is cleared, so the same item can be tapped again.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MelsaTra.Pages
{
	public class MenuPage : ContentPage
	{
		public MenuPage ()
		{
			var opt = new ListView {
				ItemsSource = new string[] {
					"Refresh",
					"Notifications",
					"Logout",
				}
			};
			opt.ItemTapped += async (sender, e) => 
			{
				string s = e.Item.ToString();
				if(s == "Refresh")
				{
					try
					{
						UserDialogs.Instance.ShowLoading("Loading");
						string serverResp = await App.getLocations ();
						// This follows the same rule as login: on failure the old locations stay
						// and are redrawn.
						if(serverResp == "unsuccessful")
						{
							await DisplayAlert("Error", "Server cannot be reached", "OK");
						}
						else
						{
							AppVars.locs = JsonConvert.DeserializeObject<List<locationsClass>>(serverResp);	
						}
						App.mapPage.addLocs();
						App.trailerPage.refreshList();
						App.vehPage.refreshList();
						serverResp = null;
					}
					catch(Exception exce)
					{
						await DisplayAlert("Error",exce.Message,"OK");
					}
					// This call sits outside the try, so the loading overlay closes even after an
					// exception has been shown.
					UserDialogs.Instance.HideLoading();
				}
				else if(s=="Notifications")
				{
					await Navigation.PushModalAsync(new NotificationsPage());
				}
				else if(s == "Logout")
				{
					try
					{
						// The in-memory state is cleared and the pages redrawn before the login
						// modal appears. The stored keys written by LoginPage are removed
						// afterwards.
						AppVars.locs.Clear();
						AppVars.username = "";
						AppVars.company = "";
						AppVars.key = "";
						AppVars.isLoggedIn = false;
						App.mapPage.addLocs();
						App.trailerPage.refreshList();
						App.vehPage.refreshList();
						await Navigation.PushModalAsync(new LoginPage { Title = "Login", BackgroundColor = Color.White });
						Application.Current.Properties.Remove("appKey");
						Application.Current.Properties.Remove("company");
						Application.Current.Properties.Remove("username");
					}
					catch(Exception exce)
					{
						await DisplayAlert("Error",exce.Message,"OK");
					}
				}
				// Runs after every option, including failed ones, so the menu always closes.
				App.mainPg.toggleMenu();
				((ListView)sender).SelectedItem = null;
			};
			var lbl = new Label {
				Text = "Menu",
				Font = Font.BoldSystemFontOfSize(15),
				HorizontalOptions = LayoutOptions.Center
			};
			var layout = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};
			layout.Children.Add(lbl);
			layout.Children.Add(opt);
			Content = layout;
		}
	}
}
