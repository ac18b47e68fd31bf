/*
 * Shows one event on a landscape screen and offers actions on it: call, map, website, add to the
 * device calendar, and share by SMS, mail or a chosen app. OnCreate binds the views, then
 * FillContent reads the event from the launching Intent, either as JSON or by fetching it from an
 * id, and stores it in evmt. Every click handler, the share dialog and the calendar insert read
 * that shared field. Once the event is set, FillContent starts a once-a-day view report through
 * AddView, and the blurred header photo is loaded later, when the window gains focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Android.Provider;
using Android.Database;
using Android.Content.PM;
using Square.Picasso;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content.Res;

namespace MivaTec
{
    [Activity(Label = "MivaTec", ScreenOrientation = ScreenOrientation.Landscape, Theme = "@style/AppBaseTheme")]
    public class EventDetails : Activity
    {
        /// <summary>
        /// View fields bound in LoadComponents and filled in FillContent; endDate and site are
        /// bound but never written in this class.
        /// </summary>
        TextView title, site, description, adresse, endDate, startDate, horairesTxt, tel;
        ImageView image, imageMap, imageTel, imageSite, imageAgenda;
        LinearLayout baseLayout, mapDetails, siteDetails, telDetails, photoPrincipale, agendaDetails, startDetails, endDetails;
        /// <summary>
        /// The event on display. It stays null until FillContent sets it, and for the id path that
        /// happens only after an await, so handlers that may run earlier check it for null.
        /// </summary>
        Event evmt;
        private Button menuButton;
        private TextView carteTxt, telTxt, siteTxt;
        private View separator1, separator2, separator3, separator4, separator5;
        /// <summary>
        /// Share dialog, built on the first OnShare call and reused afterwards.
        /// </summary>
        private Dialog dialog;
        LinearLayout shareSms, shareMail, shareFb, shareWhatsapp, shareGp;
        /// <summary>
        /// Set once the header photo load has started, so later focus changes do not load it again.
        /// </summary>
        private bool isLoaded;
        private LoaderTarget target;
        TGProgressDialog progressDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.EventDetails);
            // The progress dialog is created here but shown only while an event is fetched by id.
            progressDialog = TGProgressDialog.ctor(this, "Chargement...");
            var myIntent = Intent;
            // The views must be bound before FillContent, which writes to them at once.
            LoadComponents();

            FillContent(myIntent);
        }

        protected override void OnPause()
        {
            base.OnPause();
            LocationHelper.Instance.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            LocationHelper.Instance.OnStart();
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            // The load happens here rather than in OnCreate so that Resize gets the measured size
            // of photoPrincipale. If evmt is still null because the id fetch is pending, nothing
            // happens and a later focus change retries.
            if (!isLoaded && evmt != null && !string.IsNullOrEmpty(evmt.Image))
            {
                isLoaded = true;
                var url = evmt.Image;

                // Picasso keeps only a weak reference to a target, so the field keeps this
                // LoaderTarget alive until the download ends.
                target = new LoaderTarget(photoPrincipale);
                // The loaded bitmap becomes the layout's background, not an ImageView's content;
                // see LoaderTarget.
                Picasso.With(this).Load(url).Resize(photoPrincipale.Width, photoPrincipale.Height).CenterCrop().Into(target);
            }
        }

        /// <summary>
        /// async void, so the caller does not wait; exceptions are kept inside by the catch below.
        /// If the Intent carries neither "event" nor "eventId", evmt stays null, the first use of
        /// it throws, and the catch shows the error in an alert.
        /// </summary>
        private async void FillContent(Intent myIntent)
        {

            try
            {
                
                // A full JSON copy of the event takes precedence over an id when both extras are
                // present.
                if (myIntent.Extras.ContainsKey("event"))
                {
                    var json = myIntent.GetStringExtra("event");
                    evmt = JsonConvert.DeserializeObject<Event>(json);
                }
                else if (myIntent.Extras.ContainsKey("eventId"))
                {
                    // Shown only around the network fetch; the catch dismisses it too, so a failed
                    // fetch does not leave it on screen.
                    progressDialog.Show();
                    // The id arrives as a string extra; a non-numeric value makes int.Parse throw,
                    // which ends in the error alert.
                    var eventId = int.Parse(myIntent.GetStringExtra("eventId"));
                    evmt = await ContentControl.GetEventFromId(eventId);
                    progressDialog.Dismiss();
                }

                title.Text = evmt.Title;

                description.Text = evmt.Description;

                this.horairesTxt.Text = "Le " + evmt.Start.ToShortDateString() + " à " + evmt.Start.ToShortTimeString();

                // Events lasting under two days use the single-date form. For example, 10:00 to
                // 09:00 the next day is 23 hours, so only the start date is printed, followed by
                // both times. From two days on, both dates are printed.
                if ((evmt.End - evmt.Start).TotalDays < 2)
                {
                    startDate.Text = Utils.UpperCaseFirst(evmt.Start.ToLongDateString()) + " de " + evmt.Start.ToShortTimeString() + " à " + evmt.End.ToShortTimeString();
                }
                else
                    startDate.Text = "Du " + Utils.UpperCaseFirst(evmt.Start.ToLongDateString()) + " à " + evmt.Start.ToShortTimeString() + " au " + evmt.End.ToLongDateString() + " à " + evmt.End.ToShortTimeString();

                adresse.Text = evmt.Adresse;

                // buttons details
                if (!string.IsNullOrEmpty(evmt.Tel))
                {
                    // The click handler is attached only when a number exists, so the gray icon in
                    // the else branch stays inert.
                    imageTel.Click += OnPhoneClick;
                    telTxt.SetTextColor(Android.Graphics.Color.DarkGreen);
                    imageTel.SetImageResource(Resource.Drawable.phone_green_36);
                    telDetails.Visibility = ViewStates.Visible;

                    // The number is split into pairs for display, e.g. "90123456" becomes "(+228)
                    // 90 12 34 56 ".
                    tel.Text = "(+228) " + HandlePhone(evmt.Tel);
                }
                else
                {
                    telTxt.SetTextColor(Android.Graphics.Color.Gray);
                    imageTel.SetImageResource(Resource.Drawable.phone_gray_36);
                    telDetails.Visibility = ViewStates.Gone;
                }

                if (!string.IsNullOrEmpty(evmt.Gps))
                {
                    // As with the phone, the map icon responds only when Gps is set; OnMapClick
                    // relies on that, since it splits Gps without a check.
                    imageMap.Click += OnMapClick;
                    imageMap.SetImageResource(Resource.Drawable.location_green_red_36);
                    carteTxt.SetTextColor(Android.Graphics.Color.DarkGreen);
                    mapDetails.Visibility = ViewStates.Visible;
                }
                else
                {
                    carteTxt.SetTextColor(Android.Graphics.Color.Gray);
                    imageMap.SetImageResource(Resource.Drawable.location_gray_36);
                    mapDetails.Visibility = ViewStates.Gone;
                }

                if (!string.IsNullOrEmpty(evmt.Image))
                {
                    // Html.FromHtml decodes HTML entities in the stored address before Picasso
                    // uses it. The background task below still downloads the raw evmt.Image.
                    var url = Android.Text.Html.FromHtml(evmt.Image).ToString();
                    Task.Run(() =>
                    {
                        // This bitmap is fetched only to read its intrinsic size; Picasso
                        // downloads the image again from url for display.
                        var bitmap = Utils.GetImageBitmapFromUrl(evmt.Image);
                        var drawable = new BitmapDrawable(Resources, bitmap);
                        float screenWidth = WindowManager.DefaultDisplay.Width - 10;
                        var imageHeight = drawable.IntrinsicHeight;
                        var imageWidth = drawable.IntrinsicWidth;
                        var newWidth = (int)screenWidth;
                        // The target height keeps the image's aspect ratio at nearly screen width.
                        // For example, an 800×600 image on a 1280-pixel display: newWidth 1270,
                        // ratio 0.75, newHeight ceil(952.5) = 953.
                        var ratio = (float)imageHeight / (float)imageWidth;
                        var newHeight = (int)Math.Ceiling((double)(newWidth * ratio));

                        // Picasso is started from the UI thread because Into writes to an
                        // ImageView.
                        RunOnUiThread(() =>
                        {
                            Picasso.With(this).Load(url).Resize(newWidth, newHeight).CenterCrop().Into(image);
                        });
                    });
                }

                // Reached only after every field above has been shown, so the view is reported
                // only for an event that displayed without an exception.
                AddView();
            }
            catch (Exception ee)
            {
                var error = Utils.HandleExceptionMessage(ee);
                progressDialog.Dismiss();
                new AlertDialog.Builder(this).SetMessage(error).Show();
            }
        }

        /// <summary>
        /// Puts a space after every second character and keeps all characters as they are. An
        /// even-length input ends with a trailing space ("1234" → "12 34 "); an odd one does not
        /// ("123" → "12 3"). An empty string returns empty.
        /// </summary>
        private string HandlePhone(string phone)
        {
            var cleanPhone = string.Empty;

            var i = 0;
            for (var k = 0; k < phone.Length; k++)
            {
                cleanPhone += phone[k];
                i++;
                if (i == 2)
                {
                    cleanPhone += " ";
                    i = 0;
                }
            }

            return cleanPhone;
        }

        /// <summary>
        /// Binds the activity layout views and attaches the handlers that do not depend on the
        /// event: agenda, site and menu. The phone and map handlers are attached in FillContent,
        /// only when the event has that data.
        /// </summary>
        private void LoadComponents()
        {
            title = FindViewById<TextView>(Resource.Id.title);
            startDate = FindViewById<TextView>(Resource.Id.startDate);
            endDate = FindViewById<TextView>(Resource.Id.endDate);
            description = FindViewById<TextView>(Resource.Id.description);
            adresse = FindViewById<TextView>(Resource.Id.adresse);
            site = FindViewById<TextView>(Resource.Id.site);

            image = FindViewById<ImageView>(Resource.Id.image);

            carteTxt = FindViewById<TextView>(Resource.Id.carteTxt);
            telTxt = FindViewById<TextView>(Resource.Id.telTxt);
            tel = FindViewById<TextView>(Resource.Id.tel);
            siteTxt = FindViewById<TextView>(Resource.Id.siteTxt);
            horairesTxt = FindViewById<TextView>(Resource.Id.horairesTxt);

            imageTel = FindViewById<ImageView>(Resource.Id.imageTel);
            imageMap = FindViewById<ImageView>(Resource.Id.imageMap);
            imageAgenda = FindViewById<ImageView>(Resource.Id.imageAgenda);
            imageAgenda.Click += OnAgendaClick;

            imageSite = FindViewById<ImageView>(Resource.Id.imageSite);
            imageSite.Click += OnSiteClick;

            baseLayout = FindViewById<LinearLayout>(Resource.Id.baseLayout);

            menuButton = FindViewById<Button>(Resource.Id.menuButton);
            menuButton.Click += OnMenuClick;

            telDetails = FindViewById<LinearLayout>(Resource.Id.telDetails);
            mapDetails = FindViewById<LinearLayout>(Resource.Id.mapDetails);
            siteDetails = FindViewById<LinearLayout>(Resource.Id.siteDetails);

            photoPrincipale = FindViewById<LinearLayout>(Resource.Id.photoPrincipale);
        }

        /// <summary>
        /// Does nothing when the event could not be read or SiteWeb is empty. The chooser lets the
        /// user pick the app that opens the URL.
        /// </summary>
        private void OnSiteClick(object sender, EventArgs e)
        {
            if (evmt != null && !string.IsNullOrEmpty(evmt.SiteWeb))
            {
                var uri = Android.Net.Uri.Parse(evmt.SiteWeb);
                var intent = new Intent(Intent.ActionView);
                intent.SetData(uri);
                var chooserIntent = Intent.CreateChooser(intent, "Open with");
                this.StartActivity(chooserIntent);
            }
        }

        private void OnAgendaClick(object sender, EventArgs e)
        {
            OnAddCalendar();
        }

        /// <summary>
        /// Only reachable after FillContent saw a non-empty Tel. ActionCall dials at once, without
        /// the dialer's confirmation, and needs the call permission at run time. The number is
        /// dialled with the international prefix 00228, while the screen shows "(+228)".
        /// </summary>
        private void OnPhoneClick(object sender, EventArgs e)
        {
            var intent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:00228" + evmt.Tel));
            this.StartActivity(intent);
        }

        /// <summary>
        /// Wraps the single title and GPS pair in a one-element list, the shape serialized into the
        /// "contenus" extra for the map activity.
        /// </summary>
        private void OnMapClick(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(OSMActivity));
            var content = new Contenu() { Titre = evmt.Title, Gps = evmt.Gps };

            var coord = content.Gps.Split(',');

            List<Contenu> list = new List<Contenu>();

            list.Add(content);
            
            var json = JsonConvert.SerializeObject(list);
            intent.PutExtra("contenus", json);
            this.StartActivity(intent);
        }

        private void OnMenuClick(object sender, EventArgs e)
        {
            // A new PopupMenu is built on every click; the handler is attached to that instance
            // only.
            PopupMenu menu = new PopupMenu(this, menuButton);
            menu.MenuInflater.Inflate(Resource.Menu.popup, menu.Menu);
            menu.MenuItemClick += OnMenuItemClick;
            menu.Show();
        }

        void OnMenuItemClick(object sender, PopupMenu.MenuItemClickEventArgs e)
        {
            var msg = e.Item.ToString();
            // Items are matched on their visible title text, so a change to the titles in the
            // popup menu resource stops these branches from matching.
            if (msg == "Ajouter à l'agenda")
                OnAddCalendar();
            else if (msg == "Partager" && evmt != null)
                OnShare();
        }
        /// <summary>
        /// The dialog and its handlers are created only once, so the handlers are not attached
        /// twice. The visibility checks below run on every opening, so an app installed or removed
        /// between openings is reflected.
        /// </summary>
        private void OnShare()
        {
            if (dialog == null)
            {
                dialog = new Dialog(this);
                dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
                dialog.SetContentView(Resource.Layout.dialog_share);
                dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.White));
                shareSms = dialog.FindViewById<LinearLayout>(Resource.Id.shareSms);
                shareMail = dialog.FindViewById<LinearLayout>(Resource.Id.shareMail);
                shareFb = dialog.FindViewById<LinearLayout>(Resource.Id.shareFb);
                shareWhatsapp = dialog.FindViewById<LinearLayout>(Resource.Id.shareWhatsapp);
                shareGp = dialog.FindViewById<LinearLayout>(Resource.Id.shareGp);

                separator1 = dialog.FindViewById<View>(Resource.Id.separator1);
                separator2 = dialog.FindViewById<View>(Resource.Id.separator2);
                separator3 = dialog.FindViewById<View>(Resource.Id.separator3);
                separator4 = dialog.FindViewById<View>(Resource.Id.separator4);
                separator5 = dialog.FindViewById<View>(Resource.Id.separator5);

                shareSms.Click += OnShareSmsClick;
                shareMail.Click += OnShareMailClick;
                shareFb.Click += OnShareFbClick;
                shareWhatsapp.Click += OnShareWhatsappClick;
                shareGp.Click += OnShareGPClick;
            }

            if (IsFbInstalled())
            {
                shareFb.Visibility = ViewStates.Visible;
                // Each app row hides and shows together with its separator, so no empty divider is
                // left where a row is gone.
                separator3.Visibility = ViewStates.Visible;
            }
            else
            {
                shareFb.Visibility = ViewStates.Gone;
                separator3.Visibility = ViewStates.Gone;
            }

            if (IsWhatsappInstalled())
            {
                shareWhatsapp.Visibility = ViewStates.Visible;
                separator4.Visibility = ViewStates.Visible;
            }
            else
            {
                shareWhatsapp.Visibility = ViewStates.Gone;
                separator4.Visibility = ViewStates.Gone;
            }

            if (IsGPInstalled())
            {
                shareGp.Visibility = ViewStates.Visible;
                separator5.Visibility = ViewStates.Visible;
            }
            else
            {
                shareGp.Visibility = ViewStates.Gone;
                separator5.Visibility = ViewStates.Gone;
            }

            dialog.Show();
        }

        /// <summary>
        /// Does nothing while evmt is null. The work runs on a thread-pool task because the
        /// calendar query and insert go through the content resolver; only the closing alert
        /// returns to the UI thread.
        /// </summary>
        private void OnAddCalendar()
        {
            if (evmt != null)
            {
                Task.Run(() =>
                {
                    var updated = false;

                    var ctz = TimeZone.CurrentTimeZone;
                    TimeZoneInfo systemZone = TimeZoneInfo.Local;
                    // Start and End are treated as UTC and converted to the device zone for the
                    // inserted row.
                    var start = TimeZoneInfo.ConvertTimeFromUtc(evmt.Start, systemZone);
                    var end = TimeZoneInfo.ConvertTimeFromUtc(evmt.End, systemZone);

                    var startYear = start.Year;
                    // The months are reduced by one before they reach Utils.GetDateTimeMS; the
                    // same convention is applied to the start, end and lookup dates.
                    var startMonth = start.Month - 1;
                    var startDay = start.Day;
                    var startHour = start.Hour;
                    var startMinute = start.Minute;

                    var endYear = end.Year;
                    var endMonth = end.Month - 1;
                    var endDay = end.Day;
                    var endHour = end.Hour;
                    var endMinute = end.Minute;


                    // The lookup window below is built from the unconverted Start and End fields,
                    // while the insert uses the converted values above.
                    var sYear = evmt.Start.Year;
                    var sMonth = evmt.Start.Month - 1;
                    var sDay = evmt.Start.Day;
                    var sHour = evmt.Start.Hour;
                    var sMinute = evmt.Start.Minute;

                    var eYear = evmt.End.Year;
                    var eMonth = evmt.End.Month - 1;
                    var eDay = evmt.End.Day;
                    var eHour = evmt.End.Hour;
                    var eMinute = evmt.End.Minute;

                    var uri = Android.Provider.CalendarContract.Events.ContentUri;
                    string[] projection = new String[] { CalendarContract.Events.InterfaceConsts.Id, CalendarContract.Events.InterfaceConsts.Dtstart, CalendarContract.Events.InterfaceConsts.Dtend, CalendarContract.Events.InterfaceConsts.Title };
                    // Lists the calendar instances in the window; a row whose title (column 3 of
                    // the projection) equals the event title counts as already present, and then
                    // nothing is inserted.
                    ICursor oldevents = CalendarContract.Instances.Query(ContentResolver, projection, Utils.GetDateTimeMS(sYear, sMonth, sDay, sHour, sMinute), Utils.GetDateTimeMS(eYear, eMonth, eDay, eHour, eMinute));

                    while (oldevents.MoveToNext())
                    {
                        var oldTitle = oldevents.GetString(3);
                        if (evmt.Title == oldTitle)
                        {
                            updated = true;
                            break;
                        }
                    }
                    // The cursor is closed whether or not a match was found, since the loop only
                    // breaks out and never returns.
                    oldevents.Close();

                    if (!updated)
                    {
                        ContentValues eventValues = new ContentValues();
                        eventValues.Put(CalendarContract.Events.InterfaceConsts.CalendarId, 1); // id, We need to choose from our mobile for primary its 1
                        eventValues.Put(CalendarContract.Events.InterfaceConsts.Title, evmt.Title);
                        eventValues.Put(CalendarContract.Events.InterfaceConsts.Description, evmt.Description);

                        eventValues.Put(CalendarContract.Events.InterfaceConsts.Dtstart, Utils.GetDateTimeMS(startYear, startMonth, startDay, startHour, startMinute));
                        eventValues.Put(CalendarContract.Events.InterfaceConsts.Dtend, Utils.GetDateTimeMS(endYear, endMonth, endDay, endHour, endMinute));
                        // Both time zone columns get the id of systemZone, the same zone used to
                        // convert start and end.
                        eventValues.Put(CalendarContract.Events.InterfaceConsts.EventTimezone, systemZone.Id);
                        eventValues.Put(CalendarContract.Events.InterfaceConsts.EventEndTimezone, systemZone.Id);

                        // add to the calendar
                        ContentResolver.Insert(Android.Provider.CalendarContract.Events.ContentUri, eventValues);
                    }

                    // The confirmation is shown in both cases, whether the event was inserted or a
                    // row with the same title was already there.
                    RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(this).SetMessage("L'évènement a bien été enregistré dans ton agenda").Show();
                    });
                });
            }
        }

        /// <summary>
        /// GetPackageInfo throws when the package is not installed; the bare catch counts any
        /// exception as "not installed". IsWhatsappInstalled and IsGPInstalled work the same way
        /// with their own package names.
        /// </summary>
        public bool IsFbInstalled()
        {
            bool appInstalled = true;
            try
            {
                PackageManager.GetPackageInfo("com.facebook.katana", PackageInfoFlags.MetaData);
            }
            catch
            {
                appInstalled = false;
            }

            return appInstalled;
        }

        public bool IsWhatsappInstalled()
        {
            bool appInstalled = true;
            try
            {
                PackageManager.GetPackageInfo("com.whatsapp", PackageInfoFlags.MetaData);
            }
            catch
            {
                appInstalled = false;
            }

            return appInstalled;
        }

        public bool IsGPInstalled()
        {
            bool appInstalled = true;
            try
            {
                PackageManager.GetPackageInfo("com.google.android.apps.plus.phone.UrlGatewayActivity", PackageInfoFlags.MetaData);
            }
            catch
            {
                appInstalled = false;
            }

            return appInstalled;
        }

        /// <summary>
        /// Called only from the share dialog, which OnShare opens only when evmt is set. The
        /// message follows the same two-day rule as the screen in FillContent, switching to the "Du
        /// … au …" form for longer events.
        /// </summary>
        public void OnShareSmsClick(object sender, EventArgs e)
        {
            dialog.Dismiss();

            var shareBody = "Cet évènement pourrait vous intéresser : " + evmt.Title;
            shareBody = shareBody + "\nAdresse : " + evmt.Adresse;
            if (!string.IsNullOrEmpty(evmt.Tel))
                shareBody = shareBody + "\nTel : " + evmt.Tel;
            if ((evmt.End - evmt.Start).TotalDays < 2)
                shareBody = shareBody + "\nDate : " + Utils.UpperCaseFirst(evmt.Start.ToLongDateString()) + " de " + evmt.Start.ToShortTimeString() + " à " + evmt.End.ToShortTimeString();
            else
                shareBody = shareBody + "\nDates : Du " + Utils.UpperCaseFirst(evmt.Start.ToLongDateString()) + " à " + evmt.Start.ToShortTimeString() + " au " + evmt.End.ToLongDateString() + " à " + evmt.End.ToShortTimeString();

            shareBody += "\n\nPartagé via l'application Android Olayi";

            try
            {
                Intent smsIntent = new Intent(Intent.ActionView);
                smsIntent.PutExtra("sms_body", shareBody);
                // The mms-sms type with an sms_body extra asks a messaging app to open a draft; if
                // no activity can handle it, StartActivity throws and the generic alert is shown.
                smsIntent.SetType("vnd.android-dir/mms-sms");
                this.StartActivity(smsIntent);
            }
            catch (Exception)
            {
                var msgg = "Une erreur est survenue, veuillez réessayer plus tard";
                new AlertDialog.Builder(this).SetMessage(msgg).Show();
            }
        }

        /// <summary>
        /// Unlike the SMS text, the mail body adds the description and always uses the single-date
        /// form, even for events of two days or more.
        /// </summary>
        public void OnShareMailClick(object sender, EventArgs e)
        {
            dialog.Dismiss();


            var shareBody = "Cet évènement pourrait vous intéresser : " + evmt.Title;
            shareBody = shareBody + "\n\n" + evmt.Description;
            shareBody = shareBody + "\n\nAdresse : " + evmt.Adresse;
            if (!string.IsNullOrEmpty(evmt.Tel))
                shareBody = shareBody + "\n\nTel : " + evmt.Tel;
            shareBody = shareBody + "\n\nDate : " + Utils.UpperCaseFirst(evmt.Start.ToLongDateString()) + " de " + evmt.Start.ToShortTimeString() + " à " + evmt.End.ToShortTimeString();

            shareBody += "\n\nPartagé via l'application Android Olayi";

            string subject = "Evènement - " + evmt.Title;

            Intent emailIntent = new Intent(Intent.ActionSend);
            // The message/rfc822 type limits the chooser to apps that handle mail.
            emailIntent.SetType("message/rfc822");
            emailIntent.PutExtra(Intent.ExtraSubject, subject);
            emailIntent.PutExtra(Intent.ExtraText, shareBody);
            try
            {
                this.StartActivity(Intent.CreateChooser(emailIntent, "Send mail..."));
            }
            catch (Exception)
            {
                var msgg = "Une erreur est survenue, veuillez réessayer plus tard";
                new AlertDialog.Builder(this).SetMessage(msgg).Show();
            }

        }

        /// <summary>
        /// The body leaves out the introductory sentence. The intent is bound to the package
        /// checked in IsFbInstalled and started directly, without a chooser or a catch.
        /// </summary>
        public void OnShareFbClick(object sender, EventArgs e)
        {
            dialog.Dismiss();

            var shareBody = evmt.Title;
            shareBody = shareBody + "\n\n" + evmt.Description;
            shareBody = shareBody + "\n\nAdresse : " + evmt.Adresse;
            if (!string.IsNullOrEmpty(evmt.Tel))
                shareBody = shareBody + "\n\nTel : " + evmt.Tel;
            shareBody = shareBody + "\n\nDate : " + Utils.UpperCaseFirst(evmt.Start.ToLongDateString()) + " de " + evmt.Start.ToShortTimeString() + " à " + evmt.End.ToShortTimeString();

            shareBody += "\n\nPartagé via l'application Android Olayi";

            Intent waIntent = new Intent(Intent.ActionSend);
			waIntent.PutExtra(Intent.ExtraText, shareBody);
			waIntent.SetType("text/plain");
			waIntent.SetPackage("com.facebook.katana");

            this.StartActivity(waIntent);
        }

        /// <summary>
        /// Same body as the mail text, sent as plain text to the package checked in
        /// IsWhatsappInstalled, through a chooser.
        /// </summary>
        public void OnShareWhatsappClick(object sender, EventArgs e)
        {
            dialog.Dismiss();

            var shareBody = "Cet évènement pourrait vous intéresser : " + evmt.Title;
            shareBody = shareBody + "\n\n" + evmt.Description;
            shareBody = shareBody + "\n\nAdresse : " + evmt.Adresse;
            if (!string.IsNullOrEmpty(evmt.Tel))
                shareBody = shareBody + "\n\nTel : " + evmt.Tel;
            shareBody = shareBody + "\n\nDate : " + Utils.UpperCaseFirst(evmt.Start.ToLongDateString()) + " de " + evmt.Start.ToShortTimeString() + " à " + evmt.End.ToShortTimeString();

            shareBody += "\n\nPartagé via l'application Android Olayi";


            Intent waIntent = new Intent(Intent.ActionSend);
            waIntent.PutExtra(Intent.ExtraText, shareBody);
            waIntent.SetType("text/plain");
            waIntent.SetPackage("com.whatsapp");

            this.StartActivity(Intent.CreateChooser(waIntent, "Share"));
        }

        /// <summary>
        /// Same layout as OnShareFbClick's body, but sent through a chooser with the package name
        /// used in IsGPInstalled.
        /// </summary>
        public void OnShareGPClick(object sender, EventArgs e)
        {
            dialog.Dismiss();

            var shareBody = evmt.Title;
            shareBody = shareBody + "\n\n" + evmt.Description;
            shareBody = shareBody + "\n\nAdresse : " + evmt.Adresse;
            if(!string.IsNullOrEmpty(evmt.Tel))
            shareBody = shareBody + "\n\nTel : " + evmt.Tel;
            shareBody = shareBody + "\n\nDate : " + Utils.UpperCaseFirst(evmt.Start.ToLongDateString()) + " de " + evmt.Start.ToShortTimeString() + " à " + evmt.End.ToShortTimeString();
            
            shareBody += "\n\nPartagé via l'application Android Olayi";

            Intent gpIntent = new Intent(Intent.ActionSend);
            gpIntent.PutExtra(Intent.ExtraText, shareBody);
            gpIntent.SetType("text/plain");
            gpIntent.SetPackage("com.google.android.apps.plus.phone.UrlGatewayActivity");

            this.StartActivity(Intent.CreateChooser(gpIntent, "Share"));
        }

        /// <summary>
        /// Reports a view to the server at most once per event per 24 hours. The "eventsViews"
        /// setting holds a JSON map from event id to the UTC time of the last report.
        /// </summary>
        private async void AddView()
        {
            try
            {
                var jsonViews = Utils.GetSetting("eventsViews");
                if (string.IsNullOrEmpty(jsonViews))
                {
                    // First view ever: the map is created with this event alone.
                    var dic = new Dictionary<int, DateTime> { { evmt.Id, DateTime.UtcNow } };

                    var json = JsonConvert.SerializeObject(dic);
                    // The setting is saved before the server call, so if the call fails the time
                    // is still recorded and no new report is sent until a day has passed.
                    Utils.SaveSetting("eventsViews", json);

                    await ContentControl.AddEventView(evmt.Id);
                }
                else
                {
                    var views = JsonConvert.DeserializeObject<Dictionary<int, DateTime>>(jsonViews);
                    if (views.ContainsKey(evmt.Id))
                    {
                        // Example: if the last report was 20 hours ago, that is about 0.83 days,
                        // so nothing is sent or saved; after 25 hours the time is replaced and the
                        // view is reported again.
                        if ((DateTime.UtcNow - views[evmt.Id]).TotalDays >= 1)
                        {
                            views[evmt.Id] =  DateTime.UtcNow;

                            var json = JsonConvert.SerializeObject(views);
                            Utils.SaveSetting("eventsViews", json);

                            await ContentControl.AddEventView(evmt.Id);
                        }
                    }
                    else
                    {
                        // An event not yet in the map is added and reported at once.
                        views.Add(evmt.Id, DateTime.UtcNow);

                        var json = JsonConvert.SerializeObject(views);
                        Utils.SaveSetting("eventsViews", json);

                        await ContentControl.AddEventView(evmt.Id);
                    }
                }
            }
            catch (Exception)
            {
                // The view count is the server's alone: a report that cannot be sent is not the
                // user's concern.
            }
        }

        /// <summary>
        /// Picasso target that paints the downloaded bitmap as the background of a LinearLayout,
        /// which a plain ImageView target could not do.
        /// </summary>
        private class LoaderTarget : Java.Lang.Object, ITarget
        {
            public LinearLayout layout;

            public LoaderTarget(LinearLayout lyt)
            {
                this.layout = lyt;
            }

            /// <summary>
            /// A failed download leaves the layout's background unchanged.
            /// </summary>
            public void OnBitmapFailed(Drawable p0)
            {
            }

            public void OnBitmapLoaded(Bitmap p0, Picasso.LoadedFrom p1)
            {
                layout.SetBackgroundDrawable(new BitmapDrawable(p0));
                // An alpha of 80 out of 255 shows the photo at about 31% opacity behind the
                // content.
                layout.Background.Alpha = 80;
            }

            /// <summary>
            /// No placeholder is set before the load starts.
            /// </summary>
            public void OnPrepareLoad(Drawable p0)
            {
            }
        }
    }
}
