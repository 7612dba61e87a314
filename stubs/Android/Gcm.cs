// Stand-in for the Gcm.Client library and Google's push service: registration answers with a new
// registration id, and messages typed on the device (push command) arrive as GCM would deliver them,
// through the app's broadcast receiver to its GcmServiceBase.
using System;
using Android.App;
using Android.Content;

namespace Gcm.Client
{
	public static class GcmClient
	{
		internal const string RegistrationAction = "com.google.android.c2dm.intent.REGISTRATION";
		internal const string MessageAction = "com.google.android.c2dm.intent.RECEIVE";

		public static void CheckDevice(Context context) { }

		public static void CheckManifest(Context context) { }

		public static void Register(Context context, params string[] senderIds)
		{
			var intent = new Intent(RegistrationAction);
			intent.Extras.PutString("registration_id", "APA91b" + Guid.NewGuid().ToString("N"));
			Android.Emulator.Post(() => Android.Emulator.Broadcast(intent));
		}
	}

	public abstract class GcmServiceBase : Service
	{
		protected GcmServiceBase(params string[] senderIds) { }

		internal void Handle(Context context, Intent intent)
		{
			if (intent.Action == GcmClient.RegistrationAction)
				OnRegistered(context, intent.Extras.Get("registration_id") as string);
			else
				OnMessage(context, intent);
		}

		protected abstract void OnRegistered(Context context, string registrationId);
		protected abstract void OnUnRegistered(Context context, string registrationId);
		protected abstract void OnMessage(Context context, Intent intent);
		protected abstract void OnError(Context context, string errorId);

		protected virtual bool OnRecoverableError(Context context, string errorId) => true;
	}

	public abstract class GcmBroadcastReceiverBase<TService> : BroadcastReceiver where TService : GcmServiceBase, new()
	{
		static TService service;

		public override void OnReceive(Context context, Intent intent) => (service ??= new TService()).Handle(context, intent);
	}
}
