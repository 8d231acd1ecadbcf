/*
 * Shared helpers and tests for the scanner screen: its 14 drawer modes, direct and camera scans,
 * hardware-scanner input, and the code rules underneath. ScanTest starts the app, skipping or
 * pairing, sets any settings switches and opens a mode tab. Its Manual and Rows helpers type a
 * code and read the stored rows. ScannerTests then combine UI runs through Phone and Screen with
 * direct calls to BarcodeIsMatch, IsKorteVariant, ShortToLongVariant and ScannerInsertScanRegel.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using WellaTor;
using Xunit;
using static WellaTor.Functies;

namespace Tests
{
    /// <summary>
    /// Base for scanner tests; OpenTab must run first, since it starts the app and opens the
    /// scanner.
    /// </summary>
    public abstract class ScanTest : PhoneTest
    {
        /// <summary>Starts (skipped, or paired with this id), sets the given settings switches and opens mode tab.</summary>
        protected void OpenTab(int tab, string pairId = null, params string[] switches)
        {
            Phone.Start();
            // Grants the permissions asked for in the welcome dialog.
            Phone.Answer(true);
            // auto1 skips pairing; auto2 pairs by scanning PairCode with the tablet id swapped for
            // pairId.
            Phone.Tap(pairId == null ? "auto1" : "auto2");
            if (pairId != null) Phone.Scan(PairCode.Replace(TabletId, pairId));
            // Switches are tapped in the given order, so each toggles once.
            if (switches.Length > 0)
            {
                Phone.Tap("settingsButton");
                foreach (var s in switches) Phone.Tap(s);
                Phone.Tap("DoneSettingsButton");
            }
            OpenScanner();
            Phone.Tap("tab" + tab);
        }

        /// <summary>The drawer opens after a 150 ms delay, which a busy machine can stretch past the settle time.</summary>
        protected void OpenScanner()
        {
            Phone.Tap("navigation_tolk");
            if (!Screen.Contains("tab14:")) Phone.Wait();
        }

        /// <summary>
        /// Opens the manual-entry dialog with the given button, types the code and confirms.
        /// </summary>
        protected void Manual(string button, string code)
        {
            Phone.Tap(button);
            Phone.Input(code);
            Phone.Button("positive");
        }

        /// <summary>
        /// Each stored ScanRegel as soort|code1|code2|code3|amount, the form the tests compare
        /// against.
        /// </summary>
        protected static List<string> Rows() =>
            Database.Table<ScanRegel>().ToList().Select(r => $"{r.Soort}|{r.Code1}|{r.Code2}|{r.Code3}|{r.Amount}").ToList();
    }

    /// <summary>The scanner screen: the 14 modes, direct scans (jobs 8, 9, 16) and the rules they rest on.</summary>
    public class ScannerTests : ScanTest
    {
        /// <summary>
        /// Reads a view's text directly instead of from the dump.
        /// </summary>
        string Text(string id) => ((TextView)Phone.Find(id)).Text;

        [Fact]
        public void DrawerModesSetTitleCounterAndInstructions()
        {
            StartHome();
            OpenScanner();
            Assert.Contains("tab14: Locaties verhuizen", Screen);
            var infos = new HashSet<string>();
            // Visits every mode in turn, reopening the drawer with btn_Menu after the first.
            for (int tab = 1; tab <= 14; tab++)
            {
                if (tab > 1) Phone.Tap("btn_Menu");
                string name = Text("tab" + tab);
                Phone.Tap("tab" + tab);
                // Choosing a mode closes the drawer.
                Assert.DoesNotContain("tab1:", Screen);
                Assert.Equal(name, Text("scantitle"));
                Assert.EndsWith(": 0", Text("txt_AantalScans"));
                // Only modes 2, 4, 5, 8, 11 and 12 have a scan label that does not mention a
                // location.
                Assert.Equal(tab == 2 || tab == 4 || tab == 5 || tab == 8 || tab == 11 || tab == 12, !Text("Scanlabel").Contains("locatie"));
                Phone.Tap("btn_Info");
                // Each mode's info dialog has exactly one message line, and all 14 messages must
                // differ.
                infos.Add(Screen.Split('\n').Single(l => l.StartsWith("  message: ")));
                Phone.Button("positive");
            }
            Assert.Equal(14, infos.Count);
        }

        [Fact]
        public void DirectModeStoresTypedAndCameraCodesAndRefusesOthers()
        {
            OpenTab(2);
            Manual("btn_Hand", "O1234567890123456");
            // The lowercase code is stored in upper case and merges with the first, giving amount
            // 2.
            Manual("btn_Hand", "o1234567890123456");
            Assert.Contains("0: lblBarcode: O1234567890123456  lblAmount: 2", Screen);
            Phone.Tap("btn_scan");
            Phone.Scan("O1234567890123457");
            Phone.Tap("btn_scan");
            Phone.Scan("A1234567890123457");
            // A camera scan of an A code in removal mode opens a not-recognised dialog; neutral
            // goes back to waiting for the scanner.
            Assert.Contains("dialog: De gescande code (A1234567890123457) wordt hier niet herkend.", Screen);
            Phone.Button("neutral");
            Assert.Contains("scanner waiting", Screen);
            Phone.Back();
            // A typed V code is refused with a toast, so the counter stays at 2.
            Manual("btn_Hand", "V1234567890123456");
            Assert.Contains("toast: Code niet herkend", Screen);
            Assert.Contains("txt_AantalScans: Uitgeboekte onderdelen: 2", Screen);
            Assert.Equal(new[] { "6|GEENLOC|O1234567890123456|GEENLOC|2", "6|GEENLOC|O1234567890123457|GEENLOC|1" }, Rows());
        }

        [Fact]
        public void ClassificationKeepsPriceDialogOpenUntilCodeFits()
        {
            OpenTab(5);
            Manual("btn_Hand", "O1234567890123456");
            // ABCD is longer than the 1 to 3 characters allowed, so the price dialog stays open
            // with a toast.
            Phone.Input("ABCD");
            Phone.Button("positive");
            Assert.Contains("dialog: Voer de prijscode in (1 tot 3 tekens)", Screen);
            Assert.Contains("toast: Code niet herkend", Screen);
            Phone.Input("AB");
            Phone.Button("positive");
            Assert.DoesNotContain("dialog:", Screen);
            Manual("btn_Hand", "O1234567890123457");
            Phone.Input("AB");
            Phone.Button("positive");
            Assert.Contains("1: lblBarcode: O1234567890123457  lblAmount: 1", Screen);
            // Classification stores soort 8 with the item in code1 and the price code in code2.
            Assert.Equal(new[] { "8|O1234567890123456|AB|GEENLOC|1", "8|O1234567890123457|AB|GEENLOC|1" }, Rows());
        }

        [Fact]
        public void VehicleWriteOffListsEachVehicle()
        {
            OpenTab(11);
            Manual("btn_Hand", "V1234567890123456");
            Manual("btn_Hand", "V1234567890123457");
            // The same vehicle twice gives one row with amount 2, next to a separate row for the
            // other vehicle.
            Manual("btn_Hand", "V1234567890123457");
            Assert.Contains("0: lblBarcode: V1234567890123456  lblAmount: 1", Screen);
            Assert.Contains("1: lblBarcode: V1234567890123457  lblAmount: 2", Screen);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ArticleAmountsFromPickerAreSavedOnModeChangeOrPause(bool modeChange)
        {
            OpenTab(8);
            Manual("btn_Hand", "A1234567890123456");
            // The picked 7 is only stored once the mode changes or the screen pauses, shown by
            // opening nav_fout.
            Phone.Pick("snelkoppelingen_lijst", 0, 7);
            if (modeChange) { Phone.Tap("btn_Menu"); Phone.Tap("tab2"); }
            else Phone.Tap("nav_fout");
            Assert.Equal(new[] { "33|GEENLOC|A1234567890123456|GEENLOC|7" }, Rows());
        }

        /// <summary>Hardware scanner (keys ending in ".") or old mode (typed into ScanInput); sound and vibration as set.</summary>
        [Theory]
        [InlineData(false, "soundSwitch")]
        [InlineData(true, "vibrationSwitch")]
        public void ScannerInputGivesFeedbackAsSet(bool old, string feedback)
        {
            // the first start sets old mode on
            OpenTab(12, null, old ? new[] { "isScannerSwitch", feedback } : new[] { "isScannerSwitch", "UseOldCheckSwitch", feedback });
            // Hardware scans end with a "." key; old mode types into ScanInput instead.
            void Scan(string code) { if (old) Phone.Text("ScanInput", code); else Phone.Keys(code + "."); }
            Scan("W55");
            Scan("W55");
            // Two scans of W55 merge into one row with amount 2.
            Assert.Contains("0: lblBarcode: W55  lblAmount: 2", Screen);
            // Old mode expects the 200 ms vibration; the other expects the thinclicknote sound.
            Assert.Equal(old ? "vibration: 200 ms" : "sound: thinclicknote", Assert.Single(Phone.Events));
            Scan("O1234567890123456");
            Assert.Contains("toast: Code niet herkend", Screen);
            Assert.Contains(old ? "vibration: 200 ms" : "sound: sadpop", Phone.Events);
            // The refused O code is not stored; W55 keeps LEEG9999 in code2.
            Assert.Equal(new[] { "7|W55|LEEG9999|GEENLOC|2" }, Rows());
        }

        /// <summary>
        /// With pairing split 123456, O12 in tab 4 and V7 in tab 12 expand before storing.
        /// Unpaired, O12 stores nothing.
        /// </summary>
        [Theory]
        [InlineData("123456_1", 4, "O12", "3|GEENLOC|O1234560000000012|GEENLOC|1")]
        [InlineData("123456_1", 12, "V7", "7|V1234560000000007|LEEG9999|GEENLOC|1")]
        [InlineData(null, 4, "O12", null)]
        public void ShortCodeTypedByHandIsExpandedWithPairing(string pairId, int tab, string code, string row)
        {
            OpenTab(tab, pairId, "isScannerSwitch");
            Manual("manualButtonScan", code);
            Assert.Equal(row == null ? new string[0] : new[] { row }, Rows());
        }

        /// <summary>
        /// Per-kind code patterns: a bare 10-digit number counts as Onderdelen, an ARN tag must
        /// start with 0, and O12 matches Locatie4 only.
        /// </summary>
        [Theory]
        [InlineData("O1234567890123456", BarcodeSoorten.Onderdelen, true)]
        [InlineData("1234567890", BarcodeSoorten.Onderdelen, true)]
        [InlineData("A1234567890123456", BarcodeSoorten.Onderdelen, false)]
        [InlineData("A1234567890123456", BarcodeSoorten.Artikel, true)]
        [InlineData("W1", BarcodeSoorten.Voertuigen, true)]
        [InlineData("0123456789012", BarcodeSoorten.ARNTag, true)]
        [InlineData("4123456789012", BarcodeSoorten.ARNTag, false)]
        [InlineData("L1234567890123456", BarcodeSoorten.Locatie, true)]
        [InlineData("L123456789", BarcodeSoorten.Locatie2, true)]
        [InlineData("912345678", BarcodeSoorten.Locatie3, true)]
        [InlineData("O12", BarcodeSoorten.Locatie4, true)]
        [InlineData("O1234567890123456", BarcodeSoorten.Locaties, false)]
        public void BarcodeIsMatchPerKind(string code, BarcodeSoorten kind, bool match) =>
            Assert.Equal(match, BarcodeIsMatch(code, kind));

        /// <summary>
        /// IsKorteVariant depends on the mode and on PairIdSplit: "Skipped" disables short codes,
        /// and A12 is short in ArtikelenVerhuizen but not in OnderdelenInventariseren.
        /// </summary>
        [Theory]
        [InlineData("O12", ScanSoorten.OnderdelenPlaatsen, "123456", true)]
        [InlineData("O12", ScanSoorten.OnderdelenPlaatsen, "Skipped", false)]
        [InlineData("A12", ScanSoorten.ArtikelenVerhuizen, "123456", true)]
        [InlineData("A12", ScanSoorten.OnderdelenInventariseren, "123456", false)]
        [InlineData("V1", ScanSoorten.VoertuigenInventariseren, "123456", true)]
        [InlineData("O1234567890123456", ScanSoorten.OnderdelenPlaatsen, "123456", false)]
        public void IsKorteVariantByModeAndPairing(string code, ScanSoorten soort, string split, bool shortCode)
        {
            // Sets the split directly in the app's shared preferences and commits before the
            // check.
            Android.App.Application.Context.GetSharedPreferences("wellator_prefs", Android.Content.FileCreationMode.Private).Edit().PutString("PairIdSplit", split).Commit();
            Assert.Equal(shortCode, IsKorteVariant(code, soort));
        }

        /// <summary>
        /// A short code becomes its letter, the split and the digits left-padded to 10, so O12
        /// gives O + 123456 + 0000000012. W12, a bare letter and a full 17-character code stay
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData("O12", "O1234560000000012")]
        [InlineData("V1234567890", "V1234561234567890")]
        [InlineData("W12", "W12")]
        [InlineData("O", "O")]
        [InlineData("O1234567890123456", "O1234567890123456")]
        public void ShortToLongVariantPadsWithSplit(string code, string expanded) =>
            Assert.Equal(expanded, ShortToLongVariant(code, "123456"));

        [Fact]
        public void ScannerInsertScanRegelMergesOnlyTheSameRow()
        {
            // ScannerInsertScanRegel merges only when soort, code1, code2 and code3 all match: it
            // adds to the amount (1 + 1 = 2) and returns the same row. A different code3 or soort
            // gives a new row.
            var first = ScannerInsertScanRegel(ScanSoorten.OnderdelenPlaatsen, "L1", "O1", "GEENLOC", 1);
            var again = ScannerInsertScanRegel(ScanSoorten.OnderdelenPlaatsen, "L1", "O1", "GEENLOC", 1);
            ScannerInsertScanRegel(ScanSoorten.OnderdelenPlaatsen, "L1", "O1", "L2", 4);
            ScannerInsertScanRegel(ScanSoorten.OnderdelenInventariseren, "L1", "O1", "GEENLOC", 1);
            Assert.Equal(first.Id, again.Id);
            Assert.Equal(new[] { "1|L1|O1|GEENLOC|2", "1|L1|O1|L2|4", "999|L1|O1|GEENLOC|1" }, Rows());
        }
    }
}
