/*
 * Writes two label cells with writeLabelCell into a new EPPlus worksheet, saves the package to a
 * temporary file, then reopens it. It checks the values and the style of the second cell, so every
 * assertion holds only for what survived the save to disk.
 */
using System.Drawing;
using System.IO;
using NUnit.Framework;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Zenbera;

namespace DA.Tests
{
	public class ExcelCellTests
	{
		[Test]
		public void Labels_are_written_styled_left_to_right_and_survive_saving()
		{
			// The GUID keeps repeated or parallel runs apart, and the finally block deletes the
			// file even when an assertion fails.
			string file = Path.Combine(Path.GetTempPath(), "da-tests-cells-" + System.Guid.NewGuid().ToString("N") + ".xlsx");
			try
			{
				using (ExcelPackage package = new ExcelPackage())
				{
					ExcelWorksheet ws = package.Workbook.Worksheets.Add("Externals");
					int row = 2, col = 3;
					ExternalsProject.writeLabelCell(ws, ref row, ref col, "Project", Color.Black, Color.LightGray);
					// Each call moves col one to the right and leaves row alone: starting at
					// column 3, the labels land in columns 3 and 4, leaving col 5 and row 2.
					ExternalsProject.writeLabelCell(ws, ref row, ref col, 42, Color.Red, Color.Yellow);
					Assert.AreEqual(2, row);
					Assert.AreEqual(5, col);
					package.SaveAs(new FileInfo(file));
				}
				using (ExcelPackage package = new ExcelPackage(new FileInfo(file)))
				{
					ExcelWorksheet ws = package.Workbook.Worksheets["Externals"];
					Assert.AreEqual("Project", ws.Cells[2, 3].Value);
					// The int 42 is read back as a double after loading, hence 42d.
					Assert.AreEqual(42d, ws.Cells[2, 4].Value);
					ExcelStyle style = ws.Cells[2, 4].Style;
					Assert.AreEqual(ExcelFillStyle.Solid, style.Fill.PatternType);
					Assert.AreEqual("FFFFFF00", style.Fill.BackgroundColor.Rgb);
					Assert.AreEqual("FFFF0000", style.Font.Color.Rgb);
					Assert.AreEqual(10f, style.Font.Size);
					Assert.AreEqual(ExcelHorizontalAlignment.Center, style.HorizontalAlignment);
					Assert.AreEqual(ExcelBorderStyle.Thin, style.Border.Bottom.Style);
					Assert.AreEqual("FFFFFFFF", style.Border.Top.Color.Rgb);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
