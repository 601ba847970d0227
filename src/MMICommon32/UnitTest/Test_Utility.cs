/*
 * Checks that Num.IntParse turns the character '0' into the integer 0.
 */
using NUnit.Framework;
using Calleno.MMICommon;

namespace MMICommon32.UnitTest
{
    [TestFixture]
    public class Test_Utility
    {
        [Test]
        public void TestIntParse()
        {
            Assert.AreEqual(Num.IntParse('0'), 0);
        }

    }
}
