/*
 * Decides at startup whether the app runs licensed or in demo mode. It reads this machine's
 * identifiers through WMI and the registry and compares them with those stored in license.dat in
 * the application base directory. The file is decrypted with AESCrypto where possible, otherwise
 * read as plain JSON, then parsed into a DeviceFingerprint or the DeviceReg shape. A weighted
 * comparison gives a change percentage, and 60 % or less counts as the same PC. All outcomes,
 * errors included, end up in AppState rather than being thrown.
 */
using System.IO;
using System.Management;
using System.Text.Json;
using Microsoft.Win32;


namespace HS125
{
    internal static class DeviceGuard
    {
        private const string RegFileName = "license.dat"; // stejné jméno jako registrace

        internal static void EvaluateAtStartup()
        {
            try
            {
                var current = CollectFingerprint();
                // Stored before the file is read, so the diagnostic form can show this machine's
                // values even when the license check fails.
                AppState.LoadedFingerprint = current;
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RegFileName);
                if (!File.Exists(path))
                {
                    AppState.DEMO = true;
                    AppState.DeviceStatus = "DEMO – chybí license.dat";
                    AppState.FileFingerprint = null;
                    AppState.MatchPercent = null;
                    AppState.ChangePercent = null;
                    // The scores are cleared so the diagnostic form shows N/A.
                    return;
                }

                DeviceFingerprint? saved = null;
                try
                {
                    string raw = File.ReadAllText(path);

                    // 1) Zkus rozšifrovat AES
                    string json;
                    // If decryption fails because the text is not Base64 or has bad padding, the
                    // raw text is parsed as unencrypted JSON.
                    try { json = AESCrypto.Decrypt(raw); }
                    catch { json = raw; } // 2) Pokud se nepodařilo dešifrovat, je zřejmě uložen plain -> čti jako dřív

                    // 3) Načtení JSON → DeviceFingerprint nebo legacy DeviceReg
                    saved = JsonSerializer.Deserialize<DeviceFingerprint>(json, JsonOpts);
                    if (saved == null)
                    {
                        var old = JsonSerializer.Deserialize<DeviceReg>(json, JsonOpts);
                        if (old != null)
                            saved = DeviceFingerprint.FromLegacy(old);
                    }
                }
                catch
                {
                    // soubor není ani rozšifrovatelný, ani validní JSON
                    AppState.DEMO = true;
                    AppState.DeviceStatus = "DEMO – neplatný license.dat";
                    return;
                }
                AppState.FileFingerprint = saved;

                if (saved == null)
                {
                    AppState.DEMO = true;
                    AppState.DeviceStatus = "DEMO – prázdný license.dat";
                    return;
                }

                // 2) Porovnání vážené podle zadaných položek
                var cmp = CompareWeighted(current, saved);
                AppState.ChangePercent = cmp.ChangePercent;
                // Match is the complement of change; for example, 33.3 % change gives 66.7 %
                // match.
                AppState.MatchPercent = Math.Max(0, 100 - cmp.ChangePercent);

                // With all six fields present (7.5 points), a differing baseboard serial and
                // machine GUID give 2.5 / 7.5 = 33.3 %, which passes. Differing UUID, baseboard
                // serial and identifying number give 5 / 7.5 = 66.7 %, which falls back to demo.
                if (cmp.ChangePercent <= 60.0)
                {
                    AppState.DEMO = false;
                    AppState.DeviceStatus = "STEJNÉ PC (OK)";

                }
                else
                {
                    AppState.DEMO = true;
                    AppState.DeviceStatus = "JINÉ PC – NUTNÁ REAKTIVACE (DEMO)";
                }
            }
            catch
            {
                AppState.DEMO = true;
                AppState.DeviceStatus = "DEMO – chyba ověření zařízení";
            }
        }

        /// <summary>
        /// Identifiers that WMI or the registry cannot supply come back as empty strings instead of
        /// exceptions, so the comparison can skip them.
        /// </summary>
        internal static DeviceFingerprint CollectFingerprint()
        {
            return new DeviceFingerprint
            {
                CspUuid = WmiValue("Win32_ComputerSystemProduct", "UUID"),
                CspIdentifyingNumber = WmiValue("Win32_ComputerSystemProduct", "IdentifyingNumber"),
                BaseBoardSerial = WmiValue("Win32_BaseBoard", "SerialNumber"),
                BiosSerial = WmiValue("Win32_BIOS", "SerialNumber"),
                CpuProcessorId = WmiValue("Win32_Processor", "ProcessorId"),
                WindowsMachineGuid = ReadMachineGuid()
            };
        }

