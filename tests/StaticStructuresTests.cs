/*
 * Sorting kit types by the second element of their value array must put 0xFF last, so unused kit
 * slots follow every used one.
 */
using System.Linq;
using Xunit;

namespace Kit_Studio_2018.Tests
{
    public class StaticStructuresTests
    {
        [Fact]
        public void UnusedKitTypeOrdersAfterEveryUsedOne()
        {
            byte[] kitTypesInSaveOrder = StaticStructures.kitTypeNamePairs.OrderBy(x => x.Value[1]).Select(x => x.Key).ToArray();

            Assert.Equal(0xFF, kitTypesInSaveOrder.Last());
        }
    }
}
