// Stand-in for ZXing.Mobile's camera scanner (MobileBarcodeScanner) and Xamarin.Essentials' device services
// (DeviceInfo, AppInfo, Share, MediaPicker): the camera, the share sheet and the settings screen are the phone's.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Host;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool TryHarder { get; set; }
    }

    /// <summary>Shows the scanner with the app's overlay and waits for what the camera reads (null when the user
    /// backs out).</summary>
    public class MobileBarcodeScanner
    {
        public static void Initialize(Application app) { }
        public string BottomText { get; set; }
        public bool UseCustomOverlay { get; set; }
        public View CustomOverlay { get; set; }
        public void ToggleTorch() => Phone.Current.Log("torch toggled");
        public Task<Result> Scan(MobileBarcodeScanningOptions options) => Phone.Current.OpenScanner(this);
    }
}

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Manufacturer => "StandIn";
        public static string Model => "Phone";
        public static string VersionString => "11";
    }

    public static class AppInfo
    {
        public static void ShowSettingsUI() => Phone.Current.Log("settings opened");
    }

    public class FileBase
    {
        public FileBase(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath) { }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public class ShareMultipleFilesRequest
    {
        public string Title { get; set; }
        public List<ShareFile> Files { get; set; }
    }

    /// <summary>The share sheet: shows the title and the file names.</summary>
    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request) => Shown(request.Title, new[] { request.File });
        public static Task RequestAsync(ShareMultipleFilesRequest request) => Shown(request.Title, request.Files);

        static Task Shown(string title, IEnumerable<ShareFile> files)
        {
            Phone.Current.Log($"share: {title}: {string.Join(", ", files.Select(f => f.FileName))}");
            return Task.CompletedTask;
        }
    }

    /// <summary>The camera: waits for the photo the user gives, null when cancelled.</summary>
    public static class MediaPicker
    {
        public static Task<FileResult> CapturePhotoAsync() => Phone.Current.OpenCamera();
    }
}
