// Stand-in for the Xamarin.Forms.Maps library, which NuGet does not serve here: the members the app
// calls. The platform's FormsMaps.Init sets the geocoding function, as the real platform code does.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
	public struct Position
	{
		public Position(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }
	}

	public struct Distance
	{
		public double Meters { get; private set; }

		public static Distance FromMiles(double miles) => new Distance { Meters = miles * 1609.344 };
	}

	public class MapSpan
	{
		public Position Center { get; private set; }
		public Distance Radius { get; private set; }

		public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan { Center = center, Radius = radius };
	}

	public enum PinType { SavedPin = 2 }

	public class Pin
	{
		public PinType Type { get; set; }
		public Position Position { get; set; }
		public string Label { get; set; }
		public string Address { get; set; }
	}

	public class Map : View
	{
		public Map(MapSpan region)
		{
			MoveToRegion(region);
		}

		public IList<Pin> Pins { get; } = new List<Pin>();

		public MapSpan VisibleRegion { get; private set; }

		/// <summary>
		/// Here the visible region takes the span at once. In Xamarin.Forms.Maps the platform
		/// renderer sets VisibleRegion after the native map has moved.
		/// </summary>
		public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;
	}

	public class Geocoder
	{
		public static Func<string, Task<IEnumerable<Position>>> GetPositionsForAddressAsyncFunc { get; set; }

		public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
		{
			if (GetPositionsForAddressAsyncFunc == null)
				throw new InvalidOperationException("You must call Xamarin.FormsMaps.Init() prior to using the Geocoder.");
			return GetPositionsForAddressAsyncFunc(address);
		}
	}
}
