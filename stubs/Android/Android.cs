// Stand-in for the Android platform types that MainActivity.cs calls (Android.App, Android.Content,
// Android.OS, ...): an activity and a service are contexts, and a notification is shown as lines on
// the device screen (standard output).
using System;
using System.Collections.Generic;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public bool MainLauncher { get; set; }
		public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ServiceAttribute : Attribute { }

	public class Activity : Content.Context
	{
		internal void Create(OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

		protected virtual void OnCreate(OS.Bundle savedInstanceState) { }
	}

	public class Service : Content.Context { }

	[Flags]
	public enum NotificationDefaults { Sound = 1 }

	public class Notification
	{
		string title, text, summary;

		public class Style
		{
			internal string bigText, summary;
		}

		public class BigTextStyle : Style
		{
			public BigTextStyle BigText(string cs) { bigText = cs; return this; }
			public BigTextStyle SetSummaryText(string cs) { summary = cs; return this; }
		}

		public class Builder
		{
			readonly Notification notification = new Notification();
			Style style;

			public Builder(Content.Context context) { }

			/// <summary>
			/// These four setters ignore their argument in this stub. Android's
			/// Notification.Builder stores auto-cancel, the badge number, the default sound and the
			/// small icon on the notification.
			/// </summary>
			public Builder SetAutoCancel(bool autoCancel) => this;
			public Builder SetNumber(int number) => this;
			public Builder SetDefaults(NotificationDefaults defaults) => this;
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetContentTitle(string title) { notification.title = title; return this; }
			public Builder SetContentText(string text) { notification.text = text; return this; }
			public Builder SetStyle(Style style) { this.style = style; return this; }

			public Notification Build()
			{
				// Here the big text replaces the content text. Android keeps both and shows the
				// big text when the notification is expanded.
				notification.text = style?.bigText ?? notification.text;
				notification.summary = style?.summary;
				return notification;
			}
		}

		public override string ToString() => $"[notification] {title}: {text}" + (string.IsNullOrEmpty(summary) ? "" : $" ({summary})");
	}

	public class NotificationManager
	{
		/// <summary>
		/// The id is ignored here, so every call prints a new notification. Android replaces a
		/// shown notification that has the same id.
		/// </summary>
		public void Notify(int id, Notification notification) => Console.WriteLine(notification);
	}
}

namespace Android.Content
{
	public class Context
	{
		public const string NotificationService = "notification";

		public object GetSystemService(string name) => name == NotificationService ? new App.NotificationManager() : null;
	}

	public class Intent
	{
		public Intent(string action) { Action = action; }

		public string Action { get; }
		public OS.Bundle Extras { get; } = new OS.Bundle();
	}

	public abstract class BroadcastReceiver
	{
		public abstract void OnReceive(Context context, Intent intent);
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}

namespace Android.OS
{
	public class Bundle
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public ICollection<string> KeySet() => values.Keys;
		public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;
		public void PutString(string key, string value) => values[key] = value;
	}
}

namespace Android.Runtime { class NamespaceMarker { } }
namespace Android.Views { class NamespaceMarker { } }
namespace Android.Widget { class NamespaceMarker { } }
