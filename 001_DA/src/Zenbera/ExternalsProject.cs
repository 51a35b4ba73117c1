/*
 * Writes one centred, filled, white-bordered label into an EPPlus worksheet cell and moves the
 * caller's column forward, so repeated calls place labels left to right along a row.
 */
using System.Drawing;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace Zenbera;

public static partial class ExternalsProject
{
    internal static void writeLabelCell<T>(ExcelWorksheet ws, ref int row, ref int col, T label, Color labelColor, Color fillColor)
    {
        // The post-increment reads the cell at the current column, then leaves col pointing one
        // column further for the next call; row passes by reference but stays unchanged.
        var cell = ws.Cells[row, col++];
        cell.Value = label;
        cell.Style.Fill.PatternType = ExcelFillStyle.Solid;
        cell.Style.Fill.BackgroundColor.SetColor(fillColor);
        cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        cell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        cell.Style.Font.Size = 10;
        cell.Style.Font.Color.SetColor(labelColor);
        cell.Style.Border.Top.Style = ExcelBorderStyle.Thin;
        cell.Style.Border.Top.Color.SetColor(Color.White);
        cell.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
        cell.Style.Border.Bottom.Color.SetColor(Color.White);
    }
}
