/*
 * Starts the Android app: Xamarin.Forms, the maps and the dialog libraries are initialized, the
 * shared App is loaded, and GCM support is checked before registering with the sender IDs.
 * GcmService then receives the registration result and stores it in AppVars.pushDeviceId, sending
 * it through App.saveToken only while a user is logged in. Each pushed message is appended to
 * AppVars.notifs and shown as a system notification.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Maps;

using Gcm.Client;


namespace MelsaTra.Droid
{
    /// <summary>
    /// Rotation and screen-size changes are handled by the running activity instead of recreating
    /// it, so OnCreate and the GCM registration do not run again on every turn of the device.
    /// </summary>
    [Activity(Label = "Zaldavex Fleet Tracking", Icon = "@drawable/icon"
    , MainLauncher = true
    , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			// Forms must be initialized before the maps library and before LoadApplication builds
			// any pages.
			global::Xamarin.Forms.Forms.Init (this, bundle);

            Xamarin.FormsMaps.Init(this, bundle);

            Acr.UserDialogs.UserDialogs.Init(this);

            LoadApplication (new App ());

            // Check to ensure everything's setup right
            GcmClient.CheckDevice(this);
            GcmClient.CheckManifest(this);

            // Register for push notifications
            System.Diagnostics.Debug.WriteLine("Registering...");
            GcmClient.Register(this, GcmBroadcastReceiver.SENDER_IDS);
        }
	}

    [Service] // Must use the service tag
    public class GcmService : GcmServiceBase
    {
        public GcmService() : base(GcmBroadcastReceiver.SENDER_IDS) { }
        /// <summary>
        /// Incremented after each notification so every message gets its own ID instead of
        /// replacing the last one; it is per service instance and starts again at 0 if the service
        /// is recreated.
        /// </summary>
        int notifId = 0;
        protected override void OnRegistered(Context context, string registrationId)
        {
            // The ID is kept even when nobody is logged in; in that case it is not sent from here.
            AppVars.pushDeviceId = registrationId;

            if (AppVars.isLoggedIn)
            {
                App.saveToken(AppVars.pushDeviceId);
            }
        }

        protected override void OnUnRegistered(Context context, string registrationId)
        {
        }


        protected override void OnMessage(Context context, Intent intent)
        {
            if (intent != null)
            {
                if (intent.Extras != null)
                {
                    string title = "";
                    string message = "";
                    string subTitle = "";


                    // Only the message, title and subtitle keys are read, and a missing key leaves
                    // an empty string. For example, extras {title: "A", message: "B"} give a
                    // notification titled "A" with text "B" and an empty summary.
                    foreach (var key in intent.Extras.KeySet())
                    {
                        if (key == "message")
                        {
                            message = intent.Extras.Get(key).ToString();
                        }
                        else if (key == "title")
                        {
                            title = intent.Extras.Get(key).ToString();
                        }
                        else if (key == "subtitle")
                        {
                            subTitle = intent.Extras.Get(key).ToString();
                        }
                    }

                    // The subtitle is shown in the notification but not kept in this list.
                    AppVars.notifs.Add(new notificationsClass { dt = DateTime.Now, message = message, title = title });

                    var notificationBuilder = new Android.App.Notification.Builder(this)
                        .SetAutoCancel(true)
                        .SetContentTitle(title)
                        .SetNumber(1)
                        .SetDefaults(Android.App.NotificationDefaults.Sound)
                        .SetSmallIcon(Resource.Drawable.ic_stat_1425279817_581085)
                        .SetContentText(message);

                    // When the notification is expanded, the big-text style shows the whole
                    // message, with the subtitle as its summary line.
                    var bigTextStyle = new Notification.BigTextStyle();

                    bigTextStyle.BigText(message);
                    bigTextStyle.SetSummaryText(subTitle);
                    notificationBuilder.SetStyle(bigTextStyle);

                    NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                    notificationManager.Notify(notifId, notificationBuilder.Build());
                    notifId++;
                }
            }
        }

        protected override bool OnRecoverableError(Context context, string errorId)
        {
            return base.OnRecoverableError(context, errorId);
        }

        protected override void OnError(Context context, string errorId)
        {
        }
    }
}
