/*
 * One file entry as public fields; ESynteFileInfo numbers Name to MultiMark as 0 to 3 and ends
 * with TotalCount, which is 4, leaving Comment without a member.
 */
using System;

namespace Calleno.MMICommon.OBControl
{
    public class ICallenoFileInfo
    {
        public enum ESynteFileInfo
        {
            Name,
            FileSize,
            LastModifyDate,
            MultiMark,
            TotalCount,
        };

        public string Name;
        public int FileSize;
        public DateTime LastModifyDate;
        public string MultiMark;
        public string Comment;
    }
}
