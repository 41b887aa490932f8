using HS125;
using Xunit;

// AppState je statický: testy neběží souběžně
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HS125.Tests
{
    public class LicenceTests
    {
        private static readonly string LicensePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.dat");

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

            var other = new DeviceFingerprint { CspUuid = "JINE-UUID", BaseBoardSerial = "JINA-DESKA", BiosSerial = "JINY-BIOS" };
            EvaluateWith(AESCrypto.Encrypt(System.Text.Json.JsonSerializer.Serialize(other)));
            Assert.True(AppState.DEMO);
            Assert.Equal("JINÉ PC – NUTNÁ REAKTIVACE (DEMO)", AppState.DeviceStatus);
            Assert.Equal("JINE-UUID", AppState.FileFingerprint!.CspUuid);
            Assert.Equal(100.0, AppState.ChangePercent);
            Assert.Equal(0.0, AppState.MatchPercent);
        }

        [Fact]
        public void FingerprintReadsMachineDescriptionNamedByHs125Wmi()
        {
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
                var fp = DeviceGuard.CollectFingerprint();
                Assert.Equal("UUID-1", fp.CspUuid);
                Assert.Equal("IDN-2", fp.CspIdentifyingNumber);
                Assert.Equal("BB-3", fp.BaseBoardSerial);
                Assert.Equal("BIOS-4", fp.BiosSerial);
                Assert.Equal("CPU-5", fp.CpuProcessorId);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HS125_WMI", null);
                File.Delete(file);
            }
        }

        [Fact]
        public void CompareWeightedWeighsFieldsAndSkipsEmptyOnBothSides()
        {
            var current = new DeviceFingerprint { CspUuid = " U1 ", BaseBoardSerial = "B1", CpuProcessorId = "cpu" };
            var saved = new DeviceFingerprint { CspUuid = "U1", BaseBoardSerial = "B2", CpuProcessorId = "CPU" };

            var cmp = DeviceGuard.CompareWeighted(current, saved);
            Assert.Equal(5.0, cmp.TotalWeight);
            Assert.Equal(2.0, cmp.MismatchWeight);
            Assert.Equal(40.0, cmp.ChangePercent);

            var nothing = DeviceGuard.CompareWeighted(new DeviceFingerprint(), new DeviceFingerprint());
            Assert.Equal(100.0, nothing.ChangePercent);
        }

        [Fact]
        public void AesRoundTripsAndRejectsBadCipherText()
        {
            string text = "Hlasovací systém HS125 – žluťoučký kůň";
            Assert.Equal(text, AESCrypto.Decrypt(AESCrypto.Encrypt(text)));
            Assert.ThrowsAny<Exception>(() => AESCrypto.Decrypt("neplatný text"));
            Assert.ThrowsAny<Exception>(() => AESCrypto.Decrypt(Convert.ToBase64String(new byte[16])));
        }
    }
}
