/*
 * Sign-in screen with two forms, password login and account creation, plus Facebook login and
 * Facebook-based registration. OnCreateView initializes the Facebook SDK, binds the views, and
 * wires the Facebook buttons to one of two flows: a full login dialog when there is no current
 * token, or a direct profile request when a token exists. Each Facebook path sets fbMode and
 * fetches name and email through the Graph API. HandleFBResult then either fills the creation form
 * and submits it, or looks the account up by email. Each success path stores the user as JSON
 * under the "user" setting and calls mainActivity.Connect.
 */
using System;
using Android.OS;
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using System.Net.Http;
using Android.Content;
using Xamarin.Facebook;
using Android.Util;
using Xamarin.Facebook.Login;
using System.Collections.Generic;
using Org.Json;
using Android.Net;

namespace MivaTec
{
	public class ConnexionFragment : Fragment
	{

		private MainActivity mainActivity;
		private Context context;
		private Button skipButton;
		private Button connect;
		private Button create;
		private Button loginButton;
		private Button creationButton;
		private TextView login;
		private TextView mdp;

		private TextView newLogin;
		private TextView newMdp;
		private TextView newMdp2;
		private TextView mail;

		private TextView forgotPassword;

		private Button activeCreation;
		private Button activeConnection;
		private LinearLayout creationForm;
		private LinearLayout connectionForm;

		private TGProgressDialog progressDialog;

		public Xamarin.Facebook.ICallbackManager callbackManager;
		AccessToken accessToken;

		/// <summary>
		/// Holds a FbModes value as an int; it stays 0 until a Facebook button is clicked, and
		/// HandleFBResult does nothing for 0.
		/// </summary>
		int fbMode;
		/// <summary>
		/// registration is 1, so connection is implicitly 2.
		/// </summary>
		enum FbModes{
			registration = 1,
			connection
		}

		/// <summary>
		/// Passed to CreateUser; only the Facebook registration path sets it, and every failed
		/// creation attempt clears it again.
		/// </summary>
		private bool isFacebookRegistration = false;

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			mainActivity = (MainActivity)Activity;
			context = Activity;

			progressDialog = TGProgressDialog.ctor(context,"Connexion...");

		}
	
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{

			// Runs before AccessToken.CurrentAccessToken is read below, which relies on the SDK
			// being initialized.
			Xamarin.Facebook.FacebookSdk.SdkInitialize (mainActivity.ApplicationContext);

			var rootView = inflater.Inflate (Resource.Layout.ConnexionFragment, container, false); 

			LoadComponents (rootView);

			accessToken = AccessToken.CurrentAccessToken;

			// With no saved token, the buttons open the Facebook login dialog; with a token, they
			// skip the dialog and request the profile directly.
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
	
			return rootView;
		}



		private void LoadComponents( View rootView )
		{

			loginButton = rootView.FindViewById<Button> (Resource.Id.login_view_login_facebook);
			creationButton = rootView.FindViewById<Button> (Resource.Id.login_view_creation_facebook);

			login = rootView.FindViewById<TextView> (Resource.Id.login_view_login);
			mdp = rootView.FindViewById<TextView> (Resource.Id.login_view_pwd);

			skipButton = rootView.FindViewById<Button>(Resource.Id.login_view_skip);
			skipButton.Visibility = ViewStates.Gone;

			newLogin = rootView.FindViewById<TextView> (Resource.Id.login_view_new_login);
			newMdp = rootView.FindViewById<TextView> (Resource.Id.login_view_new_pwd);
			newMdp2 = rootView.FindViewById<TextView> (Resource.Id.login_view_new_pwd2);

			mail = rootView.FindViewById<TextView> (Resource.Id.login_view_new_mail);

			forgotPassword = rootView.FindViewById<TextView>(Resource.Id.login_view_forgot_pwd);
			forgotPassword.Click += OnForgotPwdClick;

			connect = rootView.FindViewById<Button> (Resource.Id.login_view_login_button);
			create = rootView.FindViewById<Button> (Resource.Id.login_view_creation_button);

			connect.Click += OnConnect;
			create.Click += OnCreateAccount;

			activeCreation = rootView.FindViewById<Button>(Resource.Id.login_view_active_creation);
			activeCreation.Click += OnActiveCreation;
			activeConnection = rootView.FindViewById<Button>(Resource.Id.login_view_active_connection);
			activeConnection.Click += OnActiveConnection;

			connectionForm = rootView.FindViewById<LinearLayout>(Resource.Id.login_view_connection_form);
			creationForm = rootView.FindViewById<LinearLayout>(Resource.Id.login_view_creation_form);
		}



		private void OnFbLogin()
		{

			fbMode = (int)FbModes.connection;

		}
		private void OnFbCreation()
		{
			fbMode = (int)FbModes.registration;
		}


