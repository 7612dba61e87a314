/*
 * Defines a list row that shows four values from the row's bound item: id in bold, then time and
 * speed stacked under it on the left, and address in a second column on the right. The whole row's
 * background is bound to the item's BackgroundColor, so each row can take its own colour from its
 * data. The cell sets no data itself; every value reaches it through the binding context the
 * ListView assigns per item.
 */
using Xamarin.Forms;

namespace MelsaTra.Pages.MapPages
{
	public class CustomCell:ViewCell
	{
		public CustomCell ()
		{
                var idLabel = new Label
                {
                    Text = "",
                    Font = Font.SystemFontOfSize(NamedSize.Small),
                    FontAttributes = FontAttributes.Bold
                };

                var speedLabel = new Label
                {
                    Text = "",
                    Font = Font.SystemFontOfSize(NamedSize.Micro)
                };


                var realTimeLabel = new Label
                {
                    Text = "",
                    Font = Font.SystemFontOfSize(NamedSize.Micro)
                };



                var addressLabel = new Label
                {
                    Text = "",
                    Font = Font.SystemFontOfSize(NamedSize.Micro)
                };


                // These paths name properties of the row's bound item and must match them exactly,
                // lowercase included, as decoratedClass declares them; a path with no matching
                // property leaves the label at its empty starting text.
                idLabel.SetBinding(Label.TextProperty, new Binding("id"));
                // No StringFormat is given, so the time and the speed appear in their default text
                // form.
                realTimeLabel.SetBinding(Label.TextProperty, new Binding("evd"));
                addressLabel.SetBinding(Label.TextProperty, new Binding("add"));
                speedLabel.SetBinding(Label.TextProperty, new Binding("spd"));


            var variableLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,

                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = {
                            new StackLayout {
                                 Orientation = StackOrientation.Vertical,

                                Children = { idLabel,
                                             realTimeLabel,
                                             speedLabel
                                }
                            },
                            new StackLayout {
                                 Orientation = StackOrientation.Vertical,

                                Children = { addressLabel }
                            }
                        }
            };


            // The colour is bound on the outer layout, not on the cell, so it fills the row behind
            // both columns; for decoratedClass it is recomputed by that class's getter from ign,
            // spd and pto.
            variableLayout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

            // The ViewCell draws whatever View holds, so the layout must be fully built before
            // this assignment.
            View = variableLayout;
		}
	}
}
