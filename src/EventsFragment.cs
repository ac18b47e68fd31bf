/*
 * Shows all events in a paged list. The first page loads when the fragment resumes, the next page
 * loads when the user scrolls to the bottom, and pull-to-refresh reloads from the start. The
 * events list, the page offset and the isLoading and isTotalReached flags are shared by
 * HandleEvents and HandleNextEvents. The isLoading flag stops a scroll from starting a second
 * request while one is pending. Tapping a row opens EventDetails with the event serialized as
 * JSON.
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


using Android.Support.V4.Widget;

namespace MivaTec
{
    public class EventsFragment : Fragment
    {
        TextView emptyMessage;
        ListView listView;
        /// <summary>
        /// Null until the first load; later pages are appended to this same list, which the adapter
        /// also holds.
        /// </summary>
        List<Event> events;
        TGProgressDialog progressDialog;
        Context context;
        /// <summary>
        /// Offset of the last page requested; 0 after a first load or a refresh.
        /// </summary>
        int offset;
        bool isLoading;
        /// <summary>
        /// First visible row as last recorded by a scroll change, used by Action.
        /// </summary>
        int position;
        /// <summary>
        /// Set once a page comes back shorter than the page size, which stops page requests until a
        /// refresh.
        /// </summary>
        bool isTotalReached;
        SwipeRefreshLayout swipeRefresh;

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
            // Resuming after the detail screen reuses the loaded list instead of fetching it
            // again.
            HandleEvents(false);
        }

        #endregion

        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("fix","workaround");
            base.OnSaveInstanceState(outState);
        }

        #region Load Data

        void LoadComponents(View rootView)
        {
            emptyMessage = rootView.FindViewById<TextView>(Resource.Id.tv_empty_message);
            listView = rootView.FindViewById<ListView>(Resource.Id.lv_events);
            listView.ItemClick += OnItemClick;
            listView.ScrollStateChanged += OnScrollStateChanged;
            swipeRefresh = rootView.FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_events);
            swipeRefresh.Refresh += OnRefresh;
        }

        /// <summary>
        /// Requests the next page only when four conditions hold: the last adapter item is the last
        /// visible row, its bottom edge lies within the list's height, no load is pending, and the
        /// end has not been reached.
        /// </summary>
        public void OnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            int inScreen = listView.LastVisiblePosition; //number of item which is visible in screen
            int Total = listView.Adapter.Count; // Total number of list item
            position = listView.FirstVisiblePosition;
            if (inScreen == (Total - 1) && listView.GetChildAt(listView.ChildCount - 1).Bottom <= listView.Height && !isLoading && !isTotalReached)
            {
                HandleNextEvents();
            }
        }

        void Action()
        {
            listView.SetSelection(position);
        }

        void OnRefresh(object sender, EventArgs e)
        {
            // The spinner is hidden at once, and the progress dialog shown by HandleEvents takes
            // its place.
            swipeRefresh.Refreshing = false;
            HandleEvents(true);
        }

        void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var ev = ((EventAdapter)listView.Adapter).GetContent(e.Position);
            var content = JsonConvert.SerializeObject(ev);

            var intent = new Intent(context, typeof(EventDetails));
            intent.PutExtra("event", content);
            context.StartActivity(intent);
        }

        /// <summary>
        /// A refresh or first load resets the paging state and fetches the page at offset 0;
        /// otherwise the held list is only rebound. Errors are caught here because an async void
        /// method cannot pass them to a caller.
        /// </summary>
        async void HandleEvents(bool isRefresh)
        {
            try
            {
                if (events == null || isRefresh)
                {
                    isLoading = true;
                    offset = 0;
                    isTotalReached = false;
                    progressDialog.Show();
                    events = await ContentControl.GetAllEvents(0);
                    progressDialog.Dismiss();
                    isLoading = false;
                }

                FillEvents(events, isRefresh);
            }
            catch (Exception e)
            {
                isLoading = false;
                var msg = Utils.HandleExceptionMessage(e);
                progressDialog.Dismiss();
                new AlertDialog.Builder(context)
                        .SetMessage(msg)
                        .Show();
            }
        }

        /// <summary>
        /// Increases the offset only once the next page has come, so a failed request asks for the
        /// same page again.
        /// </summary>
        async void HandleNextEvents()
        {
            try
            {
                isLoading = true;
                progressDialog.Show();
                // If the page size were 20, the first call would ask for offset 20, and a reply of
                // 7 events would then set isTotalReached.
                var moreEvents = await ContentControl.GetAllEvents(offset + AppParams.TAILLE_LISTE);
                offset += AppParams.TAILLE_LISTE;
                if (moreEvents.Count < AppParams.TAILLE_LISTE)
                {
                    isTotalReached = true;
                }
                events.AddRange(moreEvents);
                progressDialog.Dismiss();
                FillEvents(events, false);
                isLoading = false;
            }
            catch (Exception e)
            {
                isLoading = false;
                var msg = Utils.HandleExceptionMessage(e);
                progressDialog.Dismiss();
                new AlertDialog.Builder(context)
                        .SetMessage(msg)
                        .Show();
            }
        }

        /// <summary>
        /// Refresh needs a new adapter because HandleEvents then replaces events with a new list
        /// object that the old adapter does not hold. Appended pages only need a change notice. The
        /// empty check reads the events field, which every caller here passes as evs.
        /// </summary>
        void FillEvents(List<Event> evs, bool isRefresh)
        {
            if (listView.Adapter == null || isRefresh)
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
        }

        #endregion
    }
}
