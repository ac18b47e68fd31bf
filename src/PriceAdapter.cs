/*
 * Spinner adapter for Price items; each drop-down row shows the price's Type text and its
 * ResourceId image in the spinner_content layout. The collapsed spinner view comes from the base
 * ArrayAdapter, using the resource passed in.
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
	public class PriceAdapter : ArrayAdapter<Price>
	{
        Activity context;
        List<Price> data;

        public PriceAdapter(Activity context, int resource, List<Price> data)
			: base(context, resource, data)
		{
            this.context = context;
            this.data = data;
		}

		public override View GetDropDownView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView;
			if (view == null)
			{
                view = context.LayoutInflater.Inflate(Resource.Layout.spinner_content, parent, false);
			}

            // Reads from the same list that was handed to the base adapter, so positions match its
            // items.
            var price = data[position];
            if (price != null)
			{

                var image = view.FindViewById<ImageView>(Resource.Id.imageView1);
                var text = view.FindViewById<TextView>(Resource.Id.textvw_type);
                text.Text = price.Type;

                image.SetImageResource(price.ResourceId);
			}
			return view;
		}
	}
}
