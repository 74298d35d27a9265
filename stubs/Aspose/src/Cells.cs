// Stand-in for Aspose.Cells: replacement of the members this project calls; not the vendor's code.
// The licence call always refuses: License.SetLicense throws whatever file it is given. The workbook work is done by
// ClosedXML.
using System.Data;
using ClosedXML.Excel;
using Aspose.Cells.Tables;

namespace Aspose.Cells
{
    public class License
    {
        /// <summary>Always refuses, as an invalid licence would: no file, key or setting is accepted.</summary>
        public void SetLicense(string licenseName)
            => throw new InvalidOperationException($"The licence '{licenseName}' is not valid.");
    }

    /// <summary>A workbook with one worksheet, "Sheet1", to start with; Save writes xlsx.</summary>
    public class Workbook : IDisposable
    {
        private readonly XLWorkbook _workbook = new();

        public Workbook()
        {
            Worksheets = new WorksheetCollection(_workbook);
            Worksheets.Add("Sheet1");
            BuiltInDocumentProperties = new BuiltInDocumentPropertyCollection(_workbook.Properties);
            DataSorter = new DataSorter();
        }

        public BuiltInDocumentPropertyCollection BuiltInDocumentProperties { get; }

        public WorksheetCollection Worksheets { get; }

        public DataSorter DataSorter { get; }

        /// <summary>The style of cells nothing else styles, in every worksheet.</summary>
        public Style DefaultStyle
        {
            set
            {
                value.ApplyTo(_workbook.Style);
                foreach (var worksheet in _workbook.Worksheets)
                    value.ApplyTo(worksheet.Style);
            }
        }

        public Style CreateStyle() => Style.From(_workbook.Style);

        public void Save(string fileName) => _workbook.SaveAs(fileName);

        public void Dispose() => _workbook.Dispose();
    }

    public class BuiltInDocumentPropertyCollection
    {
        private readonly XLWorkbookProperties _properties;

        internal BuiltInDocumentPropertyCollection(XLWorkbookProperties properties)
        {
            _properties = properties;
        }

        public string Title
        {
            set => _properties.Title = value;
        }

        public string Author
        {
            set => _properties.Author = value;
        }
    }

    public class WorksheetCollection
    {
        private readonly XLWorkbook _workbook;
        private readonly List<Worksheet> _worksheets = new();

        internal WorksheetCollection(XLWorkbook workbook)
        {
            _workbook = workbook;
        }

        public Worksheet this[int index] => _worksheets[index];

        internal void Add(string name) => _worksheets.Add(new Worksheet(_workbook.Worksheets.Add(name)));
    }

    public class Worksheet
    {
        private readonly IXLWorksheet _worksheet;

        internal Worksheet(IXLWorksheet worksheet)
        {
            _worksheet = worksheet;
            Cells = new Cells(worksheet);
            ListObjects = new ListObjectCollection(worksheet);
        }

        public string Name
        {
            set => _worksheet.Name = value;
        }

        public Cells Cells { get; }

        public ListObjectCollection ListObjects { get; }

        /// <summary>Widens every used column to its content.</summary>
        public void AutoFitColumns() => _worksheet.ColumnsUsed().AdjustToContents();
    }

    /// <summary>The cells of a worksheet; rows and columns are zero-based, as cell names are not.</summary>
    public class Cells
    {
        internal Cells(IXLWorksheet worksheet)
        {
            Worksheet = worksheet;
        }

        internal IXLWorksheet Worksheet { get; }

        public Cell this[string cellName] => new(Worksheet.Cell(cellName));

        public void SetRowHeight(int row, double height) => Worksheet.Row(row + 1).Height = height;

        /// <summary>Writes the table's rows from the given cell on, preceded by its column names when asked.</summary>
        public void ImportData(DataTable table, int firstRow, int firstColumn, ImportTableOptions options)
        {
            var row = firstRow + 1;
            if (options.IsFieldNameShown)
            {
                for (var c = 0; c < table.Columns.Count; c++)
                    Worksheet.Cell(row, firstColumn + 1 + c).Value = table.Columns[c].ColumnName;
                row++;
            }

            foreach (DataRow dataRow in table.Rows)
            {
                for (var c = 0; c < table.Columns.Count; c++)
                {
                    var value = dataRow[c];
                    Worksheet.Cell(row, firstColumn + 1 + c).Value = XLCellValue.FromObject(value == DBNull.Value ? null : value);
                }
                row++;
            }
        }
    }

    public class Cell
    {
        private readonly IXLCell _cell;

        internal Cell(IXLCell cell)
        {
            _cell = cell;
        }

        /// <summary>A copy of the cell's style; changing it changes the cell only through SetStyle.</summary>
        public Style GetStyle() => Style.From(_cell.Style);

        public void SetStyle(Style style) => style.ApplyTo(_cell.Style);

        public void PutValue(object value) => _cell.Value = XLCellValue.FromObject(value);
    }

    public class ImportTableOptions
    {
        public bool IsFieldNameShown { get; set; }
    }

    /// <summary>A zero-based, inclusive cell range.</summary>
    public struct CellArea
    {
        public int StartRow;
        public int EndRow;
        public int StartColumn;
        public int EndColumn;
    }

    public enum SortOrder
    {
        Ascending
    }

    /// <summary>Sorts the rows of an area on the column Key1 (zero-based, counted from column A).</summary>
    public class DataSorter
    {
        public int Key1 { get; set; }

        public SortOrder Order1 { get; set; }

        public void Sort(Cells cells, CellArea area)
        {
            var range = cells.Worksheet.Range(area.StartRow + 1, area.StartColumn + 1, area.EndRow + 1, area.EndColumn + 1);
            // Ascending is the only order there is.
            range.Sort(Key1 - area.StartColumn + 1, XLSortOrder.Ascending);
        }
    }
}

namespace Aspose.Cells.Tables
{
    public enum TableStyleType
    {
        None
    }

    /// <summary>The tables (list objects) of a worksheet.</summary>
    public class ListObjectCollection
    {
        private readonly IXLWorksheet _worksheet;
        private readonly List<ListObject> _listObjects = new();

        internal ListObjectCollection(IXLWorksheet worksheet)
        {
            _worksheet = worksheet;
        }

        public ListObject this[int index] => _listObjects[index];

        /// <summary>Makes a table of the zero-based, inclusive range and returns its index.</summary>
        public int Add(int startRow, int startColumn, int endRow, int endColumn, bool hasHeaders)
        {
            var table = _worksheet.Range(startRow + 1, startColumn + 1, endRow + 1, endColumn + 1).CreateTable();
            table.ShowHeaderRow = hasHeaders;
            _listObjects.Add(new ListObject(table));
            return _listObjects.Count - 1;
        }
    }

    public class ListObject
    {
        private readonly IXLTable _table;

        internal ListObject(IXLTable table)
        {
            _table = table;
        }

        public TableStyleType TableStyleType
        {
            set => _table.Theme = XLTableTheme.None;
        }
    }
}
