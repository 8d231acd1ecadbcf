/*
 * Drives the main screen through the test phone: pairing by scanning a code, skipping pairing, the
 * home counter, the settings and info screens, and the bottom bars. Tests check the screen text,
 * the preferences the app stored, the list of open activities, or the result of a pairing check
 * against the sync server, which is started only where a row names a server id. Theory rows cover
 * the variants of one job, such as the pairing code, the files in the app's folders, or the
 * pairing and network state.
 */
using System.IO;
using Android.App;
using Android.Content;
using WellaTor;
using Xunit;

namespace Tests
{
    /// <summary>The main screen's jobs: pairing, skipping, the home counter, settings, info and the bottom bars.</summary>
    public class MainTests : PhoneTest
    {
        /// <summary>
        /// Reads the app's own preferences file to check what pairing and settings stored.
        /// </summary>
        static ISharedPreferences Prefs => Application.Context.GetSharedPreferences("wellator_prefs", FileCreationMode.Private);

        /// <summary>
        /// The second row has no VestigingNaam, so an empty branch is expected; the part of the id
        /// before the underscore is stored as PairIdSplit, an id without one (third row) is stored
        /// whole, and the third row's trailing space must not stop the parse.
        /// </summary>
        [Theory]
        [InlineData(PairCode, "1234567_1", "1234567", "Tablet 1", 1, "Magazijn")]
        [InlineData("{\"Id\":\"7654321_2\",\"Naam\":\"Oud toestel\",\"Server\":\"10.0.0.5\",\"Soort\":2}", "7654321_2", "7654321", "Oud toestel", 2, "")]
        [InlineData("{\"Id\":\"1234567\",\"Naam\":\"Tablet 1\",\"Server\":\"localhost\",\"Soort\":3,\"VestigingNaam\":\"Oost\"} ", "1234567", "1234567", "Tablet 1", 3, "Oost")]
        public void PairingScanStoresTheCodeAndRestartsIntoHome(string code, string id, string split, string name, int soort, string vestiging)
        {
            Phone.Start();
            Phone.Answer(true);
            Phone.Tap("auto2");
            Assert.Contains("scanner waiting: Scan de koppelcode", Screen);
            Phone.Scan(code);
            Assert.Contains("toast: Toestel gekoppeld", Screen);
            Assert.Contains($"pairInfo: Versie: 1.0 / Naam: {name} / Vestiging: {vestiging}", Screen);
            // The restart after pairing leaves just one activity open.
            Assert.Single(Phone.Activities);
            Assert.Equal(id, Prefs.GetString("PairId", null));
            Assert.Equal(split, Prefs.GetString("PairIdSplit", null));
            Assert.Equal(name, Prefs.GetString("PairName", null));
            // Only the second row names a server other than localhost.
            Assert.Equal(code.Contains("10.0.0.5") ? "10.0.0.5" : "localhost", Prefs.GetString("PairServer", null));
            Assert.Equal(soort, Prefs.GetInt("PairSoort", 0));
            Assert.Equal(vestiging, Prefs.GetString("PairVestiging", null));
        }

        [Fact]
        public void WrongPairingCodeOffersRetryAndClose()
        {
            Phone.Start();
            Phone.Answer(true);
            Phone.Tap("auto2");
            // An Id of 123 is rejected as a pairing code.
            Phone.Scan("{\"Id\":\"123\",\"Naam\":\"Tablet 1\",\"Server\":\"localhost\",\"Soort\":1}");
            Assert.Contains("dialog: Ongeldige koppelcode", Screen);
            // Neutral reopens the scanner; after a second bad code the positive answer closes the
            // dialog and returns to the unpaired start screen with nothing stored.
            Phone.Button("neutral");
            Assert.Contains("scanner waiting", Screen);
            Phone.Scan("hello");
            Phone.Button("positive");
            Assert.DoesNotContain("dialog:", Screen);
            Assert.Contains("auto2: Koppelen", Screen);
            Assert.False(Prefs.Contains("PairName"));
        }

        [Fact]
        public void RepairingFromSettingsCanBeCancelled()
        {
            StartHome(paired: true);
            Phone.Tap("settingsButton");
            Phone.Tap("settingsOpenButton");
            // Cancelling keeps the earlier pairing and leaves a single activity.
            Phone.Tap("cancelPair");
            Assert.Contains("pairInfo: Versie: 1.0 / Naam: Tablet 1 / Vestiging: Magazijn", Screen);
            Assert.Equal("1234567_1", Prefs.GetString("PairId", null));
            Assert.Single(Phone.Activities);
        }

        [Fact]
        public void SkipAfterTwoSettingsVisitsLeavesOneHomeScreen()
        {
            StartHome();
            Phone.Tap("settingsButton");
            // The first visit is closed with Done and the second goes on to the pairing screen;
            // skipping there must not leave the earlier home screen behind, so one Back closes the
            // app.
            Phone.Tap("DoneSettingsButton");
            Phone.Tap("settingsButton");
            Phone.Tap("settingsOpenButton");
            Phone.Tap("auto1");
            Assert.Single(Phone.Activities);
            Phone.Back();
            Assert.Empty(Phone.Activities);
        }

