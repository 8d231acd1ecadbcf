/*
 * Runs a screen where the user supplies a code, has it checked, and then either takes photos
 * against it or sends the photos waiting on the device. A code can come from a camera scan
 * (OpenScannerAsync), a manual dialog (InputMenu), the ScanInput field in old scanner mode, or
 * external-scanner keystrokes collected in OnKeyUp. Each of these paths checks the code with
 * Functies.BarcodeIsMatch against the same set of code kinds and opens ImageActivity with it.
 * SendImagesAsync either shares the files (pairing Id "Skipped") or uploads them one at a time
 * over Wi-Fi, deleting each file that is accepted. Id, IdSplit and Server are loaded in OnResume,
 * and IsLoading blocks navigation while an upload runs.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Graphics;
using Google.Android.Material.BottomNavigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZXing;

namespace WellaTor
{
    /// <summary>
    /// Activity for the photo page. The layout activity_foto supplies every view looked up in
    /// OnCreate, and those lookups are used without null checks.
    /// </summary>
    [Activity(Theme = "@style/CustomStyle")]
    public class FotoActivity : Activity
    {
        private BottomNavigationView BottomNavBar;
        private RelativeLayout WhiteScreen;
        private TextView FotoCounter;
        private TextView LoadingWrap;
        private TextView LoadingIcon;
        private TextView LoadingText;
        private LinearLayout ScanLayout;
        private LinearLayout ManualScannerLayout;
        private LinearLayout ManualLayout;
        private TextView Instruction;
        private ImageButton ManualButton;
        private ImageButton ManualButtonScanner;
        private ImageButton ScanButton;
        private Button SyncButton;
        private Switch OnlineSwitch;
        private EditText ScanInput;
        /// <summary>
        /// Read from the isScannerBool preference. Together with IsOld it picks the live input
        /// path: old mode reads codes from the ScanInput field, while scanner mode without old mode
        /// collects key presses in OnKeyUp.
        /// </summary>
        private bool IsScanner;
        private bool IsOld;
        /// <summary>
        /// Set while an upload runs, and the bottom navigation handler ignores selections while it
        /// is true. It is set to false only in OnCreate, so a recreated activity starts unlocked.
        /// </summary>
        private bool IsLoading;
        /// <summary>
        /// Number of files whose upload returned an error in the current sync. It is reset at the
        /// start of each upload and then compared with the remaining file count to decide when
        /// waiting is over.
        /// </summary>
        private int FailedTasks;
        /// <summary>
        /// Running count of files handed to SendImageTask, used to compute the percentage shown in
        /// LoadingText.
        /// </summary>
        private int ProcessedFotoCount;
        private ISharedPreferences Preferences;
        /// <summary>
        /// Pairing id from preferences. "Skipped" selects the share path, an empty value leads to
        /// the never-paired message, and any other value enables upload.
        /// </summary>
        private string Id;
        private string IdSplit;
        private string Server;
        /// <summary>
        /// Characters typed by an external scanner since the last Period key. It is cleared on
        /// pause and by each input button, so a partial code never carries over.
        /// </summary>
        private string ExternalScannerCode = "";


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_foto);

            Window?.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            Window?.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            // Resets the list of photos taken during this visit. OnResume resets it again each
            // time the screen returns.
            Functies.NewFotos = new List<string>();

            WhiteScreen = FindViewById<RelativeLayout>(Resource.Id.splash_window);

            //#region Globale Buttons

            ManualButton = FindViewById<ImageButton>(Resource.Id.buttonManInput);
            ManualButtonScanner = FindViewById<ImageButton>(Resource.Id.buttonManInputScanner);
            ScanButton = FindViewById<ImageButton>(Resource.Id.buttonScan);

            ManualButtonScanner.Focusable = false;
            ManualButton.Focusable = false;
            ScanButton.Focusable = false;

            //#endregion

            //#region Unieke Buttons

            // Synchroniseer buttons
            SyncButton = FindViewById<Button>(Resource.Id.syncFotosKnop);
            SyncButton.Text = Functies.SyncOrSaveImages;

            // Scanner invoerveld
            ScanInput = FindViewById<EditText>(Resource.Id.ScanInput);

            // Layouts voor scanner en handmatige invoer
            ScanLayout = FindViewById<LinearLayout>(Resource.Id.ScanFoto);
            ManualScannerLayout = FindViewById<LinearLayout>(Resource.Id.ManualScannerLayout);
            ManualLayout = FindViewById<LinearLayout>(Resource.Id.ManualLayout);

            // Textfelds
            Instruction = FindViewById<TextView>(Resource.Id.handmatigbutton);
            FotoCounter = FindViewById<TextView>(Resource.Id.FotoCounter);
            LoadingWrap = FindViewById<TextView>(Resource.Id.LoadingWrap);
            LoadingIcon = FindViewById<TextView>(Resource.Id.LoadingIcon);
            LoadingText = FindViewById<TextView>(Resource.Id.LoadingText);

            //#endregion

            // Haal settings op
            Preferences = Android.App.Application.Context.GetSharedPreferences(GetString(Resource.String.PREFERENCES_FILE_KEY), FileCreationMode.Private);
            // One editor is created here and kept by the second switch handler, which commits each
            // change through it.
            ISharedPreferencesEditor preferencesEditor = Preferences.Edit();

            TextView OnlineSwitchWarning = FindViewById<TextView>(Resource.Id.OnlineSwitchWarning);

            OnlineSwitch = FindViewById<Switch>(Resource.Id.OnlineSwitch);
            // Defaults to online when the key has never been written.
            OnlineSwitch.Checked = Preferences.GetBoolean("onlineBool", true);
            // The thumb is teal when online and red when offline. The handler below applies the
            // same rule on every change.
            OnlineSwitch.ThumbDrawable.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(OnlineSwitch.Checked ? Color.Rgb(70, 189, 191) : Color.Rgb(194, 47, 47), BlendModeCompat.SrcAtop));
            OnlineSwitch.CheckedChange += delegate (object c, CompoundButton.CheckedChangeEventArgs e)
            {
                OnlineSwitch.ThumbDrawable.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(OnlineSwitch.Checked ? Color.Rgb(70, 189, 191) : Color.Rgb(194, 47, 47), BlendModeCompat.SrcAtop));
                // The warning is visible only while offline, and the same rule is applied once
                // more below for the initial state.
                OnlineSwitchWarning.Visibility = OnlineSwitch.Checked ? ViewStates.Invisible : ViewStates.Visible;
            };

            OnlineSwitchWarning.Visibility = OnlineSwitch.Checked ? ViewStates.Invisible : ViewStates.Visible;

            // Check of het in scanner mood is, of oude mood
            IsScanner = Preferences.GetBoolean("isScannerBool", false);

            // Check old mode
            IsOld = Preferences.GetBoolean("useOldBool", false);

            BottomNavBar = FindViewById<BottomNavigationView>(Resource.Id.BottomNavView);

            //#region Navigatie

            BottomNavBar.Focusable = false;
            BottomNavBar.FindViewById(Resource.Id.page_1).Focusable = false;
            BottomNavBar.FindViewById(Resource.Id.bottom_home).Focusable = false;
            BottomNavBar.FindViewById(Resource.Id.page_3).Focusable = false;
            IsLoading = false;

            // Used in old scanner mode: a scanner typing into ScanInput fills it, and this handler
            // checks and then clears it. Clearing the text raises TextChanged again, and the empty
            // check stops that second pass. In other modes the text is cleared without being
            // checked.
            ScanInput.TextChanged += delegate (object c, Android.Text.TextChangedEventArgs e)
            {
                if (!string.IsNullOrEmpty(ScanInput.Text))
                {
                    if (IsScanner && IsOld)
                    {
                        if(Functies.BarcodeIsMatch(ScanInput.Text, Functies.BarcodeSoorten.Onderdeel | Functies.BarcodeSoorten.OnderdeelAM2 | Functies.BarcodeSoorten.OnderdeelPinacle | Functies.BarcodeSoorten.OnderdeelPromasy | Functies.BarcodeSoorten.Voertuig | Functies.BarcodeSoorten.VoertuigAM2 | Functies.BarcodeSoorten.ARNTag | Functies.BarcodeSoorten.Artikel))
                        {
                            var scan = new Intent(this, typeof(ImageActivity));
                            scan.PutExtra("CodeUsed", ScanInput.Text);
                            // TakePicture "1" is passed on the field, key and manual paths, but
                            // the camera-scan path in OpenScannerAsync does not pass it.
                            scan.PutExtra("TakePicture", "1");
                            StartActivity(scan);
                        }
                        else
                        {
                            Toast.MakeText(this, GetString(Resource.String.artikelnummer_niet_correct), ToastLength.Short).Show();
                        }
                    }
                    ScanInput.Text = string.Empty;
                }
            };
            ManualButton.Click += delegate (object c, EventArgs e)
            {
                // Clearing the buffer drops any key presses collected before the tap, so they
                // cannot prefix the next external-scanner code.
                ExternalScannerCode = "";
                InputMenu();
            };
            ManualButtonScanner.Click += delegate (object c, EventArgs e)
            {
                ExternalScannerCode = "";
                InputMenu();
            };
            ScanButton.Click += delegate (object c, EventArgs e)
            {
                ExternalScannerCode = "";
                OpenScannerAsync();
            };
            SyncButton.Click += delegate (object c, EventArgs e)
            {
                SendImagesAsync();
            };
            // A second handler on the same event, so both run on every change. Commit writes the
            // value before returning.
            OnlineSwitch.CheckedChange += delegate (object c, CompoundButton.CheckedChangeEventArgs e)
            {
                // Sla waarde van switch op in Settings:
                preferencesEditor.PutBoolean("onlineBool", OnlineSwitch.Checked);
                preferencesEditor.Commit();
            };

            // Scanner mode hides the camera-scan and normal manual layouts and shows the scanner
            // layout instead. The ScanInput field is also shown only in old mode. Without scanner
            // mode, the layout file's defaults stay.
            if (IsScanner)
            {
                ScanLayout.Visibility = ViewStates.Gone;
                ManualLayout.Visibility = ViewStates.Gone;
                ManualScannerLayout.Visibility = ViewStates.Visible;

                Instruction.Text = GetString(Resource.String.MANUAL_INPUT_TITLE);

                if (IsOld)
                {
                    ScanInput.Visibility = ViewStates.Visible;
                }
            }

            // Order 0 opens ScannerActivity and Order 1 finishes back to the previous activity.
            // Order 2, and any selection made during an upload, do nothing. The white overlay
            // first fades to opaque over 50 ms, and OverridePendingTransition(0, 0) keeps any
            // system transition from showing over it.
            BottomNavBar.NavigationItemSelected += (s, arg) =>
            {
                if (!IsLoading && arg.Item.Order != 2)
                {
                    WhiteScreen.Animate()
                    .SetDuration(50)
                    .Alpha(1)
                    .WithLayer()
                    .WithEndAction(new Java.Lang.Runnable(() =>
                    {
                        if (arg.Item.Order == 0)
                        {
                            Finish();
                            StartActivity(typeof(ScannerActivity));
                            OverridePendingTransition(0, 0);
                        }
                        else if (arg.Item.Order == 1)
                        {
                            Finish();
                            OverridePendingTransition(0, 0);
                        }
                    }))
                    .Start();

                    //#endregion
                }
            };
        }
        protected override void OnPause()
        {
            // Drops a half-read scanner code so it cannot merge with keys pressed after the screen
            // returns.
            ExternalScannerCode = "";
            base.OnPause();
        }

        public override bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Only scanner mode without old mode reads keys here. Each key-up that carries a
            // Unicode character is appended to the buffer, and a Period key ends the code without
            // being appended. The buffer is cleared after each check, whether the code matched or
            // not.
            if (IsScanner)
            {
                if (!IsOld)
                {
                    if (keyCode == Keycode.Period)
                    {
                        if (Functies.BarcodeIsMatch(ExternalScannerCode.ToUpper(), Functies.BarcodeSoorten.Onderdeel | Functies.BarcodeSoorten.OnderdeelAM2 | Functies.BarcodeSoorten.OnderdeelPinacle | Functies.BarcodeSoorten.OnderdeelPromasy | Functies.BarcodeSoorten.Voertuig | Functies.BarcodeSoorten.VoertuigAM2 | Functies.BarcodeSoorten.ARNTag | Functies.BarcodeSoorten.Artikel))
                        {
                            PlayFeedback(true);
                            var scan = new Intent(this, typeof(ImageActivity));
                            scan.PutExtra("CodeUsed", ExternalScannerCode.ToUpper());
                            scan.PutExtra("TakePicture", "1");
                            StartActivity(scan);
                        }
                        else
                        {
                            PlayFeedback(false);
                            Toast.MakeText(this, GetString(Resource.String.artikelnummer_niet_correct), ToastLength.Short).Show();
                        }
                        ExternalScannerCode = "";
                    }
                    else if (e.UnicodeChar != 0)
                        ExternalScannerCode += ((char)e.GetUnicodeChar(MetaKeyStates.None)).ToString();
                }
            }
            // The key is passed on to the base class in every case, including when it was used for
            // the code.
            return base.OnKeyUp(keyCode, e);
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back sets up the same white-overlay animation with Finish as its end action. The key
            // is then passed to the base handler in every case.
            if (e.KeyCode == Keycode.Back)
            {
                WhiteScreen.Animate()
                   .SetDuration(50)
                   .Alpha(1)
                   .WithLayer()
                   .WithEndAction(new Java.Lang.Runnable(() =>
                   {
                       Finish();
                       OverridePendingTransition(0, 0);
                   }));
            }
            return base.OnKeyDown(keyCode, e);
        }

        private void PlayFeedback(bool isMatch)
        {
            // Looks up the vibrator service on each call and hands it, with the preferences, to
            // Functies.PlayFeedback. isMatch is true for accepted codes and false for rejected
            // ones.
            var vibrator = (Vibrator)GetSystemService(Context.VibratorService);
            Functies.PlayFeedback(isMatch, this, Preferences, vibrator);
        }

        private async void OpenScannerAsync()
        {
            // A null result is treated as no scan, and nothing further happens.
            Result scanResult = await Functies.ScannenAsync(Application, Resources.GetString(Resource.String.SCAN_TO_SEARCH));

            if (scanResult != null)
            {
                string scanString = scanResult.ToString();

                if (Functies.BarcodeIsMatch(scanString, Functies.BarcodeSoorten.Onderdeel | Functies.BarcodeSoorten.OnderdeelAM2 | Functies.BarcodeSoorten.OnderdeelPinacle | Functies.BarcodeSoorten.OnderdeelPromasy | Functies.BarcodeSoorten.Voertuig | Functies.BarcodeSoorten.VoertuigAM2 | Functies.BarcodeSoorten.ARNTag | Functies.BarcodeSoorten.Artikel))
                {
                    PlayFeedback(true);
                    Toast.MakeText(this, GetString(Resource.String.DIRECT_TO_CAMERA), ToastLength.Short).Show();
                    var scan = new Intent(this, typeof(ImageActivity));
                    scan.PutExtra("CodeUsed", scanResult.Text);
                    StartActivity(scan);
                }
                else
                {
                    PlayFeedback(false);
                    // The dialog is created once before the buttons are set and again after. The
                    // OK lambda captures the variable rather than the first instance, so it
                    // dismisses the dialog that is actually shown.
                    Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                    builder.SetTitle(GetString(Resource.String.scancode) + scanString + GetString(Resource.String.is_niet_bekend_op_wis_melding));
                    var dialog = builder.Create();
                    builder.SetPositiveButton(GetString(Resource.String.Ok), (senderAlert, args) => dialog.Dismiss());
                    // The retry button, which reopens the camera scanner through a fresh call to
                    // this method, is offered only outside scanner mode.
                    if (!IsScanner)
                    {
                        builder.SetNeutralButton(GetString(Resource.String.scannen_invoeren_nogmaals), (senderAlert, args) => { dialog.Dismiss(); OpenScannerAsync(); });
                    }
                    dialog = builder.Create();
                    dialog.Show();
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Marks the photo item as the selected navigation item each time the screen returns.
            BottomNavBar.SelectedItemId = Resource.Id.page_3;
            Functies.NewFotos = new List<string>();

            // The counter shows how many entries Functies.FotoFiles lists right now; for example,
            // three pending photos give the label text followed by " 3".
            FotoCounter.Text = GetString(Resource.String.fotos_klaar_om_te_verzenden) + " " + Functies.FotoFiles.Count().ToString();

            Functies.CurrentScherm = Functies.CurScherm.FotoScherm;

            // Pairing values are reread on every resume, so values saved by another screen apply
            // here. InputMenu and SendImagesAsync both depend on these fields.
            Preferences = Android.App.Application.Context.GetSharedPreferences(GetString(Resource.String.PREFERENCES_FILE_KEY), FileCreationMode.Private);
            Id = Preferences.GetString("PairId", "");
            IdSplit = Preferences.GetString("PairIdSplit", "");
            Server = Preferences.GetString("PairServer", "");
        }

        protected override void OnStart()
        {
            // The screen starts fully white and fades the overlay out over 150 ms. The navigation
            // handlers fade it back in before leaving, so screens switch behind a white cover.
            WhiteScreen.Alpha = 1;
            WhiteScreen.Animate()
                 .SetDuration(150)
                 .Alpha(0)
                 .WithLayer()
                 .Start();
            base.OnStart();
        }

        private void InputMenu()
        {
            // The buttons get null listeners here and their real Click handlers after Show,
            // because GetButton returns them only once the dialog is shown. With these handlers
            // the dialog closes only through explicit Dismiss calls, so a rejected code leaves it
            // open for correction.
            var input = new EditText(this);
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle(GetString(Resource.String.Handmatig_artikelnummer_invoeren));
            alert.SetView(input);
            alert.SetPositiveButton(GetString(Resource.String.opslaan), (EventHandler<DialogClickEventArgs>)null);
            alert.SetNegativeButton(GetString(Resource.String.annuleren), (EventHandler<DialogClickEventArgs>)null);
            var dialog = alert.Create();
            dialog.Show();

            var okButton = dialog.GetButton((int)DialogButtonType.Positive);
            var noButton = dialog.GetButton((int)DialogButtonType.Negative);

            okButton.Click += delegate (object sender, EventArgs args)
            {
                // The typed text is upper-cased and expanded with IdSplit by
                // Functies.ShortToLongVariant before the check, so a short form can be entered.
                // IdSplit stays empty until OnResume has loaded it.
                string longScancode = Functies.ShortToLongVariant(input.Text.ToUpperInvariant(), IdSplit);

                if (Functies.BarcodeIsMatch(longScancode, Functies.BarcodeSoorten.Onderdeel | Functies.BarcodeSoorten.OnderdeelAM2 | Functies.BarcodeSoorten.OnderdeelPinacle | Functies.BarcodeSoorten.OnderdeelPromasy | Functies.BarcodeSoorten.Voertuig | Functies.BarcodeSoorten.VoertuigAM2 | Functies.BarcodeSoorten.ARNTag | Functies.BarcodeSoorten.Artikel))
                {
                    var scan = new Intent(this, typeof(ImageActivity));
                    scan.PutExtra("CodeUsed", longScancode);
                    scan.PutExtra("TakePicture", "1");
                    dialog.Dismiss();
                    StartActivity(scan);
                }
                else
                {
                    Toast.MakeText(this, GetString(Resource.String.artikelnummer_niet_correct), ToastLength.Short).Show();
                }
            };
            noButton.Click += delegate (object sender, EventArgs args)
            {
                dialog.Dismiss();
            };
        }

        private async void SendImagesAsync()
        {
            string[] imageFiles = Functies.FotoFiles;

            // No files gives a toast. Id "Skipped" offers sharing on Android 10 (Q) and later, and
            // the never-paired toast below that. Any other non-empty Id uploads, and an empty Id
            // gives the never-paired toast.
            if (imageFiles.Length != 0)
            {
                if (Id == "Skipped")
                {
                    //#region Opslaan

                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                    {
                        AlertDialog.Builder save = new AlertDialog.Builder(this);
                        save.SetTitle(GetString(Resource.String.FM_Save_dialog_title));
                        save.SetMessage("");
                        // Listeners are attached after Show for the same reason as in InputMenu,
                        // which keeps the dialog open between the two presses of the remove
                        // button.
                        save.SetPositiveButton(GetString(Resource.String.FM_Save_dialog_ok_button), (EventHandler<DialogClickEventArgs>)null);
                        save.SetNegativeButton(GetString(Resource.String.FM_Save_dialog_remove_button), (EventHandler<DialogClickEventArgs>)null);
                        save.SetNeutralButton(GetString(Resource.String.annuleren), (EventHandler<DialogClickEventArgs>)null);
                        var dialog = save.Create();
                        dialog.Show();

                        var okButton = dialog.GetButton((int)DialogButtonType.Positive);
                        var noButton = dialog.GetButton((int)DialogButtonType.Negative);
                        var cancelButton = dialog.GetButton((int)DialogButtonType.Neutral);

                        // Tracks whether the remove button has been pressed once. The first press
                        // only swaps in a confirmation title and message; the second deletes every
                        // file in imageFiles.
                        bool isVerwijder = false;
                        okButton.Click += async delegate (object sender, EventArgs args1)
                        {
                            dialog.Dismiss();
                            var requestMultipleFile = new Xamarin.Essentials.ShareMultipleFilesRequest
                            {
                                Title = "Fotobestanden",
                                Files = imageFiles.Select(w => { return new Xamarin.Essentials.ShareFile(w); }).ToList()
                            };

                            // The delete question is built only after RequestAsync completes.
                            // Confirming it removes every path captured in imageFiles and sets the
                            // counter to 0 without recounting.
                            await Xamarin.Essentials.Share.RequestAsync(requestMultipleFile);

                            //#region Verwijder na delen?

                            AlertDialog.Builder delete = new AlertDialog.Builder(this);
                            delete.SetTitle(GetString(Resource.String.FM_Delete_dialog_title));
                            delete.SetMessage(GetString(Resource.String.FM_Delete_dialog_message));
                            delete.SetPositiveButton(GetString(Resource.String.FM_Save_dialog_remove_button), (EventHandler<DialogClickEventArgs>)null);
                            delete.SetNegativeButton(GetString(Resource.String.annuleren), (EventHandler<DialogClickEventArgs>)null);
                            var dialog1 = delete.Create();
                            dialog1.Show();

                            var yesButton = dialog1.GetButton((int)DialogButtonType.Positive);
                            var noButton1 = dialog1.GetButton((int)DialogButtonType.Negative);

                            yesButton.Click += delegate (object yesSender, EventArgs args)
                            {
                                foreach (string file in imageFiles)
                                {
                                    System.IO.File.Delete(file);
                                }
                                FotoCounter.Text = string.Format("{0} {1}", GetString(Resource.String.fotos_klaar_om_te_verzenden), 0);
                                dialog1.Dismiss();
                            };
                            noButton1.Click += delegate (object noSender, EventArgs args)
                            {
                                dialog1.Dismiss();
                            };

                            //#endregion 
                        };

                        noButton.Click += delegate (object sender, EventArgs args1)
                        {
                            if (!isVerwijder)
                            {
                                dialog.SetTitle(GetString(Resource.String.FM_Save_dialog_title2));
                                dialog.SetMessage(GetString(Resource.String.FM_Save_dialog_message));
                            }
                            else
                            {
                                foreach (string file in imageFiles)
                                {
                                    System.IO.File.Delete(file);
                                }
                                FotoCounter.Text = string.Format("{0} {1}", GetString(Resource.String.fotos_klaar_om_te_verzenden), 0);
                                dialog.Dismiss();
                            }
                            isVerwijder = true;
                        };

                        cancelButton.Click += delegate (object sender, EventArgs args1)
                        {
                            dialog.Dismiss();
                        };
                    }
                    else
                    {
                        Toast.MakeText(this, GetString(Resource.String.EXPORTFOTO_NEVERPAIRED_MESSAGE), ToastLength.Long).Show();
                    }

                    //#endregion
                }
                else if (Id != "Skipped" && Id != "")
                {
                    //#region Zend

                    Android.Net.ConnectivityManager connectivityManager = (Android.Net.ConnectivityManager)GetSystemService(Context.ConnectivityService);

                    // Reset before the Wi-Fi check, so every sync starts counting failures from
                    // zero.
                    FailedTasks = 0;

                    Android.Net.Network activeNetwork = connectivityManager.ActiveNetwork;

                    // Upload runs only when the active network reports a Wi-Fi transport. Any
                    // other transport, or no network, gives the not-connected toast.
                    if (activeNetwork != null &&
                        connectivityManager.GetNetworkCapabilities(activeNetwork) is Android.Net.NetworkCapabilities networkCapabilities &&
                        networkCapabilities.HasTransport(Android.Net.TransportType.Wifi))
                    {
                        // Locks the screen for the upload: IsLoading stops bottom navigation and
                        // the buttons stop taking clicks. Every path from here ends in Recreate or
                        // Finish, which is what ends the lock.
                        IsLoading = true;
                        OnlineSwitch.Clickable = false;
                        ManualButton.Clickable = false;
                        ScanButton.Clickable = false;
                        SyncButton.Clickable = false;

                        LoadingIcon.Visibility = ViewStates.Visible;
                        LoadingWrap.Visibility = ViewStates.Visible;
                        LoadingText.Visibility = ViewStates.Visible;
                        Android.Views.Animations.Animation anim = Android.Views.Animations.AnimationUtils.LoadAnimation(ApplicationContext, Resource.Animation.clockwise_rotation);
                        LoadingIcon.StartAnimation(anim);

                        // A null time means the server check did not produce a time. A non-null
                        // time is passed to the pairing check and to each upload.
                        DateTime? ServerTime = await Functies.CheckServer(Server);

                        if (ServerTime != null)
                        {
                            // Checks the pairing with the id and server time; false gives the
                            // connection-error toast.
                            bool check = await Functies.CheckKoppeling(Server, Id, ServerTime);
                            if (check)
                            {
                                int fotocount = Functies.FotoFiles.Count();

                                bool cancelled = false;
                                foreach (var file in Functies.FotoFiles)
                                {
                                    // Each file is sent on a pool thread and awaited before the
                                    // next starts. Uploads therefore run one at a time, and
                                    // FailedTasks is never written by two at once.
                                    await Task.Run(async () =>
                                    {
                                        await SendImageTask(file, ServerTime);
                                    });
                                    // The percentage uses the count from before this file's
                                    // increment. With 4 files and the count starting at 0, the
                                    // label reads 0%, 25%, 50%, 75%. If the count passes the
                                    // number of files seen at the start, the loop stops and the
                                    // sync is treated as cancelled.
                                    int percentage = (int)(ProcessedFotoCount / (decimal)fotocount * 100);
                                    if (percentage > 100)
                                    {
                                        percentage = 100;
                                        cancelled = true;
                                        break;
                                    }
                                    LoadingText.Text = percentage.ToString() + "%";
                                    ProcessedFotoCount++;
                                }

                                int awaited = 0;
                                if (cancelled)
                                {
                                    // After a 6-second pause, the cancel toast is shown and the
                                    // activity is rebuilt.
                                    await Task.Delay(6000);
                                    Toast.MakeText(this, GetString(Resource.String.TL_SynchImage_Cancel), ToastLength.Long).Show();
                                    Recreate();
                                }
                                else
                                {
                                    // Polls every 100 ms until Functies.FotoFiles.Length is no
                                    // more than FailedTasks. After 100 polls, about 10 seconds, it
                                    // recreates the activity and stops waiting. For example, 5
                                    // files with 1 failure stop waiting once the listed count
                                    // falls to 1.
                                    while (Functies.FotoFiles.Length > FailedTasks)
                                    {
                                        if (awaited >= 100)
                                        {
                                            Recreate();
                                            break;
                                        }
                                        awaited++;
                                        await Task.Delay(100);
                                    }
                                    // Any failure keeps the failure text and toast, and the
                                    // activity is then recreated below. Full success finishes the
                                    // activity and returns before that Recreate.
                                    if (FailedTasks > 0)
                                    {
                                        LoadingText.Text = GetString(Resource.String.TL_SynchImage_Mislukt);
                                        Toast.MakeText(this, GetString(Resource.String.TL_SynchImage_Some_Images), ToastLength.Long).Show();
                                    }
                                    else
                                    {
                                        LoadingText.Text = GetString(Resource.String.TL_SynchImage_Gelukt);
                                        Toast.MakeText(this, GetString(Resource.String.TL_SynchImage_All_Images), ToastLength.Long).Show();
                                        Finish();
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                Toast.MakeText(this, GetString(Resource.String.TL_SynchImage_Connection_Err), ToastLength.Long).Show();
                            }
                        }
                        else
                        {
                            Toast.MakeText(this, GetString(Resource.String.TL_SynchImage_Server_Err), ToastLength.Long).Show();
                        }
                        // Reached by every upload path except full success.
                        Recreate();
                    }
                    else
                    {
                        Toast.MakeText(this, GetString(Resource.String.not_connected_to_wifi), ToastLength.Long).Show();
                    }

                    //#endregion
                }
                else
                {
                    Toast.MakeText(this, GetString(Resource.String.EXPORTFOTO_NEVERPAIRED_MESSAGE), ToastLength.Long).Show();
                }
            }
            else
            {
                Toast.MakeText(this, GetString(Resource.String.Geen_fotos), ToastLength.Long).Show();
            }
        }

        private async Task SendImageTask(string file, DateTime? datetime)
        {
            // The file name is the last '/'-separated part of the path; for example,
            // "/x/y/img1.jpg" gives "img1.jpg". It is sent with the bytes and reused to build the
            // media-scan path under Functies.FotoFolder.
            var fileSplit = file.Split('/');
            string curFileName = fileSplit.Last();
            var error = await Functies.StuurFile(System.IO.File.ReadAllBytes(file), curFileName, true, Server, Id, datetime);
            // A null error means the upload succeeded, and only then is the local file deleted.
            // Any error leaves the file in place and adds one to FailedTasks, which
            // SendImagesAsync reads after its loop.
            if (error == null)
            {
                //#region Zet om en delete

                System.IO.File.Delete(file);

                Java.IO.File curImage = new Java.IO.File(Functies.FotoFolder + "/" + curFileName);
                // The media scanner is told about the path after the file is deleted, so the
                // gallery can drop its entry.
                Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                Android.Net.Uri contentUri = Android.Net.Uri.FromFile(curImage);
                mediaScanIntent.SetData(contentUri);
                SendBroadcast(mediaScanIntent);

                //#endregion
            }
            else
            {
                FailedTasks++;
            }
        }
    }
}
