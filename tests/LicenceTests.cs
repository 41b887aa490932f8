/*
 * Tests the startup device check and its helpers. DeviceGuard.EvaluateAtStartup runs against a
 * license.dat written beside the test binaries, and the AppState fields are asserted for a
 * missing, an unreadable and an other-machine licence. WithWmi supplies known hardware values
 * through the file named by HS125_WMI, which ManagementObjectSearcher reads, so fingerprint
 * collection and the diagnostics window see fixed values. The weighted comparison and the AES
 * round trip are tested directly.
 */
using System.Windows.Forms;
using HS125;
using Xunit;

// AppState je statický: testy neběží souběžně
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HS125.Tests
{
    public class LicenceTests
    {
        private static readonly string LicensePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.dat");

        /// <summary>
        /// Deletes first so a leftover licence can't leak in, and a null content tests the
        /// missing-file case. The finally deletes again, even if the check throws, so later tests
        /// start without a licence.
        /// </summary>
        private static void EvaluateWith(string? licenseContent)
        {
            File.Delete(LicensePath);
            try
            {
                if (licenseContent != null) File.WriteAllText(LicensePath, licenseContent);
                DeviceGuard.EvaluateAtStartup();
            }
            finally
            {
                File.Delete(LicensePath);
            }
        }

        [Fact]
        public void StartupCheckKeepsDemoWithoutValidLicense()
        {
            EvaluateWith(null);
            Assert.True(AppState.DEMO);
            Assert.Equal("DEMO – chybí license.dat", AppState.DeviceStatus);
            Assert.NotNull(AppState.LoadedFingerprint);

            EvaluateWith("toto není licence");
            Assert.True(AppState.DEMO);
            Assert.Equal("DEMO – neplatný license.dat", AppState.DeviceStatus);

            // This is validly encrypted but describes different hardware, so the file is read yet
            // nothing matches: ChangePercent is 100 and MatchPercent is 0.
            var other = new DeviceFingerprint { CspUuid = "JINE-UUID", BaseBoardSerial = "JINA-DESKA", BiosSerial = "JINY-BIOS" };
            EvaluateWith(AESCrypto.Encrypt(System.Text.Json.JsonSerializer.Serialize(other)));
            Assert.True(AppState.DEMO);
            Assert.Equal("JINÉ PC – NUTNÁ REAKTIVACE (DEMO)", AppState.DeviceStatus);
            Assert.Equal("JINE-UUID", AppState.FileFingerprint!.CspUuid);
            Assert.Equal(100.0, AppState.ChangePercent);
            Assert.Equal(0.0, AppState.MatchPercent);
        }

        // Popis tohoto PC pro náhradu WMI (stubs/System.Management), pojmenovaný HS125_WMI
        internal static void WithWmi(Action test)
        {
            // Each line has the "<class>.<prop>=<value>" form that ManagementObjectSearcher.Get
            // matches by prefix, one for each query asserted below.
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[]
            {
                "Win32_ComputerSystemProduct.UUID=UUID-1",
                "Win32_ComputerSystemProduct.IdentifyingNumber=IDN-2",
                "Win32_BaseBoard.SerialNumber=BB-3",
                "Win32_BIOS.SerialNumber=BIOS-4",
                "Win32_Processor.ProcessorId=CPU-5",
            });
            Environment.SetEnvironmentVariable("HS125_WMI", file);
            try
            {
                test();
            }
            finally
            {
                // Runs even when the test fails, so other tests never see these values through
                // HS125_WMI.
                Environment.SetEnvironmentVariable("HS125_WMI", null);
                File.Delete(file);
            }
        }

        [Fact]
        public void FingerprintReadsMachineDescriptionNamedByHs125Wmi()
        {
            WithWmi(() =>
            {
                var fp = DeviceGuard.CollectFingerprint();
                Assert.Equal("UUID-1", fp.CspUuid);
                Assert.Equal("IDN-2", fp.CspIdentifyingNumber);
                Assert.Equal("BB-3", fp.BaseBoardSerial);
                Assert.Equal("BIOS-4", fp.BiosSerial);
                Assert.Equal("CPU-5", fp.CpuProcessorId);
            });
        }

        [Fact]
        public void DiagnosticsWindowShowsLoadedValuesAndDemoState()
        {
            WithWmi(() =>
            {
                EvaluateWith(null);
                using var form = new DeviceDebugForm();
                form.Show();

                var all = MainFormTests.Descendants(form).ToList();
                string Rows(string group) => string.Join("\n", all.OfType<GroupBox>().Single(g => g.Text == group)
                    .Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text));

                // Rows come in the window's fixed order, and WindowsMachineGuid's value is left
                // unchecked.
                Assert.StartsWith("CspUuid=UUID-1\nBaseBoardSerial=BB-3\nCspIdentifyingNumber=IDN-2\nBiosSerial=BIOS-4\nCpuProcessorId=CPU-5\nWindowsMachineGuid=",
                    Rows("Načtené hodnoty"));
                // With no license.dat there are no file values, so this list holds only a
                // placeholder row with an empty value.
                Assert.Equal("(není k dispozici)=", Rows("Hodnoty ze souboru"));
                string state = all.OfType<TextBox>().Single().Text;
                Assert.Contains("Status: DEMO – chybí license.dat", state);
                Assert.Contains("DEMO: true", state);
            });
        }

        [Fact]
        public void CompareWeightedWeighsFieldsAndSkipsEmptyOnBothSides()
        {
            // Only the three fields set here carry weight, 5 in total, and 2 of that is a
            // mismatch, giving 2 / 5 = 40% change.
            var current = new DeviceFingerprint { CspUuid = " U1 ", BaseBoardSerial = "B1", CpuProcessorId = "cpu" };
            var saved = new DeviceFingerprint { CspUuid = "U1", BaseBoardSerial = "B2", CpuProcessorId = "CPU" };

            var cmp = DeviceGuard.CompareWeighted(current, saved);
            Assert.Equal(5.0, cmp.TotalWeight);
            Assert.Equal(2.0, cmp.MismatchWeight);
            Assert.Equal(40.0, cmp.ChangePercent);

            // When no field is set on either side nothing is weighed, and the result is reported
            // as 100% change.
            var nothing = DeviceGuard.CompareWeighted(new DeviceFingerprint(), new DeviceFingerprint());
            Assert.Equal(100.0, nothing.ChangePercent);
        }

        [Fact]
        public void AesRoundTripsAndRejectsBadCipherText()
        {
            string text = "Hlasovací systém HS125 – žluťoučký kůň";
            Assert.Equal(text, AESCrypto.Decrypt(AESCrypto.Encrypt(text)));
            Assert.ThrowsAny<Exception>(() => AESCrypto.Decrypt("neplatný text"));
            // Sixteen zero bytes are valid Base64 but not valid ciphertext, so decryption must
            // throw rather than return text.
            Assert.ThrowsAny<Exception>(() => AESCrypto.Decrypt(Convert.ToBase64String(new byte[16])));
        }
    }
}
