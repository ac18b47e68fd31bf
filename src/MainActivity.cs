/*
 * Runs the app's main screen: a left navigation drawer whose row positions map to content
 * fragments, external pages or actions, and a title bar whose text and four menu buttons are reset
 * for each position. SelectItem builds or reuses the fragment for a position, keeps an in-memory
 * stack of shown fragments with the current one on top, and swaps it into the content frame.
 * OnBackPressed pops that stack and restores the title and buttons for the fragment it uncovers,
 * while format restores them from a saved position after recreation. The field pos carries the
 * current position between these paths and into the saved instance state. When no earlier fragment
 * is left, back leads to a rating prompt or closes the activity, and a background task compares
 * the installed version with the server's latest to offer an update.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using System.Collections.Generic;
using System;
using Android.Content;
using System.IO;
using Android.Provider;
using Newtonsoft.Json.Linq;
using Android.Support.V4.Widget;
using System.Linq;
using Android.Content.PM;
using global::Android.Graphics.Drawables;
using global::Android.Graphics;
using Android.Net;
using System.Threading.Tasks;
using System.Threading;
using Android.Views;

namespace MivaTec
{
	/// <summary>
	/// Orientation and screen-size changes are declared as handled by the activity itself, so they
	/// reach OnConfigurationChanged instead of recreating it, and the screen is held in portrait.
	/// </summary>
	[Activity (Label = "MivaTec", Theme="@style/AppBaseTheme", ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation=ScreenOrientation.Portrait)]			
	public class MainActivity : BaseActivity
	{
		DrawerLayout mDrawerLayout;
		ListView mDrawerList;
		List<NavigationDrawerItem> navigationDrawerItems;
		public Button menuButton;
		/// <summary>
		/// These title-bar buttons are shown or hidden for each position by SelectItem, format and
		/// OnBackPressed, which must stay in step with one another.
		/// </summary>
		public Button menuOther;
		public Button menuSearch;
		public Button menuAdd;
		public Button menuLogout;
		/// <summary>
		/// Fragments shown since this instance was created, with the current one on top;
		/// enumerating a Stack goes from the top down, so First() is the visible fragment and
		/// ElementAt(1) is the one beneath it.
		/// </summary>
		Stack<Fragment> mFragmentStack;
		public TextView appTitle;
		/// <summary>
		/// Both dialogs are built the first time they are needed and then reused, so their click
		/// handlers are attached only once.
		/// </summary>
		Dialog dialogNewVersion;
		Dialog dialogRate;
		TextView newTxt;
		TextView newTxt2;
		Button updateButton;
		public Button rateButton;
		public Button laterButton;
		public Button neverButton;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			GAService.GetGASInstance().Initialize(this);
			SetContentView(Resource.Layout.main);
			// OnCreate runs on the UI thread, so this stores that thread's context in shared state
			// for code that needs to post back to it.
			AppParams.synchroContext = SynchronizationContext.Current;
			mFragmentStack = new Stack<Fragment>();
			SetContentView(Resource.Layout.main);
			// The list must exist before the adapter below is created from it.
			CreateNavigationItems ();

			appTitle = FindViewById<TextView> (Resource.Id.textview_title);

			mDrawerLayout = FindViewById<DrawerLayout> (Resource.Id.main_layout);
			mDrawerList = FindViewById<ListView> (Resource.Id.left_drawer);
			mDrawerList.Adapter = new NavigationDrawerAdapter (this, Resource.Layout.navigation_drawer_row, navigationDrawerItems);
			mDrawerList.ItemClick += DrawerItemClick;

			menuButton = FindViewById<Button> (Resource.Id.menuButton);
			menuButton.Click += MenuButtonClick;

			menuOther = FindViewById<Button> (Resource.Id.menuOtherButton);
			menuOther.Click += MenuOtherClick;

			menuSearch = FindViewById<Button> (Resource.Id.menuSearchBtn);
			menuSearch.Click += MenuSearchClick;

			menuLogout = FindViewById<Button> (Resource.Id.menuLogoutButton);
			menuLogout.Click += MenuLogoutClick;

			menuAdd = FindViewById<Button> (Resource.Id.menuAddButton);
			menuAdd.Click += MenuAddClick;

			// A launch from a notification opens the stored position, then resets the stored index
			// to 0 so a later launch does not reopen it.
			if (AppParams.isFromNotif) {
				SelectItem (AppParams.fragmentIndex);
				pos = AppParams.fragmentIndex;
				AppParams.fragmentIndex = 0;
			} else if (bundle == null) {
				SelectItem (0);
				pos = 0;                       // open default first fragment
			} else if (bundle != null) {
				foreach (var key in bundle.KeySet()) {
					if (key == "position") {
						int position = (int)bundle.Get (key);
						format (position);
						break;
					}
				};
			}
			mDrawerLayout.SetDrawerShadow (Resource.Drawable.drawer_shadow, 8388611);

			// OnResume calls this again right after creation, and OnPause is its counterpart.
			LocationHelper.Instance.OnStart ();

			// Starts a background check and returns at once; the update dialog, if any, appears
			// later.
			CheckVersion ();
		}

		/// <summary>
		/// Chooses between asking for a rating and finishing the activity. The prompt shows when no
		/// choice is saved yet, or when "later" was saved at least three whole days ago; "yes",
		/// "never" or a more recent "later" finish at once. For example, "later" saved 2.9 days ago
		/// truncates to 2 days, so the activity simply closes.
		/// </summary>
		private void CheckRate()
		{
			bool showRate = false;
			string rateSetting = Utils.GetSetting ("rateAppNew");
			if (String.IsNullOrEmpty (rateSetting)) {
				showRate = true;
			} else if (rateSetting == "later") {
				string lastSeen = Utils.GetSetting ("rateLastSeenNew");
				// Reads back the text OnLaterClick wrote with DateTime.Now.ToString(), so writing
				// and parsing both rely on the current culture's date format.
				DateTime lastPostDate = DateTime.Parse (lastSeen);
				TimeSpan timeSpan = DateTime.Now - lastPostDate;
				int nrOfDays = (int)timeSpan.TotalDays;
				if (nrOfDays >= 3) {
					showRate = true;
				}
			}
			if (showRate) {
				// While the dialog is showing the activity stays open; each dialog button saves
				// its choice and then finishes the activity.
				if (dialogRate == null) {
					dialogRate = new Dialog (this);
					dialogRate.RequestWindowFeature ((int)WindowFeatures.NoTitle);
					dialogRate.SetContentView (Resource.Layout.rate_layout);
					dialogRate.Window.SetBackgroundDrawable (new ColorDrawable (Color.White));

					rateButton = dialogRate.FindViewById<Button> (Resource.Id.rateButton);
					rateButton.Click += OnRateClick;
					laterButton = dialogRate.FindViewById<Button> (Resource.Id.later);
					laterButton.Click += OnLaterClick;
					laterButton = dialogRate.FindViewById<Button> (Resource.Id.never);
					laterButton.Click += OnNeverClick;
				}
				dialogRate.Show ();
			} else {
				Finish ();
			}
		}

		/// <summary>
		/// Saving "never" makes every later CheckRate call finish without prompting.
		/// </summary>
		void OnNeverClick (object sender, EventArgs e)
		{
			Utils.SaveSetting ("rateAppNew", "never");
			dialogRate.Dismiss ();
			Finish ();
		}

		void OnLaterClick (object sender, EventArgs e)
		{
			Utils.SaveSetting ("rateAppNew", "later");
			// Timestamp used by CheckRate to wait three days before asking again.
			Utils.SaveSetting ("rateLastSeenNew", DateTime.Now.ToString());
			dialogRate.Dismiss ();
			Finish ();
		}

		/// <summary>
		/// Saving "yes" stops future prompts; the store is opened before this activity finishes.
		/// </summary>
		void OnRateClick (object sender, EventArgs e)
		{
			Utils.SaveSetting ("rateAppNew", "yes");
			OpenPlayStore ();
			dialogRate.Dismiss ();
			Finish ();
		}

		/// <summary>
		/// Reached for the orientation and screen-size changes declared on the activity, which keep
		/// the current fragments and views instead of rebuilding them.
		/// </summary>
		public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged (newConfig);
		}

		private void DrawerItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			// pos is set even for link rows 14 to 17, which create no fragment, so the saved state
			// holds whichever row was tapped last.
			pos = e.Position;
			mDrawerList.SetSelection (pos);
			mDrawerLayout.CloseDrawer ((int)GravityFlags.Start);
			SelectItem (pos);
		}

		protected override void OnSaveInstanceState (Bundle outState)
		{
			base.OnSaveInstanceState (outState);
			// Read back under the same "position" key in OnCreate and passed to format.
			outState.PutInt ("position", pos);
		}

		public override void OnBackPressed ()
		{
			// Only pops when a fragment would remain to show; otherwise the rating path runs.
			if (mFragmentStack.Count > 1) {
				// Taken before the pop: the second element from the top is the fragment that
				// becomes visible, and the chain below sets the title, buttons and pos for it.
				var prevFragment = mFragmentStack.ElementAt (1);
				mFragmentStack.Pop ();
				FragmentManager.BeginTransaction ().Replace (Resource.Id.content_frame, mFragmentStack.Peek ()).Commit ();

				// Each branch repeats the title and button settings SelectItem uses for that
				// fragment's position, so changes to one must be copied to the other.
				if (prevFragment is AccueilFragment) {
					pos = 0;
					appTitle.Text = "Accueil";
					menuOther.Visibility = ViewStates.Gone;
					menuSearch.Visibility = ViewStates.Visible;
					menuAdd.Visibility = ViewStates.Visible;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is HomeFragment) {
					// HomeFragment and ConnexionFragment share position 1, as both come from
					// drawer row 1.
					pos = 1;
					appTitle.Text = "Home";
					menuOther.Visibility = ViewStates.Gone;
					menuSearch.Visibility = ViewStates.Visible;
					menuAdd.Visibility = ViewStates.Visible;
					menuLogout.Visibility = ViewStates.Visible;
				} else if (prevFragment is ConnexionFragment) {
					pos = 1;
					appTitle.Text = "Connexion";
					menuOther.Visibility = ViewStates.Gone;
					menuSearch.Visibility = ViewStates.Visible;
					menuAdd.Visibility = ViewStates.Visible;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is BeauteFragment) {
					pos = 2;
					appTitle.Text = "Beauté & Bien-être";
					menuOther.Visibility = ViewStates.Visible;
					menuSearch.Visibility = ViewStates.Visible;
					menuAdd.Visibility = ViewStates.Visible;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is RestaurationFragment) {
					pos = 3;
					appTitle.Text = "Restauration";
					menuOther.Visibility = ViewStates.Visible;
					menuSearch.Visibility = ViewStates.Visible;
					menuAdd.Visibility = ViewStates.Visible;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is ShoppingFragment) {
					pos = 4;
					appTitle.Text = "Shopping";
					menuOther.Visibility = ViewStates.Visible;
					menuSearch.Visibility = ViewStates.Visible;
					menuAdd.Visibility = ViewStates.Visible;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is SejourFragment) {
					pos = 5;
					appTitle.Text = "Séjour";
					menuOther.Visibility = ViewStates.Visible;
					menuSearch.Visibility = ViewStates.Visible;
					menuAdd.Visibility = ViewStates.Visible;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is LocauxFragment) {
					pos = 6;
					appTitle.Text = "Services Pro";
					menuOther.Visibility = ViewStates.Visible;
					menuSearch.Visibility = ViewStates.Visible;
					menuAdd.Visibility = ViewStates.Visible;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is LoisirsFragment) {
					pos = 7;
					appTitle.Text = "Sorties & Loisirs";
					menuOther.Visibility = ViewStates.Visible;
					menuSearch.Visibility = ViewStates.Visible;
					menuAdd.Visibility = ViewStates.Visible;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is RechercheFragment) {
					pos = 8;
					appTitle.Text = "Recherche";
					menuOther.Visibility = ViewStates.Gone;
					menuSearch.Visibility = ViewStates.Gone;
					menuAdd.Visibility = ViewStates.Gone;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is EventsFragment) {
					pos = 9;
					appTitle.Text = "Evènements";
					menuOther.Visibility = ViewStates.Gone;
					menuSearch.Visibility = ViewStates.Gone;
					menuAdd.Visibility = ViewStates.Gone;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is AjoutFragment) {
					pos = 10;
					appTitle.Text = "Ajout Contenu";
					menuOther.Visibility = ViewStates.Gone;
					menuSearch.Visibility = ViewStates.Visible;
					menuAdd.Visibility = ViewStates.Gone;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is LastSeen) {
					pos = 12;
					appTitle.Text = "Récemment Consultés";
					menuOther.Visibility = ViewStates.Gone;
					menuSearch.Visibility = ViewStates.Visible;
					menuAdd.Visibility = ViewStates.Visible;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is FavorisFragment) {
					pos = 11;
					appTitle.Text = "Favoris";
					menuOther.Visibility = ViewStates.Gone;
					menuSearch.Visibility = ViewStates.Visible;
					menuAdd.Visibility = ViewStates.Visible;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is ParamFragment) {
					pos = 13;
					appTitle.Text = "Paramètres";
					menuOther.Visibility = ViewStates.Gone;
					menuSearch.Visibility = ViewStates.Gone;
					menuAdd.Visibility = ViewStates.Visible;
					menuLogout.Visibility = ViewStates.Gone;
				} else if (prevFragment is AboutFragment) {
					pos = 15;
					appTitle.Text = "A Propos";
					menuOther.Visibility = ViewStates.Gone;
					menuSearch.Visibility = ViewStates.Gone;
					menuAdd.Visibility = ViewStates.Gone;
					menuLogout.Visibility = ViewStates.Gone;
				}

				// Re-highlights the drawer row for the fragment now shown.
				mDrawerList.SetItemChecked (pos, true);
				mDrawerList.SetSelection (pos);
			} else {
				// Reached when zero or one fragment is on the stack, so back either prompts for a
				// rating or closes the activity.
				this.CheckRate ();
			}

		}

		/// <summary>
		/// Sets the same title and button states as SelectItem for a position but creates no
		/// fragment. Positions with no case, such as -1 or rows 14 to 17, leave the views as they
		/// are.
		/// </summary>
		void format(int position)
		{
			var userObj = Utils.GetSetting ("user");
			switch (position) {
			case 0:
				appTitle.Text = "Accueil";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			// Row 1 reads "Home" when a "user" setting is saved and "Connexion" otherwise, as in
			// SelectItem.
			case 1:
				if (!String.IsNullOrEmpty (userObj)) {
					appTitle.Text = "Home";
					menuLogout.Visibility = ViewStates.Visible;
				} else {
					appTitle.Text = "Connexion";
					menuLogout.Visibility = ViewStates.Gone;
				}
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				break;
			case 2:
				appTitle.Text = "Beauté & Bien-être";
				menuOther.Visibility = ViewStates.Visible;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 3:
				appTitle.Text = "Restauration";
				menuOther.Visibility = ViewStates.Visible;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 4:
				appTitle.Text = "Shopping";
				menuOther.Visibility = ViewStates.Visible;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 5:
				appTitle.Text = "Séjour";
				menuOther.Visibility = ViewStates.Visible;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 6:
				appTitle.Text = "Services Pro";
				menuOther.Visibility = ViewStates.Visible;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 7:
				appTitle.Text = "Sorties & Loisirs";
				menuOther.Visibility = ViewStates.Visible;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 8:
				appTitle.Text = "Recherche";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Gone;
				menuAdd.Visibility = ViewStates.Gone;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 9:
				appTitle.Text = "Evènements";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Gone;
				menuAdd.Visibility = ViewStates.Gone;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 10:
				appTitle.Text = "Ajout Contenu";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Gone;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 12:
				appTitle.Text = "Récemment Consultés";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 11:
				appTitle.Text = "Favoris";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 13:
				appTitle.Text = "Paramètres";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Gone;
				menuLogout.Visibility = ViewStates.Gone;
				menuAdd.Visibility = ViewStates.Visible;
				break;
			// Position 100 matches no drawer row; like SelectItem it also hides the drawer button.
			case 100:
				appTitle.Text = "Prochains évènements";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Gone;
				menuAdd.Visibility = ViewStates.Gone;
				menuLogout.Visibility = ViewStates.Gone;
				menuButton.Visibility = ViewStates.Gone;
				break;
			}
		}

		/// <summary>
		/// Maps a drawer position to a fragment, an external intent or the store page. Positions 0
		/// to 17 follow the row order built in CreateNavigationItems; 100 has no row and, in this
		/// class, can arrive only through AppParams.fragmentIndex.
		/// </summary>
		private void SelectItem (int position)
		{
			// Closing first means the drawer is shut whether the position leads to a fragment or
			// to another app.
			mDrawerLayout.CloseDrawers ();

			Fragment fragment = null;
			String type = null;
			// Read each time, so row 1 opens HomeFragment or ConnexionFragment according to the
			// current login state.
			var userObj = Utils.GetSetting ("user");

			switch (position) {
			case 0:
				fragment = new AccueilFragment ();
				appTitle.Text = "Accueil";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			// A saved user gets the Logout button; without one the login screen is shown and
			// Logout is hidden.
			case 1:
				if (!String.IsNullOrEmpty (userObj)) {
					fragment = new HomeFragment ();
					appTitle.Text = "Home";
					menuLogout.Visibility = ViewStates.Visible;
				} else {
					fragment = new ConnexionFragment ();
					appTitle.Text = "Connexion";
					menuLogout.Visibility = ViewStates.Gone;
				}
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				break;
			case 2:
				fragment = new BeauteFragment ();
				appTitle.Text = "Beauté & Bien-être";
				menuOther.Visibility = ViewStates.Visible;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 3:
				fragment = new RestaurationFragment ();
				appTitle.Text = "Restauration";
				menuOther.Visibility = ViewStates.Visible;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 4:
				fragment = new ShoppingFragment ();
				appTitle.Text = "Shopping";
				menuOther.Visibility = ViewStates.Visible;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 5:
				fragment = new SejourFragment ();
				appTitle.Text = "Séjour";
				menuOther.Visibility = ViewStates.Visible;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 6:
				fragment = new LocauxFragment ();
				appTitle.Text = "Services Pro";
				menuOther.Visibility = ViewStates.Visible;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 7:
				fragment = new LoisirsFragment ();
				appTitle.Text = "Sorties & Loisirs";
				menuOther.Visibility = ViewStates.Visible;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 8:
				fragment = new RechercheFragment ();
				appTitle.Text = "Recherche";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Gone;
				menuAdd.Visibility = ViewStates.Gone;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 9:
				fragment = new EventsFragment ();
				appTitle.Text = "Evènements";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Gone;
				menuAdd.Visibility = ViewStates.Gone;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 10:
				fragment = new AjoutFragment ();
				appTitle.Text = "Ajout Contenu";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Gone;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 12:
				fragment = new LastSeen ();
				appTitle.Text = "Récemment Consultés";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 11:
				fragment = new FavorisFragment ();
				appTitle.Text = "Favoris";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Visible;
				menuAdd.Visibility = ViewStates.Visible;
				menuLogout.Visibility = ViewStates.Gone;
				break;
			case 13:
				fragment = new ParamFragment ();
				appTitle.Text = "Paramètres";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Gone;
				menuLogout.Visibility = ViewStates.Gone;
				menuAdd.Visibility = ViewStates.Visible;
				break;
			// Rows 14 and 15 open fixed web pages through an app chooser; fragment stays null, so
			// the stack, title, buttons and checked row are left unchanged.
			case 14:
				Android.Net.Uri uri = Android.Net.Uri.Parse("http://citydirectory.example/#pricing");
				Intent it  = new Intent(Intent.ActionView, uri);
				Intent chooser = Intent.CreateChooser(it, "Open with");
				this.StartActivity(chooser);
				break;
			case 15:
				Android.Net.Uri uri2 = Android.Net.Uri.Parse("http://citydirectory.example/conditions-utilisation");
				Intent it2  = new Intent(Intent.ActionView, uri2);
				Intent chooser2 = Intent.CreateChooser(it2, "Open with");
				this.StartActivity(chooser2);
				break;
			// Opens an email composer, via a chooser, with a fixed recipient; the rfc822 type
			// limits the list to apps that can send mail.
			case 16:
				String[] TO = {"contact@citydirectory.example"};
				Intent emailIntent = new Intent(Intent.ActionSend);
				emailIntent.SetType("message/rfc822");

				emailIntent.PutExtra(Intent.ExtraEmail, TO);

				this.StartActivity(Intent.CreateChooser(emailIntent, "Envoyer un email"));
				break;
			// Same store launch as the rating dialog's rate button.
			case 17:
				OpenPlayStore ();
				break;
			// Unlike every other case this also hides the drawer button, and no case in this class
			// shows it again.
			case 100:
				fragment = new NextEventsFragment ();
				appTitle.Text = "Prochains évènements";
				menuOther.Visibility = ViewStates.Gone;
				menuSearch.Visibility = ViewStates.Gone;
				menuAdd.Visibility = ViewStates.Gone;
				menuLogout.Visibility = ViewStates.Gone;
				menuButton.Visibility = ViewStates.Gone;
				break;
			}

			// Only positions that produced a fragment touch the stack and the content frame.
			if (fragment != null) {
				// Fragments are matched by their Java class, so a second visit to a section reuses
				// the earlier instance and drops the one just created.
				var frag = mFragmentStack.FirstOrDefault (f => f.Class == fragment.Class);

				if (frag == null) {
					mFragmentStack.Push(fragment);
				} else {
					fragment = frag;
					// Removes the reused fragment while keeping the others in order. For a stack
					// C, B, A (top first) with B reused: Where gives C, A, Reverse gives A, C, the
					// constructor pushes A then C, and the push below gives B, C, A.
					mFragmentStack = new Stack<Fragment>(mFragmentStack.Where (f => f != frag).Reverse ());
					mFragmentStack.Push(fragment);
				}

				FragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, fragment, type).Commit();
				// Highlights the row even when the fragment was reused from deeper in the stack.
				mDrawerList.SetItemChecked(position, true);
			}
		}

		/// <summary>
		/// Rebuilds the drawer rows from scratch. Their order defines the positions used by
		/// SelectItem, format and OnBackPressed: 0 is Accueil, 1 is the account row, 2 to 13 are
		/// sections, 14 to 17 are links and actions, 18 rows in all.
		/// </summary>
		private void CreateNavigationItems ()
		{
			navigationDrawerItems = new List<NavigationDrawerItem>{
				new NavigationDrawerItem("Accueil", Resource.Drawable.menu_home, true),
			};
			// Row 1 is labelled by the current login state, matching what SelectItem opens there.
			if (!String.IsNullOrEmpty (Utils.GetSetting ("user"))) {
				navigationDrawerItems.Add (new NavigationDrawerItem ("Home", Resource.Drawable.user, true));
			} else {
				navigationDrawerItems.Add (new NavigationDrawerItem ("Connexion", Resource.Drawable.user, true));
			}

			navigationDrawerItems.AddRange (new List<NavigationDrawerItem> {
				new NavigationDrawerItem("Beauté & Bien-être", Resource.Drawable.beaute, false),
				new NavigationDrawerItem("Restauration", Resource.Drawable.restauration, false),
				new NavigationDrawerItem("Shopping", Resource.Drawable.shopping, false),
				new NavigationDrawerItem("Séjour", Resource.Drawable.sejour, false),
				new NavigationDrawerItem("Services Professionnels", Resource.Drawable.services, false),
				new NavigationDrawerItem("Sorties & Loisirs", Resource.Drawable.sortie, true),
				new NavigationDrawerItem("Recherche", Resource.Drawable.search_icon, true),
				new NavigationDrawerItem("Evènements", Resource.Drawable.calendar, true),
				new NavigationDrawerItem("Ajout Contenu", Resource.Drawable.plus_new, false),
				new NavigationDrawerItem("Favoris", Resource.Drawable.heart, false),
				new NavigationDrawerItem("Récemment Consultés", Resource.Drawable.last_seen, true),
				new NavigationDrawerItem("Paramètres", Resource.Drawable.parameter, true),
				new NavigationDrawerItem("Espace entreprise", Resource.Drawable.user, false),
				new NavigationDrawerItem("Conditions d'utilisation", Resource.Drawable.cond, false),
				new NavigationDrawerItem("Nous contacter", Resource.Drawable.home, false),
				new NavigationDrawerItem("Noter l'appli", Resource.Drawable.menu_home, false)
			});
		}

		/// <summary>
		/// The rows are rebuilt and the adapter replaced on every opening, so row 1 follows logins
		/// and logouts made since the last opening.
		/// </summary>
		private void MenuButtonClick (object sender, EventArgs e)
		{
			this.CreateNavigationItems ();
			mDrawerList.Adapter = new NavigationDrawerAdapter (this, Resource.Layout.navigation_drawer_row, navigationDrawerItems);

			mDrawerLayout.OpenDrawer ((int)GravityFlags.Left);
		}

		private void MenuAddClick (object sender, EventArgs e)
		{
			HandleAdd ();
		}

		/// <summary>
		/// Public so other code can open the add-content screen, position 10, as the Add button
		/// does.
		/// </summary>
		public void HandleAdd()
		{
			SelectItem (10);
		}

		/// <summary>
		/// Logs out only when the visible fragment is HomeFragment. The saved user and account are
		/// removed, the drawer is rebuilt so row 1 reads "Connexion", and Accueil is shown. The
		/// Home fragment is taken off the stack only after SelectItem has pushed Accueil, so back
		/// cannot return to it.
		/// </summary>
		private void MenuLogoutClick (object sender, EventArgs e)
		{
			var frag = mFragmentStack.First ();
			if (frag is HomeFragment) {
				Utils.DeleteSetting ("user");
				Utils.DeleteAccount (this);
				CreateNavigationItems ();
				mDrawerList.Adapter = new NavigationDrawerAdapter (this, Resource.Layout.navigation_drawer_row, navigationDrawerItems);
				SelectItem (0);
				// Same order-keeping rebuild as in SelectItem, here dropping the fragment captured
				// before Accueil was pushed.
				mFragmentStack = new Stack<Fragment> (mFragmentStack.Where (f => f != frag).Reverse ());
				Toast.MakeText (this, "Tu a été déconnecté(e)", ToastLength.Long).Show ();
			}
		}

		/// <summary>
		/// When the visible fragment is a ContentTemplate, its category and subcategory are saved
		/// as settings before search, position 8, opens; from any other fragment search opens and
		/// the settings keep their earlier values.
		/// </summary>
		public void MenuSearchClick (object sender, EventArgs e)
		{
			var frag = mFragmentStack.First ();
			if (frag is ContentTemplate) {
				int cat, subcat;
				((ContentTemplate)frag).HandleSearch(out cat, out subcat);
				Utils.SaveSetting ("SearchCategory", cat.ToString());
				Utils.SaveSetting ("SearchSubCategory", subcat.ToString());
			}
			SelectItem (8);
		}

		private void MenuOtherClick (object sender, EventArgs e)
		{
			HandleMenuOtherClick ();
		}

		/// <summary>
		/// Passes the Other button to the visible fragment only when it is a ContentTemplate; on
		/// other fragments the click does nothing.
		/// </summary>
		private void HandleMenuOtherClick ()
		{
			var frag = mFragmentStack.First ();
			if (frag is ContentTemplate) {
				((ContentTemplate)frag).HandleMenuOther (menuOther);
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread, so blocking on the server call with Result does not freeze
		/// the UI. The returned task is not awaited, so an exception inside it, such as a version
		/// name System.Version cannot parse, ends the check without any dialog.
		/// </summary>
		private void CheckVersion()
		{
			Task.Run (() => {
				// Version names are compared part by part. For example, "1.9.1" is lower than
				// "1.10", so the update dialog is shown.
				var currentVersion = new Version(this.PackageManager.GetPackageInfo(PackageName, 0).VersionName);
				var appLastversion = new Version(UserControl.GetAppLastVersion().Result.Version);
				if(currentVersion < appLastversion){
					// Views and dialogs may only be touched on the UI thread, so the dialog is
					// built and shown there.
					RunOnUiThread(() =>{
						if (dialogNewVersion == null) {
							dialogNewVersion = new Dialog (this);
							dialogNewVersion.RequestWindowFeature ((int)WindowFeatures.NoTitle);
							dialogNewVersion.SetContentView (Resource.Layout.new_version);
							dialogNewVersion.Window.SetBackgroundDrawable (new ColorDrawable(Color.White));

							newTxt = dialogNewVersion.FindViewById<TextView> (Resource.Id.newTxt);
							updateButton = dialogNewVersion.FindViewById<Button> (Resource.Id.updateButton);
							updateButton.Click += OnUpdateClick;
						}
						// Text is set on every show, including when the dialog is reused.
						newTxt.Text = "Encore plus de nouveautés !";
						dialogNewVersion.Show();
					});
				}
			});
		}

		/// <summary>
		/// Tries the store app's market link first; when no installed app handles it, StartActivity
		/// throws ActivityNotFoundException and the store's web page opens instead.
		/// </summary>
		void OpenPlayStore()
		{
			try
			{
				this.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + this.PackageName)));
			}
			catch (ActivityNotFoundException e)
			{
				this.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + this.PackageName)));
			}
		}

		/// <summary>
		/// Unlike the rating buttons, this keeps the activity open after sending the user to the
		/// store.
		/// </summary>
		private void OnUpdateClick(object sender, EventArgs e){
			OpenPlayStore ();
			dialogNewVersion.Dismiss();
		}

		/// <summary>
		/// Public entry used after a login: rebuilds the drawer so row 1 reads "Home", shows
		/// Accueil, then removes the fragment that was visible before, for example the login
		/// screen, using the same rebuild as logout.
		/// </summary>
		public void Connect()
		{
			var frag = mFragmentStack.First ();
			CreateNavigationItems ();
			mDrawerList.Adapter = new NavigationDrawerAdapter (this, Resource.Layout.navigation_drawer_row, navigationDrawerItems);
			SelectItem (0);
			mFragmentStack = new Stack<Fragment> (mFragmentStack.Where (f => f != frag).Reverse ());
		}

		/// <summary>
		/// Shows a plain message with no buttons.
		/// </summary>
		public void Dialog(string message)
		{
			new AlertDialog.Builder(this)
				.SetMessage (message)
				.Show ();
		}

		/// <summary>
		/// Forwards results to whichever fragment is on top of the stack. A ConnexionFragment
		/// receives every result through its callbackManager; an AjoutFragment receives only
		/// successful results for request codes 0 and 1. Results arriving when another fragment is
		/// on top are dropped.
		/// </summary>
		protected override void OnActivityResult(int requestCode,
			Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);

			var frag = mFragmentStack.First ();

			if (frag is ConnexionFragment) {
				((ConnexionFragment)frag).callbackManager.OnActivityResult (requestCode, (int)resultCode, data);
			} else if (frag is AjoutFragment) {
				// Code 0 comes from TakePhoto and code 1 from ChoosePhoto; both go to the same
				// handler, which receives the code to tell them apart.
				if (resultCode == Result.Ok) {
					if (requestCode == 0) {
						((AjoutFragment)frag).HandlePhotoToAdd (data, requestCode);
					} else if (requestCode == 1) {
						((AjoutFragment)frag).HandlePhotoToAdd (data, requestCode);
					}
				}
			}
		}

		/// <summary>
		/// The camera app is asked to write the image into the given file, and its result returns
		/// to OnActivityResult with request code 0.
		/// </summary>
		public void TakePhoto (Java.IO.File file)
		{
			var intent = new Intent (MediaStore.ActionImageCapture);
			intent.PutExtra (MediaStore.ExtraOutput, Android.Net.Uri.FromFile (file));
			StartActivityForResult (intent, 0);
		}

		/// <summary>
		/// Opens a gallery picker through a chooser; the result returns with request code 1.
		/// </summary>
		public void ChoosePhoto ()
		{
			var imageIntent = new Intent (Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
			imageIntent.SetType("image/*");
			StartActivityForResult(
				Intent.CreateChooser(imageIntent, "Select Picture"), 1);
		}

		/// <summary>
		/// Current drawer position, -1 until a position is chosen; it can also hold 100, which has
		/// no drawer row.
		/// </summary>
		int pos = -1;

		/// <summary>
		/// Restarts the location helper each time the screen returns to the foreground.
		/// </summary>
		protected override void OnResume ()
		{
			base.OnResume ();
			LocationHelper.Instance.OnStart ();
		}

		/// <summary>
		/// Pauses the location helper while the screen is not in the foreground.
		/// </summary>
		protected override void OnPause ()
		{
			base.OnPause ();
			LocationHelper.Instance.OnPause ();
		}
	}
}
