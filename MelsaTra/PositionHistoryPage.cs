/*
 * Shows the position history of one trailer or vehicle in a full-height WebView, loading a page
 * whose query carries the app key, the date range and the granularity.
 */
using System;
using Xamarin.Forms;

namespace MelsaTra
{
	public class PositionHistoryPage : ContentPage
	{
		public PositionHistoryPage (string trailerId, string vehicleId, DateTime startDate, DateTime endDate, double gran)
		{
			string navUrl = "";

			// A non-empty trailerId takes precedence; the vehicle id is used only when trailerId
			// is null or empty.
			if (string.IsNullOrEmpty (trailerId)) {
				navUrl = string.Format ("https://www.fleetportal.example/appPages/appPositionHistory.aspx?appKey={0}&fromDate={1}&toDate={2}&granularity={3}&vehicleId={4}", 
					AppVars.key, startDate, endDate, gran, vehicleId);
			} else {
				navUrl = string.Format ("https://www.fleetportal.example/appPages/appPositionHistory.aspx?appKey={0}&fromDate={1}&toDate={2}&granularity={3}&trailerId={4}", 
					AppVars.key, startDate, endDate, gran, trailerId);
			}

			// Only spaces are encoded, such as those in the formatted dates; other characters pass
			// through unchanged.
			navUrl = navUrl.Replace (" ", "%20");

			var webView = new WebView {
				Source = new UrlWebViewSource {
					Url = navUrl
				},
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			Content = new StackLayout {
				Children = {
					webView
				}
			};
		}


	}
}
