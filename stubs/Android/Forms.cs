// Stand-in for the Xamarin.Forms Android platform and the maps library's Android part, which NuGet
// does not serve here: Forms.Init gives Forms this device's services, LoadApplication puts the app on
// the device screen, FormsMaps.Init geocodes addresses from the place list shipped beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static void Init(Context activity, Bundle bundle)
		{
			Device.PlatformServices = new PlatformServices();
			// The idiom is always Phone here. The Android platform picks Phone or Tablet from the
			// screen size.
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			DependencyService.Register<IDeserializer, PropertiesStore>();
		}
	}

	class SystemResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}

	/// <summary>Application.Properties, kept in a file in the device's data folder.</summary>
	class PropertiesStore : IDeserializer
	{
		static string FilePath => Path.Combine(Environment.GetEnvironmentVariable("MELSATRA_DEVICE_DATA")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".melsatra-device"), "properties.json");

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			var saved = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
			return Task.FromResult<IDictionary<string, object>>(saved.ToDictionary(p => p.Key, p => (object)p.Value));
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			// Only string values survive here, because any other value is saved as null.
			// Xamarin.Forms also keeps values of other simple types such as numbers and booleans.
			File.WriteAllText(FilePath, JsonSerializer.Serialize(properties.ToDictionary(p => p.Key, p => p.Value as string)));
			return Task.CompletedTask;
		}
	}

	class PlatformServices : IPlatformServices
	{
		public bool IsInvokeRequired => !Android.Emulator.OnUiThread;
		public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
		public string RuntimePlatform => Device.Android;

		public void BeginInvokeOnMainThread(Action action) => Android.Emulator.Post(action);

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				default: return 14;
			}
		}

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Task.Delay(interval).ContinueWith(_ => BeginInvokeOnMainThread(() => { if (callback()) StartTimer(interval, callback); }));
		}

		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

		/// <summary>
		/// These members throw or give defaults here, while the Android platform services implement
		/// them: ticker, hashing, streams, isolated storage, opening a URI and quitting.
		/// </summary>
		public Ticker CreateTicker() => throw new NotSupportedException();
		public string GetHash(string input) => throw new NotSupportedException();
		public string GetMD5Hash(string input) => throw new NotSupportedException();
		public Color GetNamedColor(string name) => Color.Default;
		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
		public void OpenUriAction(Uri uri) => throw new NotSupportedException();
		public void QuitApplication() => throw new NotSupportedException();
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsApplicationActivity : global::Android.App.Activity
	{
		protected void LoadApplication(Application application) => global::Android.Emulator.Load(application);
	}
}

namespace Xamarin
{
	public static class FormsMaps
	{
		public static void Init(Context activity, Bundle bundle)
		{
			var places = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "places.txt")).Select(line => line.Split(';'));
			// As on Android, a null address is refused; an empty one matches nothing.
			Geocoder.GetPositionsForAddressAsyncFunc = address => address == null ? throw new ArgumentNullException(nameof(address)) : Task.FromResult(places
				.Where(place => !string.IsNullOrEmpty(address) && place[0].IndexOf(address, StringComparison.OrdinalIgnoreCase) >= 0)
				.Select(place => new Position(double.Parse(place[1], System.Globalization.CultureInfo.InvariantCulture), double.Parse(place[2], System.Globalization.CultureInfo.InvariantCulture))));
		}
	}
}
