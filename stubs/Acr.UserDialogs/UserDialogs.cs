// Stand-in for the Acr.UserDialogs library, which NuGet does not serve here: the loading and error
// dialogs the app calls, shown as lines on the device screen (standard output).
using System;

namespace Acr.UserDialogs
{
	public class UserDialogs
	{
		static UserDialogs instance;
		bool loading;

		public static UserDialogs Instance => instance ?? throw new ArgumentException("UserDialogs.Init must be called by the platform first.");

		public static void Init(object activity) => instance = new UserDialogs();

		public void ShowLoading(string title)
		{
			loading = true;
			Console.WriteLine($"(loading: {title})");
		}

		public void HideLoading()
		{
			if (loading)
				Console.WriteLine("(loading closed)");
			loading = false;
		}

		public void ShowError(string message, int timeoutMillis) => Console.WriteLine($"(error: {message})");
	}
}
