using System;
using Braremex.Licensing;
using Xunit;

namespace Braremex.Tests
{
    public class LicensingTests
    {
        [Fact]
        public void DataEncryptor_RoundTripsAndBindsToTheKey()
        {
            var encryptor = new DataEncryptor();

            // A key shorter than four characters is padded, so "AB" still makes a valid salt.
            string cipher = encryptor.Encrypt("{\"moduleName\":\"Purchasing\"}", "AB", "test-password");

            Assert.Equal("{\"moduleName\":\"Purchasing\"}", encryptor.Decrypt(cipher, "AB", "test-password"));
            Assert.NotEqual(cipher, encryptor.Encrypt("{\"moduleName\":\"Purchasing\"}", "ABCD", "test-password"));
            Assert.Throws<ArgumentException>(() => encryptor.Encrypt(" ", "AB", "test-password"));
        }
    }
}
