using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using ZenbeFen.Tracer;

public class CDebuggerLayer : IDebuggerLayer
{
    internal eTRACESEL m_TraceSel = 0;
    Mutex m_TraceLock = new Mutex();
    CWTracer m_CWTracer = new CWTracer();
    StringBuilder m_TextAccu = new StringBuilder();

	public CDebuggerLayer()
	{
        string ModuleName = this.GetType().Assembly.FullName;
        ModuleName = ModuleName.Substring(0, ModuleName.IndexOf(','));
        string DllFileName = this.GetType().Assembly.Location;
        DllFileName = Path.GetDirectoryName(DllFileName);
        m_CWTracer.Initialize(ModuleName, Path.Combine(DllFileName, "DDrv_DebugCfg.xml"));
    }

    public bool isEnabled(eTRACESEL select)
    {
        return m_CWTracer.IsEnabled;
    }

    public void LockTrace()
    {
        // Blocks until the holding thread calls UnlockTrace; the Mutex is thread-owned, so both
        // calls must come from the same thread.
        m_TraceLock.WaitOne();        
    }

    public void UnlockTrace()
    {
        // The buffered text goes out as one line, and the buffer is emptied before release so the
        // next holder starts clean.
        TraceLn(m_TextAccu.ToString());
        m_TextAccu.Remove(0,m_TextAccu.Length);
        m_TraceLock.ReleaseMutex();
    }

    public void Trace(String txt)
    {
        // Only buffers the text; it is written out when UnlockTrace runs.
        m_TextAccu.Append(txt);
    }

    public void TraceLn(String txt)
    {
        // Writes at once, without the buffer or the lock.
        m_CWTracer.Trace(TRACE_MODULE.TRACE_IO, TRACE_LEVEL.TRACE_INFO, txt); 
    }
    
}
