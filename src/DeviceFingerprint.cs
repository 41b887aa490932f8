/*
 * Holds the six hardware and Windows identifiers that make up a device fingerprint, serialized as
 * JSON in a fixed property order. GetValue lets the weighted comparison look up a field by its
 * string name and returns empty for unknown names. FromLegacy copies the older DeviceReg shape
 * onto the same fields.
 */
using System.Text.Json.Serialization;


namespace HS125
{
        internal sealed class DeviceFingerprint
        {
        /// <summary>
        /// Every property defaults to the empty string, which the comparison treats as absent when
        /// both sides are empty; JsonPropertyOrder fixes the serialized order.
        /// </summary>
        [JsonPropertyOrder(1)] public string CspUuid { get; set; } = "";
        [JsonPropertyOrder(2)] public string CspIdentifyingNumber { get; set; } = "";
        [JsonPropertyOrder(3)] public string BaseBoardSerial { get; set; } = "";
        [JsonPropertyOrder(4)] public string BiosSerial { get; set; } = "";
        [JsonPropertyOrder(5)] public string CpuProcessorId { get; set; } = "";
        [JsonPropertyOrder(6)] public string WindowsMachineGuid { get; set; } = "";

        // Umožní dynamické porovnání podle jména property
        public string GetValue(string propertyName) => propertyName switch
        {
            "CspUuid" => CspUuid,
            "BaseBoardSerial" => BaseBoardSerial,
            "CspIdentifyingNumber" => CspIdentifyingNumber,
            "BiosSerial" => BiosSerial,
            "CpuProcessorId" => CpuProcessorId,
            "WindowsMachineGuid" => WindowsMachineGuid,
            _ => ""
        };

        // (zpětně kompatibilní převod)
        public static DeviceFingerprint FromLegacy(DeviceReg old) => new DeviceFingerprint
        {
            CspUuid = old.UUID,
            CspIdentifyingNumber = old.IdentifyingNumber,
            BaseBoardSerial = old.BaseBoardSerial,
            BiosSerial = old.BiosSerial,
            CpuProcessorId = old.CpuProcessorId,
            WindowsMachineGuid = old.MachineGuid
        };
    }
}