        [Fact]
        public void SkipWorksWithoutServerAndIsRemembered()
        {
            StartHome();
            // Unpaired, the pair info is the version line alone; carriage returns are removed so
            // the match works with either line ending.
            Assert.Contains("pairInfo: Versie: 1.0\n", Screen.Replace("\r", ""));
            Phone.Tap("navigation_foto");
            // Unpaired, the send button reads OPSLAAN.
            Assert.Contains("syncFotosKnop: OPSLAAN", Screen);
            Phone.Back();
            Phone.Back();
            Assert.Empty(Phone.Activities);
            // Starting again goes straight to home without the skip button, which shows that the
            // skip is stored.
            Phone.Start();
            Assert.Contains("homeLayout", Screen);
            Assert.DoesNotContain("auto1", Screen);
        }

        [Theory]
        [InlineData(0, 0, null, "Geen items om te verzenden")]
        [InlineData(2, 1, "", "4 items klaar om te verzenden")]
        // cache.txt sits in the scan folder, so it counts as a scan file and once more when it holds lines.
        [InlineData(3, 1, "1   L1 O1\n", "6 items klaar om te verzenden")]
        public void HomeCountsPhotosScanFilesAndCache(int photos, int scans, string cache, string expected)
        {
            // Row two counts 2 photos, hhs_0.txt and the empty cache.txt as 4; an empty cache adds
            // nothing more, while the one line in row three does (3 + 1 + 1 + 1 = 6).
            for (int i = 0; i < photos; i++) File.WriteAllText(Path.Combine(Functies.FotoFolder, $"O{i}_1.jpg"), "x");
            for (int i = 0; i < scans; i++) File.WriteAllText(Path.Combine(Functies.ScanFolder, $"hhs_{i}.txt"), "x");
            if (cache != null) File.WriteAllText(Functies.CacheFile, cache);
            StartHome();
            Assert.Contains("SyncCounter: " + expected, Screen);
        }

        [Fact]
        public void SettingsAreSavedShownAgainAndReadByOtherScreens()
        {
            StartHome();
            Phone.Tap("settingsButton");
            // Old scanner mode starts on, so once the scanner switch is turned on, the photo
            // screen shows ScanInput.
            Assert.Contains("UseOldCheckSwitch: Oude scannermodus [on]", Screen);
            Phone.Tap("soundSwitch");
            Phone.Tap("isScannerSwitch");
            Phone.Tap("DoneSettingsButton");
            // Done has stored the changed sound setting.
            Assert.True(Prefs.GetBoolean("soundBool", false));
            Phone.Tap("navigation_foto");
            Assert.Contains("ScanInput", Screen);
            Phone.Back();
            Phone.Tap("settingsButton");
            Assert.Contains("soundSwitch: Geluid [on]", Screen);
            // Vibration was left untouched and still shows off.
            Assert.Contains("vibrationSwitch: Trillen [off]", Screen);
            Assert.Contains("isScannerSwitch: Toestel met scanner [on]", Screen);
        }

        [Theory]
        [InlineData(true, "1234567_1", true, "Test geslaagd")]
        [InlineData(true, "7654321_2", true, "Dit toestel is niet bekend bij de server")]
        [InlineData(true, null, true, "De server is niet bereikbaar")]
        [InlineData(true, "1234567_1", false, "Niet verbonden met wifi")]
        [InlineData(false, "1234567_1", true, "Dit toestel is niet gekoppeld")]
        public void InfoShowsDetailsAndTestsThePairing(bool paired, string serverId, bool wifi, string expected)
        {
            // Null starts no server; 7654321_2 runs a server that does not know this tablet.
            if (serverId != null) StartServer(serverId);
            StartHome(paired);
            Phone.Tap("calravelButton");
            // Opening and closing the info screen once first checks that it can be opened again.
            Phone.Tap("DoneInfoButton");
            Phone.Tap("calravelButton");
            // The network line shows the wifi name and address that the test phone reports.
            Assert.Contains("netwerkInfo: Netwerk: / Naam: StandInWifi / IP: 127.0.0.1", Screen);
            Assert.Contains(paired ? "Naam: Tablet 1 / Server: localhost / Vestiging: Magazijn" : "Naam: Niet gekoppeld / Server: Niet gekoppeld", Screen);
            if (!wifi) Phone.Wifi(false);
            Phone.Tap("testPairInfoButton");
            Assert.Contains(expected, Screen);
            // Exactly one dialog is showing, and it holds the result text.
            Assert.Single(Phone.Dialogs, d => d.IsShowing);
            Phone.Button("positive");
            Assert.DoesNotContain("loadingText", Screen);
            // After the dialog is closed, the loading text is gone and both buttons take taps
            // again.
            Assert.True(Phone.Find("testPairInfoButton").Clickable);
            Assert.True(Phone.Find("DoneInfoButton").Clickable);
        }

        [Fact]
        public void BottomBarsAndBackMoveBetweenScreens()
        {
            StartHome();
            // The tolk button opens the scanner screen; from there nav_foto opens photos, page_1
            // goes back to the scanner, and nav_fout returns home.
            Phone.Tap("navigation_tolk");
            Assert.IsType<ScannerActivity>(Phone.Top);
            Phone.Tap("nav_foto");
            Assert.IsType<FotoActivity>(Phone.Top);
            Phone.Tap("page_1");
            Assert.IsType<ScannerActivity>(Phone.Top);
            Phone.Tap("nav_fout");
            Assert.IsType<MainActivity>(Phone.Top);
            Phone.Tap("navigation_foto");
            // On the photo screen, bottom_home also returns home, and so does Back.
            Phone.Tap("bottom_home");
            Assert.IsType<MainActivity>(Phone.Top);
            Phone.Tap("navigation_foto");
            Phone.Back();
            Assert.IsType<MainActivity>(Phone.Top);
            // However the screens were crossed, only the home activity is left open.
            Assert.Single(Phone.Activities);
        }
    }
}
