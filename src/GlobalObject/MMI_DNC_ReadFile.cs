using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Calleno.MMICommon.GlobalObject
{
    sealed internal partial class MMI_DNC
    {
        private const int DNC_ReadFailLimit = 3;

        /// <summary>
        /// Reads the next block of whole lines (at least DNC_BuffSize bytes unless the file ends)
        /// from m_nDNCFileReadPosition of the DNC file into the next free buffer slot. A file that
        /// cannot be read DNC_ReadFailLimit times in a row stops DNC and raises ReadFileFail.
        /// </summary>
        private void DNC_ReadFileIntoMemoryBuff()
        {
            if (m_bDNCFileReadToEnd || isDNCBuffFull())
            {
                return;
            }
            try
            {
                if (m_srDNCFileReader == null)
                {
                    m_srDNCFileReader = new StreamReader(DNCVar.DNC_FileName, Encoding.Default);
                }
                // The underlying stream is read byte by byte so the position stays a byte offset,
                // the unit of the break point search.
                Stream fs = m_srDNCFileReader.BaseStream;
                fs.Seek(m_nDNCFileReadPosition, SeekOrigin.Begin);
                List<byte> block = new List<byte>();
                int b;
                while ((b = fs.ReadByte()) != -1)
                {
                    block.Add((byte)b);
                    if (b == '\n' && block.Count >= DNC_BuffSize)
                    {
                        break;
                    }
                }
                m_nDNCFileReadPosition += block.Count;
                m_nDNCFileReadFailCount = 0;
                if (b == -1)
                {
                    m_bDNCFileReadToEnd = true;
                    m_srDNCFileReader.Close();
                    m_srDNCFileReader = null;
                }
                if (block.Count == 0)
                {
                    return;
                }
                m_szDNCBuffArray[m_nDNC_CurrentBuffCount] = Encoding.Default.GetString(block.ToArray());
                m_nDNC_CurrentBuffCount = (m_nDNC_CurrentBuffCount + 1) % DNC_BuffNum;
            }
            catch
            {
                m_srDNCFileReader = null;
                if (++m_nDNCFileReadFailCount >= DNC_ReadFailLimit)
                {
                    m_isDncMode = false;
                    if (ReadFileFail != null)
                    {
                        ReadFileFail();
                    }
                }
            }
        }
    }
}
