/*
 * Sets up this node's PLC network link through OCPLCNet, using the net ID and R register range
 * read from Cnc.Param; Close passes shutdown to the same node object.
 */
using System.Net.Sockets;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Remote
{
    public class OCPLCNetwork
    {
        OCPLCNet m_Node;
        int m_nNetID;
        int m_nStartRNo;
        int m_nRLength;

        public OCPLCNetwork()
        {
            m_nNetID = Cnc.Param[3236];
            m_nStartRNo = Cnc.Param[3237];
            m_nRLength = Cnc.Param[3238];

            m_Node = new OCPLCNet();
            m_Node.Setup(m_nNetID, m_nStartRNo, m_nRLength, true);

        }
        public void Close()
        {
            m_Node.Close();
        }
    }    
}
