// Stand-in for Android.Widget of the Android platform: text views, buttons, switches, lists, number pickers,
// toasts. User input arrives from Host.Phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Host;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        string text;
        /// <summary>
        /// The duration is dropped, and Show only writes the text to the phone's log, whereas
        /// Android shows the toast on screen for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => Phone.Current.Log("toast: " + text);
    }

    public class LinearLayout : ViewGroup
    {
        public const int Vertical = 1;
        public LinearLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public virtual string Text { get; set; }
        internal override string Shown => Text;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    /// <summary>Raises TextChanged on every change of Text, also when the app sets it.</summary>
    public class EditText : TextView
    {
        string text = "";
        public EditText(Context context) : base(context) { }
        public event EventHandler<Text.TextChangedEventArgs> TextChanged;

        public override string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                TextChanged?.Invoke(this, new Text.TextChangedEventArgs());
            }
        }

        /// <summary>
        /// Does nothing here, whereas on Android it moves the cursor to the given index in the
        /// text.
        /// </summary>
        public void SetSelection(int index) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;
        public CompoundButton(Context context) : base(context) { }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public Drawable ThumbDrawable { get; } = new Drawable();

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs());
            }
        }

        internal override void Tap()
        {
            if (!Clickable) return;
            Checked = !Checked;
            PerformClick();
        }

        internal override string Shown => $"{Text} [{(Checked ? "on" : "off")}]" + (ThumbDrawable.ColorFilter == null ? "" : $" thumb #{ThumbDrawable.ColorFilter.Color & 0xFFFFFF:X6}");

        public class CheckedChangeEventArgs : EventArgs { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        Drawable drawable;
        public ImageView(Context context) : base(context) { }
        public void SetImageDrawable(Drawable drawable) => this.drawable = drawable;
        internal override string Shown => drawable?.ToString();
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class NumberPicker : View
    {
        public NumberPicker(Context context) : base(context) { }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        /// <summary>
        /// Any number is stored as set, unlike Android's NumberPicker, which keeps the value
        /// between MinValue and MaxValue.
        /// </summary>
        public int Value { get; set; }
        public event EventHandler<ValueChangeEventArgs> ValueChanged;
        internal override string Shown => Value.ToString();

        /// <summary>The user picks a value.</summary>
        internal void Pick(int value)
        {
            Value = Math.Clamp(value, MinValue, MaxValue);
            ValueChanged?.Invoke(this, new ValueChangeEventArgs(this, Value));
        }

        public class ValueChangeEventArgs : EventArgs
        {
            public ValueChangeEventArgs(NumberPicker picker, int newVal) { Picker = picker; NewVal = newVal; }
            public NumberPicker Picker { get; }
            public int NewVal { get; }
        }
    }

    public abstract class BaseAdapter
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly IList objects;
        public ArrayAdapter(Context context, int textViewResourceId, IList objects) { this.objects = objects; }
        public override int Count => objects.Count;
        /// <summary>
        /// Always throws here, whereas Android's ArrayAdapter builds a text row for each item from
        /// the given resource id.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) => throw new NotSupportedException("The app's adapter builds its rows.");
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal void ClickRow(int position)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(position));
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }

    /// <summary>Rows come from the adapter's GetView(0..Count-1), built again after NotifyDataSetChanged.</summary>
    public class ListView : AdapterView
    {
        BaseAdapter adapter;
        public ListView(Context context) : base(context) { }
        public bool ItemsCanFocus { get; set; }

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                adapter.Changed += Rebuild;
                Rebuild();
            }
        }

        void Rebuild()
        {
            ClearViews();
            for (int i = 0; i < adapter.Count; i++) AddView(adapter.GetView(i, null, this));
        }
    }
}
