using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.OS;

using Newtonsoft.Json;

namespace MivaTec
{
	/// <summary>
	/// Receives the push messages (data "type", "message", "id") and posts a notification unless
	/// the "params" setting has isNotif "false". Its tap opens the upcoming events (EVENT), the
	/// place (CONTENT_DETAILS) or the event (EVENT_DETAILS), else the app.
	/// </summary>
	[Service (Exported = false), IntentFilter (new [] { "com.google.android.c2dm.intent.RECEIVE" })]
	public class MyGcmListenerService : GcmListenerService
	{
		static int notificationId;

		public override void OnMessageReceived (string from, Bundle data)
		{
			string type = data.GetString ("type");
			string message = data.GetString ("message");
			string id = data.GetString ("id");

			// A validated creation or update changes the profile and adds a notification, so both
			// pages are fetched again when shown.
			if (type == AppParams.NotificationType.CREATION || type == AppParams.NotificationType.UPDATE) {
				AppParams.updateProfilePage = true;
				AppParams.updateNotificationPage = true;
			}

			if (IsNotifOn ()) {
				SendNotification (type, message, id);
			}
		}

		bool IsNotifOn ()
		{
			string paramJson = Utils.GetSetting ("params");
			if (!string.IsNullOrEmpty (paramJson)) {
				Dictionary<string, string> param = JsonConvert.DeserializeObject<Dictionary<string, string>> (paramJson);
				if (param.ContainsKey ("isNotif") && param ["isNotif"] == "false") {
					return false;
				}
			}
			return true;
		}

		void SendNotification (string type, string message, string id)
		{
			Intent intent;
			if (type == AppParams.NotificationType.EVENT) {
				// Read by MainActivity.OnCreate: it opens position 100, the upcoming events.
				AppParams.isFromNotif = true;
				AppParams.fragmentIndex = 100;
				intent = new Intent (this, typeof(MainActivity));
			} else if (type == AppParams.NotificationType.CONTENT_DETAILS) {
				intent = new Intent (this, typeof(ContentDetails));
				intent.PutExtra ("contenuId", id);
			} else if (type == AppParams.NotificationType.EVENT_DETAILS) {
				intent = new Intent (this, typeof(EventDetails));
				intent.PutExtra ("eventId", id);
			} else {
				intent = new Intent (this, typeof(MainActivity));
			}

			// One request code per notification, so each keeps its own extras.
			notificationId++;
			PendingIntent pendingIntent = PendingIntent.GetActivity (this, notificationId, intent, PendingIntentFlags.OneShot);

			Notification.Builder notificationBuilder = new Notification.Builder (this)
				.SetSmallIcon (Resource.Drawable.logo_cercle)
				.SetContentTitle ("MivaTec")
				.SetContentText (message)
				.SetAutoCancel (true)
				.SetContentIntent (pendingIntent);

			NotificationManager notificationManager = (NotificationManager)GetSystemService (Context.NotificationService);
			notificationManager.Notify (notificationId, notificationBuilder.Build ());
		}
	}
}
