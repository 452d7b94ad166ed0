/*
 * Moves presets, library presets and device units between the program and .xlsx workbooks, using
 * the Open XML SDK to read and build sheets and WPF file dialogs to pick the path. Each public Do*
 * entry point stores its calling window in a static field, asks for a path with GetFile or
 * SaveFile, and on a non-empty path hands off to the matching Process* method. Imports check the
 * header row, then read each data row through GetCell, which depends on the shared string table
 * the import stored in the static sst field. Preset rows are turned into one braced command string
 * before saving. Exports write a header row and then one row per item through InsertCell, and
 * SavePresets parses the same braced strings back into columns, so import and export share one
 * column layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Data;
using GalnoTor;



namespace GarroTro
{
    /// <summary>
    /// Every member is static and the fields below are shared by all calls, so the caller fields
    /// and the string table hold whatever the most recent entry point or import stored in them.
    /// </summary>
    static class FileOperations
    {

        /// <summary>
        /// Letters A to Z in order, indexed by ColumnName with a zero-based remainder, so chars[0]
        /// is 'A' and chars[25] is 'Z'.
        /// </summary>
        static char[] chars = {'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K','L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z'};

        /// <summary>
        /// Shared string part of the workbook most recently opened by an import, kept so GetCell
        /// can reach its table.
        /// </summary>
        public static SharedStringTablePart sstpart;
        /// <summary>
        /// GetCell reads this field for cells typed as shared strings, so each import assigns it
        /// right after opening the workbook and before its first GetCell call.
        /// </summary>
        public static SharedStringTable sst;  

        /// <summary>
        /// Preset window that started the current preset or library import or export; the preset
        /// Process* methods read its _m.userfile and call its LoadPresets or LoadLibrary, so it
        /// must be set before they run.
        /// </summary>
        public static PresetsForm _caller;
        /// <summary>
        /// Main window that started a unit import or export; ProcessImportUnits adds units to its
        /// collections and display, and ProcessExportUnits reads its userfile.
        /// </summary>
        public static MainWindow _othercaller;

        /// <summary>
        /// Imports presets into the user's preset store. A cancelled dialog yields an empty string,
        /// so nothing happens; exceptions thrown by ProcessImport are not caught here and reach the
        /// caller.
        /// </summary>
        public static void DoImport(PresetsForm caller)
        {
            _caller = caller;
            string fileName = GetFile();

            if (!string.IsNullOrEmpty(fileName))
            {
                ProcessImport(fileName);
            }
        }

        /// <summary>
        /// Same flow as DoImport, but ProcessImportL saves rows to the preset library and refreshes
        /// the library list instead of the user's presets.
        /// </summary>
        public static void DoImportL(PresetsForm caller)
        {
            _caller = caller;
            string fileName = GetFile();

            if (!string.IsNullOrEmpty(fileName))
            {
                ProcessImportL(fileName);
            }
        }

        /// <summary>
        /// Returns true when a path was chosen and ProcessImportUnits returned without throwing. A
        /// cancel gives false, and any exception is shown in a message box, logged with its stack
        /// trace, and also gives false. A wrong header row shows its own message and returns
        /// normally, so it still yields true.
        /// </summary>
        public static bool DoImportUnits(MainWindow caller)
        {
            _othercaller = caller;
            Console.WriteLine("Importing now");
                string fileName = GetFile();
            Console.WriteLine(fileName);
            if (!string.IsNullOrEmpty(fileName))
            {
                 try
                 {
                     ProcessImportUnits(fileName);
                 }
                 catch (Exception sr)
                 {
                    System.Windows.Forms.MessageBox.Show(sr.Message);
                    Console.WriteLine("ProcessUnitImport()=>" + sr.ToString());
                    return false;
                 }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false on cancel; otherwise it passes through ProcessExportUnits's result, which
        /// is false when building the workbook threw.
        /// </summary>
        public static bool DoExportUnits(MainWindow caller)
        {
            _othercaller = caller;
            Console.WriteLine("Exporting now");

            string fileName = SaveFile();
            Console.WriteLine(fileName);

            if (!string.IsNullOrEmpty(fileName))
            {
                return ProcessExportUnits(fileName);
            }
            return false;
        }

        /// <summary>
        /// Exports the user's presets. Any exception during the export is logged and shown in full,
        /// stack trace included, and the method then returns normally.
        /// </summary>
        public static void DoExport(PresetsForm caller)
        {
            _caller = caller;
            string fileName = SaveFile();

            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    ProcessExport(fileName);
                }
                catch (Exception sr)
                {
                    Console.WriteLine(sr.ToString());
                    System.Windows.Forms.MessageBox.Show(sr.ToString());
                }
            }
        }

        /// <summary>
        /// Exports the library presets; unlike DoExport it shows only the exception message, while
        /// the full text goes to the console.
        /// </summary>
        public static void DoExportL(PresetsForm caller)
        {
            _caller = caller;
            string fileName = SaveFile();

            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    ProcessExportL(fileName);
                }
                catch (Exception sr)
                {
                    Console.WriteLine(sr.ToString());
                    MessageBox.Show(sr.Message);
                }
            }
        }

        /// <summary>
        /// Shows an open dialog limited to .xlsx files and returns the chosen path, or an empty
        /// string when the dialog closes without a choice. ShowDialog returns a nullable bool, so
        /// comparing with true treats both false and null as a cancel.
        /// </summary>
        public static string GetFile()
        {
            Microsoft.Win32.OpenFileDialog Dlg = new Microsoft.Win32.OpenFileDialog();

            Dlg.DefaultExt = ".xlsx";
            Dlg.Filter = "Excel Files (*.xlsx)|*.xlsx";

            Nullable<bool> result = Dlg.ShowDialog();

            string filename = "";

            if (result == true)
            {
                filename = Dlg.FileName;
            }
            else return "";

            return filename;
        }

        /// <summary>
        /// Save counterpart of GetFile, with the same .xlsx filter and an empty string unless the
        /// user confirmed a path. DefaultExt lets the dialog add .xlsx to a name typed without an
        /// extension.
        /// </summary>
        public static string SaveFile()
        {
            Microsoft.Win32.SaveFileDialog Dlg = new Microsoft.Win32.SaveFileDialog();

            Dlg.DefaultExt = ".xlsx";
            Dlg.Filter = "Excel Files (*.xlsx)|*.xlsx";

            Nullable<bool> result = Dlg.ShowDialog();

             string filename = "";

            if (result == true)
            {
                filename = Dlg.FileName;
            }

            return filename;
        }

        /// <summary>
        /// Reads the first worksheet of the chosen workbook and turns each data row into a preset
        /// saved under the current user's file. Columns A to C hold name, model and MAC; D to G are
        /// four gains, H to K four levels, L to O four phantom flags and P to W eight route flags,
        /// the layout LoadHeaders and SavePresets write. Each value becomes a braced entry such as
        /// {G:0-2}, and the entries are joined into one preset string. Rows with any out-of-range
        /// value are reported and not saved.
        /// </summary>
        public static void ProcessImport(string fileName)
        {
            // FileShare.ReadWrite lets the file be opened while another process still has it open
            // for writing.
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Opened read-only (false), so the import changes nothing in the workbook.
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(fs, false))
                {
                    WorkbookPart wb = document.WorkbookPart;
                    // First() throws when the workbook has no shared string part, and that
                    // exception leaves this method. Storing the part and its table in the static
                    // fields is what lets GetCell resolve shared-string cells.
                    sstpart = wb.GetPartsOfType<SharedStringTablePart>().First();
                    sst = sstpart.SharedStringTable;
                    // Only the first worksheet part in the package is read; any other sheet is
                    // ignored.
                    Worksheet ws = wb.WorksheetParts.First().Worksheet;

                    IEnumerable<Cell> cells = ws.Descendants<Cell>();
                    // rows is a lazy query over the sheet; the loop below uses it both for the
                    // highest row number and to test whether a given row exists.
                    IEnumerable<Row> rows = ws.Descendants<Row>();
                    // The six header cells are joined with no separator and upper-cased, so a
                    // sheet written by LoadHeaders gives "Profile Name" + "Model" + "MAC" + "G1" +
                    // "G2" + "G3", which matches the expected string in any letter case. Columns
                    // after F are not checked.
                    string headerRow = GetCell(ws, "A", 1) + GetCell(ws, "B", 1) + GetCell(ws, "C", 1)
                        + GetCell(ws, "D", 1) + GetCell(ws, "E", 1) + GetCell(ws, "F", 1);
                    headerRow = headerRow.ToUpper();

                    Console.WriteLine(headerRow);
                    if (headerRow != "PROFILE NAMEMODELMACG1G2G3")
                    {
                        MessageBox.Show("This spreadsheet does not appear to be formatted correctly.  Verify that your column headers are correct.");
                        return;
                    }

                    // hadgain and hadlevel are reset for each row inside the loop, and the name,
                    // model, MAC and preset string are overwritten per row, so nothing carries
                    // over between presets.
                    bool hadgain = false;
                    bool hadlevel = false;
                    string presetName = "";
                    string presetModel = "";
                    string presetMac = "";
                    string presetString = "";
                    // validity collects one line per failed check across the whole sheet and is
                    // shown once at the end.
                    string validity = "";

                    // Rows are addressed by number from 2 up to the highest row number, and a
                    // number with no Row element, a blank line, is skipped.
                    for (uint r = 2; r <= rows.Max(x => x.RowIndex.Value); r++)
                    {
                        if (!rows.Any(x => x.RowIndex == r)) continue;
                        hadgain = false;
                        presetString = "";
                        // A missing cell in any column comes back from GetCell as an empty string,
                        // so a row can be saved with a blank name or model.
                        string cellVal = GetCell(ws, "A", r);
                        presetName = cellVal;
                        cellVal = GetCell(ws, "B", r);
                        presetModel = cellVal;

                        // GetCell already catches its own exceptions, so presetMac ends up an
                        // empty string through either path when column C has no cell.
                        try
                        {
                            cellVal = GetCell(ws, "C", r);
                            presetMac = cellVal;
                        }
                        catch (System.Exception se) { presetMac = ""; }

                        // ic is set again for each column: the cell's number, 0 for an empty cell
                        // and -1, which every range check refuses, for any other text.
                        int ic = 0;
                        cellVal = GetCell(ws, "D", r);
                        ic = cellVal == "" ? 0 : -1;
                        // TryParse accepts only whole numbers, so text such as "2.5" or "two"
                        // leaves ic at -1 and fails the range check that follows.
                        if (Int32.TryParse(cellVal, out int num))
                        {
                            ic = num;
                        }

                        // CheckGainsValues takes the value as written in the sheet (1 to 5),
                        // before the minus one below. An empty gain cell, a channel the model
                        // lacks, adds no entry.
                        if (cellVal != "")
                        {
                            // Worked example: a G1 cell of "3" passes the 1 to 5 check and adds
                            // {G:0-2}; a cell of "6" sets hadgain, so the row is reported instead
                            // of saved. Once hadgain is true, the || skips the later gain checks
                            // for this row.
                            hadgain = hadgain || CheckGainsValues(r, ic);
                            // The channel index after "G:" is zero-based, so columns D to G give
                            // channels 0 to 3.
                            presetString += "{G:0-" + (ic - 1).ToString() + "}";
                        }

                        cellVal = GetCell(ws, "E", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        if (cellVal != "")
                        {
                            hadgain = hadgain || CheckGainsValues(r, ic);
                            presetString += "{G:1-" + (ic - 1).ToString() + "}";
                        }

                        cellVal = GetCell(ws, "F", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }
                        if (cellVal != "")
                        {
                            hadgain = hadgain || CheckGainsValues(r, ic);
                            presetString += "{G:2-" + (ic - 1).ToString() + "}";
                        }

                        cellVal = GetCell(ws, "G", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }
                        if (cellVal != "")
                        {
                            hadgain = hadgain || CheckGainsValues(r, ic);
                            presetString += "{G:3-" + (ic - 1).ToString() + "}";
                        }

                        // hadlevel is reset here, while hadgain was reset at the top of the row.
                        hadlevel = false;
                        // An empty level cell gives ic 0, which passes the 0 to 100 check, so
                        // every level channel always adds an entry even when its cell is blank.
                        cellVal = GetCell(ws, "H", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }
                        // Worked example: an empty H cell passes and, after the padding below,
                        // becomes {L:0-00}; a cell of "100" is already longer than two characters
                        // and stays {L:0-100}.
                        hadlevel = hadlevel || CheckLevelsValues(r, ic);
                        // Levels are padded to two digits, so 7 is stored as "07". The raw cell
                        // text is used; a non-numeric cell fails the range check, so its row is
                        // not saved.
                        presetString += "{L:0-" + cellVal.PadLeft(2, '0') + "}";

                        cellVal = GetCell(ws, "I", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }
                        hadlevel = hadlevel || CheckLevelsValues(r, ic);
                        presetString += "{L:1-" + cellVal.PadLeft(2, '0') + "}";

                        cellVal = GetCell(ws, "J", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }
                        hadlevel = hadlevel || CheckLevelsValues(r, ic);
                        presetString += "{L:2-" + cellVal.PadLeft(2, '0') + "}";

                        cellVal = GetCell(ws, "K", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }
                        hadlevel = hadlevel || CheckLevelsValues(r, ic);
                        presetString += "{L:3-" + cellVal.PadLeft(2, '0') + "}";

                        // hadphantom is declared inside the loop, so it starts false on every row.
                        bool hadphantom = false;
                        cellVal = GetCell(ws, "L", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        // Phantom cells are written raw: an empty cell passes the 0-or-1 check as
                        // 0 but adds {P:0-} with nothing after the dash, which SavePresets later
                        // exports as 0.
                        hadphantom = hadphantom || CheckPhantomValues(r, ic);
                        presetString += "{P:0-" + cellVal + "}";

                        cellVal = GetCell(ws, "M", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadphantom = hadphantom || CheckPhantomValues(r, ic);
                        presetString += "{P:1-" + cellVal + "}";

                        cellVal = GetCell(ws, "N", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadphantom = hadphantom || CheckPhantomValues(r, ic);
                        presetString += "{P:2-" + cellVal + "}";

                        cellVal = GetCell(ws, "O", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadphantom = hadphantom || CheckPhantomValues(r, ic);
                        presetString += "{P:3-" + cellVal + "}";

                        // The eight route columns P to W are checked with CheckPhantomValues, so
                        // each must be empty, 0 or 1. Their keys are three letters such as RLL in
                        // place of a channel digit, and SavePresets maps each key back to a fixed
                        // column from 16 to 23.
                        bool hadroutecontrol = false;
                        cellVal = GetCell(ws, "P", r);
                        Console.WriteLine("   cell value >>{0}<<", cellVal);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        // An empty route cell adds {R:RLL-}; SavePresets skips entries with no
                        // value, leaving that export cell unwritten.
                        presetString += "{R:RLL-" + cellVal + "}";

                        cellVal = GetCell(ws, "Q", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:RLR-" + cellVal + "}";

                        cellVal = GetCell(ws, "R", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:RRL-" + cellVal + "}";

                        cellVal = GetCell(ws, "S", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:RRR-" + cellVal + "}";

                        cellVal = GetCell(ws, "T", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:MLL-" + cellVal + "}";

                        cellVal = GetCell(ws, "U", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:MLR-" + cellVal + "}";

                        cellVal = GetCell(ws, "V", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:MRL-" + cellVal + "}";

                        cellVal = GetCell(ws, "W", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:MRR-" + cellVal + "}";

                        // A row can add up to four lines, one per failed group, each beginning
                        // with the preset name.
                        if (hadroutecontrol)
                            validity += presetName + " Routes must be 0 or 1\r\n";

                        if (hadgain)
                            validity += presetName + " Gains must be in the range of 1 - 5\r\n";

                        if (hadlevel)
                            validity += presetName + " Levels must be in the range of 0 to 100\r\n";

                        if (hadphantom)
                            validity += presetName + " Phantoms must be 0 or 1\r\n";

                        // A row that failed a range check is not saved; the validity text reports
                        // it afterwards.
                        if (!(hadgain || hadlevel || hadphantom || hadroutecontrol))
                            LorlaRix.Datamanager.SavePreset(_caller._m.userfile, presetName, presetModel, presetMac, presetString);
                    }

                    // When any row was flagged, the form still shows the rows that were saved,
                    // and the list is shown instead of the completion message.
                    if (!string.IsNullOrEmpty(validity))
                    {
                        _caller.LoadPresets("");
                        MessageBox.Show(validity);
                        return;
                    }

                    // Reached only when no row failed a check, so every existing data row was
                    // passed to SavePreset.
                    _caller.LoadPresets("");
                    MessageBox.Show("Import Complete");
                    return;
                }
            }
        }

        /// <summary>
        /// Library counterpart of ProcessImport: the same header check, columns and preset string
        /// format, but each valid row goes to SaveLibraryPreset, which takes no user file, and the
        /// library list is reloaded at the end. Changes to row parsing have to be made in both
        /// methods for the two imports to keep reading the same sheet layout.
        /// </summary>
        public static void ProcessImportL(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(fs, false))
                {
                    WorkbookPart wb = document.WorkbookPart;
                    // Replaces whatever string table an earlier import left in the static fields
                    // before any cell of this workbook is read.
                    sstpart = wb.GetPartsOfType<SharedStringTablePart>().First();
                    sst = sstpart.SharedStringTable;
                    Worksheet ws = wb.WorksheetParts.First().Worksheet;

                    IEnumerable<Cell> cells = ws.Descendants<Cell>();
                    IEnumerable<Row> rows = ws.Descendants<Row>();
                    string headerRow = GetCell(ws, "A", 1) + GetCell(ws, "B", 1) + GetCell(ws, "C", 1)
                        + GetCell(ws, "D", 1) + GetCell(ws, "E", 1) + GetCell(ws, "F", 1);
                    headerRow = headerRow.ToUpper();

                    Console.WriteLine(headerRow);
                    // The accepted header is the same as for user presets, so a sheet exported by
                    // either DoExport or DoExportL can be imported through either path.
                    if (headerRow != "PROFILE NAMEMODELMACG1G2G3")
                    {
                        MessageBox.Show("This spreadsheet does not appear to be formatted correctly.  Verify that your column headers are correct.");
                        return;
                    }

                    bool hadgain = false;
                    bool hadlevel = false;
                    string presetName = "";
                    string presetModel = "";
                    string presetMac = "";
                    string presetString = "";
                    string validity = "";

                    // As in ProcessImport, rows run to the highest row number and blank lines are
                    // skipped.
                    for (uint r = 2; r <= rows.Max(x => x.RowIndex.Value); r++)
                    {
                        if (!rows.Any(x => x.RowIndex == r)) continue;
                        hadgain = false;
                        presetString = "";
                        string cellVal = GetCell(ws, "A", r);
                        presetName = cellVal;
                        cellVal = GetCell(ws, "B", r);
                        presetModel = cellVal;

                        try
                        {
                            cellVal = GetCell(ws, "C", r);
                            presetMac = cellVal;
                        }
                        catch (System.Exception se) { presetMac = ""; }

                        // As in ProcessImport, ic is set again for each column.
                        int ic = 0;
                        cellVal = GetCell(ws, "D", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out int num))
                        {
                            ic = num;
                        }

                        if (cellVal != "")
                        {
                            hadgain = hadgain || CheckGainsValues(r, ic);
                            presetString += "{G:0-" + (ic - 1).ToString() + "}";
                        }

                        cellVal = GetCell(ws, "E", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        if (cellVal != "")
                        {
                            hadgain = hadgain || CheckGainsValues(r, ic);
                            presetString += "{G:1-" + (ic - 1).ToString() + "}";
                        }

                        cellVal = GetCell(ws, "F", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }
                        if (cellVal != "")
                        {
                            hadgain = hadgain || CheckGainsValues(r, ic);
                            presetString += "{G:2-" + (ic - 1).ToString() + "}";
                        }

                        cellVal = GetCell(ws, "G", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }
                        if (cellVal != "")
                        {
                            hadgain = hadgain || CheckGainsValues(r, ic);
                            presetString += "{G:3-" + (ic - 1).ToString() + "}";
                        }

                        hadlevel = false;
                        cellVal = GetCell(ws, "H", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }
                        // As in ProcessImport, an empty level cell passes as 0 and is stored as
                        // 00.
                        hadlevel = hadlevel || CheckLevelsValues(r, ic);
                        presetString += "{L:0-" + cellVal.PadLeft(2, '0') + "}";

                        cellVal = GetCell(ws, "I", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }
                        hadlevel = hadlevel || CheckLevelsValues(r, ic);
                        presetString += "{L:1-" + cellVal.PadLeft(2, '0') + "}";

                        cellVal = GetCell(ws, "J", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }
                        hadlevel = hadlevel || CheckLevelsValues(r, ic);
                        presetString += "{L:2-" + cellVal.PadLeft(2, '0') + "}";

                        cellVal = GetCell(ws, "K", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }
                        hadlevel = hadlevel || CheckLevelsValues(r, ic);
                        presetString += "{L:3-" + cellVal.PadLeft(2, '0') + "}";

                        bool hadphantom = false;
                        cellVal = GetCell(ws, "L", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        // Empty phantom cells pass the check as 0 and are stored with nothing
                        // after the dash.
                        hadphantom = hadphantom || CheckPhantomValues(r, ic);
                        presetString += "{P:0-" + cellVal + "}";

                        cellVal = GetCell(ws, "M", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadphantom = hadphantom || CheckPhantomValues(r, ic);
                        presetString += "{P:1-" + cellVal + "}";

                        cellVal = GetCell(ws, "N", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadphantom = hadphantom || CheckPhantomValues(r, ic);
                        presetString += "{P:2-" + cellVal + "}";

                        cellVal = GetCell(ws, "O", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadphantom = hadphantom || CheckPhantomValues(r, ic);
                        presetString += "{P:3-" + cellVal + "}";

                        bool hadroutecontrol = false;
                        cellVal = GetCell(ws, "P", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        // Routes reuse the phantom 0-or-1 check, as in ProcessImport.
                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:RLL-" + cellVal + "}";

                        cellVal = GetCell(ws, "Q", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:RLR-" + cellVal + "}";

                        cellVal = GetCell(ws, "R", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:RRL-" + cellVal + "}";

                        cellVal = GetCell(ws, "S", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:RRR-" + cellVal + "}";

                        cellVal = GetCell(ws, "T", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:MLL-" + cellVal + "}";

                        cellVal = GetCell(ws, "U", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:MLR-" + cellVal + "}";

                        cellVal = GetCell(ws, "V", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:MRL-" + cellVal + "}";

                        cellVal = GetCell(ws, "W", r);
                        ic = cellVal == "" ? 0 : -1;
                        if (Int32.TryParse(cellVal, out num))
                        {
                            ic = num;
                        }

                        hadroutecontrol = hadroutecontrol || CheckPhantomValues(r, ic);
                        presetString += "{R:MRR-" + cellVal + "}";

                        if (hadroutecontrol)
                            validity += presetName + " Routes must be 0 or 1\r\n";

                        if (hadgain)
                            validity += presetName + " Gains must be in the range of 1 - 5\r\n";

                        if (hadlevel)
                            validity += presetName + " Levels must be in the range of 0 to 100\r\n";

                        if (hadphantom)
                            validity += presetName + " Phantoms must be 0 or 1\r\n";

                        // Flagged rows are only reported, not saved.
                        if (!(hadgain || hadlevel || hadphantom || hadroutecontrol))
                            LorlaRix.Datamanager.SaveLibraryPreset(presetName, presetModel, presetMac, presetString);
                    }

                    // When rows were flagged, those that passed were already saved to the library,
                    // so the list is reloaded before the message is shown.
                    if (!string.IsNullOrEmpty(validity))
                    {
                        _caller.LoadLibrary("");
                        MessageBox.Show(validity);
                        return;
                    }

                    _caller.LoadLibrary("");
                    MessageBox.Show("Import Complete");
                    return;
                }
            }
        }
        
        /// <summary>
        /// Reads unit rows (name, manufacturer, model, IP, MAC and tags in columns A to F) and adds
        /// each as a new unit object to the main window. Unlike the preset imports nothing is
        /// range-checked; every existing row becomes a unit. The additions are queued to the UI
        /// thread and not awaited, so this method returns before they have run.
        /// </summary>
        public static void ProcessImportUnits(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(fs, false))
                {
                    WorkbookPart wb = document.WorkbookPart;
                    sstpart = wb.GetPartsOfType<SharedStringTablePart>().First();
                    sst = sstpart.SharedStringTable;
                    Worksheet ws = wb.WorksheetParts.First().Worksheet;

                    IEnumerable<Cell> cells = ws.Descendants<Cell>();
                    IEnumerable<Row> rows = ws.Descendants<Row>();
                    string headerRow = GetCell(ws, "A", 1) + GetCell(ws, "B", 1) + GetCell(ws, "C", 1)
                        + GetCell(ws, "D", 1) + GetCell(ws, "E", 1) + GetCell(ws, "F", 1);
                    headerRow = headerRow.ToUpper();

                    Console.WriteLine(headerRow);
                    // Matches the six headers LoadUnitHeaders writes, "Unit Name", "Mfr", "Model",
                    // "IP", "MAC" and "Tags", joined and upper-cased.
                    if (headerRow != "UNIT NAMEMFRMODELIPMACTAGS")
                    {
                        MessageBox.Show("This spreadsheet does not appear to be formatted correctly.  Verify that your column headers are correct.");
                        return;
                    }

                    string name = "";
                    string model = "";
                    string ip = "";
                    string mac = "";
                    string tags = "";
                    string mfr = "";

                    string validity = "";

                    for (uint r = 2; r <= rows.Max(x => x.RowIndex.Value); r++)
                    {
                        // Row numbers with no Row element are skipped, as in the preset imports.
                        if (!rows.Any(x => x.RowIndex == r)) continue;
                        name = GetCell(ws, "A", r);
                        mfr = GetCell(ws, "B", r);
                        model = GetCell(ws, "C", r);
                        ip = GetCell(ws, "D", r);
                        try
                        {
                            mac = GetCell(ws, "E", r);
                        }
                        catch (System.Exception se) { mac = ""; }

                        try
                        {
                            tags = GetCell(ws, "F", r);
                        }
                        catch (System.Exception se) { tags = ""; }

                        danteUnit du = new danteUnit();
                        // The name is upper-cased here and the same upper-case form is the
                        // dictionary key below, so names differing only in letter case refer to
                        // one unit.
                        du.Name = name.ToUpper();
                        du.mac = mac;
                        du.Model = model;
                        du.mfr2 = mfr;
                        du.IpAddress = ip;
                        du.keywords = tags;
                        du.c = _othercaller.danteListener;
                        Console.WriteLine("    adding {0} at >>{1}<<", du.Name, du.IpAddress);


                        // Task.Run starts work whose only step is to post back: BeginInvoke queues
                        // the lambda on the dispatcher of the device panel, where UI objects may
                        // be touched. du is a new local on each iteration, so each queued lambda
                        // captures its own unit.
                        _ = Task.Run(() =>
                        {
                            try
                            {
                                _othercaller.device_tabPanel.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // The handler is attached before RequestRNetState is called,
                                    // so any deviceUpdated event raised after that call is
                                    // forwarded to RefreshAddToDisplay.
                                    du.deviceUpdated += (s, ev) => _othercaller.RefreshAddToDisplay(ev.device);
                                    // TryAdd leaves an existing entry with the same upper-case
                                    // name in place and returns false; the new unit is still
                                    // passed to updateDisplay and RequestRNetState on the next
                                    // lines.
                                    _othercaller.danteUnits.TryAdd(du.Name.ToUpper(), du);
                                    _othercaller.updateDisplay(du, null);
                                    du.RequestRNetState();
                                }));
                            }
                            catch (Exception ef)
                            {
                                // This catch covers only the call to BeginInvoke; exceptions
                                // thrown later inside the queued lambda run on the dispatcher and
                                // are not caught here.
                                Console.WriteLine("import-add-2-display:" + ef.ToString());
                            }
                        });
                    }

                    if (!string.IsNullOrEmpty(validity))
                    {
                        MessageBox.Show(validity);
                        return;
                    }

                    // The message can appear before the queued additions have run, since they were
                    // only posted to the dispatcher.
                    MessageBox.Show("Import Complete");
                    return;
                }
            }
        }

        /// <summary>
        /// Writes every unit returned by GetUnits for the main window's user file to a new workbook
        /// with one sheet named "Units": LoadUnitHeaders fills row 1 and SaveUnits the rows from 2
        /// on. Any exception is shown, logged and turned into false; on success it returns true.
        /// </summary>
        public static bool ProcessExportUnits(string fileName)
        {
            try
            {
                Console.WriteLine(_othercaller.userfile);
                Console.WriteLine("Saving to {0}", fileName);

                // Units are read before the file is created, so a failure here leaves no new file
                // at the chosen path.
                Dictionary<string, danteUnit> units = LorlaRix.Datamanager.GetUnits(_othercaller.userfile);

                // Create a spreadsheet document by supplying the filepath.
                // By default, AutoSave = true, Editable = true, and Type = xlsx.
                using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook))
                {
                    // Add a WorkbookPart to the document.
                    WorkbookPart workbookpart = spreadsheetDocument.AddWorkbookPart();
                    workbookpart.Workbook = new Workbook();

                    // Add a SharedStringTablePart to the WorkbookPart.
                    WorkbookPart wbPart = spreadsheetDocument.WorkbookPart;
                    // A freshly created package has no shared string part, so this adds one; it
                    // stays empty because every cell written below is typed String with its text
                    // in CellValue.
                    SharedStringTablePart sstPart = wbPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                    if (sstPart == null)
                    {
                        sstPart = wbPart.AddNewPart<SharedStringTablePart>();
                    }
                    sstPart.SharedStringTable = new SharedStringTable();

                    // Add a WorksheetPart to the WorkbookPart.
                    WorksheetPart newWorksheetPart = workbookpart.AddNewPart<WorksheetPart>();
                    // The worksheet starts with an empty SheetData, which InsertCell finds with
                    // GetFirstChild and fills.
                    newWorksheetPart.Worksheet = new Worksheet(new SheetData());

                    // Add Sheets to the Workbook.
                    Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.
                        AppendChild<Sheets>(new Sheets());

                    // Append a new worksheet and associate it with the workbook.
                    Sheet sheet = new Sheet() { Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(newWorksheetPart), 
                        SheetId = 1, Name = "Units" };
                    sheets.Append(sheet);

                    // Headers go first so row 1 is created before any data row, and InsertCell's
                    // appending keeps the rows in rising order.
                    LoadUnitHeaders(newWorksheetPart.Worksheet);
                    SaveUnits(units, newWorksheetPart.Worksheet);

                    workbookpart.Workbook.Save();

                    // Close the document.
                    spreadsheetDocument.Close();
                }

                return true;

            }
            catch (Exception ef)
            {
                MessageBox.Show(ef.Message);
                Console.WriteLine("export ss build " + ef.ToString());
                return false;

            }
        }

        /// <summary>
        /// Returns true when g is outside 1 to 5, meaning the value failed. Worked example: 0 or 6
        /// gives true, 3 gives false, and -1, which the import sets for non-numeric text, gives
        /// true.
        /// </summary>
        static bool CheckGainsValues(uint row, int g)
        {
            bool hadGain = false;

            if (g < 1 || g > 5)
            {
                hadGain = true;
            }
            return hadGain;
        }

        /// <summary>
        /// Returns true when g is outside 0 to 100; 0 itself, which an empty cell produces, passes.
        /// </summary>
        static bool CheckLevelsValues(uint row, int g)
        {
            bool hadlevel = false;
            if (g < 0 || g > 100)
            {
                hadlevel = true;
            }
            return hadlevel;
        }

        /// <summary>
        /// Returns true unless g is 0 or 1. The imports use it for both phantom and route columns,
        /// and an empty cell, read as 0, passes.
        /// </summary>
        static bool CheckPhantomValues(uint row, int g)
        {
            bool hadphantom = false;
            if (g < 0 || g > 1)
            {
                hadphantom = true;
            }
            return hadphantom;
        }

        /// <summary>
        /// Returns the text of the cell at columnName and rowIndex, or an empty string when the row
        /// or cell is absent or reading it throws. The cell is found by comparing its CellReference
        /// with the column letters plus the row number, ignoring case, so ("D", 7) looks for "D7".
        /// Shared-string cells are resolved through the static sst table, other cells give their
        /// raw CellValue text, and cells with neither give their inline string.
        /// </summary>
        static string GetCell(Worksheet worksheet, string columnName, uint rowIndex)
        {
            try
            {
                // GetRow throws when no row has this index, and the catch below turns that into an
                // empty string.
                Row row = GetRow(worksheet, rowIndex);
                string value = "";

                if (row == null) return "";

                Cell cell = null;

                cell = row.Elements<Cell>().Where(c => string.Compare(c.CellReference.Value, columnName +
                        rowIndex, true) == 0).FirstOrDefault();
                // When no cell matches, FirstOrDefault gives null and this call throws, so a
                // missing cell also ends in the catch and returns an empty string.
                cell.ToString();

                if (cell.DataType != null && cell.DataType == CellValues.SharedString)
                {
                    // For a shared-string cell the stored value is an index into the table, so "4"
                    // selects the fifth item; InnerText joins all the text inside that item.
                    int stringIndex = Int32.Parse(cell.CellValue.Text);
                    value = sst.ChildElements[stringIndex].InnerText;
                }
                else
                if (cell.CellValue != null)
                {
                    // Cells typed String by the exports land here, so "3" comes back exactly as
                    // written; numeric cells give their stored form, which can differ from what a
                    // spreadsheet displays.
                    value = cell.CellValue.Text.ToString();
                }
                else if (cell.InlineString != null)
                {
                    // SavePresets writes the MAC as an inline string.
                    value = cell.InlineString.InnerText;
                }

                return value;

            } catch (Exception er) 
            {
                Console.WriteLine("GetRow():" + er.ToString());
                return "";
            }

        }

        /// <summary>
        /// Returns the first row in the sheet data whose RowIndex equals rowIndex; First() throws
        /// when none matches, so the result is never null.
        /// </summary>
        static Row GetRow(Worksheet worksheet, uint rowIndex)
        {
            return worksheet.GetFirstChild<SheetData>().
              Elements<Row>().Where(r => r.RowIndex == rowIndex).First();
        }

        /// <summary>
        /// Writes the current user's presets to a new workbook with one sheet named "Presets":
        /// LoadHeaders fills row 1 and SavePresets one row per preset from row 2.
        /// SpreadsheetDocument.Create replaces an existing file at that path. Exceptions leave this
        /// method and are handled by DoExport.
        /// </summary>
        public static void ProcessExport(string fileName)
        {
            Console.WriteLine(_caller._m.userfile);
            List<RNetPreset> presets = LorlaRix.Datamanager.AvailablePresets(_caller._m.userfile, "");

            // Create a spreadsheet document by supplying the filepath.
            // By default, AutoSave = true, Editable = true, and Type = xlsx.
            using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook))
            {
                // Add a WorkbookPart to the document.
                WorkbookPart workbookpart = spreadsheetDocument.AddWorkbookPart();
                workbookpart.Workbook = new Workbook();

                // Add a SharedStringTablePart to the WorkbookPart.
                WorkbookPart wbPart = spreadsheetDocument.WorkbookPart;
                // Always absent in a fresh package, so a part is added; no cell written below
                // refers to it.
                SharedStringTablePart sstPart = wbPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                if (sstPart == null)
                {
                    sstPart = wbPart.AddNewPart<SharedStringTablePart>();
                }
                sstPart.SharedStringTable = new SharedStringTable();

                // Add a WorksheetPart to the WorkbookPart.
                WorksheetPart newWorksheetPart = workbookpart.AddNewPart<WorksheetPart>();
                newWorksheetPart.Worksheet = new Worksheet(new SheetData());

                // Add Sheets to the Workbook.
                Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.
                    AppendChild<Sheets>(new Sheets());

                // Append a new worksheet and associate it with the workbook.
                Sheet sheet = new Sheet() { Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(newWorksheetPart), SheetId = 1, Name = "Presets" };
                sheets.Append(sheet);

                // The header row comes first so InsertCell appends row 1 ahead of the data rows.
                LoadHeaders(newWorksheetPart.Worksheet);
                SavePresets(presets, newWorksheetPart.Worksheet);

                workbookpart.Workbook.Save();

                // Close the document.
                spreadsheetDocument.Close();
            }

            // Shown only when the workbook was built without an exception.
            MessageBox.Show("Export Complete.");
        }

        /// <summary>
        /// Same workbook layout as ProcessExport, filled from the library presets instead of the
        /// user's; the user file is only logged here.
        /// </summary>
        public static void ProcessExportL(string fileName)
        {
            Console.WriteLine(_caller._m.userfile);
            List<RNetPreset> presets = LorlaRix.Datamanager.LibraryPresets("");

            // Create a spreadsheet document by supplying the filepath.
            // By default, AutoSave = true, Editable = true, and Type = xlsx.
            using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook))
            {
                // Add a WorkbookPart to the document.
                WorkbookPart workbookpart = spreadsheetDocument.AddWorkbookPart();
                workbookpart.Workbook = new Workbook();

                // Add a SharedStringTablePart to the WorkbookPart.
                WorkbookPart wbPart = spreadsheetDocument.WorkbookPart;
                SharedStringTablePart sstPart = wbPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                if (sstPart == null)
                {
                    sstPart = wbPart.AddNewPart<SharedStringTablePart>();
                }
                sstPart.SharedStringTable = new SharedStringTable();

                // Add a WorksheetPart to the WorkbookPart.
                WorksheetPart newWorksheetPart = workbookpart.AddNewPart<WorksheetPart>();
                newWorksheetPart.Worksheet = new Worksheet(new SheetData());

                // Add Sheets to the Workbook.
                Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.
                    AppendChild<Sheets>(new Sheets());

                // Append a new worksheet and associate it with the workbook.
                Sheet sheet = new Sheet() { Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(newWorksheetPart), 
                    SheetId = 1, Name = "Presets" };
                sheets.Append(sheet);

                LoadHeaders(newWorksheetPart.Worksheet);
                SavePresets(presets, newWorksheetPart.Worksheet);

                workbookpart.Workbook.Save();

                // Close the document.
                spreadsheetDocument.Close();
            }

            MessageBox.Show("Export Complete.");
        }

        /// <summary>
        /// Writes the 23 header texts of the preset sheet into row 1, columns 1 to 23 (A to W). The
        /// first six must read Profile Name, Model, MAC, G1, G2, G3 for the imports' header check
        /// to accept the file; the rest name the columns SavePresets fills by offset: gains at 4 to
        /// 7, levels at 8 to 11, phantoms at 12 to 15 and the route keys at 16 to 23.
        /// </summary>
        static void LoadHeaders(Worksheet w)
        {
            Cell cell = new Cell();
            Cell col = InsertCell(1, 1, w);
            // Header cells are typed String with the text in CellValue, so no shared string entry
            // is needed.
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("Profile Name");

            col = InsertCell(1, 2, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("Model");
            col = InsertCell(1, 3, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("MAC");
            col = InsertCell(1, 4, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("G1");
            col = InsertCell(1, 5, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("G2");
            col = InsertCell(1, 6, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("G3");
            col = InsertCell(1, 7, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("G4");
            // Levels start at column 8, which SavePresets reaches as channel digit plus 8.
            col = InsertCell(1, 8, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("L1");
            col = InsertCell(1, 9, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("L2");
            col = InsertCell(1, 10, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("L3");
            col = InsertCell(1, 11, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("L4");
            // Phantoms start at column 12, which SavePresets reaches as channel digit plus 12.
            col = InsertCell(1, 12, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("P1");
            col = InsertCell(1, 13, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("P2");
            col = InsertCell(1, 14, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("P3");
            col = InsertCell(1, 15, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("P4");
            // Route headers use the same three-letter keys as the preset string, at fixed columns
            // 16 to 23.
            col = InsertCell(1, 16, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("RLL");
            col = InsertCell(1, 17, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("RLR");
            col = InsertCell(1, 18, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("RRL");
            col = InsertCell(1, 19, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("RRR");
            col = InsertCell(1, 20, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("MLL");
            col = InsertCell(1, 21, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("MLR");
            col = InsertCell(1, 22, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("MRL");
            col = InsertCell(1, 23, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("MRR");

        }

        /// <summary>
        /// Writes the six unit headers in row 1; joined and upper-cased they give exactly the
        /// header string ProcessImportUnits accepts.
        /// </summary>
        static void LoadUnitHeaders(Worksheet w)
        {
            Cell cell = new Cell();
            Cell col = InsertCell(1, 1, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("Unit Name");

            col = InsertCell(1, 2, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("Mfr");
            col = InsertCell(1, 3, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("Model");
            col = InsertCell(1, 4, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("IP");
            col = InsertCell(1, 5, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("MAC");
            col = InsertCell(1, 6, w);
            col.DataType = CellValues.String;
            col.CellValue = new CellValue("Tags");

        }

        /// <summary>
        /// Writes one row per preset from row 2, with name, model and MAC in columns 1 to 3, then
        /// parses the preset string's braced entries and writes each value to its column. Values
        /// reverse the import: gains get one added back, levels lose their zero padding, and empty
        /// phantom values become 0. A value Convert.ToUInt16 cannot parse throws and ends the
        /// export.
        /// </summary>
        static void SavePresets(List<RNetPreset> presets, Worksheet w)
        {
            uint row = 2;
            Cell cell = new Cell();

            foreach (RNetPreset p in presets)
            {
                Console.WriteLine(p.presetName + ":" + p.presetString);
                cell = InsertCell(row, 1, w);
                cell.DataType = CellValues.String;

                cell.CellValue = new CellValue(p.presetName);

                cell = InsertCell(row, 2, w);
                cell.DataType = CellValues.String;
                cell.CellValue = new CellValue(p.presetModel);

                // The MAC is written as an inline string; an empty MAC is written as a single
                // space, which a later import reads back as " " rather than an empty string.
                cell = InsertCell(row, 3, w);
                if (string.IsNullOrEmpty(p.macaddr))
                {
                    cell.DataType = CellValues.InlineString;
                    cell.InlineString = new InlineString() { Text = new Text(" ") };
                }
                else
                {
                    cell.DataType = CellValues.InlineString;
                    cell.InlineString = new InlineString() { Text = new Text(p.macaddr) };
                }

                // The lazy .*? stops each match at the first closing brace, so "{G:0-2}{L:0-07}"
                // yields "G:0-2" and "L:0-07" as separate matches.
                string pat = @"\{(.*?)\}";

                foreach (Match m in Regex.Matches(p.presetString, pat))
                {
                    Console.WriteLine(p.presetName + " " + m.Groups[1]);
                    // Splitting on ':' gives the command letter in temp[0] and the channel-value
                    // part, such as "0-2" or "RLL-1", in temp[1].
                    string[] temp = m.Groups[1].ToString().Split(':');
                    string command = temp[0];
                    string ch = "";
                    string val = "";

                    switch (command)
                    {
                        case "G":
                            ch = temp[1].Substring(0, 1);
                            val = temp[1].Substring(2);
                            if (ch != "G")
                            {
                                // Column = channel + 4, so channel 0 lands in column 4 (D, header
                                // G1). The stored zero-based value is raised by one, so "2" is
                                // written as 3, the number the sheet held at import.
                                cell = InsertCell(row, Convert.ToUInt16(ch) + 4u, w);
                                cell.DataType = CellValues.String;
                                cell.CellValue = new CellValue((Convert.ToUInt16(val) + 1).ToString());

                            }
                            Console.WriteLine("Command:{0}, channel;{1}, value:{2}", command, ch, val);
                            break;

                        case "P":
                            ch = temp[1].Substring(0, 1);
                            val = temp[1].Substring(2);
                            if (ch != "G")
                            {
                                Console.WriteLine("Found phantom value **{0}**", val);
                                // An entry such as {P:0-} from an empty import cell has no value,
                                // so it is written as 0.
                                if (string.IsNullOrEmpty(val)) val = "0";
                                // Column = channel + 12, so channel 0 is column 12 (L, header P1).
                                cell = InsertCell(row, Convert.ToUInt16(ch) + 12u, w);
                                cell.DataType = CellValues.String;
                                cell.CellValue = new CellValue(Convert.ToUInt16(val).ToString());
                            }
                            Console.WriteLine("Command:{0}, channel:{1}, value:{2}", command, ch, val);
                            break;

                        case "L":
                            ch = temp[1].Substring(0, 1);
                            val = temp[1].Substring(2);
                            if (ch != "G")
                            {
                                // Column = channel + 8, so channel 0 is column 8 (H, header L1);
                                // parsing "07" gives 7, so the padding does not reach the sheet.
                                cell = InsertCell(row, Convert.ToUInt16(ch) + 8u, w);
                                cell.DataType = CellValues.String;
                                cell.CellValue = new CellValue(Convert.ToUInt16(val).ToString());
                            }
                            Console.WriteLine("Command:{0}, channel;{1}, value:{2}", command, ch, val);
                            break;

                        case "R":
                            // Route keys are three letters, so the value starts after the dash at
                            // index 4; "RLL-1" gives key "RLL" and value "1".
                            ch = temp[1].Substring(0, 3);
                            val = temp[1].Substring(4);
                            Console.WriteLine("Command:{0}, channel;{1}, value:{2} {3}", command, ch, val, temp[1]);

                            // An empty route value writes nothing, leaving that cell absent in the
                            // row.
                            if (!string.IsNullOrEmpty(val))
                            {
                                // Each key has a fixed column from 16 (RLL, column P) to 23 (MRR,
                                // column W), matching LoadHeaders and the import's P to W reads; a
                                // key not listed here writes nothing.
                                if (ch == "RLL")
                                {
                                    cell = InsertCell(row, 16, w);
                                    cell.DataType = CellValues.String;
                                    cell.CellValue = new CellValue(Convert.ToUInt16(val).ToString());
                                }
                                if (ch == "RLR")
                                {
                                    cell = InsertCell(row, 17, w);
                                    cell.DataType = CellValues.String;
                                    cell.CellValue = new CellValue(Convert.ToUInt16(val).ToString());
                                }
                                if (ch == "RRL")
                                {
                                    cell = InsertCell(row, 18, w);
                                    cell.DataType = CellValues.String;
                                    cell.CellValue = new CellValue(Convert.ToUInt16(val).ToString());
                                }
                                if (ch == "RRR")
                                {
                                    cell = InsertCell(row, 19, w);
                                    cell.DataType = CellValues.String;
                                    cell.CellValue = new CellValue(Convert.ToUInt16(val).ToString());
                                }
                                if (ch == "MLL")
                                {
                                    cell = InsertCell(row, 20, w);
                                    cell.DataType = CellValues.String;
                                    cell.CellValue = new CellValue(Convert.ToUInt16(val).ToString());
                                }
                                if (ch == "MLR")
                                {
                                    cell = InsertCell(row, 21, w);
                                    cell.DataType = CellValues.String;
                                    cell.CellValue = new CellValue(Convert.ToUInt16(val).ToString());
                                }
                                if (ch == "MRL")
                                {
                                    cell = InsertCell(row, 22, w);
                                    cell.DataType = CellValues.String;
                                    cell.CellValue = new CellValue(Convert.ToUInt16(val).ToString());
                                }
                                if (ch == "MRR")
                                {
                                    cell = InsertCell(row, 23, w);
                                    cell.DataType = CellValues.String;
                                    cell.CellValue = new CellValue(Convert.ToUInt16(val).ToString());
                                }
                                Console.WriteLine("Command:{0}, channe;{1}, value:{2}", command, ch, val);
                            }
                            break;
                    }

                }

                // row advances once per preset, even when its string held no braced entries.
                row++;

            }

        }


        /// <summary>
        /// Writes one row per unit from row 2 in the dictionary's enumeration order: device name,
        /// manufacturer, model, IP, MAC and tags in columns 1 to 6, the order ProcessImportUnits
        /// reads. Empty or null IP, MAC and tags are written as empty strings.
        /// </summary>
        static void SaveUnits(Dictionary<string, danteUnit> units, Worksheet w)
        {
            uint row = 2;
            Cell cell = new Cell();

            foreach (var u in units)
            {
                Console.WriteLine(u.Value.DeviceName() + ":" + u.Value.Name);
                cell = InsertCell(row, 1, w);
                cell.DataType = CellValues.String;
                // Column A receives DeviceName(); on import that column is assigned, upper-cased,
                // to Name.
                cell.CellValue = new CellValue(u.Value.DeviceName());

                cell = InsertCell(row, 2, w);
                cell.DataType = CellValues.String;
                cell.CellValue = new CellValue(u.Value.mfr2);

                cell = InsertCell(row, 3, w);
                cell.DataType = CellValues.String;
                cell.CellValue = new CellValue(u.Value.Model);

                cell = InsertCell(row, 4, w);
                cell.DataType = CellValues.String;
                // The IP, MAC and tags cells are always created, so every unit row has all six
                // cells.
                if (string.IsNullOrEmpty(u.Value.IpAddress))
                {
                    cell.CellValue = new CellValue("");
                }
                else
                {
                    cell.CellValue = new CellValue(u.Value.IpAddress);
                }
                cell = InsertCell(row, 5, w);
                cell.DataType = CellValues.String;
                if (string.IsNullOrEmpty(u.Value.mac))
                {
                    cell.CellValue = new CellValue("");
                }
                else
                {
                    cell.CellValue = new CellValue(u.Value.mac);
                }
                cell = InsertCell(row, 6, w);
                cell.DataType = CellValues.String;
                if (string.IsNullOrEmpty(u.Value.keywords))
                {
                    cell.CellValue = new CellValue("");
                }
                else
                {
                    cell.CellValue = new CellValue(u.Value.keywords);
                }
                row++;
            }
        }

        /// <summary>
        /// Builds a workbook part, a styles part under relationship id rId3 and a worksheet part
        /// under rId1; the Sheet entry made in GenerateWorkbookPartContent refers to rId1, so the
        /// two ids must stay in step.
        /// </summary>
        static void CreatePartsForExcel(SpreadsheetDocument document, List<RNetPreset> data)
        {
            SheetData partSheetData = new SheetData();
            WorkbookPart workbookpart = document.AddWorkbookPart();
            GenerateWorkbookPartContent(workbookpart);
            GenerateWorkbookStylesPartContent(workbookpart.AddNewPart<WorkbookStylesPart>("rId3"));
            GenerateWorksheetPartContent(workbookpart.AddNewPart<WorksheetPart>("rId1"), partSheetData);
        }

        /// <summary>
        /// Creates a workbook with a single sheet named Sheet1, SheetId 1, linked by relationship
        /// id rId1 to the worksheet part added with that id.
        /// </summary>
        static void GenerateWorkbookPartContent(WorkbookPart workbookPart1)
        {
            Workbook workbook1 = new Workbook();

            Sheets sheets1 = new Sheets();
            Sheet sheet1 = new Sheet() { Name = "Sheet1", SheetId = (UInt32Value)1U, Id = "rId1" };

            sheets1.Append(sheet1);

            workbook1.Append(sheets1);

            workbookPart1.Workbook = workbook1;
        }

        /// <summary>
        /// The markup-compatibility attribute marks the x14ac prefix as ignorable, so readers that
        /// do not know that namespace may skip its content.
        /// </summary>
        static void GenerateWorksheetPartContent(WorksheetPart worksheetPart1, SheetData sheetData1)
        {
            Worksheet worksheet1 = new Worksheet() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "x14ac" } };


            Worksheet w = worksheet1;

            Cell c1 = InsertCell(1, 1, w);

            c1.CellValue = new CellValue("Preset Name");

            Cell c2 = InsertCell(1, 3, w);
            c2.CellValue = new CellValue("G1");

        }

        /// <summary>
        /// Builds the style sheet whose cell format indexes CreateCell uses: format 0 is plain,
        /// format 1 adds the thin border (border 1), and format 2 adds that border and the bold
        /// font (font 1).
        /// </summary>
        static void GenerateWorkbookStylesPartContent(WorkbookStylesPart workbookStylesPart1)
        {
            Stylesheet stylesheet1 = new Stylesheet() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "x14ac" } };
            stylesheet1.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            stylesheet1.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");

            // Font 0 is regular 11-point Calibri and font 1 is the same font with Bold.
            Fonts fonts1 = new Fonts() { Count = (UInt32Value)2U, KnownFonts = true };

            Font font1 = new Font();
            FontSize fontSize1 = new FontSize() { Val = 11D };
            Color color1 = new Color() { Theme = (UInt32Value)1U };
            FontName fontName1 = new FontName() { Val = "Calibri" };
            FontFamilyNumbering fontFamilyNumbering1 = new FontFamilyNumbering() { Val = 2 };
            FontScheme fontScheme1 = new FontScheme() { Val = FontSchemeValues.Minor };

            font1.Append(fontSize1);
            font1.Append(color1);
            font1.Append(fontName1);
            font1.Append(fontFamilyNumbering1);
            font1.Append(fontScheme1);

            Font font2 = new Font();
            Bold bold1 = new Bold();
            FontSize fontSize2 = new FontSize() { Val = 11D };
            Color color2 = new Color() { Theme = (UInt32Value)1U };
            FontName fontName2 = new FontName() { Val = "Calibri" };
            FontFamilyNumbering fontFamilyNumbering2 = new FontFamilyNumbering() { Val = 2 };
            FontScheme fontScheme2 = new FontScheme() { Val = FontSchemeValues.Minor };

            font2.Append(bold1);
            font2.Append(fontSize2);
            font2.Append(color2);
            font2.Append(fontName2);
            font2.Append(fontFamilyNumbering2);
            font2.Append(fontScheme2);

            fonts1.Append(font1);
            fonts1.Append(font2);

            // Excel expects the first two fills to be none and gray125, so these fill the reserved
            // indexes 0 and 1.
            Fills fills1 = new Fills() { Count = (UInt32Value)2U };

            Fill fill1 = new Fill();
            PatternFill patternFill1 = new PatternFill() { PatternType = PatternValues.None };

            fill1.Append(patternFill1);

            Fill fill2 = new Fill();
            PatternFill patternFill2 = new PatternFill() { PatternType = PatternValues.Gray125 };

            fill2.Append(patternFill2);

            fills1.Append(fill1);
            fills1.Append(fill2);

            // Border 0 draws no lines; border 1 draws thin lines on the left, right, top and
            // bottom.
            Borders borders1 = new Borders() { Count = (UInt32Value)2U };

            Border border1 = new Border();
            LeftBorder leftBorder1 = new LeftBorder();
            RightBorder rightBorder1 = new RightBorder();
            TopBorder topBorder1 = new TopBorder();
            BottomBorder bottomBorder1 = new BottomBorder();
            DiagonalBorder diagonalBorder1 = new DiagonalBorder();

            border1.Append(leftBorder1);
            border1.Append(rightBorder1);
            border1.Append(topBorder1);
            border1.Append(bottomBorder1);
            border1.Append(diagonalBorder1);

            Border border2 = new Border();

            LeftBorder leftBorder2 = new LeftBorder() { Style = BorderStyleValues.Thin };
            Color color3 = new Color() { Indexed = (UInt32Value)64U };

            leftBorder2.Append(color3);

            RightBorder rightBorder2 = new RightBorder() { Style = BorderStyleValues.Thin };
            Color color4 = new Color() { Indexed = (UInt32Value)64U };

            rightBorder2.Append(color4);

            TopBorder topBorder2 = new TopBorder() { Style = BorderStyleValues.Thin };
            Color color5 = new Color() { Indexed = (UInt32Value)64U };

            topBorder2.Append(color5);

            BottomBorder bottomBorder2 = new BottomBorder() { Style = BorderStyleValues.Thin };
            Color color6 = new Color() { Indexed = (UInt32Value)64U };

            bottomBorder2.Append(color6);
            DiagonalBorder diagonalBorder2 = new DiagonalBorder();

            border2.Append(leftBorder2);
            border2.Append(rightBorder2);
            border2.Append(topBorder2);
            border2.Append(bottomBorder2);
            border2.Append(diagonalBorder2);

            borders1.Append(border1);
            borders1.Append(border2);

            CellStyleFormats cellStyleFormats1 = new CellStyleFormats() { Count = (UInt32Value)1U };
            CellFormat cellFormat1 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U };

            cellStyleFormats1.Append(cellFormat1);

            // Count 3 matches the three CellFormat entries appended below, and their order sets
            // the StyleIndex values 0, 1 and 2.
            CellFormats cellFormats1 = new CellFormats() { Count = (UInt32Value)3U };
            CellFormat cellFormat2 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U };
            CellFormat cellFormat3 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)1U, FormatId = (UInt32Value)0U, ApplyBorder = true };
            CellFormat cellFormat4 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)1U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)1U, FormatId = (UInt32Value)0U, ApplyFont = true, ApplyBorder = true };

            cellFormats1.Append(cellFormat2);
            cellFormats1.Append(cellFormat3);
            cellFormats1.Append(cellFormat4);

            // The single Normal style refers to cell style format 0.
            CellStyles cellStyles1 = new CellStyles() { Count = (UInt32Value)1U };
            CellStyle cellStyle1 = new CellStyle() { Name = "Normal", FormatId = (UInt32Value)0U, BuiltinId = (UInt32Value)0U };

            cellStyles1.Append(cellStyle1);
            DifferentialFormats differentialFormats1 = new DifferentialFormats() { Count = (UInt32Value)0U };
            TableStyles tableStyles1 = new TableStyles() { Count = (UInt32Value)0U, DefaultTableStyle = "TableStyleMedium2", DefaultPivotStyle = "PivotStyleLight16" };

            // The extension list names default slicer and timeline styles under their extension
            // URIs.
            StylesheetExtensionList stylesheetExtensionList1 = new StylesheetExtensionList();

            StylesheetExtension stylesheetExtension1 = new StylesheetExtension() { Uri = "{EB79DEF2-80B8-43e5-95BD-54CBDDF9020C}" };
            stylesheetExtension1.AddNamespaceDeclaration("x14", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");
            DocumentFormat.OpenXml.Office2010.Excel.SlicerStyles slicerStyles1 = new DocumentFormat.OpenXml.Office2010.Excel.SlicerStyles() { DefaultSlicerStyle = "SlicerStyleLight1" };

            stylesheetExtension1.Append(slicerStyles1);

            StylesheetExtension stylesheetExtension2 = new StylesheetExtension() { Uri = "{9260A510-F301-46a8-8635-F512D64BE5F5}" };
            stylesheetExtension2.AddNamespaceDeclaration("x15", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
            DocumentFormat.OpenXml.Office2013.Excel.TimelineStyles timelineStyles1 = new DocumentFormat.OpenXml.Office2013.Excel.TimelineStyles() { DefaultTimelineStyle = "TimeSlicerStyleLight1" };

            stylesheetExtension2.Append(timelineStyles1);

            stylesheetExtensionList1.Append(stylesheetExtension1);
            stylesheetExtensionList1.Append(stylesheetExtension2);

            // Children are appended in the order the schema sets for a style sheet: fonts, fills,
            // borders, style formats, cell formats, cell styles, then differential formats, table
            // styles and extensions.
            stylesheet1.Append(fonts1);
            stylesheet1.Append(fills1);
            stylesheet1.Append(borders1);
            stylesheet1.Append(cellStyleFormats1);
            stylesheet1.Append(cellFormats1);
            stylesheet1.Append(cellStyles1);
            stylesheet1.Append(differentialFormats1);
            stylesheet1.Append(tableStyles1);
            stylesheet1.Append(stylesheetExtensionList1);

            workbookStylesPart1.Stylesheet = stylesheet1;
        }

        /// <summary>
        /// Builds sheet data with a bold bordered header row followed by one row per preset. Rows
        /// and cells get no RowIndex or CellReference, so their positions come from order alone.
        /// </summary>
        static SheetData GenerateSheetdataForDetails(List<RNetPreset> data)
        {
            SheetData sheetData = new SheetData();
            sheetData.Append(CreateHeaderRowForExcel());

            foreach (RNetPreset testmodel in data)
            {
                Row requestrow = GenerateRowForChildPartDetail(testmodel);
                sheetData.Append(requestrow);
            }
            return sheetData;
        }

        /// <summary>
        /// Header cells use style index 2, the bordered bold format; the 14 headers run from Preset
        /// Name to P4.
        /// </summary>
        private static Row CreateHeaderRowForExcel()
        {
            Row r = new Row();
            r.Append(
                CreateCell("Preset Name", (uint)2),
                CreateCell("Model", (uint)2),
                CreateCell("G1", (uint)2),
                CreateCell("G2", (uint)2),
                CreateCell("G3", (uint)2),
                CreateCell("G4", (uint)2),
                CreateCell("L1", (uint)2),
                CreateCell("L2", (uint)2),
                CreateCell("L3", (uint)2),
                CreateCell("L4", (uint)2),
                CreateCell("P1", (uint)2),
                CreateCell("P2", (uint)2),
                CreateCell("P3", (uint)2),
                CreateCell("P4", (uint)2)
            );
            return r;
        }

        /// <summary>
        /// Only three cells are written per preset: name, model and the whole preset string
        /// unparsed.
        /// </summary>
        private static Row GenerateRowForChildPartDetail(RNetPreset testmodel)
        {
            Row r = new Row();
            r.Append(
                CreateCell(testmodel.presetName.ToString()),
                CreateCell(testmodel.presetModel),
                CreateCell(testmodel.presetString)
                );
            return r;
        }

        /// <summary>
        /// Style index 1 gives the bordered, non-bold format.
        /// </summary>
        private static Cell CreateCell(string text)
        {
            Cell c = new Cell();
            c.StyleIndex = (UInt32Value)1U;
            c.DataType = ResolveCellDataTypeOnValue(text);
            c.CellValue = new CellValue(text);
            return c;
        }

        private static Cell CreateCell(string text, uint styleIndex)
        {
            Cell c = new Cell();
            c.StyleIndex = styleIndex;
            c.DataType = ResolveCellDataTypeOnValue(text);
            c.CellValue = new CellValue(text);
            return c;
        }

        /// <summary>
        /// Returns Number when the text parses as an int or a double, otherwise String: "12" and
        /// "1.5" become Number, "G1" stays String. double.TryParse uses the current culture, so the
        /// decimal separator accepted depends on it.
        /// </summary>
        private static EnumValue<CellValues> ResolveCellDataTypeOnValue(string text)
        {
            int intVal;
            double doubleVal;
            if (int.TryParse(text, out intVal) || double.TryParse(text, out doubleVal))
            {
                return CellValues.Number;
            }
            else
            {
                return CellValues.String;
            }
        }

        /// <summary>
        /// Turns a 1-based column number into letters by recursing on the quotient. Worked example:
        /// 28 becomes index 27 with quotient 1, so the result is ColumnName(1), "A", plus chars[27
        /// % 26], "B", giving "AB"; 27 gives "AA"; 26 gives index 25 with quotient 0, so "Z".
        /// </summary>
        static string ColumnName(int index)
        {
            index--;
            int div = index / 26;
            if (div > 0)
            {
                return ColumnName(div) + chars[index % 26];
            }
            else
                return chars[index % 26].ToString();
        }

        /// <summary>
        /// Returns the cell at a 1-based row and column, creating the row and cell when absent. New
        /// rows are appended at the end of SheetData, so callers must create rows in rising order
        /// to keep them sorted, as the header-then-data writers do.
        /// </summary>
        private static Cell InsertCell(uint rowIndex, uint columnIndex, Worksheet worksheet)
        {
            Row row = null;

            SheetData sheetData = worksheet.GetFirstChild<SheetData>();
            row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex == rowIndex);

            if (row == null)
            {
                row = new Row()
                {
                    RowIndex = rowIndex
                };
                sheetData.Append(row);
            }

            string excelColumn = GetExcelColumnName((int)columnIndex);

            string cellReference = excelColumn + rowIndex;

            // Cells are matched by reference text such as "C2", so a call for an existing position
            // returns that cell and later writes overwrite its value.
            Cell cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference.Value == cellReference);

            if (cell == null)
            {
                cell = new Cell() { CellReference = cellReference };

                // When cells arrive in rising column order the row holds at most columnIndex - 1
                // cells, so the new cell is appended after them; columns 1, 2, 3 and then 8 all
                // take this branch.
                if (row.ChildElements.Count < columnIndex)
                {
                    row.AppendChild(cell);
                }
                else
                {
                    // Otherwise the cell is placed at the zero-based position columnIndex among
                    // the row's children.
                    row.InsertAt(cell, (int)columnIndex);
                }
            }



            return cell;
        }

        /// <summary>
        /// Converts a 1-based column number to letters in base 26 with no zero digit. Worked
        /// example: 28 gives modulo 1, "B", and dividend (28 - 1) / 26 = 1; then modulo 0, "A", and
        /// dividend 0, giving "AB". 26 gives modulo 25, "Z", and dividend 0, so just "Z".
        /// </summary>
        private static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = string.Empty;

            while (dividend > 0)
            {
                // Subtracting one first makes 26 map to 'Z' instead of carrying into a second
                // letter.
                int modulo = (dividend - 1) % 26;
                columnName =
                    Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }
            return columnName;
        }
    }
}
