// Stand-in for the rest of the Android platform the app calls: Java.Lang.Runnable, Java.IO.File, Android.Net
// (connectivity and Wi-Fi of the stand-in phone), Android.Media.MediaPlayer and Android.Graphics.
using System;
using System.IO;
using Android.Content;
using Host;

namespace Java.Lang
{
    public class Runnable
    {
        readonly Action action;
        public Runnable(Action handler) { action = handler; }
        public void Run() => action();
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string pathname) { Path = pathname; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public override string ToString() => Path;
    }
}

namespace Android.Net
{
    public enum TransportType { Wifi = 1 }

    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public override string ToString() => text;
    }

    public class Network { }

    public class NetworkCapabilities
    {
        /// <summary>
        /// Every network reports the Wi-Fi transport and only that, where Android reports the
        /// transports the network really uses.
        /// </summary>
        public bool HasTransport(TransportType transportType) => transportType == TransportType.Wifi;
    }

    /// <summary>Wi-Fi is the phone's only network: on unless switched off.</summary>
    public class ConnectivityManager
    {
        public Network ActiveNetwork => Phone.Current.WifiOn ? new Network() : null;
        public NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities();
    }

    namespace Wifi
    {
        public class WifiInfo
        {
            public string SSID => Phone.Current.WifiOn ? "\"" + Phone.Ssid + "\"" : "<unknown ssid>";
            public int IpAddress => Phone.Current.WifiOn ? Phone.IpAddress : 0;
        }

        public class WifiManager
        {
            public WifiInfo ConnectionInfo => new WifiInfo();
        }
    }
}

namespace Android.Media
{
    /// <summary>Plays an existing raw resource: the phone shows its name.</summary>
    public class MediaPlayer
    {
        string name;
        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer { name = Phone.Current.Table.Name("Raw", resid) };
        /// <summary>
        /// Nothing is played; only the sound's resource name is written to the phone's event log.
        /// </summary>
        public void Start() => Phone.Current.Log("sound: " + name);
        public void Release() { }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        Color(int argb) { this.argb = argb; }
        public static Color Rgb(int red, int green, int blue) => new Color(unchecked((int)0xFF000000) | red << 16 | green << 8 | blue);
        public static implicit operator int(Color color) => color.argb;
    }

    public class ColorFilter
    {
        public int Color { get; internal set; }
    }

    namespace Drawables
    {
        public class Drawable
        {
            string path;
            public ColorFilter ColorFilter { get; private set; }
            public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;
            public static Drawable CreateFromPath(string pathName) => File.Exists(pathName) ? new Drawable { path = pathName } : null;
            public override string ToString() => path == null ? "drawable" : System.IO.Path.GetFileName(path);
        }
    }
}
