using System;
using Interop.Excel9;

namespace Examples
{
    /// <summary>
    /// ExcelEvents.exe [cancel]: hooks the four application events of Excel 9 and raises each once
    /// for one workbook; with "cancel" the save handler stops the save.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The workbook that the events hand over; Excel is not here, so the example makes it.
        /// </summary>
        class ExampleWorkbook : Workbook
        {
            public override string ToString()
            {
                return "Mappe1.xls";
            }
        }

        static event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        static event AppEvents_WorkbookNewSheetEventHandler WorkbookNewSheet;
        static event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        static event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;

        static void Main(string[] args)
        {
            bool cancelSave = args.Length > 0 && args[0] == "cancel";
            WorkbookOpen += wb => Console.WriteLine("WorkbookOpen(" + wb + ")");
            WorkbookNewSheet += (wb, sh) => Console.WriteLine("WorkbookNewSheet(" + wb + ", " + sh + ")");
            WorkbookBeforeSave += (Workbook wb, bool saveAsUI, ref bool cancel) =>
            {
                Console.WriteLine("WorkbookBeforeSave(" + wb + ", SaveAsUI " + saveAsUI + ")");
                cancel = cancelSave;
            };
            WorkbookDeactivate += wb => Console.WriteLine("WorkbookDeactivate(" + wb + ")");

            Workbook book = new ExampleWorkbook();
            WorkbookOpen(book);
            WorkbookNewSheet(book, "Tabelle2");
            bool Cancel = false;
            WorkbookBeforeSave(book, false, ref Cancel);
            Console.WriteLine("Cancel: " + Cancel);
            WorkbookDeactivate(book);
        }
    }
}
