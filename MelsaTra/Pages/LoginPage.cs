/*
 * Shows a login form, checks that the username has the form "name@company", and sends the
 * credentials through App.sendLoginMessage. Known reply codes from the server become error toasts.
 * Any other reply is taken as the session key. On success the key, the username and the company go
 * into AppVars and into the persisted Application properties. The page then loads locations,
 * closes the modal login page, and refreshes the map, vehicle and trailer pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace MelsaTra.Pages
{
	public class LoginPage : ContentPage
	{
		public Entry username = new Entry { Placeholder = "Username" };
		public Button loginBtn = new Button { Text = "Login", TextColor = Color.White, BackgroundColor = Color.FromHex("77D065") };
		public Entry password = new Entry { Placeholder = "Password", IsPassword = true };
		public LoginPage()
		{
			var activityIndicator = new ActivityIndicator { IsEnabled = true, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = false };
			loginBtn.Clicked += async (sender, args) => 
			{
				if(string.IsNullOrEmpty(username.Text))
				{
					showError("Enter a username");
					return;
				}
				if(string.IsNullOrEmpty(password.Text))
				{
					showError("Enter a password");
					return;
				}
				// The checks run in order and the first failure stops the handler. IndexOf finds
				// the first "@", so "bob@" is rejected for having no company, and "bob@bob" is
				// rejected because both halves match.
				if(!username.Text.Contains("@"))
				{
					showError("Invalid username");
					return;
				}
				string temp = username.Text;
				if(temp.Substring(temp.IndexOf("@")+1).Length == 0)
				{
					showError("No company entered with the username");
					return;
				}
				if(temp.Substring(temp.IndexOf("@")+1) == temp.Substring(0,temp.IndexOf("@")))
				{
					showError("Company cannot be similar to the username");
					return;
				}
				// The full "name@company" text is kept here. The default branch later splits it
				// into separate username and company values.
				AppVars.username = username.Text;
				UserDialogs.Instance.ShowLoading("Loading");
				// "inv", "unsuccessful", "notRegis", "noVeh" and "noDrv" are error codes. Any
				// other string, including an unlisted one, falls to the default branch as the key.
				string serverResult = await App.sendLoginMessage(username.Text,password.Text);
				switch (serverResult) 
				{
					case "inv":
						showError("Invalid username or password");
						break;
					case "unsuccessful":
						showError("Server cannot be reached. Please try again in a few seconds.");
						break;
					case "notRegis":
						showError("Device not registered");
						break;
					case "noVeh":
						showError ("No vehicle found");
						break;
					case "noDrv":
						showError ("No driver found");
						break;
					default:
						AppVars.key = serverResult;
						// The split uses the first "@". For example, "bob@acme" gives company
						// "acme" and username "bob".
						int atC = AppVars.username.IndexOf("@");
						AppVars.company = AppVars.username.Substring(atC + 1);
						AppVars.username = AppVars.username.Substring(0, atC);
						AppVars.isLoggedIn = true;
						Application.Current.Properties["appKey"] = AppVars.key;
						Application.Current.Properties["username"] = AppVars.username;
						Application.Current.Properties["company"] = AppVars.company;
						// Saving makes the key, username and company survive an app restart.
						await Application.Current.SavePropertiesAsync();
						string serverResp = await App.getLocations();
						// A location failure only raises an alert. Login still completes, and the
						// pages redraw with whatever AppVars.locs already holds.
						if(serverResp == "unsuccessful")
						{
							await DisplayAlert("Error", "Server cannot be reached", "OK");
						}
						else
						{
							AppVars.locs = JsonConvert.DeserializeObject<List<locationsClass>>(serverResp);	
						}
						// The login modal is popped before the shared pages refresh, so the user
						// returns to the main view.
						await Navigation.PopModalAsync();
						App.mapPage.addLocs();
						App.vehPage.refreshList();
						App.trailerPage.refreshList();
						// The push token is sent only if a device id has already been received.
						if(!string.IsNullOrEmpty(AppVars.pushDeviceId))
						{
							App.saveToken(AppVars.pushDeviceId);
						}
						serverResp = null;
						UserDialogs.Instance.HideLoading();
						break;
				}
			};

			var layout = new StackLayout { Padding = 50, Spacing = 20, VerticalOptions = LayoutOptions.Start };
			layout.Children.Add (new Image {
				Aspect = Aspect.AspectFit, Source =
					ImageSource.FromResource ("MelsaTra.zaldavexTracking.png")
			});
			layout.Children.Add (username);
			layout.Children.Add(password);
			layout.Children.Add (loginBtn);
			layout.Children.Add (activityIndicator);
			Content = layout;
		}

		/// <summary>
		/// Hides the loading overlay before showing the error, so each failed path in the click
		/// handler also ends the loading state.
		/// </summary>
		public void showError(string error)
		{
			UserDialogs.Instance.HideLoading ();
			UserDialogs.Instance.ShowError(error,5);
		}

		/// <summary>
		/// If the user is not logged in, a new login page is pushed, so the back button cannot
		/// leave the user without a login screen.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			if (!AppVars.isLoggedIn)
			{
				Navigation.PushModalAsync(new LoginPage { Title = "Login", BackgroundColor = Color.White });
			}
			return base.OnBackButtonPressed();
		}
	}
}
