using Gcm.Client;

namespace MelsaTra.Droid
{
	/// <summary>
	/// Receives GCM's registration and push message intents and hands them to GcmService.
	/// </summary>
	public class GcmBroadcastReceiver : GcmBroadcastReceiverBase<GcmService>
	{
		// The sender id (project number) of the push account the messages come from.
		public static string[] SENDER_IDS = new string[] { "000000000000" };
	}
}
