/*
 * Checks the path from saved scans to the sync server. The tests cover the cache file, the
 * database rows and the numbered hhs_ scan files, then the upload, or the file list used when the
 * phone is not paired. A successful send must leave no rows, no cache file and no scan files, and
 * a failed send must keep the file. Further tests call ScannerFileSchrijven and GetPreviousScans
 * directly to pin down the fixed-width line format and which cached codes each mode reads back.
 */
using System;
using System.IO;
using System.Linq;
using WellaTor;
using Xunit;
using static WellaTor.Functies;

namespace Tests
{
    /// <summary>Saving scans to a scan file (FinalizeScan) and sending it, or the file list when not paired.</summary>
    public class ScanSyncTests : PhoneTest
    {
        /// <summary>
        /// A cache line in the scan file format: soort padded to 4 characters, codes padded to 18,
        /// then date and time and a name.
        /// </summary>
        const string CacheLine = "1   L1234567890123456 O1234567890123450 01-12-26 10:00   Oud";

        /// <summary>
        /// Opens the scanner and picks mode tab 2 from the drawer.
        /// </summary>
        void OpenRemoveMode()
        {
            Phone.Tap("navigation_tolk");
            Phone.Tap("btn_Menu");
            Phone.Tap("tab2");
        }

        [Fact]
        public void SaveWritesCacheAndRowsThenUploadsAndRemovesTheFile()
        {
            // Removes earlier uploads so that exactly one sent file can be expected.
            if (Directory.Exists(ServerFolder)) Directory.Delete(ServerFolder, true);
            StartServer();
            StartHome(paired: true);
            // Pre-existing cached scans, which end up as the first line of the sent file.
            File.WriteAllText(CacheFile, CacheLine + "\r\n");
            ScannerInsertScanRegel(ScanSoorten.ArtikelenVerkopen, code2: "A1234567890123456", amount: 3);
            OpenRemoveMode();
            Phone.Tap("btn_Hand");
            Phone.Input("O1234567890123456");
            // Confirming the typed O code stores it as a removal and raises the counter to 1.
            Phone.Button("positive");
            Assert.Contains("txt_AantalScans: Uitgeboekte onderdelen: 1", Screen);
            // Kept to prove the done button leaves the current screen for a new one.
            var before = Phone.Top;
            Phone.Tap("donebutton");
            Assert.Contains("toast: Alle scans zijn verstuurd.", Screen);
            Assert.Contains("txt_AantalScans: Uitgeboekte onderdelen: 0", Screen);
            Assert.NotSame(before, Phone.Top);
            Assert.Empty(Database.Table<ScanRegel>());
            Assert.False(File.Exists(CacheFile));
            Assert.Empty(ScanFiles);
            // The server stores uploads under the tablet id in a scans folder.
            var sent = Assert.Single(Directory.GetFiles(Path.Combine(ServerFolder, TabletId, "scans")));
            // Expected name pattern: hhs_ followed by a dd-dd-dd date and a time that ends in
            // three digits.
            Assert.Matches(@"/hhs_\d\d-\d\d-\d\d_\d\d-\d\d-\d{3}\.txt$", sent);
            var lines = File.ReadAllLines(sent);
            // Three lines in order: the cached line, then the stored article row, then the removal
            // row.
            Assert.Equal(3, lines.Length);
            Assert.Equal(CacheLine, lines[0]);
            Assert.StartsWith("33  GEENLOC           A1234567890123456 GEENLOC           3    ", lines[1]);
            Assert.StartsWith("6   GEENLOC           O1234567890123456 ", lines[2]);
            // The removal line ends with the paired tablet name.
            Assert.EndsWith("   Tablet 1 ", lines[2]);
        }

        /// <summary>
        /// Cases: no server running, a server that knows another id, and wifi off. Each shows its
        /// own toast and must not touch the scan file.
        /// </summary>
        [Theory]
        [InlineData(null, true, "De server is niet bereikbaar.")]
        [InlineData("7654321_2", true, "De koppeling met de server is mislukt.")]
        [InlineData(TabletId, false, "Niet verbonden met wifi.")]
        public void FailedSendKeepsTheScanFiles(string serverId, bool wifi, string toast)
        {
            if (serverId != null) StartServer(serverId);
            StartHome(paired: true);
            var file = Path.Combine(ScanFolder, "hhs_01-12-26_10-00-000.txt");
            File.WriteAllText(file, CacheLine + "\r\n");
            Phone.Tap("navigation_tolk");
            Phone.Wifi(wifi);
            Phone.Tap("donebutton");
            Assert.Contains("toast: " + toast, Screen);
            Assert.True(File.Exists(file));
            // The done button must be usable again after the failure.
            Assert.True(Phone.Find("donebutton").Clickable);
        }

