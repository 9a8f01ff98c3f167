/*
 * Creates a fresh SQL Server database named with a random GUID and a MetaObjects table, then
 * builds the dormitory tables in it with Create_BD. It then renames the rooms catalogue, drops its
 * first table part and applies the change with AddObjectToBD. The checks cover the old table
 * names, the defaults and the foreign key after the rename.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DBShell;
using Tests;
using WorkWithBD;
using Xunit;

public class SqlServerTests {
    /// <summary>
    /// Builds the column and value lists that InsertInto takes.
    /// </summary>
    static List<string> L(params string[] items) { return new List<string>(items); }

    /// <summary>
    /// Переименованный справочник (sp_rename таблицы и её ограничений DF__) сохраняет значения по
    /// умолчанию и внешний ключ, удалённая табличная часть удаляется вместе со своим ключом.
    /// </summary>
    [Fact]
    public void RenamedCatalogueKeepsDefaultsAndKeysAndItsDroppedTablePartIsGone() {
        // GUID in "N" form has no hyphens, so the name can go unquoted into CREATE DATABASE.
        string name = "ss" + Guid.NewGuid().ToString("N");
        Translator.DBType = DBMS.MicrosoftSQL;
        // The new database does not exist yet, so the first connection goes to master.
        Translator.SetConnectionParametres(SampleDb.Server, false, "", "master", SampleDb.User, SampleDb.Password);
        Translator.ExecuteDDLCommand("CREATE DATABASE " + name);
        Translator.SetConnectionParametres(SampleDb.Server, false, "", name, SampleDb.User, SampleDb.Password);
        Translator.OpenConnection();
        Translator.ExecuteDDLCommand("CREATE TABLE MetaObjects ( ID int IDENTITY PRIMARY KEY NOT NULL, ObjectTypeID int NOT NULL, "
            + "ObjectName nvarchar(255) NULL, ObjectDefinition nvarchar(max) NULL, ObjectID nvarchar(50) NOT NULL)");
        object[] objects = Model.Dormitory();
        Book rooms = (Book)objects[1];
        // Every dialog is answered Yes, so the confirmation does not block the test.
        Dialogs.Answer(() => Transaction.Create_BD(Model.WriteConfiguration(objects)), DialogResult.Yes);

        rooms.Name = "Помещения";
        // TableParts[0] is the Mebel part that Dormitory adds to rooms.
        rooms.Data.deleteTablePart(rooms.Data.TableParts[0]);
        bool ok = false;
        Dialogs.Answer(() => ok = Transaction.AddObjectToBD(rooms, false), DialogResult.Yes);

        Assert.True(ok);
        // A null result is taken as proof that the old table and its part are gone.
        Assert.Null(Translator.SelectTable("Komnaty", new[] { "*" }));
        Assert.Null(Translator.SelectTable("Mebel", new[] { "*" }));
        Translator.InsertInto("Obshhezhitiya", L("Naimenovanie"), L("Общежитие 1"));
        // "1" is the first IDENTITY value, the hostel just inserted.
        Translator.InsertInto("Pomeshheniya", L("IdObshhezhitiya"), L("1"));
        // Nomer and Ploshhad are left out, so the row carries their defaults.
        Assert.Equal("", Translator.SelectScalar("Pomeshheniya", "Nomer"));
        Assert.Equal(0m, Translator.SelectScalar("Pomeshheniya", "Ploshhad"));
        // No hostel has ID 2, so the foreign key rejects the row.
        Assert.ThrowsAny<Exception>(() => Translator.InsertInto("Pomeshheniya", L("IdObshhezhitiya"), L("2")));
    }
}
