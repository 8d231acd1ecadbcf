/*
 * Shared static helpers for a barcode-scanning Android app. Scanned codes are classified against
 * regex patterns chosen by a set of flags. Scans are recorded in a local SQLite table, where a
 * repeat scan adds to Amount, or appended as fixed-width lines to text scan files. Previous scans
 * are read back from a space-separated cache file and filtered per scan kind. Folder paths are
 * resolved lazily and created on demand, and the SQLite connection is opened once and kept. Server
 * calls use HTTP on port 8089 with a time-based one-time password in the URL, computed from a
 * caller-supplied timestamp such as the one CheckServer returns.
 */
using Android;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using RestSharp;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using ZXing.Mobile;
using Yort.Otp;

namespace WellaTor
{
  public static class Functies
  {
    /// <summary>
    /// The numeric values are written as the first column of scan lines and stored in
    /// ScanRegel.Soort, so the numbers carry meaning and are not contiguous.
    /// </summary>
    public enum ScanSoorten
    {
      OnderdelenPlaatsen = 1,
      ArtikelenPlaatsen = 11,
      BulkPlaatsen = 2,
      BulkVerkoop = 3,
      ArtikelenVerkopen = 33,
      OrafVerwerken = 5,
      OnderdelenVerwijderen = 6,
      VoertuigenInventariseren = 7,
      LocatiesVerhuizen = 77,
      ArtikelenVerhuizen = 78,
      Classificatie = 8,
      OnderdelenInventariseren = 999,
      ArtikelenInventariseren = 998,
      VoertuigenPlaatsen = 88
    }

    public enum CurScherm
    {
      HoofdScherm = 0,
      ScannerScherm = 1,
      ScanLocatieScherm = 2,
      FotoScherm = 3,
      FotoMaakScherm = 4
    }

    /// <summary>
    /// Each single kind is one bit so callers can OR kinds together; Onderdelen, Voertuigen and
    /// Locaties are ready-made unions that BarcodeIsMatch tests bit by bit.
    /// </summary>
    [Flags]
    public enum BarcodeSoorten : int
    {
      Onderdeel = 1 << 0,
      OnderdeelAM2 = 1 << 1,
      OnderdeelPinacle = 1 << 2,
      OnderdeelPromasy = 1 << 3,
      Onderdelen = Onderdeel | OnderdeelAM2 | OnderdeelPinacle | OnderdeelPromasy,
      Voertuig = 1 << 4,
      VoertuigAM2 = 1 << 5,
      Voertuigen = Voertuig | VoertuigAM2,
      ARNTag = 1 << 6,
      Locatie = 1 << 7,
      Locatie2 = 1 << 8,
      Locatie3 = 1 << 9,
      Locatie4 = 1 << 10,
      Locaties = Locatie | Locatie2 | Locatie3 | Locatie4,
      Artikel = 1 << 11
    }

