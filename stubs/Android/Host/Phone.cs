// The stand-in phone (the host): runs the app's activities on one looper, keeps its storage in a device folder,
// and turns the user's touches, keys, camera images and answers into the calls Android would make.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;
using ZXing.Mobile;

namespace Host
{
    public class PhoneException : Exception
    {
        public PhoneException(string message) : base(message) { }
    }

    /// <summary>The app's resources, read by reflection on its Resource class and from its embedded files.</summary>
    internal class ResourceTable
    {
        readonly Assembly app;
        readonly Dictionary<int, (string Kind, string Name)> names = new Dictionary<int, (string, string)>();
        readonly Dictionary<(string, string), int> ids = new Dictionary<(string, string), int>();
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public ResourceTable(Assembly app)
        {
            this.app = app;
            var resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedTypes().Any());
            foreach (var kind in resource.GetNestedTypes())
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    var value = (int)field.GetValue(null);
                    names[value] = (kind.Name, field.Name);
                    ids[(kind.Name, field.Name)] = value;
                }
            foreach (var file in app.GetManifestResourceNames().Where(n => n.StartsWith("Resources/values/")))
                foreach (var e in Load(file).Root.Elements("string"))
                    strings[(string)e.Attribute("name")] = Unescape(e.Value);
        }

        /// <summary>As aapt: quoted text is kept as it is, other text is trimmed; backslash escapes.</summary>
        static string Unescape(string s)
        {
            s = s.Length > 1 && s[0] == '"' && s[^1] == '"' ? s[1..^1] : Regex.Replace(s.Trim(), @"\s+", " ");
            return Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value);
        }

        public XDocument Load(string name) => XDocument.Load(app.GetManifestResourceStream(name) ?? throw new Resources.NotFoundException(name));
        public int Id(string kind, string name) => ids.TryGetValue((kind, name), out var id) ? id : throw new Resources.NotFoundException($"Resource.{kind}.{name}");
        public string Name(int id) => names.TryGetValue(id, out var n) ? n.Name : null;

        public string Name(string kind, int id) =>
            names.TryGetValue(id, out var n) && n.Kind == kind ? n.Name : throw new Resources.NotFoundException($"{kind} resource 0x{id:x8}");

        public string String(int id) => strings.TryGetValue(Name("String", id), out var s) ? s : throw new Resources.NotFoundException("String resource " + Name(id));

        public XDocument Xml(string kind, int id) =>
            Load($"Resources/{(kind == "Layout" ? "layout" : kind == "Menu" ? "menu" : "anim")}/{Name(kind, id)}.xml");
    }

    public class Phone
    {
        public const int ScreenWidth = 1080, ScreenHeight = 1920;
        public const string Ssid = "StandInWifi";
        public const int IpAddress = 0x0100007F;
        static readonly TimeSpan CommandLimit = TimeSpan.FromSeconds(40), WaitLimit = TimeSpan.FromSeconds(120);

        public static Phone Current { get; private set; }
        public string Folder { get; }
        public Looper Looper { get; } = new Looper();
        public bool WifiOn { get; private set; } = true;
        public List<string> Events { get; } = new List<string>();
        public List<Exception> Crashes { get; } = new List<Exception>();
        public List<Activity> Activities { get; } = new List<Activity>();
        public List<Dialog> Dialogs { get; } = new List<Dialog>();
        internal Application App { get; } = new Application();
        internal Resources Resources { get; } = new Resources();
        internal ResourceTable Table { get; }
        internal string PackageName { get; }
        internal string VersionName { get; }
        readonly Type launcher;
        readonly string[] declared;
        readonly HashSet<string> granted;
        readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();
        TaskCompletionSource<ZXing.Result> scanner;
        MobileBarcodeScanner scannerView;
        TaskCompletionSource<FileResult> camera;
        (Activity Activity, string[] Permissions)? permissionRequest;

        /// <summary>A phone whose storage is the device folder (made when missing, kept between runs), with the app
        /// installed from its assembly.</summary>
        public Phone(string folder, Assembly app)
        {
            Folder = Path.GetFullPath(folder);
            // .NET reads SpecialFolder.Personal as $HOME/Documents, and only while that folder exists.
            Directory.CreateDirectory(Path.Combine(Folder, "data", "files", "Documents"));
            System.Environment.SetEnvironmentVariable("HOME", Path.Combine(Folder, "data", "files"));
            Current = this;
            // Timers post the app's continuations from pool threads; enough of them keeps a 150 ms delay short.
            System.Threading.ThreadPool.SetMinThreads(16, 16);
            Table = new ResourceTable(app);
            var manifest = Table.Load("AndroidManifest.xml").Root;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            PackageName = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(android + "versionName");
            declared = manifest.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")).ToArray();
            granted = File.Exists(PermissionsFile) ? File.ReadAllLines(PermissionsFile).ToHashSet() : new HashSet<string>();
            launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Looper.WaitingForUser = () => scanner != null || camera != null || permissionRequest != null;
            Looper.Crash = e => { Crashes.Add(e); Log("crash: " + e); };
        }

        string PermissionsFile => Path.Combine(Folder, "permissions.txt");
        public Activity Top => Activities.LastOrDefault();
        public Dialog OpenDialog => Dialogs.LastOrDefault();

        public void Log(string line)
        {
            lock (Events) Events.Add(line);
        }

        // ---- what the platform asks of the phone ----

        internal ISharedPreferences Preferences(string name)
        {
            if (!preferences.TryGetValue(name, out var p))
                preferences[name] = p = new SharedPreferences(Path.Combine(Folder, "data", "shared_prefs", name + ".xml"));
            return p;
        }

        /// <summary>
        /// Any other service name gives null, including services Android itself provides, such as
        /// the location or notification managers.
        /// </summary>
        internal object Service(string name) => name switch
        {
            Context.ConnectivityService => new Android.Net.ConnectivityManager(),
            Context.WifiService => new Android.Net.Wifi.WifiManager(),
            Context.VibratorService => new Android.OS.Vibrator(),
            _ => null,
        };

        /// <summary>
        /// A permission counts only once it is declared and allowed through Answer. Android grants
        /// normal permissions such as INTERNET at install without asking, but here those are also
        /// not granted until they are answered.
        /// </summary>
        internal bool IsGranted(string permission) => declared.Contains(permission) && granted.Contains(permission);

        internal void RequestPermissions(Activity activity, string[] permissions) => permissionRequest = (activity, permissions);

        internal Task<ZXing.Result> OpenScanner(MobileBarcodeScanner view)
        {
            scannerView = view;
            scanner = new TaskCompletionSource<ZXing.Result>();
            return scanner.Task;
        }

        internal Task<FileResult> OpenCamera()
        {
            camera = new TaskCompletionSource<FileResult>();
            return camera.Task;
        }

        /// <summary>StartActivity: the top activity is paused, the new one created, started and resumed.</summary>
        internal void Launch(Intent intent) => Looper.Post(() =>
        {
            // The covered activity is only paused; Android would also stop it once the new one is
            // shown.
            Top?.Pause();
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            Activities.Add(activity);
            activity.Create();
            activity.Resume();
        });

        internal void Finish(Activity activity)
        {
            if (activity.Finishing) return;
            activity.Finishing = true;
            Looper.Post(() =>
            {
                // The finished activity is paused and dropped with no stop or destroy call, both
                // of which Android makes.
                activity.Pause();
                Remove(activity);
                Looper.Post(() => Top?.Resume());
            });
        }

        internal void Recreate(Activity activity) => Looper.Post(() =>
        {
            int index = Activities.IndexOf(activity);
            if (index < 0 || activity.Finishing) return;
            bool top = activity == Top;
            activity.Pause();
            Remove(activity);
            var fresh = (Activity)Activator.CreateInstance(activity.GetType());
            fresh.Intent = activity.Intent;
            Activities.Insert(index, fresh);
            fresh.Create();
            if (top) fresh.Resume();
        });

        void Remove(Activity activity)
        {
            Activities.Remove(activity);
            Dialogs.RemoveAll(d => d.Context == activity);
            if (permissionRequest?.Activity == activity) permissionRequest = null;
        }

        // ---- what the user does ----

        void Do(Action action, TimeSpan? limit = null)
        {
            lock (Events) Events.Clear();
            if (action != null) Looper.Post(action);
            Looper.Pump(limit ?? CommandLimit);
        }

        /// <summary>Starts the launcher activity.</summary>
        public void Start() => Do(() => Launch(new Intent(App, launcher)));

        /// <summary>The view with this android:id that the user sees: the camera covers everything, the scanner shows
        /// only its overlay, an open dialog only its own views; else the top activity.</summary>
        public View Find(string id)
        {
            int value = Table.Id("Id", id);
            if (camera != null) throw new PhoneException("the camera is open");
            var roots = scanner != null ? new[] { scannerView.CustomOverlay } : OpenDialog?.Views.ToArray() ?? new[] { Top?.Content };
            return roots.Where(r => r != null).Select(r => Shown(r, value)).FirstOrDefault(v => v != null) ?? throw new PhoneException($"{id} is not on the screen");
        }

        static View Shown(View view, int id)
        {
            if (!view.IsShown) return null;
            if (view.Id == id) return view;
            return view.ShownChildren.Select(c => Shown(c, id)).FirstOrDefault(v => v != null);
        }

        T Find<T>(string id) where T : View => Find(id) as T ?? throw new PhoneException($"{id} is not a {typeof(T).Name}");

        public void Tap(string id)
        {
            var view = Find(id);
            Do(view.Tap);
        }

        public void Text(string id, string text)
        {
            var field = Find<EditText>(id);
            Do(() => field.Text = text);
        }

        public void Input(string text)
        {
            var field = OpenDialog?.Views.SelectMany(All).OfType<EditText>().FirstOrDefault() ?? throw new PhoneException("no dialog with a text field");
            Do(() => field.Text = text);
        }

        public void Button(string which)
        {
            var dialog = OpenDialog as AlertDialog ?? throw new PhoneException("no dialog with buttons");
            int type = which switch { "positive" => -1, "negative" => -2, "neutral" => -3, _ => throw new PhoneException("button positive, negative or neutral") };
            if (!dialog.Buttons.ContainsKey(type)) throw new PhoneException($"the dialog has no {which} button");
            Do(() => dialog.Press(type));
        }

        public void Row(string id, int row)
        {
            var list = Find(id);
            if (row < 0 || !(list is ViewGroup g) || row >= g.Children.Count) throw new PhoneException($"no row {row} in {id}");
            if (list is ListView lv) Do(() => lv.ClickRow(row));
            else if (list is AndroidX.RecyclerView.Widget.RecyclerView rv) Do(() => rv.TapRow(row));
            else throw new PhoneException($"{id} is not a list");
        }

        public void Pick(string id, int row, int value)
        {
            var list = Find<ListView>(id);
            if (row < 0 || row >= list.Children.Count) throw new PhoneException($"no row {row}");
            var picker = All(list.Children[row]).OfType<NumberPicker>().FirstOrDefault(p => p.IsShown) ?? throw new PhoneException("no number picker in that row");
            Do(() => picker.Pick(value));
        }

        /// <summary>A hardware scanner sends the text as key presses: KeyDown and KeyUp per character.</summary>
        public void Keys(string text)
        {
            var activity = Top ?? throw new PhoneException("no activity");
            Do(() =>
            {
                foreach (char c in text)
                {
                    // Capital and small letters get the same key code and no Shift key events are
                    // sent, where a real keyboard wraps capitals in Shift presses; the character
                    // itself still travels in each event.
                    var code = char.IsLetter(c) && c < 128 ? Keycode.A + (char.ToUpperInvariant(c) - 'A')
                        : char.IsDigit(c) ? Keycode.Num0 + (c - '0')
                        : c == '.' ? Keycode.Period : c == ',' ? Keycode.Comma : c == ' ' ? Keycode.Space : c == '-' ? Keycode.Minus : Keycode.Unknown;
                    activity.OnKeyDown(code, new KeyEvent(code, c));
                    activity.OnKeyUp(code, new KeyEvent(code, c));
                }
            });
        }

        /// <summary>The camera scanner reads the text, or (null) the user backs out.</summary>
        public void Scan(string text)
        {
            var waiting = scanner ?? throw new PhoneException("no scanner is open");
            Do(() =>
            {
                scanner = null;
                // The result holds only the text and the QR format; its raw bytes and result
                // points are null, which a real ZXing scan fills in.
                waiting.SetResult(text == null ? null : new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE));
            });
        }

        /// <summary>The camera takes the file as the photo, or (null) the user backs out.</summary>
        public void Photo(string file)
        {
            var waiting = camera ?? throw new PhoneException("the camera is not open");
            if (file != null && !File.Exists(file)) throw new PhoneException("no file " + file);
            Do(() =>
            {
                camera = null;
                waiting.SetResult(file == null ? null : new FileResult(Path.GetFullPath(file)));
            });
        }

        /// <summary>Answers the system's permission request; answering pauses and resumes the activity.</summary>
        public void Answer(bool allow)
        {
            var request = permissionRequest ?? throw new PhoneException("no permission request");
            Do(() =>
            {
                permissionRequest = null;
                if (allow)
                {
                    granted.UnionWith(request.Permissions.Where(declared.Contains));
                    File.WriteAllLines(PermissionsFile, granted);
                }
                request.Activity.Pause();
                request.Activity.Resume();
            });
        }

        public void Wifi(bool on)
        {
            WifiOn = on;
            Do(null);
        }

        public void Back()
        {
            if (permissionRequest != null) { Answer(false); return; }
            if (scanner != null) { Scan(null); return; }
            if (camera != null) { Photo(null); return; }
            Do(() =>
            {
                if (OpenDialog != null)
                {
                    if (OpenDialog.Cancelable) OpenDialog.Dismiss();
                    return;
                }
                var activity = Top;
                if (activity == null) return;
                activity.OnKeyDown(Keycode.Back, new KeyEvent(Keycode.Back));
                activity.OnKeyUp(Keycode.Back, new KeyEvent(Keycode.Back));
            });
        }

        /// <summary>Lets running work (network, timers) finish.</summary>
        public void Wait() => Do(null, WaitLimit);

        // ---- what the user sees ----

        static IEnumerable<View> All(View view) => new[] { view }.Concat(view is ViewGroup g ? g.Children.SelectMany(All) : Enumerable.Empty<View>());

        /// <summary>The top activity's visible views, an open dialog, a waiting prompt, and what happened since the
        /// last command.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            sb.AppendLine(Top == null ? "(no activity)" : Top.GetType().Name);
            if (Top?.Content != null) Print(sb, Top.Content, 1);
            if (OpenDialog is Dialog dialog)
            {
                sb.AppendLine("dialog: " + OneLine(dialog.Title));
                if (!string.IsNullOrEmpty(dialog.Message)) sb.AppendLine("  message: " + OneLine(dialog.Message));
                foreach (var v in dialog.Views) Print(sb, v, 1);
                if (dialog is AlertDialog alert)
                    foreach (var b in alert.Buttons)
                        sb.AppendLine($"  button {(b.Key == -1 ? "positive" : b.Key == -2 ? "negative" : "neutral")}: {b.Value.Button.Text}");
            }
            if (scanner != null)
            {
                sb.AppendLine("scanner waiting: " + scannerView.BottomText);
                if (scannerView.CustomOverlay != null) Print(sb, scannerView.CustomOverlay, 1);
            }
            if (camera != null) sb.AppendLine("camera waiting for a photo");
            if (permissionRequest is var (_, permissions)) sb.AppendLine("permission request: " + string.Join(", ", permissions));
            lock (Events) foreach (var e in Events) sb.AppendLine(e);
            return sb.ToString();
        }

        static string OneLine(string text) => text?.Replace("\r", "").Replace("\n", " / ");

        string Line(View view)
        {
            var id = view.Id != 0 ? Table.Name(view.Id) : null;
            var shown = string.IsNullOrEmpty(view.Shown) ? null : OneLine(view.Shown);
            return id == null ? shown : shown == null ? id : $"{id}: {shown}";
        }

        void Print(StringBuilder sb, View view, int depth)
        {
            if (!view.IsShown) return;
            var line = Line(view);
            if (line != null) sb.Append(' ', depth * 2).AppendLine(line);
            int inner = line == null ? depth : depth + 1;
            if (view is ListView || view is AndroidX.RecyclerView.Widget.RecyclerView)
            {
                var rows = ((ViewGroup)view).Children;
                for (int i = 0; i < rows.Count; i++)
                    sb.Append(' ', inner * 2).AppendLine($"{i}: " + string.Join("  ", All(rows[i]).Where(v => Visible(v, rows[i])).Select(Line).Where(l => l != null)));
                return;
            }
            foreach (var child in view.ShownChildren) Print(sb, child, inner);
        }

        static bool Visible(View view, View root)
        {
            for (var v = view; v != null && v != root.Parent; v = v.Parent)
                if (!v.IsShown) return false;
            return true;
        }
    }
}
