/*
 * Checks the first start: a welcome dialog with a permission request, and after consent the
 * pairing screen.
 */
using Xunit;

namespace Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void StartShowsPermissionsDialogThenPairingScreen()
        {
            Phone.Start();
            Assert.Contains("dialog: Welkom", Screen);
            Assert.Contains("permission request: android.permission.FLASHLIGHT", Screen);
            // Granting the permissions closes every dialog.
            Phone.Answer(true);
            Assert.DoesNotContain("dialog:", Screen);
            Assert.Contains("auto2: Koppelen", Screen);
        }
    }
}
