/*
 * Sets up the app's shared pages and a single fleet web-service client, and turns the client's
 * event-based calls into Task-returning methods. The constructor builds the client from
 * CreateBasicHttp and EndPoint, and OnStart opens it. Each wrapper passes its own
 * TaskCompletionSource as the call's user state, subscribes a handler that ignores other calls'
 * completions and then unsubscribes itself, and reports a service error as "unsuccessful".
 * saveToken keeps the push token stored in application Properties in step with the server through
 * updatePushToken. AppVars holds the static state that these calls read and write, such as the key
 * sent with service requests.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Xamarin.Forms;
using System.Threading;
using Newtonsoft.Json;
using System.Threading.Tasks;
using MelsaTra.Pages;
using MelsaTra.Pages.MapPages;
using MelsaTra.fleetService;
using Acr.UserDialogs;

namespace MelsaTra
{
	public class App : Xamarin.Forms.Application
	{



		/// <summary>
		/// These pages are built once, when the type is first used, and are shared for the life of
		/// the process; the constructor makes mainPg the root page.
		/// </summary>
		public static MainMapPage mapPage = new MainMapPage ()
		{ 
			Icon = new FileImageSource { File = "mapMain.png" },
		};

		public static VehiclePage vehPage = new VehiclePage ()
		{ 
			Icon = new FileImageSource { File = "truckIcon.png" },
		};
		public static TrailerPage trailerPage = new TrailerPage ()
		{ 
			Icon = new FileImageSource { File = "trailerAppIcon.png" },
		};
		public static MapPage mapPg = new MapPage ()
		{
			Icon = new FileImageSource { File = "icon.png" },
			Title = "Zaldavex Fleet Tracking"
		};
		public static MainPage mainPg = new MainPage()
		{ 
			Title = "Zaldavex Trak",
			Icon = new FileImageSource { File = "icon.png" }
		};

		/// <summary>
		/// The MELSATRA_SERVICE_URL environment variable overrides the built-in address; if it is
		/// unset, the default is used.
		/// </summary>
		public static readonly EndpointAddress EndPoint = new EndpointAddress(Environment.GetEnvironmentVariable("MELSATRA_SERVICE_URL") ?? "https://webservices.fleetportal.example/Service1.svc");

		/// <summary>
		/// This single static client is shared by every wrapper below, so it must be created by the
		/// constructor before any of them is called.
		/// </summary>
		public static fleetService.Service1Client client;
		static AutoResetEvent _messageReceived;

		public static BasicHttpBinding CreateBasicHttp( )
		{
			// Transport mode requires an HTTPS endpoint.
			var binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);

			binding.Name = "basicHttpBinding";
			// Setting both sizes to int.MaxValue lifts the default limits on reply size.
			binding.MaxBufferSize = int.MaxValue;
			binding.MaxReceivedMessageSize = int.MaxValue;


			// 30 seconds, shared by the send, open and receive timeouts.
			TimeSpan timeout = new TimeSpan(0, 0, 30);
			binding.SendTimeout = timeout;
			binding.OpenTimeout = timeout;
			binding.ReceiveTimeout = timeout;


			return binding;
		}


		public App ()
		{
			client = new fleetService.Service1Client(CreateBasicHttp(), EndPoint);
	

			// Restores a token stored by saveToken, so sendLoginMessage can send it as the push
			// device id.
			if (Current.Properties.ContainsKey ("pushToken"))
				AppVars.pushDeviceId = Current.Properties ["pushToken"] as string;


			MainPage = mainPg;
			_messageReceived = new AutoResetEvent(false);
		}



		protected override void OnStart ()
		{
			// The open is started but not awaited.
			client.OpenAsync ();			
		}



		protected override void OnSleep ()
		{

		}

		protected override void OnResume ()
		{

		}


		/// <summary>
		/// Wraps the event-based call in a Task. Each call's handler takes only its own reply and then
		/// unsubscribes. A failed call yields "unsuccessful", as the callers expect; an error wins over
		/// cancellation, and only a clean completion yields e.Result.
		/// </summary>
		public static Task<string> sendLoginMessage (string username, string password)
		{
			var tcs = new TaskCompletionSource<string>();
			// The TaskCompletionSource doubles as the user state, so the handler can tell its own
			// reply from those of other calls on the same event.
			client.getConsumerKeyAsync(username, password, AppVars.appName, Device.OS.ToString (), AppVars.pushDeviceId, tcs);

			// Declared as null first so the lambda can refer to itself when it unsubscribes.
			EventHandler<getConsumerKeyCompletedEventArgs> handler = null;
			client.getConsumerKeyCompleted += handler = (object sender, getConsumerKeyCompletedEventArgs e) =>
			{
				if(e.UserState != tcs)
					return;
				client.getConsumerKeyCompleted -= handler;
				if(e.Error != null)
					tcs.TrySetResult("unsuccessful");
				else if(e.Cancelled)
					tcs.TrySetCanceled();
				else
					tcs.TrySetResult(e.Result);
			};
			return tcs.Task;
		}


		public static Task<string> getLocations()
		{
			var tcs = new TaskCompletionSource<string>();
			// Sends AppVars.key, the key every call after login uses.
			client.getLocationsAsync(AppVars.key, tcs);

			EventHandler<getLocationsCompletedEventArgs> handler = null;
			client.getLocationsCompleted  += handler = (object sender, getLocationsCompletedEventArgs e) =>
			{   
				if(e.UserState != tcs)
					return;
				client.getLocationsCompleted -= handler;
				if(e.Error != null)
					tcs.TrySetResult("unsuccessful");
				else if(e.Cancelled)
					tcs.TrySetCanceled();
				else
					tcs.TrySetResult(e.Result);
			};
			return tcs.Task;
		}

		/// <summary>
		/// Being async void, callers cannot await it or catch its exceptions. For example, with "A"
		/// stored and token "B", it stores "B", calls updatePushToken("A", "B") and puts "A" back
		/// if the call returns "unsuccessful".
		/// </summary>
		public static async void saveToken(string token)
		{
			//logic is: if they don't have a push token AND we have one then save it to the server
			//else if they have a token and we have one and the tokens are different, then update on the server
				
			if (!Current.Properties.ContainsKey ("pushToken"))
			{
				// With no stored token, an empty or null token leaves everything unchanged.
				if (string.IsNullOrEmpty(token))
					return;
				// The token is stored locally before the server update is awaited, and dropped
				// again if the server cannot be reached, so a later call sends it.
				Current.Properties ["pushToken"] = token;
				if (await App.updatePushToken("", token) == "unsuccessful")
					Current.Properties.Remove ("pushToken");
			}
			else
			{
				var pushToken = Current.Properties ["pushToken"] as string;

				// An identical or empty incoming token leaves the stored one as it is.
				if (pushToken != token && !string.IsNullOrEmpty(token))
				{
					Current.Properties ["pushToken"] = token;
					if (await updatePushToken(pushToken, token) == "unsuccessful")
						Current.Properties ["pushToken"] = pushToken;
				}
			}
		}

		public static Task<string> setNotification(double lat, double lon, string met, string equipment, string equipmentId)
		{
			var tcs = new TaskCompletionSource<string>();
			try{
				client.AddNotificationAsync(AppVars.key, lat, lon, Convert.ToDouble(met), equipment, equipmentId, tcs);
				EventHandler<AddNotificationCompletedEventArgs> handler = null;
				client.AddNotificationCompleted += handler = (object sender, AddNotificationCompletedEventArgs e) =>
				{
					if (e.UserState != tcs)
						return;
					client.AddNotificationCompleted -= handler;
					if (e.Error != null)
						tcs.TrySetResult("unsuccessful");
					else if (e.Cancelled)
						tcs.TrySetCanceled();
					else
						tcs.TrySetResult(e.Result);
				};
			}
			catch(Exception ex){
				// The failure text is also written to the shared AppVars.returnStr.
				AppVars.returnStr = "unsuccessful";
				tcs.TrySetResult(AppVars.returnStr);
			}
			return tcs.Task;
		}

		public static Task<string> updatePushToken(string oldToken, string newToken)
		{
			var tcs = new TaskCompletionSource<string>();
			try{
				client.changePushTokenAsync(AppVars.key, Device.OS.ToString(), newToken, tcs);
				EventHandler<changePushTokenCompletedEventArgs> handler = null;
				client.changePushTokenCompleted += handler = (object sender, changePushTokenCompletedEventArgs e) =>
				{

					if(e.UserState != tcs)
						return;
					client.changePushTokenCompleted -= handler;
					if(e.Error!=null)
						tcs.TrySetResult("unsuccessful");
					else if(e.Cancelled)
						tcs.TrySetCanceled();
					else
						tcs.TrySetResult(e.Result);
				};
			}
			catch(Exception ex)
			{
				AppVars.returnStr="unsuccessful";
				tcs.TrySetResult(AppVars.returnStr);
			}
			return tcs.Task;
		}	
	}

	/// <summary>
	/// Process-wide mutable state shared by the pages and by the service wrappers in App.
	/// </summary>
	public static class AppVars
	{
		public static string appName = "drvTrk";
		public static bool isLoggedIn=false;
		public static string username;
		public static string key;
		public static string company;
		public static string returnStr;
		public static string pushDeviceId;
		/// <summary>
		/// Both lists start empty and are shared by every reader.
		/// </summary>
		public static List<locationsClass> locs = new List<locationsClass>();
		public static List<notificationsClass> notifs = new List<notificationsClass>();	
	}

	//login class outgoing info
	public class loginClass
	{
		public string evt { get; set; }
		public string u { get; set; }
		public string p { get; set; }
		public string ua { get; set; }
		public string app { get; set; }
		public loginClass(){ }
	}

	//for notifications item
	public class notificationsClass
	{
		public string title { get; set; }
		public DateTime dt { get; set; }
		public string message { get; set; }
	}
}
