/*
 * Implements a registration check bound to one machine. A 12-digit machine value comes from the
 * volume serial of the drive holding the executable and from the BIOS date. kod1 scrambles that
 * value with random keys and the digit table sl into a 15-digit request code, and kod0 recovers
 * the machine value from such a code. kod3 decodes a 15-digit answer code, which is valid when it
 * yields the request code back. Check combines these tests over the shared kod array, and inABC
 * derives letter forms of the codes. setSecurityArray must supply the table before VolSN, and so
 * any check, can succeed.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.Security;
using System.IO;
using System.Linq;

namespace Protect {
    public static class protect {
        /// <summary>
        /// The code reads digits at positions 0 to 9 of each row. kod0 and kod3 search rows for
        /// each digit 0 to 9, so a row works as a permutation when it holds each digit once.
        /// </summary>
        private static string[] sl;
        /// <summary>
        /// Shared slots: [0] is the request code, [1] the answer code, and [2] and [3] their letter
        /// forms from inABC. They are filled by the form or from the saved file and read by Check
        /// and SaveToFile.
        /// </summary>
        internal static string[] kod = new string[4];

        [DllImport("Kernel32.dll", EntryPoint = "GetVolumeInformation")]
        private static extern long GetVolumeInformation(string PathName, StringBuilder VolumeNameBuffer,
            UInt32 VolumeNameSize, ref UInt32 VolumeSerialNumber, ref UInt32 MaximumComponentLength,
            ref UInt32 FileSystemFlags, StringBuilder FileSystemNameBuffer,
            UInt32 FileSystemNameSize);


        /// <summary>
        /// True only when sl holds exactly ten non-empty strings; VolSN returns an empty string
        /// otherwise.
        /// </summary>
        private static bool SecurityArraySetup {
            get {
                if (sl != null && sl.Length == 10) {
                    for (int i = 0; i < sl.Length; ++i) {
                        if (string.IsNullOrEmpty(sl[i])) {
                            return false;
                        }
                    }
                    return true;
                } else {
                    return false;
                }
            }
        }


        /// <summary>
        /// Arrays whose length is not 10 are ignored and the previous table stays. The array
        /// reference itself is kept, so later changes made by the caller show up here.
        /// </summary>
        public static void setSecurityArray(string[] _sl) {
            if (_sl != null && _sl.Length == 10) {
                sl = _sl;
            }
        }

        /// <summary>
        /// Inverse of kod1: checks the checksum digit, undoes both subtraction passes and the
        /// position shuffle, and returns the 12-digit machine value the request code was made from.
        /// Input without exactly 15 digits, or with a wrong checksum, gives an empty string.
        /// </summary>
        internal static string kod0(string _in) {
            string res = "";
            string t0 = _in;
            int i;
            int b1, b2 = 0;
            int chs = 0;
            t0 = inNum(t0);
            if (t0.Length != 15) {
                return "";
            }
            // Position 7 holds the checksum. The other 14 digits are weighted by positions 1 to 14
            // and summed modulo 11, and a remainder of 10 is compared by its last digit, 0.
            b1 = Val(t0[7]);
            t0 = t0.Substring(0, 7) + t0.Substring(8, 7);
            for (i = 0; i < t0.Length; i++) {
                chs += Val(t0[i]) * (i + 1);
            }
            chs = chs % 11;
            if (b1 != Val(Right(chs.ToString().Trim(), 1))) {
                return "";
            }
            // The last digit stores 9 minus the second key, so 9 minus it gives that key back; for
            // example, a last digit of 9 gives key 0.
            b1 = 9 - Val(Right(t0, 1));
            res = "";
            // (key - d) mod 10 undoes itself, so repeating kod1's step restores the first three
            // digits; for example, key 9 and digit 4 give 5, and 9 - 5 gives 4 again.
            for (i = 1; i <= 3; i++) {
                b2 = b1 - Val(t0.Substring(i - 1, 1));
                b2 = Math.Abs(b2 < 0 ? b2 + 10 : b2);
                res += Right(b2.ToString().Trim(), 1);
            }
            // Positions 4 to 13 are restored the same way against row sl[key]. The loop stops
            // before the final key digit, which leaves 13 digits.
            for (i = 4; i <= t0.Length - 1; i++) {
                b2 = Val(sl[b1].Substring(i - 3 - 1, 1)) - Val(t0.Substring(i - 1, 1));
                b2 = Math.Abs(b2 < 0 ? b2 + 10 : b2);
                res += Right(b2.ToString().Trim(), 1);
            }
            t0 = res;
            // Digit 3 is now the first key, which chose the shuffle row. Removing it leaves the
            // original last digit, ten shuffled digits and the original first digit.
            b1 = Val(t0.Substring(3, 1));
            t0 = t0.Substring(0, 3) + t0.Substring(4, 9);
            res = "";
            // For each original position i, the row is searched for digit i; its 1-based index j
            // points at the shuffled digit that came from there, which undoes kod1's pick.
            for (i = 0; i <= 9; i++) {
                int j;
                for (j = 1; j <= 10; j++) {
                    if (Val(sl[b1].Substring(j - 1, 1)) == i) {
                        break;
                    }
                }
                res += t0.Substring(j - 1 + 1, 1);
            }
            // Puts the two outer digits back at their ends, giving 12 digits.
            return Right(t0, 1) + res + t0.Substring(0, 1);
        }


        /// <summary>
        /// Keeps only '0' to '9', which '/' and ':' border in ASCII; empty input gives an empty
        /// string.
        /// </summary>
        public static string inNum(string s) {
            string t0 = "";
            if (s.Length < 1) {
                return "";
            }
            for (short i = 0; i < s.Length; i++) {
                if (s[i] > '/' && s[i] < ':') {
                    t0 += s[i];
                }
            }
            return t0;
        }


        /// <summary>
        /// Turns a 12-digit machine value into a 15-digit request code. It shuffles digits 1 to 10
        /// by a row of sl and stores that row's key, then subtracts digits from a second key and
        /// row. Finally it stores 9 minus the second key and inserts a mod-11 checksum at position
        /// 7. Any other input length gives an empty string.
        /// </summary>
        internal static string kod1(string _in) {
            string t0 = _in;
            string t1 = "", t2 = "";
            int b2;
            int b1 = 0;
            int i;
            int chs = 0;
            Random rnd = new Random();
            if (string.IsNullOrEmpty(t0) || t0.Length != 12) {
                return "";
            }
            // rnd.Next(Second) is below the current second, or 0 when the second is 0 or 1. Times
            // 9, any draw above 1 exceeds 9 and is drawn again, so the key comes out as 0 or 9.
            do {
                b1 = (int)Math.Abs(Math.Round(rnd.Next(DateTime.Now.Second) * 9m, 0));
            } while (b1 > 9);
            t1 = "";
            for (i = 1; i <= 10; i++) {
                // Output position k takes input digit sl[key][k] + 1, so only the inner ten digits
                // are shuffled.
                t1 += t0.Substring(Val(sl[b1].Substring(i - 1, 1)) + 2 - 1, 1);
            }
            // Layout is the last digit, two shuffled digits, the key, eight shuffled digits and
            // the first digit, 13 in all; kod0 removes the key again at index 3.
            t0 = Right(t0, 1) + t1.Substring(0, 2) + Convert.ToString(b1).Trim() + t1.Substring(2) + t0.Substring(0, 1);
            do {
                b1 = (int)Math.Abs(Math.Round(rnd.Next(DateTime.Now.Second) * 9m, 0));
            } while (b1 > 9);
            t1 = "";
            if (t0.Length < 13) {
                return "";
            }
            // The first three digits become (key - d) mod 10, and the rest (row digit - d) mod 10,
            // with the row chosen by the second key; kod0 repeats the same steps to undo them.
            for (i = 1; i <= 3; i++) {
                b2 = b1 - Val(t0.Substring(i - 1, 1));
                b2 = Math.Abs(b2 < 0 ? b2 + 10 : b2);
                t1 += Right(Convert.ToString(b2).Trim(), 1);
            }
            for (i = 4; i <= t0.Length; i++) {
                b2 = Val(sl[b1].Substring(i - 3 - 1, 1)) - Val(t0.Substring(i - 1, 1));
                b2 = Math.Abs(b2 < 0 ? b2 + 10 : b2);
                t1 += Right(Convert.ToString(b2).Trim(), 1);
            }
            // Appending 9 - key makes 14 digits; kod0 reads the key back as 9 minus the last
            // digit.
            t0 = t1 + Convert.ToString(Math.Abs(9 - b1)).Trim();
            // Checksum: each digit times its 1-based position, summed modulo 11, last digit only.
            // For example, a sum of 98 gives 98 mod 11 = 10, stored as 0.
            for (i = 1; i <= t0.Length; i++) {
                chs += Val(t0.Substring(i - 1, 1)) * i;
            }
            chs = chs % 11;
            t0 = t0.Substring(0, 7) + Right(chs.ToString().Trim(), 1) + t0.Substring(7, 7);
            return t0;
        }


        /// <summary>
        /// Decodes answer code _out against request code _in and returns a 15-digit code that
        /// equals _in when the answer was made for that request. Either code failing its length or
        /// checksum test gives an empty string.
        /// </summary>
        internal static string kod3(string _in, string _out) {
            string res = "";
            string t0 = _in;
            string vr = _out;
            string st = "";
            int mod1, mod2, i, j;
            int sim3 = 0;
            int sim4 = 0;
            int mpos = 0;
            int vt = 0;
            int vb = 0;
            int vi = 0;
            int vh = 0;
            int vh1 = 0;
            int vmin = 0;
            int vmax = 0;

            t0 = inNum(_in);
            if (t0.Length != 15) {
                return "";
            }
            vt = Val(t0[7]);
            t0 = t0.Substring(0, 7) + t0.Substring(8, 7);
            for (i = 1; i <= t0.Length; ++i) {
                sim3 += Val(t0.Substring(i - 1, 1)) * i;
            }
            sim3 = sim3 % 11;
            if (vt != Val(Right(sim3.ToString().Trim(), 1))) {
                return "";
            }
            // Recovers both keys of kod1: mod1 from the last digit, and sim4 by undoing the
            // subtraction at digit 3, where the first key was stored.
            mod1 = 9 - Val(Right(t0, 1));
            mod2 = Val(sl[mod1].Substring(0, 1)) - Val(t0.Substring(3, 1));
            mod2 = Math.Abs(mod2 < 0 ? mod2 + 10 : mod2);
            sim4 = Val(Right(mod2.ToString().Trim(), 1));
            vr = inNum(_out);
            if (vr.Length != 15) {
                return "";
            }
            // The answer's checksum sits at position 8 and continues the request's remainder.
            // Answer digits are added with weights 1 to 14 and taken modulo 11. Then the request's
            // check digit is added, with 10 subtracted if the result is above 9.
            vh = Val(vr.Substring(8, 1));
            vr = vr.Substring(0, 8) + vr.Substring(9, 6);
            for (i = 1; i <= vr.Length; ++i) {
                sim3 += Val(vr.Substring(i - 1, 1)) * i;
            }
            sim3 = sim3 % 11;
            sim3 += vt;
            if (sim3 > 9) {
                sim3 -= 10;
            }
            if (vh != Val(Right(sim3.ToString().Trim(), 1))) {
                return "";
            }
            // Moves the first four digits to the end before the first ten are unshuffled by column
            // mod1 of the rows.
            vr = vr.Substring(4) + vr.Substring(0, 4);
            res = "";
            // For each digit i, j is the row whose column mod1 holds i, and digit j of the rotated
            // code goes to place i.
            for (i = 0; i <= 9; i++) {
                for (j = 0; j <= 9; j++) {
                    if (Val(sl[j].Substring(mod1 + 1 - 1, 1)) == i) {
                        break;
                    }
                }
                res += vr.Substring(j + 1 - 1, 1);
            }
            vr = res + vr.Substring(10);
            vb = sim4;
            mpos = mod1;
            res = "";
            // Subtracts row digits along a running position that starts at column mod1 of row
            // sim4. After column 9 it moves to the next row, wrapping from row 9 to row 0.
            for (i = 1; i <= vr.Length; ++i) {
                mod2 = Val(sl[vb].Substring(mpos + 1 - 1, 1)) - Val(vr.Substring(i - 1, 1));
                mod2 = Math.Abs(mod2 < 0 ? mod2 + 10 : mod2);
                res += Right(mod2.ToString().Trim(), 1);
                mpos = mpos + 1;
                if (mpos > 9) {
                    mpos = 0;
                    vb = vb + 1;
                    if (vb > 9) {
                        vb = 0;
                    }
                }
            }
            vr = res;
            res = "";
            // Each digit is replaced by the index of the row whose column sim4 holds it; no match
            // leaves j at 10, written as 0.
            for (i = 1; i <= vr.Length; i++) {
                mod2 = Val(vr.Substring(i - 1, 1));
                for (j = 0; j <= 9; j++) {
                    if (Val(sl[j].Substring(sim4 + 1 - 1, 1)) == mod2) {
                        break;
                    }
                }
                res += Right(j.ToString().Trim(), 1);
            }
            // The request's checksum digit goes back at position 7, so a matching answer
            // reproduces the request exactly.
            st = res.Substring(0, 7) + Right(vt.ToString().Trim(), 1) + res.Substring(7, 7);
            return st;
        }


        /// <summary>
        /// Normalizes the four kod slots, then accepts only when all four are 15 characters long.
        /// The request must also belong to this machine, the answer must decode back to the
        /// request, and the letter slots must equal inABC of the digit codes.
        /// </summary>
        internal static bool Check() {
            bool res = false;
            bool lengthsValid = true;
            kod[0] = inNum(kod[0]);
            kod[1] = inNum(kod[1]);
            kod[2] = inAlf(kod[2]);
            kod[3] = inAlf(kod[3]);
            for (int i = 0; i <= 3; ++i) {
                if (kod[i].Length != 15 || string.IsNullOrEmpty(kod[i])) {
                    lengthsValid = false;
                    break;
                }
            }
            if (lengthsValid && kod0(kod[0]) == VolSN() && kod3(kod[0], kod[1]) == kod[0] && inABC(kod[0]) == kod[2] && inABC(kod[1]) == kod[3]) {
                res = true;
                return res;
            }
            // On failure the answer and letter slots are cleared. If the request no longer matches
            // this machine, a fresh one is made from VolSN when VolSN is available.
            res = false;
            kod[1] = "";
            kod[2] = "";
            kod[3] = "";
            if (kod0(kod[0]) != VolSN()) {
                if (VolSN() != "") {
                    kod[0] = kod1(VolSN());
                }
            }
            return res;
        }


        /// <summary>
        /// Keeps characters with codes 65 to 92, the uppercase letters A to Z plus '[' and '\',
        /// which is the range inABC can produce.
        /// </summary>
        private static string inAlf(string s) {
            string t0 = "";
            if (s.Length < 1) {
                return t0;
            }
            for (int i = 1; i <= s.Length; i++) {

                try {
                    if (s[i - 1] > 64 && s[i - 1] < 93) {
                        t0 += Convert.ToString(s[i - 1]);
                    }
                } catch {
                    t0 = "";
                    break;
                }
            }
            return t0;
        }


        /// <summary>
        /// Turns each digit d at position p into the character 65 + 2d + digit (p mod 10) of row
        /// sl[last digit]; for example, d = 3 with row digit 4 gives 75, 'K'. Non-digits are
        /// skipped, and any exception yields an empty string.
        /// </summary>
        public static string inABC(string ish) {
            int i, j;
            string k = "";
            i = Val(Right(ish, 1));
            for (j = 1; j <= ish.Length; ++j) {
                try {
                    if (char.IsDigit(ish[j - 1])) {
                        k += (char)(Val(ish[j - 1]) * 2 + 65 + Val(sl[i][(j - 1) % 10 + 1 - 1]));
                    }
                } catch {
                    k = "";
                    break;
                }
            }
            return k;
        }


        /// <summary>
        /// Appends ":\" to the drive letter and returns the volume serial as an unsigned decimal
        /// string; if the call fails, t0 stays 0 and "0" is returned.
        /// </summary>
        private static string GetVolumeSerial(string strDriveLetter) {
            UInt32 t0 = 0;
            UInt32 t1 = 0;
            StringBuilder stringBuilder = new StringBuilder(256);
            UInt32 UInt32 = 0;
            StringBuilder t2 = new StringBuilder(256);
            strDriveLetter = strDriveLetter.TrimEnd(':') + ":\\";
            GetVolumeInformation(strDriveLetter, stringBuilder, (uint)stringBuilder.Capacity,
                ref t0, ref t1, ref UInt32, t2, (uint)t2.Capacity);
            return Convert.ToString(t0);
        }


        /// <summary>
        /// Builds the 12-digit machine value: the digits of the volume serial of the executable's
        /// drive, then five characters from the BIOS date. A fixed digit string goes in front, and
        /// the result is cut to its last 12 characters. Without the table, or on any exception, the
        /// result is an empty string.
        /// </summary>
        internal static string VolSN() {
            string res = "";
            string drive = System.IO.Path.GetPathRoot(Application.ExecutablePath).TrimEnd('\\');
            if (SecurityArraySetup == false) {
                return "";
            }
            try {
                Scripting.FileSystemObject fs = new Scripting.FileSystemObjectClass();
                Scripting.Drive dr = fs.GetDrive(drive);
                res = inNum(Convert.ToString(dr.SerialNumber));
                Console.WriteLine("Scripting.FileSystemObject: {0}", res);
                // Padding keeps t0 at five characters even when the BIOS date is empty. For
                // example, serial 1234567890 and t0 00101 give 456789000101, the last 12
                // characters of the joined string.
                string t0 = "000000" + inNum(SystemBiosDate());
                t0 = t0.Substring(t0.Length - 5, 5);
                if (res.Length < 3 || t0.Length < 3) {
                    res = "";
                } else {
                    string st = "759260413578" + res + t0;
                    res = st.Substring(st.Length - 12, 12);
                }
            } catch {
                res = "";
            }
            return res;
        }


        /// <summary>
        /// Returns the BIOS date from the registry as month and day digits in reverse order, or an
        /// empty string off Windows NT or on any error. A security exception is also shown in a
        /// message box.
        /// </summary>
        private static string SystemBiosDate() {
            string res = "";
            if (IsWinNT) {
                try {
                    Microsoft.Win32.RegistryKey KeyPerformanceStats =
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Hardware\Description\System");
                    object qvkey = KeyPerformanceStats.GetValue("SystemBiosDate");
                    string[] t0 = qvkey.ToString().Split('/');
                    // The value is read as MM/DD/YY: two-digit years from 50 up become 19xx, the
                    // rest 20xx. Swapping the first two parts gives DD/MM/YYYY, which is parsed
                    // with the current culture; for example, 12/31/99 gives 31/12/1999, MMdd 1231,
                    // reversed 1321.
                    if (Convert.ToInt16(t0[2]) >= 50) {
                        t0[2] = t0[2].Insert(0, "19");
                    } else {
                        t0[2] = t0[2].Insert(0, "20");
                    }
                    string st = t0[0];
                    t0[0] = t0[1];
                    t0[1] = st;
                    KeyPerformanceStats.Close();
                    st = inNum(Convert.ToDateTime(string.Join("/", t0)).ToString("MMdd"));
                    for (short i = (short)(st.Length - 1); i >= 0; i--) {
                        res += st[i];
                    }
                } catch (SecurityException ex) {
                    MessageBox.Show(ex.Message);
                    Console.WriteLine(ex.Message);
                    res = "";
                } catch {
                    res = "";
                }
            }
            return res;
        }


        /// <summary>
        /// Of the PlatformID names only Win32NT contains "nt", so this is true on NT-based Windows.
        /// </summary>
        private static bool IsWinNT {
            get {
                try {
                    string t0 = Convert.ToString(System.Environment.OSVersion.Platform);
                    if (t0.ToLower().Contains("nt")) {
                        return true;
                    } else {
                        return false;
                    }
                }
                catch {
                    return false;
                }
            }
        }


        /// <summary>
        /// Returns the last count characters; the whole string when count exceeds its length, and
        /// an empty string for null or empty input.
        /// </summary>
        private static string Right(string _in, int count) {
            string res = "";
            if (string.IsNullOrEmpty(_in)) {
                return "";
            }
            if (count > _in.Length) {
                return _in;
            }
            for (int i = _in.Length - 1, n = 1; i >= 0 && n <= count; i--, n++) {
                res = _in[i] + res;
            }
            return res;
        }


        /// <summary>
        /// Parses with int.TryParse and gives 0 for empty or non-numeric input, so a non-digit
        /// character counts as 0.
        /// </summary>
        private static int Val(string _in) {
            int res = 0;
            if (string.IsNullOrEmpty(_in)) {
                return res;
            }
            int.TryParse(_in, out res);
            return res;
        }


        private static int Val(char c) {
            return Val(c.ToString());
        }


        /// <summary>
        /// Inserts a space after every N characters but not at the end; for example, 15 digits with
        /// N = 3 give 19 characters, the form's limit for the answer box. N of zero or less gives
        /// an empty string.
        /// </summary>
        public static string ArrangeTheSpaces(string _in, int SeparateAfterNSymbols) {
            string res = "";
            if (SeparateAfterNSymbols <= 0) {
                return "";
            }
            for (int i = 0; i < _in.Length; ++i) {
                res += _in[i];
                if ((i + 1) % SeparateAfterNSymbols == 0 && i != _in.Length - 1) {
                    res += " ";
                }
            }
            return res;
        }

        /// <summary>
        /// Writes the four kod slots joined together, 60 characters when valid, as Base64-encoded
        /// ASCII, replacing any existing file; ProtectForm.Check reads this format back. Any
        /// exception, such as a missing folder, gives false.
        /// </summary>
        internal static bool SaveToFile(string fileName) {
            try {
                using (FileStream fs = new FileStream(fileName, FileMode.Create)) {
                    using (StreamWriter w = new StreamWriter(fs)) {
                        w.Write(Convert.ToBase64String(Encoding.ASCII.GetBytes(kod[0] + kod[1] + kod[2] + kod[3])));
                        w.Close();
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
    }
}
