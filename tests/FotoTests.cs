/*
 * Drives the photo screen through the test phone and checks what it leaves behind: screen text,
 * stored preferences, the photo folder and, for sending, the files the sync server wrote. Each
 * test starts from an emptied device folder, so photos are set up by writing files straight into
 * FotoFolder rather than through the camera. Tests that send start the sync server first and pair
 * with the test code, because the paired state decides whether the send button uploads the photos
 * or offers to share them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using WellaTor;
using Xunit;
using static WellaTor.Functies;

namespace Tests
{
    /// <summary>Jobs 13 to 15: the photo screen, photographing an item (ImageActivity) and sending the photos.</summary>
    public class FotoTests : PhoneTest
    {
        /// <summary>
        /// Opens the same private preferences file the app uses, so a test can check what the app
        /// saved or preset a mode before a screen opens.
        /// </summary>
        static ISharedPreferences Prefs => Application.Context.GetSharedPreferences("wellator_prefs", FileCreationMode.Private);
        /// <summary>
        /// Content of every test photo; comparing a file with it byte for byte shows that a photo
        /// was copied or uploaded unchanged.
        /// </summary>
        static readonly byte[] Bytes = { 0xFF, 0xD8, 1, 2 };

        /// <summary>
        /// Writes count photos and returns their full paths; the index is appended to both halves
        /// of the name, so with a count of 2 the two files never collide.
        /// </summary>
        static string[] AddPhotos(int count) => Enumerable.Range(0, count).Select(i =>
        {
            var file = Path.Combine(FotoFolder, $"O123456789012345{i}_26120110000000{i}.jpg");
            File.WriteAllBytes(file, Bytes);
            return file;
        }).ToArray();

        [Fact]
        public void OnlineSwitchIsSavedAndCounterCountsPhotos()
        {
            AddPhotos(2);
            // A file that is not a photo sits beside the two photos, and the counter must still
            // read 2.
            File.WriteAllText(Path.Combine(FotoFolder, "notes.txt"), "x");
            StartHome();
            Phone.Tap("navigation_foto");
            Assert.Contains("OnlineSwitch: Online [on] thumb #46BDBF", Screen);
            Assert.DoesNotContain("OnlineSwitchWarning", Screen);
            Assert.Contains("FotoCounter: Foto's klaar om te verzenden: 2", Screen);
            // The tap turns the switch off; leaving the screen and opening it again then checks
            // that the off state is kept and that the offline warning appears.
            Phone.Tap("OnlineSwitch");
            Assert.Contains("OnlineSwitch: Online [off] thumb #C22F2F", Screen);
            Phone.Back();
            Phone.Tap("navigation_foto");
            Assert.Contains("OnlineSwitch: Online [off] thumb #C22F2F", Screen);
            Assert.Contains("OnlineSwitchWarning: Offline", Screen);
            // The default true would be returned for a missing key, so this passes only if the app
            // stored false.
            Assert.False(Prefs.GetBoolean("onlineBool", true));
        }

        [Fact]
        public void ShortCodeIsExpandedAndPhotoIsSavedUnderIt()
        {
            Phone.Start();
            Phone.Answer(true);
            Phone.Tap("auto2");
            // Pairs with the id 123456_1, whose first part the expanded code below is expected to
            // contain.
            Phone.Scan(PairCode.Replace(TabletId, "123456_1"));
            Phone.Tap("navigation_foto");
            Phone.Tap("buttonManInput");
            // The short code a12 is expected to become A, then 123456 from the pair id, then 12
            // padded with zeros to ten digits: A1234560000000012, 17 characters.
            Phone.Input("a12");
            Phone.Button("positive");
            Assert.Contains("imageCode: A1234560000000012", Screen);
            Assert.Contains("camera waiting for a photo", Screen);
            // A file in the temp folder plays the photo that the camera hands back.
            var cameraFile = Path.Combine(Path.GetTempPath(), "x.jpg");
            File.WriteAllBytes(cameraFile, Bytes);
            Phone.Photo(cameraFile);
            var photo = Assert.Single(FotoFiles);
            Assert.Contains("0: imageView: " + Path.GetFileName(photo), Screen);
            Assert.Equal(Bytes, File.ReadAllBytes(photo));
            var name = Path.GetFileName(photo);
            Assert.Matches(@"^A1234560000000012_\d{15}\.jpg$", name);
            // The name is the 17-character code, an underscore at index 17, and a 15-digit stamp
            // from index 18 (2+2+2+2+2+2+3 digits for yyMMddHHmmssfff), which must lie within the
            // last minute.
            Assert.InRange(DateTime.ParseExact(name.Substring(18, 15), "yyMMddHHmmssfff", CultureInfo.InvariantCulture), DateTime.Now.AddMinutes(-1), DateTime.Now);
            // Done returns to the photo screen, whose counter now includes the one new photo.
            Phone.Tap("imageDoneButton");
            Assert.IsType<FotoActivity>(Phone.Top);
            Assert.Contains("FotoCounter: Foto's klaar om te verzenden: 1", Screen);
        }

        [Theory]
        [InlineData("manual", "W123", true)]
        [InlineData("manual", "L123456789", false)]
        [InlineData("camera", "123456789012", true)]
        [InlineData("quick", "V1234567890123456", true)]
        [InlineData("camera", "L1234567890123456", false)]
        [InlineData("keys", "o1234567890123456", true)]
        [InlineData("keys", "912345678", false)]
        [InlineData("old", "1234A123456R12", true)]
        [InlineData("old", "A123", false)]
        public void EachInputWayAcceptsItemCodesOnly(string way, string code, bool accepted)
        {
            StartHome();
            // These are set after start but before the photo screen opens, so the screen reads
            // them: keys turns on scanner mode, old turns on scanner and old mode, quick turns on
            // the quick camera, and manual and camera leave all three off.
            Prefs.Edit().PutBoolean("isScannerBool", way == "keys" || way == "old").PutBoolean("useOldBool", way == "old")
                .PutBoolean("quickCameraBool", way == "quick").Commit();
            Phone.Tap("navigation_foto");
            // Manual types the code into a dialog, keys sends it as scanner keystrokes ended by a
            // period, old writes it into ScanInput, and quick and camera both go through
            // buttonScan.
            if (way == "manual")
            {
                Phone.Tap("buttonManInput");
                Phone.Input(code);
                Phone.Button("positive");
            }
            else if (way == "keys") Phone.Keys(code + ".");
            else if (way == "old") Phone.Text("ScanInput", code);
            else
            {
                Phone.Tap("buttonScan");
                Phone.Scan(code);
            }
            // A rejected code keeps the photo screen open; only the camera way answers with a
            // dialog that offers a rescan, and the others answer with a toast.
            if (!accepted)
            {
                Assert.IsType<FotoActivity>(Phone.Top);
                Assert.Contains(way == "camera" ? $"dialog: De scancode ({code}) is niet bekend." : "toast: Deze code is niet correct.", Screen);
                if (way == "camera") Assert.Contains("button neutral: Opnieuw scannen", Screen);
                return;
            }
            // The accepted code is shown upper-cased, as the row with a lower-case o checks.
            Assert.Contains("imageCode: " + code.ToUpperInvariant(), Screen);
            // Every way but camera opens the camera at once; the camera way waits for
            // takePhotoButton.
            Assert.Equal(way != "camera", Screen.Contains("camera waiting"));
            if (way == "camera") Phone.Tap("takePhotoButton");
            // No photo file is handed back, so leaving the screen must leave the photo folder
            // empty.
            Phone.Photo(null);
            Phone.Back();
            Assert.IsType<FotoActivity>(Phone.Top);
            Assert.Empty(FotoFiles);
        }

        [Fact]
        public void SendUploadsEachPhotoRemovesItAndCloses()
        {
            // The folder is emptied first, so the files read back below can only come from this
            // upload.
            if (Directory.Exists(ServerFolder)) Directory.Delete(ServerFolder, true);
            StartServer();
            StartHome(paired: true);
            var photos = AddPhotos(2);
            Phone.Tap("navigation_foto");
            Phone.Tap("syncFotosKnop");
            Assert.Contains("toast: Alle foto's zijn verstuurd.", Screen);
            Assert.IsType<MainActivity>(Phone.Top);
            Assert.Empty(FotoFiles);
            foreach (var photo in photos)
                Assert.Equal(Bytes, File.ReadAllBytes(Path.Combine(ServerFolder, TabletId, "fotos", Path.GetFileName(photo))));
            // One media-scanner broadcast is expected for each sent photo.
            Assert.Equal(2, Phone.Events.Count(e => e.StartsWith("broadcast: android.intent.action.MEDIA_SCANNER_SCAN_FILE")));
        }

        [Theory]
        [InlineData(null, true, "De server is niet bereikbaar.")]
        [InlineData("7654321_2", true, "De koppeling met de server is mislukt.")]
        [InlineData(TabletId, false, "Niet verbonden met wifi.")]
        public void FailedSendKeepsThePhotos(string serverId, bool wifi, string toast)
        {
            // Null starts no server, so the server is unreachable; 7654321_2 starts one that knows
            // only that id, so the paired TabletId fails the check; the last row has a server but
            // turns wifi off.
            if (serverId != null) StartServer(serverId);
            StartHome(paired: true);
            AddPhotos(1);
            Phone.Tap("navigation_foto");
            Phone.Wifi(wifi);
            Phone.Tap("syncFotosKnop");
            Assert.Contains("toast: " + toast, Screen);
            // In each case the photo stays and the send button can be tapped again.
            Assert.Single(FotoFiles);
            Assert.True(Phone.Find("syncFotosKnop").Clickable);
        }

        [Fact]
        public void UnpairedSharesThenAsksAndDeleteAsksTwice()
        {
            StartHome();
            var photos = AddPhotos(2);
            Phone.Tap("navigation_foto");
            // Unpaired, sending first asks whether to share; the positive answer shares the files
            // and then asks whether to delete them.
            Phone.Tap("syncFotosKnop");
            Phone.Button("positive");
            Assert.Contains("share: Fotobestanden: ", Screen);
            Assert.All(photos, p => Assert.Contains(Path.GetFileName(p), Screen));
            Assert.Contains("dialog: Foto's verwijderen?", Screen);
            Phone.Button("negative");
            Assert.Equal(2, FotoFiles.Length);
            // This time the negative answer to the share question leads straight to a
            // confirmation, and only the negative answer there deletes both photos.
            Phone.Tap("syncFotosKnop");
            Phone.Button("negative");
            Assert.Contains("dialog: Weet u het zeker?", Screen);
            Assert.Equal(2, FotoFiles.Length);
            Phone.Button("negative");
            Assert.Empty(FotoFiles);
            Assert.Contains("FotoCounter: Foto's klaar om te verzenden: 0", Screen);
            // With the folder empty, sending only shows a toast.
            Phone.Tap("syncFotosKnop");
            Assert.Contains("toast: Er zijn geen foto's om te versturen.", Screen);
        }
    }
}
