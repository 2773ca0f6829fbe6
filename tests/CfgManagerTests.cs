/*
 * xUnit tests of CfgManager against the CfgManager.config that the test run reads, plus an AES
 * round trip through CryptographyHelper. All the tests share the one CfgManager singleton and its
 * file. They compare the typed property with the raw value TestSettings.InFile gives for the same
 * key. Tests that remove a required key put it back, because other tests expect the file's values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Common.Config;
using Utils.Helpers;
using Utils.JSON;
using Xunit;

namespace Tests
{
    public class CfgManagerTests
    {
        [Fact]
        public void ReadsEachKindOfValueFromItsFile()
        {
            // LicenceKey and Computer_UUID are expected to be empty in the file, so they read as
            // Guid.Empty rather than failing.
            Assert.Equal(Guid.Empty, CfgManager.LicenceKey);
            Assert.Equal(string.Empty, CfgManager.Computer_Manufacturer);
            Assert.Equal(Guid.Empty, CfgManager.Computer_UUID);
            // Seven is the file's value, and the finally clause in the next test restores it.
            Assert.Equal(7, CfgManager.NbDaysWithoutServerCommunication);
            Assert.Equal(IPAddress.Parse("239.1.2.3"), CfgManager.MulticastIpAddress);
            // The interface key is optional and empty, so the getter gives null rather than
            // calling IPAddress.Parse.
            Assert.Null(CfgManager.MulticastInterfaceIP);
            Assert.False(CfgManager.MulticastUseAllInterface);
            Assert.Equal(typeof(CfgManager).Assembly.GetName().Version, CfgManager.SoftwareVersion);
        }

        [Fact]
        public void MissingRequiredKeyFailsWhileMissingOptionalKeyHasItsDefault()
        {
            TestSettings.Unset("NbDaysWithoutServerCommunication");
            // LastServerCommunication is optional, so it is not restored: its default is what the
            // assertion checks.
            TestSettings.Unset("LastServerCommunication");
            try
            {
                // With the required key gone, reading it must throw rather than give a default.
                Assert.Throws<ArgumentNullException>(() => CfgManager.NbDaysWithoutServerCommunication);
                Assert.Equal(DateTime.MinValue, CfgManager.LastServerCommunication);
            }
            finally
            {
                TestSettings.Set("NbDaysWithoutServerCommunication", 7);
            }
        }

        [Fact]
        public void SetAndUnsetReachTheFileAndReadBack()
        {
            Guid computerKey = Guid.NewGuid();
            // DateTime.Now has Local kind; the o format writes its offset, and RoundtripKind reads
            // it back as Local. DateTime equality compares ticks only.
            DateTime now = DateTime.Now;

            CfgManager.ComputerKey = computerKey;
            CfgManager.LastServerCommunication = now;
            CfgManager.AesCryptoKey = CryptographyHelper.Generate_AES_Key_256();
            // Assigning null after a real key must remove the key from the file, not leave an
            // empty value.
            CfgManager.AesCryptoKey = null;

            Assert.Equal(computerKey.ToString(), TestSettings.InFile("ComputerKey"));
            Assert.Equal(computerKey, CfgManager.ComputerKey);
            Assert.Equal(now, CfgManager.LastServerCommunication);
            Assert.Null(TestSettings.InFile("AesCryptoKey"));
            Assert.Null(CfgManager.AesCryptoKey);
        }

        [Fact]
        public void MergeAppSettingsAppliesSetAndUnsetInOrderAndStoresTheDate()
        {
            DateTime configDateTime = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            // A key is stored first so that the Unset in the merge has something to remove.
            CfgManager.ComputerKey = Guid.NewGuid();

            // Entries are applied in list order, so the second Set of Computer_Model wins and the
            // Unset clears ComputerKey.
            CfgManager.Instance.MergeAppSettings(configDateTime, new List<UpdateConfig>()
            {
                new UpdateConfig() { Key = "Computer_Model", Value = "first", Operation = UpdateConfigOperation.Set },
                new UpdateConfig() { Key = "Computer_Model", Value = "second", Operation = UpdateConfigOperation.Set },
                new UpdateConfig() { Key = "ComputerKey", Operation = UpdateConfigOperation.Unset },
            });

            Assert.Equal("second", TestSettings.InFile("Computer_Model"));
            Assert.Null(TestSettings.InFile("ComputerKey"));
            Assert.Equal(Guid.Empty, CfgManager.ComputerKey);
            // The date was built as Utc; it is written with a Z and read back with the same ticks.
            Assert.Equal(configDateTime, CfgManager.LastUpdateConfig);
        }

        [Fact]
        public void SettingsDifferingInKeyOrValueAreUnequal()
        {
            // The == here is the operator the test expects UpdateConfig to define over Key and
            // Value; Operation is left at its default on both sides.
            UpdateConfig setting = new UpdateConfig() { Key = "Computer_Model", Value = "first" };
            Assert.True(setting == new UpdateConfig() { Key = "Computer_Model", Value = "first" });
            Assert.False(setting == new UpdateConfig() { Key = "Computer_UUID", Value = "first" });
            Assert.False(setting == new UpdateConfig() { Key = "Computer_Model", Value = "second" });
        }
    }

    public class CryptographyHelperTests
    {
        [Fact]
        public void AesRoundTripsAStringAndAFileAndAWrongKeyFails()
        {
            byte[] key = CryptographyHelper.Generate_AES_Key_256();
            // The non-ASCII character means a lossy text encoding would fail the round trip.
            string text = "{ \"LIK\": \"licence\" } é";

            byte[] encrypted = CryptographyHelper.Encrypt_AES(text, key);
            Assert.Equal(text, CryptographyHelper.Decrypt_AES(encrypted, key));

            string plain = Path.GetTempFileName(), cipher = Path.GetTempFileName(), back = Path.GetTempFileName();
            File.WriteAllText(plain, text);
            CryptographyHelper.EncryptFile_AES(plain, cipher, key);
            CryptographyHelper.DecryptFile_AES(cipher, back, key);
            // The encrypted file must differ from the plain one, so a copy that skipped encryption
            // would not pass.
            Assert.NotEqual(File.ReadAllBytes(plain), File.ReadAllBytes(cipher));
            Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(back));

            string wrong = null;
            // A wrong key may throw CryptographicException on padding or may give other text. Both
            // outcomes are accepted: wrong stays null or differs from the original.
            try { wrong = CryptographyHelper.Decrypt_AES(encrypted, CryptographyHelper.Generate_AES_Key_256()); }
            catch (CryptographicException) { }
            Assert.NotEqual(text, wrong);
        }
    }
}
