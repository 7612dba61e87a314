#pragma warning disable 1591
namespace MelsaTra.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			// aapt resource value: 0x7f020000
			public const int ic_stat_1425279817_581085 = 2130837504;
		}
	}
}
#pragma warning restore 1591
