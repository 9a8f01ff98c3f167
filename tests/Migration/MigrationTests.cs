using System;
using System.IO;
using System.Windows.Forms;
using DBShell;
using fromFBtoMSSQL;
using Tests;
using Xunit;

public class MigrationTests {
    // Types the file name into the open-file dialog and presses its Open button.
    static Func<Form, DialogResult> OpenFile(string file) {
        return f => {
            f.ActiveControl.Text = file;
            ((Button)f.AcceptButton).PerformClick();
            return f.DialogResult == DialogResult.OK ? DialogResult.OK : DialogResult.Cancel;
        };
    }

    [Fact]
    public void FileThatDoesNotExistIsRefused() {
        string file = Path.Combine(Path.GetTempPath(), "nothing.FDB");
        Translator.DBType = DBMS.SQLServer;
        var form = new MigrationForm(null);
        form.Show();
        var seen = Dialogs.Answer(() => ((Button)form.Controls["btOpenAndBegin"]).PerformClick(), OpenFile(file), f => DialogResult.OK);
        form.Close();
        Assert.Equal(2, seen.Count);
        Assert.Contains("nothing.FDB", seen[1]);
        Assert.Equal(DBMS.SQLServer, Translator.DBType);
    }
}
