using System;
using System.Security.Cryptography;
using System.Text;
using System.Management;
using Newtonsoft.Json;

namespace MyLicenseLib
{
    /// <summary>
    /// Key payload. The properties are serialized in declaration order, and the signature covers
    /// that exact JSON text. Renaming, reordering or adding a property changes the text and the
    /// signature, so keys made before such a change stop validating.
    /// </summary>
    public class License
    {
        public DateTime ExpirationDate { get; set; }
        public string ProductName { get; set; }
        public string Owner { get; set; }
        public string HardwareID { get; set; }

        // Lisans anahtar üretme
        public string GenerateKey(string secret)
        {
            // Verileri JSON haline getiriyoruz
            var licenseData = JsonConvert.SerializeObject(this);

            // HMAC-SHA256 ile imza oluşturuyoruz
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                // The HMAC covers the UTF-8 bytes of the JSON string as produced. Any change to
                // whitespace or formatting of that string gives a different signature.
                var signatureBytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(licenseData));
                var signature = Convert.ToBase64String(signatureBytes);

                // JSON + "|" + Signature formatında sonuç
                return $"{licenseData}|{signature}";
            }
        }

        // Lisans anahtar doğrulama
        public static bool ValidateKey(string licenseKey, string secret)
        {
            // Anahtar "licenseJson|signature" formatında
            // The Base64 signature never holds '|', so it is taken after the last '|' and the JSON
            // before it. An Owner or ProductName may then contain '|'.
            int separatorIndex = licenseKey.LastIndexOf('|');
            if (separatorIndex < 0)
                return false;

            var licenseData = licenseKey.Substring(0, separatorIndex);
            var signature = licenseKey.Substring(separatorIndex + 1);

            // Gelen anahtarın doğruluğunu kontrol ediyoruz
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                // The signature is recomputed from the received JSON text and compared as Base64
                // strings. The JSON is never re-serialized here, so its formatting must match what
                // GenerateKey emitted.
                var expectedSignatureBytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(licenseData));
                var expectedSignature = Convert.ToBase64String(expectedSignatureBytes);

                if (expectedSignature != signature)
                    return false;
            }

            // Lisans verisini deserialize ediyoruz
            License license;
            try
            {                
                // Deserialization happens only after the signature matches. Malformed JSON then
                // falls through to the catch and counts as an invalid key.
                license = JsonConvert.DeserializeObject<License>(licenseData);
            }
            catch
            {
                return false;
            }

            // Lisansın son kullanma tarihi geçmemiş mi?
            if (DateTime.Now > license.ExpirationDate)
                return false;


            // The serial is read again on every validation. A WMI failure yields an empty string,
            // which matches only a key whose HardwareID is empty or null.
            string currentHardDriveSerial = HardwareInfo.GetHardDriveSerialNumber();

            // The comparison ignores case and uses invariant culture, so "ab12" and "AB12" are
            // treated as the same serial.
            if (!string.Equals(license.HardwareID, currentHardDriveSerial, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;  // Lisans farklı bir makine için üretilmiş
            }

            // Buraya kadar gelinmişse anahtar geçerli demektir
            return true;
        }
    }
    public static class HardwareInfo
    {
        /// <summary>
        /// Returns the first non-empty, trimmed SerialNumber from Win32_PhysicalMedia. If the query
        /// throws, it returns an empty string. If no disk reports a serial, it returns the last
        /// value seen, which may be empty or null.
        /// </summary>
        public static string GetHardDriveSerialNumber()
        {
            try
            {
                string serial = string.Empty;

                // Win32_PhysicalMedia sınıfından SerialNumber bilgisi
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_PhysicalMedia");

                // Enumeration order comes from WMI. On machines with several disks, the disk
                // chosen depends on that order.
                foreach (ManagementObject mo in searcher.Get())
                {
                    // Bazı disklerde boş veya farklı gözüken değerler olabilir.
                    serial = mo["SerialNumber"]?.ToString().Trim();
                    if (!string.IsNullOrEmpty(serial))
                    {
                        // İlk bulduğumuz geçerli serili kullanıyoruz
                        break;
                    }
                }
                return serial;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
