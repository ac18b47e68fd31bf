/*
 * Shows a user's profile page: login, mail, points, counts of additions and reviews, and whichever
 * pending submission awaits validation. The user and their pending content or update are captured
 * at construction, views are looked up in OnCreateView, and on each visible resume HandleContents
 * fetches the stats when needed before FillContent updates the views. An info icon opens a dialog
 * listing how many points each kind of contribution earns, and the add button hands over to the
 * main activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using MivaTec;

namespace MivaTec
{
	public partial class StatsFragments : Fragment
	{
		User user;
		TextView ajoutStats, avisStats, noContent, noContentText, userLogin, userMail, userPoints;
		ImageView userImage, infoImage;
		Button addButton, editButton;
		LinearLayout pendingContentPart, pointsLayout, pendingUpdatePart;
		TextView contentTitle, updateTitle, updateDesc;
		TGProgressDialog progressDialog;
		Context context;
		MainActivity mainActivity;
		List<int> stats;
		Contenu pendingContent;
		PendingUpdate pendingUpdate;
		Dialog pointsDialog;

		/// <summary>
		/// Pending content and update are read once here, so a later change to the user's pending
		/// items shows only in a new instance.
		/// </summary>
		public StatsFragments (User user, MainActivity mainAct)
		{
			this.user = user;
			pendingContent = user.PendingContent;
			pendingUpdate = user.PendingUpdate;
			mainActivity = mainAct;
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			context = Activity;
			progressDialog = TGProgressDialog.ctor (context, "Chargement...");
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate (Resource.Layout.Stats, container, false);

			infoImage = rootView.FindViewById<ImageView> (Resource.Id.infoImage);
			infoImage.Click += OnInfoClick;
			pendingContentPart = rootView.FindViewById<LinearLayout> (Resource.Id.pendingContentPart);
			pendingUpdatePart = rootView.FindViewById<LinearLayout> (Resource.Id.pendingUpdatePart);
			ajoutStats = rootView.FindViewById<TextView> (Resource.Id.ajoutStats);
			noContent = rootView.FindViewById<TextView> (Resource.Id.noStats);
			noContentText = rootView.FindViewById<TextView> (Resource.Id.noContentText);
			avisStats = rootView.FindViewById<TextView> (Resource.Id.avisStats);

			userLogin = rootView.FindViewById<TextView> (Resource.Id.userLogin);
			userMail = rootView.FindViewById<TextView> (Resource.Id.userMail);
			userPoints = rootView.FindViewById<TextView> (Resource.Id.userPoints);
			userImage = rootView.FindViewById<ImageView> (Resource.Id.userImage);
			contentTitle = rootView.FindViewById<TextView> (Resource.Id.contentTitle);
			updateTitle = rootView.FindViewById<TextView> (Resource.Id.updateTitle);
			updateDesc = rootView.FindViewById<TextView> (Resource.Id.updateDesc);
			editButton = rootView.FindViewById<Button> (Resource.Id.editButton);
			// The edit button is shown and wired only for accounts that are not Facebook logins.
			if (!user.IsFacebook) {
				editButton.Visibility = ViewStates.Visible;
				editButton.Click += OnEditClick;
			} else {
				editButton.Visibility = ViewStates.Gone;
			}

			addButton = rootView.FindViewById<Button> (Resource.Id.button1);
			addButton.Click += OnAddClick;

			noContentText.Typeface = Typeface.CreateFromAsset (context.Assets, "Fonts/customTitle.ttf");

			return rootView;
		}

		async void OnInfoClick (object sender, EventArgs e)
		{
			try {
				// The dialog and its point rows are built on the first successful tap and then
				// cached, so later taps only show it again without a new request.
				if (pointsDialog == null) {
					pointsDialog = new Dialog (context);
					pointsDialog.RequestWindowFeature ((int)WindowFeatures.NoTitle);
					pointsDialog.SetContentView (Resource.Layout.PointsAlert);
					pointsDialog.Window.SetBackgroundDrawable (new ColorDrawable (Color.White));
					pointsLayout = pointsDialog.FindViewById<LinearLayout> (Resource.Id.pointslayout);
					// If GetPoints throws, the catch drops the dialog, so the next tap fetches the
					// points again.
					var points = await ContentControl.GetPoints ();
					foreach (var point in points) {
						// Each row reads as label, colon, points; a point of type GPS worth 5
						// gives Coordonnées GPS : 5 points.
						var txt = ConvertModifType (point.Type) + " : " + point.Points + " points";
						TextView pointsText = new TextView (context) { Text = txt };
						pointsText.SetTextColor (Color.Black);
						LinearLayout.LayoutParams pointsParams = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
						pointsParams.BottomMargin = 10;
						pointsText.LayoutParameters = pointsParams;
						pointsLayout.AddView (pointsText);
					}
				}

				pointsDialog.Show ();
			} catch (Exception ex) {
				pointsDialog = null;
				string message = Utils.HandleExceptionMessage (ex);
				progressDialog.Dismiss ();
				new AlertDialog.Builder (context).SetMessage (message).Show ();
			}
			
		}

		/// <summary>
		/// Matches the type case-insensitively through ToLower and returns an empty label for
		/// unknown types, which leaves such rows as just the colon and points; a null type throws,
		/// and OnInfoClick catches that.
		/// </summary>
		public string ConvertModifType (string type)
		{
			if (type.ToLower () == "creation") {
				return "Proposition d'un établissement";
			} else if (type.ToLower () == "indications") {
				return "Indications géographiques";
			} else if (type.ToLower () == "adresse") {
				return "Précision de l'adresse";
			} else if (type.ToLower () == "gps") {
				return "Coordonnées GPS";
			} else if (type.ToLower () == "telephone") {
				return "Numéro de téléphone";
			} else if (type.ToLower () == "photo_principale") {
				return "Ajout de la photo vitrine";
			} else if (type.ToLower () == "photo_secondaire") {
				return "Ajout d'une photo";
			} else if (type.ToLower () == "site") {
				return "Site internet";
			} else {
				return string.Empty;
			}
		}

		void OnEditClick (object sender, EventArgs e)
		{

		}

		public override void OnResume ()
		{
			base.OnResume ();

			// Stats are loaded only while the fragment is visible; a hidden fragment skips the
			// work on this resume.
			if (this.IsVisible) {
				HandleContents ();
			}
		}

		async void HandleContents ()
		{
			try {
				// The server is asked only when no stats are held yet or
				// AppParams.updateProfilePage is set, and the flag is cleared after a successful
				// fetch so that other resumes reuse the list.
				if (stats == null || AppParams.updateProfilePage) {
					progressDialog.Show ();
					stats = await UserControl.GetUserStats (user.Id);
					AppParams.updateProfilePage = false;
					progressDialog.Dismiss ();
				}

				// FillContent runs inside the try, so an empty stats list, whose First throws,
				// also ends in the error alert.
				FillContent ();

			} catch (Exception ex) {
				string message = Utils.HandleExceptionMessage (ex);
				progressDialog.Dismiss ();
				new AlertDialog.Builder (context).SetMessage (message).Show ();
			}
		}

		/// <summary>
		/// Fills stats only when none are held yet, leaving existing values untouched.
		/// </summary>
		void LoadContents ()
		{
			if (stats == null) {
				stats = GetStats ();
			}
		}

		void FillContent ()
		{
			userLogin.Text = user.Login;
			userMail.Text = user.Mail;
			userPoints.Text = "Tu as " + user.Points + " points !";
			// The stats list is read by position: the first element is additions and the last is
			// reviews, so a one-element list shows the same number for both.
			ajoutStats.Text = "Mes ajouts : " + stats.First ();
			avisStats.Text = "Mes avis : " + stats.Last ();

			// Pending content takes priority over a pending update; only when neither exists are
			// the empty-state texts and the add button shown.
			if (pendingContent != null) {
				noContentText.Text = "En attente de validation d'un contenu";
				noContent.Visibility = ViewStates.Gone;
				noContentText.Visibility = ViewStates.Visible;
				addButton.Visibility = ViewStates.Gone;

				contentTitle.Text = pendingContent.Titre;
				pendingContentPart.Visibility = ViewStates.Visible;
				pendingUpdatePart.Visibility = ViewStates.Gone;
			} else if (pendingUpdate != null) {
				noContentText.Text = "En attente de validation d'une mise à jour";
				noContent.Visibility = ViewStates.Gone;
				noContentText.Visibility = ViewStates.Visible;
				addButton.Visibility = ViewStates.Gone;

				updateTitle.Text = pendingUpdate.Contenu.Titre;
				pendingContentPart.Visibility = ViewStates.Gone;
				pendingUpdatePart.Visibility = ViewStates.Visible;
			} else {
				noContent.Visibility = ViewStates.Visible;
				noContentText.Visibility = ViewStates.Visible;
				addButton.Visibility = ViewStates.Visible;

				pendingContentPart.Visibility = ViewStates.Gone;
				pendingUpdatePart.Visibility = ViewStates.Gone;
			}
		}
			

		/// <summary>
		/// Hands the add request to the owning MainActivity.
		/// </summary>
		void OnAddClick (object sender, EventArgs e)
		{
			mainActivity.HandleAdd ();
		}

		void jb ()
		{
			progressDialog.Show ();
		}
	}
}
