/*
 * Runs the sign-in screen, where a user logs in or creates an account with a password or through
 * Facebook, or skips ahead to the main screen. A Facebook login or the cached Facebook token leads
 * to a Graph request for name and email, and fbMode, set just before, decides whether that result
 * fills and submits the creation form or looks up an existing account. Every successful path
 * stores the returned user as JSON under the "user" setting and then calls AfterConnect.
 * AfterConnect opens the main screen when this is the first screen, or goes back otherwise.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using Xamarin.Facebook;
using System.Collections.Generic;
using Xamarin.Facebook.Login;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Newtonsoft.Json;
using Org.Json;
using System;
using Android.Net;
using System.Net.Http;
using System.Text;
using Android.Runtime;

namespace MivaTec {
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateHidden, Theme = "@android:style/Theme.NoTitleBar")]
	public class FirstActivity : Activity {
		Button skipButton;
		Button connect;
		Button create;
		EditText login;
		EditText mdp;
		EditText newLogin;
		EditText newMdp;
		EditText newMdp2;
		EditText mail;
		TextView forgotPassword;
		Button activeCreation;
		Button activeConnection;
		LinearLayout creationForm;
		LinearLayout connectionForm;
		/// <summary>
		/// One dialog is shown while an account is being created and the other while signing in;
		/// every outcome of the request dismisses it.
		/// </summary>
		TGProgressDialog progressDialogCreate;
		TGProgressDialog progressDialogConnect;
		/// <summary>
		/// Created only in InitFB, which runs only when no Facebook token is cached.
		/// </summary>
		ICallbackManager callbackManager;
		Button loginButton;
		Button creationButton;
		AccessToken accessToken;
		/// <summary>
		/// Set by OnFbLogin or OnFbCreation before each Facebook step; HandleFBResult reads it once
		/// the profile arrives.
		/// </summary>
		FbModes fbMode;
		/// <summary>
		/// Passed to CreateUser; every failed creation resets it to false, so a later manual
		/// creation is not sent as a Facebook one.
		/// </summary>
		bool isFacebookRegistration;
		enum FbModes { registration = 1, connection = 2 };
		/// <summary>
		/// True when the intent carries no "notStart" extra; AfterConnect uses it to choose between
		/// starting MainActivity and going back.
		/// </summary>
		bool isFirstActivity;
		Context ctx;

		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);
			var notStart = Intent.GetStringExtra("notStart");
			ctx = this;
			if (String.IsNullOrEmpty(notStart)) {
				isFirstActivity = true;
			}

			progressDialogCreate = TGProgressDialog.ctor(this, "Création...");
			progressDialogConnect = TGProgressDialog.ctor(this, "Connexion...");
			// The SDK is initialised before AccessToken.CurrentAccessToken is read below.
			FacebookSdk.SdkInitialize(ApplicationContext);
			this.SetContentView(Resource.Layout.first_layout);
			LoadComponents();
			// With a cached token the buttons skip the Facebook login dialog and query the profile
			// directly with that token.
			accessToken = AccessToken.CurrentAccessToken;
			if (accessToken == null) {
				InitFB();
			} else {
				loginButton.Click += (sender, e) => {
					OnFbLogin();
					GetFBUserInfos(accessToken);
				};
				creationButton.Click += (sender, e) => {
					OnFbCreation();
					GetFBUserInfos(accessToken);
				};
			}
		}


		/// <summary>
		/// Must run after SetContentView, because FindViewById searches the inflated layout;
		/// OnCreate attaches the Facebook handlers to loginButton and creationButton only after
		/// this call.
		/// </summary>
		private void LoadComponents() {
			loginButton = FindViewById<Button>(Resource.Id.login_button);
			creationButton = FindViewById<Button>(Resource.Id.create_facebook_button);
			login = FindViewById<EditText>(Resource.Id.login);
			mdp = FindViewById<EditText>(Resource.Id.mdp);

			newLogin = FindViewById<EditText>(Resource.Id.newLogin);
			newMdp = FindViewById<EditText>(Resource.Id.newMdp);
			newMdp2 = FindViewById<EditText>(Resource.Id.newMdp2);
			mail = FindViewById<EditText>(Resource.Id.newMail);
			forgotPassword = FindViewById<TextView>(Resource.Id.forgotpassword);
			forgotPassword.Click += OnForgotPwdClick;

			skipButton = FindViewById<Button>(Resource.Id.skip);
			connect = FindViewById<Button>(Resource.Id.connect);
			create = FindViewById<Button>(Resource.Id.create);

			skipButton.Click += Onskip;
			connect.Click += OnConnect;
			create.Click += OnCreateAccount;

			activeCreation = FindViewById<Button>(Resource.Id.activeCreation);
			activeCreation.Click += OnActiveCreation;
			activeConnection = FindViewById<Button>(Resource.Id.activeConnection);
			activeConnection.Click += OnActiveConnection;

			connectionForm = FindViewById<LinearLayout>(Resource.Id.connectionFormLL);
			creationForm = FindViewById<LinearLayout>(Resource.Id.creationFormLL);

		}

		void OnFbLogin() {
			fbMode = FbModes.connection;
		}

		void OnFbCreation() {
			fbMode = FbModes.registration;
		}

		/// <summary>
		/// Shows the login form and the button that switches to account creation, and hides the
		/// other pair; OnActiveCreation does the reverse.
		/// </summary>
		void OnActiveConnection(object sender, EventArgs e) {
			connectionForm.Visibility = ViewStates.Visible;
			activeConnection.Visibility = ViewStates.Gone;
			creationForm.Visibility = ViewStates.Gone;
			activeCreation.Visibility = ViewStates.Visible;
		}

		void OnActiveCreation(object sender, EventArgs e) {
			connectionForm.Visibility = ViewStates.Gone;
			activeConnection.Visibility = ViewStates.Visible;
			creationForm.Visibility = ViewStates.Visible;
			activeCreation.Visibility = ViewStates.Gone;
		}



		/// <summary>
		/// The buttons are disabled while the Facebook dialog is open, so a second tap cannot start
		/// another login; cancel and error enable both again.
		/// </summary>
		void InitFB() {
			callbackManager = CallbackManagerFactory.Create();
			loginButton.Click += (sender, e) => {
				loginButton.Enabled = false;
				OnFbLogin();
				// The email permission is requested so that the Graph request can return the email
				// field.
				LoginManager.Instance.LogInWithReadPermissions(this, new List<string>() { "public_profile", "email" });
			};
			creationButton.Click += (sender, e) => {
				OnFbCreation();
				creationButton.Enabled = false;
				LoginManager.Instance.LogInWithReadPermissions(this, new List<string>() { "public_profile", "email" });
			};

			var received = new FacebookCallback<LoginResult>() {
				HandleSuccess = LoginResult => {
					// Takes the token from the SDK rather than from the result, and stores it in
					// the field for later use.
					accessToken = AccessToken.CurrentAccessToken;
					GetFBUserInfos(accessToken);
				},
				HandleCancel = () => {
					loginButton.Enabled = true;
					creationButton.Enabled = true;
				},
				HandleError = loginError => {
					new AlertDialog.Builder(this)
						.SetMessage("Une erreur est survenue.")
						.Show();
					loginButton.Enabled = true;
					creationButton.Enabled = true;

				}
			};
			LoginManager.Instance.RegisterCallback(callbackManager, received);
		}



		/// <summary>
		/// For registration the Facebook name and email fill the creation form and OnCreateAccount
		/// submits it as a Facebook account; for connection only the email is used to look up the
		/// account.
		/// </summary>
		void HandleFBResult(string email, string name) {
			if (fbMode == FbModes.registration) {
				newLogin.Text = name;
				mail.Text = email;
				// The same fixed value in both password fields lets the equality check in
				// OnCreateAccount pass.
				newMdp.Text = "facebook";
				newMdp2.Text = "facebook";
				this.isFacebookRegistration = true;
				OnCreateAccount(null, null);
			} else if (fbMode == FbModes.connection) {
				OnFacebookConnect(email);
			}
		}

		/// <summary>
		/// Asks only for the name and email fields; the request runs asynchronously and its
		/// callback passes them to HandleFBResult.
		/// </summary>
		void GetFBUserInfos(AccessToken accessToken) {
			var received = new CustomGraphCallBack<JSONObject>() {
				HandleCompleted = Res => {
					var name = Res.GetString("name");
					var email = Res.GetString("email");
					HandleFBResult(email, name);
				},
			};

			var request = GraphRequest.NewMeRequest(accessToken, received);
			var p = new Android.OS.Bundle();
			p.PutString("fields", "name,email");
			request.Parameters = p;
			request.ExecuteAsync();
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) {
			base.OnActivityResult(requestCode, resultCode, data);
			// Forwards the result of the Facebook login activity so that LoginManager can call the
			// callback registered in InitFB.
			callbackManager.OnActivityResult(requestCode, (int)resultCode, data);
		}

		/// <summary>
		/// Opens the main screen without signing in and closes this one, so Back does not return
		/// here.
		/// </summary>
		private void Onskip(object sender, EventArgs e) {
			StartActivity(typeof(MainActivity));
			Finish();
		}


		/// <summary>
		/// A null user means no account exists for this Facebook email; that case and an exception
		/// both enable loginButton again.
		/// </summary>
		private async void OnFacebookConnect(string mail) {
			try {
				progressDialogConnect.Show();
				var user = await UserControl.GetFacebookUser(this, mail);
				if (user != null) {
					var userString = JsonConvert.SerializeObject(user);
					Utils.SaveSetting("user", userString);
					progressDialogConnect.Dismiss();
					HideKeyboard();
					AfterConnect();
				} else {
					progressDialogConnect.Dismiss();
					new AlertDialog.Builder(this)
						.SetMessage("Tu n'es pas encore inscrit(e)")
						.Show();
					loginButton.Enabled = true;
				}
			} catch (Exception ex) {
				var msg = Utils.HandleExceptionMessage(ex);
				progressDialogConnect.Dismiss();
				new AlertDialog.Builder(this)
					.SetMessage(msg)
					.Show();
				loginButton.Enabled = true;
			}
		}

		private async void OnConnect(object sender, EventArgs e) {
			// Disabled during the request; each path that does not sign in enables it again.
			connect.Enabled = false;
			// Only empty fields are rejected here; the server decides whether the credentials are
			// valid, and a null user means they are not.
			if (login.Text != string.Empty && mdp.Text != string.Empty) {
				try {
					progressDialogConnect.Show();
					var user = await UserControl.ConnectUser(ctx, login.Text, mdp.Text);
					if (user != null) {
						var userString = JsonConvert.SerializeObject(user);
						// Stored as JSON under "user"; the creation and Facebook paths use the
						// same key.
						Utils.SaveSetting("user", userString);
						progressDialogConnect.Dismiss();
						HideKeyboard();
						AfterConnect();
					}
					else {
						progressDialogConnect.Dismiss();
						new AlertDialog.Builder(this)
							.SetMessage("Le login et/ou le mot de passe sont incorrects")
							.Show();
						connect.Enabled = true;
					}
				}
				catch (Exception ex) {
					var msg = Utils.HandleExceptionMessage(ex);
					progressDialogConnect.Dismiss();
					new AlertDialog.Builder(this)
						.SetMessage(msg)
						.Show();
					connect.Enabled = true;
				}

			}
			else {
				new AlertDialog.Builder(this)
						.SetMessage("Les 2 champs sont obligatoires")
						.Show();
				connect.Enabled = true;
			}
		}

		/// <summary>
		/// Checks run in this order: all four fields filled, valid email, valid password, then
		/// matching passwords. Each failure shows its message, clears only the offending fields,
		/// enables create and loginButton again and resets isFacebookRegistration.
		/// </summary>
		private async void OnCreateAccount(object sender, EventArgs e) {
			create.Enabled = false;
			if (newLogin.Text != string.Empty && mail.Text != string.Empty && newMdp.Text != string.Empty && newMdp2.Text != string.Empty) {
				if (Utils.IsValidEmail(mail.Text)) {
					if (Utils.IsPwdValid(newMdp.Text)) {
						if (newMdp.Text == newMdp2.Text) {
							try {
								progressDialogCreate.Show();
								// The device id saved in settings is sent along with the new
								// account.
								var deviceId = Utils.GetSetting("deviceid");
								var user = await UserControl.CreateUser(newLogin.Text, mail.Text, newMdp.Text, isFacebookRegistration, deviceId);
								// A null user is treated as the email already being used by
								// another account.
								if (user != null) {
									var userString = JsonConvert.SerializeObject(user);
									Utils.SaveSetting("user", userString);
									progressDialogCreate.Dismiss();
									AfterConnect();
								} else {
									progressDialogCreate.Dismiss();
									new AlertDialog.Builder(this)
										.SetMessage("Cette adresse mail est déjà utilisée pour un compte existant")
										.Show();
									newLogin.Text = string.Empty;
									mail.Text = string.Empty;
									newMdp.Text = string.Empty;
									newMdp2.Text = string.Empty;
									create.Enabled = true;
									loginButton.Enabled = true;
									this.isFacebookRegistration = false;
								}
							} catch (Exception ex) {
								var msg = Utils.HandleExceptionMessage(ex);
								progressDialogCreate.Dismiss();
								new AlertDialog.Builder(this)
									.SetMessage(msg)
									.Show();
								create.Enabled = true;
								loginButton.Enabled = true;
								this.isFacebookRegistration = false;
							}
						} else {
							new AlertDialog.Builder(this)
								.SetMessage("Les 2 mots de passe ne correspondent pas")
								.Show();
							newMdp.Text = string.Empty;
							newMdp2.Text = string.Empty;
							create.Enabled = true;
							loginButton.Enabled = true;
							this.isFacebookRegistration = false;
						}
					}else {
						new AlertDialog.Builder(this)
							.SetMessage("Le mot de passe soit comprendre au mons 8 cacractères")
							.Show();
						newMdp.Text = string.Empty;
						newMdp2.Text = string.Empty;
						create.Enabled = true;
						loginButton.Enabled = true;
						this.isFacebookRegistration = false;
					}
				}
				else {
					new AlertDialog.Builder(this)
						.SetMessage("Ce n'est pas une adresse email valide")
						.Show();
					mail.Text = string.Empty;
					create.Enabled = true;
					loginButton.Enabled = true;
					this.isFacebookRegistration = false;
				}
			}
			else {
				new AlertDialog.Builder(this)
						.SetMessage("Tous les champs sont obligatoires")
						.Show();
				create.Enabled = true;
				loginButton.Enabled = true;
				this.isFacebookRegistration = false;
			}
		}

		/// <summary>
		/// Uses the window token of the login field to close the on-screen keyboard before leaving
		/// the screen.
		/// </summary>
		void HideKeyboard() {
			InputMethodManager inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
			inputManager.HideSoftInputFromWindow(login.WindowToken, 0);
		}

		/// <summary>
		/// Opens the password recovery page through a chooser, so the user can pick the browser.
		/// </summary>
		void OnForgotPwdClick(object sender, EventArgs e) {
			var uri = Android.Net.Uri.Parse("http://www.placesguide.example/Recovery");
			var intent = new Intent(Intent.ActionView);
			intent.SetData(uri);
			Intent chooser = Intent.CreateChooser(intent, "Open with");
			this.StartActivity(chooser);
		}

		/// <summary>
		/// On the first screen it replaces itself with MainActivity; otherwise it shows a toast and
		/// goes back to the screen that opened it.
		/// </summary>
		void AfterConnect() {
			if (isFirstActivity){
				this.StartActivity(typeof(MainActivity));
				Finish();
			} else {
				Toast.MakeText(this, "Tu es connecté", ToastLength.Long).Show();
				OnBackPressed();
			}
		}
	}
}
