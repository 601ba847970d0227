/*
 * NUnit tests for the FMD wrapper on DiskC. Each test builds a fresh FMD, requires Init to return
 * true, then reads or clears the read or write counter and expects FMD_STATUS.S_OK. No test shares
 * state with another.
 */
using NUnit.Framework;
using Calleno.MMICommon.Api.FMD;
using Calleno.MMICommon.Api.FMD_Enum;

namespace MMICommon.UnitTest
{
    /// <summary>
    /// The Ignore attribute makes NUnit report the whole fixture as ignored without running any of
    /// its tests.
    /// </summary>
    [TestFixture]
    [Ignore("Ignore WinCE Sample Code")]
    public class Test_FMD
    {
        [Test]
        public void TestGetReadCounter()
        {
            uint readCounter = 0;
            FMD fmdHanlder = new FMD(FMD_DISK.DiskC);
            bool initResult = fmdHanlder.Init();
            Assert.AreEqual(initResult, true);
            // Only the returned status is checked; the counter value filled in through ref is not
            // asserted.
            FMD_STATUS result = fmdHanlder.GetReadCounter(ref readCounter);
            Assert.AreEqual(result, FMD_STATUS.S_OK);
        }

        [Test]
        public void TestGetWriteCounter()
        {
            uint WriteCounter = 0;
            FMD fmdHanlder = new FMD(FMD_DISK.DiskC);
            bool initResult = fmdHanlder.Init();
            Assert.AreEqual(initResult, true);
            FMD_STATUS result = fmdHanlder.GetWriteCounter(ref WriteCounter);
            Assert.AreEqual(result, FMD_STATUS.S_OK);
        }

        [Test]
        public void TestClrReadCounter()
        {
            FMD fmdHanlder = new FMD(FMD_DISK.DiskC);
            bool initResult = fmdHanlder.Init();
            Assert.AreEqual(initResult, true);
            // Clearing is checked by status alone; the counter is not read back afterwards.
            FMD_STATUS result = fmdHanlder.ClearReadCounter();
            Assert.AreEqual(result, FMD_STATUS.S_OK);
        }

        [Test]
        public void TestClrWriteCounter()
        {
            FMD fmdHanlder = new FMD(FMD_DISK.DiskC);
            bool initResult = fmdHanlder.Init();
            Assert.AreEqual(initResult, true);
            FMD_STATUS result = fmdHanlder.ClearWriteCounter();
            Assert.AreEqual(result, FMD_STATUS.S_OK);
        }
    }
}
