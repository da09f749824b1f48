/*
 * Checks Better.Format: each % takes the next parameter, !% stays a literal %, and too few or too
 * many parameters each add one warning to Records.WarningCount. The assembly attribute runs all
 * tests one at a time.
 */
using UnityEngine.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class FormatTests
    {
        [Fact]
        public void ReplacesEachPercentInTurnAndKeepsEscapedOnes()
        {
            Assert.Equal("3 + 4 = 7", Better.Format("3 + 4 = %", 7));
            Assert.Equal("100% of x", Better.Format("100!% of %", "x"));
            Assert.Equal("5", Better.Format(5));
        }

        [Fact]
        public void WarnsOnTooFewOrTooManyParameters()
        {
            var warnings = Records.WarningCount;
            Assert.Equal("1 and %", Better.Format("% and %", 1));
            Assert.Equal(warnings + 1, Records.WarningCount);
            Assert.Equal("1", Better.Format("%", 1, 2));
            Assert.Equal(warnings + 2, Records.WarningCount);
        }
    }
}
