/*
 * Runs the scan screen: a drawer tab picks a scan kind, and codes then arrive from the camera,
 * from a typed dialog, from a text box filled by an old-style scanner, or from a newer scanner's
 * key events. Every code goes through CheckBarcode, which matches it against the tab's barcode
 * kinds and then either opens ScanLocatieActivity for location-based kinds or stores a row through
 * Functies and merges it into the visible list. SelectTab sets the shared kind and text fields
 * that all other methods read. FinalizeScan writes the cache file and all stored rows to a new
 * text file, then either lets the user share or delete files or uploads them over Wi-Fi to the
 * paired server.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Net;
using Android.Widget;
using Android.Views;
using Android.Views.Animations;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.Navigation;
using Google.Android.Material.BottomNavigation;
using Xamarin.Essentials;
using WellaTor.Resources.layout;
using ZXing;

namespace WellaTor
{
    /// <summary>
    /// The activity keeps its working state in the fields below. CurrentTab is static, so the
    /// chosen tab is still known when the activity is finished and started again in the same
    /// process.
    /// </summary>
    [Activity(Theme = "@style/CustomStyle")]
    public class ScannerActivity : AppCompatActivity
    {
        //Layout
        RelativeLayout ScannerScreenLayout;
        BottomNavigationView BottomNavBar;
        ListView OnderdelenList;
        InventarisatieAdapter ListAdapter;
        /// <summary>
        /// Backing list of the adapter. The class only changes it in place (Clear, Add, AddRange)
        /// and then calls NotifyDataSetChanged, so it stays the same list object that was handed to
        /// InventarisatieAdapter in OnCreate.
        /// </summary>
        List<ScanRegel> Regels;
        /// <summary>
        /// Full-screen overlay used for the screen changes. OnStart fades it from opaque to clear,
        /// and it fades back to opaque before this activity finishes. OverridePendingTransition(0,
        /// 0) turns off the system animation, so the overlay is the only visible transition.
        /// </summary>
        View WhiteScreen;
        DrawerLayout Drawer;
        NavigationView ScannerNavBar;
        Button DoneButton, MenuButton, ExtraInstructionButton;
        ImageButton ManualButton;
        LinearLayout ScanLayout, ManualScannerLayout, ManualLayout;
        ImageButton ScanButton;
        EditText ScanInput;
        ImageButton ManualScanButton;
        TextView Counter, InstructionText, ScanTitle, ScanLabel;
        /// <summary>
        /// Loading views shown while FinalizeScan talks to the server. No code in this class hides
        /// them again; the Recreate call at the end of the sync builds a fresh screen.
        /// </summary>
        TextView LoadingWrap, LoadingIcon, LoadingText;
        //Waarden
        string ResultString; //String van geinputed ID of scan (zonder barcode prefix als het scan is)
        bool IsScanner; //Werken met scannernieuw
        bool IsOld; //Werken met oude scannerbarcodes
        /// <summary>
        /// Only FinalizeScan sets this to true, just before the server sync. While it is true the
        /// bottom navigation ignores selections. It is never set back here: the sync ends with
        /// Recreate, and the new instance sets it false in OnCreate.
        /// </summary>
        bool IsLoading; //Of er iets aan het laden is
        /// <summary>
        /// Because it is static, the value outlives the instance. OnCreate reopens this tab, and 0
        /// (never set) falls back to tab 1.
        /// </summary>
        static int CurrentTab; //Huidige geselecteerde tab
        /// <summary>
        /// Both kind fields are set only by SelectTab. Until a tab with a case is chosen, they keep
        /// the enum default 0, and CheckBarcode then rejects every code.
        /// </summary>
        Functies.ScanSoorten CurrentScanSoorten;
        /// <summary>
        /// BarcodeSoorten values are combined with |, as in tabs 11 and 12. Functies.BarcodeIsMatch
        /// receives the combined value. Several checks compare it with Locaties to tell tab 13
        /// apart from tab 12, which share one ScanSoorten.
        /// </summary>
        Functies.BarcodeSoorten CurrentBarcodeSoorten;
        /// <summary>
        /// Texts chosen by SelectTab. The input title heads the InputMenu dialog, the counter text
        /// prefixes the number in GetCount, and the extra text fills the instruction dialog.
        /// </summary>
        string CurrentInputTitle, CurrentCounterText, CurrentExtraText;
        ISharedPreferences Preferences;
        /// <summary>
        /// Pairing values, refreshed from preferences on every OnResume. FinalizeScan treats an Id
        /// of "Skipped" as no server pairing, and an empty Id as not set up. IdSplit is passed to
        /// ShortToLongVariant in InputMenu.
        /// </summary>
        string Id;
        string IdSplit;
        string Server;
        /// <summary>
        /// Collects the characters of a scanner that sends its code as key events (IsScanner set,
        /// IsOld not set). OnKeyUp checks the collected code and empties it. Every button that
        /// starts another input path also empties it, so half a code never mixes with new input.
        /// </summary>
        string ExternalScannerCode = "";

        /// <summary>
        /// Onload functie voor bij het creeeren van pagina.
        /// Het zorgt voor alle elementen in de layout worden gekoppeld, alsook dat de event handlers werkend zijn.
        /// Ook worden alle benodigde preferences opgeslagen voor toegang in andere functies. 
        /// </summary>
        /// <param name="bundle">De verzamelde data van de vorige activity.</param>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_scanner);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            // Keeps the soft keyboard closed when the screen opens, even though the screen
            // contains the ScanInput text box.
            Window.SetSoftInputMode(SoftInput.StateHidden);

            #region Toolbar
            AndroidX.AppCompat.Widget.Toolbar Appbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(Appbar);
            // The toolbar shows no title; SetHomeButtonEnabled makes its home button active.
            SupportActionBar.SetDisplayShowTitleEnabled(false);
            SupportActionBar.SetHomeButtonEnabled(true);
            Appbar.InflateMenu(Resource.Menu.scanner);
            #endregion

            #region Tanden koppelen
            ScannerScreenLayout = FindViewById<RelativeLayout>(Resource.Id.ScannerLayout);
            WhiteScreen = FindViewById<View>(Resource.Id.WhiteScreen);
            Drawer = FindViewById<DrawerLayout>(Resource.Id.drawerLayout);
            MenuButton = FindViewById<Button>(Resource.Id.btn_Menu);

            ExtraInstructionButton = FindViewById<Button>(Resource.Id.btn_Info);

            ScanTitle = FindViewById<TextView>(Resource.Id.scantitle);
            ScanLabel = FindViewById<TextView>(Resource.Id.Scanlabel);

            DoneButton = FindViewById<Button>(Resource.Id.donebutton);
            // The done button text comes from Functies.SyncOrSaveScans and is not a string
            // resource.
            DoneButton.Text = Functies.SyncOrSaveScans;
            ManualScanButton = FindViewById<ImageButton>(Resource.Id.manualButtonScan);
            // The scan buttons, the navigation bar, its items and the list are all made
            // non-focusable, so none of these views can take focus on this screen.
            ManualScanButton.Focusable = false;
            ManualButton = FindViewById<ImageButton>(Resource.Id.btn_Hand);
            ManualButton.Focusable = false;
            ScanLayout = FindViewById<LinearLayout>(Resource.Id.lay_handmatig_scan);
            ManualScannerLayout = FindViewById<LinearLayout>(Resource.Id.lay_handmatig);
            ManualLayout = FindViewById<LinearLayout>(Resource.Id.manuallayout);
            ScanButton = FindViewById<ImageButton>(Resource.Id.btn_scan);
            ScanButton.Focusable = false;
            ScanInput = FindViewById<EditText>(Resource.Id.ScanInput);

            LoadingWrap = FindViewById<TextView>(Resource.Id.LoadWrap);
            LoadingIcon = FindViewById<TextView>(Resource.Id.LoadIcon);
            LoadingText = FindViewById<TextView>(Resource.Id.LoadText);

            Counter = FindViewById<TextView>(Resource.Id.txt_AantalScans);
            InstructionText = FindViewById<TextView>(Resource.Id.InstructionText);
            ScannerNavBar = FindViewById<NavigationView>(Resource.Id.scannersubnav);
            BottomNavBar = FindViewById<BottomNavigationView>(Resource.Id.navigation);
            BottomNavBar.Focusable = false;
            BottomNavBar.FindViewById(Resource.Id.nav_scanner).Focusable = false;
            BottomNavBar.FindViewById(Resource.Id.nav_foto).Focusable = false;
            BottomNavBar.FindViewById(Resource.Id.nav_fout).Focusable = false;
            OnderdelenList = FindViewById<ListView>(Resource.Id.snelkoppelingen_lijst);
            OnderdelenList.ItemsCanFocus= false;
            OnderdelenList.Focusable = false;
            Regels = new List<ScanRegel>();
            // The adapter shows the rows of Regels with the item_inventarisatieregel layout.
            // isLocatieActivity is false here, because this is the scan screen and not the
            // location screen.
            ListAdapter = new InventarisatieAdapter(this, Resource.Layout.item_inventarisatieregel, Regels, isLocatieActivity: false);
            OnderdelenList.Adapter = ListAdapter;
            OnderdelenList.ItemClick += OnderdelenList_ItemClick;
            #endregion

            #region Waarden is scanner / if old
            IsLoading = false;
            ISharedPreferences prefs = Application.Context.GetSharedPreferences(GetString(Resource.String.preference_file_key), FileCreationMode.Private);
            // Both flags default to false, which means phone mode: camera and manual buttons, no
            // key capture and no text-box capture.
            IsScanner = prefs.GetBoolean("isScannerBool", false);
            IsOld = prefs.GetBoolean("useOldBool", false);
            #endregion

            #region ClickEvents instellen aan navbar
            BottomNavBar.NavigationItemSelected += (s, arg) =>
            {
                // Selections are ignored while a sync is running and for items whose Order is 0.
                // Any other item first fades the overlay in over 50 ms, and the action runs only
                // when that fade ends.
                if (!IsLoading && arg.Item.Order != 0)
                {
                    WhiteScreen.Animate().SetDuration(50).Alpha(1).WithLayer().WithEndAction(new Java.Lang.Runnable(() =>
                    {
                        // Order 1 just finishes, which returns to whatever activity lies below
                        // this one.
                        if (arg.Item.Order == 1)
                        {
                            Finish();
                            OverridePendingTransition(0, 0);
                        }
                        else if (arg.Item.Order == 2)
                        {
                            // Order 2 finishes this screen before starting FotoActivity, so the
                            // scanner does not stay behind it in the back stack.
                            Finish();

                            StartActivity(typeof(FotoActivity));
                            OverridePendingTransition(0, 0);
                        }
                    })).Start();
                }
            };
            ScannerNavBar.NavigationItemSelected += (s, arg) =>
            {
                // The drawer item's Order is used as the tab number, so drawer items must carry
                // Orders 1–14 to match the cases in SelectTab. Any other Order reaches the default
                // case, which leaves the kind fields as they were.
                SelectTab(arg.MenuItem.Order);
                Drawer.CloseDrawer(GravityCompat.Start);
            };
            #endregion


			#region Events instellen
			// This handler serves old-style scanners that type their code into the visible
			// ScanInput. Setting Text to empty at the end raises TextChanged again, and that
			// second call stops at the IsNullOrEmpty guard. Because the box is emptied after every
			// non-empty change, each check only sees the text of one change. In any other mode the
			// text is thrown away unchecked.
			ScanInput.TextChanged += (c, e) =>
			{
				if (!String.IsNullOrEmpty(ScanInput.Text))
				{
					if (IsScanner && IsOld)
					{
						//Als er gescand wordt en het scanapparaat werkt met toetsbordgeneratie, verzamel alle chars die geinputed zijn
						if (CheckBarcode(ScanInput.Text, false))
						{
							// Passes the result of CheckBarcode to the shared feedback routine,
							// which plays a match or no-match signal using the feedback options
							// stored in preferences.
							PlayFeedback(true);
                        }
                        else
                        {
							PlayFeedback(false);
                        }
						
					}
					ScanInput.Text = String.Empty;
				}
			};
			MenuButton.Click += (c, e) =>
            {
                Drawer.OpenDrawer(GravityCompat.Start);
            };
            ScanButton.Click += (c, e) =>
            {
                // The camera path and both manual buttons clear the key buffer before starting, so
                // key events collected so far are dropped.
                ExternalScannerCode = "";
                OpenScannerAsync(); 
            };
            ManualButton.Click += (c, e) =>
            {
                ExternalScannerCode = "";
                InputMenu(); 
            };
            ManualScanButton.Click += (c, e) =>
            {
                ExternalScannerCode = "";
                InputMenu(); 
            };
            DoneButton.Click += (c, e) =>
            {
                // FinalizeScan is async void and is not awaited. The click returns at once, and
                // the sync continues on the UI thread after each await.
                FinalizeScan(); 
            };

            ExtraInstructionButton.Click += delegate
            {
                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                // The button is registered with a null handler, and a Click handler is attached
                // after Show. GetButton only returns the button once the dialog has been shown.
                // Attaching Click takes over the click, so the handler must call Dismiss itself.
                builder.SetPositiveButton(GetString(Resource.String.confirm_ok), (System.EventHandler<DialogClickEventArgs>)null);
                builder.SetTitle(GetString(Resource.String.Title_Instructions));
                // CurrentExtraText is the instruction text set by SelectTab for the current tab.
                builder.SetMessage(CurrentExtraText);
                Android.App.AlertDialog dialog = builder.Create();
                dialog.Show();

                Button okButton = dialog.GetButton((int)DialogButtonType.Positive);
                okButton.Click += (object sender, EventArgs args) =>
                {
                    dialog.Dismiss();
                };
            };
            #endregion

            #region Werken met verkeerd apparaat
            if (IsScanner)
            {
                // Scanner devices hide the camera and manual rows and show the scanner row
                // instead. Old-style scanners also get the ScanInput box, which receives their
                // typed text.
                ScanLayout.Visibility = ViewStates.Gone;
                ManualLayout.Visibility = ViewStates.Gone;
                ManualScannerLayout.Visibility = ViewStates.Visible;
                if (IsOld)
                {
                    ScanInput.Visibility = ViewStates.Visible;
                }
            }
            #endregion

            #region Loadings
            // This runs the first SelectTab, which also loads the list and the counter. OnResume
            // loads both again right after.
            SelectTab((CurrentTab != 0) ? CurrentTab : 1);
            #endregion
        }

        /// <summary>
        /// Eventhandler for clicking on list items. When item clicked send to update function.
        /// </summary>
        private void OnderdelenList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            ScanRegel regel = Regels[e.Position];
            // Only rows of location-grouped kinds react to a click. This is the same set of kinds
            // that LoadScans groups per location. Tab 13 gets in through the Locaties check; tab
            // 12 does not, because its barcode kinds are the vehicle flags.
            if (regel.Soort == (int)Functies.ScanSoorten.OnderdelenPlaatsen || regel.Soort == (int)Functies.ScanSoorten.VoertuigenPlaatsen
                || regel.Soort == (int)Functies.ScanSoorten.OnderdelenInventariseren || regel.Soort == (int)Functies.ScanSoorten.VoertuigenPlaatsen
                || regel.Soort == (int)Functies.ScanSoorten.ArtikelenPlaatsen || regel.Soort == (int)Functies.ScanSoorten.ArtikelenVerhuizen
                || regel.Soort == (int)Functies.ScanSoorten.LocatiesVerhuizen || regel.Soort == (int)Functies.ScanSoorten.ArtikelenInventariseren
                || (regel.Soort == (int)Functies.ScanSoorten.VoertuigenInventariseren && CurrentBarcodeSoorten == Functies.BarcodeSoorten.Locaties))
            {
                // Runs the check again on the row's code with isFromScan false. A match opens
                // ScanLocatieActivity for that row's code again. A mismatch only shows a toast.
                // The returned bool is ignored, so no feedback is played.
                CheckBarcode(Regels[e.Position].CodeScannerActivityList, false);
            }
        }

        /// <summary>
        /// Laadt het scherm met een animatie
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            // Alpha is set to 1 first so the fade-out always starts from opaque, including when
            // the screen comes back after finishing its own fade-in.
            WhiteScreen.Alpha = 1;
            WhiteScreen.Animate().SetDuration(150).Alpha(0).WithLayer().Start();
        }

        /// <summary>
        /// Acties welke verricht moeten worden bij elke resume van de pagina
        /// </summary>
		protected override void OnResume()
        {
            base.OnResume();
            //ScherminhoudLaden:
            LoadScans();
            GetCount();

            BottomNavBar.SelectedItemId = Resource.Id.nav_scanner;
            // The drawer opens only when the recorded screen is neither ScannerScherm nor
            // ScanLocatieScherm. Recording ScannerScherm afterwards keeps later resumes from
            // opening it again, until other code sets a different value.
            if (Functies.CurrentScherm != Functies.CurScherm.ScannerScherm && Functies.CurrentScherm != Functies.CurScherm.ScanLocatieScherm)
            {
                // The returned Task is not awaited, so OnResume carries on at once and the drawer
                // opens about 150 ms later.
                OpenDrawer();
                Functies.CurrentScherm = Functies.CurScherm.ScannerScherm;
            }
            Preferences = Application.Context.GetSharedPreferences(GetString(Resource.String.preference_file_key), FileCreationMode.Private);
            // The pairing values are read again on each resume, so FinalizeScan and InputMenu
            // always use what is stored at that moment.
            Id = Preferences.GetString("PairId", "");
            IdSplit = Preferences.GetString("PairIdSplit", "");
            Server = Preferences.GetString("PairServer", "");
        }

        /// <summary>
        /// Een scanapparaat dat de gescande code als losse toetsaanslagen doorgeeft wordt hier opgevangen. De tekens worden verzameld
        /// en bij een punt wordt de verzamelde code gecontroleerd.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            // Only scanners in the new mode are handled here. Phone mode and old scanners pass
            // every key straight to the base class.
            if (IsScanner && !IsOld)
            {
                if (keyCode == Keycode.Period)
                {
                    // The buffer is upper-cased before the check. For example, the keys a, b, 1, 2
                    // and then the period key give the code "AB12". The period itself is never
                    // added to the buffer.
                    if (CheckBarcode(ExternalScannerCode.ToUpper(), false))
                    {
                        PlayFeedback(true);
                    }
                    else
                    {
                        PlayFeedback(false);
                    }
                    ExternalScannerCode = "";
                }
                else
                {
                    // Keys that produce no character (UnicodeChar 0, such as modifier keys) are
                    // skipped. The character is read with no meta state, so upper and lower case
                    // from the device do not matter; the code is upper-cased when checked anyway.
                    if (e.UnicodeChar != 0) ExternalScannerCode += ((char)e.GetUnicodeChar(MetaKeyStates.None)).ToString();
                }
            }
            // The event is always passed on to the base class, so collecting characters does not
            // swallow keys.
            return base.OnKeyUp(keyCode, e);
        }

        protected override void OnPause()
        {
            ExternalScannerCode = "";
            // In artikel bulk sale mode (tab 8), the rows on screen are the stored database rows
            // themselves, and their amounts can change in memory. They are written back before the
            // screen leaves the foreground so no amount is lost.
            if (CurrentScanSoorten == Functies.ScanSoorten.ArtikelenVerkopen)
            {
                Functies.Database.UpdateAll(Regels);
            }
            base.OnPause();
        }

        /// <summary>
        /// Selecteerd een tab en update alle waarden en data op het scherm op basis van de keuze.
        /// </summary>
        /// <param name="tab">De tab welke aangeklikt is.</param>
        private void SelectTab(int tab)
        {
            // This runs before CurrentScanSoorten changes, so it saves the rows of the tab being
            // left, not the new one.
            if (CurrentScanSoorten == Functies.ScanSoorten.ArtikelenVerkopen)
            {
                Functies.Database.UpdateAll(Regels);
            }

            CurrentTab = tab;
            // Every instruction text starts with a device word (scanner or phone), followed by a
            // tab-specific selection sentence and the shared scan-your-location sentence.
            string deviceType;
            if (IsScanner)
            {
                deviceType = Resources.GetString(Resource.String.device_type_scanner);
            }
            else
            {
                deviceType = Resources.GetString(Resource.String.device_type_phone);
            }
            // Each case sets the same six things: barcode kinds, scan kind, input title, counter
            // text, extra text, and the instruction and label texts. Tabs 1, 3, 6, 7, 9, 10, 13
            // and 14 expect a location code, so their matches lead to ScanLocatieActivity. The
            // other tabs store a row directly.
            switch (tab)
            {
                case 1: //Verplaatsen onderdelen
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Locaties;
                    CurrentScanSoorten = Functies.ScanSoorten.OnderdelenPlaatsen;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_barcode_location);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_parts);
                    CurrentExtraText = Resources.GetString(Resource.String.info_op_locatie);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.Instruction_SelectOnderdeelLocatie)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_barcode_search_location);
                    ScanTitle.Text = GetString(Resource.String.title_move_parts);
                    break;
                case 2: //Uitboeken onderdelen
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Onderdelen;
                    CurrentScanSoorten = Functies.ScanSoorten.OnderdelenVerwijderen;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_barcode_part);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_parts_gone);
                    CurrentExtraText = Resources.GetString(Resource.String.info_weghalen_onderdeel);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.Instruction_SelectOnderdeelVoertuig)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_barcode_search_part);
                    ScanTitle.Text = GetString(Resource.String.title_parts_gone);
                    break;
                case 3: //Inventariseren onderdelen
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Locaties;
                    CurrentScanSoorten = Functies.ScanSoorten.OnderdelenInventariseren;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_barcode_location);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_parts_inventorized);
                    CurrentExtraText = Resources.GetString(Resource.String.info_inventariseren_onderdeel);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.Instruction_SelectOnderdeelLocatie)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_barcode_search_location);
                    ScanTitle.Text = GetString(Resource.String.title_parts_inventory);
                    break;
                case 4: //Onderdelen bulk verkoop
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Onderdelen;
                    CurrentScanSoorten = Functies.ScanSoorten.BulkVerkoop;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_barcode_part);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_parts_bulk);
                    CurrentExtraText = Resources.GetString(Resource.String.info_bulk_verkopen);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.Instruction_SelectOnderdeelVoertuig)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_barcode_search_part);
                    ScanTitle.Text = GetString(Resource.String.title_bulk);
                    break;
                case 5: //Onderdelen indelen/classificeren
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Onderdelen;
                    CurrentScanSoorten = Functies.ScanSoorten.Classificatie;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_barcode_part);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_parts_indelen);
                    CurrentExtraText = Resources.GetString(Resource.String.info_classificatie);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.Instruction_SelectOnderdeelVoertuig)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_barcode_search_part);
                    ScanTitle.Text = GetString(Resource.String.title_indelen);
                    break;
                case 6: //Artikelen verplaatsen
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Locaties;
                    CurrentScanSoorten = Functies.ScanSoorten.ArtikelenPlaatsen;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_barcode_location);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_articles);
                    CurrentExtraText = Resources.GetString(Resource.String.info_op_locatie_artikelen);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.Instruction_SelectOnderdeelLocatie)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_barcode_search_location);
                    ScanTitle.Text = GetString(Resource.String.title_move_articles);
                    break;
                case 7: //Afboeken/Inventariseren artikel
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Locaties;
                    CurrentScanSoorten = Functies.ScanSoorten.ArtikelenInventariseren;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_barcode_location);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_inventory_barcode);
                    CurrentExtraText = Resources.GetString(Resource.String.info_artikel_afboeken);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.Instruction_SelectOnderdeelLocatie)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_barcode_search_location);
                    ScanTitle.Text = GetString(Resource.String.title_articles_inventory);
                    break;
                case 8: //Artikelen Bulk verkoop
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Artikel;
                    CurrentScanSoorten = Functies.ScanSoorten.ArtikelenVerkopen;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_barcode_article);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_articles_bulk);
                    CurrentExtraText = Resources.GetString(Resource.String.info_bulk_verkopen_artikelen);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.instruction_selectArtikelAantal)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_article_barcode);
                    ScanTitle.Text = GetString(Resource.String.title_article_bulk);
                    break;
                case 9: //Artikelen verhuizen
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Locaties;
                    CurrentScanSoorten = Functies.ScanSoorten.ArtikelenVerhuizen;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_barcode_location);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_articles_verhuizen);
                    CurrentExtraText = Resources.GetString(Resource.String.info_artikel_verhuizen);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.Instruction_SelectOnderdeelLocatie)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_barcode_search_location);
                    ScanTitle.Text = GetString(Resource.String.title_move_articles_2);
                    break;
                case 10: //Voertuigen verplaatsen
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Locaties;
                    CurrentScanSoorten = Functies.ScanSoorten.VoertuigenPlaatsen;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_barcode_location);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_vehicles);
                    CurrentExtraText = Resources.GetString(Resource.String.info_op_locatie_voertuigen);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.Instruction_SelectOnderdeelLocatie)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_barcode_search_location);
                    ScanTitle.Text = GetString(Resource.String.title_move_vehicles);
                    break;
                case 11: //Voertuigen afboeken
                    // Vehicle write-off accepts any of three barcode kinds, joined with | into one
                    // flags value for BarcodeIsMatch.
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Voertuig | Functies.BarcodeSoorten.VoertuigAM2 | Functies.BarcodeSoorten.ARNTag;
                    CurrentScanSoorten = Functies.ScanSoorten.OrafVerwerken;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_chassisnr);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_vehicles_orafd);
                    CurrentExtraText = Resources.GetString(Resource.String.info_voertuigen_afboeken);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.instruction_selectVoertuigIndex)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_barcode_search_vin);
                    ScanTitle.Text = GetString(Resource.String.title_vehicles_orafd);
                    break;
                case 12: //Voertuigen Inventariseren
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Voertuig | Functies.BarcodeSoorten.VoertuigAM2 | Functies.BarcodeSoorten.ARNTag;
                    // Tabs 12 and 13 both use VoertuigenInventariseren. Only CurrentBarcodeSoorten
                    // tells them apart: vehicle codes here, Locaties in tab 13. That difference
                    // decides grouping, list content and manual-input handling elsewhere.
                    CurrentScanSoorten = Functies.ScanSoorten.VoertuigenInventariseren;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_chassisnr);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_vehicles_invenotrized);
                    CurrentExtraText = Resources.GetString(Resource.String.info_voertuig_inventariseren);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.instruction_selectVoertuigIndex)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_barcode_search_vin);
                    ScanTitle.Text = GetString(Resource.String.title_vehicles_inventory);
                    break;
                case 13: //Voertuigen Inventariseren via Locatie
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Locaties;
                    CurrentScanSoorten = Functies.ScanSoorten.VoertuigenInventariseren;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_barcode_location);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_vehicles_invenotrized);
                    CurrentExtraText = Resources.GetString(Resource.String.info_voertuig_inventariseren_locatie);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.Instruction_SelectOnderdeelLocatie)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_barcode_search_location);
                    ScanTitle.Text = GetString(Resource.String.title_vehicles_inventory_2);
                    break;
                case 14: //Locaties Verhuizen 
                    CurrentBarcodeSoorten = Functies.BarcodeSoorten.Locaties;
                    CurrentScanSoorten = Functies.ScanSoorten.LocatiesVerhuizen;
                    CurrentInputTitle = Resources.GetString(Resource.String.input_barcode_location);
                    CurrentCounterText = Resources.GetString(Resource.String.total_scanned_locations);
                    CurrentExtraText = Resources.GetString(Resource.String.info_locatie_verhuizen);
                    InstructionText.Text = $"{deviceType} {Resources.GetString(Resource.String.Instruction_SelectOnderdeelLocatie)} {Resources.GetString(Resource.String.Instruction_ScanYourLocation)}";
                    ScanLabel.Text = GetString(Resource.String.item_barcode_search_location);
                    ScanTitle.Text = GetString(Resource.String.title_locations);
                    break;
                // An unknown tab number changes nothing, but CurrentTab has already been set to
                // it, so the next OnCreate will reopen that number.
                default:
                    break;
            }
            // The list and counter are reloaded for the new kind straight after the switch.
            LoadScans();
            GetCount();
        }

        /// <summary>
        /// Laad de scans behorende bij de selecteerde tab
        /// </summary>
		private void LoadScans()
        {
            // The list is emptied first. For ArtikelenVerhuizen and LocatiesVerhuizen it stays
            // empty, because the outer condition skips every query for those two kinds.
            Regels.Clear();
            if (CurrentScanSoorten != Functies.ScanSoorten.ArtikelenVerhuizen && CurrentScanSoorten != Functies.ScanSoorten.LocatiesVerhuizen)
            {
                int soort = (int)CurrentScanSoorten;
                List<string> groupedScans = new List<string>();
                // The location-based kinds are shown as one summary row per location, not as
                // single scans. Tab 13 joins this group through the Locaties check.
                if (soort == (int)Functies.ScanSoorten.OnderdelenPlaatsen || soort == (int)Functies.ScanSoorten.VoertuigenPlaatsen
                || soort == (int)Functies.ScanSoorten.OnderdelenInventariseren || soort == (int)Functies.ScanSoorten.VoertuigenPlaatsen
                || soort == (int)Functies.ScanSoorten.ArtikelenPlaatsen || soort == (int)Functies.ScanSoorten.ArtikelenVerhuizen
                || soort == (int)Functies.ScanSoorten.LocatiesVerhuizen || soort == (int)Functies.ScanSoorten.ArtikelenInventariseren
                || (soort == (int)Functies.ScanSoorten.VoertuigenInventariseren && CurrentBarcodeSoorten == Functies.BarcodeSoorten.Locaties))
                {
                    if (CurrentScanSoorten == Functies.ScanSoorten.VoertuigenInventariseren)
                    {
                        // Tab 13 groups on Code2 and leaves out "LEEG9999", the marker that
                        // CheckBarcode writes into Code2 for tab 12's direct vehicle scans. The
                        // two tabs share one Soort in the database.
                        groupedScans = Functies.Database.Table<ScanRegel>().Where(w => w.Soort == (int)CurrentScanSoorten && w.Code2 != "LEEG9999").Select(w => w.Code2).Distinct().ToList();
                    }
                    else
                    {
                        groupedScans = Functies.Database.Table<ScanRegel>().Where(w => w.Soort == (int)CurrentScanSoorten).Select(w => w.Code1).Distinct().ToList();
                    }

                    if (CurrentScanSoorten == Functies.ScanSoorten.VoertuigenInventariseren)
                    {
                        foreach (string loc in groupedScans)
                        {
                            // Each summary row is a new object holding the sum of Amount for that
                            // location. For example, stored rows (L1, 1), (L1, 2) and (L2, 1) give
                            // two rows: L1 with 3 and L2 with 1. The sum costs one database query
                            // per location.
                            Regels.Add(new ScanRegel() { Soort = (int)CurrentScanSoorten, Code2 = loc, Amount = Functies.Database.Table<ScanRegel>().Where(w => w.Soort == (int)CurrentScanSoorten && w.Code2 == loc).Sum(w => w.Amount) });
                        }
                    }
                    else
                    {
                        foreach (string loc in groupedScans)
                        {
                            Regels.Add(new ScanRegel() { Soort = (int)CurrentScanSoorten, Code1 = loc, Amount = Functies.Database.Table<ScanRegel>().Where(w => w.Soort == (int)CurrentScanSoorten && w.Code1 == loc).Sum(w => w.Amount) });
                        }
                    }
                } 
                else if (soort == (int)Functies.ScanSoorten.VoertuigenInventariseren)
                {
                    // Tab 12 shows only the raw vehicle rows marked with "LEEG9999" in Code2,
                    // leaving out the location-based scans of tab 13.
                    Regels.AddRange(Functies.Database.Table<ScanRegel>().Where(w => w.Soort == soort && w.Code2 == "LEEG9999"));
                }
                else
                {
                    // All other kinds show their stored rows one for one. For ArtikelenVerkopen
                    // these are the objects that UpdateAll later writes back.
                    Regels.AddRange(Functies.Database.Table<ScanRegel>().Where(w => w.Soort == soort));
                }
            }
            // The adapter must be notified after every change to Regels, including when the list
            // stays empty.
            ListAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Schrijft de cache en alle scans uit de database weg naar een nieuw scanbestand. Scans die opgeslagen zijn in het scanbestand
        /// worden uit de database verwijderd. Tot slot worden de scanbestanden gesynct met de server, of zonder server in een lijst getoond.
        /// </summary>
        private async void FinalizeScan()
        {
            #region Scanbestand opslaan
            // The file name holds day-month-year, then hour, minute and milliseconds, with no
            // seconds. If the name already exists, the code below appends to that file instead of
            // replacing it.
            string scanFileName = $"hhs_{DateTime.Now.ToString("dd-MM-yy")}_{DateTime.Now.ToString("HH-mm-fff")}.txt";
            // Path.Combine gets a single string that is already joined with "/", so it only
            // returns that string.
            string scanFilePath = Path.Combine(Functies.ScanFolder + "/" + scanFileName);
            if (File.Exists(Functies.CacheFile))
            {
                // A scan file is created whenever the cache file exists, even if the cache is
                // empty. Each cache line is copied with a CRLF ending, and the cache is deleted
                // afterwards.
                if (!File.Exists(scanFilePath)) { File.WriteAllText(scanFilePath, string.Empty); }
                if (File.ReadAllLines(Functies.CacheFile).Length != 0)
                {
                    foreach (string line in File.ReadAllLines(Functies.CacheFile))
                    {
                        System.IO.File.AppendAllText(scanFilePath, line + "\r\n");
                    }
                }
                File.Delete(Functies.CacheFile);
            }

            if (CurrentScanSoorten == Functies.ScanSoorten.ArtikelenVerkopen)
            {
                // In tab 8 the in-memory amounts are saved first, so the rows read back below
                // carry the current amounts.
                Functies.Database.UpdateAll(Regels);
            }
            // Every stored scan row of every kind is exported, not only those of the current tab.
            List<ScanRegel> scanRegels = Functies.Database.Table<ScanRegel>().ToList();
            if (scanRegels.Count > 0)
            {
                if (!File.Exists(scanFilePath)) { File.WriteAllText(scanFilePath, string.Empty); }
                foreach (ScanRegel regel in scanRegels)
                {
                    // A row is deleted from the database only when ScannerFileSchrijven reports
                    // success. Rows that fail to write stay stored, show up in the counters, and
                    // go out with the next finalize.
                    if (Functies.ScannerFileSchrijven(scanFilePath, (Functies.ScanSoorten)regel.Soort, regel.Code1, regel.Code2, regel.Code3, regel.Amount, regel.Device, regel.DateTime))
                    {
                        Functies.Database.Delete(regel);
                    }
                }
            }
            GetCount();
            #endregion

            #region Sync met server
            // The visible list is emptied because its rows have just been exported and deleted.
            Regels.Clear();
            ListAdapter.NotifyDataSetChanged();

            DirectoryInfo scanDirectory = new DirectoryInfo(Functies.ScanFolder);
            // The files are ordered by creation time, oldest first, so the upload and the file
            // list follow that order.
            List<string> files = scanDirectory.GetFiles("*.txt*").OrderBy(p => p.CreationTime).Select(w => w.FullName).ToList();
            // The two listings read the same folder: the files list drives the work, and this
            // second count only decides whether there is anything to do.
            if (Directory.GetFiles(Functies.ScanFolder, "*.txt*").Length > 0)
            {
                // "Skipped" means the device has no server pairing. On Android 10 (Q) and later
                // the files are offered in a dialog for sharing or deleting; older versions only
                // get a toast.
                if(Id == "Skipped")
                {
                    if(Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                    {
                        Dialog popupDialog = new Dialog(this);
                        popupDialog.SetContentView(Resource.Layout.dialog_file_manager);
                        popupDialog.Window.SetSoftInputMode(SoftInput.AdjustResize);
                        bool isLandscape = ScannerScreenLayout.Width > ScannerScreenLayout.Height;
                        // In landscape the dialog takes half the width and the full height minus
                        // 50. In portrait it takes the full width minus 50 and half the height.
                        // For example, a 1920×1080 landscape layout gives 960×1030.
                        popupDialog.Window.SetLayout(isLandscape ? ScannerScreenLayout.Width / 2 : ScannerScreenLayout.Width - 50, isLandscape ? ScannerScreenLayout.Height - 50 : ScannerScreenLayout.Height / 2);
                        popupDialog.Show();
                        RecyclerView recyclerView = popupDialog.FindViewById<RecyclerView>(Resource.Id.filemanagerScannerList);
                        popupDialog.FindViewById<Button>(Resource.Id.cancelScanSync).Click += (c, e) => { popupDialog.Dismiss(); };
                        LinearLayoutManager layoutManager = new LinearLayoutManager(this);
                        recyclerView.SetLayoutManager(layoutManager);
                        var items = new List<Tuple<int, string>>();
                        foreach (var file in files)
                        {
                            int amountlines = System.IO.File.ReadAllLines(file).Length;
                            // Each list entry pairs the file's line count with its full path. The
                            // adapter gets these tuples, and the row index given by RowClick is
                            // used to find the entry again.
                            items.Add(new Tuple<int, string>(amountlines, file));
                        }
                        var adapter = new FileManagerAdapter(items, false);
                        recyclerView.SetAdapter(adapter);
                        recyclerView.AddItemDecoration(new DividerItemDecoration(recyclerView.Context, LinearLayout.Vertical));
                        popupDialog.Window.SetBackgroundDrawableResource(Resource.Color.bg_layout);
                        adapter.RowClick += (object sender, int args) =>
                        {
                            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                            builder.SetTitle(this.GetString(Resource.String.title_nosync_server));
                            builder.SetMessage("");
                            // All three buttons get null handlers and their Click is taken over
                            // after Show. That keeps the dialog open when delete is pressed the
                            // first time.
                            builder.SetPositiveButton(this.GetString(Resource.String.share_nosync_server_files), (System.EventHandler<DialogClickEventArgs>)null);
                            builder.SetNegativeButton(this.GetString(Resource.String.delete_nosync_server_files), (System.EventHandler<DialogClickEventArgs>)null);
                            builder.SetNeutralButton(this.GetString(Resource.String.cancel_nosync_server_files), (System.EventHandler<DialogClickEventArgs>)null);
                            Android.App.AlertDialog dialog = builder.Create();
                            dialog.Show();

                            Button shareButton = dialog.GetButton((int)DialogButtonType.Positive);
                            Button deleteButton = dialog.GetButton((int)DialogButtonType.Negative);
                            Button closeButton = dialog.GetButton((int)DialogButtonType.Neutral);
                            // Captured per opened row dialog. The first press of delete only
                            // changes the title and message into a warning and sets this flag. The
                            // second press in the same dialog deletes the file.
                            bool isVerwijder = false;
                            shareButton.Click += async (object shareSender, EventArgs args1) =>
                            {
                                dialog.Dismiss();
                                // The file is shared through Xamarin.Essentials Share with the
                                // title "Scanbestand". The confirmation to delete it appears after
                                // the share request returns.
                                var file = new ShareFileRequest
                                {
                                    File = new ShareFile(items.ElementAt(args).Item2)
                                };
                                file.Title = "Scanbestand";
                                await Share.RequestAsync(file);

                                //Confirm verwijderen
                                Android.App.AlertDialog.Builder confirmBuilder = new Android.App.AlertDialog.Builder(this);
                                confirmBuilder.SetTitle(this.GetString(Resource.String.confirm_delete_scans_server_title));
                                confirmBuilder.SetMessage(this.GetString(Resource.String.confirm_delete_scans_server_text));
                                confirmBuilder.SetPositiveButton(this.GetString(Resource.String.delete_nosync_server_files), (System.EventHandler<DialogClickEventArgs>)null);
                                confirmBuilder.SetNegativeButton(this.GetString(Resource.String.cancel_nosync_server_files), (System.EventHandler<DialogClickEventArgs>)null);
                                Android.App.AlertDialog confirmDialog = confirmBuilder.Create();
                                confirmDialog.Show();

                                Button confirmButton = confirmDialog.GetButton((int)DialogButtonType.Positive);
                                Button cancelButton = confirmDialog.GetButton((int)DialogButtonType.Negative);
                                confirmButton.Click += (object confirmSender, EventArgs args2) =>
                                {
                                    // Deleting removes the file, its list entry and its adapter
                                    // row at the same index, then refreshes the counter. The index
                                    // comes from the row click that opened this dialog.
                                    System.IO.File.Delete(items.ElementAt(args).Item2);
                                    items.RemoveAt(args);
                                    adapter.NotifyItemRemoved(args);
                                    GetCount();
                                    confirmDialog.Dismiss();
                                };
                                cancelButton.Click += (object cancelSender, EventArgs args2) => { confirmDialog.Dismiss(); };
                            };
                            deleteButton.Click += (object deleteSender, EventArgs args1) =>
                            {
                                if (!isVerwijder)
                                {
                                    dialog.SetTitle(GetString(Resource.String.dialog_file_manager_no_server_delete_title));
                                    dialog.SetMessage(GetString(Resource.String.dialog_file_manager_no_server_delete_text));
                                }
                                else
                                {
                                    System.IO.File.Delete(items.ElementAt(args).Item2);
                                    items.RemoveAt(args);
                                    adapter.NotifyItemRemoved(args);
                                    GetCount();
                                    dialog.Dismiss();
                                }
                                isVerwijder = true;
                            };
                            closeButton.Click += (object closeSender, EventArgs args1) => { dialog.Dismiss(); };
                        };
                    }
                    else
                    {
                        Toast.MakeText(this, GetString(Resource.String.device_no_sync_server), ToastLength.Long).Show();
                    }
                }
                else if (Id != "Skipped" && Id != "")
                {
                    // Uploading requires an active network with Wi-Fi transport. Any other
                    // network, or none at all, only shows the no-Wi-Fi toast and nothing is sent.
                    var connectivityManager = (ConnectivityManager)GetSystemService(ConnectivityService);
                    var activeNetwork = connectivityManager.ActiveNetwork;
                    if (activeNetwork != null)
                    {
                        var networkCapabilities = connectivityManager.GetNetworkCapabilities(activeNetwork);
                        if (networkCapabilities != null && networkCapabilities.HasTransport(TransportType.Wifi))
                        {
                            #region Online?
                            // Input is blocked and the loading animation shown for the whole sync.
                            // Nothing here turns these back on; the Recreate at the end resets the
                            // screen.
                            IsLoading = true;
                            ScanButton.Clickable = false;
                            ManualButton.Clickable = false;
                            DoneButton.Clickable = false;
                            MenuButton.Clickable = false;

                            LoadingWrap.Visibility = ViewStates.Visible;
                            LoadingIcon.Visibility = ViewStates.Visible;
                            LoadingText.Visibility = ViewStates.Visible;
                            Animation LoadingAnimation = AnimationUtils.LoadAnimation(this.ApplicationContext, Resource.Animation.item_movement_animation);
                            LoadingIcon.StartAnimation(LoadingAnimation);
                            
                            // CheckServer returns the server time, or null when the server cannot
                            // be reached. That time is then passed to the pairing check and to
                            // every upload.
                            DateTime? ServerTime = await Functies.CheckServer(Server);
                            if (ServerTime != null)
                            {
                                bool check = await Functies.CheckKoppeling(Server, Id, ServerTime);
                                if (check)
                                {
                                    int failed = 0;
                                    foreach (var file in files)
                                    {
                                        byte[] fileBytes = File.ReadAllBytes(file);
                                        string fileName = file.Split("/").Last();
                                        //Scan Sync
                                        if (await Functies.StuurFile(fileBytes, fileName, false, Server, Id, ServerTime) == null)
                                        {
                                            File.Delete(file);
                                        }
                                        else
                                        {
                                            failed++;
                                        }
                                    }
                                    // Zero failures is full success. Failures equal to the file
                                    // count means everything failed. Anything in between is a
                                    // partial failure. For example, 3 files with 1 failed shows
                                    // the partial message.
                                    if (failed == 0)
                                    {
                                        LoadingText.Text = GetString(Resource.String.loadingtext_done);
                                        Toast.MakeText(this, GetString(Resource.String.message_scansync_success), ToastLength.Long).Show();
                                    }
                                    else if (failed == files.Count)
                                    {
                                        LoadingText.Text = GetString(Resource.String.loadingtext_error);
                                        Toast.MakeText(this, GetString(Resource.String.message_scansync_error), ToastLength.Long).Show();
                                    }
                                    else if (failed > 0)
                                    {
                                        LoadingText.Text = GetString(Resource.String.loadingtext_error);
                                        Toast.MakeText(this, GetString(Resource.String.message_scansync_fail), ToastLength.Long).Show();
                                    }
                                }
                                else
                                {
                                    Toast.MakeText(this, GetString(Resource.String.message_sync_fout_koppeling), ToastLength.Long).Show();
                                }
                            }
                            else
                            {
                                Toast.MakeText(this, GetString(Resource.String.message_sync_error), ToastLength.Long).Show();
                            }
                            // Recreate runs after every outcome once the connection checks have
                            // passed. It restores the buttons, hides the loading views, and resets
                            // IsLoading. The static CurrentTab brings back the same tab.
                            this.Recreate();
                            #endregion
                        }
                        else
                        {
                            Toast.MakeText(this, GetString(Resource.String.message_sync_nowifi), ToastLength.Long).Show();
                        }
                    }
                    else
                    {
                        Toast.MakeText(this, GetString(Resource.String.message_sync_nowifi), ToastLength.Long).Show();
                    }
                }
                else
                {
                    // Reached when Id is empty, meaning the device was never paired and never
                    // skipped.
                    Toast.MakeText(this, GetString(Resource.String.device_no_sync_server), ToastLength.Long).Show();
                }
            }
            else
            {
                Toast.MakeText(this, GetString(Resource.String.device_no_files_scanned), ToastLength.Long).Show();
            }
            #endregion
        }

        ///<summary>
        ///Controleert wanneer de terugknop wordt ingedrukt wat er moet gebeuren. Als het menu open staat wordt deze dan gesloten. Anders
        ///wordt het scherm met animatie terug gefadet.
        ///</summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                // With the drawer open, Back only closes it. Returning without calling the base
                // class keeps this press from leaving the screen.
                if (Drawer.IsDrawerOpen(GravityCompat.Start))
                {
                    Drawer.CloseDrawer(GravityCompat.Start);
                    return false;
                }
                else
                {
                    // Otherwise the overlay fade is queued with Finish at its end, and the key
                    // still goes to the base class's normal Back handling.
                    WhiteScreen.Animate().SetDuration(50).Alpha(1).WithLayer().WithEndAction(new Java.Lang.Runnable(() =>
                    {
                        Finish();
                        OverridePendingTransition(0, 0);
                    }));
                }
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Open de drawer van het scherm met een korte vertraging. Dit voorkomt crashes op sommige tablets.
        /// </summary>
        private async Task OpenDrawer()
        {
            await Task.Delay(150);
            Drawer.OpenDrawer(GravityCompat.Start);
        }

        #region Scan barcode
        /// <summary>
        /// Wanneer er een knop wordt ingedrukt welke het scannen opentr, wordt deze hier gestart.
        /// </summary>
        private async void OpenScannerAsync()
        {
            // The label text of the current tab is passed to the scanner as its prompt. A null
            // result means nothing was scanned, and then no feedback is played.
            Result result = await Functies.ScannenAsync(Application, ScanLabel.Text);
            if (result != null)
            {
                // isFromScan is true here, so a code that does not match opens a dialog instead of
                // a toast.
                if (CheckBarcode(result.Text, true))
                {
                    PlayFeedback(true);
                }
                else
                {
                    PlayFeedback(false);
                }
            }
        }
        #endregion

        #region Feedback
        /// <summary>
        /// Vraagt de beschikbare feedback-opties af vanuit de preferences en stuurt dit door naar de statischie functie in Functies.cs
        /// </summary>
        private void PlayFeedback(bool isMatch)
        {
            // Preferences and the vibrator are looked up on every call, so changed feedback
            // settings take effect from the next scan.
            ISharedPreferences prefs = Application.Context.GetSharedPreferences(GetString(Resource.String.preference_file_key), FileCreationMode.Private);
            Vibrator vibrator = this.GetSystemService(Android.Content.Context.VibratorService) as Vibrator;
            Functies.PlayFeedback(isMatch, this, prefs, vibrator);
        }
        #endregion

        #region Controleer

        /// <summary>
        /// Controleert de ingegeven barcode en verwerkt deze op basis van de huidige scansoort. Als er iets fout gaat, wordt een error weergegeven.
        /// </summary>
        private bool CheckBarcode(string ScannedBarcode, bool isFromScan)
        {
            // With no tab selected, either kind is still 0 and every code is rejected quietly.
            // Callers still play negative feedback on the false result.
            if (CurrentBarcodeSoorten != 0 && CurrentScanSoorten != 0)
            {
                // The match is checked against all barcode kinds allowed by the current tab. Only
                // the scan kind then decides what happens with the code.
                if (Functies.BarcodeIsMatch(ScannedBarcode, CurrentBarcodeSoorten))
                {
                    switch (CurrentScanSoorten)
                    {
                        // For location-based kinds nothing is stored here. The code and the kind's
                        // enum name are handed to ScanLocatieActivity, and this method returns
                        // true straight away.
                        case Functies.ScanSoorten.OnderdelenPlaatsen:
                        case Functies.ScanSoorten.BulkPlaatsen:
                        case Functies.ScanSoorten.ArtikelenPlaatsen:
                        case Functies.ScanSoorten.LocatiesVerhuizen:
                        case Functies.ScanSoorten.ArtikelenVerhuizen:
                        case Functies.ScanSoorten.VoertuigenPlaatsen:
                        case Functies.ScanSoorten.ArtikelenInventariseren:
                        case Functies.ScanSoorten.OnderdelenInventariseren:
                            Intent intent = new Intent(this, typeof(ScanLocatieActivity));
                            intent.PutExtra("CodeUsed", ScannedBarcode);
                            intent.PutExtra("ScanType", CurrentScanSoorten.ToString());
                            StartActivity(intent); //De code wordt meegegeven omdat deze later nodig is om gekoppelt te worden met een code.
                            break;
                        case Functies.ScanSoorten.VoertuigenInventariseren:
                            if (CurrentBarcodeSoorten == Functies.BarcodeSoorten.Locaties)
                            {
                                Intent intent2 = new Intent(this, typeof(ScanLocatieActivity));
                                intent2.PutExtra("CodeUsed", ScannedBarcode);
                                intent2.PutExtra("ScanType", CurrentScanSoorten.ToString());
                                StartActivity(intent2); //De code wordt meegegeven omdat deze later nodig is om gekoppelt te worden met een code.
                            }
                            else
                            {
                                // Tab 12 stores the vehicle code in Code1 with "LEEG9999" in
                                // Code2. LoadScans uses that marker to keep these rows apart from
                                // tab 13's location scans.
                                AddOnderdeelToList(Functies.ScannerInsertScanRegel(CurrentScanSoorten, ScannedBarcode, "LEEG9999", "GEENLOC", 1));
                            }
                            break;
                        case Functies.ScanSoorten.Classificatie:
                            #region Vraag verkooptarief
                            // The row is stored only when the price dialog is confirmed.
                            // CheckBarcode itself returns true as soon as the dialog is shown, so
                            // feedback plays before any price is given.
                            EditText tariefInput = new EditText(this);
                            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                            builder.SetView(tariefInput);
                            builder.SetPositiveButton(GetString(Resource.String.button_confirm), (System.EventHandler<DialogClickEventArgs>)null);
                            builder.SetNegativeButton(GetString(Resource.String.cancel_nosync_server_files), (System.EventHandler<DialogClickEventArgs>)null);
                            builder.SetTitle(GetString(Resource.String.title_orafd_prijs));
                            Android.App.AlertDialog dialog = builder.Create();
                            dialog.Show();

                            Button confirmButton = dialog.GetButton((int)DialogButtonType.Positive);
                            Button cancelButton = dialog.GetButton((int)DialogButtonType.Negative);
                            confirmButton.Click += (object sender, EventArgs args) =>
                            {
                                ResultString = tariefInput.Text;
                                // Only input of 1 to 3 characters is accepted. Anything else shows
                                // a toast, and the dialog stays open because this handler took
                                // over the click.
                                if(ResultString.Length < 4 && ResultString.Length > 0)
                                {
                                    AddOnderdeelToList(Functies.ScannerInsertScanRegel(CurrentScanSoorten, ScannedBarcode, ResultString, "GEENLOC", 1));
                                    dialog.Dismiss();
                                    GetCount();
                                }
                                else
                                {
                                    Toast.MakeText(this, this.GetString(Resource.String.error_item_not_recognised), ToastLength.Short).Show();
                                }
                            };
                            cancelButton.Click += (object sender, EventArgs args) => { dialog.Dismiss(); };
                            #endregion
                            break;
                        case Functies.ScanSoorten.OrafVerwerken:
                            //ORAFD item toevoegen
                            AddOnderdeelToList(Functies.ScannerInsertScanRegel(CurrentScanSoorten, ScannedBarcode, "LEEG9999", "GEENLOC", 1));
                            break;
                        case Functies.ScanSoorten.BulkVerkoop:
                            // These three kinds put the scanned code in Code2 and "GEENLOC" in
                            // Code1 and Code3, matching the Code2 merge in AddOnderdeelToList.
                            AddOnderdeelToList(Functies.ScannerInsertScanRegel(CurrentScanSoorten, "GEENLOC", ScannedBarcode, "GEENLOC", 1));
                            break;
                        case Functies.ScanSoorten.OnderdelenVerwijderen:
                            AddOnderdeelToList(Functies.ScannerInsertScanRegel(CurrentScanSoorten, "GEENLOC", ScannedBarcode, "GEENLOC", 1));
                            break;
                        case Functies.ScanSoorten.ArtikelenVerkopen:
                            AddOnderdeelToList(Functies.ScannerInsertScanRegel(CurrentScanSoorten, "GEENLOC", ScannedBarcode, "GEENLOC", 1));
                            break;
                    }
                    // For Classificatie this counts before the price is confirmed. The confirm
                    // handler counts again after storing the row.
                    GetCount(); //Verversen aantal onderdelen op het scherm
                    return true;
                }
                else
                {
                    if (isFromScan)
                    {
                        Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                        // The title places the rejected code between two resource strings.
                        builder.SetTitle(GetString(Resource.String.detection_pre) + ScannedBarcode + GetString(Resource.String.detection_post));
                        Android.App.AlertDialog dialog = builder.Create();
                        builder.SetPositiveButton(GetString(Resource.String.confirm_ok), delegate
                        {
                            dialog.Dismiss();
                        });
                        // Only phones get a rescan button, which opens the camera again straight
                        // from the error dialog.
                        if (!IsScanner)
                        {
                            builder.SetNeutralButton(GetString(Resource.String.confirm_scan), delegate
                            {
                                dialog.Dismiss();
                                OpenScannerAsync();
                            });
                        }
                        dialog = builder.Create();
                        dialog.Show();
                    }
                    else
                    {
                        // Typed and key-captured codes that do not match get only a short toast.
                        Toast.MakeText(this, GetString(Resource.String.error_item_not_recognised), ToastLength.Short).Show();
                    }
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Deze functie regelt het handmatige input kanaal. Het onderliggend doel is het om te zorgen dat wanneer er iemand handmatig invoerd
        /// het controle kanaal verwerkt wat het scan kanaal normaal doet. Handmatig wijkt namelijk af op het een is handmatig het andere een object met default waarden.
        /// </summary>
        private void InputMenu()
        {
            EditText input = new EditText(this);
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
            builder.SetView(input);
            builder.SetPositiveButton(GetString(Resource.String.button_confirm), (System.EventHandler<DialogClickEventArgs>)null);
            builder.SetNegativeButton(GetString(Resource.String.cancel_nosync_server_files), (System.EventHandler<DialogClickEventArgs>)null);
            builder.SetTitle(CurrentInputTitle);
            Android.App.AlertDialog dialog = builder.Create();
            dialog.Show();
            // The screen's own window is set not to resize for the keyboard while the dialog is
            // open. This setting stays on after the dialog closes.
            this.Window.SetSoftInputMode(SoftInput.AdjustNothing);
            Button confirmButton = dialog.GetButton((int)DialogButtonType.Positive);
            Button cancelButton = dialog.GetButton((int)DialogButtonType.Negative);
            #region ButtonCommandos
            confirmButton.Click += (object sender, EventArgs args) =>
            {
                // Manual input is upper-cased with invariant rules before any check.
                ResultString = input.Text.ToUpperInvariant();
                // && binds tighter than ||, so the barcode-kind test applies only to
                // VoertuigenInventariseren. That means tab 12 is expanded and tab 13 is not. Tabs
                // 2, 4, 5, 8 and 11 are always expanded. Location input is checked exactly as
                // typed.
                if (CurrentScanSoorten == Functies.ScanSoorten.Classificatie 
                    || CurrentScanSoorten == Functies.ScanSoorten.OrafVerwerken 
                    || CurrentScanSoorten == Functies.ScanSoorten.BulkVerkoop
                    || CurrentScanSoorten == Functies.ScanSoorten.ArtikelenVerkopen
                    || CurrentScanSoorten == Functies.ScanSoorten.OnderdelenVerwijderen
                    || CurrentScanSoorten == Functies.ScanSoorten.VoertuigenInventariseren && CurrentBarcodeSoorten == (Functies.BarcodeSoorten.Voertuig | Functies.BarcodeSoorten.VoertuigAM2 | Functies.BarcodeSoorten.ARNTag))
                {
                    // The typed text goes through Functies.ShortToLongVariant together with the
                    // stored PairIdSplit value before it is checked.
                    ResultString = Functies.ShortToLongVariant(input.Text.ToUpperInvariant(), IdSplit);
                }
                // The dialog closes only on a match. On a mismatch CheckBarcode shows a toast and
                // the dialog stays open for a correction.
                if (CheckBarcode(ResultString, false))
                {
                    dialog.Dismiss();
                }
            };
            cancelButton.Click += (object sender, EventArgs args) => { dialog.Dismiss(); };
            #endregion
        }
        #endregion

        #region Add Items and count
        /// <summary>
        /// Item toevoegen aan de lijst op het scherm. 
        /// </summary>
        /// <param name="regel">De regel welke toegevoegd moet worden.</param>
        private void AddOnderdeelToList(ScanRegel regel)
        {
            // The rows are copied, merged in the copy, and then written back into the same Regels
            // object, so the adapter keeps its list. The merged items are the same objects, so an
            // Amount increase changes the row that is shown.
            List<ScanRegel> regellijst = Regels.ToList();
            // Vehicle counting, vehicle write-off and classification merge rows on Code1, which
            // holds the scanned code. Every other type merges on Code2, where the scanned part or
            // article code goes (Code1 is "GEENLOC" for those). A repeat scan raises Amount by 1
            // instead of adding a new row.
            if (CurrentScanSoorten == Functies.ScanSoorten.VoertuigenInventariseren || CurrentScanSoorten == Functies.ScanSoorten.OrafVerwerken
                || CurrentScanSoorten == Functies.ScanSoorten.Classificatie)
            {
                if (regellijst.Any(w => w.Code1 == regel.Code1))
                {
                    regellijst.FirstOrDefault(w => w.Code1 == regel.Code1).Amount += 1;
                }
                else
                {
                    regellijst.Add(regel);
                }
            }
            else
            {
                if (regellijst.Any(w => w.Code2 == regel.Code2))
                {
                    regellijst.FirstOrDefault(w => w.Code2 == regel.Code2).Amount += 1;
                }
                else
                {
                    regellijst.Add(regel);
                }
            }
            // For example, scanning one code twice gives a single row with Amount 2 and not two
            // rows. Only the in-memory row changes here; tab 8 writes it back through UpdateAll.
            Regels.Clear();
            Regels.AddRange(regellijst);

            ListAdapter.NotifyDataSetChanged();
            GetCount();
        }

        /// <summary>
        /// Haalt het aantal onderdelen op die gescand zijn in de database en welke gesynct zijn met de cache
        /// </summary>
		private void GetCount()
        {
            // The count is the number of entries Functies.GetPreviousScans returns for this kind,
            // plus the number of stored rows of this kind. For example, 3 and 2 show the counter
            // text followed by 5. Rows are counted, not their Amount, and kinds that share a Soort
            // share a count.
            int counted = Functies.GetPreviousScans(CurrentScanSoorten).Length;
            counted += Functies.Database.Table<ScanRegel>().Where(w => w.Soort == (int)CurrentScanSoorten).Count();
            Counter.Text = $"{CurrentCounterText} {counted}";
        }
        #endregion
    }
}
