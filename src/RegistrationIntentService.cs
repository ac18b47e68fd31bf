using System;

using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using Android.Provider;

namespace MivaTec
{
	/// <summary>
	/// Started by LoadActivity when Play services are there: gets the push token, keeps it as the
	/// "deviceid" setting (sent with a new account) and registers it with the server.
	/// </summary>
	[Service (Exported = false)]
	public class RegistrationIntentService : IntentService
	{
		public RegistrationIntentService () : base ("RegistrationIntentService")
		{
		}

		protected override void OnHandleIntent (Intent intent)
		{
			try {
				InstanceID instanceID = InstanceID.GetInstance (this);
				string token = instanceID.GetToken ("SENDER_ID", GoogleCloudMessaging.InstanceIdScope, null);
				Utils.SaveSetting ("deviceid", token);

				string device = Settings.Secure.GetString (ContentResolver, Settings.Secure.AndroidId);
				UserControl.SaveRegistrationInfos (device, token);
			} catch (Exception) {
				// Nobody waits for this service: without a token the app works without push, and
				// the next launch tries again.
			}
		}
	}
}