		private void InitFB ()
		{


			// This manager receives login results only through the OnActivityResult override
			// below.
			callbackManager = Xamarin.Facebook.CallbackManagerFactory.Create ();

			loginButton.Click += (sender, e) => {

				OnFbLogin();
				// Stays disabled until the login finishes; the cancel and error handlers re-enable
				// both buttons.
				loginButton.Enabled = false;
				// Requests only the public profile and email permissions, which cover the two
				// fields GetFBUserInfos later reads.
				Xamarin.Facebook.Login.LoginManager.Instance.LogInWithReadPermissions(Activity, new List<string>{"public_profile", "email"});

			};

			creationButton.Click += (sender, e) => {

				OnFbCreation();
				creationButton.Enabled = false;
				Xamarin.Facebook.Login.LoginManager.Instance.LogInWithReadPermissions(Activity, new List<string>{"public_profile", "email"});

			};


		




			var fc = new FacebookCallback<Xamarin.Facebook.Login.LoginResult> {

				HandleSuccess = delegate(Xamarin.Facebook.Login.LoginResult LoginResult) {
					// Uses the token just granted by the login rather than the LoginResult
					// argument.
					accessToken = AccessToken.CurrentAccessToken;
					GetFBUserInfos(accessToken);

				},
				HandleCancel = delegate() {

					loginButton.Enabled = true;
					creationButton.Enabled = true;

				},
				HandleError = delegate (FacebookException loginError) {

					new AlertDialog.Builder(mainActivity).SetMessage("Une erreur est survenue.").Show();
					loginButton.Enabled = true;
					creationButton.Enabled = true;	
				}
			};

			LoginManager.Instance.RegisterCallback (callbackManager, fc);

		
		
		}

		/// <summary>
		/// Shows the creation form and the button to switch back, and hides the connection form and
		/// this button; OnActiveConnection does the reverse.
		/// </summary>
		private void OnActiveCreation( object sender, EventArgs e )
		{
			connectionForm.Visibility = ViewStates.Gone;
			activeConnection.Visibility = ViewStates.Visible;
			creationForm.Visibility = ViewStates.Visible;
			activeCreation.Visibility = ViewStates.Gone;
		}

		private void OnActiveConnection( object sender, EventArgs e )
		{
			connectionForm.Visibility = ViewStates.Visible;
			activeConnection.Visibility = ViewStates.Gone;
			creationForm.Visibility = ViewStates.Gone;
			activeCreation.Visibility = ViewStates.Visible;
		}




		/// <summary>
		/// Dispatches on fbMode. In registration mode it fills the creation form from the Facebook
		/// profile and puts the same fixed text in both password fields so the match check in
		/// OnCreateAccount passes, then submits. In connection mode it looks the account up by
		/// email.
		/// </summary>
		void HandleFBResult (string email, string name)
		{

			if (fbMode == (int)FbModes.registration) {

				newLogin.Text = name;
				mail.Text = email;
				newMdp.Text = "facebook";
				newMdp2.Text = "facebook";

				isFacebookRegistration = true;

				// Sender and args are unused, so passing null runs the same validation as a button
				// click.
				OnCreateAccount(null,null);

			}

			if (fbMode == (int)FbModes.connection) {

				OnFacebookConnect(email);

			}

		}




		private void GetFBUserInfos(AccessToken accessToken)
		{


			var fbCallback = new CustomGraphCallBack<Org.Json.JSONObject>
			{
				HandleCompleted = delegate(JSONObject Res) {

					// GetString throws a JSONException if a field is absent, for example when the
					// account shares no email.
					var userName = Res.GetString("name");
					var userEmail = Res.GetString("email");

					HandleFBResult(userEmail, userName );

				}
			};

			// Builds a request for the signed-in Facebook user's own profile; the fields parameter
			// below limits the response to name and email.
			var fbRequest = GraphRequest.NewMeRequest (accessToken, fbCallback);
			var fbparams = new Android.OS.Bundle();

			fbparams.PutString("fields","name,email");

			fbRequest.Parameters = fbparams;

			// Runs asynchronously, and the result arrives in HandleCompleted above.
			fbRequest.ExecuteAsync();
		}


		private async void OnFacebookConnect( string mail )
		{
			try{
				
				// Looks the account up by its Facebook email; a null result is reported as not
				// registered.
				var user = await UserControl.GetFacebookUser(context, mail);


				if (user != null) {


					string userJson = JsonConvert.SerializeObject(user);


					// Stored as JSON under "user"; HomeFragment deserializes the same key on
					// creation.
					Utils.SaveSetting("user", userJson);



					HideKeyboard();

					mainActivity.Connect();

				}else{

					progressDialog.Dismiss();
					new AlertDialog.Builder(context).SetMessage("Tu n'es pas encore inscrit(e)").Show();

					loginButton.Enabled = true;

				}



			}catch(Exception e){

				string errorMsg = Utils.HandleExceptionMessage(e);
				progressDialog.Dismiss();
				new AlertDialog.Builder(context).SetMessage(errorMsg).Show();
				loginButton.Enabled = true;

			}
		}




