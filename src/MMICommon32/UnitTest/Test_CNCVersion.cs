/*
 * Before each test, builds a CNCVersion from "10.117.22" and checks that the three dotted parts
 * come out as 10, 117 and 22 and BranchVersion as -1.
 */
using NUnit.Framework;
using Calleno.MMICommon;
using Calleno.MMICommon.CNCVersionClass;

namespace MMICommon32.UnitTest
{
    [TestFixture]
    public class Test_CNCVersion
    {
        private CNCVersion m_pVer;

        [SetUp]
        public void Init()
        {
            m_pVer = new CNCVersion("10.117.22");
        }

        [Test]
        public void TestVersion()
        {
            Assert.AreEqual(m_pVer.MainVersion, 10);
            Assert.AreEqual(m_pVer.SubVersion, 117);
            Assert.AreEqual(m_pVer.FixVersion, 22);
            Assert.AreEqual(m_pVer.BranchVersion, -1);
        }
    }
}
