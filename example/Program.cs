using System;

namespace mExcelExport.Example
{
    // Does the calling program's part: export the staging database given as the first argument.
    static class Program
    {
        /// <summary>
        /// SaveFileDialog and MessageBox need a single-threaded apartment; without an argument,
        /// args[0] throws.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Console.WriteLine(new ExcelExportInterface().esportaStatistica(args[0]));
        }
    }
}
