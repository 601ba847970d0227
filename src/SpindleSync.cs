/*
 * Static helpers for a spindle sync group: the delta angle can be set only while the machine is
 * ready, and when reading the angles fails both results are set to zero.
 */
namespace Calleno.MMICommon
{
    class SpindleSync
    {
        public static void SetDeltaAngle(int nGroupID)
        {
        if(!Machine.Status.isReady)return;//Started()时不允许修改

        OpenCNC.Cnc.SetSyncSpdPosData(nGroupID);
        }

        public static void getSyncStatus(int nGroupID,ref double DeltaAngle, ref double DiffAngle)
        {
            var bStauts = OpenCNC.Cnc.GetSyncSpdPosData(nGroupID, ref DeltaAngle,ref DiffAngle);
            if (!bStauts)
            {
                DeltaAngle = 0;
                DiffAngle = 0;
            }
        }

    }
}
