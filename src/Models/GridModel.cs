/*
 * Holds grid dimensions (column and row counts, both defaulting to 1) as Catel model properties.
 * It saves them to and loads them from a "Grid" child element of a given XML parent, storing each
 * count in an attribute named after its property.
 */
using System.Xml;
using Catel.Data;

namespace BraleLin.Models
{
	class GridModel : ModelBase
	{
		private static readonly int s_columnsCountDefault = 1;
		private static readonly int s_rowsCountDefault = 1;

		private static readonly string s_grid = "Grid";

		public static readonly PropertyData ColumnsCountProperty = RegisterProperty
			(nameof(ColumnsCount),
			 typeof(int),
			 s_columnsCountDefault);

		public int ColumnsCount
		{
			get { return GetValue<int>(ColumnsCountProperty); }
			set { SetValue(ColumnsCountProperty, value); }
		}

		public static readonly PropertyData RowsCountProperty =
			RegisterProperty(nameof(RowsCount),
							 typeof(int),
							 s_rowsCountDefault);

		public int RowsCount
		{
			get { return GetValue<int>(RowsCountProperty); }
			set { SetValue(RowsCountProperty, value); }
		}

		public void Save(XmlElement parentElement)
		{
			Catel.Argument.IsNotNull(nameof(parentElement), parentElement);

			XmlElement element = parentElement.OwnerDocument.CreateElement(s_grid);

			if (element == null)
			{
				return;
			}

			element.SetAttribute(nameof(ColumnsCount), ColumnsCount.ToString());
			element.SetAttribute(nameof(RowsCount), RowsCount.ToString());

			parentElement.AppendChild(element);
		}

		public void Load(XmlElement parentElement)
		{
			Catel.Argument.IsNotNull(nameof(parentElement), parentElement);

			// Only a direct child named Grid is found; if there is none, both counts keep their
			// current values.
			XmlElement element = parentElement.SelectSingleNode(s_grid) as XmlElement;

			if (element == null)
			{
				return;
			}

			// TryParse yields 0 on failure, so a missing or non-numeric attribute sets the count
			// to 0 rather than to its default of 1.
			int readInt;
			int.TryParse(element.GetAttribute(nameof(ColumnsCount)), out readInt);
			ColumnsCount = readInt;
			int.TryParse(element.GetAttribute(nameof(RowsCount)), out readInt);
			RowsCount = readInt;
		}
	}
}
