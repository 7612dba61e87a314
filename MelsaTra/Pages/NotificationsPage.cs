/*
 * Builds a page titled Notifications that lists the shared AppVars.notifs collection, with each
 * row showing its message in bold above its date.
 */
using Xamarin.Forms;

namespace MelsaTra.Pages
{
	public class NotificationsPage : ContentPage
	{
		public NotificationsPage ()
		{
			Title = "Notifications";
			// Bound directly to AppVars.notifs; each item needs "message" and "dt" properties for
			// the labels.
			var listView = new ListView {
				ItemsSource = AppVars.notifs,
				ItemTemplate = new DataTemplate(() =>
					{
						var messageLbl = new Label {FontSize=20, FontAttributes = FontAttributes.Bold}; 
						messageLbl.SetBinding(Label.TextProperty, "message");
						var dateLbl = new Label(); 
						dateLbl.SetBinding(Label.TextProperty, "dt");
						
						// Zero spacing keeps each date directly under its message within one row.
						return new ViewCell {
							View = new StackLayout {
								VerticalOptions = LayoutOptions.StartAndExpand,
								Spacing = 0,
								Children = { messageLbl, dateLbl }
							}
						};
					})
			};
			// The list sits below a centred 50-point bold heading in one vertical stack.
			Content = new StackLayout {
				Children = {
					new Label{
						Text = "Notifications",
						Font = Font.BoldSystemFontOfSize(50),
						HorizontalOptions = LayoutOptions.Center
					},
					listView
				}
			};
		}
	}
}