    /// <summary>
    /// Backing field for Database; stays null until the first access opens the connection.
    /// </summary>
    private static SQLiteConnection _Database = null;
    /// <summary>
    /// Matches only the start of a JSON-like pairing string with a fixed key order: Id of at least
    /// seven digits, spaces or underscores, then Naam, Server and a single-digit Soort; later
    /// fields are allowed because the end is not anchored.
    /// </summary>
    public static Regex koppelCode = new Regex(@"^{""Id"":""([0-9 _]{7,})"",""Naam"":""(.{1,})"",""Server"":""(.{1,})"",""Soort"":([0-9])");
    /// <summary>
    /// Same layout with an extra VestigingNaam as group 5; ConfigStringSplitsen uses only
    /// koppelCode.
    /// </summary>
    public static Regex koppelCodeNew = new Regex(@"^{""Id"":""([0-9 _]{7,})"",""Naam"":""(.{1,})"",""Server"":""(.{1,})"",""Soort"":([0-9]),""VestigingNaam"":""(.{1,})""");
    /// <summary>
    /// Not anchored, so the pattern may occur anywhere inside the scanned text: four digits, a
    /// letter, six alphanumerics, an R and one or more digits.
    /// </summary>
    public static Regex onderdeelRegex = new Regex(@".*[0-9]{4}[a-zA-Z][a-zA-Z0-9]{6}[R|r][0-9]+");
    public static Regex onderdeelam2Regex = new Regex(@"^[Oo]{1}[0-9]{16}$");
    public static Regex onderdeelPINRegex = new Regex(@"^[0-9]{10}$");
    public static Regex onderdeelPMSRegex = new Regex(@"^[0-9]{12}$");
    public static Regex artikelRegex = new Regex(@"^[Aa]{1}[0-9]{16}$");
    public static Regex voertuigam2Regex = new Regex(@"^[Vv]{1}[0-9]{16}$");
    public static Regex voertuigRegex = new Regex(@"^[Ww]{1}[0-9]+$");
    /// <summary>
    /// Thirteen digits in total, the first of which must be 0 to 3.
    /// </summary>
    public static Regex arnlabelRegex = new Regex(@"^[0-3]{1}[0-9]{12}$");
    public static Regex Locatie1Regex = new Regex(@"^[L]{1}[0-9]{16}$");
    public static Regex Locatie2Regex = new Regex(@"^[L]{1}[0-9]{9}$");
    public static Regex Locatie3Regex = new Regex(@"^[9]{1}[0-9]{8}$");
    /// <summary>
    /// A non-digit first character followed by one to seven more, so two to eight characters in
    /// all; "A12" matches.
    /// </summary>
    public static Regex Locatie4Regex = new Regex(@"^[^0-9]{1}.{1,7}$");
    /// <summary>
    /// Device name stored in new ScanRegel rows and used by ScannerFileSchrijven when no name is
    /// passed.
    /// </summary>
    public static string TelefoonNaam = "Onbekend";
    public static string SyncOrSaveImages = "OPSLAAN";
    public static string SyncOrSaveImagesNoCap = "Opslaan";
    public static string SyncOrSaveScans = "OPSLAAN";
    public static string SyncOrSaveScansNoCap = "Opslaan";

    public static string curLocation;

    public static string codeUsed;

    public static Functies.CurScherm CurrentScherm;

    /// <summary>
    /// Each call opens a new connection to data.sqlite in the personal folder, storing DateTime
    /// values as ticks, and creates or migrates the ScanRegel table; Database keeps one such
    /// connection.
    /// </summary>
    public static SQLiteConnection GetDB()
    {
      var db = new SQLiteConnection(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "data.sqlite"), true);
      db.CreateTable<ScanRegel>();
      return db;
    }
    /// <summary>
    /// The first access calls GetDB; every later access returns the same connection.
    /// </summary>
    public static SQLiteConnection Database
    {
      get
      {
        if (_Database == null)
        {
          _Database = GetDB();
        }
        return _Database;
      }
    }

    public static List<string> NewFotos = new List<string>();
    public static Java.IO.File LastFoto = null;

    private static string _FotoFolder = null;
    /// <summary>
    /// The folder is listed again on each access; the "*.jpg*" pattern also matches names that
    /// continue after .jpg.
    /// </summary>
    public static string[] FotoFiles
    {
      get
      {
        return System.IO.Directory.GetFiles(FotoFolder, "*.jpg*");
      }
    }

    public static string FotoFolder
    {
      get
      {
        if (_FotoFolder == null)
        {
          _FotoFolder = Functies.HaalPad($"/Calravel/Fotos");
        }
        return _FotoFolder;
      }
    }

    private static string _ScanFolder = null;
    /// <summary>
    /// Calls HaalPad on each access instead of using the cached ScanFolder, so the folder is
    /// created if missing; "*.txt*" also picks up cache.txt, which lives in the same folder.
    /// </summary>
    public static string[] ScanFiles
    {
      get
      {
        return System.IO.Directory.GetFiles(Functies.HaalPad("/Calravel/Scan"), "*.txt*");
      }
    }

    public static string ScanFolder
    {
      get
      {
        if (_ScanFolder == null)
        {
          _ScanFolder = Functies.HaalPad($"/Calravel/Scan");
        }
        return _ScanFolder;
      }
    }

    private static string _CacheFile = null;
    /// <summary>
    /// Only the path is cached; the file itself may not exist, which GetPreviousScans checks.
    /// </summary>
    public static string CacheFile
    {
      get
      {
        if (_CacheFile == null)
        {
          _CacheFile = Functies.HaalPad("/Calravel/Scan") + "/cache.txt";
        }
        return _CacheFile;
      }
    }

