/*
 * Reads four tables from an Access database through the Jet OLE DB provider and writes them to an
 * xlsx workbook at a path the user chooses. esportaStatistica drives the flow. exportDb loads each
 * table into one shared DataSet through CaricaTabellaInDs, and a save dialog picks the target
 * file. GenerateExcel2007 then writes one styled worksheet per table, and Execute can open the
 * result. Errors are shown in message boxes and reported to the caller as the string "KO", while
 * success returns "OK".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Data.OleDb;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace mExcelExport
{
    public class ExcelExportInterface
    {
        /// <summary>
        /// The database is read before the dialog opens, so a bad path returns "KO" without asking
        /// for a file name; cancelling the dialog or a failed write also return "KO".
        /// </summary>
        public string esportaStatistica(string dbPath)
        {
            string strTrim;

            // Trimming keeps leading or trailing spaces out of the connection string's DataSource.
            strTrim = dbPath.Trim();
            DataSet dsSrc = new DataSet();

            int nRes = exportDb(strTrim, ref dsSrc);
            if (nRes < 0)
                return "KO";

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = "Esportazione Statistiche";
            // The default name is "export" plus year, month and day, with month and day padded to
            // two digits, so March gives "03".
            sfd.FileName = "export" + System.DateTime.Now.Year.ToString() + "-" + System.DateTime.Now.Month.ToString("00") + "-" + System.DateTime.Now.Day.ToString("00");
            sfd.Filter = "File excel (*.xlsx)|*.xlsx";
            sfd.DefaultExt = "xlsx";
            // AddExtension with DefaultExt appends .xlsx when the user omits it, and
            // OverwritePrompt asks before replacing a file that GenerateExcel2007 would delete.
            sfd.AddExtension = true;
            sfd.CheckPathExists = true;
            sfd.OverwritePrompt = true;

            if (sfd.ShowDialog() != DialogResult.OK)
                return "KO";

            string xlsfile = sfd.FileName;

            try
            {
                GenerateExcel2007(xlsfile, dsSrc);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Errore esportazione");
                return "KO";
            }

            DialogResult dr = MessageBox.Show("Esportazione effettuata con successo.\r\n Vuoi visualizzare il file Excel ora?",
                                              "Export statistiche",
                                              MessageBoxButtons.YesNo,
                                              MessageBoxIcon.Question);
            // Opening the file is optional; the method returns "OK" whichever button is pressed.
            if (dr == DialogResult.Yes)
                Execute(xlsfile);
            return "OK";
        }

        /// <summary>
        /// UseShellExecute lets the shell open the .xlsx with its associated application instead of
        /// running it as a program; the process is started and not waited on.
        /// </summary>
        private void Execute(string path)
        {
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(path);
            psi.RedirectStandardError = false;
            psi.RedirectStandardOutput = false;
            psi.UseShellExecute = true;
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo = psi;
            p.Start();
        }

        /// <summary>
        /// Fills p_dsSrc with DefinitivoEventoPrima, DefinitivoEventoDopo, ControlliPrima and
        /// ControlliDopo in that order, which becomes the worksheet order. It returns -1 after
        /// showing the error at the first failure, and 1 when all four load.
        /// </summary>
        private int exportDb(string dbPath, ref DataSet p_dsSrc)
        {
            OleDbConnectionStringBuilder csb = new OleDbConnectionStringBuilder();
            csb.Provider = "Microsoft.Jet.OLEDB.4.0";
            csb.DataSource = dbPath;
            csb["Persist Security Info"] = "False";
            String connString = csb.ConnectionString;

            OleDbConnection oleConn = new OleDbConnection(connString);
            try
            {
                oleConn.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show("(Apertura database appoggio): " + ex.Message, "Errore");
                return -1;
            }

            string errs;
            string strSql = "Select * from DefinitivoEventoPrima";
            int nRes = CaricaTabellaInDs(ref p_dsSrc, oleConn, strSql, "DefinitivoEventoPrima", out errs);
            if (nRes < 0)
            {
                oleConn.Close();
                MessageBox.Show(errs, "Errore");
                return -1;
            }
            strSql = "Select * from DefinitivoEventoDopo";
            nRes = CaricaTabellaInDs(ref p_dsSrc, oleConn, strSql, "DefinitivoEventoDopo", out errs);
            if (nRes < 0)
            {
                oleConn.Close();
                MessageBox.Show(errs, "Errore");
                return -1;
            }
            strSql = "Select * from ControlliPrima";
            nRes = CaricaTabellaInDs(ref p_dsSrc, oleConn, strSql, "ControlliPrima", out errs);
            if (nRes < 0)
            {
                oleConn.Close();
                MessageBox.Show(errs, "Errore");
                return -1;
            }
            oleConn.Close();

            strSql = "Select * from ControlliDopo";
            nRes = CaricaTabellaInDs(ref p_dsSrc, oleConn, strSql, "ControlliDopo", out errs);
            if (nRes < 0)
            {
                oleConn.Close();
                MessageBox.Show(errs, "Errore");
                return -1;
            }
            oleConn.Close();
            return 1;
        }

        /// <summary>
        /// Each DataTable becomes a worksheet named after the table, with the column names loaded
        /// as a header row at A1.
        /// </summary>
        private void GenerateExcel2007(string p_strPath, DataSet p_dsSrc)
        {
            using (ExcelPackage pck = new ExcelPackage())
            {
                foreach (DataTable dtmp in p_dsSrc.Tables)
                {
                    ExcelWorksheet wksh = pck.Workbook.Worksheets.Add(dtmp.TableName);

                    wksh.Cells["A1"].LoadFromDataTable(dtmp, true);
                    // The font is set for the whole sheet before AutoFitColumns so widths are
                    // measured with Calibri 10.
                    wksh.Cells.Style.Font.SetFromFont(new System.Drawing.Font("Calibri", 10));

                    wksh.Cells.AutoFitColumns();
                    // A1:XFD1 spans the entire first row, XFD being the last xlsx column, so the
                    // header style covers every loaded column.
                    using (var range = wksh.Cells["A1:XFD1"])
                    {
                        range.Style.Font.Bold = true;
                        range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.LightGray);
                    }

                    // EPPlus columns are 1-based and data starts at column A, so DataTable column
                    // 0 maps to worksheet column 1; the date format applies to the whole column.
                    for (int ii = 0; ii < dtmp.Columns.Count; ii++)
                        if (dtmp.Columns[ii].DataType == typeof(DateTime))
                            wksh.Column(ii + 1).Style.Numberformat.Format = "dd/MM/yyyy";
                }

                // GetAsByteArray builds the whole package in memory, and its bytes replace any
                // existing file at the path.
                if (File.Exists(p_strPath))
                    File.Delete(p_strPath);

                using (var fs = File.Create(p_strPath)) { fs.Close(); }
                File.WriteAllBytes(p_strPath, pck.GetAsByteArray());
            }
        }

        /// <summary>
        /// Returns 1 after Fill adds rows to the table named nometab in dsRitorno. Returns -1 with
        /// _lastErr describing the exception otherwise; the exception is caught, not rethrown.
        /// </summary>
        private int CaricaTabellaInDs(ref DataSet dsRitorno, OleDbConnection oleConn, string strQuery, string nometab, out string _lastErr)
        {
            int nRitorno = -1;
            _lastErr = "";

            OleDbCommand oleDbCommand1 = new OleDbCommand();
            OleDbDataAdapter oleDbDataAdapter1 = new OleDbDataAdapter();

            try
            {
                #region SELEZIONA
                oleDbCommand1.CommandText = strQuery;
                oleDbCommand1.Connection = oleConn;

                oleDbDataAdapter1.SelectCommand = oleDbCommand1;
                oleDbDataAdapter1.Fill(dsRitorno, nometab);
                nRitorno = 1;
                #endregion SELEZIONA

            }
            catch (Exception ex)
            {
                // numeroErrore shows nRitorno, which is still -1 here because it is set to 1 only
                // after Fill returns.
                _lastErr = String.Format("Funzione: {0}\n Message: {1}\n numeroErrore: {2}\n Stack Trace:\n {3}",
                    ex.TargetSite.Name, ex.Message, nRitorno.ToString(), ex.StackTrace);
            }
            finally
            {
                // The finally block disposes the adapter and command on both paths, while the
                // connection stays open or closed as the caller left it.
                oleDbDataAdapter1.Dispose();
                oleDbCommand1.Dispose();
            }
            return nRitorno;
        }
    }
}
