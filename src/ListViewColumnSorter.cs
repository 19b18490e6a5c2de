using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;

/// <summary>
/// Compares the Text of one column with StrCmpLogicalW, which orders digit runs by value, so "map2"
/// comes before "map10".
/// </summary>
public class ListViewColumnSorter : IComparer
{
    //######################################################################################
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int StrCmpLogicalW(string x, string y);
    
    //#######################################################################################
    private int ColumnToSort;
    private SortOrder OrderOfSort;
    public ListViewColumnSorter()
    {
       ColumnToSort = 0;
       // With SortOrder.None every comparison returns 0 until an order is set.
       OrderOfSort = SortOrder.None;
    }
    public int Compare(object x, object y)
    {
        int compareResult;

        ListViewItem listviewX, listviewY;

        // Cast the objects to be compared to ListViewItem objects
        listviewX = (ListViewItem)x;
        listviewY = (ListViewItem)y;


        // Both items need a subitem at ColumnToSort, or the index throws.
        compareResult = StrCmpLogicalW(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);


        // Calculate correct return value based on object comparison
        if (OrderOfSort == SortOrder.Ascending)
        {
            // Ascending sort is selected, return normal result of compare operation
            return compareResult;
        }
        else if (OrderOfSort == SortOrder.Descending)
        {
            // Descending sort is selected, return negative result of compare operation
            return (-compareResult);
        }
        else
        {
            // Return '0' to indicate they are equal
            return 0;
        }
    }

    public int SortColumn
    {
        set
        {
            ColumnToSort = value;
        }
        get
        {
            return ColumnToSort;
        }
    }

    public SortOrder Order
    {
        set
        {
            OrderOfSort = value;
        }
        get
        {
            return OrderOfSort;
        }
    }
}
