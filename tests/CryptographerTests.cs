using Xunit;

namespace Keysight.BenchVue.Common.Licensing.Tests
{
    public class CryptographerTests
    {
        [Theory]
        [InlineData(false, "12-34.5", "+9,8'7", "0123456789")]
        [InlineData(true, "1A2B3C", "DEF09", "BFEBFBFF000306C3")]
        public void Decrypt_GivesBackWhatEncryptPacked(bool bHexFlag, string strBios, string strMotherBoard, string strCpuId)
        {
            Cryptographer oCrypto = new Cryptographer(bHexFlag);
            string strToken = oCrypto.RandomToken;
            string strEncrypted = oCrypto.Encrypt(strBios, strMotherBoard, strCpuId, strToken);

            string strParam1 = null, strParam2 = null, strTokenOut = null;
            oCrypto.Decrypt(strEncrypted, ref strParam1, ref strParam2, ref strTokenOut, strCpuId);

            Assert.Matches("^[1-9][0-9]{2,5}$", strToken);
            Assert.False(oCrypto.Error, oCrypto.ErrorMessage);
            Assert.Equal(strBios, strParam1);
            Assert.Equal(strMotherBoard, strParam2);
            Assert.Equal(strToken, strTokenOut);
        }

        [Fact]
        public void Decrypt_ReportsAnotherSerialNumberAndAnInputTooShort()
        {
            Cryptographer oCrypto = new Cryptographer();
            string strEncrypted = oCrypto.Encrypt("1234", "5678", "0123456789", oCrypto.RandomToken);
            string strParam1 = null, strParam2 = null, strToken = null;

            oCrypto.Decrypt(strEncrypted, ref strParam1, ref strParam2, ref strToken, "0123456788");
            Assert.True(oCrypto.Error);
            Assert.Equal("Serial Number Verification Failure", oCrypto.ErrorMessage);

            oCrypto.Decrypt("5", ref strParam1, ref strParam2, ref strToken, "0123456789");
            Assert.True(oCrypto.Error);
            Assert.Equal("Parameter Decryption Failure", oCrypto.ErrorMessage);
        }

        [Fact]
        public void GetUniqueFileName_IgnoresTheFeatureNamesCaseButNotTheFeature()
        {
            Cryptographer oCrypto = new Cryptographer();
            string strName = oCrypto.GetUniqueFileName("BIOS1", "MB2", "CPU3", "BenchVue");

            Assert.Equal(strName, oCrypto.GetUniqueFileName("BIOS1", "MB2", "CPU3", "BENCHVUE"));
            Assert.NotEqual(strName, oCrypto.GetUniqueFileName("BIOS1", "MB2", "CPU3", "BenchVue Pro"));
        }
    }
}
