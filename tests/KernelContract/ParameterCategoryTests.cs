/*
 * Checks how ParameterCategory.Combine joins a root and a category path, and that combined paths
 * can be used as keys for grouping parameters.
 */
using System.Linq;
using LumosLIB.Kernel;
using Xunit;

namespace Lumos.Tests.KernelContract
{
    public class ParameterCategoryTests
    {
        [Fact]
        public void CombineAppendsTheCategoryBelowTheRootAndSkipsARepeatedLevel()
        {
            var root = new ParameterCategory("Device Properties", new ParameterCategory("color", "Color"));
            // The root ends in "color" and the category starts with "color", so that level appears
            // once: three levels, not four.
            var combined = ParameterCategory.Combine(root, new ParameterCategory("color", "Color", new ParameterCategory("Red")), true);

            Assert.Equal(new[] { "Device Properties", "color", "Red" }, combined.GetHierarchy().Select(c => c.ID).ToArray());
            // The hierarchical string uses display names, while GetHierarchy is compared by ID.
            Assert.Equal("Device Properties -> Color -> Red", combined.ToHierarchicalString(" -> "));
            // the inputs are left as they were
            Assert.Null(root.SubCategory.SubCategory);
        }

        [Fact]
        public void ParametersWithTheSamePathFallIntoOneGroup()
        {
            var p1 = new GenericParameter("a", typeof(int)) { RootCategory = new ParameterCategory("Kernel"), Category = new ParameterCategory("x", "X") };
            var p2 = new GenericParameter("b", typeof(int)) { RootCategory = new ParameterCategory("Kernel"), Category = new ParameterCategory("x", "other name") };
            var p3 = new GenericParameter("c", typeof(int)) { RootCategory = new ParameterCategory("Kernel") };

            // The combined category is the grouping key, and groups come in order of their first
            // member.
            var groups = new[] { p1, p2, p3 }.GroupBy(p => ParameterCategory.Combine(p.RootCategory, p.Category, true)).ToList();

            // p1 and p2 differ only in the display name of "x", so they share one group; p3, which
            // has no category, forms the second group.
            Assert.Equal(2, groups.Count);
            Assert.Equal(new[] { "a", "b" }, groups[0].Select(p => p.Name).ToArray());
        }
    }
}
