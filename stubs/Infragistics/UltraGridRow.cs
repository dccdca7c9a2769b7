// Stand-in for the Infragistics grid row (the commercial grid is not served): a row over a DataRow
// with the members that clsAdoDataInfo.AddThumbnail calls: Cells[key].Value, Cells[key].Appearance.Image
// and Update(), which writes the cell values back to the DataRow.
using System.Collections.Generic;
using System.Data;
using System.Drawing;

namespace Infragistics.Win.UltraWinGrid
{
	public class Appearance
	{
		public Image Image { get; set; }
	}

	public class UltraGridCell
	{
		public object Value { get; set; }
		public Appearance Appearance { get; } = new Appearance();
	}

	public class CellsCollection
	{
		private readonly Dictionary<string, UltraGridCell> cells = new Dictionary<string, UltraGridCell>();
		internal CellsCollection(DataRow row)
		{
			foreach (DataColumn column in row.Table.Columns)
				cells[column.ColumnName] = new UltraGridCell { Value = row[column] };
		}
		public UltraGridCell this[string key] { get { return cells[key]; } }
		internal IEnumerable<KeyValuePair<string, UltraGridCell>> All { get { return cells; } }
	}

	public class UltraGridRow
	{
		public UltraGridRow(DataRow row)
		{
			ListObject = row;
			Cells = new CellsCollection(row);
		}
		public DataRow ListObject { get; }
		public CellsCollection Cells { get; }

		/// <summary>Writes the changed cells' values back into the row (an image cell takes its image, as bytes in a
		/// byte[] column); unchanged cells are left alone, as the grid does, so read-only columns are not written.</summary>
		public bool Update()
		{
			foreach (KeyValuePair<string, UltraGridCell> cell in Cells.All)
			{
				object value = cell.Value.Appearance.Image ?? cell.Value.Value;
				System.Type type = ListObject.Table.Columns[cell.Key].DataType;
				if (value is Image image && type == typeof(byte[]))
					value = new ImageConverter().ConvertTo(image, typeof(byte[]));
				if (!Equals(ListObject[cell.Key], value) && (type.IsInstanceOfType(value) || value == System.DBNull.Value))
					ListObject[cell.Key] = value;
			}
			return true;
		}
	}
}
