/*
 * Binds a list of Event objects to list rows, reusing recycled row views through a holder kept in
 * each view's Tag. The adapter holds the caller's own list, so events the caller appends later
 * show up once NotifyDataSetChanged is called. Each row shows the title, address, a shortened
 * description, a start date line and an image, and is recoloured by whether the event is active.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Short = Java.Lang.Short;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Koush;

namespace MivaTec
{
    public class EventAdapter : BaseAdapter
    {
        /// <summary>
        /// The caller's list itself; Count and GetContent read it live.
        /// </summary>
        List<Event> mListE;
        Context mContext;
        LayoutInflater mInflater;

        public EventAdapter(Context context, List<Event> aListP)
        {
            mListE = aListP;
            mContext = context;
            mInflater = LayoutInflater.From (mContext);
        }

        /// <summary>
        /// Caches the row's child views so that a recycled row skips the FindViewById lookups.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {
            public TextView tv_titre { get; set; }
            public LinearLayout tv_background { get; set; }
            public TextView tv_description { get; set; }
            public TextView tv_adresse { get; set; }
            public TextView tv_date { get; set; }
            public ImageView tv_image { get; set; }
        }

        #region implemented abstract members of BaseAdapter

        /// <summary>
        /// Returns null for every position; callers read events through GetContent instead.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// The row position doubles as the id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override int Count
        {
            get { return mListE.Count; }
        }

        #endregion

        public Event GetContent(int position)
        {
            return mListE[position];
        }

        /// <summary>
        /// A row is inflated only when there is no view to recycle; otherwise the holder from its
        /// Tag is reused, so every field below is set on each call to overwrite what the previous
        /// event left.
        /// </summary>
        public override View GetView (int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            View mView = convertView;
            if (mView == null)
            {
                mView = mInflater.Inflate(Resource.Layout.Event_row, parent, false);
                holder = new ViewHolder();
                holder.tv_titre = mView.FindViewById<TextView>(Resource.Id.tv_comment);
                holder.tv_background = mView.FindViewById<LinearLayout>(Resource.Id.tv_background);
                holder.tv_adresse = mView.FindViewById<TextView>(Resource.Id.tv_family);
                holder.tv_image = mView.FindViewById<ImageView>(Resource.Id.tv_image);
                holder.tv_date = mView.FindViewById<TextView>(Resource.Id.tv_state);
                holder.tv_description = mView.FindViewById<TextView>(Resource.Id.tv_age);
                holder.tv_titre = mView.FindViewById<TextView>(Resource.Id.tv_comment);
                mView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)mView.Tag;
            }

            var ev = GetContent(position);
            if(ev != null)
            {
                holder.tv_titre.Text = ev.Title;
                holder.tv_adresse.Text = ev.Adresse;
                holder.tv_description.Text = ev.Description;
                // The date and time use the current culture's short formats, after the prefix "Le"
                // and before "à".
                holder.tv_date.Text = "Le " + ev.Start.ToShortDateString() + " à " + ev.Start.ToShortTimeString();

                // Shows at most 50 characters followed by "...", so a 120-character description is
                // shown as 53 characters. An event without a description shows none.
                if (ev.Description != null && ev.Description.Length > 50)
                {
                    holder.tv_description.Text = ev.Description.Substring(0, 50) + "...";
                }
                else
                {
                    holder.tv_description.Text = ev.Description;
                }

                if (!string.IsNullOrEmpty(ev.Image))
                {
                    // Decodes HTML entities in the stored address, so "&amp;" becomes "&", before
                    // the image is loaded from it.
                    var url = Android.Text.Html.FromHtml(ev.Image).ToString();
                    holder.tv_image.SetUrlDrawable(url);
                }
                else
                {
                    // Setting the default round logo also replaces any image left in a recycled
                    // row.
                    holder.tv_image.SetImageResource(Resource.Drawable.logo_cercle);
                }

                // Both branches set colours because a recycled row keeps the previous event's
                // colours.
                if (!ev.IsActive)
                {
                    holder.tv_background.SetBackgroundColor(Android.Graphics.Color.ParseColor("#F5F5F5"));
                    holder.tv_titre.SetTextColor(Android.Graphics.Color.Gray);
                }
                else
                {
                    holder.tv_background.SetBackgroundColor(Android.Graphics.Color.White);
                    holder.tv_titre.SetTextColor(Android.Graphics.Color.ParseColor("#183152"));
                }
            }

            return mView;
        }
    }
}
