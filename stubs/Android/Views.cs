// Stand-in for Android.Views, Android.Views.Animations and Android.Text of the Android platform: the view tree
// built from the app's layout XML, key events, the window, animations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Views.Animations;
using Android.Widget;
using Host;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    [Flags] public enum WindowManagerFlags { DrawsSystemBarBackgrounds = unchecked((int)0x80000000) }
    [Flags] public enum SoftInput { StateHidden = 2, StateAlwaysHidden = 3, AdjustResize = 16, AdjustNothing = 48 }
    public enum MetaKeyStates { None = 0 }

    public enum Keycode
    {
        Unknown = 0, Back = 4,
        Num0 = 7, Num1, Num2, Num3, Num4, Num5, Num6, Num7, Num8, Num9,
        A = 29, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Comma = 55, Period = 56, Space = 62, Minus = 69,
    }

    public class KeyEvent
    {
        readonly char character;

        public KeyEvent(Keycode code, char character = '\0')
        {
            KeyCode = code;
            this.character = character;
        }

        public Keycode KeyCode { get; }
        public int UnicodeChar => character;
        public int GetUnicodeChar(MetaKeyStates metaState) => character;
    }

    public class Window
    {
        /// <summary>
        /// All four window calls ignore their arguments, while Android applies the flags,
        /// soft-input mode, size and background to the window.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }
        public void SetSoftInputMode(SoftInput mode) { }
        public void SetLayout(int width, int height) { }
        public void SetBackgroundDrawableResource(int resid) { }
    }

    public interface IMenuItem
    {
        int Order { get; }
    }

    public class View
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Focusable { get; set; } = true;
        /// <summary>
        /// Every view starts clickable here, while Android's plain View and TextView start not
        /// clickable until a click listener is set.
        /// </summary>
        public bool Clickable { get; set; } = true;
        public float Alpha { get; set; } = 1;
        public object Tag { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        internal Animation Animation { get; private set; }
        public ViewGroup Parent { get; internal set; }
        public event EventHandler Click;
        internal bool HasClick => Click != null;

        internal bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>A user's tap; ignored when the view is not clickable.</summary>
        internal virtual void Tap()
        {
            if (Clickable) PerformClick();
        }

        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
        public void StartAnimation(Animation animation) => Animation = animation;
        public void ClearAnimation() => Animation = null;
        public bool RequestFocus() => Focusable;

        /// <summary>What the screen shows for this view, or null.</summary>
        internal virtual string Shown => null;
        internal virtual IEnumerable<View> ShownChildren => Enumerable.Empty<View>();
        /// <summary>
        /// Only this view's own visibility counts, and zero alpha counts as hidden; Android's
        /// isShown instead also needs every ancestor to be visible and ignores alpha.
        /// </summary>
        internal bool IsShown => Visibility == ViewStates.Visible && Alpha > 0;
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        internal void AddView(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        internal void ClearViews() => Children.Clear();

        public override View FindViewById(int id) => base.FindViewById(id) ?? Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
        internal override IEnumerable<View> ShownChildren => Children;
    }

    /// <summary>As on Android the animation runs even without Start(): it is posted to the looper, which sets the
    /// end value and then runs the end action.</summary>
    public class ViewPropertyAnimator
    {
        float? alpha;
        Java.Lang.Runnable endAction;

        internal ViewPropertyAnimator(View view)
        {
            Phone.Current.Looper.Post(() =>
            {
                if (alpha.HasValue) view.Alpha = alpha.Value;
                endAction?.Run();
            });
        }

        /// <summary>
        /// The duration is ignored: the end value is set in one step when the looper runs the
        /// posted work, with no frames in between.
        /// </summary>
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator Alpha(float value) { alpha = value; return this; }
        public ViewPropertyAnimator WithLayer() => this;
        public ViewPropertyAnimator WithEndAction(Java.Lang.Runnable runnable) { endAction = runnable; return this; }
        public void Start() { }
    }

    public class LayoutInflater
    {
        static readonly Dictionary<string, Func<Context, View>> Classes = new Dictionary<string, Func<Context, View>>
        {
            ["View"] = c => new View(c),
            ["TextView"] = c => new TextView(c),
            ["Button"] = c => new Button(c),
            ["ImageButton"] = c => new ImageButton(c),
            ["EditText"] = c => new EditText(c),
            ["Switch"] = c => new Switch(c),
            ["ImageView"] = c => new ImageView(c),
            ["LinearLayout"] = c => new LinearLayout(c),
            ["RelativeLayout"] = c => new RelativeLayout(c),
            ["FrameLayout"] = c => new FrameLayout(c),
            ["ListView"] = c => new ListView(c),
            ["NumberPicker"] = c => new NumberPicker(c),
            ["DrawerLayout"] = c => new AndroidX.DrawerLayout.Widget.DrawerLayout(c),
            ["NavigationView"] = c => new Google.Android.Material.Navigation.NavigationView(c),
            ["BottomNavigationView"] = c => new Google.Android.Material.BottomNavigation.BottomNavigationView(c),
            ["RecyclerView"] = c => new AndroidX.RecyclerView.Widget.RecyclerView(c),
            ["Toolbar"] = c => new AndroidX.AppCompat.Widget.Toolbar(c),
        };
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";
        readonly Context context;

        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(Phone.Current.Table.Xml("Layout", resource).Root);
            if (root != null && attachToRoot) root.AddView(view);
            // With attachToRoot the inflated view is returned, not root, which is what Android
            // returns.
            return view;
        }

        View Build(XElement e)
        {
            var name = e.Name.LocalName.Split('.').Last();
            // Tags such as include or merge are not in the table and throw here, though Android
            // inflates them.
            if (!Classes.TryGetValue(name, out var make)) throw new InvalidOperationException("The stand-in has no view class " + e.Name.LocalName);
            var view = make(context);
            var table = Phone.Current.Table;
            // Only android:id, android:text, android:visibility and app:menu are read; sizes,
            // hints, onClick and every other attribute are ignored.
            var id = (string)e.Attribute(AndroidNs + "id");
            if (id != null) view.Id = table.Id("Id", id.Substring(id.IndexOf('/') + 1));
            var text = (string)e.Attribute(AndroidNs + "text");
            if (text != null && view is TextView tv) tv.Text = text.StartsWith("@string/") ? table.String(table.Id("String", text.Substring(8))) : text;
            view.Visibility = ((string)e.Attribute(AndroidNs + "visibility")) switch
            {
                "gone" => ViewStates.Gone,
                "invisible" => ViewStates.Invisible,
                _ => ViewStates.Visible,
            };
            var menu = (string)e.Attribute(AppNs + "menu");
            if (menu != null && view is ViewGroup menuHolder)
                foreach (var item in table.Xml("Menu", table.Id("Menu", menu.Substring(6))).Root.Elements())
                {
                    var itemId = (string)item.Attribute(AndroidNs + "id");
                    var title = (string)item.Attribute(AndroidNs + "title") ?? "";
                    menuHolder.AddView(new MenuItemView(context)
                    {
                        Id = table.Id("Id", itemId.Substring(itemId.IndexOf('/') + 1)),
                        Order = (int?)item.Attribute(AndroidNs + "orderInCategory") ?? 0,
                        Text = title.StartsWith("@string/") ? table.String(table.Id("String", title.Substring(8))) : title,
                    });
                }
            if (view is ViewGroup group)
                foreach (var child in e.Elements()) group.AddView(Build(child));
            return view;
        }
    }

    /// <summary>The view a navigation bar shows for a menu item; a tap selects the item.</summary>
    internal class MenuItemView : TextView, IMenuItem
    {
        public MenuItemView(Context context) : base(context) { }
        public int Order { get; set; }

        internal override void Tap()
        {
            if (!Clickable) return;
            if (Parent is Google.Android.Material.BottomNavigation.BottomNavigationView bar) bar.SelectedItemId = Id;
            else if (Parent is Google.Android.Material.Navigation.NavigationView nav) nav.Select(this);
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation
    {
        internal string Name;
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id) => new Animation { Name = Phone.Current.Table.Name("Animation", id) };
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs { }

    namespace Format
    {
        public static class Formatter
        {
            /// <summary>
            /// BitConverter follows the host's byte order, so this matches Android's
            /// lowest-byte-first dotted form only on little-endian machines.
            /// </summary>
            public static string FormatIpAddress(int ipv4Address) => string.Join(".", BitConverter.GetBytes(ipv4Address));
        }
    }
}