    /// <summary>
    /// async void, so callers cannot await it and it returns at the first await; the match or
    /// no-match clip plays and its player is released after one second whatever the clip length.
    /// </summary>
    public static async void PlayBeep(bool isMatch, Android.App.Activity thisActivity)
    {
      MediaPlayer player;
      if (isMatch)
      {
        player = MediaPlayer.Create(thisActivity, Resource.Raw.thinclicknote);
        player.Start();
        await Task.Delay(1000);
        player.Release();
      }
      else
      {
        player = MediaPlayer.Create(thisActivity, Resource.Raw.sadpop);
        player.Start();
        await Task.Delay(1000);
        player.Release();
      }
    }

    /// <summary>
    /// Vibrates for 200 ms, using VibrationEffect from API 26 (Oreo) and the older duration
    /// overload below that.
    /// </summary>
    public static void Vibrate(Vibrator vibrator)
    {
      if (Build.VERSION.SdkInt >= BuildVersionCodes.Oreo)
      {
        vibrator.Vibrate(VibrationEffect.CreateOneShot(200, VibrationEffect.DefaultAmplitude));
      }
      else
      {
        vibrator.Vibrate(200);
      }
    }

    /// <summary>
    /// Vibration and sound are each gated by their own preference, both defaulting to false, so
    /// with no preferences stored nothing happens; the beep is started without waiting.
    /// </summary>
    public static void PlayFeedback(bool isMatch, Android.App.Activity thisActivity, ISharedPreferences preferences, Vibrator vibrator)
    {
      if (preferences.GetBoolean("vibrationBool", false) == true)
      {
        Vibrate(vibrator);
      }

      if (preferences.GetBoolean("soundBool", false) == true)
      {
        PlayBeep(isMatch, thisActivity);
      }
    }

