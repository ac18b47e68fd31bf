/*
 * Handles both logging in and creating an account on one screen. OnCreate builds two progress
 * dialogs, and LoadComponents binds the fields and the two buttons. OnConnect and OnCreateAccount
 * validate the input and await a UserControl call. On success they store the returned user as JSON
 * under the "user" setting, and AfterConnect then closes the screen. A null user or an exception
 * shows a dialog instead.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace MivaTec
{
	/// <summary>
	/// AdjustResize lets the window shrink when the keyboard opens, so the lower fields stay
	/// reachable.
	/// </summary>
	[Activity (Label = "MivaTec", Theme = "@android:style/Theme.NoTitleBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode=Android.Views.SoftInput.AdjustResize)]			
	public class ConnectActivity : Activity
	{
		Button skipButton;
		Button connect;
		Button create;
		TextView login;
		TextView mdp;
		TextView newLogin;
		TextView newMdp;
		TextView newMdp2;
		TextView mail;

		TGProgressDialog progressDialogConnect;
		TGProgressDialog progressDialogCreate;

		bool isFacebookRegistration;
		/// <summary>
		/// context holds this activity and is passed to UserControl.ConnectUser.
		/// </summary>
		Context context;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			progressDialogConnect = TGProgressDialog.ctor(this,"Connexion...");
			progressDialogCreate = TGProgressDialog.ctor(this,"Création...");
			context=this;

			SetContentView (Resource.Layout.Account);

			LoadComponents ();
		}

		void LoadComponents(){
			login = FindViewById<TextView>(Resource.Id.login);
			mdp = FindViewById<TextView> (Resource.Id.mdp);
			newLogin = FindViewById<TextView>(Resource.Id.newLogin);
			newMdp = FindViewById<TextView> (Resource.Id.newPassword);
			newMdp2 = FindViewById<TextView> (Resource.Id.newPassword2);
			mail = FindViewById<TextView> (Resource.Id.mail);
			skipButton = FindViewById<Button>(Resource.Id.skipButton);
			connect = FindViewById<Button>(Resource.Id.connect);
			create = FindViewById<Button>(Resource.Id.goCreate);

			// The skip button is hidden, so the screen is left by connecting, creating an account
			// or going back.
			skipButton.Visibility = ViewStates.Gone; 

			connect.Click += OnConnect;
			create.Click += OnCreateAccount;
		}

		async void OnConnect(object sender, EventArgs e){
			// Both fields must be non-empty before any network call; otherwise a message asks for
			// both.
			if (login.Text != string.Empty && mdp.Text != string.Empty) {
				try
				{
					progressDialogConnect.Show();

					var user = await UserControl.ConnectUser(context, login.Text, mdp.Text);

					// A null user is reported as a wrong login or password; thrown exceptions go
					// to the catch block instead.
					if (user != null) {

						string userStr = JsonConvert.SerializeObject (user);

						// AddMark reads this setting to decide whether a mark may be sent.
						Utils.SaveSetting ("user", userStr);

						progressDialogConnect.Dismiss();

						AfterConnect ();
					} else {

						progressDialogConnect.Dismiss();
						var dlg = new AlertDialog.Builder(this);
						dlg.SetMessage("Le login et/ou le mot de passe sont incorrects");
						dlg.Show();

					}
					
				}catch(Exception ex){

					string message = Utils.HandleExceptionMessage (ex);

					progressDialogConnect.Dismiss();
					var dlg = new AlertDialog.Builder(this);
					dlg.SetMessage(message);
					dlg.Show();

				}

			} else {
				var dlg = new AlertDialog.Builder(this);
				dlg.SetMessage("Les 2 champs sont obligatoires");
				dlg.Show();
			}
		}

		async void OnCreateAccount(object sender, EventArgs e){

			// Checks run in order: all four fields filled, then email format, then the password
			// rule, then matching passwords. The account request is sent only when all of them
			// pass.
			if (newLogin.Text != string.Empty && mail.Text != string.Empty && newMdp.Text != string.Empty && newMdp2.Text != string.Empty) {

				if (Utils.IsValidEmail (mail.Text)) {

					if (Utils.IsPwdValid (newMdp.Text)) {

						if (newMdp.Text == newMdp2.Text) {
							try
							{
								progressDialogCreate.Show();

								// The "deviceid" setting is sent as the token with the new
								// account.
								string token = Utils.GetSetting("deviceid");

								var user = await UserControl.CreateUser(newLogin.Text, mail.Text, newMdp.Text, isFacebookRegistration, token);

								if (user != null) {
									string userStr = JsonConvert.SerializeObject (user);

									Utils.SaveSetting ("user", userStr);

									progressDialogCreate.Dismiss();

									AfterConnect ();
								} else {

									progressDialogCreate.Dismiss();
									var dlg = new AlertDialog.Builder(this);
									// A null user is reported as a login or email already in use,
									// and all four fields are cleared for a fresh attempt.
									dlg.SetMessage("Le login et/ou l'adresse mail sont déjà utilisés pour un compte existant");
									dlg.Show();
									newLogin.Text = string.Empty;
									mail.Text = string.Empty;
									newMdp.Text = string.Empty;
									newMdp2.Text = string.Empty;
								}
								
							}catch(Exception ex){
								string message = Utils.HandleExceptionMessage (ex);

								progressDialogCreate.Dismiss();
								var dlg = new AlertDialog.Builder(this);
								dlg.SetMessage(message);
								dlg.Show();
							}

						} else {
							var dlg = new AlertDialog.Builder(this);
							dlg.SetMessage("Les 2 mots de passe ne correspondent pas");
							dlg.Show();
							// On a mismatch only the two password fields are cleared; login and
							// email are kept.
							newMdp.Text = string.Empty;
							newMdp2.Text = string.Empty;
						}
				} else {
						var dlg = new AlertDialog.Builder(this);
						dlg.SetMessage("Le mot de passe soit comprendre au mons 8 cacractères");
						dlg.Show();
						newMdp.Text = string.Empty;
						newMdp2.Text = string.Empty;
					}
				} else {
						var dlg = new AlertDialog.Builder(this);
						dlg.SetMessage("Ce n'est pas une adresse email valide");
						dlg.Show();
						// An invalid email clears only the email field.
						mail.Text = string.Empty;
				}
			} else {
				var dlg = new AlertDialog.Builder(this);
				dlg.SetMessage("Tous les champs sont obligatoires");
				dlg.Show();
			}

		}

		/// <summary>
		/// Called after the user setting is saved; OnBackPressed finishes this activity and returns
		/// to whichever screen started it.
		/// </summary>
		void AfterConnect(){
			Toast.MakeText (this, "Tu es connecté", ToastLength.Long).Show ();
			OnBackPressed ();
		}


	}
}