        [Fact]
        public void UnpairedListSharesOrDeletesAfterTwoPresses()
        {
            // Not paired, so done writes a scan file and lists it instead of uploading.
            StartHome();
            File.WriteAllText(CacheFile, CacheLine + "\r\n");
            ScannerInsertScanRegel(ScanSoorten.OnderdelenVerwijderen, code2: "O1234567890123456");
            Phone.Tap("navigation_tolk");
            Phone.Tap("donebutton");
            var file = Assert.Single(ScanFiles);
            // Counts 2 scans: the cached line plus the stored removal row.
            Assert.Contains($"0: lblFileName: {Path.GetFileName(file)}  lblFileRowCounter: 2 scans", Screen);
            Phone.Row("filemanagerScannerList", 0);
            // Positive shares the file and then asks whether to delete it.
            Phone.Button("positive");
            Assert.Contains($"share: Scanbestand: {Path.GetFileName(file)}", Screen);
            Assert.Contains("dialog: Scanbestand verwijderen?", Screen);
            // Negative on the first question keeps the file, so deleting needs the second "are you
            // sure" prompt.
            Phone.Button("negative");
            Phone.Row("filemanagerScannerList", 0);
            Phone.Button("negative");
            Assert.Contains("dialog: Weet u het zeker?", Screen);
            Assert.True(File.Exists(file));
            Phone.Button("negative");
            // The second negative deletes the file and empties the list.
            Assert.False(File.Exists(file));
            Assert.DoesNotContain("lblFileName", Screen);
            Phone.Tap("cancelScanSync");
            Assert.DoesNotContain("filemanagerScannerList", Screen);
            Phone.Tap("donebutton");
            // With nothing cached, stored or filed, done reports that there is nothing to send.
            Assert.Contains("toast: Er zijn geen scans om te versturen.", Screen);
        }

        /// <summary>
        /// Soort 77 writes no target or amount. An empty or null naam falls back to TelefoonNaam,
        /// while "Tablet 1" is written as given. ArtikelenInventariseren is written as 998.
        /// </summary>
        [Theory]
        [InlineData(ScanSoorten.LocatiesVerhuizen, "", "77  GEENLOC           O1234567890123456 01-12-26 10:05   Toestel \r\n")]
        [InlineData(ScanSoorten.ArtikelenVerkopen, "Tablet 1", "33  GEENLOC           O1234567890123456 L123456789        4    01-12-26 10:05   Tablet 1 \r\n")]
        [InlineData(ScanSoorten.ArtikelenInventariseren, null, "998 GEENLOC           O1234567890123456 L123456789        4    01-12-26 10:05   Toestel \r\n")]
        public void ScanFileLineFormats(ScanSoorten soort, string naam, string line)
        {
            TelefoonNaam = "Toestel";
            var file = Path.Combine(ScanFolder, "t.txt");
            File.WriteAllText(file, "");
            // The date is written as dd-MM-yy HH:mm followed by three spaces, giving "01-12-26
            // 10:05   ".
            Assert.True(ScannerFileSchrijven(file, soort, "GEENLOC", "O1234567890123456", "L123456789", 4, naam, new DateTime(2026, 12, 1, 10, 5, 0)));
            Assert.Equal(line, File.ReadAllText(file));
        }

        [Fact]
        public void ScanFileIsNotWrittenWhenMissing()
        {
            var file = Path.Combine(ScanFolder, "missing.txt");
            // ScannerFileSchrijven returns false for a file that does not exist and does not
            // create it.
            Assert.False(ScannerFileSchrijven(file, ScanSoorten.OnderdelenVerwijderen, Deel: "O1234567890123456"));
            Assert.False(File.Exists(file));
        }

        /// <summary>
        /// Which cached codes each mode reads back. OnderdelenPlaatsen takes the soort 1 O codes
        /// from any location (451 and 453) but not the A code. VoertuigenInventariseren takes code1
        /// of the soort 7 line. Classificatie takes none.
        /// </summary>
        [Theory]
        [InlineData(ScanSoorten.OnderdelenPlaatsen, "O1234567890123451 O1234567890123453")]
        [InlineData(ScanSoorten.ArtikelenPlaatsen, "A1234567890123452")]
        [InlineData(ScanSoorten.BulkVerkoop, "O1234567890123454")]
        [InlineData(ScanSoorten.ArtikelenVerkopen, "A1234567890123455")]
        [InlineData(ScanSoorten.OnderdelenVerwijderen, "O1234567890123456")]
        [InlineData(ScanSoorten.VoertuigenInventariseren, "V1234567890123457")]
        [InlineData(ScanSoorten.LocatiesVerhuizen, "L123456789")]
        [InlineData(ScanSoorten.Classificatie, "")]
        public void PreviousScansComeFromTheCacheFile(ScanSoorten soort, string codes)
        {
            File.WriteAllLines(CacheFile, new[]
            {
                "1   L1234567890123456 O1234567890123451 01-12-26 10:00   T",
                "1   L1234567890123456 A1234567890123452 01-12-26 10:00   T",
                "1   L9999999999999999 O1234567890123453 01-12-26 10:00   T",
                "3   GEENLOC           O1234567890123454 01-12-26 10:00   T",
                "3   GEENLOC           A1234567890123455 01-12-26 10:00   T",
                "6   GEENLOC           O1234567890123456 01-12-26 10:00   T",
                "7   V1234567890123457 L1234567890123456 01-12-26 10:00   T",
                "77  L1234567890123456 L123456789        01-12-26 10:00   T",
            });
            // This database row must not show up, because previous scans come only from the cache
            // file.
            ScannerInsertScanRegel(soort, "L1234567890123456", "O1234567890123459");
            Assert.Equal(codes, string.Join(" ", GetPreviousScans(soort)));
        }
    }
}
