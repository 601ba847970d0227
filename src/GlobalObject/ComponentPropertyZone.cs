/*
 * A thin wrapper around a browser's component property table: its indexer reads and writes the
 * same named property on the browser passed to the constructor, without handing out the browser
 * itself.
 */
using Calleno.MMICommon;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon.GlobalObject
{
    class ComponentPropertyZone
    {
        #region ComponentPropertyZone:Variable
        private OCBrowser m_pBrowser;
        #endregion

        #region API
        internal string this[string szPropertyName]
        {
            get
            {
                return m_pBrowser.ComponentProperty[szPropertyName];
            }
            set
            {
                m_pBrowser.ComponentProperty[szPropertyName] = value;
            }
        }
        #endregion

        #region ComponentPropertyZone:Contructor_Destructor
        internal ComponentPropertyZone(OCBrowser pBrowser)
        {
            m_pBrowser = pBrowser;
        }
        #endregion
    }
}
