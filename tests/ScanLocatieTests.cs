/*
 * Checks how scans made against a location are stored and listed, driving the phone through mode
 * tabs with the helpers of ScanTest. Each test first sets the location by hand and then scans or
 * types item codes. It then compares the text dump in Screen and the stored ScanRegel rows from
 * Rows() with expected strings. One theory inserts rows straight into the database and checks only
 * the grouped list the scanner shows for a tab.
 */
using System.Linq;
using Xunit;
using static WellaTor.Functies;

namespace Tests
{
    /// <summary>Scanning into a location (jobs 10, 11) and the scanner's grouped location rows.</summary>
    public class ScanLocatieTests : ScanTest
    {
        /// <summary>
        /// Seventeen-character location code used as the current location in most tests here.
        /// </summary>
        const string Loc = "L1234567890123456";

        /// <summary>
        /// Keeps only the dumped list lines carrying lblBarcode, trimmed, so a test can compare the
        /// whole scanner list in order.
        /// </summary>
        string[] ListRows() => Screen.Split('\n').Where(l => l.Contains("lblBarcode")).Select(l => l.Trim()).ToArray();

        [Fact]
        public void LocationScansAreStoredAndListedAsOneLocationRow()
        {
            OpenTab(6);
            // The location has to be set before item codes are accepted in this mode; the label
            // then shows it.
            Manual("btn_Hand", Loc);
            Assert.Contains("textView2_InvLoc: " + Loc, Screen);
            Manual("bManual", "A1234567890123456");
            Phone.Tap("bScannen");
            Phone.Scan("A1234567890123457");
            Phone.Tap("bScannen");
            // An O code does not fit this mode, so it is refused with a toast and nothing is
            // stored for it.
            Phone.Scan("O1234567890123456");
            Assert.Contains("toast: Deze code past niet bij deze scansoort.", Screen);
            // Sets the amount of item row 0 to 5 in the location's item list before going back to
            // the scanner list.
            Phone.Pick("ScanList", 0, 5);
            Phone.Back();
            // Both items fall under one location row, so the amount shown is the sum: 5 picked
            // plus 1 scanned gives 6.
            Assert.Equal(new[] { "0: lblBarcode: " + Loc + "  lblAmount: 6" }, ListRows());
            // Tab 6 stores soort 11 rows, with the location in code1, the item in code2 and
            // GEENLOC in code3.
            Assert.Equal(new[] { $"11|{Loc}|A1234567890123456|GEENLOC|5", $"11|{Loc}|A1234567890123457|GEENLOC|1" }, Rows());
            // Opening the location row lists its items with pickers, and the first still holds the
            // picked 5.
            Phone.Row("snelkoppelingen_lijst", 0);
            Assert.Contains("0: lblBarcode: A1234567890123456  AmountPicker: 5", Screen);
        }

        /// <summary>
        /// Each case sets Loc, types one code and expects a screen fragment plus the single stored
        /// row, or no rows when row is null. For example, tab 3 with Loc again marks the location
        /// as inventoried and stores a 999 row with LEEG9999. Tab 1 with L123456789 only switches
        /// the current location.
        /// </summary>
        [Theory]
        [InlineData(3, Loc, "toast: Locatie L1234567890123456 is geïnventariseerd.", "999|L1234567890123456|LEEG9999|GEENLOC|1")]
        [InlineData(1, Loc, "toast: U scant al op deze locatie.", null)]
        [InlineData(1, "L123456789", "textView2_InvLoc: L123456789", null)]
        [InlineData(1, "A1234567890123456", "toast: Deze code past niet bij deze scansoort.", null)]
        [InlineData(10, "V1234567890123456", "0: lblBarcode: V1234567890123456", "88|L1234567890123456|V1234567890123456|GEENLOC|1")]
        [InlineData(13, "0123456789012", "0: lblBarcode: 0123456789012", "7|0123456789012|L1234567890123456|GEENLOC|1")]
        [InlineData(14, "O1234567890123456", "toast: Deze code past niet bij deze scansoort.", null)]
        public void AddScanByModeAndCode(int tab, string code, string shown, string row)
        {
            OpenTab(tab);
            Manual("btn_Hand", Loc);
            Manual("bManual", code);
            Assert.Contains(shown, Screen);
            // A null row means the scan table must stay empty.
            Assert.Equal(row == null ? new string[0] : new[] { row }, Rows());
        }

