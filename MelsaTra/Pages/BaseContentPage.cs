/*
 * On each appearance, restores a saved session from the application's persisted properties,
 * fetches locations from the server and refreshes the map, trailer and vehicle pages, or shows the
 * login page modally when no session exists. The session lives in two places, AppVars in memory
 * and Application.Current.Properties on disk, and the logout path clears both. The fetch result is
 * read either as a sentinel word ("unsuccessful" or "inv") or as a JSON list of locationsClass.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;
namespace MelsaTra.Pages
{
    public class BaseContentPage : MasterDetailPage
    {      
        protected override async void OnAppearing()
        {
            base.OnAppearing();
                    
            try
            {
                // A session is restored only when an app key was saved; the company and username
                // saved with it are read in the same step.
                if(Application.Current.Properties.ContainsKey("appKey"))
                {
                    AppVars.company = Application.Current.Properties["company"] as string;
                    AppVars.isLoggedIn = true;
                    AppVars.key = Application.Current.Properties["appKey"] as string;
                    AppVars.username = Application.Current.Properties["username"] as string;
                    // The reply is checked against the two sentinel words first, and anything else
                    // is parsed as JSON.
                    string ret = await App.getLocations();
                    if (ret == "unsuccessful")
                    { 
                        await DisplayAlert("Error", "Server cannot be reached", "OK");
                    }
                    else if (ret == "inv")
                    {
                        await DisplayAlert("Error", "You have logged in on another device with the same credentials. Relogin again.", "OK");
                        try
                        {
                            // On "inv" the in-memory session and location list are emptied, and
                            // the three pages are refreshed, so they show no stale data behind the
                            // login page.
                            AppVars.locs.Clear();
                            AppVars.username = "";
                            AppVars.company = "";
                            AppVars.key = "";
                            AppVars.isLoggedIn = false;
                            App.mapPage.addLocs();
                            App.trailerPage.refreshList();
                            App.vehPage.refreshList();
                            await Navigation.PushModalAsync(new LoginPage
                            {
                                Title = "Login",
                                BackgroundColor = Xamarin.Forms.Color.White
                            });
                            // The saved keys are removed only after the login page is pushed; if
                            // the push throws, the keys stay and the catch below just shows the
                            // message.
                            Application.Current.Properties.Remove("appKey");
                            Application.Current.Properties.Remove("company");
                            Application.Current.Properties.Remove("username");
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("Error", ex.Message, "OK");
                        }
                    }

                    else
                    {
                        // The parsed list replaces AppVars.locs entirely, so it is not merged with
                        // the old one.
                        AppVars.locs = JsonConvert.DeserializeObject<System.Collections.Generic.List<locationsClass>>(ret);
                    }
                    // This runs after every branch; after "unsuccessful" the pages redraw whatever
                    // list AppVars.locs already held.
                    App.saveToken(AppVars.pushDeviceId);
                    App.mapPage.addLocs();
                    App.trailerPage.refreshList();
                    App.vehPage.refreshList();

                }
            }
            catch (Exception ex)
            {
                // The exception message is shown as the alert title, with an empty body.
                await DisplayAlert(ex.Message, "", "OK");
            }
            // isLoggedIn is set only when a saved key exists, so a fresh start always lands on the
            // login page; one already pushed (after "inv") is not pushed again.
            if (!AppVars.isLoggedIn && Navigation.ModalStack.Count == 0)
            {
                await Navigation.PushModalAsync(new LoginPage
                {
                    Title = "Login",
                    BackgroundColor = Xamarin.Forms.Color.White,
                });
            }
        }
    }
}
