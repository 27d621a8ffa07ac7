/*
 * Checks that a sub source has at most one parent, that consumers are unique, and that EqualsDeep
 * compares whole trees.
 */
using System.Linq;
using org.symefen.lumos.Kernel.Electricity;
using Xunit;

namespace Lumos.Tests.KernelContract
{
    public class PowerSourceTests
    {
        [Fact]
        public void ASubSourceHasOneParentAndDeepEqualityComparesTheTree()
        {
            var a = new PowerSource("a") { PossibleAmps = 32 };
            var b = new PowerSource("b");
            var sub = new PowerSource("sub") { PossibleAmps = 16 };
            Assert.True(a.AddSubSource(sub));
            // Adding sub to b takes it away from a.
            Assert.True(b.AddSubSource(sub));
            Assert.Same(b, sub.Parent);
            Assert.Empty(a.SubSources);

            Assert.True(sub.AddConsumer("dev1", 0));
            // The same consumer cannot be added twice, whatever its second argument.
            Assert.False(sub.AddConsumer("dev1", 1));
            // 16 A at 230 V gives 3680 W.
            Assert.Equal(3680d, sub.PossibleWatts);

            var copy = new PowerSource("b");
            var copySub = new PowerSource("sub") { PossibleAmps = 16 };
            copySub.AddConsumer("dev1", 0);
            copy.AddSubSource(copySub);
            Assert.True(b.EqualsDeep(copy));
            copySub.RemoveConsumer("dev1");
            // With the consumer removed from the copy's sub source, the two trees are no longer
            // equal.
            Assert.False(b.EqualsDeep(copy));
        }
    }
}
