/*
 * An Android screen that collects barcode scans for one location under a chosen ScanSoorten type,
 * stores rows through Functies helpers and shows them in a list. Codes come in by four routes: a
 * hardware scanner typing into ScanInput (old mode), a hardware scanner sending key events that
 * end with a period, the camera scanner, or a manual entry dialog. Every route uppercases or reads
 * the code and passes it to AddScan, and a short location-shaped code first gets a choice dialog.
 * AddScan decides per type whether to close the location, open a screen for another location, add
 * or increment a list row, or move items, and its boolean result drives the feedback and error
 * display. Onderdelen is loaded in OnCreate, changed in memory by AddOnderdeelToList and written
 * back in OnPause.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using WellaTor.Resources.layout;
using System;
using System.Collections.Generic;
using System.Linq;
using ZXing;
using static Android.Views.View;
using Android.Text;
using AlertDialog = Android.App.AlertDialog;
using Debug = System.Diagnostics.Debug;
using static WellaTor.Functies;
using SQLite;

namespace WellaTor
{
    /// <summary>
    /// Started with the intent extras ScanType (a ScanSoorten name), and optionally CodeUsed (the
    /// location code) and IsSecondStep. AddScan starts a fresh instance of this same activity when
    /// a different location is scanned.
    /// </summary>
    [Activity (Theme = "@style/CustomStyle")]
	public class ScanLocatieActivity : Activity
	{
        /// <summary>
        /// Adapter built over Onderdelen; it is notified after each change to that list.
        /// </summary>
        InventarisatieAdapter ListAdapter;
        /// <summary>
        /// Rows shown for the current location. One instance serves the whole activity: LoadScans
        /// and AddOnderdeelToList clear and refill it rather than assigning a new list, and OnPause
        /// writes its rows back to the database.
        /// </summary>
        public List<ScanRegel> Onderdelen;
        TextView LocationTitle, CounterView, InstructionText, ScanLabel;
        ImageButton ManualButtonScanner, ManualButton, ScanButton;
        EditText ScanInput;
        LinearLayout ScanLayout, ManualScannerLayout, ManualLayout;
        ListView OnderdelenList;
        Button DoneButton;
        /// <summary>
        /// Code of the location being worked on. It filters the rows LoadScans reads, and AddScan
        /// compares scanned location codes with it.
        /// </summary>
        string Location;
        ScanSoorten ScanType;
        /// <summary>
        /// IsScanner and IsOld come from shared preferences and pick the input route. Both true
        /// means the scanner types into ScanInput. IsScanner alone means its keys are gathered in
        /// OnKeyUp. Neither means the camera and manual buttons are used.
        /// </summary>
        bool IsScanner;
        bool IsOld;
        /// <summary>
        /// In the shown code only ArtikelenVerhuizen sets this: false while items are collected,
        /// true once the Done button switches to scanning the target location. It can also arrive
        /// set through the IsSecondStep intent extra.
        /// </summary>
        bool IsSecondStep;
        ISharedPreferences Preferences;
        /// <summary>
        /// Read in OnResume and passed to ShortToLongVariant when AddScan expands a short code. It
        /// is empty when the PairIdSplit preference is absent.
        /// </summary>
        string IdSplit;

        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
            SetContentView(Resource.Layout.scannen_locatie);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            //GET SCANTYPE
            LocationTitle = FindViewById<TextView>(Resource.Id.textView2_InvLoc);
            CounterView = FindViewById<TextView>(Resource.Id.textView_Count);
            InstructionText = FindViewById<TextView>(Resource.Id.textView1Scan);
            ScanInput = FindViewById<EditText>(Resource.Id.tScanInput);
            ScanLayout = FindViewById<LinearLayout>(Resource.Id.ScanLayout);
            ManualScannerLayout = FindViewById<LinearLayout>(Resource.Id.ManualScannerLayout);
            ManualLayout = FindViewById<LinearLayout>(Resource.Id.ManualLayout);

            ManualButton = FindViewById<ImageButton>(Resource.Id.bManual);
            ManualButton.Focusable = false;
            ScanButton = FindViewById<ImageButton>(Resource.Id.bScannen);
            ScanButton.Focusable = false;

            ScanLabel = FindViewById<TextView>(Resource.Id.bScannen_Label);
            ManualButtonScanner = FindViewById<ImageButton>(Resource.Id.ManualButtonScanner);
            ManualButtonScanner.Focusable = false;
            DoneButton = FindViewById<Button>(Resource.Id.btnEnd);

            // The ScanType extra must be the exact name of a ScanSoorten member, because
            // Enum.Parse throws on any other text. It is parsed before LoadScans and SetScanType,
            // which both branch on it.
            ScanType = (ScanSoorten)Enum.Parse(typeof(ScanSoorten), Intent.GetStringExtra("ScanType").ToString());

            if(ScanType == ScanSoorten.ArtikelenVerhuizen)
            {
                DoneButton.Text = GetString(Resource.String.Bevestig);
            }

            //LIST MET ITEMS
            OnderdelenList = FindViewById<ListView>(Resource.Id.ScanList);
            OnderdelenList.ItemsCanFocus = false;
            OnderdelenList.Focusable = false;

            // Without a CodeUsed extra, the generic resource text becomes Location and so also
            // serves as the LoadScans filter and as the comparison value in AddScan.
            Location = Intent.GetStringExtra("CodeUsed") ?? GetString(Resource.String.InventariseerLocatie);
            Onderdelen = new List<ScanRegel>();
            ListAdapter = new InventarisatieAdapter(this, Resource.Layout.scanlist_item, Onderdelen, true);
            OnderdelenList.Adapter = ListAdapter;
            // LoadScans needs ScanType and Location from above, and GetCount then shows the loaded
            // row count.
            LoadScans();
            GetCount();

            // Read after LoadScans, which does not depend on the step.
            IsSecondStep = Intent.GetBooleanExtra("IsSecondStep", false);

            //LOCATIE WAARIN IS GESCAND
            LocationTitle.Text = Location;
            // SetScanType, at the end of OnCreate, overwrites this text for each scan type its
            // switch names.
            InstructionText.Text = GetString(Resource.String.Scan) + " " + Location + " " + GetString(Resource.String.InvLocStapEen);

            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences(GetString(Resource.String.SharedPrefsKey), FileCreationMode.Private);
            IsScanner = prefs.GetBoolean("isScannerBool", false);
            IsOld = prefs.GetBoolean("useOldBool", false);

            // Clearing the key buffer stops a half-received hardware code from being joined to the
            // next one.
            ScanButton.Click += delegate { ExternalScannerCode = ""; OpenScannerAsync(); };

            // Old-mode scanners type the whole code into ScanInput, and each change that leaves
            // text is processed as one scan. Clearing the field at the end fires this handler
            // again with empty text, which the emptiness check stops. In other modes any text is
            // just discarded.
            ScanInput.TextChanged += delegate (object c, TextChangedEventArgs e)
            {
                if (!string.IsNullOrEmpty(ScanInput.Text))
                {
                    if (IsScanner && IsOld)
                    {
                        string result = ScanInput.Text;
                        // A location-shaped code is taken as a location unless IsKorteVariant
                        // flags it as short, in which case the user picks how to read it. Any
                        // other code is treated as a short item code and expanded.
                        if (BarcodeIsMatch(result, BarcodeSoorten.Locaties))
                        {
                            if (!IsKorteVariant(result, ScanType))
                            {
                                bool isMatch = AddScan(result);
                                PlayFeedback(isMatch);
                                if (!isMatch)
                                {
                                    //SHOW SCAN ERROR + AGAIN
                                    ShowScanError(result);
                                }
                            }
                            else
                            {
                                // The BRandy choice reads the code as a location. The Overig
                                // choice passes isLocatie false, so AddScan expands it with
                                // ShortToLongVariant and matches it as an item.
                                Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(this);
                                builder.SetTitle(GetString(Resource.String.SelecteerPrefix));
                                // This first Create only gives dialog a value before the lambdas
                                // capture it. The later Create, made after the buttons are added,
                                // replaces it. Because the lambdas capture the variable, their
                                // Dismiss acts on the dialog that is actually shown.
                                var dialog = builder.Create();
                                builder.SetPositiveButton(GetString(Resource.String.BRandy), delegate (object senderAlert, DialogClickEventArgs args)
                                {
                                    // Only the location reading of a short code passes isScan true
                                    // to ShowScanError, so its error dialog offers a retry that
                                    // opens the camera scanner.
                                    bool isMatch = AddScan(result);
                                    PlayFeedback(isMatch);
                                    if (!isMatch)
                                    {
                                        //SHOW SCAN ERROR + AGAIN
                                        ShowScanError(result, true);
                                    }
                                    dialog.Dismiss();
                                });
                                builder.SetNeutralButton(GetString(Resource.String.Overig), delegate (object senderAlert, DialogClickEventArgs args)
                                {
                                    bool isMatch = AddScan(result, false);
                                    PlayFeedback(isMatch);
                                    if (!isMatch)
                                    {

                                        //SHOW SCAN ERROR + AGAIN
                                        ShowScanError(result);

                                    }
                                    dialog.Dismiss();
                                });
                                dialog = builder.Create();
                                dialog.Show();
                            }
                        }
                        else
                        {
                            bool isMatch = AddScan(result, false);
                            PlayFeedback(isMatch);
                            if (!isMatch)
                            {
                                //SHOW SCAN ERROR + AGAIN
                                ShowScanError(result);
                            }
                        }
                    }
                    ScanInput.Text = string.Empty;
                }
            };
            ManualButton.Click += delegate { ExternalScannerCode = ""; InputMenu(); };

            ManualButtonScanner.Click += delegate { ExternalScannerCode = ""; InputMenu(); };

            // For ArtikelenVerhuizen the first press starts the target-location step, or closes
            // the screen if nothing was scanned. In the second step the button is disabled, and
            // leaving the screen happens from AddScan.
            DoneButton.Click += delegate
            {
                //GO TO NEXT STEP
                if (ScanType == ScanSoorten.ArtikelenVerhuizen)
                {
                    if (!IsSecondStep)
                    {
                        if(Onderdelen.Count > 0)
                        {
                            IsSecondStep = true;
                            // Hiding the list keeps the collected rows in Onderdelen; AddScan
                            // later writes each of them with the target location.
                            OnderdelenList.Visibility = ViewStates.Gone;
                            DoneButton.Text = GetString(Resource.String.Gereed);
                            DoneButton.Clickable = false;
                            DoneButton.Alpha = .5f;
                            InstructionText.Text = GetString(Resource.String.ScanDoelLocatie);
                            ScanLabel.Text = GetString(Resource.String.ScanLocatieArtikel);
                        }
                        else
                        {
                            Finish();
                        }
                    }
                }
                else
                {
                    //GA TERUG NAAR INVENTARISATIEMENU
                    Finish();
                }
            };

            // Hardware scanners hide the camera and manual layouts and show the scanner's own
            // manual button. Only old mode shows ScanInput, the field the TextChanged handler
            // reads.
            if (IsScanner)
            {
                //REMOVE EXTRA OPTIONS VOOR SCANNER
                ScanLayout.Visibility = ViewStates.Gone;
                ManualLayout.Visibility = ViewStates.Gone;
                ManualScannerLayout.Visibility = ViewStates.Visible;
                if (IsOld)
                {
                    ScanInput.Visibility = ViewStates.Visible;
                }
            }
            // Runs last so its instruction text replaces the one set above.
            SetScanType(ScanType);
        }


        protected override void OnResume()
        {
            base.OnResume();
            // Marks this screen as current in Functies each time it comes to the foreground.
            Functies.CurrentScherm = Functies.CurScherm.ScanLocatieScherm;
            // IdSplit is reloaded on every resume, so a changed PairIdSplit preference applies
            // without recreating the screen. OnResume runs after OnCreate, so IdSplit is set
            // before any scan reaches AddScan.
            Preferences = Android.App.Application.Context.GetSharedPreferences(GetString(Resource.String.SharedPrefsKey), FileCreationMode.Private);
            IdSplit = Preferences.GetString("PairIdSplit", "");
        }
        /// <summary>
        /// Characters from a key-event hardware scanner, gathered by OnKeyUp until a Period key
        /// ends the code. The scan and manual buttons and OnPause reset it.
        /// </summary>
        string ExternalScannerCode = "";
        /// <summary>
        /// In key-event scanner mode, each released key either ends the code (Period) or adds its
        /// character to ExternalScannerCode. The event is always passed on to the base class.
        /// Example: keys a, b, 1, 2 and then Period give the code AB12 after ToUpper.
        /// </summary>
        public override bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (IsScanner && !IsOld)
            {
                if (keyCode == Keycode.Period)
                {
                    // GetUnicodeChar with no meta state gives unshifted characters, so letters
                    // arrive in lower case and are uppercased here before matching.
                    string result = ExternalScannerCode.ToUpper();
                    if (BarcodeIsMatch(result, BarcodeSoorten.Locaties))
                    {
                        if (!IsKorteVariant(result, ScanType))
                        {
                            bool isMatch = AddScan(result);
                            PlayFeedback(isMatch);
                            if (!isMatch)
                            {
                                //SHOW SCAN ERROR + AGAIN
                                ShowScanError(result);
                            }
                            // The buffer is reset after each handled code. In the short-code
                            // branch the reset happens inside the dialog buttons instead.
                            ExternalScannerCode = "";
                        }
                        else
                        {
                            Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(this);
                            builder.SetTitle(GetString(Resource.String.SelecteerPrefix));
                            var dialog = builder.Create();
                            builder.SetPositiveButton(GetString(Resource.String.BRandy), delegate (object senderAlert, DialogClickEventArgs args)
                            {
                                bool isMatch = AddScan(result);
                                PlayFeedback(isMatch);
                                if (!isMatch)
                                {

                                    //SHOW SCAN ERROR + AGAIN
                                    ShowScanError(result, true);
                                }
                                dialog.Dismiss();
                                ExternalScannerCode = "";

                            });
                            builder.SetNeutralButton(GetString(Resource.String.Overig), delegate (object senderAlert, DialogClickEventArgs args)
                            {
                                bool isMatch = AddScan(result, false);
                                PlayFeedback(isMatch);
                                if (!isMatch)
                                {
                                    //SHOW SCAN ERROR + AGAIN
                                    ShowScanError(result);
                                }
                                dialog.Dismiss();
                                ExternalScannerCode = "";

                            });
                            dialog = builder.Create();
                            dialog.Show();
                        }
                    }
                    else
                    {
                        bool isMatch = AddScan(result, false);
                        PlayFeedback(isMatch);
                        if (!isMatch)
                        {
                            //SHOW SCAN ERROR + AGAIN
                            ShowScanError(result);
                        }
                        ExternalScannerCode = "";
                    }

                }
                else if (e.UnicodeChar != 0x0)
                {

                    ExternalScannerCode += (char)e.GetUnicodeChar(MetaKeyStates.None);
                }
            }
            return base.OnKeyUp(keyCode, e);
        }

        #region PlayFeedback

        /// <summary>
        /// Sets the instruction text and scan label for the given type. Types the switch does not
        /// name keep the text set in OnCreate.
        /// </summary>
        void SetScanType(ScanSoorten type)
        {
            switch(type)
            {
                case ScanSoorten.VoertuigenInventariseren:
                case ScanSoorten.VoertuigenPlaatsen:
                    InstructionText.Text = GetString(Resource.String.Scan) + " " + GetString(Resource.String.VoertuigLower) + " " + GetString(Resource.String.InvLocStapTwee) + " " + Location + " " + GetString(Resource.String.InvLocStapEen);
                    ScanLabel.Text = GetString(Resource.String.ScanLocatieOfVoertuig);
                    break;
                case ScanSoorten.OnderdelenPlaatsen:
                case ScanSoorten.BulkPlaatsen:
                case ScanSoorten.OnderdelenInventariseren:
                    InstructionText.Text = GetString(Resource.String.Scan) + " " + GetString(Resource.String.OnderdeelLower) + " " + GetString(Resource.String.InvLocStapTwee) + " " + Location + " " + GetString(Resource.String.InvLocStapEen);
                    ScanLabel.Text = GetString(Resource.String.ScanLocatieOfOnderdeel);
                    break;
                case ScanSoorten.ArtikelenPlaatsen:
                case ScanSoorten.ArtikelenInventariseren:
                    InstructionText.Text = GetString(Resource.String.Scan) + " " + GetString(Resource.String.ArtikelLower) + " " + GetString(Resource.String.InvLocStapTwee) + " " + Location + " " + GetString(Resource.String.InvLocStapEen);
                    ScanLabel.Text = GetString(Resource.String.ScanLocatieOfArtikel);
                    break;
                // LocatiesVerhuizen has no collecting step in AddScan, so it asks for the target
                // location straight away.
                case ScanSoorten.LocatiesVerhuizen:
                    InstructionText.Text = GetString(Resource.String.ScanDoelLocatie);
                    ScanLabel.Text = GetString(Resource.String.ScanLocatieArtikel);
                    break;
                case ScanSoorten.ArtikelenVerhuizen:
                    InstructionText.Text = GetString(Resource.String.Scan) + " " + GetString(Resource.String.ArtikelLower) + " " + GetString(Resource.String.InvLocStapTwee) + " " + Location + " " + GetString(Resource.String.InvLocStapEen);
                    ScanLabel.Text = GetString(Resource.String.ScanLocatieOfArtikel);
                    break;
            }
        }
        /// <summary>
        /// Reads the preferences and the vibrator on each call and passes them, with the match
        /// result, to Functies.PlayFeedback. Only the two hardware-scanner routes call it; camera
        /// and manual entry report errors without it.
        /// </summary>
        void PlayFeedback(bool isMatch)
        {
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences(GetString(Resource.String.SharedPrefsKey), FileCreationMode.Private);
            Vibrator vibrator = (Vibrator)GetSystemService(Context.VibratorService);
            Functies.PlayFeedback(isMatch, this, prefs, vibrator);
        }
        #endregion

        /// <summary>
        /// Runs whenever the screen leaves the foreground, including after Finish.
        /// </summary>
        protected override void OnPause()
        {
            ExternalScannerCode = "";
            // AddOnderdeelToList only raises Amount in memory; this call writes the rows in
            // Onderdelen back to the database.
            Functies.Database.UpdateAll(Onderdelen);
            base.OnPause();
        }

        #region WAARDE TOEVOEGEN
        /// <summary>
        /// Handles one code for the current ScanType and returns true when it is accepted, or false
        /// when it does not fit, which callers turn into error feedback. Accepting can add or
        /// increment a row, finish the screen, or replace the screen with one for another location.
        /// isLocatie false marks a short item code that is expanded first.
        /// </summary>
        bool AddScan(string code, bool isLocatie = true)
        {
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }
            //KORTE VARIANT  NAAR LANGE VARIANT
            if (!isLocatie)
            {
                // Expanded with IdSplit from OnResume. After this the code never takes the
                // location branches, since they also require isLocatie.
                code = ShortToLongVariant(code, IdSplit);
            }

            switch (ScanType)
            {
                case ScanSoorten.OnderdelenPlaatsen:
                case ScanSoorten.BulkPlaatsen:
                case ScanSoorten.VoertuigenInventariseren:
                case ScanSoorten.ArtikelenPlaatsen:
                case ScanSoorten.ArtikelenVerhuizen:
                case ScanSoorten.VoertuigenPlaatsen:
                case ScanSoorten.ArtikelenInventariseren:
                case ScanSoorten.OnderdelenInventariseren:
                    if (BarcodeIsMatch(code, BarcodeSoorten.Locaties) && isLocatie)
                    {
                        // First step: a location scan either closes the current location or moves
                        // to another one.
                        if (!IsSecondStep)
                        {
                            //CHECK OF LOCATIEBARCODE GELIJK IS AAN GESCANDE CODE
                            if (code == Location)
                            {
                                // In an inventory type, scanning the same location again closes
                                // it: a row with Code2 LEEG9999 is inserted and listed, then the
                                // screen ends. Other types only show a toast and still return
                                // true.
                                if (ScanType == ScanSoorten.OnderdelenInventariseren || ScanType == ScanSoorten.ArtikelenInventariseren)
                                {
                                    AddOnderdeelToList(ScannerInsertScanRegel(ScanType, Location, "LEEG9999", "GEENLOC", 1));
                                    Toast.MakeText(this, string.Format(GetString(Resource.String.InvLocGeinventariseerd), code), ToastLength.Short).Show();
                                    Finish();
                                }
                                else
                                {
                                    //SPEEL TOAST 
                                    Toast.MakeText(this, GetString(Resource.String.InvLocZelfdeLocatie), ToastLength.Long).Show();
                                }                               
                            }
                            else //NIEUWE LOCATIE GESCAND
                            {
                                Toast.MakeText(this, GetString(Resource.String.InvLocAndereLocatieGescand) + string.Format("({0}).", code), ToastLength.Short).Show();
                                //SPEEL NIEUWE LOCATIE SCHERM AF
                                Intent scanInvLocatieActivity = new Intent(this, typeof(ScanLocatieActivity));
                                // The new screen gets the scanned code as its location and the
                                // same ScanType, but no IsSecondStep extra, so it starts at the
                                // first step. This screen finishes instead of staying underneath.
                                scanInvLocatieActivity.PutExtra("CodeUsed", code);
                                scanInvLocatieActivity.PutExtra("ScanType", ScanType.ToString());
                                Finish();
                                StartActivity(scanInvLocatieActivity);
                            }
                        }
                        else if (ScanType == ScanSoorten.ArtikelenVerhuizen)
                        {
                            // Second step of ArtikelenVerhuizen: each collected row is inserted
                            // with the scanned code as target and its collected Amount. Example:
                            // rows A (amount 2) and B (amount 1) with target L2 give two inserts,
                            // (Location, A, L2, 2) and (Location, B, L2, 1).
                            Toast.MakeText(this, GetString(Resource.String.InvLocVerhuisd), ToastLength.Long).Show();
                            foreach (var regel in Onderdelen)
                            {
                                Functies.ScannerInsertScanRegel(ScanType, regel.Code1, regel.Code2, code, regel.Amount);
                            }
                            Finish();
                        }
                        else
                        {
                            // A location scan in the second step of any other type is rejected.
                            return false;
                        }

                    }
                    else if (BarcodeIsMatch(code, BarcodeSoorten.Onderdeel | BarcodeSoorten.OnderdeelAM2 | BarcodeSoorten.OnderdeelPinacle |
                        BarcodeSoorten.OnderdeelPromasy | BarcodeSoorten.Voertuig | BarcodeSoorten.VoertuigAM2 | BarcodeSoorten.ARNTag |
                        BarcodeSoorten.Artikel))
                    {
                        // Item codes are only taken in the first step. Each scan type accepts only
                        // its own barcode kinds, and anything else returns false.
                        if (!IsSecondStep)
                        {
                            if ((ScanType == ScanSoorten.OnderdelenPlaatsen || ScanType == ScanSoorten.OnderdelenInventariseren || ScanType == ScanSoorten.BulkPlaatsen) && BarcodeIsMatch(code, BarcodeSoorten.Onderdelen))
                            {
                                AddOnderdeelToList(ScannerInsertScanRegel(ScanType, Location, code, "GEENLOC", 1));
                            }
                            else if ((ScanType == ScanSoorten.ArtikelenPlaatsen || ScanType == ScanSoorten.ArtikelenInventariseren) && BarcodeIsMatch(code, BarcodeSoorten.Artikel))
                            {
                                AddOnderdeelToList(ScannerInsertScanRegel(ScanType, Location, code, "GEENLOC", 1));
                            }
                            else if ((ScanType == ScanSoorten.VoertuigenInventariseren || ScanType == ScanSoorten.VoertuigenPlaatsen) &&
                                BarcodeIsMatch(code, BarcodeSoorten.Voertuig | BarcodeSoorten.VoertuigAM2 | BarcodeSoorten.ARNTag))
                            {
                                // Field order depends on the type. VoertuigenPlaatsen stores the
                                // location in Code1 and the vehicle in Code2;
                                // VoertuigenInventariseren stores the vehicle in Code1 and the
                                // location in Code2. LoadScans and AddOnderdeelToList follow this
                                // by using Code2 and Code1 for that type.
                                AddOnderdeelToList(ScannerInsertScanRegel(ScanType, ScanType == ScanSoorten.VoertuigenPlaatsen ? Location : code
                                                    , ScanType == ScanSoorten.VoertuigenPlaatsen ? code : Location, "GEENLOC", 1));
                            }
                            else if (ScanType == ScanSoorten.ArtikelenVerhuizen && BarcodeIsMatch(code, BarcodeSoorten.Artikel))
                            {

                                // For ArtikelenVerhuizen the row is kept only in memory; it is
                                // inserted with the target location in the second step.
                                AddOnderdeelToList(new ScanRegel { Code1 = Location, Code2 = code, Amount = 1 });
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }

                    }
                    else
                    {
                        return false;
                    }
                    break;
                case ScanSoorten.LocatiesVerhuizen:
                    // LocatiesVerhuizen needs no collecting step. One location scan inserts a row
                    // from Location to that code and ends the screen. An expanded short code
                    // (isLocatie false) is rejected.
                    if (BarcodeIsMatch(code, BarcodeSoorten.Locaties) && isLocatie)
                    {
                        AddOnderdeelToList(ScannerInsertScanRegel(ScanType, Location, code, "GEENLOC", 1));
                        Toast.MakeText(this, GetString(Resource.String.InvLocVerhuisd), ToastLength.Long).Show();
                        Finish();
                    }
                    else
                    {
                        return false;
                    }
                    break;

            }

            // Reached after an accepted scan, and also for any ScanType the switch does not name.
            return true;

        }
        #endregion
        #region SCANNEN

        /// <summary>
        /// Camera scan through ScannenAsync; a missing result or text ends with a toast. Otherwise
        /// the code follows the same dispatch as the hardware routes, without PlayFeedback. Being
        /// async void, it returns to its caller at the await.
        /// </summary>
        async void OpenScannerAsync()
        {
            Result result = await ScannenAsync(Application, "");
            if (result?.Text == null)
            {
                Toast.MakeText(this, "Scannen mislukt", ToastLength.Short).Show();
                return;
            }
            if (BarcodeIsMatch(result.Text, BarcodeSoorten.Locaties))
            {
                if (!IsKorteVariant(result.Text, ScanType))
                {
                    bool isMatch = AddScan(result.Text);
                    if (!isMatch)
                    {
                        //SHOW SCAN ERROR + AGAIN
                        ShowScanError(result.Text);
                    }
                }
                else
                {
                    Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle(GetString(Resource.String.SelecteerPrefix));
                    var dialog = builder.Create();
                    builder.SetPositiveButton(GetString(Resource.String.BRandy), delegate (object senderAlert, DialogClickEventArgs args)
                    {
                        // A rejected location reading here shows the retry dialog, and its retry
                        // calls this method again.
                        bool isMatch = AddScan(result.Text);
                        if (!isMatch)
                        {

                            //SHOW SCAN ERROR + AGAIN
                            ShowScanError(result.Text, true);
                        }
                        dialog.Dismiss();
                    });
                    builder.SetNeutralButton(GetString(Resource.String.Overig), delegate (object senderAlert, DialogClickEventArgs args)
                    {
                        bool isMatch = AddScan(result.Text, false);
                        if (!isMatch)
                        {
                            //SHOW SCAN ERROR + AGAIN
                            ShowScanError(result.Text);
                        }
                        dialog.Dismiss();
                    });
                    dialog = builder.Create();
                    dialog.Show();
                }
            }
            else
            {
                bool isMatch = AddScan(result.Text, false);
                if (!isMatch)
                {
                    //SHOW SCAN ERROR + AGAIN
                    ShowScanError(result.Text);
                }
            }
        }

        /// <summary>
        /// Manual entry dialog, prefilled with input. OK and Cancel are created with null handlers
        /// and get Click handlers only after Show, because GetButton returns the buttons only once
        /// the dialog is shown. With these handlers the dialog stays open until the code dismisses
        /// it, so a rejected code can be corrected in place.
        /// </summary>
        protected void InputMenu(string input = "")
        {
            EditText et = new EditText(this) { Text = input };
            Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle(GetString(Resource.String.Invoeren));
            builder.SetView(et);
            builder.SetPositiveButton(GetString(Resource.String.Ok), (EventHandler<DialogClickEventArgs>)null);
            builder.SetNegativeButton(GetString(Resource.String.Cancel), (EventHandler<DialogClickEventArgs>)null);
            var dialog = builder.Create();
            dialog.Show();
            //POSITIONEER CURSOR BINNEN MENU
            et.RequestFocus();
            // Puts the cursor after any prefilled text.
            et.SetSelection(et.Text.Length);
            // Stops the activity window from resizing for the keyboard. The setting stays in
            // effect after the dialog closes.
            Window.SetSoftInputMode(SoftInput.AdjustNothing);
            Button okButton = dialog.GetButton((int)DialogButtonType.Positive);
            Button cancelButton = dialog.GetButton((int)DialogButtonType.Negative);
            okButton.Click += delegate
            {
                // Uppercased with the invariant culture before matching, so typed lower case gives
                // the same code as a scan.
                string result = et.Text.ToUpperInvariant();
                if (BarcodeIsMatch(result, BarcodeSoorten.Locaties))
                {
                    if (!IsKorteVariant(result, ScanType))
                    {
                        bool isMatch = AddScan(result);
                        if (!isMatch)
                        {
                            //SHOW SCAN ERROR + AGAIN
                            ShowScanError(result);
                        }
                        else
                        {
                            // Only an accepted code closes the input dialog.
                            dialog.Dismiss();
                        }
                    }
                    else
                    {
                        Android.App.AlertDialog.Builder innerBuilder = new AlertDialog.Builder(this);
                        innerBuilder.SetTitle(GetString(Resource.String.SelecteerPrefix));
                        var choiceDialog = innerBuilder.Create();
                        innerBuilder.SetPositiveButton(GetString(Resource.String.BRandy), delegate (object senderAlert, DialogClickEventArgs args)
                        {
                            bool isMatch = AddScan(result);
                            if (!isMatch)
                            {
                                //SHOW SCAN ERROR + AGAIN
                                ShowScanError(result, true);
                            }
                            else
                            {
                                // Success in the inner choice closes both the choice and the input
                                // dialog. On failure only the choice closes, leaving the entry
                                // open for correction.
                                dialog.Dismiss();
                            }
                            choiceDialog.Dismiss();
                        });
                        innerBuilder.SetNeutralButton(GetString(Resource.String.Overig), delegate (object senderAlert, DialogClickEventArgs args)
                        {
                            bool isMatch = AddScan(result, false);
                            if (!isMatch)
                            {
                                //SHOW SCAN ERROR + AGAIN
                                ShowScanError(result);
                            }
                            else
                            {
                                dialog.Dismiss();
                            }
                            choiceDialog.Dismiss();

                        });
                        choiceDialog = innerBuilder.Create();
                        choiceDialog.Show();
                    }
                }
                else
                {
                    bool isMatch = AddScan(result, false);
                    if (!isMatch)
                    {
                        //SHOW SCAN ERROR + AGAIN
                        ShowScanError(result);
                    }
                    else
                    {
                        dialog.Dismiss();
                    }
                }

            };

            cancelButton.Click += delegate
            {
                dialog.Dismiss();
            };
        }
        #endregion

        #region ERRORS
        /// <summary>
        /// With isScan true, shows a dialog titled with the code. Its NIETCOOL button closes it,
        /// and its BRandy_2 button closes it and opens the camera scanner. Otherwise only a short
        /// toast appears.
        /// </summary>
        void ShowScanError(string result, bool isScan = false)
        {
            if (isScan)
            {
                Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle(GetString(Resource.String.Onverwachte_Scan_Prefix) + result + GetString(Resource.String.EnLocatie));
                var dialog = builder.Create();
                builder.SetPositiveButton(GetString(Resource.String.NIETCOOL), delegate (object senderAlert, DialogClickEventArgs args)
                {
                    dialog.Dismiss();
                });
                builder.SetNeutralButton(GetString(Resource.String.BRandy_2), delegate (object senderAlert, DialogClickEventArgs args)
                {
                    dialog.Dismiss();
                    if (isScan)
                    {
                        OpenScannerAsync();
                    }
                });

                dialog = builder.Create();
                dialog.Show();
            }
            else
            {
                Toast.MakeText(this, GetString(Resource.String.Invoer_Error), ToastLength.Short).Show();
            }
        }
        #endregion

        #region ONDERDELEN LIST
        /// <summary>
        /// Merges one row into Onderdelen. A row with the same key gets its Amount raised by one
        /// and the new row is dropped; otherwise the new row is appended. The key is Code1 for
        /// VoertuigenInventariseren, where Code1 holds the vehicle, and Code2 otherwise. Example:
        /// with a row Code2=P1 Amount 2, scanning P1 again gives Amount 3 and leaves the count
        /// label unchanged.
        /// </summary>
        void AddOnderdeelToList(ScanRegel regel)
        {
            // Works on a copy, then refills Onderdelen in place instead of replacing it, and
            // refreshes the adapter and the count.
            List<ScanRegel> lijst = Onderdelen.ToList();
            if (ScanType == ScanSoorten.VoertuigenInventariseren)
            {
                if (lijst.Any(w => w.Code1 == regel.Code1)) //ONDERDEEL OF VOERTUIG BESTAAT AL IN LIJST
                {
                    var onderdeelInLijst = lijst.FirstOrDefault(w => w.Code1 == regel.Code1);
                    onderdeelInLijst.Amount += 1;
                }
                else
                {
                    lijst.Add(regel);
                }
            }
            else
            {
                if (lijst.Any(w => w.Code2 == regel.Code2)) //ONDERDEEL OF VOERTUIG BESTAAT AL IN LIJST
                {
                    var onderdeelInLijst = lijst.FirstOrDefault(w => w.Code2 == regel.Code2);
                    onderdeelInLijst.Amount += 1;
                }
                else
                {
                    lijst.Add(regel);
                }
            }
            Onderdelen.Clear();
            Onderdelen.AddRange(lijst);
            ListAdapter.NotifyDataSetChanged();
            GetCount();
        }

        /// <summary>
        /// Reloads this ScanType's rows for Location from the database. VoertuigenInventariseren
        /// filters on Code2, since that type stores the location there. ArtikelenVerhuizen loads
        /// nothing and starts empty, because its rows are built in memory.
        /// </summary>
        void LoadScans()
        {
            Onderdelen.Clear();
            if (ScanType != ScanSoorten.ArtikelenVerhuizen)
            {
                if(ScanType == ScanSoorten.VoertuigenInventariseren)
                {
                    Onderdelen.AddRange(Functies.Database.Table<ScanRegel>().Where(w => w.Soort == (int)ScanType && w.Code2 == Location).ToList());
                }
                else
                {
                    Onderdelen.AddRange(Functies.Database.Table<ScanRegel>().Where(w => w.Soort == (int)ScanType && w.Code1 == Location).ToList());
                }
            }
            ListAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Berekent hoeveel scans binnen deze locatie zijn gedaan en update het label.
        /// </summary>
        void GetCount()
        {
            // Shows the number of rows, not the sum of Amount, so repeat scans of one code do not
            // raise it.
            CounterView.Text = string.Format("{0} {1}", GetString(Resource.String.Totaal), Onderdelen.Count());
        }
        #endregion
    }
}
