/*
 * Holds a licence as its text, code and optional activation string, passed in directly or read
 * from the first three lines of a file. The fourth character of the code selects the kind: h
 * reseller, s smart, t time-limited, or a digit for a numbered type. LicenseVersion accepts a code
 * only when the part after its four-character prefix, with dashes removed, equals the first 16
 * characters of an uppercased iterated SHA-512 of the lower-cased text, the prefix and a fixed
 * suffix; it then derives a version number from the prefix. Time-limited codes give their month
 * count, and with an activation string, the days left.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IxleRia.SolreLin
{
    public class RwLic
    {
        /// <summary>
        /// Reads one base-36 digit, case-insensitive: '0' to '9' give 0 to 9 and letters give 10 to
        /// 35, so 'C' is 12. Any other character gives 0.
        /// </summary>
        public static int xnumber(char c)
        {
            if (c >= '0' && c <= '9') return 0 + c - '0';
            if (c >= 'A' && c <= 'Z') return 10 + c - 'A';
            if (c >= 'a' && c <= 'z') return 10 + c - 'a';
            return 0;
        }

        public readonly string LicenseText;
        public readonly string LicenseCode;
        public readonly string LicenseActivation;
        public RwLic(string LicenseText, string LicenseCode, string LicenseActivation = null)
        {
            this.LicenseText = LicenseText;
            this.LicenseCode = LicenseCode;
            this.LicenseActivation = LicenseActivation;
        }
        /// <summary>
        /// The first two lines must exist, because ReadLine returns null at the end of a stream and
        /// Trim on that throws. A missing or unreadable third line leaves the licence unactivated.
        /// </summary>
        public RwLic(string Filename)
        {
            using (StreamReader r = new StreamReader(Filename))
            {
                LicenseText = r.ReadLine().Trim();
                LicenseCode = r.ReadLine().Trim();
                try
                {
                    if (!r.EndOfStream) LicenseActivation = r.ReadLine().Trim();
                }
                catch
                {
                    LicenseActivation = null;
                }
            }
        }
        /// <summary>
        /// These checks read LicenseCode[3], so every code must be at least four characters long.
        /// </summary>
        public bool IsReseller { get { return LicenseCode[3] == 'h' || LicenseCode[3] == 'H'; } }
        public bool IsSmart
        {
            get
            {
                return LicenseCode[3] == 's' || LicenseCode[3] == 'S';
            }
        }
        public bool IsTime
        {
            get
            {
                return LicenseCode[3] == 't' || LicenseCode[3] == 'T';
            }
        }
        public bool IsActivated
        {
            get
            {
                return LicenseActivation != null;
            }
        }
        public static string FormatLicenseVersion(int LicenseVersion, string LicenseCode)
        {
            int val = LicenseVersion;
            // The last decimal digit is the minor number and the rest is the major number, so
            // 20221 formats as "2022.1", with " (smart)" added for s codes.
            int minor = val % 10; val -= minor; val /= 10;
            string type = "";
            if (LicenseCode[3] == 's' || LicenseCode[3] == 'S') type = " (smart)";
            return val.ToString() + "." + minor.ToString() + type;
        }
        public int LicenseVersion
        {
            get
            {
                // The prefix holds a two-digit decimal year, a hex minor digit and a type
                // character.
                string prefix = LicenseCode.Substring(0, 4);
                int iyear = int.Parse(prefix.Substring(0, 2));
                int iminor = int.Parse(prefix.Substring(2, 1), NumberStyles.HexNumber);
                int itype = 0;
                char c = prefix[3];
                if (char.IsDigit(c))
                {
                    itype = int.Parse(prefix.Substring(3, 1), NumberStyles.HexNumber);
                }
                else if (c == 'h' || c == 'H')
                {
                    itype = 0;
                }
                else if (c == 's' || c == 'S')
                {
                    itype = 0;
                }
                else if (c == 't' || c == 'T')
                {
                    // For t codes the first three characters must form a number, or the version is
                    // 0.
                    if (!int.TryParse(LicenseCode.Substring(0, 3), out itype))
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
                // The code's remainder after removing dashes must be exactly the 16 hash
                // characters, so any code with a different length fails.
                if (Hash64(LicenseText.Trim().ToLower() + "++" + prefix + "++LICENSE_SALT_PLACEHOLDER").ToUpperInvariant().Substring(0, 16) == LicenseCode.Replace("-", "").Substring(4))
                {
                    // A valid time-limited licence always reports 99999 instead of a derived
                    // version.
                    if (IsTime) return 99999;
                    // An odd type moves the version up half a step before its even part adds whole
                    // years. For prefix "2103" (year 21, minor 0, type 3): the type becomes 2 and
                    // the minor 1, then the year becomes 22, giving 20221. Prefix "2112" gives the
                    // same 20221.
                    if (itype % 2 == 1)
                    {
                        itype--;
                        if (iminor == 0)
                        {
                            iminor++;
                        }
                        else
                        {
                            iminor = 0;
                            iyear++;
                        }
                    }
                    if (itype>0 && iminor > 1) iminor = 1;
                    iyear += itype / 2;
                    // The result matches the split used by FormatLicenseVersion: the year times
                    // ten plus the minor digit.
                    return (2000 + iyear) * 10 + iminor;
                }

                return 0;
            }
        }
        public int LicenseValidMonth
        {
            get
            {
                if (IsTime)
                {
                    int result = 0;
                    if (!int.TryParse(LicenseCode.Substring(0, 3), out result))
                    {
                        return 0;
                    }
                    return result;
                }
                return 0;
            }
        }
        public int DaysLeft
        {
            get
            {
                // A licence that is not time-limited, or not yet activated, reports int.MaxValue,
                // meaning no limit.
                if (!IsTime) return int.MaxValue;
                if(!IsActivated) return int.MaxValue;
                // The activation string encodes the day in character 0 and the month in character
                // 1 as base-36 digits, and a two-digit year in characters 2 and 3.
                if (int.TryParse(LicenseCode.Substring(0, 3), out int mon) && int.TryParse(LicenseActivation.Substring(2, 2), out int ayear))
                {
                    DateTime now = DateTime.Now.Date;
                    int d = xnumber(LicenseActivation[0]);
                    int m = xnumber(LicenseActivation[1]);
                    DateTime activation = new DateTime(2000 + ayear, m, d);
                    DateTime valid = activation.AddMonths(mon);
                    // The days left are the ticks from today to the end of validity plus one hour,
                    // divided by a day and truncated. An end exactly 10 days ahead gives 10.
                    return (int)((valid.Ticks - now.Ticks + TimeSpan.TicksPerHour) / TimeSpan.TicksPerDay);
                }
                // An unparsable month count or year reports int.MinValue.
                return int.MinValue;
            }
        }
        public string FormattedLicenseVersion { get { return FormatLicenseVersion(LicenseVersion, LicenseCode); } }
        public override string ToString()
        {
            if (IsTime)
            {
                return LicenseValidMonth.ToString() + " Month";
            }
            return LicenseVersion.ToString() + " (" + FormattedLicenseVersion + ")";
        }
        /// <summary>
        /// Hashes the UTF-8 input with SHA-512, then 64 more times, each time hashing the lowercase
        /// hex text of the previous digest. It returns the final digest as 128 lowercase hex
        /// characters.
        /// </summary>
        private string Hash64(string input)
        {
            StringBuilder sb = new StringBuilder();
            using (var hash = SHA512.Create())
            {
                byte[] data = hash.ComputeHash(Encoding.UTF8.GetBytes(input));
                for (byte i = 0; i < 64; i++)
                {
                    sb.Length = 0;
                    for (int j = 0; j < data.Length; j++)
                    {
                        sb.Append(data[j].ToString("x2"));
                    }
                    data = hash.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
                }
                sb.Length = 0;
                for (int j = 0; j < data.Length; j++)
                {
                    sb.Append(data[j].ToString("x2"));
                }
            }
            return sb.ToString();
        }
    }
}
