/*
 * Fills every inherited field of ICallenoFileInfo from the constructor arguments, one argument per
 * field.
 */
using System;

namespace Calleno.MMICommon.OBControl
{
    class CallenoFileInfo : ICallenoFileInfo
    {
        public CallenoFileInfo(string szName, int nFileSize, DateTime Date,string szMultiMark, string szComment)
        {
            this.Name = szName;
            this.FileSize = nFileSize;
            this.LastModifyDate = Date;
            this.MultiMark = szMultiMark;
            this.Comment = szComment;
        }
    }
}
