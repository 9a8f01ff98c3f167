/*
 * Exercises the protect class by reflection on its non-public static methods and its kod field,
 * each test first loading the ten-row table with setSecurityArray. The tests check the form's
 * request code and refusal messages, the kod1/kod0 round trip, Check after a wrong answer, and
 * tables that setSecurityArray must not take.
 */
using System.Reflection;
using System.Windows.Forms;
using Protect;
using Tests;
using Xunit;

public class ProtectTests {
    // The program's table: every row and every column is a permutation of 0-9.
    static readonly string[] Table = {
        "0789652134", "8475930621", "7143528906", "4612307589", "1960284375",
        "6598071243", "9357846012", "5234719860", "3021465798", "2806193457" };

    /// <summary>
    /// Finds the method among non-public static members and invokes it without an instance; the
    /// boxed result must be cast.
    /// </summary>
    static object Call(string name, params object[] args) {
        return typeof(protect).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
    }

    /// <summary>
    /// Returns the array object held in kod itself, so writes through Kod[i] change the class's
    /// state.
    /// </summary>
    static string[] Kod {
        get { return (string[])typeof(protect).GetField("kod", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
    }

    [Fact]
    public void FormShowsThisMachinesRequestAndRefusesEmptyAndWrongAnswers() {
        protect.setSecurityArray(Table);
        var machine = new string[2];
        for (int run = 0; run < 2; run++) {
            var f = new ProtectForm(null, "");
            DialogResult r = DialogResult.None;
            // Other windows are closed with OK; in the form b1 is clicked once with an empty
            // answer, once with a wrong fifteen-digit one, then Cancel.
            var seen = Dialogs.Answer(() => r = f.ShowDialog(), form => {
                if (form != f) {
                    return DialogResult.OK;
                }
                f.b1.PerformClick();
                f.tb2.Text = "123 456 789 012 345";
                f.b1.PerformClick();
                return DialogResult.Cancel;
            });
            Assert.NotEqual(DialogResult.OK, r);
            Assert.Equal(3, seen.Count);
            Assert.StartsWith("Введите 15 цифр", seen[1]);
            Assert.StartsWith("Введенный код ошибочен", seen[2]);
            machine[run] = (string)Call("kod0", f.tb1.Text);
        }
        Assert.Equal(12, machine[0].Length);
        Assert.Equal(machine[0], machine[1]);
    }

    [Fact]
    public void RequestCodeGivesBackMachineValueAndAlteredDigitIsRefused() {
        protect.setSecurityArray(Table);
        string v = (string)Call("VolSN");
        string code = (string)Call("kod1", v);
        Assert.Equal(15, code.Length);
        Assert.Equal(v, Call("kod0", code));
        // Raises the third digit modulo ten, e.g. '9' becomes '0', so one digit differs and kod0
        // must give "".
        string bad = code.Substring(0, 2) + (char)('0' + (code[2] - '0' + 1) % 10) + code.Substring(3);
        Assert.Equal("", Call("kod0", bad));
    }

    [Fact]
    public void WrongAnswerClearsResponseAndRenewsForeignRequest() {
        protect.setSecurityArray(Table);
        Kod[0] = (string)Call("kod1", "111111111111");
        Kod[1] = "000000000000000";
        Kod[2] = protect.inABC(Kod[0]);
        Kod[3] = protect.inABC(Kod[1]);
        Assert.False((bool)Call("Check"));
        // A refused answer empties the three slots, and Kod[0] decodes again to this machine's
        // VolSN.
        Assert.Equal(new[] { "", "", "" }, new[] { Kod[1], Kod[2], Kod[3] });
        Assert.Equal(Call("VolSN"), Call("kod0", Kod[0]));
    }

    [Fact]
    public void ShortTableIsIgnoredAndEmptyRowGivesNoRequest() {
        protect.setSecurityArray(Table);
        string v = (string)Call("VolSN");
        protect.setSecurityArray(null);
        protect.setSecurityArray(new string[9]);
        Assert.Equal(v, Call("VolSN"));
        var holed = (string[])Table.Clone();
        // One empty row leaves the form without a request; finally restores the full table for
        // later tests.
        holed[4] = "";
        protect.setSecurityArray(holed);
        try {
            Assert.Equal("", new ProtectForm(null, "").tb1.Text);
        } finally {
            protect.setSecurityArray(Table);
        }
    }
}