        /// <summary>
        /// With split 123456, neutral treats O12 as an item and expands it to O1234560000000012;
        /// positive keeps O12 as the new location.
        /// </summary>
        [Theory]
        [InlineData("neutral", "0: lblBarcode: O1234560000000012")]
        [InlineData("positive", "textView2_InvLoc: O12")]
        public void ShortCodeAsksLocationOrItem(string button, string shown)
        {
            // Pairing supplies the split, and without a split O12 is not taken as a short code.
            OpenTab(1, "123456_1");
            Manual("btn_Hand", Loc);
            Manual("bManual", "O12");
            Assert.Contains("dialog: Is deze code een locatie of een ander item?", Screen);
            Phone.Button(button);
            Assert.Contains(shown, Screen);
        }

        [Fact]
        public void MoveArticlesInTwoStepsThenMoveLocation()
        {
            // In tab 9 the articles are collected first, and btnEnd then asks for the target
            // location that completes the move.
            OpenTab(9);
            Manual("btn_Hand", Loc);
            Manual("bManual", "A1234567890123456");
            Manual("bManual", "A1234567890123457");
            Phone.Tap("btnEnd");
            Assert.Contains("textView1Scan: Scan de doellocatie.", Screen);
            Manual("bManual", "L123456789");
            Assert.Contains("toast: Verhuizing opgeslagen.", Screen);
            Phone.Tap("btn_Menu");
            // Tab 14 moves the location itself to L123456789.
            Phone.Tap("tab14");
            Manual("btn_Hand", Loc);
            Manual("bManual", "L123456789");
            // After the location move the scanner screen is still the top screen.
            Assert.StartsWith("ScannerActivity", Screen);
            // Each moved article gets a soort 78 row with the target location in code3, and the
            // location move gets a 77 row with the new location in code2.
            Assert.Equal(new[] { $"78|{Loc}|A1234567890123456|L123456789|1", $"78|{Loc}|A1234567890123457|L123456789|1", $"77|{Loc}|L123456789|GEENLOC|1" }, Rows());
        }

        /// <summary>Stored rows "soort code1 code2 amount"; the scanner list of that tab.</summary>
        [Theory]
        [InlineData(1, "1 L1 O1 2;1 L1 O2 1;1 L2 O1 1;11 L1 A1 1", "L1 3;L2 1")]
        [InlineData(3, "999 L1 O1 1;999 L1 LEEG9999 1", "L1 2")]
        [InlineData(13, "7 V1 L1 1;7 V2 L1 2;7 V3 LEEG9999 1", "L1 3")]
        [InlineData(12, "7 V1 L1 1;7 V3 LEEG9999 1", "V3 1")]
        [InlineData(2, "6 GEENLOC O1 1;6 GEENLOC O2 2", "O1 1;O2 2")]
        public void ScannerListGroupsLocationModes(int tab, string stored, string listed)
        {
            // Each stored entry is split on spaces into soort, code1, code2 and amount, and
            // inserted directly with code3 GEENLOC before the tab opens.
            foreach (var r in stored.Split(';').Select(r => r.Split(' ')))
                ScannerInsertScanRegel((ScanSoorten)int.Parse(r[0]), r[1], r[2], "GEENLOC", int.Parse(r[3]));
            OpenTab(tab);
            // Turns "L1 3" into "0: lblBarcode: L1  lblAmount: 3". In the tab 1 case, L1 sums O1 2
            // and O2 1 to 3, and the soort 11 row is not counted.
            Assert.Equal(listed.Split(';').Select((l, i) => $"{i}: lblBarcode: {l.Replace(" ", "  lblAmount: ")}"), ListRows());
        }
    }
}
