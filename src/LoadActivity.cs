/*
 * Shows a splash screen while a background task checks the network, fetches reference data and the
 * saved user, and then opens the next screen. OnCreate has Picasso load a full-screen image into a
 * LoaderTarget and then starts InBackground on a thread-pool task. With a connection, that task
 * records the connection types and may start push registration. It also starts location, sets the
 * list length and stores categories and quartiers in settings. It then loads splash data and
 * refreshes any saved user, blocking on each call's Result. HandleWatch pads the elapsed time to
 * five seconds before SplashPubActivity or MainActivity is started and this activity finishes.
 * With no connection, or on an exception, a dialog is shown on the UI thread instead.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using System;
using System.Threading;
using Android.Graphics;
using System.Net.Http;
using System.Threading.Tasks;
using Java.Lang;
using Square.Picasso;
using Uri = Android.Net.Uri;
using Android.Text;
using Android.Graphics.Drawables;
using Exception = System.Exception;
using Math = System.Math;
using Xamarin;
using Android.Gms.Common;
using Android.Telephony;
using Newtonsoft.Json;
using Android.Net;
using System.Diagnostics;
using Activity = Android.App.Activity;

namespace MivaTec
{
    /// <summary>
    /// MainLauncher makes this the launcher entry point, and NoHistory keeps it off the back stack
    /// once another activity is shown.
    /// </summary>
    [Activity(MainLauncher = true, Theme = "@android:style/Theme.NoTitleBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true)]
    public class LoadActivity : Activity
    {
        LocationHelper locationHelper;
        /// <summary>
        /// Set to this in OnCreate before the task starts, and used as the Intent context inside
        /// the background lambda.
        /// </summary>
        Activity context;
        RelativeLayout rootLayout;
        /// <summary>
        /// Filled by LoadSplashPub on the background thread; null means the next screen is
        /// MainActivity.
        /// </summary>
        SplashPub splashPub;
        // Picasso holds its targets weakly: the field keeps the background's target alive.
        LoaderTarget target;

        protected override void OnCreate(Bundle bundle)
        {
            Xamarin.Insights.Initialize("YOUR_INSIGHTS_API_KEY", this);

            base.OnCreate(bundle);
            SetContentView(Resource.Layout.load);

            rootLayout = FindViewById<RelativeLayout>(Resource.Id.RootLayout);
            target = new LoaderTarget (rootLayout);
            // Width and Height are the display size in pixels. Resize plus CenterCrop scale the
            // image to fill the screen and crop what overflows on the longer side.
            Display d = WindowManager.DefaultDisplay;
            int screenWidth = d.Width;
            int screenHeight = d.Height;

            Picasso.With(this).Load(Resource.Drawable.load_1)
                .Resize (screenWidth, screenHeight).CenterCrop()
                .Into(target);


            context = this;

            // Called last, after context is assigned, because the task reads context when it
            // launches the next activity.
            InBackground(bundle);
        }

        void InBackground(Bundle bundle)
        {
            // Runs off the UI thread because every network call below blocks on Result and
            // HandleWatch sleeps. Anything that touches the UI must go back through RunOnUiThread.
            Task.Run(() =>
                {
                    try{

                            ConnectivityManager cm = (ConnectivityManager)GetSystemService (ConnectivityService);
                            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch ();
                            watch.Start ();

                            NetworkInfo netInfo = cm.ActiveNetworkInfo;


                            // Recorded before the connectivity check. SetListsLength later reads
                            // it together with CONNECTIVITY_TYPE.
                            AppParams.NETWORK_TYPE = TelephonyManager.FromContext (this).NetworkType;
                            if (netInfo != null && netInfo.IsConnected) {
                                AppParams.CONNECTIVITY_TYPE = netInfo.Type;

                                if (IsPlayServicesAvailable ()) {
                                    Intent intent = new Intent (this, typeof(RegistrationIntentService));
                                    StartService (intent);
                                }

                                LocationHelper.Instance.OnStart ();//launch localization
                                // Must come after CONNECTIVITY_TYPE is assigned above, since the
                                // list length depends on both types.
                                SetListsLength ();

                                LoadCatQuart ();//load cat and quart
                                LoadSplashPub ();
                                // A user saved earlier as JSON under "user"; when one is present
                                // it is refreshed from the server before navigation.
                                string userJSON = Utils.GetSetting ("user");
                                if (!string.IsNullOrEmpty (userJSON)) {
                                    User user = JsonConvert.DeserializeObject<User> (userJSON);
                                    LoadUser (user);
                                    // Called after all loading, so the sleep only covers whatever
                                    // remains of the five seconds.
                                    HandleWatch (watch);

                                    if (splashPub != null) {
                                        string jsonSplashPub = JsonConvert.SerializeObject (splashPub);
                                        Intent intent = new Intent (context, typeof(SplashPubActivity));
                                        intent.PutExtra ("splashPub", jsonSplashPub);
                                        StartActivity (intent);
                                    } else {
                                        StartActivity (typeof(MainActivity));
                                    }

                                    Finish ();

                                } else {
                                    HandleWatch (watch);

                                    if (splashPub != null) {
                                        string jsonSplashPub = JsonConvert.SerializeObject (splashPub);
                                        Intent intent = new Intent (context, typeof(SplashPubActivity));
                                        intent.PutExtra ("splashPub", jsonSplashPub);
                                        StartActivity (intent);
                                    } else {
                                        StartActivity (typeof(MainActivity));
                                    }

                                    Finish ();
                                }
                            } else {//no network
                                // Builds the dialog on the UI thread. In this branch nothing
                                // navigates away, so the splash screen stays open.
                                RunOnUiThread (() => {
                                    var builder = new AlertDialog.Builder (this);
                                    builder.SetMessage ("Oups, plus de connexion internet ?").Show ();
                                });
                            }

                    }catch(Exception ex){
                        // Catches a failure from any step. A faulted task read through Result
                        // arrives here as an AggregateException.
                        var message = Utils.HandleExceptionMessage(ex);

                        RunOnUiThread (() => {
                            var builder = new AlertDialog.Builder (this);
                            builder.SetMessage (message).Show ();
                        });
                    }
                });
        }

        void LoadSplashPub()
        {        
            // Blocks the background thread until the request finishes; a failure is thrown into
            // the catch in InBackground.
            splashPub = ContentControl.GetSplashPub().Result;
        }

        /// <summary>
        /// Makes the splash last at least five seconds from watch.Start. For example, 1200 ms of
        /// loading sleeps 3800 ms more, while 5000 ms or more adds no sleep.
        /// </summary>
        void HandleWatch(Stopwatch watch)
        {
            watch.Stop ();
            long total = watch.ElapsedMilliseconds;
            if (total < 5000) {
                System.Threading.Thread.Sleep (5000 - (int)total);
            }
        }

        void LoadCatQuart()
        {
            // Both lists are fetched synchronously and stored as JSON strings under the keys
            // "categories" and "quartiers".
            string jsonC = JsonConvert.SerializeObject(ContentControl.GetAllCategories().Result);
            Utils.SaveSetting ("categories", jsonC);

            string jsonQ = JsonConvert.SerializeObject(QuartierControl.GetQuartiers().Result);
            Utils.SaveSetting ("quartiers", jsonQ);
        }

        /// <summary>
        /// Returns null when there is no user or mail, or when the server returns none. Only a
        /// non-null result overwrites the saved "user" setting, so a failed refresh keeps the old
        /// value.
        /// </summary>
        User LoadUser(User userOld)
        {
            User user = null;
            if (userOld != null && !string.IsNullOrEmpty(userOld.Mail))
            {
                string token = Utils.GetToken (this);
                user = UserControl.GetUserWithToken (this, userOld.Mail, token).Result;
                if (user != null) {
                    string json = JsonConvert.SerializeObject (user);
                    Utils.SaveSetting ("user", json);
                }
            }

            return user;
        }

        bool Checks()
        {
            return true;
        }

        /// <summary>
        /// Sets TAILLE_LISTE from both the connectivity type and the mobile network type that
        /// InBackground recorded first.
        /// </summary>
        void SetListsLength()
        {
            TelephonyManager telephonyManager = TelephonyManager.FromContext(this);
            int connectionType = (int)AppParams.NETWORK_TYPE;
            AppParams.TAILLE_LISTE = Utils.ListLengthIsConnectionFast(AppParams.CONNECTIVITY_TYPE, AppParams.NETWORK_TYPE);
        }

        /// <summary>
        /// Any result code other than Success makes this return false, and InBackground then skips
        /// starting RegistrationIntentService.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
                return false;
            return true;
        }

        /// <summary>
        /// Derives from Java.Lang.Object so Picasso can use it as a Java ITarget. Only a successful
        /// load does anything; a failed load leaves the layout background unchanged.
        /// </summary>
        class LoaderTarget : Java.Lang.Object, ITarget
        {
            public RelativeLayout layout;

            public LoaderTarget(RelativeLayout lyt)
            {
                layout = lyt;
            }

            public void OnBitmapFailed(Drawable p0)
            {
            }

            public void OnBitmapLoaded(Bitmap p0, Picasso.LoadedFrom p1)
            {
                layout.SetBackgroundDrawable(new BitmapDrawable(p0));
            }

            public void OnPrepareLoad(Drawable p0)
            {
            }
        }
    }
}
