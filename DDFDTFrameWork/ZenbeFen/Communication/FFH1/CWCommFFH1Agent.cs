/*
 * Wraps a connect request document and its invoke id for FFH1 connections, adding no state beyond
 * its base.
 */
using ZenbeFen.Base;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Tracer;
using ZenbeFen.Communication.FFH1.FFH1XmlProvider;

namespace ZenbeFen.Communication.FFH1
{
    public class CWFFH1CommConnectInfo : BaseCommConnectInfo
    {    	
    	public CWFFH1CommConnectInfo(string strConnectRequestDoc,string strInvokeId)
            : base(strConnectRequestDoc, strInvokeId)
        {
        }
    }
}
