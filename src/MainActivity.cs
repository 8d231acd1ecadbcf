/*
 * Runs the app's home screen, which swaps between home, pairing, settings and info panels inside
 * one layout by toggling their visibility, and hands off to the scanner and photo activities from
 * the bottom bar. Pairing data and settings live in one private shared-preferences file whose name
 * comes from a string resource; every method reopens that file rather than holding it. A scanned
 * pairing code is parsed into that file, then the activity finishes and restarts itself so that
 * LoadPairInfo reads the new values in OnCreate. OnResume re-checks permissions on every return,
 * and it refreshes the pending-sync counter only once all permissions are granted.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Timers;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using Google.Android.Material.BottomNavigation;
using ZXing;
using Environment = System.Environment;
using Uri = Android.Net.Uri;
using Net = Android.Net;
using AlertDialog = Android.App.AlertDialog;
using AndroidX.Core.Content;
using System.Text.RegularExpressions;
using Xamarin.Essentials;

namespace WellaTor
{
    [Activity(Theme = "@style/CustomStyle", MainLauncher = true)]
    public class MainActivity : AppCompatActivity
    {
        // Layouts
        BottomNavigationView BottomNavBar;
        /// <summary>
        /// The four panels share one screen, and each Show method hides HomeLayout before showing
        /// its own panel; the Done handlers reverse this.
        /// </summary>
        RelativeLayout HomeLayout, PairLayout, SettingsLayout, InfoLayout;
        /// <summary>
        /// Full-screen overlay used for the white fade: it is faded in before another activity
        /// starts and faded out again in OnResume.
        /// </summary>
        RelativeLayout WhiteScreen;
        /// <summary>
        /// Loading overlay shown only while StartPairTest waits on the server; ShowDialogBox's
        /// dismiss handler hides it again.
        /// </summary>
        TextView LoadingWrap, LoadingIcon, LoadingText;

        // Buttons
        Button SettingsButton;
        Button CalravelButton;
        Button Auto2Button;
        Button Auto1Button;
        Button PairCancelButton;
        Button InfoPairTestButton, InfoDoneButton;

        // Scanner
        string ResultString;
        enum ButtonActionType
        {
            PairScanner,
            PairCamera,
            Skip
        }

        // Permissions dialog
        AlertDialog PermissionsDialog;

        // Foto/Scan counters
        TextView CounterToSync;

        // Set once the settings buttons are wired
        bool settingsWired;

        /// <summary>
        /// Wires every click handler exactly once, so the Show methods can be called repeatedly
        /// without stacking handlers, except for the settings buttons, which ShowSettings guards
        /// itself.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_main);

            // Lets the window draw its own system bar backgrounds, and keeps the soft keyboard
            // hidden whenever the activity gains focus.
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            // Bottom bar
            BottomNavBar = FindViewById<BottomNavigationView>(Resource.Id.bottom_navigation);
            WhiteScreen = FindViewById<RelativeLayout>(Resource.Id.WhiteScreen);
            SettingsButton = FindViewById<Button>(Resource.Id.settingsButton);
            CalravelButton = FindViewById<Button>(Resource.Id.calravelButton);
            HomeLayout = FindViewById<RelativeLayout>(Resource.Id.homeLayout);
            PairLayout = FindViewById<RelativeLayout>(Resource.Id.pairLayout);
            SettingsLayout = FindViewById<RelativeLayout>(Resource.Id.settingsLayout);
            InfoLayout = FindViewById<RelativeLayout>(Resource.Id.infoLayout);
            Auto2Button = FindViewById<Button>(Resource.Id.auto2);
            Auto1Button = FindViewById<Button>(Resource.Id.auto1);
            PairCancelButton = FindViewById<Button>(Resource.Id.cancelPair);
            InfoPairTestButton = FindViewById<Button>(Resource.Id.testPairInfoButton);
            InfoDoneButton = FindViewById<Button>(Resource.Id.DoneInfoButton);
            LoadingWrap = FindViewById<TextView>(Resource.Id.loadingWrap);
            LoadingIcon = FindViewById<TextView>(Resource.Id.loadingIcon);
            LoadingText = FindViewById<TextView>(Resource.Id.loadingText);

            BottomNavBar = FindViewById<BottomNavigationView>(Resource.Id.bottom_navigation);
            // The bar and its three items are made non-focusable so key or scanner input does not
            // move focus onto them.
            BottomNavBar.Focusable = false;
            BottomNavBar.FindViewById(Resource.Id.navigation_tolk).Focusable = false;
            BottomNavBar.FindViewById(Resource.Id.navigation_home).Focusable = false;
            BottomNavBar.FindViewById(Resource.Id.navigation_foto).Focusable = false;

            // Runs before the handlers are wired; with no stored pair name it switches straight to
            // the pairing panel.
            LoadPairInfo();

            SettingsButton.Click += (c, e) =>
            {
                ShowSettings();
            };
            CalravelButton.Click += (c, e) =>
            {
                ShowInfo();
            };
            // The info and pairing buttons are wired once here, since ShowInfo and ShowLoginScreen
            // run on every visit.
            Auto1Button.Click += (c, e) =>
            {
                // Skipping the pairing writes the marker "Skipped" into every pair key, which
                // LoadPairInfo, ShowInfo and StartPairTest all test for; the restart makes
                // LoadPairInfo pick it up.
                ISharedPreferencesEditor preferencesEditor = Application.Context.GetSharedPreferences(GetString(Resource.String.PairPrefix_PairFile), FileCreationMode.Private).Edit();
                preferencesEditor.PutString("PairId", "Skipped");
                preferencesEditor.PutString("PairIdSplit", "Skipped");
                preferencesEditor.PutString("PairName", "Skipped");
                preferencesEditor.PutString("PairServer", "Skipped");
                preferencesEditor.PutString("PairSoort", "Skipped");
                preferencesEditor.PutString("PairVestiging", "Skipped");
                preferencesEditor.Commit();
                Finish();
                StartActivity(typeof(MainActivity));
            };
            Auto2Button.Click += (c, e) =>
            {
                OpenScannerAsync();
            };
            PairCancelButton.Click += (c, e) =>
            {
                // Restarting discards the pairing panel and rebuilds the screen from the stored
                // pair data, which is unchanged here.
                Finish();
                StartActivity(typeof(MainActivity));
            };
            InfoPairTestButton.Click += (c, e) =>
            {
                StartPairTest();
            };

            InfoDoneButton.Click += (c, e) =>
            {
                InfoLayout.Visibility = ViewStates.Gone;
                HomeLayout.Visibility = ViewStates.Visible;
                SettingsButton.Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.headerCalravel).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.pairInfo).Visibility = ViewStates.Visible;
            };
            BottomNavBar.NavigationItemSelected += (s, arg) =>
            {
                // Items with order 1 are ignored, so selecting that item, including the
                // programmatic selection in OnResume, starts no fade and no activity.
                if (arg.Item.Order != 1)
                {
                    // The 50 ms fade to white runs first, and the activity starts only in the end
                    // action, so the switch happens behind a white screen;
                    // OverridePendingTransition(0, 0) removes the system animation.
                    WhiteScreen.Animate().SetDuration(50).Alpha(1).WithLayer().WithEndAction(new Java.Lang.Runnable(() =>
                    {
                        if (arg.Item.Order == 0)
                        {
                            StartActivity(typeof(ScannerActivity));
                            OverridePendingTransition(0, 0);
                        }
                        else if (arg.Item.Order == 2)
                        {
                            StartActivity(typeof(FotoActivity));
                            OverridePendingTransition(0, 0);
                        }
                    })).Start();
                }
            };

            // The dialog actually shown is the one created after the buttons are set; the builder
            // only applies title, message and buttons to dialogs created after them.
            AlertDialog.Builder permissionsDialogBuilder = new AlertDialog.Builder(this);
            PermissionsDialog = permissionsDialogBuilder.Create();
            permissionsDialogBuilder.SetTitle(GetString(Resource.String.Welkom_61));
            permissionsDialogBuilder.SetMessage(GetString(Resource.String.WelkomMelding_1));
            // Not cancelable, so the user must either open the app settings or close the app with
            // the neutral button.
            permissionsDialogBuilder.SetCancelable(false);
            permissionsDialogBuilder.SetPositiveButton(GetString(Resource.String.Button_11), delegate
            {
                AppInfo.ShowSettingsUI();
            });
            permissionsDialogBuilder.SetNeutralButton(GetString(Resource.String.Base_20), delegate
            {
                Finish();
            });
            PermissionsDialog = permissionsDialogBuilder.Create();
            // Shown immediately; OnResume, which follows OnCreate, dismisses it again when all
            // permissions are already granted.
            PermissionsDialog.Show();

            ISharedPreferences preferences = Application.Context.GetSharedPreferences(GetString(Resource.String.PairPrefix_PairFile), FileCreationMode.Private);
            var preferencesEditor = preferences.Edit();
            // Writes a default of true for useOldBool only when the key is missing, so a value the
            // user saved in settings is never overwritten.
            if (!preferences.Contains("useOldBool"))
            {
                preferencesEditor.PutBoolean("useOldBool", true);
                preferencesEditor.Commit();
            }
        }

        /// <summary>
        /// Runs after OnCreate and on every return from another activity or the system settings
        /// screen.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // While any permission is missing, the dialog stays up and the request is repeated on
            // every resume; the counter is only refreshed once all permissions are granted.
            if (!CheckPermissions())
            {
                PermissionsDialog.Show();
                RequestPermissions();
            }
            else
            {
                PermissionsDialog.Dismiss();
                // Als permissies behaald zijn laden we files en foto's opnieuw in
                CheckForFiles();
            }
            // Starts fully white and fades out over 150 ms, completing the fade that the bottom
            // bar began before leaving.
            WhiteScreen.Alpha = 1;
            WhiteScreen.Animate().SetDuration(150).Alpha(0).WithLayer().Start();
            // Resets the bar to the home item, so returning from the scanner or photo screen does
            // not leave that item highlighted.
            BottomNavBar.SelectedItemId = Resource.Id.navigation_home;
            Functies.CurrentScherm = Functies.CurScherm.HoofdScherm;
        }

        /// <summary>
        /// Three states come from the stored pair name: empty means not yet paired, "Skipped" means
        /// the user chose to skip, and anything else is a real pairing; each state also sets the
        /// shared Functies values that other screens read.
        /// </summary>
        private void LoadPairInfo()
        {
            ISharedPreferences preferences = Application.Context.GetSharedPreferences(GetString(Resource.String.PairPrefix_PairFile), FileCreationMode.Private);
            TextView PairInfoSettings = FindViewById<TextView>(Resource.Id.pairInfo);
            string AppVersion = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            string PairName = preferences.GetString("PairName", "");
            string PairVestiging = preferences.GetString("PairVestiging", "");
            if (string.IsNullOrEmpty(PairName))
            {
                // Passing true leaves the cancel button as the layout defines it, since there is
                // no earlier screen to cancel back to.
                ShowLoginScreen(true);
            }
            else if (PairName == "Skipped")
            {
                // Skipped state shows only the version line, and both sync labels use the same
                // string resource.
                PairInfoSettings.Text = string.Format("{0} {1}", GetString(Resource.String.Settings_15), AppVersion);
                Functies.TelefoonNaam = "";
                Functies.SyncOrSaveImages = GetString(Resource.String.Sync_71);
                Functies.SyncOrSaveScans = GetString(Resource.String.Sync_71);
            }
            else
            {
                // Paired state shows three label/value lines, for example version, pair name and
                // branch, each built from a resource label and a stored value.
                PairInfoSettings.Text = string.Format("{0} {1}\n{2} {3}\n{4} {5}", GetString(Resource.String.Settings_15), AppVersion, GetString(Resource.String.Settings_13), PairName, GetString(Resource.String.Settings_14), PairVestiging);
                Functies.TelefoonNaam = PairName;
                Functies.SyncOrSaveImages = GetString(Resource.String.Sync_86);
                Functies.SyncOrSaveScans = GetString(Resource.String.Sync_87);
            }
        }

        // Permissions checken
        private bool CheckPermissions()
        {
            // Controleren of de permissies door de user geaccepteerd zijn
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Flashlight) == Permission.Granted &&
                ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) == Permission.Granted &&
                ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted &&
                ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Internet) == Permission.Granted &&
                ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == Permission.Granted &&
                ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessNetworkState) == Permission.Granted &&
                ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Vibrate) == Permission.Granted &&
                ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessWifiState) == Permission.Granted &&
                ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted
                )
                return true;
            else
                return false;
        }

        /// <summary>
        /// Asks for the same nine permissions that CheckPermissions requires; the outcome is
        /// checked again the next time OnResume runs.
        /// </summary>
        private void RequestPermissions()
        {
            string[] PermissionsRequest = new[] {
                Android.Manifest.Permission.Flashlight,
                Android.Manifest.Permission.Camera,
                Android.Manifest.Permission.WriteExternalStorage,
                Android.Manifest.Permission.Internet,
                Android.Manifest.Permission.ReadExternalStorage,
                Android.Manifest.Permission.AccessNetworkState,
                Android.Manifest.Permission.Vibrate,
                Android.Manifest.Permission.AccessWifiState,
                Android.Manifest.Permission.AccessFineLocation
            };
            ActivityCompat.RequestPermissions(this, PermissionsRequest, 0);
        }

        // Scanner openen voor koppelcode
        private async void OpenScannerAsync()
        {
            // Awaits the scanner from Functies; a null result returns without any message, and an
            // empty string falls through both branches without a dialog.
            var result = await Functies.ScannenAsync(Application, Resources.GetString(Resource.String.Scanner_47));
            if (result == null)
            {
                return;
            }
            else if (result.ToString() != "")
            {
                ResultString = result.ToString();
                // The newer code format is tried first, so text matching both patterns is always
                // parsed with the new one.
                if (Functies.koppelCodeNew.IsMatch(ResultString))
                {
                    // The match is taken on the trimmed text, so surrounding whitespace does not
                    // shift the groups that Processcode reads.
                    Processcode(Regex.Match(ResultString.Trim(), Functies.koppelCodeNew.ToString()));
                }
                else if (Functies.koppelCode.IsMatch(ResultString))
                {
                    Processcode(Regex.Match(ResultString.Trim(), Functies.koppelCode.ToString()));
                }
                else
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle(GetString(Resource.String.Base_31));
                    // This first dialog only gives the button delegate a variable to capture;
                    // since the lambda captures the variable, it dismisses the dialog assigned
                    // again below.
                    AlertDialog dialog = builder.Create();
                    builder.SetPositiveButton(GetString(Resource.String.Button_14), delegate
                    {
                        dialog.Dismiss();
                    });
                    // Retry dismisses the error and reopens the scanner, so the user can loop
                    // until a code matches or the scan is abandoned.
                    builder.SetNeutralButton(GetString(Resource.String.Settings_24), delegate
                    {
                        dialog.Dismiss();
                        // Camera scannen
                        OpenScannerAsync();
                    });
                    dialog = builder.Create();
                    dialog.Show();
                }
            }
        }

        // Show login scherm
        private void ShowLoginScreen(bool firstLaunch)
        {
            // UI verwerkingen
            HomeLayout.Visibility = ViewStates.Gone;
            PairLayout.Visibility = ViewStates.Visible;
            SettingsButton.Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.headerCalravel).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.pairInfo).Visibility = ViewStates.Gone;
            if (!firstLaunch)
            {
                PairCancelButton.Visibility = ViewStates.Visible;
            }
        }

        // Show settings
        private void ShowSettings()
        {
            // UI verwerkingen
            HomeLayout.Visibility = ViewStates.Gone;
            SettingsLayout.Visibility = ViewStates.Visible;
            SettingsButton.Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.headerCalravel).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.pairInfo).Visibility = ViewStates.Gone;

            Button SettingsOpen = FindViewById<Button>(Resource.Id.settingsOpenButton);
            Button SettingsDone = FindViewById<Button>(Resource.Id.DoneSettingsButton);
            Switch soundSwitch = FindViewById<Switch>(Resource.Id.soundSwitch);
            Switch vibrateSwitch = FindViewById<Switch>(Resource.Id.vibrationSwitch);
            Switch quickCameraSwitch = FindViewById<Switch>(Resource.Id.quickCameraSwitch);
            Switch isScannerSwitch = FindViewById<Switch>(Resource.Id.isScannerSwitch);
            Switch UseOldSwitch = FindViewById<Switch>(Resource.Id.UseOldCheckSwitch);

            ISharedPreferences sharedPreferences = Application.Context.GetSharedPreferences(GetString(Resource.String.PairPrefix_PairFile), FileCreationMode.Private);
            var preferencesEditor = sharedPreferences.Edit();
            soundSwitch.Checked = sharedPreferences.GetBoolean("soundBool", false);
            vibrateSwitch.Checked = sharedPreferences.GetBoolean("vibrationBool", false);
            quickCameraSwitch.Checked = sharedPreferences.GetBoolean("quickCameraBool", false);
            isScannerSwitch.Checked = sharedPreferences.GetBoolean("isScannerBool", false);
            UseOldSwitch.Checked = sharedPreferences.GetBoolean("useOldBool", false);

            // The buttons are wired on the first visit only; the switches and the editor they use
            // are the same objects on every visit.
            if (settingsWired) return;
            settingsWired = true;
            // Both buttons save all five switches first; this one then goes on to the pairing
            // panel, so re-pairing keeps the settings just chosen.
            SettingsOpen.Click += (c, e) =>
            {
                SettingsLayout.Visibility = ViewStates.Gone;
                preferencesEditor.PutBoolean("soundBool", soundSwitch.Checked);
                preferencesEditor.PutBoolean("vibrationBool", vibrateSwitch.Checked);
                preferencesEditor.PutBoolean("quickCameraBool", quickCameraSwitch.Checked);
                preferencesEditor.PutBoolean("isScannerBool", isScannerSwitch.Checked);
                preferencesEditor.PutBoolean("useOldBool", UseOldSwitch.Checked);
                preferencesEditor.Commit();
                ShowLoginScreen(false);
            };

            // Saves and returns to the home panel, restoring exactly the views that ShowSettings
            // hid.
            SettingsDone.Click += (c, e) =>
            {
                preferencesEditor.PutBoolean("soundBool", soundSwitch.Checked);
                preferencesEditor.PutBoolean("vibrationBool", vibrateSwitch.Checked);
                preferencesEditor.PutBoolean("quickCameraBool", quickCameraSwitch.Checked);
                preferencesEditor.PutBoolean("isScannerBool", isScannerSwitch.Checked);
                preferencesEditor.PutBoolean("useOldBool", UseOldSwitch.Checked);
                preferencesEditor.Commit();
                // UI verwerkingen
                SettingsLayout.Visibility = ViewStates.Gone;
                HomeLayout.Visibility = ViewStates.Visible;
                SettingsButton.Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.headerCalravel).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.pairInfo).Visibility = ViewStates.Visible;
            };
        }

        // Show info
        private void ShowInfo()
        {
            // UI verwerkingen
            HomeLayout.Visibility = ViewStates.Gone;
            InfoLayout.Visibility = ViewStates.Visible;
            SettingsButton.Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.headerCalravel).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.pairInfo).Visibility = ViewStates.Gone;

            TextView Toestel = FindViewById<TextView>(Resource.Id.toestelInfo), Netwerk = FindViewById<TextView>(Resource.Id.netwerkInfo), Verbinding = FindViewById<TextView>(Resource.Id.verbindingInfo);
            ISharedPreferences preferences = Application.Context.GetSharedPreferences(GetString(Resource.String.PairPrefix_PairFile), FileCreationMode.Private);
            // Toestel info
            string Manufacturer = DeviceInfo.Manufacturer;
            string DeviceModel = Manufacturer + " " + DeviceInfo.Model;
            string AndroidVersion = DeviceInfo.VersionString;
            string AppVersion = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            // Netwerk info
            string NetworkWAN = null;
            string NetworkIP = null;
            // Koppelinginfo
            string PairName = preferences.GetString("PairName", "Niet gekoppeld");
            string PairServer = preferences.GetString("PairServer", "Niet gekoppeld");
            string PairVestiging = preferences.GetString("PairVestiging", "Niet gekoppeld");

            // Verbinding info
            Net.ConnectivityManager connectivity = (Net.ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            // Only a Wi-Fi transport yields a name and address; no active network, no capabilities
            // or any other transport all produce "Niet verbonden".
            Net.Network network = connectivity.ActiveNetwork;
            if (network != null)
            {
                Net.NetworkCapabilities networkCapabilities = connectivity.GetNetworkCapabilities(network);
                if (networkCapabilities != null)
                {
                    if (networkCapabilities.HasTransport(Net.TransportType.Wifi))
                    {
                        Net.Wifi.WifiManager wifi = (Net.Wifi.WifiManager)Application.Context.GetSystemService(Context.WifiService);
                        Net.Wifi.WifiInfo info = wifi.ConnectionInfo;
                        // The SSID is reported wrapped in double quotes, which are stripped, so
                        // "\"Office\"" becomes Office.
                        NetworkWAN = info.SSID.Replace("\"", "");
                        // Converts the integer IPv4 address from WifiInfo into dotted form such as
                        // 192.168.1.20.
                        NetworkIP = Android.Text.Format.Formatter.FormatIpAddress(info.IpAddress);
                    }
                    else
                    {
                        NetworkWAN = "Niet verbonden";
                        NetworkIP = "Niet verbonden";
                    }
                }
                else
                {
                    NetworkWAN = "Niet verbonden";
                    NetworkIP = "Niet verbonden";
                }
            }
            else
            {
                NetworkWAN = "Niet verbonden";
                NetworkIP = "Niet verbonden";
            }


            // Any null or empty value is shown as "Onbekend" rather than left blank.
            Toestel.Text = string.Format("Toestel:\nModel: {0}\nAndroid: {1}\nApp: {2}", string.IsNullOrEmpty(DeviceModel) ? "Onbekend" : DeviceModel, string.IsNullOrEmpty(AndroidVersion) ? "Onbekend" : AndroidVersion, string.IsNullOrEmpty(AppVersion) ? "Onbekend" : AppVersion);
            Netwerk.Text = string.Format("Netwerk:\nNaam: {0}\nIP: {1}", string.IsNullOrEmpty(NetworkWAN) ? "Onbekend" : NetworkWAN, string.IsNullOrEmpty(NetworkIP) ? "Onbekend" : NetworkIP);
            Verbinding.Text = string.Format("Koppeling:\nNaam: {0}\nServer: {1}\nVestiging: {2}", PairName == "Skipped" ? "Niet gekoppeld" : PairName, PairServer == "Skipped" ? "Niet gekoppeld" : PairServer, PairVestiging == "Skipped" ? "Niet gekoppeld" : PairVestiging);
        }

        /// <summary>
        /// Checks the stored pairing against its server; every exit, including the early one, ends
        /// in ShowDialogBox, whose dismiss handler undoes the loading state set below.
        /// </summary>
        private async void StartPairTest()
        {
            ISharedPreferences sharedPreferences = Application.Context.GetSharedPreferences(GetString(Resource.String.PairPrefix_PairFile), FileCreationMode.Private);
            string pairServer = sharedPreferences.GetString("PairServer", "");
            string calravelId = sharedPreferences.GetString("PairId", "");
            // Requires both a server and an id that are neither empty nor the "Skipped" marker, so
            // an unpaired or skipped device never contacts a server.
            if (pairServer == "" || pairServer == "Skipped" || calravelId == "" || calravelId == "Skipped")
            {
                ShowDialogBox(GetString(Resource.String.Sync_89), GetString(Resource.String.Pairing_18));
                return;
            }

            Net.ConnectivityManager connectivity = (Net.ConnectivityManager)GetSystemService(Context.ConnectivityService);
            Net.Network network = connectivity.ActiveNetwork;
            if (network != null)
            {
                Net.NetworkCapabilities networkCapabilities = connectivity.GetNetworkCapabilities(network);
                if (networkCapabilities != null)
                {
                    if (networkCapabilities.HasTransport(Net.TransportType.Wifi))
                    {
                        // The buttons are made non-clickable while the server calls run, so a
                        // second test cannot start until the result dialog is dismissed.
                        InfoDoneButton.Clickable = false;
                        InfoPairTestButton.Clickable = false;
                        LoadingIcon.Visibility = ViewStates.Visible;
                        LoadingWrap.Visibility = ViewStates.Visible;
                        LoadingText.Visibility = ViewStates.Visible;
                        Animation animation = AnimationUtils.LoadAnimation(ApplicationContext, Resource.Animation.ClockwiseLoadingAnim);
                        LoadingIcon.StartAnimation(animation);
                        // A null time means the server check failed, and the pairing check is
                        // skipped; a non-null time is passed on to CheckKoppeling.
                        DateTime? ServerTime = await Functies.CheckServer(sharedPreferences.GetString("PairServer", ""));
                        if (ServerTime != null)
                        {
                            // Success shows a title with an empty message; failure shows the
                            // not-paired message from Settings_21.
                            if (await Functies.CheckKoppeling(pairServer, calravelId, ServerTime))
                            {
                                ShowDialogBox(GetString(Resource.String.Sync_90), "");
                            }
                            // Niet gekoppeld
                            else
                            {
                                ShowDialogBox(GetString(Resource.String.Sync_89), GetString(Resource.String.Settings_21));
                            }
                        }
                        else
                        {
                            // Server niet online
                            ShowDialogBox(GetString(Resource.String.Sync_89), GetString(Resource.String.Settings_22));
                        }
                    }
                    else
                    {
                        // Niet verbonden met wifi
                        ShowDialogBox(GetString(Resource.String.Sync_89), GetString(Resource.String.Sync_85));
                    }
                }
                else
                {
                    // Niet verbonden met wifi
                    ShowDialogBox(GetString(Resource.String.Sync_89), GetString(Resource.String.Sync_85));
                }
            }
            else
            {
                // Niet verbonden met wifi
                ShowDialogBox(GetString(Resource.String.Sync_89), GetString(Resource.String.Sync_85));
            }
        }

        /// <summary>
        /// Counts items waiting to sync: every photo file, every scan file, plus one for the cache
        /// file as a whole when it exists and has at least one line.
        /// </summary>
        private void CheckForFiles()
        {
            var fileCache = System.IO.File.Exists(Functies.CacheFile) && System.IO.File.ReadAllLines(Functies.CacheFile).Length > 0;
            // For example, 3 photo files, 2 scan files and a non-empty cache file give 3 + 2 + 1 =
            // 6, shown as "6" followed by the Result_22 text.
            int Counter = Functies.FotoFiles.Length + Functies.ScanFiles.Length + (fileCache ? 1 : 0);
            CounterToSync = FindViewById<TextView>(Resource.Id.SyncCounter);
            // Zero shows its own message instead of a number.
            if (Counter == 0)
            {
                CounterToSync.Text = GetString(Resource.String.Result_21);
            }
            else
            {
                CounterToSync.Text = string.Format("{0} {1}", Counter, GetString(Resource.String.Result_22));
            }
        }

        /// <summary>
        /// Stores the capture groups of a pairing code: 1 is the id, 2 the name, 3 the server, 4 a
        /// number and 5 an optional branch.
        /// </summary>
        private void Processcode(Match match)
        {
            ISharedPreferences preferences = Application.Context.GetSharedPreferences(GetString(Resource.String.PairPrefix_PairFile), FileCreationMode.Private);
            var preferencesEditor = preferences.Edit();
            preferencesEditor.PutString("PairId", match.Groups[1].Value);
            // Keeps the part of the id before the first underscore, so "AB12_7" gives "AB12", and
            // an id without an underscore is stored unchanged.
            preferencesEditor.PutString("PairIdSplit", match.Groups[1].Value.Split("_")[0]);
            preferencesEditor.PutString("PairName", match.Groups[2].Value);
            preferencesEditor.PutString("PairServer", match.Groups[3].Value);
            // Convert.ToInt32 throws a FormatException when group 4 is not a whole number, and in
            // that case nothing is committed.
            preferencesEditor.PutInt("PairSoort", Convert.ToInt32(match.Groups[4].Value));
            string vestId = match.Groups[5].Value;
            // An empty or absent branch group is stored as an empty string, so PairVestiging is
            // always written.
            if (!string.IsNullOrEmpty(vestId))
            {
                preferencesEditor.PutString("PairVestiging", vestId);
            }
            else
            {
                preferencesEditor.PutString("PairVestiging", "");
            }
            preferencesEditor.Commit();
            Toast.MakeText(this, GetString(Resource.String.Pairing_Gekoppeld), ToastLength.Short).Show();
            // The restart makes OnCreate and LoadPairInfo run again with the new pair data,
            // showing the home panel with the pair details.
            Finish();
            StartActivity(typeof(MainActivity));
        }

        /// <summary>
        /// Shows a one-button message dialog; the same create-twice pattern as in OpenScannerAsync
        /// lets the button delegate capture the dialog that is actually shown.
        /// </summary>
        private void ShowDialogBox(string title, string message)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle(title);
            builder.SetMessage(message);
            AlertDialog dialog = builder.Create();
            builder.SetPositiveButton(GetString(Resource.String.Button_14), delegate
            {
                dialog.Dismiss();
            });
            dialog = builder.Create();
            dialog.Show();
            // Dismissing the dialog re-enables the info buttons and stops the loading overlay;
            // this undoes what StartPairTest set before its server calls and has no visible effect
            // when the overlay was never shown.
            dialog.DismissEvent += (c, e) =>
            {
                InfoDoneButton.Clickable = true;
                InfoPairTestButton.Clickable = true;
                LoadingIcon.Visibility = ViewStates.Gone;
                LoadingWrap.Visibility = ViewStates.Gone;
                LoadingText.Visibility = ViewStates.Gone;
                LoadingIcon.ClearAnimation();
            };
        }
    }
}
