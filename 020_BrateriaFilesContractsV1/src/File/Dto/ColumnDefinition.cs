/*
 * Defines one output column: Selector reads a typed value from an inventory item and Formatter
 * turns that value into text.
 */
using System;

namespace Brateria.Files.Contracts.V1.File.Dto;

public class ColumnDefinition<T>
{
    public Func<InventoryItemDto, T> Selector { get; set; } = null!;
    /// <summary>
    /// By default a null value becomes an empty string, and any other value uses its ToString
    /// result.
    /// </summary>
    public Func<T, string> Formatter { get; set; } = v => v?.ToString() ?? string.Empty;
    public string HeaderText { get; set; } = null!;
    public Type ColumnType { get; set; } = null!;

    public string? ExcelColumn { get; init; }
}
