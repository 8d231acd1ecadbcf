using Android.Content;
using WellaTor.Resources.layout;
using SQLite;
using System;
using static WellaTor.Functies;

namespace WellaTor
{
    /// <summary>
    /// Een gescande regel, bewaard in de lokale database.
    /// </summary>
    public class ScanRegel
    {
        /// <summary>
        /// Unieke identifier
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Het type barcode dat is gescand (werkbon, parkeerplaats, artikel, etc...)
        /// </summary>
        public int Soort { get; set; }

        /// <summary>
        /// Shown in the scanner list for the Soort values listed in CodeScannerActivityList, and in
        /// the location list only when Soort is VoertuigenInventariseren.
        /// </summary>
        public string Code1 { get; set; }

        /// <summary>
        /// Tweede code die gescand is
        /// </summary>
        public string Code2 { get; set; }

        /// <summary>
        /// Derde gescande code
        /// </summary>
        public string Code3 { get; set; }

        /// <summary>
        /// Het aantal
        /// </summary>
        public int Amount { get; set; }

        /// <summary>
        /// Datum en tijd dat dit scanobject is gemaakt
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Het device waarop deze gemaakt is
        /// </summary>
        public string Device { get; set; }

        /// <summary>
        /// Ignore keeps this flag out of the SQLite table, so it is never stored and is false again
        /// on every row loaded from the database.
        /// </summary>
        [Ignore]
        public bool HandlerSet { get; set; }

        /// <summary>
        /// Weergegeven barcode in CodeScannerActivity lijst
        /// </summary>
        [Ignore]
        public string CodeScannerActivityList
        {
            get
            {
                // Code1 is shown for these Soort values, and for VoertuigenInventariseren only when
                // Code2 is exactly "LEEG9999"; every other Soort shows Code2, which can be null.
                if (Soort == (int)ScanSoorten.OnderdelenPlaatsen || Soort == (int)ScanSoorten.ArtikelenPlaatsen || Soort == (int)ScanSoorten.BulkPlaatsen
                    || Soort == (int)ScanSoorten.LocatiesVerhuizen || Soort == (int)ScanSoorten.ArtikelenVerhuizen || Soort == (int)ScanSoorten.OnderdelenInventariseren
                    || Soort == (int)ScanSoorten.ArtikelenInventariseren || Soort == (int)ScanSoorten.VoertuigenPlaatsen || Soort == (int)ScanSoorten.Classificatie
                    || Soort == (int)ScanSoorten.OrafVerwerken || (Soort == (int)ScanSoorten.VoertuigenInventariseren && Code2 == "LEEG9999"))
                    return Code1;
                else
                    return Code2;
            }
        }

        /// <summary>
        /// Weergegeven barcode in CodeLocatieActivity lijst
        /// </summary>
        [Ignore]
        public string CodeLocatieActivityList
        {
            get
            {
                // Only VoertuigenInventariseren shows Code1 here, so the same row can show a different
                // code than in the scanner list.
                if (Soort == (int)ScanSoorten.VoertuigenInventariseren)
                    return Code1;
                else
                    return Code2;
            }
        }
    }
}
