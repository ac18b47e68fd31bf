/*
 * Binds a list of Note items to notes_list rows, recycling rows through a ViewHolder kept in each
 * view's Tag. Count and GetNote read the supplied list directly. Each row shows the author's
 * login, the short creation date, the comment and a rating image chosen from the note's value.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.OS;

namespace MivaTec
{
	public class MarkAdapter : BaseAdapter
	{
		List<Note> mListC;

		Context mContext;
		LayoutInflater mInflater;

		public MarkAdapter (Context context, List<Note> aListP)
		{
            mListC = aListP;
			mContext = context;
			mInflater = LayoutInflater.From (mContext);
		}

		/// <summary>
		/// Always returns null. Notes are read through GetNote, which indexes the list and throws
		/// on an out-of-range position.
		/// </summary>
		public override Java.Lang.Object GetItem (int position)
		{
			return null;
		}

		/// <summary>
		/// The id is just the position, so it changes whenever the list order changes.
		/// </summary>
		public override long GetItemId (int position)
		{
			return position;
		}

		public Note GetNote (int position)
		{
            return mListC [position];
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
            ViewHolder viewHolder;
            View view = convertView;

			// A null convertView means a new row: the layout is inflated and its four views are
			// looked up once. A reused row gets its holder back from Tag instead.
			if (view == null) {
				view = mInflater.Inflate (Resource.Layout.notes_list, parent, false);

				viewHolder = new ViewHolder ();
                viewHolder.tv_note = view.FindViewById<ImageView> (Resource.Id.tv_note);
                viewHolder.tv_login = view.FindViewById<TextView> (Resource.Id.tv_login);
                viewHolder.tv_date = view.FindViewById<TextView> (Resource.Id.tv_date);
                viewHolder.tv_avis = view.FindViewById<TextView> (Resource.Id.tv_avis);
                view.Tag = viewHolder;
			} else {
				viewHolder = (ViewHolder)view.Tag;
			}

            Note note = GetNote (position);

			// A null entry in the list skips all binding for that row.
			if (note != null) {
				viewHolder.tv_login.Text = note.User.Login;
                viewHolder.tv_date.Text = note.CreationDate.ToShortDateString();
                viewHolder.tv_avis.Text = note.Commentaire;
                int valeur = note.Valeur;

				// Values 0 to 5 each select the matching noteN drawable, so Valeur 3 shows note3.
				// Any other value leaves the image view as it was.
				switch (valeur) {
                    case 1: {
                            viewHolder.tv_note.SetImageResource (Resource.Drawable.note1);
                        break;
                    }
                    case 2:
                        {
                            viewHolder.tv_note.SetImageResource (Resource.Drawable.note2);
                            break;
                        }
                    case 3:
                        {
                            viewHolder.tv_note.SetImageResource (Resource.Drawable.note3);
                            break;
                        }
                    case 4:
                        {
                            viewHolder.tv_note.SetImageResource (Resource.Drawable.note4);
                            break;
                        }
                    case 5:
                        {
                            viewHolder.tv_note.SetImageResource (Resource.Drawable.note5);
                            break;
                        }
                    case 0:
                        {
                            viewHolder.tv_note.SetImageResource (Resource.Drawable.note0);
                            break;
                        }

				}
			}
			return view;
		}

		public override int Count {
			get { return mListC.Count; }
		}

		/// <summary>
		/// Derives from Java.Lang.Object because View.Tag only holds Java objects.
		/// </summary>
		class ViewHolder : Java.Lang.Object
		{
			public TextView tv_login {
				get;
				set;
			}

            public ImageView tv_note
            {
                get;
                set;
            }

			public TextView tv_date {
				get;
				set;
			}

			public TextView tv_avis {
				get;
				set;
			}
		}
	}
}
