// Stand-in for Android.App, Android.Content and Android.OS of the Android platform: activities and their
// lifecycle (run by Host.Phone), dialogs, intents, shared preferences, resources, permissions and device services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Host;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Flashlight = "android.permission.FLASHLIGHT";
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string Internet = "android.permission.INTERNET";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string Vibrate = "android.permission.VIBRATE";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : Context
    {
        public static Context Context => Phone.Current.App;
    }

    public class Activity : Context
    {
        internal View Content;
        internal bool Resumed, Finishing;
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public Application Application => Phone.Current.App;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back) return false;
            OnBackPressed();
            return true;
        }

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;
        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layoutResID)
        {
            Content = LayoutInflater.From(this).Inflate(layoutResID, null);
            Content.Width = Phone.ScreenWidth;
            Content.Height = Phone.ScreenHeight;
        }

        public View FindViewById(int id) => Content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public void Finish() => Phone.Current.Finish(this);
        public void Recreate() => Phone.Current.Recreate(this);
        /// <summary>
        /// Does nothing here; Android plays the given enter and exit animations.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }

        /// <summary>
        /// The saved state is always null here, while Android passes the saved Bundle when it
        /// recreates an activity, as after Recreate.
        /// </summary>
        internal void Create() { OnCreate(null); OnStart(); }
        internal void Resume() { if (Resumed || Finishing) return; Resumed = true; OnResume(); }
        internal void Pause() { if (!Resumed) return; Resumed = false; OnPause(); }
    }

    public class Dialog
    {
        internal View Content;
        internal string Title, Message;
        internal bool Cancelable = true;
        public Context Context { get; }
        public Window Window { get; } = new Window();
        public bool IsShowing { get; private set; }
        public event EventHandler DismissEvent;

        public Dialog(Context context) { Context = context; }

        public void SetContentView(int layoutResID) => Content = LayoutInflater.From(Context).Inflate(layoutResID, null);
        public T FindViewById<T>(int id) where T : View => (T)Content?.FindViewById(id);
        public void SetTitle(string title) => Title = title;

        public void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            Phone.Current.Dialogs.Add(this);
        }

        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Phone.Current.Dialogs.Remove(this);
            // The dismiss handlers run at once, inside Dismiss; Android posts them to run later on
            // the main thread.
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        internal virtual IEnumerable<View> Views => Content == null ? Enumerable.Empty<View>() : new[] { Content };
    }

    public class AlertDialog : Dialog
    {
        internal readonly SortedDictionary<int, (Button Button, EventHandler<DialogClickEventArgs> Handler)> Buttons = new SortedDictionary<int, (Button, EventHandler<DialogClickEventArgs>)>();

        AlertDialog(Context context) : base(context) { }

        public void SetMessage(string message) => Message = message;
        public Button GetButton(int whichButton) => Buttons.TryGetValue(whichButton, out var b) ? b.Button : null;

        /// <summary>A button whose Click the app subscribed runs only that handler and stays open; any other
        /// button calls its handler and dismisses the dialog.</summary>
        internal void Press(int which)
        {
            var (button, handler) = Buttons[which];
            if (button.HasClick) { button.PerformClick(); return; }
            handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public class Builder
        {
            readonly Context context;
            string title, message;
            View view;
            bool cancelable = true;
            readonly Dictionary<int, (string, EventHandler<DialogClickEventArgs>)> buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

            public Builder(Context context) { this.context = context; }

            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetView(View view) { this.view = view; return this; }
            public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[(int)DialogButtonType.Positive] = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[(int)DialogButtonType.Negative] = (text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[(int)DialogButtonType.Neutral] = (text, handler); return this; }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context) { Title = title, Message = message, Content = view, Cancelable = cancelable };
                // The buttons exist as soon as Create returns, so GetButton works before Show; on
                // Android it gives null until the dialog is shown.
                foreach (var b in buttons) dialog.Buttons[b.Key] = (new Button(context) { Text = b.Value.Item1 }, b.Value.Item2);
                return dialog;
            }
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }
    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public abstract class Context
    {
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string VibratorService = "vibrator";

        public Res.Resources Resources => Phone.Current.Resources;
        public Context ApplicationContext => Phone.Current.App;
        public string PackageName => Phone.Current.PackageName;
        public PackageManager PackageManager { get; } = new PackageManager();

        public string GetString(int resId) => Resources.GetString(resId);
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Phone.Current.Preferences(name);
        public object GetSystemService(string name) => Phone.Current.Service(name);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public void StartActivity(Intent intent) => Phone.Current.Launch(intent);
        /// <summary>
        /// Only logged: no receiver gets the intent, so a media scan request, for example, scans
        /// nothing.
        /// </summary>
        public void SendBroadcast(Intent intent) => Phone.Current.Log($"broadcast: {intent.Action} {intent.Data}");

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = Path.Combine(Phone.Current.Folder, "sdcard", "Android", "data", PackageName, "files", type ?? "");
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }
    }

    public class Intent
    {
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();
        internal Type Component { get; }
        internal string Action { get; }
        internal Net.Uri Data { get; private set; }

        public Intent(Context context, Type type) { Component = type; }
        public Intent(string action) { Action = action; }

        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Extras[name] = value; return this; }
        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
        /// <summary>
        /// The package is ignored; Android limits the intent to that package.
        /// </summary>
        public Intent SetPackage(string packageName) => this;
        public Intent SetData(Net.Uri data) { Data = data; return this; }
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        bool Commit();
    }

    /// <summary>One XML file per name in the device folder, written on Commit.</summary>
    internal class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string file;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<string, object> pending = new Dictionary<string, object>();

        public SharedPreferences(string file)
        {
            this.file = file;
            if (!File.Exists(file)) return;
            foreach (var e in XElement.Load(file).Elements())
            {
                var key = (string)e.Attribute("name");
                values[key] = e.Name.LocalName switch
                {
                    "boolean" => (object)(bool)e.Attribute("value"),
                    "int" => (int)e.Attribute("value"),
                    _ => e.Value,
                };
            }
        }

        public bool Contains(string key) => values.ContainsKey(key);
        public string GetString(string key, string defValue) => values.TryGetValue(key, out var v) ? (string)v : defValue;
        public bool GetBoolean(string key, bool defValue) => values.TryGetValue(key, out var v) ? (bool)v : defValue;
        public int GetInt(string key, int defValue) => values.TryGetValue(key, out var v) ? (int)v : defValue;
        /// <summary>
        /// Every Edit returns this same object, so puts from separate editors share one pending set
        /// and one Commit saves them all; Android gives a new editor each time.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) { pending[key] = value; return this; }
        public ISharedPreferencesEditor PutBoolean(string key, bool value) { pending[key] = value; return this; }
        public ISharedPreferencesEditor PutInt(string key, int value) { pending[key] = value; return this; }

        public bool Commit()
        {
            foreach (var p in pending) values[p.Key] = p.Value;
            pending.Clear();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            new XElement("map", values.Select(v => v.Value switch
            {
                bool b => new XElement("boolean", new XAttribute("name", v.Key), new XAttribute("value", b)),
                int i => new XElement("int", new XAttribute("name", v.Key), new XAttribute("value", i)),
                _ => new XElement("string", new XAttribute("name", v.Key), v.Value),
            })).Save(file);
            return true;
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public string GetString(int id) => Phone.Current.Table.String(id);

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum PackageInfoFlags { None = 0 }

    public class PackageInfo
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager
    {
        /// <summary>
        /// The package name and flags are ignored; every call gives the phone's own version name.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { VersionName = Phone.Current.VersionName };
    }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { Kitkat = 19, Oreo = 26, Q = 29, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API 30 (Android 11), whatever version checks the app makes.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public static class Environment
    {
        public const string DirectoryDocuments = "Documents";
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Path.Combine(Phone.Current.Folder, "sdcard"));
    }

    public class VibrationEffect
    {
        public const int DefaultAmplitude = -1;
        internal long Milliseconds;
        /// <summary>
        /// The amplitude is dropped; only the length reaches the vibration log.
        /// </summary>
        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect { Milliseconds = milliseconds };
    }

    /// <summary>Records what was done; the phone shows it.</summary>
    public class Vibrator
    {
        public void Vibrate(VibrationEffect effect) => Vibrate(effect.Milliseconds);
        public void Vibrate(long milliseconds) => Phone.Current.Log($"vibration: {milliseconds} ms");
    }
}
