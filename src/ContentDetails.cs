/*
 * Shows the details of one place and the actions around it: calling, opening the site, the map,
 * reviews, photos, events, favourites, sharing and suggesting changes. OnCreate inflates the
 * layout, binds every view in LoadComponents, then FillContent gets the place either from a JSON
 * extra or from the server by id and writes it into the views. The place and its id live in the
 * contenu and contentId fields, which every handler below reads and which LoadMarks, LoadPhotos
 * and LoadEvents extend with server lists once FillContent starts them. Local settings hold the
 * recently seen places, the view-report times, the favourites list and the "newMarks" flag that
 * makes OnResume reload the reviews.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Util;
using Newtonsoft.Json;
using System.Linq;
using Android.Views;
using Android.Net;
using Android.Provider;
using System.Net.Http;
using System.Net.Http.Headers;
using Square.Picasso;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace MivaTec
{
    /// <summary>
    /// Registers the activity with Android through this attribute and keeps the screen in portrait.
    /// </summary>
    [Activity(Label = "MivaTec", Theme = "@style/AppBaseTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
    public class ContentDetails : Activity
    {
        /// <summary>
        /// Null until FillContent has read the place; OnResume and OnWindowFocusChanged test it
        /// because FillContent can still be waiting on the server when they run.
        /// </summary>
        Contenu contenu = null;
        /// <summary>
        /// Copy of contenu.Id, used as the key in the "lastSeen" and "contentsViews" settings, for
        /// the favourite checks and in every server call.
        /// </summary>
        int contentId;
        TextView tv_title;
        TextView tv_adresse;
        TextView tv_des;
        TextView tv_avis;
        /// <summary>
        /// Despite the prefix these two are ImageViews: FillContent puts a drawable in them for the
        /// price level and for the average rating.
        /// </summary>
        ImageView tv_prix;
        ImageView tv_note;
        TextView tv_indics;
        TextView tv_titreIndics;
        TextView tv_noAvis;
        TextView tv_tel;
        TextView tv_site;
        ImageView tv_imagePin;
        TextView tv_rubrique;
        TextView tv_horaires;
        TextView tv_openClose;
        LinearLayout mapLayout;
        RelativeLayout autresAvis;
        RelativeLayout ajoutAvis;
        RelativeLayout ajoutPhoto;
        LinearLayout telPart;
        LinearLayout horairesPart;
        LinearLayout sitePart;
        RelativeLayout telPartSmall;
        RelativeLayout sitePartSmall;
        RelativeLayout mapPartSmall;
        LinearLayout editMessage;
        LinearLayout photoPrincipale;
        LinearLayout galleryLayout;
        LinearLayout galleryEventLayout;
        TextView editMessageText;
        TextView noPhoto;
        TextView noEvent;
        LinearLayout detailsLAL;
        ImageView detailsUserImage;
        ImageView detailsLNote;
        TextView detailsLAvis;
        TextView detailsUserLogin;
        TextView detailsNoteDate;
        TextView telTxt;
        TextView mapTxt;
        TextView siteTxt;
        View separator1;
        View separator2;
        View separator3;
        View separator4;
        View separator5;
        Button commentButton;
        Button menuButton;
        ImageView phoneButton;
        ImageView siteButton;
        ImageView favIcon;
        ImageView fullSize;
        /// <summary>
        /// Share dialog, built on the first HandleShare call and reused afterwards; the share
        /// handlers dismiss it.
        /// </summary>
        Dialog dialog;
        /// <summary>
        /// Full-size photo dialog, built on the first thumbnail click; fullSize is the image view
        /// inside it.
        /// </summary>
        Dialog photoDialog;
        LinearLayout shareSms;
        LinearLayout shareMail;
        LinearLayout shareFb;
        LinearLayout shareWhatsapp;
        LinearLayout shareGp;
        /// <summary>
        /// Set in OnPause and cleared at the end of OnResume, so OnResume can tell a return to the
        /// screen from the first resume after OnCreate.
        /// </summary>
        bool isPaused;
        /// <summary>
        /// Read as a guard in OnWindowFocusChanged before the main photo is requested.
        /// </summary>
        bool isLoaded;
        TGProgressDialog progressDialog;
        /// <summary>
        /// Holds the current LoaderTarget referenced while Picasso loads into it.
        /// </summary>
        LoaderTarget target;

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
            // The layout must be inflated before LoadComponents, as FindViewById only searches the
            // views set here.
            SetContentView (Resource.Layout.ContentDetailsLayout);
            progressDialog = TGProgressDialog.ctor(this, "Chargement...");
            var myIntent = this.Intent;
            // LoadComponents has to run before FillContent, which writes into the views and
            // attaches handlers to them.
            LoadComponents();
            // FillContent is async void, so OnCreate returns before a server fetch ends and
            // contenu may still be null in OnResume and OnWindowFocusChanged.
            FillContent(myIntent);

        }

        protected override void OnPause ()
        {
            isPaused = true;
            base.OnPause ();
            // Paired with OnStart in OnResume, so location updates run only while this screen is
            // in front.
            LocationHelper.Instance.OnPause();
        }

        protected override void OnResume ()
        {
            base.OnResume ();
            LocationHelper.Instance.OnStart();
            // LoadMarks stores "false" here after a successful load, so the reviews are fetched
            // again only when the setting reads "true" on a resume that follows a pause.
            string newMarks = Utils.GetSetting("newMarks");
            // The isPaused test leaves out the first resume, where FillContent already calls
            // LoadMarks.
            if (isPaused && !string.IsNullOrEmpty(newMarks) && newMarks == "true")
            {
                LoadMarks();                      
            }
            // While FillContent still waits for the server there is no place to note yet; it
            // notes it itself once read.
            if (contenu != null)
            {
                HandleLastSeen();
            }
            // Cleared only after the checks above have read it.
            isPaused = false;
        }

        public override void OnWindowFocusChanged (bool hasFocus)
        {
            // Window focus comes after layout, so photoPrincipale has a measured width and height
            // here to size the image request.
            base.OnWindowFocusChanged (hasFocus);
            if ((!isLoaded) && (contenu != null))
            {
                // The category icon is the fallback picture when the place has no main photo; with
                // neither nothing is loaded.
                if (!string.IsNullOrEmpty(contenu.PhotoPrincipale) || !string.IsNullOrEmpty(contenu.Rubrique.Icon))
                {
                    isLoaded = false;
                    string Image = !string.IsNullOrEmpty(contenu.PhotoPrincipale) ? contenu.PhotoPrincipale : contenu.Rubrique.Icon;
                    // A new target is created on each call; the field keeps it alive, as Picasso
                    // holds its targets only weakly.
                    target = new LoaderTarget(photoPrincipale);
                    // Resize to the box size and CenterCrop fill the whole layout, cropping what
                    // overflows; LoaderTarget then sets the bitmap as the layout's background.
                    Picasso.With(this).Load(Image).Resize(photoPrincipale.Width, photoPrincipale.Height).CenterCrop().Into(target);
                }
            }
        }

        private async void FillContent(Intent myIntent)
		{
			try
			{
                // Two ways in: a "contenu" extra holds the full place as JSON and needs no server
                // call, while a "contenuId" extra holds only the id as a string. With neither key
                // contenu stays null, and the first read of it below throws into the catch, which
                // shows the error.
                if (myIntent.Extras.ContainsKey("contenu"))
				{
                    string contenuJsonString = myIntent.GetStringExtra("contenu");
                    contenu = Newtonsoft.Json.JsonConvert.DeserializeObject<Contenu>(contenuJsonString);
                    contentId = contenu.Id;
				}

                else if (myIntent.Extras.ContainsKey("contenuId"))
                {
                    // The progress dialog is shown only on the server path; the catch also
                    // dismisses it if the fetch throws.
                    progressDialog.Show();
                    int nbId = int.Parse(myIntent.GetStringExtra("contenuId"));
                    List<int> ids = new List<int>();
                    ids.Add(nbId);
                    // The id is wrapped in a one-element list because the server call takes a
                    // list; First() throws on an empty answer, which ends in the catch.
                    List<Contenu> reussites = await ContentControl.GetContentsFromIds(ids);
                    contenu = reussites.First();
                    contentId = contenu.Id;
                    progressDialog.Dismiss();
                }

                //Map
                if (!string.IsNullOrEmpty(contenu.Gps))
                {
                    tv_imagePin.SetImageResource(Resource.Drawable.localisation);
                    mapLayout.Click += OnPinClick;
                    mapTxt.SetTextColor(Android.Graphics.Color.DarkGreen);
                }
                else
                {
                    mapTxt.SetTextColor(Android.Graphics.Color.Gray);
                    tv_imagePin.SetImageResource(Resource.Drawable.localisationGris);
                }

                tv_title.Text = contenu.Titre;

                // Builds "district - address" and appends " - indications" only when there are
                // some, e.g. "A - B - C".
                tv_adresse.Text = contenu.Quartier.Nom + " - " + contenu.Adresse;
                if(!string.IsNullOrEmpty(contenu.Indications))
                {
                    tv_adresse.Text = tv_adresse.Text + " - " + contenu.Indications;
                }

                tv_des.Text = contenu.Description;
                tv_avis.Text = contenu.NbAvis + " avis";
                tv_rubrique.Text = contenu.Rubrique.Titre;
                // A place without its own photo gets a dimmed background at alpha 80 out of 255,
                // the same level LoaderTarget uses after a photo loads.
                if(string.IsNullOrEmpty(contenu.PhotoPrincipale))
                {
                    photoPrincipale.Background.Alpha = 80;
                }

                //Call
                if (!string.IsNullOrEmpty(contenu.Telephone))
                {
                    // The raw number is grouped in pairs by HandlePhone, e.g. "90123456" is shown
                    // as "(+228) 90 12 34 56 ".
                    tv_tel.Text = "(+228) " + HandlePhone(contenu.Telephone);
                    phoneButton.SetImageResource(Resource.Drawable.callblue);
                    // The call handler is attached only when there is a number, so the grey icon
                    // does nothing on tap.
                    phoneButton.Click += OnPhoneClick;
                    telPartSmall.Visibility = ViewStates.Visible;
                    telTxt.SetTextColor(Android.Graphics.Color.DarkGreen);
                }
                else
                {
                    telTxt.SetTextColor(Android.Graphics.Color.Gray);
                    phoneButton.SetImageResource(Resource.Drawable.callgris);
                    telPartSmall.Visibility = ViewStates.Gone;
                }

                //Website
                if (!string.IsNullOrEmpty(contenu.SiteWeb))
                {
                    // The address is shown as stored; OnSiteClick adds a scheme only when the link
                    // is opened.
                    tv_site.Text = contenu.SiteWeb;
                    siteButton.Click += OnSiteClick;
                    siteButton.SetImageResource(Resource.Drawable.siteblue);
                    sitePartSmall.Visibility = ViewStates.Visible;
                    siteTxt.SetTextColor(Android.Graphics.Color.DarkGreen);
                }
                else
                {
                    siteTxt.SetTextColor(Android.Graphics.Color.Gray);
                    siteButton.SetImageResource(Resource.Drawable.sitegris);
                }

                //Hours
                if(contenu.Horaires != null && contenu.Horaires.Any())
                {
                    // IsOpen is read with .Value, so this branch expects the server to set it
                    // whenever hours are present; a null would throw into the catch. Without hours
                    // the hours part is left as the layout has it.
                    tv_horaires.Text = HandleHoraires(contenu.Horaires);
                    if(contenu.IsOpen.Value)
                    {
                        tv_openClose.SetTextColor(Android.Graphics.Color.Green);
                        tv_openClose.Text = "Ouvert".ToUpper();
                    }
                    else
                    {
                        tv_openClose.SetTextColor(Android.Graphics.Color.Red);
                        tv_openClose.Text = "fermé".ToUpper();
                    }
                    horairesPart.Visibility = ViewStates.Visible;
                }

                //Favori
                if(Utils.IsFavorite(contentId))
                {
                    favIcon.Visibility = ViewStates.Visible;
                }
                else
                {
                    favIcon.Visibility = ViewStates.Gone;
                }

                // The prompt to complete the place appears only for incomplete places, and stays
                // on unless the stored "params" JSON dictionary holds "isTips" set to exactly
                // "false"; a missing setting or key keeps it on.
                if(contenu.IsContentComplete == false)
                {
                    bool isTips = true;
                    string paramJson = Utils.GetSetting("params");
                    if(!string.IsNullOrEmpty(paramJson))
                    {
                        Dictionary<string, string> param = JsonConvert.DeserializeObject<Dictionary<string, string>>(paramJson);
                        if(param.ContainsKey("isTips"))
                        {
                            if(param["isTips"] == "false")
                            {
                                isTips = false;
                            }
                        }
                    }

                    if(isTips)
                    {
                        editMessage.Visibility = ViewStates.Visible;
                    }
                }

                // Ratings 0 to 5 each map to a star drawable; any other value leaves the image the
                // layout gives.
                if(contenu.NoteMoyenne == 1)
                {
                    tv_note.SetImageResource(Resource.Drawable.listee);
                }
                else if(contenu.NoteMoyenne == 2)
                {
                    tv_note.SetImageResource(Resource.Drawable.listeu);
                }
                else if(contenu.NoteMoyenne == 3)
                {
                    tv_note.SetImageResource(Resource.Drawable.listetr);
                }
                else if(contenu.NoteMoyenne == 4)
                {
                    tv_note.SetImageResource(Resource.Drawable.listeq);
                }
                else if(contenu.NoteMoyenne == 5)
                {
                    tv_note.SetImageResource(Resource.Drawable.listec);
                }
                else if(contenu.NoteMoyenne == 0)
                {
                    tv_note.SetImageResource(Resource.Drawable.zerostar);
                }
                // The price object carries its own drawable id.
                tv_prix.SetImageResource(contenu.Price.ResourceId);

                // Noted here because OnResume skips it while contenu is still null.
                HandleLastSeen();
                // These four are async void and are not awaited: they run side by side, each fills
                // its own views when its answer comes, and each shows its own error, so a failing
                // one does not stop the others.
                LoadMarks();
                LoadPhotos();
                LoadEvents();
                AddView();
            }
            catch (Exception ex)
			{
                string errorMessage = Utils.HandleExceptionMessage(ex);
                progressDialog.Dismiss();
                new AlertDialog.Builder(this).SetMessage(errorMessage).Show();
			}
		}

        /// <summary>
        /// Groups the hours by their day string, groups following the order in which each day
        /// string first appears, and sorts each group by start hour. Each slot is "Hh MM à Hh MM",
        /// with minutes padded to two digits and hours not padded; slots are joined by " -" and the
        /// trailing dash is trimmed. Example: one group "Lun-Ven" with 14:30-18:00 and 8:00-12:00
        /// gives "Lun-Ven : 8h00 à 12h00 - 14h30 à 18h00 " followed by a newline.
        /// </summary>
        private string HandleHoraires(List<Horaire> horaires)
        {
            string horairesFini = string.Empty;
            horaires.GroupBy(p => p.DaysString).Select(q => new { Jours = q.Key, Hor = q.ToList()}).ToList().ForEach(hg => {                
                string Jour = hg.Jours;
                // The sort reads only the hour, so two slots starting in the same hour keep their
                // input order.
                List<Horaire> Hor = hg.Hor.OrderBy(p => p.Start.Hours).ToList();

                horairesFini += Jour + " :";
                Hor.ForEach(t => {
                    string start = t.Start.Hours.ToString();
                    string end = t.End.Hours.ToString();

                    string startMinute = t.Start.Minutes.ToString("00");

                    string endMinute = t.End.Minutes.ToString("00");

                    horairesFini += " " + start + "h" + startMinute + " à " + end + "h" + endMinute + " -";
                });
                // Trim removes only dashes, not the space before them; since each earlier group
                // ends with a newline, only this group's last dash goes.
                horairesFini = horairesFini.Trim(new char[]{'-'}) + "\n" ;
            });

            return horairesFini;
        }

        /// <summary>
        /// Inserts a space after every second character, counting characters, not digits.
        /// "90123456" gives "90 12 34 56 " with a trailing space; an odd length such as "12345"
        /// gives "12 34 5"; an empty string gives an empty string.
        /// </summary>
        private string HandlePhone(string phone)
        {
            string HandledPhone = string.Empty;
            int k = 0;
            for(int i = 0; i < phone.Length; i++)
            {
                HandledPhone = HandledPhone + phone[i].ToString();
                k = k + 1;
                if(k == 2)
                {
                    HandledPhone = HandledPhone + " ";
                    k = 0;
                }
            }

            return HandledPhone;
        }

        /// <summary>
        /// Binds the fields to the views of ContentDetailsLayout and attaches the handlers that do
        /// not depend on the place's data; the phone, site and map handlers are attached later in
        /// FillContent only when the data exists.
        /// </summary>
        private void LoadComponents()
        {
            tv_title = FindViewById<TextView>(Resource.Id.detailsTitleText);
            tv_adresse = FindViewById<TextView>(Resource.Id.detailsAdresse);
            tv_rubrique = FindViewById<TextView>(Resource.Id.detailsRubrique);
            tv_des = FindViewById<TextView>(Resource.Id.detailsDescription);
            tv_avis = FindViewById<TextView>(Resource.Id.detailsAvisNumber);
            tv_note = FindViewById<ImageView>(Resource.Id.detailsNote);
            tv_prix = FindViewById<ImageView>(Resource.Id.iconPrice);
            tv_noAvis = FindViewById<TextView>(Resource.Id.noAvis);
            tv_tel = FindViewById<TextView>(Resource.Id.phoneText);
            tv_site = FindViewById<TextView>(Resource.Id.siteText);
            tv_horaires = FindViewById<TextView>(Resource.Id.hours);
            tv_openClose = FindViewById<TextView>(Resource.Id.openClose);
            siteTxt = FindViewById<TextView>(Resource.Id.siteTextTxt);
            mapTxt = FindViewById<TextView>(Resource.Id.mapTextTxt);
            telTxt = FindViewById<TextView>(Resource.Id.telTextTxt);

            ajoutPhoto = FindViewById<RelativeLayout>(Resource.Id.ajoutPhoto);
            ajoutPhoto.Click += OnAjoutPhotoClick;

            editMessage = FindViewById<LinearLayout>(Resource.Id.editMessage);
            editMessageText = FindViewById<TextView>(Resource.Id.editMessageText);
            // The font file is read from the app's assets on each call.
            editMessageText.Typeface = Typeface.CreateFromAsset(Assets, "Fonts/customTitle.ttf");
            editMessageText.Text = "Tu peux gagner des points en complétant les informations de cet établissement !";

            tv_imagePin = FindViewById<ImageView>(Resource.Id.imagePin);
            mapLayout = FindViewById<LinearLayout>(Resource.Id.maplayout);
            autresAvis = FindViewById<RelativeLayout>(Resource.Id.autreAvis);
            ajoutAvis = FindViewById<RelativeLayout>(Resource.Id.ajoutAvis);
            ajoutPhoto = FindViewById<RelativeLayout>(Resource.Id.ajoutPhoto);
            telPart = FindViewById<LinearLayout>(Resource.Id.telPart);
            sitePart = FindViewById<LinearLayout>(Resource.Id.sitePart);
            telPartSmall = FindViewById<RelativeLayout>(Resource.Id.telPartSmall);
            mapPartSmall = FindViewById<RelativeLayout>(Resource.Id.mapPartSmall);
            sitePartSmall = FindViewById<RelativeLayout>(Resource.Id.sitePartSmall);
            horairesPart = FindViewById<LinearLayout>(Resource.Id.hoursPart);
            // Both the add-review area and commentButton open the same AddMark screen.
            autresAvis.Click += OnAutresAvisClick;
            ajoutAvis.Click += OnAjoutAvisClick;

            detailsLAL = FindViewById<LinearLayout>(Resource.Id.lastAvisLayout);
            photoPrincipale = FindViewById<LinearLayout>(Resource.Id.photo_principale_lay);
            detailsUserImage = FindViewById<ImageView>(Resource.Id.detailsUserImage);
            detailsLNote = FindViewById<ImageView>(Resource.Id.detailsLNote);
            detailsLAvis = FindViewById<TextView>(Resource.Id.detailsAvis);
            detailsUserLogin = FindViewById<TextView>(Resource.Id.detailsUserLogin);
            detailsNoteDate = FindViewById<TextView>(Resource.Id.detailsNoteDate);

            commentButton = FindViewById<Button>(Resource.Id.commentButton);
            commentButton.Click += OnAjoutAvisClick;

            phoneButton = FindViewById<ImageView>(Resource.Id.phoneImage);
            siteButton = FindViewById<ImageView>(Resource.Id.imageSite);
            menuButton = FindViewById<Button>(Resource.Id.menuButton);
            menuButton.Click += OnMenuClick;
            favIcon = FindViewById<ImageView>(Resource.Id.favoriLayout);

            noPhoto = FindViewById<TextView>(Resource.Id.noPhoto);
            noEvent = FindViewById<TextView>(Resource.Id.noEvent);
            galleryLayout = FindViewById<LinearLayout>(Resource.Id.galleryLayout);
            galleryEventLayout = FindViewById<LinearLayout>(Resource.Id.galleryEventLayout);
        }

        /// <summary>
        /// Opens the edit screen with the place as JSON and "orign" set to "photo"; OnUpdateClick
        /// opens the same screen with "update".
        /// </summary>
        void OnAjoutPhotoClick (object sender, EventArgs e)
        {
            string contenuJsonString = JsonConvert.SerializeObject(contenu);
            Intent intent = new Intent(this, typeof(UpdateContentActivity));
            intent.PutExtra("contenu", contenuJsonString);
            intent.PutExtra("orign", "photo");
            this.StartActivity(intent);
        }
	
        /// <summary>
        /// Keeps in the "lastSeen" setting a dictionary from place id to the local time it was last
        /// shown, capped at 10 entries. Showing a place already listed only moves its time, while
        /// an 11th place pushes out the one seen longest ago. Example: ten stored ids, a new one is
        /// opened, the count reaches 11, the oldest time is removed and ten remain.
        /// </summary>
        void HandleLastSeen()
        {
            string lastSeen = Utils.GetSetting("lastSeen");
            if(string.IsNullOrEmpty(lastSeen))
            {
                string lastSeenJson = JsonConvert.SerializeObject(new Dictionary<int, DateTime>{{contentId,DateTime.Now}});
                Utils.SaveSetting("lastSeen", lastSeenJson);
            }
            else
            {
                Dictionary<int, DateTime> lastSeendDic = JsonConvert.DeserializeObject<Dictionary<int, DateTime>>(lastSeen);
                // The current place is set to now before trimming, so it is the newest entry and
                // is never the one removed.
                lastSeendDic[contentId] = DateTime.Now;
                if(lastSeendDic.Count > 10)
                {
                    DateTime minDate = lastSeendDic.Values.OrderBy(v => v).First();
                    // If several entries share the oldest time, the first one found is removed.
                    int idMin = lastSeendDic.Where(s => s.Value == minDate).Select(q => q.Key).First();
                    lastSeendDic.Remove(idMin);
                }
                string lastSeenJson = JsonConvert.SerializeObject(lastSeendDic);
                Utils.SaveSetting("lastSeen", lastSeenJson);

            }
        }

        /// <summary>
        /// Handles a tap on any gallery thumbnail; the thumbnail's tag holds the photo URL that
        /// FillPhotos stored.
        /// </summary>
        void OnPhotoClick (object sender, System.EventArgs e)
        {
            if(photoDialog == null)
            {
                photoDialog = new Dialog(this);
                photoDialog.RequestWindowFeature(1);
                photoDialog.SetContentView(Resource.Layout.photoView);
                photoDialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.White));
                fullSize = photoDialog.FindViewById<ImageView>(Resource.Id.picture_full_size);
            }

            ImageView imageView = (ImageView) sender;
            Drawable image = imageView.Drawable;
            // A thumbnail whose image has not come (yet) has no size to follow.
            if(image == null)
            {
                return;
            }
            // The tag is passed through Html.FromHtml so HTML entities in URLs from the server
            // (such as &amp;) become plain characters before loading.
            string path = Android.Text.Html.FromHtml(imageView.Tag.ToString()).ToString();

            // The full image is as wide as the screen less 10 pixels, and its height keeps the
            // thumbnail's aspect ratio. Example: a 720-pixel screen and a 400 by 300 drawable give
            // width 710, scale 0.75 and height ceil(532.5) = 533.
            float intimateWidth = WindowManager.DefaultDisplay.Width - 10;
            int imageHeight = image.IntrinsicHeight;
            int imageWidth = image.IntrinsicWidth;

            int newWidth = (int) intimateWidth;
            float scale = (float)imageHeight / (float)imageWidth;
            int newHeight = (int) System.Math.Ceiling((newWidth * scale));

            // The photo is loaded again from its URL at the dialog size rather than reused from
            // the small thumbnail.
            Picasso.With(this).Load(path).Resize(newWidth,newHeight).CenterCrop().Into(fullSize);

            photoDialog.Show();
        }

        void OnPinClick (object sender, System.EventArgs e)
        {
            // The map screen takes a list of places, so this one is sent as a one-element JSON
            // list under "contenus".
            Intent intent = new Intent(this, typeof(OSMActivity));
            List<Contenu> localContrib = new List<Contenu>();
            localContrib.Add(contenu);
            string jsontoSend = JsonConvert.SerializeObject(localContrib);
            intent.PutExtra("contenus", jsontoSend);
            this.StartActivity(intent);
        }

        void OnSiteClick (object sender, System.EventArgs e)
        {
            string url =contenu.SiteWeb;
            if(!url.StartsWith("http"))
            {
                url = "http://" + url;
            }
            Android.Net.Uri uri = Android.Net.Uri.Parse(url);
            var intent = new Intent(Intent.ActionView);
            intent.SetData(uri);
            // The chooser lets the user pick the app that opens the link.
            var chooserIntent = Intent.CreateChooser(intent, "Open with");
            this.StartActivity(chooserIntent);  
        }

        void OnAutresAvisClick (object sender, System.EventArgs e)
        {
            string contenuJsonString = JsonConvert.SerializeObject(contenu);
            Intent intent = new Intent(this, typeof(MarksDetails));
            intent.PutExtra("contenu", contenuJsonString);
            this.StartActivity(intent);
        }

        /// <summary>
        /// Reached from the add-review area, commentButton and the popup menu; the menu passes null
        /// sender and args, which this method does not read.
        /// </summary>
        void OnAjoutAvisClick (object sender, System.EventArgs e)
        {
            string contenuJsonString = JsonConvert.SerializeObject(contenu);
            Intent intent = new Intent(this, typeof(AddMark));
            intent.PutExtra("contenu", contenuJsonString);
            this.StartActivity(intent);
        }

        /// <summary>
        /// Replaces contenu.Notes with the server's reviews, then lowers the "newMarks" flag and
        /// shows the newest review. The flag is written only after a successful load, so a failed
        /// load leaves it as it was.
        /// </summary>
        private async void LoadMarks()
        {
            try
            {
                contenu.Notes = await ContentControl.GetMarksFromContent(contentId, 0);
                Utils.SaveSetting("newMarks", "false");
                FillMark();
            }
            catch (Exception ex)
            {
                string errorMessage = Utils.HandleExceptionMessage(ex);
                RunOnUiThread(() => {
                    new AlertDialog.Builder(this).SetMessage(errorMessage).Show();
                });
            }
        }

        /// <summary>
        /// Builds the gallery with the main photo first, then the other photos; with none at all
        /// the gallery is hidden and the "no photo" text shown.
        /// </summary>
        void FillPhotos()
        {
            List<string> totalPhotos = new List<string>();
            if(!string.IsNullOrEmpty(contenu.PhotoPrincipale))
            {
                totalPhotos.Add(contenu.PhotoPrincipale);
            }

            if(contenu.Photos != null && contenu.Photos.Any())
            {
                totalPhotos.AddRange(contenu.Photos.Select(p => p.Url));
            }

            if(totalPhotos.Any())
            {                    
                totalPhotos.ForEach(p => {
                    ImageView imageView = new ImageView(this);
                    galleryLayout.AddView(imageView);
                    // The LinearLayout parameters set just below replace these, so each thumbnail
                    // ends up 100 by 100 pixels with 10 pixels of right margin.
                    imageView.LayoutParameters.Height = 250;
                    imageView.SetAdjustViewBounds(true);
                    // The tag keeps the raw URL for OnPhotoClick, which decodes it again before
                    // loading the large version.
                    imageView.Tag = p;
                    imageView.Click += OnPhotoClick;
                    LinearLayout.LayoutParams lyt = new LinearLayout.LayoutParams(100,100);
                    lyt.SetMargins(0,0,10,0);
                    imageView.LayoutParameters = lyt;
                    string path = Android.Text.Html.FromHtml(p).ToString();
                    Picasso.With(this).Load(path).Into(imageView);
                    galleryLayout.Visibility = ViewStates.Visible;
                });
            }
            else
            {
                galleryLayout.Visibility = ViewStates.Gone;
                noPhoto.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Same gallery pattern as FillPhotos, but each thumbnail shows an event image and its tag
        /// holds the event id for OnEventClick.
        /// </summary>
        void FillEvent()
        {
            if(contenu.Events.Any())
            {                    
                contenu.Events.ForEach(p => {
                    ImageView imageView = new ImageView(this);
                    galleryEventLayout.AddView(imageView);
                    imageView.LayoutParameters.Height = 250;
                    imageView.SetAdjustViewBounds(true);
                    imageView.Tag = p.Id;
                    imageView.Click += OnEventClick;
                    LinearLayout.LayoutParams lyt = new LinearLayout.LayoutParams(100,100);
                    lyt.SetMargins(0,0,10,0);
                    imageView.LayoutParameters = lyt;
                    string path = Android.Text.Html.FromHtml(p.Image).ToString();
                    Picasso.With(this).Load(path).Into(imageView);

                    galleryEventLayout.Visibility = ViewStates.Visible;
                });
            }
            else
            {                
                galleryEventLayout.Visibility = ViewStates.Gone;
                noEvent.Visibility = ViewStates.Visible;
            }
        }

        void OnEventClick (object sender, System.EventArgs e)
        {
            // The id comes back from the tag as text and is parsed; a tap on an id no longer in
            // contenu.Events does nothing.
            int id = int.Parse(((ImageView)sender).Tag.ToString());
            Event eve = contenu.Events.FirstOrDefault(p => p.Id == id);
            if(eve != null)
            {
                string eventJson = JsonConvert.SerializeObject(eve);
                Intent intent = new Intent(this, typeof(EventDetails));
                intent.PutExtra("event", eventJson);
                this.StartActivity(intent);
            }
        }

        private async void LoadPhotos ()
        {
            try
            {
                // The server list replaces contenu.Photos before FillPhotos reads it.
                contenu.Photos = await ContentControl.GetPhotosFromContent(contentId);
                FillPhotos();
            }
            catch (Exception ex)
            {
                string errorMessage = Utils.HandleExceptionMessage(ex);
                RunOnUiThread(() => {
                    new AlertDialog.Builder(this).SetMessage(errorMessage).Show();
                });
            }
        }

        private async void LoadEvents ()
        {
            try
            {
                // The server list replaces contenu.Events before FillEvent reads it.
                contenu.Events = await ContentControl.GetEventsFromContent(0, contentId);
                FillEvent();
            }
            catch (Exception ex)
            {
                string errorMessage = Utils.HandleExceptionMessage(ex);
                RunOnUiThread(() => {
                    new AlertDialog.Builder(this).SetMessage(errorMessage).Show();
                });
            }
        }

        /// <summary>
        /// Rebuilds each review keeping only value, comment, user and a date, where UpdateDate
        /// falls back to CreationDate, then sorts newest first so First() is the latest review.
        /// contenu.Notes is overwritten with these copies, so screens opened later receive reviews
        /// carrying only those four fields.
        /// </summary>
        void FillMark()
        {
            if(contenu.Notes != null && contenu.Notes.Any())
            {
                contenu.Notes = contenu.Notes.Select(p => 
                {
                    Note n = new Note{Valeur = p.Valeur, Commentaire = p.Commentaire, UpdateDate = p.UpdateDate ?? p.CreationDate, User = p.User};
                    return n;
                }).OrderByDescending(q => q.UpdateDate).ToList(); 

                detailsLAL.Visibility = ViewStates.Visible;
                detailsLAvis.Text = contenu.Notes.First().Commentaire;
                detailsUserLogin.Text = contenu.Notes.First().User.Login;
                // After the rebuild UpdateDate is always set, so this reads it.
                DateTime date = contenu.Notes.First().UpdateDate ?? contenu.Notes.First().CreationDate;
                detailsNoteDate.Text = date.ToShortDateString();
                // Same 0 to 5 star mapping as the average rating in FillContent.
                if(contenu.Notes.First().Valeur == 1)
                {
                    detailsLNote.SetImageResource(Resource.Drawable.listee);
                }
                else if(contenu.Notes.First().Valeur == 2)
                {
                    detailsLNote.SetImageResource(Resource.Drawable.listeu);
                }
                else if(contenu.Notes.First().Valeur == 3)
                {
                    detailsLNote.SetImageResource(Resource.Drawable.listetr);
                }
                else if(contenu.Notes.First().Valeur == 4)
                {
                    detailsLNote.SetImageResource(Resource.Drawable.listeq);
                }
                else if(contenu.Notes.First().Valeur == 5)
                {
                    detailsLNote.SetImageResource(Resource.Drawable.listec);
                }
                else if(contenu.Notes.First().Valeur == 0)
                {
                    detailsLNote.SetImageResource(Resource.Drawable.zerostar);
                } 

                // The link to the other reviews appears only when at least one review exists.
                autresAvis.Visibility = ViewStates.Visible;
                tv_noAvis.Visibility = ViewStates.Gone;
            }
            else
            {
                tv_noAvis.Visibility = ViewStates.Visible;
            }
        }              

        void OnPhoneClick (object sender, System.EventArgs e)
        {
            // ActionCall starts the call directly with the raw stored number behind "00228", not
            // the spaced form shown on screen; the menu hides "Appeler" when there is no number.
            Intent intent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:00228" + contenu.Telephone));
            StartActivity (intent);
        }	

        /// <summary>
        /// Appends the whole place to the JSON list in "favoris" and raises "newFavori". Nothing
        /// here checks for duplicates; HandleMenuDisplaying offers this item only when the place is
        /// not yet a favourite.
        /// </summary>
        void AddFavori()
        {
            string favString = Utils.GetSetting("favoris");
            List<Contenu> favList;
            if(string.IsNullOrEmpty(favString))
            {
                favList = new List<Contenu>();
            }
            else
            {
                favList = JsonConvert.DeserializeObject<List<Contenu>>(favString);
            }

            favList.Add(contenu);
            string save = JsonConvert.SerializeObject(favList);
            Utils.SaveSetting("favoris", save);
            Utils.SaveSetting("newFavori", "true");
            Toast.MakeText(this, "L'établissement a été ajouté à vos favoris", ToastLength.Long).Show();
            favIcon.Visibility = ViewStates.Visible;
        }

        void DeleteFavori()
        {
            // First throws if no entry has this id; the menu offers deletion only when
            // Utils.IsFavorite reports the place as a favourite.
            List<Contenu> favList = JsonConvert.DeserializeObject<List<Contenu>>(Utils.GetSetting("favoris"));
            favList.Remove(favList.First(p => p.Id == contentId));
            string save = JsonConvert.SerializeObject(favList);
            Utils.SaveSetting("favoris", save);
            Utils.SaveSetting("newFavori", "true");
            Toast.MakeText(this, "L'établissement a été retiré de vos favoris", ToastLength.Long).Show();
            favIcon.Visibility = ViewStates.Gone;
        }

        void AddContact()
        {
            //Create a new Intent to insert a contact using the Contacts provider
            Intent intent = new Intent (Intent.ActionInsert, Android.Provider.Contacts.People.ContentUri);

            //Use putextra to add information about one contact at a time. 
            //Include as much information as possible
            intent.PutExtra ("name", contenu.Titre);
            // The stored number is sent with "+228" in front and without the spacing used on
            // screen.
            intent.PutExtra ("phone","+228" + contenu.Telephone);
            intent.PutExtra ("postal", contenu.Quartier.Nom + " - " + contenu.Adresse);

            //Send user to the standard insert contact activity which will be populated 
            //with the above information, allowing the user to make modifications.
            StartActivity (intent);
        }

        void OnMenuClick (object sender, System.EventArgs e)
        {
            // A new popup and a new handler are made on each tap, so handlers do not pile up on
            // one menu.
            Android.Widget.PopupMenu popup = new Android.Widget.PopupMenu(this, menuButton);
            popup.MenuInflater.Inflate(Resource.Menu.contentMenu, popup.Menu);

            // Items are shown or hidden before the menu is displayed.
            HandleMenuDisplaying(popup);

            popup.MenuItemClick += OnMenuItemClick;

            popup.Show();
        }

        void OnMenuItemClick (object sender, Android.Widget.PopupMenu.MenuItemClickEventArgs e)
        {
            // Dispatches on the item's text, which must match the titles in the menu resource
            // exactly; an unknown title does nothing.
            if(e.Item.ToString() == "Ecrire un avis")
            {
                OnAjoutAvisClick(null, null);
            }
            else if(e.Item.ToString() == "Appeler")
            {
                OnPhoneClick(null, null);
            }
            else if(e.Item.ToString() == "Ajouter aux favoris")
            {
                AddFavori();
            }
            else if(e.Item.ToString() == "Supprimer des favoris")
            {
                DeleteFavori();
            }
            else if(e.Item.ToString() == "Partager")
            {
                HandleShare();
            }
            else if(e.Item.ToString() == "Ajouter aux contacts")
            {
                AddContact();
            }
            else if(e.Item.ToString() == "Suggérer une modif")
            {
                OnUpdateClick();
            }
        }

        void OnUpdateClick ()
        {
            string contenuJsonString = JsonConvert.SerializeObject(contenu);
            Intent intent = new Intent(this, typeof(UpdateContentActivity));
            intent.PutExtra("contenu", contenuJsonString);
            intent.PutExtra("orign", "update");
            this.StartActivity(intent);
        }


        /// <summary>
        /// Builds the share dialog once and reuses it, but rechecks on each call which sharing apps
        /// are installed and shows their rows, with the separator in front of each, only when they
        /// are.
        /// </summary>
        void HandleShare()
        {
            if(dialog == null)
            {
                dialog = new Dialog(this);
                dialog.RequestWindowFeature(1);
                dialog.SetContentView(Resource.Layout.shareLayout);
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

                shareSms.Click += new System.EventHandler(OnShareSmsClick);
                shareMail.Click += new System.EventHandler(OnShareMailClick);
                shareFb.Click += new System.EventHandler(OnShareFbClick);
                shareWhatsapp.Click += new System.EventHandler(OnShareWhatsappClick);
                shareGp.Click += new System.EventHandler(OnShareGPClick);
            }

            if(IsFbInstalled())
            {
                shareFb.Visibility = ViewStates.Visible;
                separator3.Visibility = ViewStates.Visible;
            }
            else
            {
                shareFb.Visibility = ViewStates.Gone;
                separator3.Visibility = ViewStates.Gone;
            }

            if(IsWhatsappInstalled())
            {
                shareWhatsapp.Visibility = ViewStates.Visible;
                separator4.Visibility = ViewStates.Visible;
            }
            else
            {
                shareWhatsapp.Visibility = ViewStates.Gone;
                separator4.Visibility = ViewStates.Gone;
            }

            if(IsGPInstalled())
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

        public void OnShareSmsClick (object sender, EventArgs e)
        {
            // Each share handler first dismisses the dialog, then builds its own message from the
            // place.
            dialog.Dismiss();
            string message = "Cet établissement pourrait vous intéresser : \n" + contenu.Titre + " (" + contenu.Rubrique.Titre + ")" + "\nAdresse : " + contenu.Quartier.Nom;
            message = message + " - " + contenu.Adresse;
            if(!string.IsNullOrEmpty(contenu.Indications))
            {
                message = message + " - " + contenu.Indications;
            }
            if(!string.IsNullOrEmpty(contenu.Telephone))
            {
                message = message + "\nTel : " + contenu.Telephone;
            }

            try
            {
                Intent smsIntent = new Intent(Intent.ActionView);
                smsIntent.PutExtra("sms_body", message);
                // This type on a view intent selects the messaging app; if no app takes it,
                // StartActivity throws and the user gets the error message instead.
                smsIntent.SetType("vnd.android-dir/mms-sms");
                this.StartActivity(smsIntent);
            }
            catch (Exception)
            {
                string error = "Une erreur est survenue, veuillez réessayer plus tard";
                new Android.App.AlertDialog.Builder(this).SetMessage(error).Show();
            }
        }

        public void OnShareMailClick (object sender, EventArgs e)
        {
            dialog.Dismiss();
            string message = "Cet établissement pourrait vous intéresser : " + contenu.Titre + " (" + contenu.Rubrique.Titre + ")";
            message = message + "\n\n" + contenu.Description;
            message = message + "\n\nAdresse : " + contenu.Quartier.Nom;
            message = message + " - " + contenu.Adresse;
            if(!string.IsNullOrEmpty(contenu.Indications))
            {
                message = message + " - " + contenu.Indications;
            }
            if(!string.IsNullOrEmpty(contenu.Telephone))
            {
                message = message + "\n\nTel : " + contenu.Telephone;
            }
            if(!string.IsNullOrEmpty(contenu.SiteWeb))
            {
                message = message + "\n\nSite internet : " + contenu.SiteWeb;
            }

            string subject = "Etablissement - " + contenu.Titre + " - " + contenu.Rubrique.Titre;

            var intent = new Intent (Intent.ActionSend);
            // This type limits the chooser to mail apps; the subject reads "Etablissement - title
            // - category".
            intent.SetType ("message/rfc822");
            intent.PutExtra (Intent.ExtraSubject, subject);
            intent.PutExtra (Intent.ExtraText, message);

            try
            {
                this.StartActivity (Intent.CreateChooser (intent, "Send mail..."));
            }
            catch (Exception)
            {
                string error = "Une erreur est survenue, veuillez réessayer plus tard";
                new Android.App.AlertDialog.Builder(this).SetMessage(error).Show();
            }
        }

        public void OnShareFbClick (object sender, EventArgs e)
        {
            dialog.Dismiss();
            string message = contenu.Titre + " (" + contenu.Rubrique.Titre + ")";
            message = message + "\n\n" + contenu.Description;
            message = message + "\n\nAdresse : " + contenu.Quartier.Nom;
            message = message + " - " + contenu.Adresse;
            if(!string.IsNullOrEmpty(contenu.Indications))
            {
                message = message + " - " + contenu.Indications;
            }
            if(!string.IsNullOrEmpty(contenu.Telephone))
            {
                message = message + "\n\nTel : " + contenu.Telephone;
            }
            if(!string.IsNullOrEmpty(contenu.SiteWeb))
            {
                message = message + "\n\nSite internet : " + contenu.SiteWeb;
            }
            message = message + "\n\nPartagé via l'application Android ...";
            // SetPackage sends the text to that one app with no chooser and no catch; HandleShare
            // shows this row only when that package is installed.
            var intent = new Intent(Intent.ActionSend);  
            intent.PutExtra(Intent.ExtraText, message);
            intent.SetType("text/plain");
            intent.SetPackage("com.facebook.katana");
            StartActivity(intent);
        }

        public void OnShareWhatsappClick (object sender, EventArgs e)
        {
            dialog.Dismiss();
            string message = "Cet établissement pourrait vous intéresser : " + contenu.Titre + " (" + contenu.Rubrique.Titre + ")";
            message = message + "\n\n" + contenu.Description;
            message = message + "\n\nAdresse : " + contenu.Quartier.Nom;
            message = message + " - " + contenu.Adresse;
            if(!string.IsNullOrEmpty(contenu.Indications))
            {
                message = message + " - " + contenu.Indications;
            }
            if(!string.IsNullOrEmpty(contenu.Telephone))
            {
                message = message + "\n\nTel : " + contenu.Telephone;
            }
            if(!string.IsNullOrEmpty(contenu.SiteWeb))
            {
                message = message + "\n\nSite internet : " + contenu.SiteWeb;
            }
            message = message + "\n\nPartagé via l'application Android ...";
            var intent = new Intent(Intent.ActionSend);  
            intent.PutExtra(Intent.ExtraText, message);
            intent.SetType("text/plain");
            // The intent is bound to one package, and the chooser is still shown around it.
            intent.SetPackage("com.whatsapp");
            StartActivity(Intent.CreateChooser(intent, "Share"));
        }

        public void OnShareGPClick (object sender, EventArgs e)
        {
            dialog.Dismiss();
            string message = contenu.Titre + " (" + contenu.Rubrique.Titre + ")";
            message = message + "\n\n" + contenu.Description;
            message = message + "\n\nAdresse : " + contenu.Quartier.Nom;
            message = message + " - " + contenu.Adresse;
            if(!string.IsNullOrEmpty(contenu.Indications))
            {
                message = message + " - " + contenu.Indications;
            }
            if(!string.IsNullOrEmpty(contenu.Telephone))
            {
                message = message + "\n\nTel : " + contenu.Telephone;
            }
            if(!string.IsNullOrEmpty(contenu.SiteWeb))
            {
                message = message + "\n\nSite internet : " + contenu.SiteWeb;
            }
            var intent = new Intent(Intent.ActionSend);  
            intent.PutExtra(Intent.ExtraText, message);
            intent.SetType("text/plain");
            // The same string is checked in IsGPInstalled, so this row appears only when the
            // package manager knows that name.
            intent.SetPackage("com.google.android.apps.plus.phone.UrlGatewayActivity");
            StartActivity(Intent.CreateChooser(intent, "Share"));
        }
   
        /// <summary>
        /// The indices are positions in the contentMenu resource: index 1 hides when the place has
        /// no phone, and indices 2 and 3 swap with the favourite state. Reordering that resource
        /// changes which items these lines toggle.
        /// </summary>
        void HandleMenuDisplaying(Android.Widget.PopupMenu popup)
        {
            if(string.IsNullOrEmpty(contenu.Telephone))
            {
                popup.Menu.GetItem(1).SetVisible(false);
            }
            else
            {
                popup.Menu.GetItem(1).SetVisible(true);
            }

            if(Utils.IsFavorite(contentId))
            {
                popup.Menu.GetItem(2).SetVisible(false);
                popup.Menu.GetItem(3).SetVisible(true);
            }
            else
            {
                popup.Menu.GetItem(2).SetVisible(true);
                popup.Menu.GetItem(3).SetVisible(false);
            }
        }


        /// <summary>
        /// GetPackageInfo throws when the package is absent; the bare catch turns that, or any
        /// other failure, into false.
        /// </summary>
        public bool IsFbInstalled()
        {
            bool isInstalled = true; 
            try
            {
                this.PackageManager.GetPackageInfo("com.facebook.katana", Android.Content.PM.PackageInfoFlags.MetaData);
            }
            catch 
            {
                isInstalled = false;
            }

            return isInstalled;
        }

        public bool IsWhatsappInstalled()
        {
            bool isInstalled = true; 
            try
            {
                this.PackageManager.GetPackageInfo("com.whatsapp", Android.Content.PM.PackageInfoFlags.MetaData);
            }
            catch 
            {
                isInstalled = false;
            }

            return isInstalled;
        }

        public bool IsGPInstalled()
        {
            bool isInstalled = true; 
            try
            {
                this.PackageManager.GetPackageInfo("com.google.android.apps.plus.phone.UrlGatewayActivity", Android.Content.PM.PackageInfoFlags.MetaData);
            }
            catch 
            {
                isInstalled = false;
            }

            return isInstalled;
        }


        /// <summary>
        /// Reports a view to the server at most once a day per place on this device, keeping the
        /// UTC time of the last report per id in "contentsViews". Example: reported at 10:00 UTC, a
        /// new opening at 09:00 the next day is 23 hours later, TotalDays is under 1 and nothing is
        /// sent; at 10:00 it is sent.
        /// </summary>
        async void AddView()
        {
            try
            {
                string jsonViews = Utils.GetSetting("contentsViews");
                if(string.IsNullOrEmpty(jsonViews))
                {
                    // The time is saved before the server call, so a report that fails still
                    // counts and the next try waits a day.
                    string save = JsonConvert.SerializeObject(new Dictionary<int, DateTime>{{contentId, DateTime.UtcNow}});
                    Utils.SaveSetting("contentsViews", save);
                    await ContentControl.AddContentView(contentId);
                }
                else
                {
                    Dictionary<int, DateTime> views = JsonConvert.DeserializeObject<Dictionary<int, DateTime>>(jsonViews);
                    if(views.ContainsKey(contentId))
                    {
                        if((DateTime.UtcNow - views[contentId]).TotalDays >= 1)
                        {
                            views[contentId] = DateTime.UtcNow;
                            string save = JsonConvert.SerializeObject(views);
                            Utils.SaveSetting("contentsViews", save);
                            await ContentControl.AddContentView(contentId);
                        }
                    }
                    else
                    {
                        views[contentId] = DateTime.UtcNow;
                        string save = JsonConvert.SerializeObject(views);
                        Utils.SaveSetting("contentsViews", save);
                        await ContentControl.AddContentView(contentId);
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
        /// Picasso target that puts the loaded bitmap as a layout's background; it extends
        /// Java.Lang.Object so it can be passed to the Java library as an ITarget.
        /// </summary>
        class LoaderTarget : Java.Lang.Object, ITarget
        {
            public LinearLayout layout;
            public LoaderTarget (LinearLayout lyt)
            {
                layout = lyt;
            }
            #region ITarget implementation

            /// <summary>
            /// A failed load leaves the layout's background as it was.
            /// </summary>
            public void OnBitmapFailed (Drawable p0)
            {
            }

            public void OnBitmapLoaded (Bitmap p0, Picasso.LoadedFrom p1)
            {
                layout.SetBackgroundDrawable(new BitmapDrawable(p0));
                // The photo is dimmed to alpha 80 out of 255, the same level FillContent gives the
                // background when there is no photo.
                layout.Background.Alpha = 80;
            }

            public void OnPrepareLoad (Drawable p0)
            {
            }

            #endregion
        }
    }
}