		private async void OnConnect ( object sender, EventArgs e )
		{

			// Stays disabled for the whole request to block double submissions; every failure path
			// re-enables it.
			connect.Enabled = false;

			if (login.Text != string.Empty && mdp.Text != string.Empty ) {

				try{

					// A null user is reported as wrong credentials, and exceptions are shown as
					// messages.
					var user = await UserControl.ConnectUser( context ,login.Text, mdp.Text );


					if (user != null) {


						string userJson = JsonConvert.SerializeObject(user);

						Utils.SaveSetting("user", userJson);


						HideKeyboard();

						mainActivity.Connect();

					}else{

						mainActivity.Dialog("Le login et/ou le mot de passe sont incorrects");

						connect.Enabled = true;

					}			

				}catch(Exception ex){

					mainActivity.Dialog(Utils.HandleExceptionMessage(ex));
					connect.Enabled = true;

				}

			}else{

				mainActivity.Dialog("Les 2 champs sont obligatoires");
				connect.Enabled = true;
			}
		}


		/// <summary>
		/// Validates in order: all four fields filled, valid email, valid password, matching
		/// passwords. The first failing check shows a message, clears only the fields it concerns,
		/// re-enables the button and clears isFacebookRegistration; for example, a bad email clears
		/// only the email field.
		/// </summary>
		private async void OnCreateAccount( object sender, EventArgs e )
		{
			create.Enabled = false;

			if (newLogin.Text != string.Empty 
				&& mail.Text != string.Empty 
				&& newMdp.Text != string.Empty 
				&& newMdp2.Text != string.Empty) 
			{

				if ( Utils.IsValidEmail( mail.Text))
				{

					if ( Utils.IsPwdValid(newMdp.Text )) {

						if ( newMdp.Text == newMdp2.Text ) {

							// The stored device id is sent along with the new account.
							var deviceid = Utils.GetSetting("deviceid");

							try{

								var user = await UserControl.CreateUser( newLogin.Text, mail.Text, newMdp.Text, isFacebookRegistration, deviceid );

								// A null user means the login or email is already taken, so all
								// four fields are cleared.
								if (user != null) {

									string userJson = JsonConvert.SerializeObject(user);

									Utils.SaveSetting("user", userJson);


									// On success the create button stays disabled and
									// isFacebookRegistration keeps its value.
									mainActivity.Connect();

								}else{
									mainActivity.Dialog("Le login et/ou l'adresse mail sont déjà utilisés pour un compte existant");

									newLogin.Text = string.Empty;
									mail.Text = string.Empty;
									newMdp.Text = string.Empty;
									newMdp2.Text = string.Empty;

									create.Enabled = true;

									isFacebookRegistration = false;

								}

							}catch(Exception ex){

								mainActivity.Dialog(Utils.HandleExceptionMessage(ex));
								create.Enabled = true;
								isFacebookRegistration = false;

							}

						} else {
							mainActivity.Dialog("Les 2 mots de passe ne correspondent pas");
							newMdp.Text = string.Empty;
							newMdp2.Text = string.Empty;

							create.Enabled = true;

							isFacebookRegistration = false;

						}

					} else {

						mainActivity.Dialog("Le mot de passe soit comprendre au moins 8 cacractères");

						newMdp.Text = string.Empty;
						newMdp2.Text = string.Empty;

						create.Enabled = true;

						isFacebookRegistration = false;

					}

				}else {

					mainActivity.Dialog("Ce n'est pas une adresse email valide");

					mail.Text = string.Empty;

					create.Enabled = true;


					isFacebookRegistration = false;
				}


			}else{ 
				mainActivity.Dialog("Tous les champs sont obligatoires");

				create.Enabled = true;

				isFacebookRegistration = false;
			}
		}




		private void HideKeyboard()
		{
			var imm = (InputMethodManager)mainActivity.GetSystemService(Context.InputMethodService);

			// Uses the login field's window token to find the window, and flag 0 asks for no
			// special hiding behavior.
			imm.HideSoftInputFromWindow (login.WindowToken, 0);
		}





		/// <summary>
		/// Opens the account recovery web page through an app chooser.
		/// </summary>
		private void OnForgotPwdClick( object sender, EventArgs e)
		{


			Android.Net.Uri uri = Android.Net.Uri.Parse ("http://www.accountrecovery.example/Recovery");

			Intent intent = new Intent(Intent.ActionView); 
			intent.SetData(uri);

			Intent chooser = Intent.CreateChooser(intent, "Open with");

			StartActivity(chooser);

		}







		public override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// Forwards the result to the Facebook callback manager so the login handlers
			// registered in InitFB run.
			callbackManager.OnActivityResult(requestCode, (int)resultCode, data);
		}


	}
}
