/*
 * Lists file entries in a RecyclerView, each shown as a count and a short name. A tap on a row
 * raises RowClick with that row's position. OnCreateViewHolder hands the private Click method to
 * each FileManagerViewHolder, so a holder reports taps without holding the adapter.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;

namespace WellaTor.Resources.layout
{
    public class FileManagerAdapter : RecyclerView.Adapter
    {
        public event EventHandler<int> RowClick;

        /// <summary>
        /// Item1 is the number of photos or scans, and Item2 is a path whose last segment is
        /// displayed.
        /// </summary>
        public List<Tuple<int, string>> files;
        public bool IsFoto;

        public FileManagerAdapter(List<Tuple<int, string>> items, bool isfoto)
        {
            files = items;
            IsFoto = isfoto;
        }

        public override int ItemCount
        {
            get { return files.Count; }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            FileManagerViewHolder vh = holder as FileManagerViewHolder;
            var count = files[position].Item1;
            var name = files[position].Item2;

            // IsFoto only picks the word. A count of 3 gives "3 foto's", while 1 and also 0 take
            // the singular, e.g. "0 foto".
            if (IsFoto)
                vh.FileRowCounter.Text = $"{count} {(count > 1 ? "foto's" : "foto")}";
            else
                vh.FileRowCounter.Text = $"{count} {(count > 1 ? "scans" : "scan")}";

            // When the name has no '/', LastIndexOf returns -1 and the whole name is kept;
            // "a/b.jpg" becomes "b.jpg".
            vh.FileName.Text = name.Substring(name.LastIndexOf('/') + 1);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)

        {
            View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.FileManagerTitleRow, parent, false);
            return new FileManagerViewHolder(view, Click);
        }

        void Click(int pos)
        {
            // A tap with no subscriber is dropped.
            if (RowClick != null)
                RowClick(this, pos);

        }

    }
}
