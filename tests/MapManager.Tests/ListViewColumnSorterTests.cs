/*
 * Checks that the sorter compares to 0 before an order is set, compares names naturally and
 * ignoring case, and follows the chosen column and direction.
 */
using System.Windows.Forms;
using Xunit;

namespace MapManager.Tests
{
    public class ListViewColumnSorterTests
    {
        [Fact]
        public void compareIsNaturalAndFollowsColumnAndOrder()
        {
            ListViewItem map2 = new ListViewItem(new string[] { "de_map2", "20" });
            ListViewItem map10 = new ListViewItem(new string[] { "De_Map10", "3" });
            ListViewColumnSorter sorter = new ListViewColumnSorter();

            Assert.Equal(0, sorter.Compare(map2, map10));
            sorter.Order = SortOrder.Ascending;
            // Ascending, "de_map2" comes before "De_Map10": 2 is below 10 and case is ignored.
            Assert.True(sorter.Compare(map2, map10) < 0);
            sorter.SortColumn = 1;
            // On column 1, "20" is above "3" when compared as numbers.
            Assert.True(sorter.Compare(map2, map10) > 0);
            sorter.Order = SortOrder.Descending;
            Assert.True(sorter.Compare(map2, map10) < 0);
        }
    }
}
