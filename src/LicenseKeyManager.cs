using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Keysight.BenchVue.Common.Licensing
{
    public class LicenseKeyManager : ILicenseKeyManager
    {
        #region Members

        /// <summary>
        /// Feature code characters, stored as the seventh data character of a key; they must stay
        /// distinct for GetFeatureFromKey to tell features apart.
        /// </summary>
        const string m_strCode34830 = "J";
        const string m_strCode34832 = "X";
        const string m_strCode33503 = "Y";
        const string m_strCode33503_Distributor = "D";

        /// <summary>
        /// Seeded from the millisecond part of the current time, a value from 0 to 999.
        /// </summary>
        private Random m_random = new Random(DateTime.Now.Millisecond);
        /// <summary>
        /// Positions in the 32-character MD5 hex string whose characters become key data characters
        /// 7 to 15; every entry is below 32.
        /// </summary>
        private int[] m_arrMD5Locations = new int[] { 14, 31, 3, 29, 11, 17, 22, 26, 7 };
        /// <summary>
        /// A permutation of 0..15: key position i holds data character m_arrDigitLocations[i], and
        /// GetIndex reverses this when a key is read.
        /// </summary>
        private int[] m_arrDigitLocations = new int[] { 11, 13, 4, 8, 2, 7, 15, 10, 12, 0, 6, 14, 5, 9, 1, 3 };
        static private LicenseKeyManager m_oLKMInstance;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Private, so instances come only from Instance.
        /// </summary>
        private LicenseKeyManager() { }

        #endregion

        #region Public

        /// <summary>
        /// For demo or manufacture purpose
        /// </summary>
        static public ILicenseKeyManager Instance
        {
            // Creates the instance on the first read and returns that same object afterwards.
            get
            {
                if (m_oLKMInstance == null)
                {
                    m_oLKMInstance = new LicenseKeyManager();
                }
                return m_oLKMInstance;
            }
        }

        /// <summary>
        /// Generate a license key
        /// </summary>
        public string GenerateKey(enumFeature feature)
        {
            // Draws random numbers until the key avoids 0, O, 1 and I. After 100000 tries it stops
            // and returns the last key drawn, even if that key still contains one of them.
            bool blKeyGenerated = false;
            char[] arrKey = null;
            string s = null;
            int nDec = 0;
            int nTimes = 0;
            while (!blKeyGenerated)
            {
                // Values below 2000000000 fit in six base-36 characters, since 36^6 = 2176782336,
                // so DecToBase36 returns exactly six.
                nDec = m_random.Next(0, 2000000000);
                s = DecToBase36(nDec);

                arrKey = GenerateKeyChars(feature, s);
                blKeyGenerated = IsKeyGood(arrKey);
                nTimes++;
                if (nTimes == 100000)
                    break;
            }
            StringBuilder sb = new StringBuilder(20);
            for (int i = 0; i < 16; i++)
            {
                sb.Append(arrKey[i]);

                // A dash follows positions 3, 7 and 11, giving the 19-character form that
                // GetDateFromKey and GetFeatureFromKey require.
                if ((i + 1) % 4 == 0 && i != 15)
                    sb.Append('-');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Generate a license key based on a host id
        /// </summary>
        public string GenerateKey(enumFeature feature, string strHostID)
        {
            // The data comes from the host id instead of randomness, so the same host id and
            // feature give the same key. strHostID must have at least six characters.
            string s = null;
            char[] arrKey = null;

            s = strHostID.Substring(0, 6);
            // Each character moves two places along 0-9A-Z, wrapping after Z. A character outside
            // that alphabet has index -1 and lands on 1.
            s = ShiftString(s, 2);
            StringBuilder sb = new StringBuilder(6);

            foreach (char ch in s)
            {
                char chNew = ch;
                while (!IsKeyGood(chNew))
                {
                    chNew = ShiftString(chNew.ToString(), 1)[0];
                }
                sb.Append(chNew);
            }

            // Only the sixth data character changes, one place per try, in search of a key whose
            // MD5 sample avoids the excluded characters. After 36 tries the last key is used as
            // is.
            for (int i = 0; i < 36; i++)
            {
                arrKey = GenerateKeyChars(feature, sb.ToString());
                if (IsKeyGood(arrKey))
                    break;
                char ch = sb[5];
                sb.Replace(ch, ShiftString(ch.ToString(), 1)[0], 5, 1);
            }
            StringBuilder sb2 = new StringBuilder(20);
            for (int i = 0; i < 16; i++)
            {
                sb2.Append(arrKey[i]);

                if ((i + 1) % 4 == 0 && i != 15)
                    sb2.Append('-');
            }
            return sb2.ToString();
        }

        /// <summary>
        /// Validates the key against its MD5 sample and, for a distributor key, returns the date
        /// embedded when it was generated. Throws if the key is not 19 characters or the code is
        /// not the distributor one. Returns DateTime.MinValue when the check characters do not
        /// match.
        /// </summary>
        public DateTime GetDateFromKey(string strKey)
        {
            DateTime date = DateTime.MinValue;

            if (strKey.Length != 19)
                throw new System.Exception("License Key is invalid");

            strKey = strKey.Replace("-", "");

            //**********************************************************
            StringBuilder sbChar = new StringBuilder(7);
            int nIndex = -1;
            for (int i = 0; i < 7; i++)
            {
                // GetIndex finds where data character i was placed, undoing the permutation from
                // GenerateKeyChars.
                nIndex = GetIndex(m_arrDigitLocations, i);
                sbChar.Append(strKey[nIndex]);
            }

            //**********************************************************
            StringBuilder sbMD5Checking = new StringBuilder(9);
            nIndex = -1;
            for (int i = 0; i < 9; i++)
            {
                nIndex = GetIndex(m_arrDigitLocations, 7 + i);
                sbMD5Checking.Append(strKey[nIndex]);
            }

            //**********************************************************
            string strMd5Encode = Md5Encode(sbChar.ToString());
            StringBuilder sbMd5Checking2 = new StringBuilder(9);
            int nMd5Index = -1;

            for (int i = 0; i < 9; i++)
            {
                nMd5Index = m_arrMD5Locations[i];
                sbMd5Checking2.Append(strMd5Encode[nMd5Index]);
            }

            //**********************************************************
            if (sbMd5Checking2.ToString() == sbMD5Checking.ToString())
            {
                string c = sbChar[6].ToString();
                switch (c)
                {
                    case m_strCode33503_Distributor:
                        string strTemp = "";
                        // Data characters 2 to 5 hold the date in base 36, as written by
                        // GenerateKeyChars.
                        for (int i = 2; i < 6; i++)
                        {
                            strTemp += sbChar[i].ToString();
                        }
                        string s = Base36ToDec(strTemp).ToString();
                        // ddMMyy as an integer loses its leading zero when the day is below 10, so
                        // it is padded back to six digits before parsing.
                        for (; s.Length < 6; )
                        {
                            s = "0" + s;
                        }
                        date = ExtractDateFromString(s);
                        break;
                    default:
                        throw new System.Exception("This key is not for distributor!");
                }
            }
            return date;
        }

        /// <summary>
        /// Uses the same decoding and MD5 check as GetDateFromKey, but a wrong length, a failed
        /// check or an unknown code all give eInvalid instead of an exception.
        /// </summary>
        public enumFeature GetFeatureFromKey(string strKey)
        {
            if (strKey.Length != 19)
                return enumFeature.eInvalid;

            strKey = strKey.Replace("-", "");

            //**********************************************************
            StringBuilder sbChar = new StringBuilder(7);
            int nIndex = -1;
            for (int i = 0; i < 7; i++)
            {
                nIndex = GetIndex(m_arrDigitLocations, i);
                sbChar.Append(strKey[nIndex]);
            }

            //**********************************************************
            StringBuilder sbMD5Checking = new StringBuilder(9);
            nIndex = -1;
            for (int i = 0; i < 9; i++)
            {
                nIndex = GetIndex(m_arrDigitLocations, 7 + i);
                sbMD5Checking.Append(strKey[nIndex]);
            }

            //**********************************************************
            string strMd5Encode = Md5Encode(sbChar.ToString());
            StringBuilder sbMd5Checking2 = new StringBuilder(9);
            int nMd5Index = -1;

            for (int i = 0; i < 9; i++)
            {
                nMd5Index = m_arrMD5Locations[i];
                sbMd5Checking2.Append(strMd5Encode[nMd5Index]);
            }

            //**********************************************************
            enumFeature feature = enumFeature.eInvalid;
            if (sbMd5Checking2.ToString() == sbMD5Checking.ToString())
            {
                string c = sbChar[6].ToString();
                switch (c)
                {
                    case m_strCode34830:
                        feature = enumFeature.eFeature34830A;
                        break;
                    case m_strCode34832:
                        feature = enumFeature.eFeature34832A;
                        break;
                    case m_strCode33503:
                        feature = enumFeature.eFeature33503A;
                        break;
                    case m_strCode33503_Distributor:
                        feature = enumFeature.eFeature33503A_Distributor;
                        break;
                }
            }
            return feature;
        }

        public enumFeature GetFeatureFromKeyFast(string strKey)
        {
            // Reads only the feature code and skips the MD5 check. In the dashed form, index 12 is
            // undashed position 10, and m_arrDigitLocations[10] is 6, the code's data position.
            // Needs a key of at least 13 characters.
            string c = strKey[12].ToString();
            enumFeature feature = enumFeature.eInvalid;
            if (m_strCode34830 == c)
            {
                feature = enumFeature.eFeature34830A;
            }
            else if (m_strCode34832 == c)
            {
                feature = enumFeature.eFeature34832A;
            }
            // The four codes differ, so at most one branch across both chains matches.
            if (m_strCode33503 == c)
            {
                feature = enumFeature.eFeature33503A;
            }
            else if (m_strCode33503_Distributor == c)
            {
                feature = enumFeature.eFeature33503A_Distributor;
            }
            return feature;
        }

        #endregion

        #region Private

        /// <summary>
        /// Rejects 0, O, 1 and I; only uppercase letters are checked, so o and i pass.
        /// </summary>
        private bool IsKeyGood(char ch)
        {
            bool blValid = true;
            switch (ch)
            {
                case '0':
                case 'O':
                case '1':
                case 'I':
                    blValid = false;
                    break;
                default:
                    break;
            }
            return blValid;
        }
        /// <summary>
        /// String form of the same test, used on the six host-derived characters.
        /// </summary>
        private bool IsKeyGood(string strKey)
        {
            bool blValid = true;
            if (strKey.Contains("O") || strKey.Contains("0") || strKey.Contains("1") || strKey.Contains("I"))
            {
                blValid = false;
            }
            return blValid;
        }
        /// <summary>
        /// Stops at the first excluded character found anywhere in the key.
        /// </summary>
        private bool IsKeyGood(char[] arrKey)
        {
            bool blValid = true;
            foreach (char ch in arrKey)
            {
                switch (ch)
                {
                    case '0':
                    case 'O':
                    case '1':
                    case 'I':
                        blValid = false;
                        break;
                    default:
                        break;
                }
                if (!blValid)
                    break;
            }
            return blValid;
        }
        private string CreateDateString()
        {
            // The invariant culture keeps the digits and their order independent of machine
            // settings.
            string s = DateTime.Today.ToString("ddMMyy", CultureInfo.InvariantCulture);
            return s;
        }

        private DateTime ExtractDateFromString(string str)
        {
            // Throws FormatException when str is not a valid ddMMyy date.
            return DateTime.ParseExact(str, "ddMMyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// str must hold at least six characters. Ordinary features append their code to those six.
        /// The distributor variant keeps the last two, then adds four base-36 date characters and
        /// D. Any ddMMyy value is below 36^4 = 1679616, so its six-character base-36 form starts
        /// with two zeros, and dropping them loses nothing.
        /// </summary>
        private char[] GenerateKeyChars(enumFeature feature, string str)
        {
            char[] arrKey;

            switch (feature)
            {
                case enumFeature.eFeature34830A:
                    str += m_strCode34830;
                    break;
                case enumFeature.eFeature34832A:
                    str += m_strCode34832;
                    break;
                case enumFeature.eFeature33503A:
                    str += m_strCode33503;
                    break;
                case enumFeature.eFeature33503A_Distributor:
                    string s1 = CreateDateString();
                    int nDec = int.Parse(s1);
                    string s2 = DecToBase36(nDec);
                    str = str.Remove(0, 4) + s2.Remove(0, 2) + m_strCode33503_Distributor;
                    break;
                default:
                    throw new System.Exception("Parameter " + feature.ToString() + " is invalid");
            }

            arrKey = new char[16];
            for (int i = 0; i < 7; i++)
            {
                arrKey[i] = str[i];
            }
            // The MD5 covers all of str, which at this point is exactly the seven data characters.
            string strEnc = Md5Encode(str);
            int nIndex = -1;
            for (int i = 0; i < 9; i++)
            {
                nIndex = m_arrMD5Locations[i];
                arrKey[i + 7] = strEnc[nIndex];
            }

            //**********************************************
            char[] newKey = new char[16];
            nIndex = -1;
            // Applies the position permutation, so the data and check characters end up
            // interleaved in the final key.
            for (int i = 0; i < 16; i++)
            {
                nIndex = m_arrDigitLocations[i];
                newKey[i] = arrKey[nIndex];
            }
            return newKey;
        }

        /// <summary>
        /// Shifts each character |shiftNum| places along 0-9A-Z, wrapping modulo 36; for example, Z
        /// shifted by 2 becomes 1.
        /// </summary>
        private string ShiftString(string strHostID, int shiftNum)
        {
            StringBuilder sb = new StringBuilder(10);
            const string str36 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            int c = -1;
            shiftNum = Math.Abs(shiftNum);

            for (int i = 0; i < strHostID.Length; i++)
            {
                c = str36.IndexOf(strHostID[i]);
                c += shiftNum;
                c %= 36;
                sb.Append(str36[c]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Linear search that returns the first position of nVal, or -1 if it is absent. For the
        /// digit-location permutation, every value 0..15 is found.
        /// </summary>
        private int GetIndex(int[] arr, int nVal)
        {
            int i = 0;
            for (; i < arr.Length; i++)
            {
                if (arr[i] == nVal)
                    break;
            }
            if (i == arr.Length)
                i = -1;
            return i;
        }

        /// <summary>
        /// Writes nDecNum in base 36, uppercase, left-padded with zeros to at least six characters;
        /// zero or a negative value gives 000000. Example: 1295 = 35*36 + 35 gives ZZ, padded to
        /// 0000ZZ.
        /// </summary>
        private string DecToBase36(int nDecNum)
        {
            string str = @"";
            string b36 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            char[] cList = b36.ToCharArray();
            while (nDecNum > 0)
            {
                str = cList[(nDecNum % 36)].ToString() + str;

                nDecNum = (nDecNum / 36);
            }

            for (; str.Length < 6; )
            {
                str = "0" + str;
            }
            return str;
        }

        /// <summary>
        /// Sums each character's value times 36 to the power of its position from the right,
        /// ignoring case, so 00ZZ gives 1295. A character outside 0-9A-Z counts as -1.
        /// </summary>
        private int Base36ToDec(string strB36)
        {
            string b36 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            strB36 = strB36.ToUpper();
            char[] ch = strB36.ToCharArray();
            Array.Reverse(ch);
            int decSum = 0;
            for (int i = 0; i < strB36.Length; i++)
            {
                int a = b36.IndexOf(ch[i]);
                decSum += a * (int)Math.Pow(36, i);
            }
            return decSum;
        }

        /// <summary>
        /// Returns the MD5 of str as 32 uppercase hex digits without dashes, which is why every
        /// m_arrMD5Locations entry must be below 32.
        /// </summary>
        private string Md5Encode(string str)
        {
            MD5 x = new MD5CryptoServiceProvider();
            byte[] bytValue = Encoding.Default.GetBytes(str);
            byte[] bytHash = x.ComputeHash(bytValue);
            return BitConverter.ToString(bytHash).Replace("-", "");
        }

        #endregion
    }
}
