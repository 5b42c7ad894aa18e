/*
 * Runs the export end to end: a test builds a throwaway SQLite staging database in a per-instance
 * temp folder (or points at a missing file), calls the library while a WinForms timer answers its
 * dialogs, then checks the result code, the titles of the forms answered and the workbook written.
 * The timer records each form it handles in answered, so it never clicks one twice, and a test
 * clears that list between exports. The constructor creates the folder and Dispose deletes it with
 * everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using OfficeOpenXml;
using Xunit;

namespace mExcelExport.Tests
{
    public class ExcelExportInterfaceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder for databases
        /// and workbooks.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly List<Form> answered = new List<Form>();

        public ExcelExportInterfaceTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        // A new staging database made from stubs/statistiche.sql, then changed by extraSql
        string Database(string extraSql)
        {
            string db = Path.Combine(dir, "statistiche.db");
            // Deleting first lets one test rebuild the database at the same path, starting each
            // time from the script alone.
            File.Delete(db);
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + db))
            using (SqliteCommand cmd = new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "statistiche.sql")) + extraSql, conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }
            return db;
        }

        // Calls the library as its caller does, answering the save dialog with saveAs (null cancels it)
        // and every message box with "No" or "OK"; the titles of the forms answered are in answered.
        string Export(string dbPath, string saveAs)
        {
            // A Windows Forms timer ticks through the message loop that the modal dialogs pump, so
            // it can press their buttons while esportaStatistica is blocked.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // A form may still be listed as open on a later tick after it was answered, so
                    // it is skipped then.
                    if (!form.Visible || answered.Contains(form))
                        continue;
                    List<Control> controls = Descendants(form).ToList();
                    ListView files = controls.OfType<ListView>().FirstOrDefault();
                    // A form with a ListView is taken as the save dialog and any other form as a
                    // message box; First throws if that box has neither a No nor an OK button.
                    if (files == null)
                        controls.OfType<Button>().First(b => b.Text == "No" || b.Text == "OK").PerformClick();
                    else if (Private(Private(files, "vfs"), "worker") is System.Threading.Thread worker && worker.IsAlive)
                        continue; // Mono lists the folder on a thread that kills the process if the dialog closes first
                    else if (saveAs == null)
                        form.CancelButton.PerformClick();
                    else
                    {
                        // The editable combo box is the file-name field of the save dialog.
                        controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = saveAs;
                        form.AcceptButton.PerformClick();
                    }
                    answered.Add(form);
                }
            };
            timer.Start();
            try
            {
                return new ExcelExportInterface().esportaStatistica(dbPath);
            }
            finally
            {
                // Stopping the timer here keeps it from answering forms from the next Export call.
                timer.Dispose();
            }
        }

        static IEnumerable<Control> Descendants(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        static object Private(object target, string field)
        {
            // GetField returns null for an unknown name, so the call to GetValue then throws.
            return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        string[] Titles() { return answered.Select(f => f.Text).ToArray(); }

        [Fact]
        public void ExportsEachTableToItsOwnStyledSheet()
        {
            string xlsx = Path.Combine(dir, "export.xlsx");

            // The path has spaces around it and the export still succeeds.
            Assert.Equal("OK", Export("  " + Database("") + "  ", xlsx));

            Assert.Equal(new[] { "Esportazione Statistiche", "Export statistiche" }, Titles());
            using (ExcelPackage pck = new ExcelPackage(new FileInfo(xlsx)))
            {
                ExcelWorksheets sheets = pck.Workbook.Worksheets;
                Assert.Equal(new[] { "DefinitivoEventoPrima", "DefinitivoEventoDopo", "ControlliPrima", "ControlliDopo" }, sheets.Select(s => s.Name));
                ExcelWorksheet prima = sheets["DefinitivoEventoPrima"];
                Assert.True(prima.Cells["B1"].Style.Font.Bold);
                Assert.Equal("Mostra", prima.Cells["A3"].Text);
                Assert.Equal("15/03/2026", prima.Cells["B2"].Text);
                Assert.Equal("dd/MM/yyyy", prima.Cells["B2"].Style.Numberformat.Format);
                // loaded after exportDb closes the connection
                Assert.Equal("Duplicati", sheets["ControlliDopo"].Cells["A3"].Text);
            }
        }

        [Fact]
        public void FailsOnMissingDatabaseMissingTableOrCancel()
        {
            string missing = Path.Combine(dir, "missing.db");
            Assert.Equal("KO", Export(missing, Path.Combine(dir, "a.xlsx")));
            Assert.Equal(new[] { "Errore" }, Titles());
            // FailIfMissing in the connection stub is what stops the failed open from creating the
            // file.
            Assert.False(File.Exists(missing));

            answered.Clear();
            Assert.Equal("KO", Export(Database("DROP TABLE ControlliDopo;"), Path.Combine(dir, "b.xlsx")));
            Assert.Equal(new[] { "Errore" }, Titles());

            answered.Clear();
            // A null saveAs cancels the save dialog, so the only form answered is the first one.
            Assert.Equal("KO", Export(Database(""), null));
            Assert.Equal(new[] { "Esportazione Statistiche" }, Titles());

            // None of the three failed exports leaves a workbook behind.
            Assert.Empty(Directory.GetFiles(dir, "*.xlsx"));
        }
    }
}
