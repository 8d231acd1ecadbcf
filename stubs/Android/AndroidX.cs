// Stand-in for the AndroidX and Material libraries the app calls: AppCompatActivity and Toolbar, ActivityCompat
// and ContextCompat (permissions), colour filters, DrawerLayout, RecyclerView, BottomNavigationView, NavigationView.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Host;

namespace AndroidX.AppCompat.App
{
    public class ActionBar
    {
        /// <summary>
        /// Does nothing here; in AndroidX, passing false hides the title in the action bar.
        /// </summary>
        public void SetDisplayShowTitleEnabled(bool showTitle) { }
        public void SetHomeButtonEnabled(bool enabled) { }
    }

    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public void InflateMenu(int resId) => Phone.Current.Table.Xml("Menu", resId);
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>Shows the system's permission prompt; the user answers it on the phone.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Phone.Current.RequestPermissions(activity, permissions);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Phone.Current.IsGranted(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.Core.Graphics
{
    public enum BlendModeCompat { SrcAtop }

    public static class BlendModeColorFilterCompat
    {
        /// <summary>
        /// The blend mode is dropped and only the colour kept; AndroidX builds a filter that
        /// applies the colour with that mode.
        /// </summary>
        public static ColorFilter CreateBlendModeColorFilterCompat(int color, BlendModeCompat blendModeCompat) => new ColorFilter { Color = color };
    }
}

namespace AndroidX.Core.View
{
    public static class GravityCompat
    {
        public const int Start = 0x800003;
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    /// <summary>The drawer's content (its NavigationView) shows only while the drawer is open.</summary>
    public class DrawerLayout : ViewGroup
    {
        bool open;
        public DrawerLayout(Context context) : base(context) { }
        /// <summary>
        /// The gravity is ignored and there is a single open flag; AndroidX opens the drawer at
        /// that edge.
        /// </summary>
        public void OpenDrawer(int gravity) => open = true;
        public void CloseDrawer(int gravity) => open = false;
        public bool IsDrawerOpen(int drawerGravity) => open;
        internal override IEnumerable<View> ShownChildren => Children.Where(c => open || !(c is Google.Android.Material.Navigation.NavigationView));
    }
}

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>Rows come from OnCreateViewHolder/OnBindViewHolder, built again after every change.</summary>
    public class RecyclerView : ViewGroup
    {
        Adapter adapter;
        public RecyclerView(Context context) : base(context) { }

        /// <summary>
        /// Ignored here: rows are always one list in adapter order.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) { }
        public void AddItemDecoration(ItemDecoration decor) { }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter = adapter;
            adapter.Changed += Rebuild;
            Rebuild();
        }

        void Rebuild()
        {
            ClearViews();
            // A holder is created and bound for every item on each change, whereas AndroidX
            // creates only enough for the visible rows and recycles them.
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                var holder = adapter.OnCreateViewHolder(this, 0);
                holder.LayoutPosition = i;
                adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
            }
        }

        internal void TapRow(int position)
        {
            Children[position].Tap();
        }

        public abstract class Adapter
        {
            internal event Action Changed;
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public void NotifyDataSetChanged() => Changed?.Invoke();
            /// <summary>
            /// Rebuilds every row, like NotifyDataSetChanged; AndroidX updates just the removed
            /// position.
            /// </summary>
            public void NotifyItemRemoved(int position) => Changed?.Invoke();
        }

        public abstract class ViewHolder
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int LayoutPosition { get; internal set; }
        }

        public abstract class LayoutManager { }
        public abstract class ItemDecoration { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public DividerItemDecoration(Context context, int orientation) { }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    /// <summary>Shows a view per menu item; tapping one, or setting SelectedItemId, raises NavigationItemSelected.</summary>
    public class BottomNavigationView : FrameLayout
    {
        int selected;
        public BottomNavigationView(Context context) : base(context) { }
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public int SelectedItemId
        {
            get => selected;
            set
            {
                selected = value;
                NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs((IMenuItem)FindViewById(value)));
            }
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(IMenuItem item) { Item = item; }
            public IMenuItem Item { get; }
        }
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationView : FrameLayout
    {
        public NavigationView(Context context) : base(context) { }
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        internal void Select(IMenuItem item) => NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(item));

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(IMenuItem menuItem) { MenuItem = menuItem; }
            public IMenuItem MenuItem { get; }
        }
    }
}
