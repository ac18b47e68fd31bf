/*
 * Gives a progress dialog a custom layout with a message and a frame animation on a transparent
 * window. The ctor factory stores the message, which OnCreate copies into the layout the first
 * time the dialog is shown. Show and Dismiss start and stop the animation around the base calls.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Content;
using Android.Views;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using Android.App;

namespace MivaTec
{
    public class TGProgressDialog : ProgressDialog
    {
        private AnimationDrawable animation;
        private string message;

        public static TGProgressDialog ctor(Context context, string msg)
        {
            // Use this factory rather than the constructors, which leave the message null; the
            // dialog built here cannot be cancelled by the user.
            TGProgressDialog dialog = new TGProgressDialog(context);
            dialog.message = msg;
            dialog.Indeterminate = true;
            dialog.SetCancelable(false);
            return dialog;
        }

        public TGProgressDialog(Context context)
            : base(context)
        {
        }

        public TGProgressDialog(Context context, int theme)
            : base(context, theme)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            SetContentView(Resource.Layout.Cust_progress_dialog);

            ImageView animatedImageView = (ImageView)FindViewById(Resource.Id.buldingAnimatedImage);
            TextView messageText = (TextView)FindViewById(Resource.Id.message);
            messageText.Text = message;

            animatedImageView.SetBackgroundResource(Resource.Drawable.progress_drawable);
            // The animation exists only after the first Show has run OnCreate.
            animation = (AnimationDrawable)animatedImageView.Background;
        }

        public override void Show()
        {
            // On first display, base.Show runs OnCreate, so the animation can only be started
            // after it.
            base.Show();

            if (animation != null)
            {
                animation.Start();
            }
        }

        public override void Dismiss()
        {
            // Before any Show the animation is null and the call does nothing.
            if (animation != null)
            {
                base.Dismiss();
                animation.Stop();
            }
        }
    }
}
