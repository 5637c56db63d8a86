/*
 * Checks that DataAssignmentList is an ordered collection keyed by exact-case strings, where Add,
 * Update and Remove report success as a bool. Also checks that the DataAssignments setter replaces
 * every entry, duplicates included, while null changes nothing.
 */
using CalraVia.Foundation;
using Xunit;

namespace CalraVia.Foundation.Tests
{
    public class DataAssignmentListTests
    {
        [Fact]
        public void KeyedList_AddGetUpdateRemoveClear()
        {
            DataAssignmentList list = new DataAssignmentList();
            DataAssignment first = new DataAssignment("a", "1");

            Assert.True(list.Add(first));
            Assert.True(list.Add(new DataAssignment("b", "2")));
            // A duplicate key is refused and the original entry kept, which Assert.Same confirms
            // by reference.
            Assert.False(list.Add(new DataAssignment("a", "other")));
            Assert.Same(first, list.Get("a"));
            // Lookup is case-sensitive.
            Assert.Null(list.Get("A"));

            Assert.True(list.Update(new DataAssignment("a", "3")));
            Assert.False(list.Update(new DataAssignment("c", "4")));
            // Update changes the value in place, so a stays ahead of b.
            Assert.Equal(new[] { "a3", "b2" }, Pairs(list));

            Assert.True(list.Remove("a"));
            Assert.False(list.Remove("a"));
            Assert.Equal(new[] { "b2" }, Pairs(list));

            Assert.True(list.Clear());
            Assert.Empty(list.DataAssignments);
        }

        [Fact]
        public void DataAssignments_SetReplacesEntries_AndNullKeepsThem()
        {
            DataAssignmentList list = new DataAssignmentList();
            list.Add(new DataAssignment("a", "1"));

            // The setter skips Add's duplicate check, so both x entries are kept.
            list.DataAssignments = new[] { new DataAssignment("x", "9"), new DataAssignment("x", "8") };
            Assert.Equal(new[] { "x9", "x8" }, Pairs(list));

            list.DataAssignments = null;
            Assert.Equal(new[] { "x9", "x8" }, Pairs(list));
        }

        private static string[] Pairs(DataAssignmentList list)
        {
            return System.Array.ConvertAll(list.DataAssignments, a => a.Key + a.Value);
        }
    }
}
