/*
 * Lays a list of tile controls out in a WPF grid, filling each row from left to right and then
 * wrapping to the next row. The Rows and Columns setters rebuild the grid's row and column
 * definitions. The Tiles setter clears the grid, rewinds the placement cursor and places each tile
 * through AddTile. It does not rebuild columns, so Columns must already be set for the wrap point
 * to match the visible columns.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GrapeCity.Installers.Ultimate
{
  public partial class DTITileContainerControl : UserControl
  {
    #region Declarations

    private List<DTITileControl> _dtiTileControls;

    /// <summary>
    /// Cell for the next tile. AddTile advances it and the Tiles setter resets it to zero.
    /// </summary>
    private int currentRow;
    private int currentColumn;

    private int maxRows;
    private int maxColumns;

    private int tileCount;

    #endregion Declarations

    #region Constructors and Destructors

    public DTITileContainerControl()
    {
      InitializeComponent();
      tileCount = currentColumn = currentRow = maxColumns = maxRows = 0;
    }

    public DTITileContainerControl(List<DTITileControl> tiles)
    {
      InitializeComponent();
      tileCount = 0;
      Tiles = tiles;
      currentColumn = currentRow = maxColumns = maxRows = 0;
    }

    public DTITileContainerControl(int maxRows, int maxColumns)
    {
      InitializeComponent();
      tileCount = 0;
      Rows = maxRows;
      Columns = maxColumns;
      currentRow = 0;
      currentColumn = 0;
      // maxColumns and maxRows here are the constructor parameters, which hide the fields, so
      // these lines leave Rows and Columns as set above.
      maxColumns = 0;
      maxRows = 0;
    }

    public DTITileContainerControl(int maxRows, int maxColumns, List<DTITileControl> tiles)
    {
      InitializeComponent();
      tileCount = 0;
      Rows = maxRows;
      Columns = maxColumns;
      Tiles = tiles;
      // As in the previous constructor, only the parameters maxColumns and maxRows are zeroed
      // here, not the fields.
      currentRow = currentColumn = maxColumns = maxRows = 0;
    }

    #endregion Constructors and Destructors

    #region Properties

    ///The tiles of the component
    public List<DTITileControl> Tiles
    {
      set
      {
        _dtiTileControls = value;

        // Removing all children and rewinding the cursor lets a new list replace the old layout
        // instead of adding to it.
        mainGrid.Children.Clear();
        currentRow = currentColumn = 0;
        SetGridRows();

        foreach (var item in _dtiTileControls)
        {
          AddTile(item);
        }
      }
      get
      {
        return _dtiTileControls;
      }
    }

    public int Rows
    {
      get 
      {
        return maxRows;
      }
      set 
      {
        maxRows = value;
        SetGridRows();
      }
    }

    public int Columns
    {
      get
      {
        return maxColumns;
      }
      set
      {
        maxColumns = value;
        SetGridColumns();
      }
    }

    #endregion Properties

    #region Methods

    private void AddTile(DTITileControl newTile)
    {
      // Rows past the preset Rows count are added on demand, one per new row, each 142 pixels
      // high. With Rows 0 and Columns 3, the first and fourth tiles each add a row, so four tiles
      // get two rows.
      if (currentRow >= Rows && currentColumn == 0)
      {
        var newRow = new RowDefinition();
        newRow.Height = new GridLength(142);
        mainGrid.RowDefinitions.Add(newRow);
      }

      Grid.SetRow(newTile, currentRow);
      Grid.SetColumn(newTile, currentColumn);
      mainGrid.Children.Add(newTile);

      // Wraps after the last column. With Columns 0 the test is 0 < -1, which is false, so every
      // tile starts a new row in column 0.
      if (currentColumn < maxColumns - 1)
      {
        currentColumn++;
      }
      else
      {
        currentColumn = 0;
        currentRow++;
      }
    }

    private void SetGridColumns()
    {
      mainGrid.ColumnDefinitions.Clear();

      for (int i = 0; i < Columns; i++)
      {
        var column = new ColumnDefinition();
        mainGrid.ColumnDefinitions.Add(column);
      }
    }

    private void SetGridRows()
    {
      mainGrid.RowDefinitions.Clear();

      for (int i = 0; i < Rows; i++)
      {
        var row = new RowDefinition();
        mainGrid.RowDefinitions.Add(row);
      }
    }
    #endregion Methods
  }
}
