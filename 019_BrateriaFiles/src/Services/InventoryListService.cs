/*
 * Builds an Excel inventory list with Aspose.Cells from inventory DTOs and a map of Excel column
 * keys to column settings. Each map entry becomes a ColumnDefinition whose selector walks a dotted
 * property path by reflection and whose formatter turns the value into text. BuildTable fills a
 * DataTable from these definitions, PopulateWorksheet writes the title row, header row and table
 * region, and the data is imported from row 3. For the page-start column, the selector keeps a
 * running counter in _pageStart, so rows must be evaluated in item order.
 */
using System.Data;
using System.Globalization;
using System.Reflection;
using Aspose.Cells;
using Aspose.Cells.Tables;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Core.Extensions;
using Brateria.Files.Contracts.V1.Document.Enums;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.SystemFile.Dto;
using Brateria.Files.Extensions;

namespace Brateria.Files.Services;

[ScopedLifetime]
public class InventoryListService : IInventoryListService, IDisposable
{


    private readonly string _fileName = "Inventarislijst - {0}.xlsx";

    /// <summary>
    /// The counter starts at 1 and is advanced only by the PageStart selector.
    /// </summary>
    private int _pageStart { get; set; } = 1;

    public Task CreateXlsxInventoryListAsync(
    IEnumerable<InventoryItemDto> inventoryListTemplate,
    string destinationFolder,
    GetSystemFileResponseDto image,
    Dictionary<string, InventoryListColumnDefDto> columnMap)
    {
        // Columns are ordered by key length first and then by key, so "B" sorts before "AA".
        var defs = columnMap
            .OrderBy(kv => kv.Key.Length)
            .ThenBy(kv => kv.Key, StringComparer.Ordinal)
            .Select(kv => (ExcelCol: kv.Key, Dto: kv.Value))
            .Select(x => BuildColDef(x.ExcelCol, x.Dto))
            .ToList();

        var dataTable = BuildTable(inventoryListTemplate, defs);
        var itemCount = inventoryListTemplate.Count();

        using var workbook = CreateWorkbook();
        // Columns land by their position in defs, not by their key. Headers and ImportData both
        // start at column A, so the keys "A" and "C" fill columns A and B.
        PopulateWorksheet(workbook.Worksheets[0], defs, itemCount);

        // Rij 2 is de heading row — start importeren rij 3 (index 2)
        workbook.Worksheets[0].Cells.ImportData(dataTable, 2, 0, new ImportTableOptions { IsFieldNameShown = false });
        // This runs after the import so that the data width is included; PopulateWorksheet's
        // earlier AutoFit saw only the title.
        workbook.Worksheets[0].AutoFitColumns();

        // CreateDirectory does nothing if the folder already exists.
        Directory.CreateDirectory(destinationFolder);
        // The {0} placeholder in _fileName is filled with the local time in the
        // yyyy-MM-dd_HH-mm-ss pattern.
        var filePath = Path.Combine(destinationFolder, string.Format(CultureInfo.InvariantCulture, _fileName, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture)));
        workbook.Save(filePath);

