// Stand-in for an Android phone: one UI thread like the main looper, the launcher activity started
// as Android starts it, the page on top shown as text on standard output, and typed commands as
// touches (show, type N TEXT, tap TEXT, menu, back, push TITLE|MESSAGE|SUBTITLE, quit).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace Android
{
	public static class Emulator
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static readonly List<(string[] options, Action<string> answer)> dialogs = new List<(string[], Action<string>)>();
		static Thread uiThread;
		static Assembly apk;
		static Activity activity;
		static Application app;
		static Page shownRoot, shownLeaf;
		static string screen;

		public static bool OnUiThread => Thread.CurrentThread == uiThread;

		/// <summary>Starts the launcher activity of the app and runs the typed commands until quit.</summary>
		public static void Run(Assembly package, TextReader commands)
		{
			apk = package;
			uiThread = new Thread(Loop) { IsBackground = true };
			uiThread.Start();
			Post(Launch);
			var quit = new ManualResetEventSlim();
			string line;
			while ((line = commands.ReadLine()) != null && line.Trim() != "quit")
			{
				var command = line.Trim();
				Post(() => Execute(command));
			}
			Post(() => { shownRoot?.SendDisappearing(); Application.Current?.SendSleep(); quit.Set(); });
			quit.Wait();
		}

		public static void Post(Action action) => queue.Add(action);

		internal static void Load(Application application)
		{
			app = application;
			MessagingCenter.Subscribe<Page, AlertArguments>(app, Page.AlertSignalName, (page, a) =>
				Open($"! {a.Title}: {a.Message}", new[] { a.Accept, a.Cancel }, answer => a.SetResult(answer == a.Accept)));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(app, Page.ActionSheetSignalName, (page, a) =>
				Open($"? {a.Title}", a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).ToArray(), a.SetResult));
			Refresh();
			app.SendStart();
		}

		internal static void Broadcast(Intent intent)
		{
			// Every receiver type in the app gets every intent here. Android delivers a broadcast
			// only to receivers whose intent filter matches the action.
			foreach (var type in apk.GetTypes().Where(t => !t.IsAbstract && typeof(BroadcastReceiver).IsAssignableFrom(t)))
				((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(activity, intent);
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new UiContext());
			foreach (var action in queue.GetConsumingEnumerable())
			{
				try
				{
					action();
					Refresh();
				}
				catch (Exception e)
				{
					// An exception on the UI thread is printed and the loop goes on with the next
					// action. On Android an uncaught exception on the main thread ends the app.
					Console.WriteLine($"(app error: {e})");
				}
			}
		}

		static void Launch()
		{
			var launcher = apk.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			activity = (Activity)Activator.CreateInstance(launcher);
			activity.Create(null);
		}

		static void Open(string text, string[] options, Action<string> answer)
		{
			options = options.Where(o => o != null).ToArray();
			Console.WriteLine(text + " " + string.Concat(options.Select(o => $"<{o}> ")));
			dialogs.Add((options, answer));
		}

		/// <summary>Shows the page on top: appearing goes to a newly shown modal or main page, and the screen is redrawn when it changes.</summary>
		static void Refresh()
		{
			if (app?.MainPage == null)
				return;
			Page root;
			while ((root = app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage) != shownRoot)
			{
				shownRoot?.SendDisappearing();
				shownRoot = root;
				root.IsPlatformEnabled = true;
				root.SendAppearing();
			}
			shownLeaf = Leaf(root);
			for (Element e = shownLeaf; e is Page page; e = e.Parent)
				page.IsPlatformEnabled = true;
			var now = Render();
			if (now != screen)
				Console.Write(screen = now);
		}

		static Page Leaf(Page page)
		{
			switch (page)
			{
				case FlyoutPage flyout: return flyout.IsPresented ? flyout.Flyout : Leaf(flyout.Detail);
				case NavigationPage navigation: return Leaf(navigation.CurrentPage);
				case TabbedPage tabs: return Leaf(tabs.CurrentPage);
				default: return page;
			}
		}

		/// <summary>The views of a page in screen order; list rows come as their cells.</summary>
		static IEnumerable<Element> Views(Element element)
		{
			yield return element;
			var children = element is ContentPage page ? new Element[] { page.Content }
				: element is ListView list ? list.TemplatedItems.Cast<Element>()
				: element is Layout ? element.LogicalChildren : Enumerable.Empty<Element>();
			foreach (var child in children.Where(c => c != null))
				foreach (var view in Views(child))
					yield return view;
		}

		static List<Element> Inputs() => Views(shownLeaf).Where(v => v is Entry || v is DatePicker || v is Slider).ToList();

		static string Render()
		{
			var text = new StringBuilder($"== {shownLeaf.Title} ==\n");
			if (shownLeaf.Parent is TabbedPage tabs)
				text.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(t => t == tabs.CurrentPage ? $"*{t.Title}*" : t.Title)));
			var inputs = Inputs();
			foreach (var view in Views(shownLeaf))
			{
				var n = inputs.IndexOf(view) + 1;
				switch (view)
				{
					case Cell cell:
						var color = ((cell as ViewCell)?.View is View row ? Views(row) : Enumerable.Empty<Element>()).OfType<VisualElement>().Select(v => v.BackgroundColor).FirstOrDefault(c => c != Color.Default);
						text.AppendLine("- " + string.Join(" | ", Texts(cell)) + (color == default ? "" : $" ({color.ToHex()})"));
						break;
					case Label label:
						text.AppendLine(label.Text);
						break;
					case Entry entry:
						text.AppendLine($"[{n}] {entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}");
						break;
					case DatePicker date:
						text.AppendLine($"[{n}] {date.Date.ToString(date.Format)}");
						break;
					case Slider slider:
						text.AppendLine($"[{n}] {slider.Value} ({slider.Minimum}-{slider.Maximum})");
						break;
					case Button button:
						text.AppendLine($"<{button.Text}>");
						break;
					case Image image:
						var stream = (image.Source as StreamImageSource)?.Stream(CancellationToken.None).Result;
						text.AppendLine(stream == null ? "image: missing" : $"image: {stream.Length} bytes");
						break;
					case Map map:
						foreach (var pin in map.Pins)
							text.AppendLine($"pin: {pin.Label} ({pin.Position.Latitude}, {pin.Position.Longitude}) {pin.Address}");
						text.AppendLine($"centre: {map.VisibleRegion.Center.Latitude}, {map.VisibleRegion.Center.Longitude}");
						break;
					case WebView web:
						text.AppendLine($"web: {(web.Source as UrlWebViewSource)?.Url}");
						break;
				}
			}
			return text.ToString();
		}

		static IEnumerable<string> Texts(Cell cell) => cell is TextCell textCell ? new[] { textCell.Text } : Views(((ViewCell)cell).View).OfType<Label>().Select(l => l.Text);

		static void Execute(string command)
		{
			var words = command.Split(new[] { ' ' }, 2);
			var argument = words.Length > 1 ? words[1] : "";
			switch (words[0])
			{
				case "show":
					Console.Write(screen = Render());
					break;
				case "type":
					var parts = argument.Split(new[] { ' ' }, 2);
					var input = Inputs().ElementAtOrDefault(int.Parse(parts[0]) - 1);
					var value = parts.Length > 1 ? parts[1] : "";
					if (input is Entry entry) entry.Text = value;
					else if (input is DatePicker date) date.Date = DateTime.Parse(value);
					else if (input is Slider slider) slider.Value = double.Parse(value);
					break;
				case "tap":
					Tap(argument);
					break;
				case "menu":
					((FlyoutPage)app.MainPage).IsPresented = true;
					break;
				case "back":
					if (!shownRoot.SendBackButtonPressed() && app.NavigationProxy.ModalStack.Count > 0)
						app.NavigationProxy.PopModalAsync();
					break;
				case "push":
					var fields = argument.Split('|');
					var intent = new Intent(Gcm.Client.GcmClient.MessageAction);
					intent.Extras.PutString("title", fields[0]);
					intent.Extras.PutString("message", fields.ElementAtOrDefault(1) ?? "");
					intent.Extras.PutString("subtitle", fields.ElementAtOrDefault(2) ?? "");
					Broadcast(intent);
					break;
				default:
					Console.WriteLine($"(unknown command: {command})");
					break;
			}
		}

		static void Tap(string text)
		{
			var dialog = dialogs.LastOrDefault(d => d.options.Contains(text));
			if (dialog.answer != null)
			{
				dialogs.Remove(dialog);
				dialog.answer(text);
				return;
			}
			var views = Views(shownLeaf).ToList();
			var button = views.OfType<Button>().FirstOrDefault(b => b.Text == text);
			var cell = views.OfType<Cell>().FirstOrDefault(c => Texts(c).Contains(text));
			var tab = (shownLeaf.Parent as TabbedPage)?.Children.FirstOrDefault(t => t.Title == text);
			if (button != null)
				button.SendClicked();
			else if (cell != null)
				((ListView)cell.Parent).NotifyRowTapped(((ListView)cell.Parent).TemplatedItems.IndexOf(cell), cell);
			else if (tab != null)
				((TabbedPage)tab.Parent).CurrentPage = tab;
			else
				Console.WriteLine($"(nothing to tap: {text})");
		}

		class UiContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => Emulator.Post(() => d(state));
		}
	}
}
