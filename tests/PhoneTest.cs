/*
 * Sets up each test by removing the previous run's files, starting a new phone on the app,
 * clearing the scan rows in the app's database and resetting its current screen. On disposal it
 * stops any sync server and fails the test if the app crashed. Helpers start the app up to home,
 * read the screen, and run the sync server as a child process on localhost, the server named in
 * the pairing code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Host;
using WellaTor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the app on a fresh stand-in phone; the tests share the app's static state, so they run one at
    /// a time on one device folder that is emptied before each test.</summary>
    public abstract class PhoneTest : IDisposable
    {
        public const string TabletId = "1234567_1";
        public const string PairCode = "{\"Id\":\"1234567_1\",\"Naam\":\"Tablet 1\",\"Server\":\"localhost\",\"Soort\":1,\"VestigingNaam\":\"Magazijn\"}";
        /// <summary>
        /// The process id in the name keeps concurrent test runs from sharing a folder.
        /// </summary>
        protected static readonly string Device = Path.Combine(Path.GetTempPath(), "wellator-tests-" + Environment.ProcessId);
        protected static readonly string ServerFolder = Device + "-server";
        static Process server;
        protected Phone Phone;

        protected PhoneTest()
        {
            if (Directory.Exists(Device))
                foreach (var file in Directory.GetFiles(Device, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith("data.sqlite"))) File.Delete(file);
            Phone = new Phone(Device, typeof(MainActivity).Assembly);
            Functies.Database.DeleteAll<ScanRegel>();
            // Static screen state left from the previous test is reset to the home screen.
            Functies.CurrentScherm = Functies.CurScherm.HoofdScherm;
        }

        /// <summary>Starts the app, allows the permissions, and skips pairing (or pairs with the test code).</summary>
        protected void StartHome(bool paired = false)
        {
            Phone.Start();
            Phone.Answer(true);
            if (paired)
            {
                Phone.Tap("auto2");
                Phone.Scan(PairCode);
            }
            else Phone.Tap("auto1");
        }

        protected string Screen => Phone.Screen();

        protected static void StartServer(params string[] ids)
        {
            StopServer();
            var dll = Path.Combine(AppContext.BaseDirectory, "SyncServer.dll");
            // The server gets its folder, the key and the tablet ids; with no ids given, it knows
            // only TabletId.
            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" \"{ServerFolder}\" OTP_KEY_PLACEHOLDER {string.Join(" ", ids.DefaultIfEmpty(TabletId))}") { RedirectStandardOutput = true });
            // Waits for the server's listening line, so a test never calls the server before it
            // accepts requests.
            if (!server.StandardOutput.ReadLine().StartsWith("listening")) throw new InvalidOperationException("the sync server did not start");
        }

        protected static void StopServer()
        {
            if (server == null) return;
            server.Kill();
            server.WaitForExit();
            server = null;
        }

        public void Dispose()
        {
            StopServer();
            // Runs after the server is stopped, so a failing crash check still leaves no server
            // running.
            Assert.Empty(Phone.Crashes);
        }
    }
}