        // Váhy v bodech (ne procenta, součet není 100)
        private static readonly (string prop, double w)[] FieldWeights = new[]
        {
            ("CspUuid", 2.0),
            ("BaseBoardSerial", 2.0),
            ("CspIdentifyingNumber", 1.0),
            ("BiosSerial", 1.0),
            ("CpuProcessorId", 1.0),
            ("WindowsMachineGuid", 0.5),
        };

        /// <summary>
        /// Sums the weights of fields present on at least one side, and separately of those that
        /// differ after trimming and a case-insensitive comparison, then returns the differing
        /// share as a percentage. A field empty on both sides is ignored, so on a machine with no
        /// BIOS serial on either side the score rests on the remaining 6.5 points.
        /// </summary>
        internal static CompareResult CompareWeighted(DeviceFingerprint current, DeviceFingerprint saved)
        {
            double total = 0, mismatched = 0;

            foreach (var (prop, w) in FieldWeights)
            {
                var cur = Normalize(current.GetValue(prop));
                var old = Normalize(saved.GetValue(prop));

                // Pokud oba mají prázdno, tuto položku do součtu nepočítáme
                if (string.IsNullOrEmpty(cur) && string.IsNullOrEmpty(old))
                    continue;

                total += w;
                // A value present on only one side counts as a mismatch, because empty never
                // equals a non-empty string.
                if (!string.Equals(cur, old, StringComparison.OrdinalIgnoreCase))
                    mismatched += w;
            }

            // Pokud nic nebylo k porovnání, raději vrať 100% změnu
            double changePercent = (total <= 0.0) ? 100.0 : (mismatched * 100.0 / total);

            // With nothing to compare, the result is 100 % change, which fails the 60 % threshold
            // in EvaluateAtStartup.
            return new CompareResult
            {
                TotalWeight = total,
                MismatchWeight = mismatched,
                ChangePercent = changePercent
            };
        }

        private static string Normalize(string? s) => (s ?? "").Trim();

        private static string WmiValue(string wmiClass, string prop)
        {
            try
            {
                // Only the requested property is selected. The first non-blank value among all
                // returned instances is used, trimmed.
                using var s = new ManagementObjectSearcher($"SELECT {prop} FROM {wmiClass}");
                foreach (ManagementBaseObject m in s.Get())
                {
                    var v = m?[prop]?.ToString();
                    if (!string.IsNullOrWhiteSpace(v)) return v!.Trim();
                }
            }
            catch { }
            // Any WMI failure, or only blank values, gives the empty string.
            return "";
        }

        private static string ReadMachineGuid()
        {
            try
            {
                // The 64-bit registry view is opened explicitly so that a 32-bit process reads the
                // real key instead of the WOW6432Node redirect.
                using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                return ((key?.GetValue("MachineGuid")?.ToString() ?? "").Trim());
            }
            catch { return ""; }
        }

        // sdílené nastavení JSON
        internal static readonly JsonSerializerOptions JsonOpts = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            WriteIndented = true
        };
    }
    /// <summary>
    /// Output of CompareWeighted: the points counted, the points that differed, and their ratio on
    /// a 0–100 scale.
    /// </summary>
    internal sealed class CompareResult
    {
        public double TotalWeight { get; set; }
        public double MismatchWeight { get; set; }
        public double ChangePercent { get; set; }
    }
    /// <summary>
    /// Older license layout with different property names (UUID, IdentifyingNumber, MachineGuid),
    /// mapped onto DeviceFingerprint by FromLegacy.
    /// </summary>
    internal sealed class DeviceReg
    {
        public string UUID { get; set; } = "";
        public string IdentifyingNumber { get; set; } = "";
        public string BaseBoardSerial { get; set; } = "";
        public string BiosSerial { get; set; } = "";
        public string CpuProcessorId { get; set; } = "";
        public string MachineGuid { get; set; } = "";
    }
    
    
}
