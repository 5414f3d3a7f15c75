/*
 * Lets a window edit a grid model's row and column counts: Catel copies RowsCount and ColumnsCount
 * to and from the same-named properties of the GridModel passed to the constructor, and Title
 * supplies the window caption.
 */
using Catel.MVVM;
using BraleLin.Models;
using Catel.Data;

namespace BraleLin.ViewModels
{
  class GridConfigViewModel : ViewModelBase
  {
    public static readonly PropertyData GridModelProperty = RegisterProperty("GridModel", typeof(GridModel));
    [Model]
    public GridModel GridModel
    {
      get { return GetValue<GridModel>(GridModelProperty); }
      private set { SetValue(GridModelProperty, value); }
    }

    public static readonly PropertyData RowsCountProperty = RegisterProperty("RowsCount", typeof(int));
    [ViewModelToModel("GridModel")]
    public int RowsCount
    {
      get { return GetValue<int>(RowsCountProperty); }
      set { SetValue(RowsCountProperty, value); }
    }

    public static readonly PropertyData ColumnsCountProperty = RegisterProperty("ColumnsCount", typeof(int));
    [ViewModelToModel("GridModel")]
    public int ColumnsCount
    {
      get { return GetValue<int>(ColumnsCountProperty); }
      set { SetValue(ColumnsCountProperty, value); }
    }

    /// <summary>
    /// A null grid model makes the argument check throw ArgumentNullException, so GridModel is
    /// never null after construction.
    /// </summary>
    public GridConfigViewModel(GridModel gridModel)
    {
      Catel.Argument.IsNotNull("gridModel", gridModel);
      GridModel = gridModel;
    }

    public override string Title => "Grid configuration";
  }
}
