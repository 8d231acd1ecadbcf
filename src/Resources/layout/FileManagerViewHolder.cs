/*
 * Holds a file row's two labels and turns a tap on the row into a call to the supplied callback.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;

namespace WellaTor.Resources.layout
{
    public class FileManagerViewHolder : RecyclerView.ViewHolder
    {
        public TextView FileRowCounter { get; set; }

        public TextView FileName { get; set; }


        public FileManagerViewHolder(View rowView, Action<int> click) : base(rowView)
        {
            FileName = rowView.FindViewById<TextView>(Resource.Id.lblFileName);
            FileRowCounter = rowView.FindViewById<TextView>(Resource.Id.lblFileRowCounter);

            // LayoutPosition is read when the tap happens, so a recycled row reports its current
            // place.
            rowView.Click += (sender, e) => { click(LayoutPosition); };
        }
    }
}
