// Stand-in for the xlsgen Excel engine (Windows COM): the members ExportToExcel calls, writing
// a real .xls workbook through NPOI. Rows and columns are 1-based, as xlsgen's.
using System;
using System.Globalization;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace xlsgen
{
	public class CoXlsEngineClass
	{
		public IXlsWorkbook New(string excelfilename)
		{
			return new XlsWorkbook(excelfilename);
		}
	}

	public interface IXlsWorkbook
	{
		IXlsWorksheet AddWorksheet(string name);

		/// <summary>
		/// Writes the file.
		/// </summary>
		void Close();
	}

	public interface IXlsWorksheet
	{
		void set_Label(int row, int col, string value);

		void set_Number(int row, int col, int value);

		void set_Float(int row, int col, double value);

		/// <summary>
		/// Throws on a text that is no date.
		/// </summary>
		void set_Date(int row, int col, string value);
	}

	class XlsWorkbook : IXlsWorkbook
	{
		private readonly HSSFWorkbook _book = new HSSFWorkbook();
		private readonly string _fileName;

		public XlsWorkbook(string fileName)
		{
			_fileName = fileName;
		}

		public IXlsWorksheet AddWorksheet(string name)
		{
			ICellStyle dateStyle = _book.CreateCellStyle();
			dateStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("m/d/yy h:mm");
			return new XlsWorksheet(_book.CreateSheet(name), dateStyle);
		}

		public void Close()
		{
			using (FileStream file = File.Create(_fileName))
			{
				_book.Write(file);
			}
		}
	}

	class XlsWorksheet : IXlsWorksheet
	{
		private readonly ISheet _sheet;
		private readonly ICellStyle _dateStyle;

		public XlsWorksheet(ISheet sheet, ICellStyle dateStyle)
		{
			_sheet = sheet;
			_dateStyle = dateStyle;
		}

		private ICell GetCell(int row, int col)
		{
			IRow line = _sheet.GetRow(row - 1) ?? _sheet.CreateRow(row - 1);
			return line.GetCell(col - 1) ?? line.CreateCell(col - 1);
		}

		public void set_Label(int row, int col, string value)
		{
			GetCell(row, col).SetCellValue(value);
		}

		public void set_Number(int row, int col, int value)
		{
			GetCell(row, col).SetCellValue(value);
		}

		public void set_Float(int row, int col, double value)
		{
			GetCell(row, col).SetCellValue(value);
		}

		public void set_Date(int row, int col, string value)
		{
			DateTime date = DateTime.Parse(value, CultureInfo.CurrentCulture);
			ICell cell = GetCell(row, col);
			cell.SetCellValue(date);
			cell.CellStyle = _dateStyle;
		}
	}
}
