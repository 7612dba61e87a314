using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace MelsaTra.Tests
{
	/// <summary>The jobs of the app, each driven as a user drives it: the device host with typed commands, against the stand-in fleet service.</summary>
	public class JobTests : IClassFixture<FleetServer>
	{
		readonly FleetServer server;

		public JobTests(FleetServer server)
		{
			this.server = server;
			server.Server.Mark();
		}

		/// <summary>
		/// PropertiesStore keeps properties.json in the folder named by MELSATRA_DEVICE_DATA. A new
		/// folder therefore gives a device with no saved session, and passing the same folder to a
		/// later launch keeps what the earlier run saved.
		/// </summary>
		static string NewFolder() => Directory.CreateTempSubdirectory().FullName;

		/// <summary>
		/// The MELSATRA_DEVICE_DATA entry is the variable PropertiesStore reads. The service
		/// address defaults to the shared server, and Unreachable supplies one where nothing
		/// answers.
		/// </summary>
		Program Launch(string data, string url = null) => new Program("DeviceHost.dll", "", new Dictionary<string, string>
		{
			["MELSATRA_DEVICE_DATA"] = data,
			["MELSATRA_SERVICE_URL"] = url ?? server.Url,
		});

		/// <summary>A service address where no server answers.</summary>
		static string Unreachable() => $"https://localhost:{FleetServer.FreePort()}/Service1.svc";

		/// <summary>Runs the steps with one change made to the server's data, then puts the data back.</summary>
		void WithChangedData(string from, string to, Action steps)
		{
			// The original text is read before the change so the finally block can restore it even
			// when a step throws. FleetService parses the file again on every call, so the change
			// is seen by the next call without restarting the server.
			var original = File.ReadAllText(server.DataFile);
			try
			{
				// Replace changes every occurrence of the text. If the text is not in the file,
				// nothing changes and the steps run on the old data.
				File.WriteAllText(server.DataFile, original.Replace(from, to));
				steps();
			}
			finally
			{
				File.WriteAllText(server.DataFile, original);
			}
		}

		/// <summary>
		/// Inputs are numbered from 1 in screen order, counting only entries, date pickers and
		/// sliders, so 1 is the username and 2 the password. A pin line shows that the map has
		/// loaded.
		/// </summary>
		Program SignedIn(string data = null)
		{
			var phone = Launch(data ?? NewFolder());
			phone.Expect("== Login ==");
			phone.Send("type 1 bob@acme");
			phone.Send("type 2 secret");
			phone.Do("tap Login", "pin: TRAILER-2");
			return phone;
		}

		/// <summary>Opens a tab, taps a row and picks an action of its action sheet.</summary>
		static string Choose(Program phone, string tab, string row, string action, string expected)
		{
			// Each step waits for its text before the next starts. The row tap must open the
			// action sheet, which the Emulator prints as a line starting with "?". Tap answers an
			// open dialog before it looks at views, so the action text picks the sheet's button.
			phone.Do($"tap {tab}", $"- {row}");
			phone.Do($"tap {row}", "? Action Menu");
			return phone.Do($"tap {action}", expected);
		}

		[Fact]
		public void Start_WithNoSavedSession_ShowsTheLoginPage()
		{
			using var phone = Launch(NewFolder());
			var screen = phone.Expect("<Login>");
			Assert.Contains("[1] Username:", screen);
			Assert.Contains("[2] Password:", screen);
		}

		[Fact]
		public void SignIn_ShowsPinsCentredOnTheFirstAndSavesTheSession()
		{
			var data = NewFolder();
			using var phone = SignedIn(data);
			var screen = phone.Expect("centre: 43.6453, -79.3806");
			// With Multiline, ^ matches at each line start, so this counts the rendered pin lines.
			Assert.Equal(4, Regex.Matches(screen, "^pin: ", RegexOptions.Multiline).Count);
			Assert.Contains("pin: TRUCK-2 (43.2766, -79.865)", screen);
			phone.Quit();
			// The file is read only after Quit, from the folder the app was given.
			Assert.Contains("\"appKey\"", File.ReadAllText(Path.Combine(data, "properties.json")));
		}

		[Fact]
		public void SignInChecks_ShowEachErrorAndAskTheServerOnlyForWellFormedNames()
		{
			using var phone = Launch(NewFolder());
			phone.Expect("<Login>");
			Assert.Contains("(error: Enter a username)", phone.Do("tap Login", "(error:"));
			phone.Send("type 1 bob");
			Assert.Contains("(error: Enter a password)", phone.Do("tap Login", "(error:"));
			phone.Send("type 2 secret");
			Assert.Contains("(error: Invalid username)", phone.Do("tap Login", "(error:"));
			phone.Send("type 1 bob@");
			Assert.Contains("(error: No company entered with the username)", phone.Do("tap Login", "(error:"));
			phone.Send("type 1 bob@bob");
			Assert.Contains("(error: Company cannot be similar to the username)", phone.Do("tap Login", "(error:"));
			// FleetService logs the user with every call, so this shows the malformed names were
			// rejected on the device.
			Assert.DoesNotContain("bob@bob", server.Server.Recent);
			phone.Send("type 1 bob@acme");
			phone.Send("type 2 wrong");
			// getConsumerKey answers "inv" when no user matches the name and password.
			Assert.Contains("(error: Invalid username or password)", phone.Do("tap Login", "(error:"));
			phone.Send("type 1 ann@emptyco");
			phone.Send("type 2 secret");
			// getConsumerKey answers "noVeh" when the user's company has no equipment.
			Assert.Contains("(error: No vehicle found)", phone.Do("tap Login", "(error:"));
			using var offline = Launch(NewFolder(), Unreachable());
			offline.Expect("<Login>");
			offline.Send("type 1 bob@acme");
			offline.Send("type 2 secret");
			Assert.Contains("(error: Server cannot be reached. Please try again in a few seconds.)", offline.Do("tap Login", "(error:"));
		}

		[Fact]
		public void Restart_KeepsTheSession_AndASignInElsewhereEndsIt()
		{
			var data = NewFolder();
			using (var phone = SignedIn(data))
				phone.Quit();
			using (var phone = Launch(data))
			{
				var screen = phone.Expect("pin: TRAILER-2");
				Assert.DoesNotContain("== Login ==", screen);
				phone.Quit();
			}
			// A new sign-in removes every earlier session of the same user from FleetService. The
			// first device's saved key then gets "inv" on its next call, which leads to the error
			// expected below.
			using (var elsewhere = SignedIn())
				elsewhere.Quit();
			using (var phone = Launch(data))
			{
				phone.Expect("! Error: You have logged in on another device with the same credentials. Relogin again.");
				phone.Do("tap OK", "== Login ==");
				phone.Send("type 1 bob@acme");
				phone.Send("type 2 secret");
				phone.Do("tap Login", "pin: TRAILER-2");
			}
		}

		[Fact]
		public void Lists_ColourVehicleRowsAndForceTrailerPtoOff()
		{
			using var phone = SignedIn();
			var vehicles = phone.Do("tap Vehicles", "- TRUCK-2");
			// The hex after each row is the first non-default background colour among the row's
			// views, as the Emulator renders cells.
			Assert.Contains("62 | Union Station, Toronto (#FF5CF53D)", vehicles);
			Assert.Contains("0 | Hamilton Harbour (#FF00FFFF)", vehicles);
			var trailers = phone.Do("tap Trailers", "- TRAILER-2");
			Assert.Contains("2 | Barrie Depot (#FFFFDD33)", trailers);
			Assert.Contains("0 | Parliament Hill, Ottawa (#FFFF2A1A)", trailers);
		}

		[Fact]
		public void ShowLocation_CentresTheMapOnTheVehicleAndSelectsTheMapTab()
		{
			using var phone = SignedIn();
			Assert.Contains("tabs: *Map*", Choose(phone, "Vehicles", "TRUCK-2", "Show Location", "centre: 43.2766, -79.865"));
			// With one item's latitude set to null, Refresh must still centre on the first item
			// and Show Location must still select the Map tab.
			WithChangedData("\"lat\": 44.3894", "\"lat\": null", () =>
			{
				phone.Do("menu", "- Refresh");
				phone.Do("tap Refresh", "centre: 43.6453, -79.3806");
				Choose(phone, "Trailers", "TRAILER-1", "Show Location", "tabs: *Map*");
			});
		}

		[Fact]
		public void PositionHistory_OpensTheReportForTheTrailer_AndBackReturnsToTheList()
		{
			using var phone = SignedIn();
			Choose(phone, "Trailers", "TRAILER-1", "Position History", "<Run Report>");
			// Inputs 1 and 2 are date pickers, filled through DateTime.Parse, and input 3 is a
			// slider set to 15.
			phone.Send("type 1 2026-12-01");
			phone.Send("type 2 2026-12-02");
			phone.Send("type 3 15");
			var report = phone.Do("tap Run Report", "web: ");
			// FleetService logs "getConsumerKey user push=ID -> KEY", because Reply writes the
			// detail and then "-> reply". The regex therefore captures the session key.
			var key = Regex.Match(server.Server.Expect("getConsumerKey bob@acme"), @"push=\S* -> (\w+)").Groups[1].Value;
			// The expected URL holds each date in the current culture's default format with spaces
			// as %20. Under en-US, day 1 gives 12/1/2026%2012:00:00%20AM.
			string Day(int day) => new DateTime(2026, 12, day).ToString().Replace(" ", "%20");
			Assert.Contains($"web: https://www.fleetportal.example/appPages/appPositionHistory.aspx?appKey={key}&fromDate={Day(1)}&toDate={Day(2)}&granularity=15&trailerId=TRAILER-1", report);
			Assert.Contains("== Trailers ==", phone.Do("back", "== "));
		}

		[Fact]
		public void SetNotification_StoresTheVehiclesAlertOnTheServer()
		{
			using var phone = SignedIn();
			Choose(phone, "Vehicles", "TRUCK-1", "Set Notification", "<Submit>");
			phone.Send("type 1 barrie");
			phone.Send("type 2 250");
			phone.Do("tap Submit", "! Success: Notificated Added.");
			Assert.Contains("== Vehicles ==", phone.Do("tap OK", "== "));
			// Reply logs the equipment type, id, metres and position. 250 prints as 250, and the
			// position is the one the geocoder found for "barrie". AddNotification answers "suc"
			// only when the company has equipment of that type and id.
			Assert.Contains("AddNotification bob@acme veh TRUCK-1 250m at 44.3894,-79.6903 -> suc", server.Server.Expect("AddNotification"));
		}

		[Fact]
		public void SetNotification_RejectsBadMetresAndUnknownPlaces()
		{
			using var phone = SignedIn();
			Choose(phone, "Trailers", "TRAILER-1", "Set Notification", "<Submit>");
			// The address is left empty, and the device's geocoder matches no place for an empty
			// address.
			phone.Send("type 2 100");
			phone.Do("tap Submit", "! Error: No Locations found");
			phone.Send("tap OK");
			phone.Send("type 1 barrie");
			// A decimal value for the metres is expected to be refused before any lookup.
			phone.Send("type 2 2.5");
			phone.Do("tap Submit", "! Error: Invalid metres");
			phone.Send("tap OK");
			phone.Send("type 1 atlantis");
			phone.Send("type 2 100");
			phone.Do("tap Submit", "! Error: No Locations found");
			// None of the three attempts may reach the service.
			Assert.DoesNotContain("AddNotification", server.Server.Recent);
		}

		[Fact]
		public void Refresh_ShowsTheServersChangedData()
		{
			using var phone = SignedIn();
			phone.Do("tap Vehicles", "62 | Union Station, Toronto (#FF5CF53D)");
			// Only the speed value changes. After Refresh, the row shows 3 and a different colour,
			// so the colour follows that value.
			WithChangedData("\"spd\": 62", "\"spd\": 3", () =>
			{
				phone.Do("menu", "- Refresh");
				Assert.Contains("3 | Union Station, Toronto (#FFFFDD33)", phone.Do("tap Refresh", "(#FFFFDD33)"));
			});
		}

		[Fact]
		public void Notifications_ListEveryPushMessageInOrder()
		{
			using var phone = SignedIn();
			// The push text is TITLE|MESSAGE|SUBTITLE. The Emulator sends it as a GCM receive
			// intent, and the app shows it as a notification line.
			phone.Do("push Depot|Truck 1 arrived|Barrie", "[notification]");
			phone.Do("push Depot|Truck 2 left|Hamilton", "[notification]");
			phone.Do("menu", "- Notifications");
			var screen = phone.Do("tap Notifications", "Truck 2 left");
			// Both messages must be listed, and the earlier push must come first.
			Assert.True(screen.IndexOf("Truck 1 arrived") < screen.IndexOf("Truck 2 left"));
		}

		[Fact]
		public void Logout_ShowsTheLoginPageAndForgetsTheSession()
		{
			var data = NewFolder();
			using (var phone = SignedIn(data))
			{
				phone.Do("menu", "- Logout");
				phone.Do("tap Logout", "== Login ==");
				phone.Quit();
			}
			// After Logout the saved properties no longer hold the session key, so the next launch
			// starts at Login.
			Assert.DoesNotContain("appKey", File.ReadAllText(Path.Combine(data, "properties.json")));
			using (var phone = Launch(data))
				phone.Expect("== Login ==");
		}

		[Fact]
		public void PushRegistration_SendsTheDevicesRegistrationIdAfterSignIn()
		{
			using var phone = SignedIn();
			// The registration id the Gcm stub hands out starts with APA91b. FleetService logs the
			// os and token as the call's detail.
			Assert.Matches(@"changePushToken bob@acme Android token=APA91b\w+ -> suc", server.Server.Expect("changePushToken"));
		}

		[Fact]
		public void PushToken_OnRestartOnlyAChangedTokenIsSent_AndOneTheServerDidNotGetIsNotKept()
		{
			var data = NewFolder();
			using (var phone = SignedIn(data))
				phone.Quit();
			// Mark is called again so the relaunch's calls are checked apart from the first
			// sign-in.
			var first = Regex.Match(server.Server.Expect("changePushToken"), @"token=(\S+)").Groups[1].Value;
			server.Server.Mark();
			using (var phone = Launch(data))
			{
				phone.Expect("pin: TRAILER-2");
				phone.Quit();
			}
			// The Gcm stub makes a new registration id on every launch. The restart must send
			// exactly one changePushToken, and it must carry a token other than the first.
			var sent = Regex.Matches(server.Server.Expect("changePushToken"), @"changePushToken bob@acme Android token=(\S+)");
			Assert.Single(sent);
			Assert.NotEqual(first, sent[0].Groups[1].Value);
			// Against an unreachable service the new token cannot be delivered. The saved
			// pushToken must stay the last one the server received.
			using (var phone = Launch(data, Unreachable()))
			{
				phone.Expect("! Error: Server cannot be reached");
				// Refresh's own failed call comes after the failed token call.
				phone.Do("menu", "- Refresh");
				phone.Do("tap Refresh", "! Error: Server cannot be reached");
				phone.Quit();
			}
			Assert.Contains($"\"pushToken\":\"{sent[0].Groups[1].Value}\"", File.ReadAllText(Path.Combine(data, "properties.json")));
		}

		[Fact]
		public void PushMessage_ShowsAnAndroidNotification()
		{
			using var phone = SignedIn();
			// The notification line holds the title, the message and, in brackets, the subtitle.
			Assert.Contains("[notification] Depot: Truck 1 arrived (Barrie)", phone.Do("push Depot|Truck 1 arrived|Barrie", "[notification]"));
		}
	}
}
