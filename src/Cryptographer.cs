/*
 * Turns four machine-identification strings into one scrambled string of hex digits, parses such a
 * string back, and derives a SHA-1 name for per-feature files. Encrypt packs each input with
 * PackToHex, which writes the payload followed by a one-digit length. It joins token, motherboard,
 * a CPU-id check field and BIOS in that order. Scramble then rotates each digit's bits and swaps
 * positions under a random four-part key, which it stores as the first and last characters.
 * Decrypt reverses this: UnScramble recovers the key from the ends, then the fields are read from
 * the right by their length digits, and the check field is compared with a serial number the
 * caller supplies. The hex flag chosen at construction must match between the instance that packs
 * and the one that unpacks. Failures are reported through the shared Error and ErrorMessage state,
 * and the conversion helpers write to that same state.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Keysight.BenchVue.Common.Licensing
{
    /// <summary>
    /// Contains functions to encrypt and decrypt
    /// licensing information
    /// </summary>
    internal class Cryptographer
    {

        /// <summary>
        /// Set by Decrypt and by any conversion helper that meets an out-of-range value. Decrypt
        /// clears it only at its own start, so a flag raised during Encrypt stays visible until the
        /// next Decrypt.
        /// </summary>
        private bool bDecryptErr;
        /// <summary>
        /// Message for the most recent failure; reset to null at the start of each Decrypt.
        /// </summary>
        private string strDecryptErr;
        /// <summary>
        /// Holds the last value produced by RandomToken; each read of that property overwrites it.
        /// </summary>
        private string strRandomToken;
        /// <summary>
        /// Selects the packing alphabet. False maps digits, A and a few punctuation marks onto hex
        /// digits; true keeps only hex digits. Only the constructor sets it.
        /// </summary>
        private bool m_bHexFlag;
        /// <summary>
        /// One generator per instance, used for tokens, scramble keys and the CPU-id check offset.
        /// </summary>
        private Random oRand = new System.Random();

        public Cryptographer() { }

        public Cryptographer(bool bHexFlag)
        {
            m_bHexFlag = bHexFlag;
        }

        public bool Error { get { return bDecryptErr; } }

        public string ErrorMessage { get { return strDecryptErr; } }

        /// <summary>
        /// Builds a fresh string of 3 to 6 decimal digits. Next(4) adds 0 to 3 digits to a base of
        /// three, and each digit comes from Next(10). For example, nLength = 2 yields five digits
        /// such as 40917.
        /// </summary>
        public string RandomToken
        {
            get
            {
                strRandomToken = "";
                int nLength = oRand.Next(4);
                while (strRandomToken.Length < (nLength + 3))
                {
                    string strNewToken = IntToHex(oRand.Next(10));
                    // A zero drawn as the first digit is redrawn rather than appended, so the
                    // token never starts with 0.
                    if (strRandomToken.Length == 0 && strNewToken == "0")
                        continue;
                    strRandomToken += strNewToken;
                }
                return strRandomToken;
            }
        }


        /// <summary>
        /// Returns key2 + scrambled payload + key1. The payload order token, motherboard, check,
        /// BIOS must match Decrypt, which reads fields from the right: BIOS comes out as strParam1,
        /// motherboard as strParam2 and token as strToken. PackToHex cuts each input to 15
        /// characters, and a null input becomes the single length digit 0.
        /// </summary>
        public string Encrypt(string bios, string motherBoard, string cpuid, string token)
        {
            // now generate the HEX strings of each piece of the system identification
            // serial number information.
            string strSerialNumberCheck = BuildSerialNumberCheck(cpuid);
            // Every PackToHex result has at least one character, so this string is at least four
            // characters long, which keeps Scramble's backward swaps inside the array.
            string strEncryptString = PackToHex(token) + PackToHex(motherBoard) + PackToHex(strSerialNumberCheck) + PackToHex(bios);

            // build the key hash array used to scramble the above encrypted string.
            int[] arrScrambleKey = new int[4];
            // Each key part is 0..3 and sets a bit rotation and a swap distance of 1..4 in
            // Scramble. Because the parts are random, the same inputs scramble differently on each
            // call.
            arrScrambleKey[0] = oRand.Next(4);
            arrScrambleKey[1] = oRand.Next(4);
            arrScrambleKey[2] = oRand.Next(4);
            arrScrambleKey[3] = oRand.Next(4);

            return Scramble(strEncryptString, arrScrambleKey);
        }

        /// <summary>
        /// Fills the ref outputs from a string produced by Encrypt and the caller's serial number,
        /// or sets Error and ErrorMessage and returns early. Outputs assigned before a failing
        /// check keep their new values.
        /// </summary>
        public void Decrypt(string strInput, ref string strParam1, ref string strParam2, ref string strToken, string strSerialNumber)
        {
            bDecryptErr = false;
            strDecryptErr = null;
            int temp = 0;
            try
            {
                // unscramble the input string.
                strInput = UnScramble(strInput);
                // UnScramble returns null for input shorter than two characters, and also for a
                // string of exactly two characters, whose body is empty.
                if (strInput == null)
                {
                    bDecryptErr = true;
                    strDecryptErr = "Parameter Decryption Failure";
                    return;
                }
                // nIndex always points at a length digit, and each field's payload is the temp
                // characters immediately to its left.
                int nIndex = strInput.Length - 1;
                if (nIndex < 1)
                {
                    bDecryptErr = true;
                    strDecryptErr = "Parameter Decryption Failure";
                    return;
                }

                // Example: a tail of 1233 reads length 3 and payload 123, and the next length
                // digit sits one position before that payload.
                temp = HexToInt(strInput.Substring(nIndex, 1));
                // HexToInt never returns a negative value, so the nIndex < temp test is what stops
                // a length from reaching past the start of the string.
                if (temp < 0 || nIndex < temp)
                {
                    bDecryptErr = true;
                    strDecryptErr = "Parameter Decryption Failure";
                    return;
                }
                strParam1 = UnpackFromHex(strInput.Substring(nIndex - temp, temp));
                nIndex = nIndex - temp - 1;
                if (nIndex < 1)
                {
                    bDecryptErr = true;
                    strDecryptErr = "Parameter Decryption Failure";
                    return;
                }

                temp = HexToInt(strInput.Substring(nIndex, 1));
                if (temp < 0 || nIndex < temp)
                {
                    bDecryptErr = true;
                    strDecryptErr = "Parameter Decryption Failure";
                    return;
                }
                // The second field from the right is the CPU-id check written by
                // BuildSerialNumberCheck.
                string strVerifyCode = UnpackFromHex(strInput.Substring(nIndex - temp, temp));
                nIndex = nIndex - temp - 1;
                if (nIndex < 1)
                {
                    bDecryptErr = true;
                    strDecryptErr = "Parameter Decryption Failure";
                    return;
                }

                temp = HexToInt(strInput.Substring(nIndex, 1));
                if (temp < 0 || nIndex < temp)
                {
                    bDecryptErr = true;
                    strDecryptErr = "Parameter Decryption Failure";
                    return;
                }
                // The check runs before the motherboard field is unpacked. A serial-number
                // mismatch therefore leaves strParam2 and strToken untouched while strParam1 is
                // already set.
                if (!VerifySerialNumberCheck(strVerifyCode, strSerialNumber))
                {
                    bDecryptErr = true;
                    strDecryptErr = "Serial Number Verification Failure";
                    return;
                }
                strParam2 = UnpackFromHex(strInput.Substring(nIndex - temp, temp));
                nIndex = nIndex - temp - 1;

                temp = HexToInt(strInput.Substring(nIndex, 1));
                // The token is the leftmost field, so its length digit must sit exactly at index
                // temp with nothing left over. Any other value means extra or missing characters.
                if (nIndex < 1 || temp < 0 || nIndex != temp)
                {
                    bDecryptErr = true;
                    strDecryptErr = "Parameter Unpack Failure";
                    return;
                }
                strToken = UnpackFromHex(strInput.Substring((nIndex - temp), temp));
            }
            catch (Exception oEx)
            {
                // Substring throws when the index arithmetic goes below zero, for example after a
                // third field that starts at index 0. The exception message is stored here instead
                // of being rethrown.
                bDecryptErr = true;
                strDecryptErr = oEx.Message;
            }
        }

        /// <summary>
        /// Hashes the three hardware strings and the lower-cased feature name, joined without
        /// separators. The same machine and feature always give the same 49-character name: 20
        /// SHA-1 bytes as 40 uppercase hex digits with a dash after every fourth digit. Feature
        /// must not be null, since ToLower is called on it.
        /// </summary>
        public string GetUniqueFileName(string bios, string motherBoard, string cpuid, string Feature)
        {
            return GetHash(bios + motherBoard + cpuid + Feature.ToLower());
        }

        private string GetHash(string s)
        {
            SHA1 sha = new SHA1CryptoServiceProvider();
            // ASCIIEncoding replaces non-ASCII characters with '?', so inputs that differ only in
            // such characters hash alike.
            ASCIIEncoding enc = new ASCIIEncoding();
            byte[] data = enc.GetBytes(s);
            byte[] result = sha.ComputeHash(data);
            return GetHexString(result);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, high nibble first, and inserts a dash
        /// after every second byte except the last. For example, bytes 1F A0 05 give 1FA0-05.
        /// </summary>
        private string GetHexString(byte[] bt)
        {
            string s = string.Empty;
            for (int i = 0; i < bt.Length; i++)
            {
                byte b = bt[i];
                int n, n1, n2;
                n = b;
                // n2 is the low nibble and n1 the high one; values 10..15 become the letters A..F.
                n2 = n & 0x0F;
                n1 = (n >> 4) & 0x0F;

                if (n1 > 9)
                    s += ((char)(n1 - 10 + 'A')).ToString();
                else
                    s += n1.ToString();

                if (n2 > 9)
                    s += ((char)(n2 - 10 + 'A')).ToString();
                else
                    s += n2.ToString();

                if (i + 1 != bt.Length && (i + 1) % 2 == 0)
                    s += "-";
            }
            return s;
        }

        #region Private Implementation

        /// <summary>
        /// Makes two passes over hex digits, both driven by the four key parts, then packs the
        /// parts into two hex digits placed around the result. Every character must be a hex digit,
        /// and the key parts must be 0..3. Example key [2,1,3,0]: key1 = 2 + 1*4 = 6 and key2 = 3 +
        /// 0*4 = 3, so the output is 3, the scrambled body, then 6.
        /// </summary>
        private string Scramble(string strInput, int[] arrScrambleKey)
        {
            // Two 0..3 parts fit into one 0..15 value as low + high*4. A sum of 15 goes through
            // IntToHex's default branch, which returns F but also sets the error flag.
            string strHexKey1 = IntToHex(arrScrambleKey[0] + (arrScrambleKey[1] * 4));
            string strHexKey2 = IntToHex(arrScrambleKey[2] + (arrScrambleKey[3] * 4));
            char[] arrInput = strInput.ToCharArray();
            int nLength = arrInput.GetUpperBound(0) + 1;
            char chTemp;
            int nIndex;
            // Starting at -1 makes even positions rotate right and odd positions rotate left;
            // UnScramble starts at +1 to do the opposite.
            int nSign = -1;
            int nRightShift, nLeftShift, nCombineChar;
            // shift characters to the left or to the right by a key value
            for (int i = 0; i < nLength; i++)
            {
                // The shift amount for position i is key part (i+2)%4, so it cycles through parts
                // 2, 3, 0, 1.
                int nShiftValue = arrScrambleKey[(i + 2) % 4];
                int nChar = CharToInt(arrInput[i]);
                // Within 4 bits, (c << s) % 16 + (c >> (4 - s)) is a left rotation by s, and the
                // else branch is a right rotation. Example: c = 11 (1011) rotated right with s = 1
                // gives 5 + 8 = 13 (1101). With s = 0, c is unchanged.
                if (nSign == 1)
                {
                    nRightShift = (nChar << nShiftValue) % 16;
                    nLeftShift = (nChar >> (4 - nShiftValue));
                }
                else
                {
                    nRightShift = nChar >> nShiftValue;
                    nLeftShift = (nChar << (4 - nShiftValue)) % 16;
                }
                nSign *= -1;
                nCombineChar = nRightShift + nLeftShift;
                arrInput[i] = IntToChar(nCombineChar);
            }
            // shuffle
            nSign = 1;
            for (int i = 0; i < nLength; i++)
            {
                // Position i swaps with a partner 1..4 steps ahead (even i) or behind (odd i); the
                // distance is key part i%4 plus one. Indices past the end wrap with modulo, and
                // negative ones wrap by adding nLength.
                nIndex = i + (((arrScrambleKey[i % 4]) + 1) * nSign);
                if (nIndex >= nLength)
                    nIndex %= nLength;
                if (nIndex < 0)
                    nIndex = nLength + nIndex;
                nSign *= -1;

                chTemp = arrInput[i];
                arrInput[i] = arrInput[nIndex];
                arrInput[nIndex] = chTemp;
            }
            // The higher key pair leads and the lower pair trails; UnScramble reads them back from
            // these exact ends.
            string strOutput = strHexKey2;
            for (int i = 0; i < nLength; i++)
            {
                strOutput += arrInput[i].ToString();
            }
            strOutput += strHexKey1;
            return strOutput;
        }
        /// <summary>
        /// Inverse of Scramble. It reads the key from the first and last characters, undoes the
        /// swaps in reverse order, then undoes the rotations.
        /// </summary>
        private string UnScramble(string strInput)
        {
            if (strInput == null || strInput.Length < 2)
                return null;
            char[] arrInput = strInput.ToCharArray(1, strInput.Length - 2);
            string strHexKey = strInput.Substring(0, 1);
            string strHexKey1 = strInput.Substring((strInput.Length - 1), 1);

            int[] arrScrambleKey = new int[4];
            int nHexKey1 = HexToInt(strHexKey1);
            int nHexKey2 = HexToInt(strHexKey);
            // Splits each key digit back into low = v % 4 and high = v / 4. With digit 6, part 0
            // is 2 and part 1 is 1. A non-hex end character reads as 15 through HexToInt.
            arrScrambleKey[0] = nHexKey1 % 4;
            arrScrambleKey[1] = nHexKey1 / 4;
            arrScrambleKey[2] = nHexKey2 % 4;
            arrScrambleKey[3] = nHexKey2 / 4;

            char chTemp;
            int nIndex;
            int nLength = arrInput.GetUpperBound(0) + 1;
            int nSign = 1;
            // The forward pass used sign +1 at even positions and -1 at odd ones. Starting from
            // the last index, the sign must match that index's parity, hence -1 when the length is
            // even.
            if (nLength % 2 == 0)
                nSign = -1;

            // unshuffle
            for (int i = nLength - 1; i >= 0; i--)
            {
                // Replaying the same swaps from the last position back to the first restores the
                // original order, since each swap is its own inverse.
                nIndex = i + (((arrScrambleKey[i % 4]) + 1) * nSign);
                if (nIndex >= nLength)
                    nIndex %= nLength;
                if (nIndex < 0)
                    nIndex = nLength + nIndex;
                nSign *= -1;

                chTemp = arrInput[i];
                arrInput[i] = arrInput[nIndex];
                arrInput[nIndex] = chTemp;
            }

            // shift bits characters to the left or to the right
            nSign = 1;
            int nRightShift, nLeftShift, nCombineChar;
            // Rotation directions are the reverse of Scramble's: even positions rotate left here,
            // undoing their earlier right rotation.
            for (int i = 0; i < nLength; i++)
            {
                int nShiftValue = arrScrambleKey[(i + 2) % 4];
                int nChar = CharToInt(arrInput[i]);
                if (nSign == 1)
                {
                    nRightShift = (nChar << nShiftValue) % 16;
                    nLeftShift = (nChar >> (4 - nShiftValue));
                }
                else
                {
                    nRightShift = nChar >> nShiftValue;
                    nLeftShift = (nChar << (4 - nShiftValue)) % 16;
                }
                nSign *= -1;
                nCombineChar = nRightShift + nLeftShift;
                arrInput[i] = IntToChar(nCombineChar);
            }
            // Because the result starts as null, an empty body returns null, which Decrypt treats
            // as failure.
            string strReturnValue = null;
            for (int i = 0; i < nLength; i++)
                strReturnValue += arrInput[i].ToString();
            return strReturnValue;
        }

        /// <summary>
        /// Returns the encoded characters followed by one digit giving their count. For example,
        /// 12.5 in the default alphabet becomes 12D5 plus 4, i.e. 12D54. Null and empty input both
        /// give 0.
        /// </summary>
        private string PackToHex(string strInput)
        {
            if (strInput == null)
                return ("0");
            // Capping at 15 keeps the count within one hex digit. A count of exactly 15 comes back
            // from IntToHex as F with the error flag set.
            if (strInput.Length > 15)
                strInput = strInput.Substring(0, 15);
            string strReturnValue = null;
            char[] arrInput = strInput.ToCharArray();

            // Default alphabet: digits pass through, A and a stay A, the marks - + . , ' become B
            // to F, and every other character becomes G. The output is therefore as long as the
            // input.
            if (!m_bHexFlag)
            {
                for (int i = 0; i < arrInput.GetLength(0); i++)
                {
                    char chCode = arrInput[i];
                    switch (chCode)
                    {
                        case '0':
                            strReturnValue += "0";
                            break;
                        case '1':
                            strReturnValue += "1";
                            break;
                        case '2':
                            strReturnValue += "2";
                            break;
                        case '3':
                            strReturnValue += "3";
                            break;
                        case '4':
                            strReturnValue += "4";
                            break;
                        case '5':
                            strReturnValue += "5";
                            break;
                        case '6':
                            strReturnValue += "6";
                            break;
                        case '7':
                            strReturnValue += "7";
                            break;
                        case '8':
                            strReturnValue += "8";
                            break;
                        case '9':
                            strReturnValue += "9";
                            break;
                        case 'A':
                        case 'a':
                            strReturnValue += "A";
                            break;
                        case '-':
                            strReturnValue += "B";
                            break;
                        case '+':
                            strReturnValue += "C";
                            break;
                        case '.':
                            strReturnValue += "D";
                            break;
                        case ',':
                            strReturnValue += "E";
                            break;
                        case '\'':
                            strReturnValue += "F";
                            break;
                        case '(':
                        case ')':
                        case '*':
                        case '/':
                        case ':':
                        case ';':
                        case '<':
                        case '=':
                        case '>':
                        case '?':
                        case '@':
                        default:
                            {
                                // A character code modulo 2 is 0 or 1, so this branch appends G
                                // for every character that reaches it.
                                int nTemp = Convert.ToInt16(arrInput[i]) % 2;
                                if ((nTemp == 0) || (nTemp == 1))
                                    strReturnValue += "G";
                                break;
                            }
                    }										// end of switch
                }											// end of for loop
            }												// end of if loop
            else
            {
                // Hex alphabet: only hex digits are kept, upper-cased, and every other character
                // is dropped, so the count digit can be smaller than the input length.
                for (int i = 0; i < arrInput.GetLength(0); i++)
                {
                    char chCode = arrInput[i];
                    switch (chCode)
                    {
                        case ':':
                        case ';':
                        case '<':
                        case '=':
                        case '>':
                        case '?':
                        case '@':
                            break;

                        case '0':
                            strReturnValue += "0";
                            break;
                        case '1':
                            strReturnValue += "1";
                            break;
                        case '2':
                            strReturnValue += "2";
                            break;
                        case '3':
                            strReturnValue += "3";
                            break;
                        case '4':
                            strReturnValue += "4";
                            break;
                        case '5':
                            strReturnValue += "5";
                            break;
                        case '6':
                            strReturnValue += "6";
                            break;
                        case '7':
                            strReturnValue += "7";
                            break;
                        case '8':
                            strReturnValue += "8";
                            break;
                        case '9':
                            strReturnValue += "9";
                            break;
                        case 'A':
                        case 'a':
                            strReturnValue += "A";
                            break;
                        case 'B':
                        case 'b':
                            strReturnValue += "B";
                            break;
                        case 'C':
                        case 'c':
                            strReturnValue += "C";
                            break;
                        case 'D':
                        case 'd':
                            strReturnValue += "D";
                            break;
                        case 'E':
                        case 'e':
                            strReturnValue += "E";
                            break;
                        case 'F':
                        case 'f':
                            strReturnValue += "F";
                            break;
                        default:
                            break;
                    }										// end of switch
                }											// end of for loop
            }
            // IntToHex(string) counts the encoded characters, not the input ones. An empty result
            // is still null, which it maps to 0.
            strReturnValue += IntToHex(strReturnValue);
            return strReturnValue;
        }

        // Unpacks a hex string into a text string
        private String UnpackFromHex(String oString)
        {
            // Reverses PackToHex's mapping for the same flag; characters PackToHex cannot restore,
            // such as G, come back as '?'. Returns null for null input and also for an empty
            // string, because the result is built up from null.
            if (oString == null)
                return null;
            String oReturnValue = null;
            char[] aInput = oString.ToCharArray();
            // Default alphabet: B to F turn back into - + . , ', A stays A, and G or any other
            // character becomes '?'.
            if (!m_bHexFlag)
            {
                for (int i = 0; i < aInput.GetLength(0); i++)
                {
                    char chCode = aInput[i];
                    switch (chCode)
                    {
                        case '0':
                            oReturnValue = oReturnValue + "0";
                            break;
                        case '1':
                            oReturnValue = oReturnValue + "1";
                            break;
                        case '2':
                            oReturnValue = oReturnValue + "2";
                            break;
                        case '3':
                            oReturnValue = oReturnValue + "3";
                            break;
                        case '4':
                            oReturnValue = oReturnValue + "4";
                            break;
                        case '5':
                            oReturnValue = oReturnValue + "5";
                            break;
                        case '6':
                            oReturnValue = oReturnValue + "6";
                            break;
                        case '7':
                            oReturnValue = oReturnValue + "7";
                            break;
                        case '8':
                            oReturnValue = oReturnValue + "8";
                            break;
                        case '9':
                            oReturnValue = oReturnValue + "9";
                            break;
                        case 'A':
                        case 'a':
                            oReturnValue = oReturnValue + "A";
                            break;
                        case 'B':
                        case 'b':
                            oReturnValue = oReturnValue + "-";
                            break;
                        case 'C':
                        case 'c':
                            oReturnValue = oReturnValue + "+";
                            break;
                        case 'D':
                        case 'd':
                            oReturnValue = oReturnValue + ".";
                            break;
                        case 'E':
                        case 'e':
                            oReturnValue = oReturnValue + ",";
                            break;
                        case 'F':
                        case 'f':
                            oReturnValue = oReturnValue + "'";
                            break;
                        case ':':
                        case ';':
                        case '<':
                        case '=':
                        case '>':
                        case '?':
                        case '@':
                        default:
                            oReturnValue = oReturnValue + "?";
                            break;
                    }										// end of switch
                }											// end of for loop
            }												// end of if loop
            else
            {
                // Hex alphabet: hex digits are upper-cased and anything else becomes '?'.
                for (int i = 0; i < aInput.GetLength(0); i++)
                {
                    char chCode = aInput[i];
                    switch (chCode)
                    {
                        case '0':
                            oReturnValue = oReturnValue + "0";
                            break;
                        case '1':
                            oReturnValue = oReturnValue + "1";
                            break;
                        case '2':
                            oReturnValue = oReturnValue + "2";
                            break;
                        case '3':
                            oReturnValue = oReturnValue + "3";
                            break;
                        case '4':
                            oReturnValue = oReturnValue + "4";
                            break;
                        case '5':
                            oReturnValue = oReturnValue + "5";
                            break;
                        case '6':
                            oReturnValue = oReturnValue + "6";
                            break;
                        case '7':
                            oReturnValue = oReturnValue + "7";
                            break;
                        case '8':
                            oReturnValue = oReturnValue + "8";
                            break;
                        case '9':
                            oReturnValue = oReturnValue + "9";
                            break;
                        case 'A':
                        case 'a':
                            oReturnValue = oReturnValue + "A";
                            break;
                        case 'B':
                        case 'b':
                            oReturnValue = oReturnValue + "B";
                            break;
                        case 'C':
                        case 'c':
                            oReturnValue = oReturnValue + "C";
                            break;
                        case 'D':
                        case 'd':
                            oReturnValue = oReturnValue + "D";
                            break;
                        case 'E':
                        case 'e':
                            oReturnValue = oReturnValue + "E";
                            break;
                        case 'F':
                        case 'f':
                            oReturnValue = oReturnValue + "F";
                            break;
                        case ':':
                        case ';':
                        case '<':
                        case '=':
                        case '>':
                        case '?':
                        case '@':
                        default:
                            oReturnValue = oReturnValue + "?";
                            break;
                    }										// end of switch
                }											// end of for loop
            }
            return oReturnValue;
        }


        /// <summary>
        /// Gives the length of strInput as one hex digit, counting null as length zero.
        /// </summary>
        private string IntToHex(string strInput)
        {
            if (strInput == null)
                return "0";
            return IntToHex(strInput.Length);
        }

        /// <summary>
        /// Maps 0..14 to one hex digit. Any other value, 15 included, returns F and sets the shared
        /// error flag, even when called from Encrypt.
        /// </summary>
        private string IntToHex(int nLength)
        {
            switch (nLength)
            {
                case 0:
                    return "0";
                case 1:
                    return "1";
                case 2:
                    return "2";
                case 3:
                    return "3";
                case 4:
                    return "4";
                case 5:
                    return "5";
                case 6:
                    return "6";
                case 7:
                    return "7";
                case 8:
                    return "8";
                case 9:
                    return "9";
                case 10:
                    return "A";
                case 11:
                    return "B";
                case 12:
                    return "C";
                case 13:
                    return "D";
                case 14:
                    return "E";
                default:
                    bDecryptErr = true;
                    strDecryptErr = "Conversion Error";
                    return "F";
            }
        }

        /// <summary>
        /// Reads one hex digit, case-insensitively. Any other character, including the G written by
        /// PackToHex's default alphabet, returns 15 and sets the error flag, so Scramble turns it
        /// into F.
        /// </summary>
        private int CharToInt(char chChar)
        {
            switch (chChar)
            {
                case '0':
                    return 0;
                case '1':
                    return 1;
                case '2':
                    return 2;
                case '3':
                    return 3;
                case '4':
                    return 4;
                case '5':
                    return 5;
                case '6':
                    return 6;
                case '7':
                    return 7;
                case '8':
                    return 8;
                case '9':
                    return 9;
                case 'A':
                case 'a':
                    return 10;
                case 'B':
                case 'b':
                    return 11;
                case 'C':
                case 'c':
                    return 12;
                case 'D':
                case 'd':
                    return 13;
                case 'E':
                case 'e':
                    return 14;
                case 'F':
                case 'f':
                    return 15;
                default:
                    bDecryptErr = true;
                    strDecryptErr = "Conversion Error";
                    return 15;
            }
        }

        /// <summary>
        /// Turns 0..15 into one uppercase hex digit; other values give F and set the error flag.
        /// </summary>
        private char IntToChar(int nChar)
        {
            switch (nChar)
            {
                case 0:
                    return '0';
                case 1:
                    return '1';
                case 2:
                    return '2';
                case 3:
                    return '3';
                case 4:
                    return '4';
                case 5:
                    return '5';
                case 6:
                    return '6';
                case 7:
                    return '7';
                case 8:
                    return '8';
                case 9:
                    return '9';
                case 10:
                    return 'A';
                case 11:
                    return 'B';
                case 12:
                    return 'C';
                case 13:
                    return 'D';
                case 14:
                    return 'E';
                case 15:
                    return 'F';
                default:
                    bDecryptErr = true;
                    strDecryptErr = "Conversion Error";
                    return 'F';
            }
        }

        /// <summary>
        /// Unlike CharToInt, this never touches the error flag. Every string that is not a single
        /// 0-9, A-E or a-e yields 15, including F, null, empty or longer text.
        /// </summary>
        private int HexToInt(string strInput)
        {
            switch (strInput)
            {
                case "0":
                    return 0;
                case "1":
                    return 1;
                case "2":
                    return 2;
                case "3":
                    return 3;
                case "4":
                    return 4;
                case "5":
                    return 5;
                case "6":
                    return 6;
                case "7":
                    return 7;
                case "8":
                    return 8;
                case "9":
                    return 9;
                case "A":
                case "a":
                    return 10;
                case "B":
                case "b":
                    return 11;
                case "C":
                case "c":
                    return 12;
                case "D":
                case "d":
                    return 13;
                case "E":
                case "e":
                    return 14;
                default:
                    return 15;
            }
        }

        /// <summary>
        /// Builds an offset digit plus PackToHex of two characters: the one nOffset+1 places from
        /// the end, and the last one. nOffset is random in 1..Length-2, capped at 9. Example:
        /// ABCD1234 with nOffset 3 picks index 4 ('1') and the last '4', giving 3 + 14 + 2 = 3142.
        /// Null or fewer than four characters returns null, which PackToHex writes as an empty
        /// field.
        /// </summary>
        private string BuildSerialNumberCheck(string strIn)
        {
            if (strIn == null || strIn.Length < 4)
                return null;
            int nOffset = oRand.Next(strIn.Length - 2) + 1;
            if (nOffset > 9)
                nOffset = 9;
            return IntToHex(nOffset) + PackToHex(strIn.Substring(strIn.Length - nOffset - 1, 1) + strIn.Substring(strIn.Length - 1, 1));
        }

        /// <summary>
        /// Re-derives the two sampled characters from the caller's serial at the recorded offset
        /// and compares them with the stored ones. strIn arrives already passed through
        /// UnpackFromHex, so for 3142 the offset is 3 and strNumbers is 142, length digit included.
        /// Packing then unpacking the serial's pair produces that same form.
        /// </summary>
        private bool VerifySerialNumberCheck(string strIn, string strSerialNumber)
        {
            // A serial that is null or shorter than four characters passes only when no check was
            // stored. An empty field reaches here as null, because UnpackFromHex returns null for
            // it.
            if (strSerialNumber == null || strSerialNumber.Length < 4)
            {
                if (strIn == null)
                    return true;
                else return false;
            }
            // An offset digit, two characters and their length digit make four; any other length
            // fails.
            if (strIn == null || strIn.Length != 4)
                return false;
            int nOffset = HexToInt(strIn.Substring(0, 1));
            String strNumbers = UnpackFromHex(strIn.Substring(1));
           
            // An offset that reaches the serial's length would index before its start, so such
            // input is refused here; a non-hex offset digit reads as 15.
            if (strSerialNumber.Length <= nOffset)
                return false;
            if (UnpackFromHex(
                PackToHex(
                    String.Concat(strSerialNumber.Substring(strSerialNumber.Length - nOffset - 1, 1) + strSerialNumber.Substring(strSerialNumber.Length - 1, 1)))) == strNumbers)
                return true;
            else return false;
        }
        #endregion
    }


}
