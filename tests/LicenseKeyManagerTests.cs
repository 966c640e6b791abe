using System;
using Xunit;

namespace Keysight.BenchVue.Common.Licensing.Tests
{
    public class LicenseKeyManagerTests
    {
        private readonly ILicenseKeyManager m_oKeyManager = LicenseKeyManager.Instance;

        [Theory]
        [InlineData(enumFeature.eFeature34830A)]
        [InlineData(enumFeature.eFeature34832A)]
        [InlineData(enumFeature.eFeature33503A)]
        [InlineData(enumFeature.eFeature33503A_Distributor)]
        public void GenerateKey_MakesAKeyThatReadsBackAsItsFeature(enumFeature feature)
        {
            string strKey = m_oKeyManager.GenerateKey(feature);

            Assert.Matches("^[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}$", strKey);
            Assert.Equal(feature, m_oKeyManager.GetFeatureFromKey(strKey));
        }

        [Fact]
        public void GenerateKey_LeavesOutCharactersThatLookAlike()
        {
            Assert.DoesNotMatch("[01OI]", m_oKeyManager.GenerateKey(enumFeature.eFeature34830A));
        }

        [Fact]
        public void GenerateKey_ForAHostId_GivesTheSameKeyForTheSameHost()
        {
            string strKey = m_oKeyManager.GenerateKey(enumFeature.eFeature34832A, "7C2F9A41E0");

            Assert.Equal(strKey, m_oKeyManager.GenerateKey(enumFeature.eFeature34832A, "7C2F9A41E0"));
            Assert.NotEqual(strKey, m_oKeyManager.GenerateKey(enumFeature.eFeature34832A, "5D3E8B72F1"));
            Assert.Equal(enumFeature.eFeature34832A, m_oKeyManager.GetFeatureFromKey(strKey));
        }

        [Fact]
        public void GenerateKey_ForAnInvalidFeature_Throws()
        {
            Exception oEx = Assert.Throws<Exception>(() => m_oKeyManager.GenerateKey(enumFeature.eInvalid));
            Assert.Equal("Parameter eInvalid is invalid", oEx.Message);
        }

        [Fact]
        public void GetFeatureFromKey_ReadsAChangedOrShortKeyAsInvalid()
        {
            char[] arrKey = m_oKeyManager.GenerateKey(enumFeature.eFeature33503A).ToCharArray();
            arrKey[0] = arrKey[0] == 'Z' ? 'Y' : 'Z';

            Assert.Equal(enumFeature.eInvalid, m_oKeyManager.GetFeatureFromKey(new string(arrKey)));
            Assert.Equal(enumFeature.eInvalid, m_oKeyManager.GetFeatureFromKey("ABCD-EFGH-JKLM"));
            Assert.Equal(enumFeature.eInvalid, m_oKeyManager.GetFeatureFromKey("ABCD-EFGH-JKLM-NPQ2"));
        }

        [Theory]
        [InlineData(enumFeature.eFeature34830A)]
        [InlineData(enumFeature.eFeature34832A)]
        [InlineData(enumFeature.eFeature33503A)]
        [InlineData(enumFeature.eFeature33503A_Distributor)]
        public void GetFeatureFromKeyFast_ReadsTheFeatureWithoutTheCheck(enumFeature feature)
        {
            char[] arrKey = m_oKeyManager.GenerateKey(feature).ToCharArray();
            arrKey[0] = arrKey[0] == 'Z' ? 'Y' : 'Z';

            Assert.Equal(feature, m_oKeyManager.GetFeatureFromKeyFast(new string(arrKey)));
        }

        [Fact]
        public void GetDateFromKey_GivesTheDayADistributorKeyWasMade()
        {
            LicenseKeyManager oManager = (LicenseKeyManager)m_oKeyManager;

            Assert.Equal(DateTime.Today, oManager.GetDateFromKey(oManager.GenerateKey(enumFeature.eFeature33503A_Distributor)));
        }

        [Fact]
        public void GetDateFromKey_ForAnotherFeaturesKey_Throws()
        {
            LicenseKeyManager oManager = (LicenseKeyManager)m_oKeyManager;
            string strKey = oManager.GenerateKey(enumFeature.eFeature34830A);

            Exception oEx = Assert.Throws<Exception>(() => oManager.GetDateFromKey(strKey));
            Assert.Equal("This key is not for distributor!", oEx.Message);
        }
    }
}
