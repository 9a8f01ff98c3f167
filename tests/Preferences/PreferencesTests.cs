/*
 * Tests the Preferences settings window against the sample system tables. Item pulls a constant's
 * editor out of the private panel1 by reflection, Ok presses the private okButton, and Value reads
 * what Constants stores under a name. The tests check which editor each constant gets and that OK
 * saves edits. They also check that closing with an edit asks whether to save, and that list
 * values matching no item survive OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DBShell;
using ShowPreferences;
using Tests;
using Xunit;

public class PreferencesTests {
    static PrefItemControl Item(Preferences p, string constant) {
        // Both panel1 and okButton are private, so they are reached through reflection on the
        // instance.
        Panel panel = (Panel)typeof(Preferences).GetField("panel1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p);
        // SingleOrDefault returns null for a constant the window does not show, such as
        // MainWindowState.
        return panel.Controls.OfType<PrefItemControl>().SingleOrDefault(c => c.Name == constant);
    }

    static void Ok(Preferences p) {
        ((ToolStripButton)typeof(Preferences).GetField("okButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p)).PerformClick();
    }

    static string Value(string constant) {
        // The constant name is given with its quotes, as in every Constants condition here.
        return Convert.ToString(Translator.SelectScalar("Constants", "Value", new Translator.Condition("ConstantName", "'" + constant + "'")));
    }

    [Fact]
    public void ShowsTheConstantsAndSavesAnEditedValue() {
        // A fresh database per test, so values saved by one test do not leak into the next.
        SampleDb.Create(SampleDb.SystemTables);
        Preferences p = new Preferences();
        Assert.Null(Item(p, "MainWindowState"));
        Assert.IsType<TextBox>(Item(p, "НазваниеОрганизации").prefValue);
        Assert.Equal("Студенческий городок", Item(p, "НазваниеОрганизации").prefValue.Text);
        Assert.IsType<NumericUpDown>(Item(p, "ДеньОплаты").prefValue);
        Assert.Equal(new DateTime(2008, 9, 1), ((DateTimePicker)Item(p, "НачалоУчета").prefValue).Value);
        Assert.Equal("Да", Item(p, "ПечататьСразу").prefValue.Text);
        Assert.Equal("Нормальное", Item(p, "СостояниеОкнаОтчета").prefValue.Text);
        DialogResult r = DialogResult.None;
        Dialogs.Answer(() => r = p.ShowDialog(), form => {
            Item(p, "НазваниеОрганизации").prefValue.Text = "Общежитие № 5";
            ((DateTimePicker)Item(p, "НачалоУчета").prefValue).Value = new DateTime(2009, 2, 1);
            Ok(p);
            return DialogResult.OK;
        });
        Assert.Equal(DialogResult.OK, r);
        Assert.Equal("Общежитие № 5", Value("НазваниеОрганизации"));
        // A new window reads the saved date back from the database.
        Assert.Equal(new DateTime(2009, 2, 1), ((DateTimePicker)Item(new Preferences(), "НачалоУчета").prefValue).Value);
    }

    [Fact]
    public void ClosingWithAnUnsavedChangeAsksAndYesSavesNoDrops() {
        SampleDb.Create(SampleDb.SystemTables);
        // No comes first, so the value must still be the sample's when Yes is tried.
        foreach (DialogResult answer in new[] { DialogResult.No, DialogResult.Yes }) {
            Preferences p = new Preferences();
            var seen = Dialogs.Answer(() => p.ShowDialog(), form => {
                Item(p, "ДиректорСтудгородка").prefValue.Text = "Иванов И. И.";
                // Returning Cancel closes the window with the edit unsaved, which raises the save
                // question answered by the next handler.
                return DialogResult.Cancel;
            }, form => answer);
            // The two texts are the window's and the save question.
            Assert.Equal(2, seen.Count);
            Assert.Equal("Сохранить изменения перед закрытием окна настроек?", seen[1]);
            Assert.Equal(answer == DialogResult.Yes ? "Иванов И. И." : "Петров П. П.", Value("ДиректорСтудгородка"));
        }
    }

    [Fact]
    public void OkKeepsListValuesThatMatchNoItemAndSavesTheRest() {
        SampleDb.Create(SampleDb.SystemTables);
        string[] lists = { "СостояниеОкнаОтчета", "ПечататьСразу" };
        foreach (string c in lists)
            Translator.Update("Constants", new List<string> { "Value" }, new List<string> { "5" }, new Translator.Condition("ConstantName", "'" + c + "'"));
        Preferences p = new Preferences();
        Item(p, "ДиректорСтудгородка").prefValue.Text = "Иванов И. И.";
        Ok(p);
        Assert.Equal(DialogResult.OK, p.DialogResult);
        // Both list constants still hold "5", and the edited text was saved beside them.
        Assert.Equal(new[] { "5", "5", "Иванов И. И." }, lists.Concat(new[] { "ДиректорСтудгородка" }).Select(Value));
    }
}
