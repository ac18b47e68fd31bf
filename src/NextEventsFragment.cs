/*
 * Shows the upcoming events in a list that has no paging and has pull-to-refresh turned off. The
 * events are fetched when the fragment first resumes and kept for later resumes. It reuses the
 * Events layout and EventAdapter, and clears AppParams.isFromNotif once the list has been shown.
 * Tapping a row opens EventDetails with the event serialized as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Koush;

using Newtonsoft.Json;


namespace MivaTec
{
    public class NextEventsFragment : Fragment
    {
        TextView emptyMessage;
        ListView listView;
        List<Event> events;
        TGProgressDialog progressDialog;
        Context context;
        Android.Support.V4.Widget.SwipeRefreshLayout swipeRefresh;

        #region Events

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            context = this.Activity;
            progressDialog = TGProgressDialog.ctor(this.context, "Chargement...");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.Events, container, false);
            LoadComponents(rootView);       
            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Only the first successful resume fetches; later resumes rebind the list already
            // held.
            HandleEvents();
        }

        #endregion

        #region Data Handling

        async void HandleEvents()
        {
            try
            {
                // A failed fetch leaves events null, so the next resume tries again.
                if (events == null)
                {
                    progressDialog.Show();
                    events = await ContentControl.GetNextEvents();
                    progressDialog.Dismiss();
                }

                // The flag is cleared only after the list has been displayed; on an error it stays
                // set.
                FillEvents(events);
                AppParams.isFromNotif = false;
            }
            catch (Exception e)
            {
                var msg = Utils.HandleExceptionMessage(e);
                progressDialog.Dismiss();
                new AlertDialog.Builder(context)
                        .SetMessage(msg)
                        .Show();
            }
        }

        void FillEvents(List<Event> evs)
        {
            // The adapter is created once, and because events is never replaced here, later calls
            // only signal a change.
            if (listView.Adapter == null)
            {
                var adapter = new EventAdapter(context, evs);
                listView.Adapter = adapter;
            }
            else
            {
                ((EventAdapter)listView.Adapter).NotifyDataSetChanged();
            }

            if (!events.Any())
            {
                emptyMessage.Text = "Aucun évènement pour le moment";
                listView.Visibility = ViewStates.Gone;
                emptyMessage.Visibility = ViewStates.Visible;
            }
            else
            {
                emptyMessage.Visibility = ViewStates.Gone;
                listView.Visibility = ViewStates.Visible;
            }
            AppParams.isFromNotif = false;
        }

        #endregion

        #region Load Data

        void LoadComponents(View rootView)
        {
            emptyMessage = rootView.FindViewById<TextView>(Resource.Id.tv_empty_message);
            listView = rootView.FindViewById<ListView>(Resource.Id.lv_events);
            listView.ItemClick += OnItemClick;
            swipeRefresh = rootView.FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.swipe_events);
            // Pull gestures are turned off because this screen has no refresh handler for the
            // shared layout's swipe view.
            swipeRefresh.Enabled = false;
        }

        void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var ev = ((EventAdapter)listView.Adapter).GetContent(e.Position);
            // The detail screen receives the whole event as a JSON string under the "event" extra
            // rather than as an id.
            var content = JsonConvert.SerializeObject(ev);

            var intent = new Intent(context, typeof(EventDetails));
            intent.PutExtra("event", content);
            context.StartActivity(intent);
        }

        #endregion
    }
}
