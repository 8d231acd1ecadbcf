/*
 * Feeds a RecyclerView one row per Image in a list held by reference. OnCreateViewHolder inflates
 * a CustomImageRow and wraps it in a MyHolder, which looks up its ImageView once. OnBindViewHolder
 * then puts the Drawable at that position into the cached view.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;

namespace WellaTor.Resources.layout
{
    public class CustomImageAdapter : RecyclerView.Adapter
    {
        public Context context;
        public List<Image> images;
        public LayoutInflater inflater;
        public int resource;
        /// <summary>
        /// Only the list reference is stored, so ItemCount and binding see later edits the caller
        /// makes to it. The RecyclerView still has to be notified before it redraws.
        /// </summary>
        public CustomImageAdapter(Context context, int resource, List<Image> images)
        {
            this.context = context;
            this.resource = resource;
            this.images = images;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The parent is passed so the row's layout parameters resolve. attachToRoot is false
            // because RecyclerView attaches the row itself.
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CustomImageRow, parent, false);

            return new MyHolder(itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {

            MyHolder mh = holder as MyHolder;

            // Every holder here comes from OnCreateViewHolder, so the cast yields a MyHolder with
            // its ImageView already found.
            mh.Img.SetImageDrawable(images[position].ImageObject);
        }

        public override int ItemCount
        {
            get
            {
                return images.Count;
            }
        }

    }


    ///<summary>
    ///Setup Image list
    ///</summary>

    public class MyHolder : RecyclerView.ViewHolder
    {
        public MyHolder(View v) : base(v)
        {
            // The lookup runs once per inflated row, and each rebind reuses the result.
            Img = v.FindViewById<ImageView>(Resource.Id.imageView);
        }

        public ImageView Img { get; private set; }
    }

    public class Image
    {
        private Drawable imageObject;

        public Image(Drawable imageObject)
        {
            this.imageObject = imageObject;
        }

        public Drawable ImageObject
        {
            get
            {
                return imageObject;
            }
        }
    }

}