    /// <summary>
    /// Returns true at the first pattern whose flag is set and which matches, and false when no
    /// flag is set. Example: "V" plus sixteen digits with Voertuigen fails the W pattern, then
    /// matches the VoertuigAM2 pattern and returns true.
    /// </summary>
    public static bool BarcodeIsMatch(string Barcode, BarcodeSoorten Soorten)
    {
      if (Soorten.HasFlag(BarcodeSoorten.Onderdeel))
      {
        if (onderdeelRegex.IsMatch(Barcode))
        {
          return true;
        }
      }

      if (Soorten.HasFlag(BarcodeSoorten.OnderdeelAM2))
      {
        if (onderdeelam2Regex.IsMatch(Barcode))
        {
          return true;
        }
      }

      if (Soorten.HasFlag(BarcodeSoorten.Artikel))
      {
        if (artikelRegex.IsMatch(Barcode))
        {
          return true;
        }
      }

      if (Soorten.HasFlag(BarcodeSoorten.OnderdeelPinacle))
      {
        if (onderdeelPINRegex.IsMatch(Barcode))
        {
          return true;
        }
      }

      if (Soorten.HasFlag(BarcodeSoorten.OnderdeelPromasy))
      {
        if (onderdeelPMSRegex.IsMatch(Barcode))
        {
          return true;
        }
      }

      if (Soorten.HasFlag(BarcodeSoorten.Voertuig))
      {
        if (voertuigRegex.IsMatch(Barcode))
        {
          return true;
        }
      }

      if (Soorten.HasFlag(BarcodeSoorten.VoertuigAM2))
      {
        if (voertuigam2Regex.IsMatch(Barcode))
        {
          return true;
        }
      }

      if (Soorten.HasFlag(BarcodeSoorten.ARNTag))
      {
        if (arnlabelRegex.IsMatch(Barcode))
        {
          return true;
        }
      }

      if (Soorten.HasFlag(BarcodeSoorten.Locatie))
      {
        if (Locatie1Regex.IsMatch(Barcode))
        {
          return true;
        }
      }

      if (Soorten.HasFlag(BarcodeSoorten.Locatie2))
      {
        if (Locatie2Regex.IsMatch(Barcode))
        {
          return true;
        }
      }

      if (Soorten.HasFlag(BarcodeSoorten.Locatie3))
      {
        if (Locatie3Regex.IsMatch(Barcode))
        {
          return true;
        }
      }

      if (Soorten.HasFlag(BarcodeSoorten.Locatie4))
      {
        if (Locatie4Regex.IsMatch(Barcode))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Scans with the same kind and the same three codes are merged: an existing row gets the
    /// amount added and is updated, keeping its original DateTime; otherwise a new row is inserted
    /// with the current time and device name. The default strings act as placeholders so scans that
    /// omit a code still group together. Scanning the same part twice at one location with amount 1
    /// leaves one row with Amount 2.
    /// </summary>
    public static ScanRegel ScannerInsertScanRegel(ScanSoorten soort, string code1 = "GEENLOC", string code2 = "LEEG9999", string code3 = "GEENLOC", int amount = 1)
    {
      var soortInt = (int)soort;
      var db = Functies.Database;
      var bestaandeRegel = db.Table<ScanRegel>().Where(w => w.Soort == soortInt && w.Code1 == code1 && w.Code2 == code2 && w.Code3 == code3).FirstOrDefault();
      if (bestaandeRegel != null)
      {
        bestaandeRegel.Amount += amount;
        db.Update(bestaandeRegel);
        return bestaandeRegel;
      }
      else
      {
        var nieuweRegel = new ScanRegel
        {
          Soort = soortInt,
          Code1 = code1,
          Code2 = code2,
          Code3 = code3,
          Amount = amount,
          DateTime = DateTime.Now,
          Device = Functies.TelefoonNaam
        };
        db.Insert(nieuweRegel);
        return nieuweRegel;
      }
    }

    /// <summary>
    /// Returns false without creating the file when it does not exist. Article kinds write Loc2 and
    /// Amount as extra columns; all other kinds leave them out. Columns are left-aligned to widths
    /// 3 and 17, the date is written as dd-MM-yy HH:mm and lines end in CRLF. Because reading
    /// splits on spaces, a value containing spaces would shift the columns after it.
    /// </summary>
    public static bool ScannerFileSchrijven(string pad, ScanSoorten func,
      string Loc = "GEENLOC", string Deel = "LEEG9999", string Loc2 = "GEENLOC", int Amount = 0,
      string Naam = null, DateTime? Datum = null)
    {
      if (!File.Exists(pad))
        return false;

      if (Datum == null)
        Datum = DateTime.Now;

      if (String.IsNullOrWhiteSpace(Naam))
        Naam = Functies.TelefoonNaam;

      string regel;
      switch (func)
      {
        case ScanSoorten.ArtikelenPlaatsen:
        case ScanSoorten.ArtikelenVerkopen:
        case ScanSoorten.ArtikelenVerhuizen:
        case ScanSoorten.ArtikelenInventariseren:
          regel = string.Format("{0,-3} {1,-17} {2,-17} {3,-17} {4,-4} {5:dd-MM-yy HH:mm}   {6} \r\n", (int)func, Loc, Deel, Loc2, Amount, Datum.Value, Naam);
          break;
        default:
          regel = string.Format("{0,-3} {1,-17} {2,-17} {3:dd-MM-yy HH:mm}   {4} \r\n", (int)func, Loc, Deel, Datum.Value, Naam);
          break;
      }

      File.AppendAllText(pad, regel);

      return true;
    }

    /// <summary>
    /// Returns an empty array when there is no cache file, no scan file and no database row of the
    /// kind, and also when scanSoort is null. Otherwise the cache file lines are split into words
    /// (0 = kind number, 1 = first code, 2 = second code) and filtered per kind, returning one code
    /// column.
    /// </summary>
    public static string[] GetPreviousScans(ScanSoorten? scanSoort = null, string locCode = null)
    {
      var scanfiles = ScanFiles;

      var datonderdelenUit = Functies.Database.Table<ScanRegel>().Where(w => w.Soort == (int)scanSoort).ToList();
      var cacheFileAanwezig = File.Exists(CacheFile);
      if (!cacheFileAanwezig && scanfiles.Count() < 1 && datonderdelenUit.Count() < 1)
      {
        return new string[] { };
      }

      // Filled from the cache file lines below; the filters index words 0 to 2.
      var datalines = new List<string[]>();

      if (locCode == null)
      {
        datonderdelenUit = Functies.Database.Table<ScanRegel>().Where(w => w.Soort == (int)scanSoort).ToList();
      }
      else
      {
        datonderdelenUit = Functies.Database.Table<ScanRegel>().Where(w => w.Soort == (int)scanSoort && (locCode != null ? w.Code1 == locCode : true)).ToList();
      }
      foreach (var datonderdeeluit in datonderdelenUit)
      {
        var datarow = new string[] { datonderdeeluit.Soort.ToString(), datonderdeeluit.Code1 };
        if (datonderdeeluit.Code2 != null)
        {
          datarow.Append(datonderdeeluit.Code2);
        }
        if (datonderdeeluit.Code3 != null)
        {
          datarow.Append(datonderdeeluit.Code3);
        }
      }
      if (cacheFileAanwezig)
      {
        var flines = File.ReadAllLines(CacheFile).ToList();

        foreach (var line in flines)
        {
          datalines.Add(GetRegelWoorden(line));
        }
      }

      // Stays empty when no scan kind is given, even after the cache file has been read.
      var autos = new string[] { };
      if (!scanSoort.HasValue)
        return autos;

      switch (scanSoort)
      {
        // The three article kinds that follow read lines stored under the matching part kind (999,
        // 1 and 3) and keep only codes starting with "A".
        case ScanSoorten.ArtikelenInventariseren:
          // With locCode null both sides of the comparison are null, so every location passes;
          // otherwise word 1 must equal locCode.
          autos = datalines.Where(P => P[0] == ((int)ScanSoorten.OnderdelenInventariseren).ToString() && (locCode == null ? null : P[1]) == locCode && P[2].StartsWith("A")).Select(w => w[2]).ToArray();
          break;
        case ScanSoorten.ArtikelenPlaatsen:
          autos = datalines.Where(P => P[0] == ((int)ScanSoorten.OnderdelenPlaatsen).ToString() && (locCode == null ? null : P[1]) == locCode && P[2].StartsWith("A")).Select(w => w[2]).ToArray();
          break;
        case ScanSoorten.ArtikelenVerkopen:
          autos = datalines.Where(P => P[0] == ((int)ScanSoorten.BulkVerkoop).ToString() && P[2].StartsWith("A")).Select(w => w[2]).ToArray();
          break;
        case ScanSoorten.OnderdelenPlaatsen:
        case ScanSoorten.BulkPlaatsen:
        case ScanSoorten.OnderdelenInventariseren:
          autos = datalines.Where(P => P[0] == ((int)scanSoort).ToString() && (locCode == null ? null : P[1]) == locCode && P[2].StartsWith("O")).Select(w => w[2]).ToArray();
          break;
        case ScanSoorten.LocatiesVerhuizen:
          // Same location rule written as a boolean condition, with no prefix check on the code.
          autos = datalines.Where(P => P[0] == ((int)scanSoort).ToString() && (locCode == null ? true : P[1] == locCode)).Select(w => w[2]).ToArray();
          break;
        case ScanSoorten.ArtikelenVerhuizen:
          autos = datalines.Where(P => P[0] == ((int)scanSoort).ToString() && (locCode == null ? null : P[1]) == locCode && P[2].StartsWith("A")).Select(w => w[2]).ToArray();
          break;
        case ScanSoorten.VoertuigenInventariseren:
          // Vehicle inventory lines hold the vehicle in word 1 and the location in word 2, so the
          // columns are swapped here.
          autos = datalines.Where(P => P[0] == ((int)scanSoort).ToString() && (locCode == null ? null : P[2]) == locCode && P[1].StartsWith("V")).Select(w => w[1]).ToArray();
          break;
        case ScanSoorten.VoertuigenPlaatsen:
          autos = datalines.Where(P => P[0] == ((int)scanSoort).ToString() && (locCode == null ? null : P[1]) == locCode && P[2].StartsWith("V")).Select(w => w[2]).ToArray();
          break;
        case ScanSoorten.BulkVerkoop:
          // Ignores locCode and keeps only codes starting with "O".
          autos = datalines.Where(P => P[0] == ((int)ScanSoorten.BulkVerkoop).ToString() && P[2].StartsWith("O")).Select(w => w[2]).ToArray();
          break;
        case ScanSoorten.OrafVerwerken:
        case ScanSoorten.OnderdelenVerwijderen:
        case ScanSoorten.Classificatie:
          // No location or prefix filter for these kinds.
          autos = datalines.Where(P => P[0] == ((int)scanSoort).ToString()).Select(w => w[2]).ToArray();
          break;
      }
      return autos;
    }

    /// <summary>
    /// Splitting on single spaces and dropping empty entries collapses the padding, so the date and
    /// time become two separate words; "1   L1   O9   01-02-03 10:00   X" gives 1, L1, O9,
    /// 01-02-03, 10:00, X.
    /// </summary>
    public static string[] GetRegelWoorden(string regel)
    {
      return regel.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    }



    /// <summary>
    /// From KitKat on, uses the app-specific external Documents folder with pad appended by string
    /// concatenation, so pad must begin with "/"; older versions use the external storage root plus
    /// /Documents. The directory is created if missing, so every call can create it.
    /// </summary>
    public static string HaalPad(string pad)
    {
      string sPath = null;
      if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
      {
        sPath = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments)
          + pad;
      }
      else
      {
        sPath = Path.Combine(
          Android.OS.Environment.ExternalStorageDirectory
          + "/Documents"
          + pad);
      }

      if (!Directory.Exists(sPath))
      {
        Directory.CreateDirectory(sPath);
      }

      return sPath;
    }

    /// <summary>
    /// Initializes the scanner for the app and inflates a custom overlay with a flashlight button
    /// that toggles the torch and a bottom text. The scan runs with TryHarder off and its result is
    /// returned as is.
    /// </summary>
    public static async Task<ZXing.Result> ScannenAsync(Android.App.Application app, string BottomTxt)
    {
      MobileBarcodeScanner.Initialize(app);

      var CustomScanner = new MobileBarcodeScanner
      {
        BottomText = BottomTxt,
      };

      CustomScanner.UseCustomOverlay = true;
      var inflater = Android.Views.LayoutInflater.FromContext(app.ApplicationContext);
      var customOverlay = inflater.Inflate(Resource.Layout.flashlight_overlay, null);
      var button = customOverlay.FindViewById<Button>(Resource.Id.btnFlashlight);
      button.Click += delegate
      {
        CustomScanner.ToggleTorch();
      };

      var cusTextBottom = customOverlay.FindViewById<TextView>(Resource.Id.txtBottom);

      cusTextBottom.Text = BottomTxt;

      CustomScanner.CustomOverlay = customOverlay;

      var opties = new MobileBarcodeScanningOptions
      {
        TryHarder = false
      };

      return await CustomScanner.Scan(opties);

    }

    /// <summary>
    /// A new Intent is built on each access, aimed only at the ZXing scanner app and set to
    /// one-dimensional barcode mode.
    /// </summary>
    public static Intent GetBarcodeIntent
    {
      get
      {
        var intent = new Intent("com.google.zxing.client.android.SCAN");
        intent.SetPackage("com.google.zxing.client.android");
        intent.PutExtra("SCAN_MODE", "1D_CODE_MODE");
        return intent;
      }
    }

    /// <summary>
    /// The file is sent as a base64 text/plain body. The URL carries the one-time password, id,
    /// file name and 1 for a photo or 2 otherwise, and the timeout is 30 seconds. HTTP 200 returns
    /// null; any other status returns the transport exception or one holding the response body.
    /// Thrown exceptions are caught and returned, not rethrown.
    /// </summary>
    public static async Task<Exception> StuurFile(byte[] fileData, string fileName, bool foto, string server, string id, DateTime? datetime)
    {
      string fileDataB64 = Convert.ToBase64String(fileData);

      var password = HaalTimeBasedPassword(datetime);

      var request = new RestRequest($"/bestanden/{password}/{id}/{fileName}/{(foto ? "1" : "2")}", Method.POST);
      request.AddParameter("text/plain", fileDataB64, ParameterType.RequestBody);
      request.Timeout = 30000;
      var client = new RestClient
      {
        BaseUrl = new Uri($"http://{server}:8089/api/v1/app")
      };
      try
      {
        var response = await client.ExecuteAsync(request);
        if (response.StatusCode == System.Net.HttpStatusCode.OK)
        {
          return null;
        }
        return response.ErrorException ?? new Exception(response.Content);
      }
      catch (Exception ex)
      {
        return ex;
      }
    }

    /// <summary>
    /// Uses a 5-second timeout. Quotes and backslashes are stripped from the JSON string body
    /// before parsing it as dd/MM/yyyy HH:mm:ss in the invariant culture. A non-200 status, a
    /// failed request or an unparsable body all give null.
    /// </summary>
    public static async Task<DateTime?> CheckServer(string server)
    {
      var request = new RestRequest($"/DatumTijd", Method.GET);
      request.Timeout = 5000;
      var client = new RestClient
      {
        BaseUrl = new Uri($"http://{server}:8089/api/v1/app")
      };

      try
      {
        var response = await client.ExecuteAsync(request);
        if (response.StatusCode == System.Net.HttpStatusCode.OK)
        {
          return System.DateTime.ParseExact(response.Content.Replace("\"","").Replace(@"\", ""), "dd/MM/yyyy HH:mm:ss",
                                             System.Globalization.CultureInfo.InvariantCulture);
        }
        return null;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Only HTTP 200 gives true; any other status and any exception give false, so an unreachable
    /// server and a rejected id look the same to the caller.
    /// </summary>
    public static async Task<bool> CheckKoppeling(string server, string id, DateTime? datetime)
    {
      var password = HaalTimeBasedPassword(datetime);

      var request = new RestRequest($"/ControleerKeyTabId/{password}/{id}", Method.GET);
      request.Timeout = 5000;
      var client = new RestClient
      {
        BaseUrl = new Uri($"http://{server}:8089/api/v1/app")
      };

      try
      {
        var response = await client.ExecuteAsync(request);
        if (response.StatusCode == System.Net.HttpStatusCode.OK)
        {
          return true;
        }
        return false;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// The key is the ASCII bytes of a fixed literal. The password follows the time step that
    /// contains datetime, so the timestamp passed in decides which password is sent. The generator
    /// is disposed right after the password is read.
    /// </summary>
    private static string HaalTimeBasedPassword(DateTime? datetime)
    {
      var key = Encoding.ASCII.GetBytes("OTP_KEY_PLACEHOLDER");

      using (var generator = new TimeBasedPasswordGenerator(false, key))
      {
        generator.Timestamp = datetime;
        return generator.GeneratedPassword;
      }
    }

    /// <summary>
    /// The string is trimmed and CRLF removed before matching. When it does not match, every group
    /// value is an empty string, so all four outputs come back empty instead of throwing.
    /// VestigingNaam is never extracted.
    /// </summary>
    public static void ConfigStringSplitsen(string configString, out string id, out string name, out string server, out string soort)
    {
      var match = koppelCode.Match(configString.Trim().Replace("\r\n", ""));
      id = match.Groups[1].Value;
      name = match.Groups[2].Value;
      server = match.Groups[3].Value;
      soort = match.Groups[4].Value;
    }

    /// <summary>
    /// Returns false whenever the stored PairIdSplit is "Skipped". Otherwise a code of 2 to 16
    /// characters counts as short when it starts with the uppercase prefix for its kind: O for part
    /// kinds, A for article kinds, V for vehicle kinds. All other kinds give false.
    /// </summary>
    public static bool IsKorteVariant(string code, ScanSoorten soort)
    {
      //Kijk of er een andere ID inzit en of de code geskipt moet worden
      string pairIdSplit = Android.App.Application.Context.GetSharedPreferences(Android.App.Application.Context.GetString(Resource.String.PreferenceFile), FileCreationMode.Private).GetString("PairIdSplit", "");
      if (pairIdSplit != "Skipped")
      {
        if (code.Length < 17 && code.Length > 1)
        {
          switch (soort)
          {
            case ScanSoorten.OnderdelenPlaatsen:
            case ScanSoorten.OnderdelenInventariseren:
              if (code.StartsWith("O"))
              {
                return true;
              }
              break;
            case ScanSoorten.ArtikelenPlaatsen:
            case ScanSoorten.ArtikelenVerhuizen:
            case ScanSoorten.ArtikelenInventariseren:
              if (code.StartsWith("A"))
              {
                return true;
              }
              break;
            case ScanSoorten.VoertuigenInventariseren:
            case ScanSoorten.VoertuigenPlaatsen:
              if (code.StartsWith("V"))
              {
                return true;
              }
              break;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Rebuilds a long code from its prefix letter, the pair id and the rest left-padded with zeros
    /// to ten characters. "A123" with pair id "123456" gives "A1234560000000123", 17 characters,
    /// which artikelRegex accepts. A rest longer than ten is kept unpadded, and other codes are
    /// returned unchanged.
    /// </summary>
    public static string ShortToLongVariant(string Code, string pairIdSplit)
    {
      if (Code != "" && Code.Length < 17 && Code.Length > 1)
      {
        if (Code.StartsWith("A") || Code.StartsWith("O") || Code.StartsWith("V"))
        {
          var sub = Code.Substring(1);
          return $"{Code.First()}{pairIdSplit}{sub.PadLeft(10, '0')}";
        }
      }

      return Code;
    }
  }
}
