/*
 * Checks that OrderedHashtable enumerates entries in insertion order, not key order; after adding
 * c, a, b and removing a, the keys come out as c, b.
 */
using System.Collections;
using ZenbeFen.BaseDefinitions;
using Xunit;

namespace DDFDTFrameWork.Tests
{
    public class BaseDefinitionsTests
    {
        [Fact]
        public void OrderedHashtableEnumeratesInInsertionOrderAfterRemove()
        {
            var table = new OrderedHashtable();
            table.Add("c", 3);
            table.Add("a", 1);
            table.Add("b", 2);
            table.Remove("a");
            var keys = new ArrayList();
            foreach (DictionaryEntry entry in table)
                keys.Add(entry.Key);
            Assert.Equal(new object[] { "c", "b" }, keys.ToArray());
        }
    }
}
