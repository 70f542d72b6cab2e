/*
 * Groups a DTM module, an invoke ID and a file name into one object; the constructor copies its
 * arguments into public fields.
 */
using System;
using System.Runtime.InteropServices;
using CyleNor;

namespace DDFDTFrameWork
{
    /// <summary>
    /// Hides this class from COM clients even when the assembly is COM-visible.
    /// </summary>
    [ComVisible(false)]
    public class CallExportContainer
    {
        public CWBaseDTM m_DTMModule;
        public String m_invokeID;
        public String m_strFileName;

        public CallExportContainer(CWBaseDTM DTMModule, String invokeID, String strFileName)
        {
            this.m_DTMModule = DTMModule;
            this.m_invokeID = invokeID;
            this.m_strFileName = strFileName;
        }
    }
}