        return Task.CompletedTask;
    }

    private ColumnDefinition<object> BuildColDef(string excelLetter, InventoryListColumnDefDto dto)
    {
        // PropertyName's enum member must carry an EnumMemberAttribute with a Value, which holds
        // the dotted property path.
        var path = GetEnumPath(dto.PropertyName);

        // Every column is typed as string. The formatter maps bools to "ja" or "nee", enums to
        // their description, string arrays to a ";"-joined list without entries equal to
        // "System.String[]", null to an empty string, and anything else to ToString().
        return new ColumnDefinition<object>
        {
            HeaderText = dto.HeaderName,
            ColumnType = typeof(string),
            Selector = item =>
            {
                object current = item;
                foreach (var segment in path.Split('.'))
                {
                    // Example: with _pageStart at 1, a finished item that includes page numbers
                    // and has PageCountEnd 12 gets 1, and the counter moves to 13 for the next
                    // such item. An unfinished item, one without page numbers, or one whose flags
                    // are not bools gets an empty cell and leaves the counter unchanged.
                    if (segment == nameof(InventoryListField.PageStart))
                    {
                        bool isFinished;
                        var f = current?.GetType().GetProperty("IsFinished")?.GetValue(current);
                        if (f is bool b1) isFinished = b1; else return null;

                        if (!isFinished) return null;

                        bool includePageNumbers;
                        f = current?.GetType().GetProperty("IncludePageNumbers")?.GetValue(current);
                        if (f is bool b2) includePageNumbers = b2; else return null;

                        if (!includePageNumbers) return null;

                        var ps = _pageStart;
                        f = current?.GetType().GetProperty("PageCountEnd")?.GetValue(current);
                        // If PageCountEnd is not an int, the start value is still returned, but
                        // the counter does not advance.
                        if (f is int pageCount) _pageStart += pageCount;
                        return ps;
                    }

                    // A missing property or a null value anywhere along the path carries null to
                    // the end, which the formatter turns into an empty cell.
                    current = current?.GetType().GetProperty(segment)?.GetValue(current);
                }
                return current;
            },
            Formatter = v => v switch
            {
                bool b  => b ? "ja" : "nee",
                Enum e  => e.GetDescription(),
                string[] arr => string.Join(";", arr.Where(s => s != typeof(string[]).ToString())),
                null    => string.Empty,
                _       => v.ToString()
            },
            ExcelColumn = excelLetter
        };
    }

    private static DataTable BuildTable(IEnumerable<InventoryItemDto> items,List<ColumnDefinition<object>> defs)
    {
        var dt = new DataTable();
        foreach (var def in defs)
            dt.Columns.Add(def.HeaderText, def.ColumnType);
        foreach (var item in items)
        {
            var row = dt.NewRow();
            for (var i = 0; i < defs.Count; i++)
            {
                // Rows are built in item order, which is what gives the PageStart column ascending
                // values.
                var value = defs[i].Selector(item);
                var formatted = defs[i].Formatter(value);

                // The formatted value is always a string and the column type is string, so the
                // conversion passes the value through.
                row[i] = Convert.ChangeType(formatted, defs[i].ColumnType, CultureInfo.InvariantCulture);
            }
            dt.Rows.Add(row);
        }
        return dt;
    }

    private static void PopulateWorksheet(Worksheet ws,List<ColumnDefinition<object>> defs,int itemCount)
    {
        ws.Name = "Inventarislijst";
        ws.Cells.SetRowHeight(0, 60);
        // Titel rij 1: bold, grijs, grote letters
        var titleStyle = ws.Cells["A1"].GetStyle();
        titleStyle.Pattern = BackgroundType.Solid;
        titleStyle.ForegroundColor = System.Drawing.Color.LightGray;
        titleStyle.Font.IsBold = true;
        titleStyle.Font.Size = 22;
        // The title style spans every used column in row 1, but the text is written only into A1.
        foreach (var def in defs)
            ws.Cells[ColumnName(defs.IndexOf(def)) + "1"].SetStyle(titleStyle);
        ws.Cells["A1"].PutValue("Inventarislijst");

        // Heading rij 2 normale text size
        var headingStyle = ws.Cells["A2"].GetStyle();
        headingStyle.Pattern = BackgroundType.Solid;
        headingStyle.ForegroundColor = System.Drawing.Color.Black;
        headingStyle.Font.Color = System.Drawing.Color.White;
        headingStyle.Font.IsBold = true;

        // Tabel beslaat de heading rij 2 plus de rijen 3..(3 + itemCount - 1)
        var firstCol = 0;
        var lastCol = defs.Count - 1;
        var headingRow = 2;
        var lastRow = headingRow + itemCount;
        // ListObjects.Add takes zero-based rows. With 5 items, headingRow - 1 = 1 and lastRow - 1
        // = 6, which covers sheet rows 2 to 7.
        var tableIndex = ws.ListObjects.Add(headingRow - 1, firstCol, lastRow - 1, lastCol, true);
        ws.ListObjects[tableIndex].TableStyleType = TableStyleType.None;
        ws.AutoFitColumns();
        // Headers op rij 2
        foreach (var def in defs)
        {
            // The address uses the one-based row 2, so the third column's header goes into "C2".
            var cell = ColumnName(defs.IndexOf(def)) + headingRow;
            ws.Cells[cell].PutValue(def.HeaderText);
            ws.Cells[cell].SetStyle(headingStyle);
        }
    }

    private static void SortWorksheet(Workbook workbook, Worksheet ws, int startRow, int itemCount)
    {
        var dataSorter = workbook.DataSorter;
        dataSorter.Key1 = 0;
        dataSorter.Order1 = SortOrder.Ascending;

        var area = new CellArea
        {
            StartRow = startRow,
            EndRow = startRow + itemCount - 1,
            StartColumn = 0
        };

        dataSorter.Sort(ws.Cells, area);
    }

    /// <summary>
    /// Turns a zero-based column index into its letters: 0 gives "A", 26 gives "AA".
    /// </summary>
    private static string ColumnName(int index)
        => (index < 26 ? string.Empty : ColumnName(index / 26 - 1)) + (char)('A' + index % 26);

    private static Workbook CreateWorkbook()
    {
        var workbook = new Workbook
        {
            BuiltInDocumentProperties =
            {
                Title = "Inventarislijst",
                Author = "Brateria Nederland"
            }
        };

        var defaultStyle = workbook.CreateStyle();
        defaultStyle.Font.Name = "Calibri";
        defaultStyle.Font.Size = 11;
        defaultStyle.VerticalAlignment = TextAlignmentType.Center;
        defaultStyle.HorizontalAlignment = TextAlignmentType.Left;
        // CreateWorkbook runs before PopulateWorksheet, so the styles read there from A1 and A2
        // start from this default.
        workbook.DefaultStyle = defaultStyle;
        return workbook;
    }

    private static string GetEnumPath<TEnum>(TEnum f) where TEnum : struct, Enum
        => typeof(TEnum).GetMember(f.ToString()).First().GetCustomAttribute<System.Runtime.Serialization.EnumMemberAttribute>()!.Value!;

    public void Dispose()
    {
    }
}
