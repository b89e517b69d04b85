/*
 * Checks MyLicenseLib keys built for the disk serial that HardwareInfo reads on this machine. A
 * fresh key must validate, while a wrong secret, an edited owner, a past expiry, another disk or a
 * key stripped of its bars must each be rejected. KeyFor fixes the product name and the secret, so
 * each case changes one input.
 */
using System;
using MyLicenseLib;
using Xunit;

namespace Backup.Tests
{
    public class LicenseTests
    {
        private const string Secret = "test-secret";

        private static string KeyFor(string hardwareId, DateTime expirationDate, string owner = "Test Owner")
        {
            var license = new License { ExpirationDate = expirationDate, ProductName = "Backup", Owner = owner, HardwareID = hardwareId };
            return license.GenerateKey(Secret);
        }

        [Fact]
        public void KeyForThisMachineValidates()
        {
            string key = KeyFor(HardwareInfo.GetHardDriveSerialNumber(), DateTime.Now.AddYears(1));

            Assert.True(License.ValidateKey(key, Secret));
        }

        [Fact]
        public void KeysThatDoNotFitAreRejected()
        {
            string serial = HardwareInfo.GetHardDriveSerialNumber();
            string key = KeyFor(serial, DateTime.Now.AddYears(1));

            Assert.False(License.ValidateKey(key, "wrong-secret"));
            // The owner is edited inside the finished key text, so a key changed after it was
            // generated must fail.
            Assert.False(License.ValidateKey(key.Replace("Test Owner", "Other Owner"), Secret));
            Assert.False(License.ValidateKey(KeyFor(serial, DateTime.Now.AddDays(-1)), Secret));
            Assert.False(License.ValidateKey(KeyFor(serial + "-other-disk", DateTime.Now.AddYears(1)), Secret));
            // Removing every bar is expected to make the key unreadable rather than valid.
            Assert.False(License.ValidateKey(key.Replace("|", ""), Secret));
        }

        [Fact]
        public void SerialInOtherCaseAndOwnerWithBarValidate()
        {
            string serial = HardwareInfo.GetHardDriveSerialNumber();
            // Picking the case opposite to the serial's expects the comparison to ignore case; a
            // serial with no letters gives the same text either way.
            string otherCase = serial == serial.ToUpperInvariant() ? serial.ToLowerInvariant() : serial.ToUpperInvariant();

            Assert.True(License.ValidateKey(KeyFor(otherCase, DateTime.Now.AddYears(1)), Secret));
            // An owner containing a bar must still validate, so a bar inside a field must not
            // break how the key's parts are separated.
            Assert.True(License.ValidateKey(KeyFor(serial, DateTime.Now.AddYears(1), "Acme | IT"), Secret));
        }
    }
}
