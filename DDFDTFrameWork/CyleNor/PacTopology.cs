namespace CyleNor
{
	using System;
    using System.Collections;
	using Jigfdt.Fdt100;
    using System.Xml;
    using ZenbeFen.BaseDefinitions;
    using ZenbeFen.Tracer;
    using System.Security;

	/// <summary>
	/// Wraps the container's IFdtTopology for one DTM and counts references to DTMs obtained by
	/// system tag. When the container does not implement IFdtTopology, every call returns its empty
	/// or false default.
	/// </summary>
	public class PacTopology
	{
        /// <summary>
        /// this class is for management of DTM pointers
        /// </summary>
        private class LinkedDTM
        {
            /// <summary>
            /// Starts at one for the container reference taken when the entry is created.
            /// ReleaseDtmForSystemTag releases at the container only when the count is one, and
            /// otherwise just decrements it.
            /// </summary>
            private int _iReferenceCount;

            private IDtm _pDTM;

            /// <summary>
            /// Constructor for LinkedDTM object
            /// </summary>
            /// <param name="pDTM">The IDTM interface of the linked DTM </param>
            public LinkedDTM ( IDtm pDTM )
            {
                _iReferenceCount = 1;
                _pDTM = pDTM;
            }
            
            /// <summary>
            /// The reference counter of the linked DTM
            /// </summary>
            public int ReferenceCount 
            { 
                get
                {
                    return _iReferenceCount;
                }
                set
                {
                    _iReferenceCount = value;
                }
            }

            /// <summary>
            /// Interface pointer of the linked DTM
            /// </summary>
            public IDtm DTM
            {
                get
                {
                    return _pDTM;
                }
                set 
                {
                    _pDTM = value;
                }
            }
        }

        /// <summary>
        /// Container that implements IFDTContainer, or is a wrapper
        /// </summary>
        private IFdtTopology _FdtTopology;

        /// <summary>
        /// Member variable to hold base DTM pointer.
        /// </summary>
        private CWBaseDTM   _DTMModule;

        /// <summary>
        /// Hashtable for linked DTMs
        /// </summary>
        private Hashtable _LinkedDTMs;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="DTMModule">The DTM module</param>
        internal PacTopology(CWBaseDTM DTMModule, IFdtContainer pContainer)
        {
            // save the Container
            if (pContainer is IFdtTopology)
            {
                _FdtTopology = (IFdtTopology) pContainer;
            }
            _DTMModule = DTMModule;
            _LinkedDTMs = new Hashtable();
        }


        /// <summary>
        /// Must be the last call on this object: _LinkedDTMs ends up null, and any later lock on it
        /// throws.
        /// </summary>
        internal void Release()
        {
            // release all linked DTM's
            Hashtable htTmp;
            LinkedDTM objValue;
            lock (_LinkedDTMs.SyncRoot)
            {
                // A copy is iterated because a release through the module's topology may remove
                // entries from _LinkedDTMs. The lock is re-entrant, so a nested call on this
                // thread does not block.
                htTmp = (Hashtable)_LinkedDTMs.Clone();
                foreach (DictionaryEntry cEntry in htTmp)
                {
                    objValue = (LinkedDTM)cEntry.Value;
                    // loop through here just incase one was actually linked
                    try
                    {
                        // Goes through the module's Topology rather than _FdtTopology, so the
                        // release follows that object's own bookkeeping.
                        _DTMModule.Topology.ReleaseDtmForSystemTag((string)cEntry.Key);
                    }
                    catch (Exception ex)
                    {
                        _DTMModule.Tracer.Exception(TRACE_MODULE.TM_TOPOLOGY, ex);
                    }
                    objValue.DTM = null;
                }
                htTmp.Clear();
                htTmp = null;
                _LinkedDTMs.Clear();
                _LinkedDTMs = null;
            }

            // now release the DTM
            _FdtTopology = null;
            _DTMModule = null;
        }

        /// <summary>
        /// Wraps the device type info in an FDT root carrying the DTM init schema namespaces, then
        /// asks the container for a child under ChannelPath. Returns the new system tag, or "" when
        /// there is no topology or the call fails.
        /// </summary>
        public string CreateChild(DeviceTypeInfo devInfo, string ChannelPath)
        {
            string strSTag = "";
            XmlDocument Doc = new XmlDocument();
            if (_FdtTopology != null)
            {
                try
                {
                    // this is a very stupid way to get the devicestuff into an XmlDocument
                    // but i don't know how to get an XmlDocument from a filled XmlElement
                    XmlDeclaration pQNode = Doc.CreateXmlDeclaration("1.0", "", "");
                    Doc.AppendChild(pQNode);
                    XmlElement pOriginal = Doc.CreateElement("FDT");
                    pOriginal.SetAttribute("xmlns", "x-schema:DTMInitSchema.xml");
                    pOriginal.SetAttribute("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
                    pOriginal.SetAttribute("xmlns:dtminfo", "x-schema:DTMInformationSchema.xml");

                    XmlElement pCloned = (XmlElement)Doc.AppendChild(pOriginal);
                    devInfo.GetDeviceTypeInfo(Doc, pCloned);

                    strSTag = _FdtTopology.CreateChild(Doc.InnerXml, ChannelPath);
                }
                catch (Exception ex)
                {
                    _DTMModule.Tracer.Exception(TRACE_MODULE.TM_ERROR, ex);
                }
            }
            return strSTag;
        }

        /// <summary>
        /// Same as above, but devInfo is already the complete XML passed to the container.
        /// </summary>
        public string CreateChild(string devInfo, string ChannelPath)
        {
            string strSTag = "";
            if (_FdtTopology != null)
            {
                try
                {
                    strSTag = _FdtTopology.CreateChild(devInfo, ChannelPath);
                }
                catch (Exception ex)
                {
                    _DTMModule.Tracer.Exception(TRACE_MODULE.TM_ERROR, ex);
                }
            }
            return strSTag;
        }
        /// <summary>
        /// Exceptions are swallowed, so false means either "not deleted" or "call failed".
        /// </summary>
        public bool DeleteChild(string DTMSystemTag, string ChannelPath)
        {
            bool fDeleted = false;
            if (_FdtTopology != null)
            {
                try
                {
                    fDeleted = _FdtTopology.DeleteChild(DTMSystemTag, ChannelPath);
                }
                catch (Exception)
                {
                }
            }
            return fDeleted;
        }
        /// <summary>
        /// As with DeleteChild, a failing call and a refused move both give false.
        /// </summary>
        public bool MoveChild(string SystemTag, string DestinationPath)
        {
            bool fMoved = false;
            if (_FdtTopology != null)
            {
                try
                {
                    fMoved = _FdtTopology.MoveChild(SystemTag, DestinationPath);
                }
                catch (Exception)
                {
                }
            }
            return fMoved;
        }
        /// <summary>
        /// Returns true whenever the container answered, even if no parent is listed; PrimaryParent
        /// is then left unchanged. An explicit primary parent wins; otherwise the first entry of
        /// the system tag list is used.
        /// </summary>
        public bool GetParentNodes(string SystemTag, ref string PrimaryParent, ref string[] SystemTagList)
        {
            bool fSucceeded = false;
            string strXml = null;
            if (_FdtTopology != null)
            {
                try
                {
                    strXml = _FdtTopology.GetParentNodes(SystemTag);
                }
                catch (Exception ex)
                {
                    _DTMModule.Tracer.Exception(TRACE_MODULE.TM_TOPOLOGY, ex);
                }
                if (strXml != null)
                {
                    fSucceeded = true;

                    XmlSeeker Seeker = new XmlSeeker(strXml);
                    XmlNode xmlParent;

                    // Get primary parent
                    xmlParent = Seeker.SelectSingleNode("//x:FDT/x:DtmParentList/x:DtmPrimaryParentSystemTag/@systemTag");
                    if (xmlParent != null)
                    {
                        PrimaryParent = xmlParent.Value;
                    }
                    else
                    {
                        xmlParent = Seeker.SelectSingleNode("//x:FDT/x:DtmParentList/x:DtmSystemTagList/x:DtmSystemTag[1]/@systemTag");
                        if (xmlParent != null)
                        {
                            PrimaryParent = xmlParent.Value;
                        }
                    }

                    // Get list of parents
                    if (Seeker.DocumentElement != null)
                    {
                        // SystemTagList is replaced only when the reply has a root element. An
                        // empty list yields a zero-length array, not null.
                        XmlNodeList xnl = Seeker.SelectNodes("//x:FDT/x:DtmParentList/x:DtmSystemTagList/x:DtmSystemTag");
                        SystemTagList = new string[xnl.Count];
                        int j = 0;
                        foreach (XmlElement xe in xnl)
                        {
                            SystemTagList[j] = xe.GetAttribute("systemTag");
                            j++;
                        }
                    }
                }
            }
            return fSucceeded;
        }

        /// <summary>
        /// A reply that is not well-formed XML is not caught here and reaches the caller. An empty
        /// child list yields a zero-length array.
        /// </summary>
        public bool GetChildNodes(string SystemTag, string ChannelPath, ref string[] SystemTagList)
        {
            bool fSucceeded = false;
            string strXml = null;
            if (_FdtTopology != null)
            {
                try
                {
                    strXml = _FdtTopology.GetChildNodes(SystemTag, ChannelPath);
                }
                catch (Exception ex)
                {
                    _DTMModule.Tracer.Exception(TRACE_MODULE.TM_TOPOLOGY, ex);
                }
                if (strXml != null)
                {
                    fSucceeded = true;
                    XmlDocument cDoc = new XmlDocument();
                    cDoc.LoadXml(strXml);
                    XmlNodeList xnl;
                    XmlNamespaceManager mgr = new XmlNamespaceManager(cDoc.NameTable);
                    BaseFunctions.InitializeXMLNSManager(ref mgr, cDoc.DocumentElement);
                    xnl = cDoc.SelectNodes("//x:FDT/x:DtmChildList/x:DtmSystemTagList/x:DtmSystemTag", mgr);
                    SystemTagList = new string[xnl.Count];
                    int j = 0;
                    foreach (XmlElement xe in xnl)
                    {
                        SystemTagList[j] = xe.GetAttribute("systemTag");
                        j++;
                    }
                }
            }
            return fSucceeded;
        }

        /// <summary>
        /// Only the first request for a tag asks the container. Later requests reuse the cached DTM
        /// and raise its count, so each successful call must be matched by one
        /// ReleaseDtmForSystemTag.
        /// </summary>
        public IDtm GetDtmForSystemTag(string systemTag)
        {
            IDtm objDtm = null;

            if (_FdtTopology != null)
            {
                LinkedDTM objLocalDTM;

                lock (_LinkedDTMs.SyncRoot)
                {
                    if (_LinkedDTMs.Contains(systemTag))
                    {
                        objLocalDTM = (LinkedDTM) _LinkedDTMs[systemTag];
                        objLocalDTM.ReferenceCount = objLocalDTM.ReferenceCount + 1;
                        objDtm = objLocalDTM.DTM;
                    }
                }

                // The container call runs outside the lock, so a slow container does not block
                // lookups of other tags. The lock is taken again before the result is stored.
                if (objDtm == null)
                {
                    try
                    {
                        objDtm = _FdtTopology.GetDtmForSystemTag(systemTag);
                    }
                    catch (Exception ex)
                    {
                        _DTMModule.Tracer.Exception(TRACE_MODULE.TM_TOPOLOGY, ex);
                    }
                    
                    if (objDtm != null)
                    {
                        lock (_LinkedDTMs.SyncRoot)
                        {
                            //Now that we have the lock, check again to see if someone called between.
                            //We don't want 2 LinkedDTM objects for the same thing.
                            if (_LinkedDTMs.Contains(systemTag))
                            {
                                //reference to the LinkedDTM object has already been obtained above,
                                //and has been incremented. Just release this one so that the reference
                                //count works out. 
                                try
                                {
                                    _FdtTopology.ReleaseDtmForSystemTag(systemTag);
                                }
                                catch (Exception ex)
                                {
                                    _DTMModule.Tracer.Exception(TRACE_MODULE.TM_TOPOLOGY, ex);
                                }

                                objLocalDTM = (LinkedDTM)_LinkedDTMs[systemTag];
                                objLocalDTM.ReferenceCount = objLocalDTM.ReferenceCount + 1;
                            }
                            else
                            {
                                _LinkedDTMs.Add(systemTag, new LinkedDTM(objDtm));
                            }
                        }
                    }
                }
            }
            return objDtm;
        }

        /// <summary>
        /// Returns false for an unknown tag or when there is no topology. At a count of one it
        /// releases at the container, drops the entry and returns the container's result; otherwise
        /// it only decrements and returns true.
        /// </summary>
        public bool ReleaseDtmForSystemTag(string systemTag)
        {
            bool isLocked = false;

            if (_FdtTopology != null)
            {
                LinkedDTM objDTM;

                lock (_LinkedDTMs.SyncRoot)
                {
                    if (_LinkedDTMs.Contains(systemTag))
                    {
                        objDTM = (LinkedDTM) _LinkedDTMs[systemTag];
                        if (objDTM.ReferenceCount == 1)
                        {
                            try
                            {
                                isLocked = _FdtTopology.ReleaseDtmForSystemTag(systemTag);
                            }
                            catch (Exception ex)
                            {
                                _DTMModule.Tracer.Exception(TRACE_MODULE.TM_TOPOLOGY, ex);
                            }

                            objDTM.DTM = null;
                            _LinkedDTMs.Remove(systemTag);
                        }
                        else
                        {
                            objDTM.ReferenceCount = objDTM.ReferenceCount - 1;
                            isLocked = true;
                        }
                    }
                }
            }

            return isLocked;
        }

        /// <summary>
        /// This method returns whether the parent supports a protocol in which this DTM is interested.
        /// </summary>
        /// <param name="strProtocolId">ID of protocol in which we are interested in</param>
        /// <param name="bAsSupported">This flag selects if we are really interested if the protocol is supported or required</param>
        /// <returns>true if and only if the protocol is listed in BusCategories of the protocol</returns>
        public bool DTMParentSupportsProtocol(string strProtocolId, bool bAsSupported)
        {
            bool bSupports = false;
            string strPrimaryParent = "";
            string[] strSTTmp = null;
            // retrieve the name of the parent
            GetParentNodes(_DTMModule.SystemTag, ref strPrimaryParent, ref strSTTmp);
            if (strPrimaryParent != "")
            {
                bSupports = DTMSupportsProtocol(strPrimaryParent, strProtocolId, bAsSupported);
            }
            return bSupports;
        }

        /// <summary>
        /// This method returns whether a DTM supports a protocol in which this DTM is interested.
        /// </summary>
        /// <param name="strDtmSystemTag">STAG of the DTM we are interested in</param>
        /// <param name="strProtocolId">ID of protocol in which we are interested in</param>
        /// <param name="bAsSupported">This flag selects if we are really interested if the protocol is supported or required</param>
        /// <returns>true if and only if the protocol is listed in BusCategories of the protocol</returns>
        public bool DTMSupportsProtocol(string strDtmSystemTag, string strProtocolId, bool bAsSupported)
        {
            bool bSupports = false;
            IDtmParameter pParentDTMParameter = null;
            // get IDtmParameter interface
            if (_FdtTopology != null)
            {
                try
                {
                    // Taken straight from the container, outside the reference counts. For that
                    // reason it is released directly at the container below, not through
                    // ReleaseDtmForSystemTag.
                    IDtm pParent = _FdtTopology.GetDtmForSystemTag(strDtmSystemTag);
                    if (pParent is IDtmParameter)
                    {
                        pParentDTMParameter = (IDtmParameter)pParent;
                    }
                }
                catch (Exception ex)
                {
                    _DTMModule.Tracer.Exception(TRACE_MODULE.TM_TOPOLOGY, ex);
                }
                // retrieve protocol from parent
                if (pParentDTMParameter != null)
                {
                    try
                    {
                        XmlSeeker xmlseek = new XmlSeeker(pParentDTMParameter.GetParameters("FDT"));

                        XmlNodeList busCategories = xmlseek.SelectNodes("//x:FDT/fdt:DtmDeviceType/fdt:BusCategories/fdt:BusCategory");

                        // change upper or lower case
                        strProtocolId = strProtocolId.ToUpper();

                        // Protocol IDs compare without regard to case because both sides are
                        // upper-cased; "abc" matches "ABC".
                        foreach (XmlNode busCategory in busCategories)
                        {
                            XmlNode xmlBusType = busCategory.Attributes.GetNamedItem("busCategory");
                            // Only the first communicationType of the matching category is read.
                            // The category text is placed into the XPath as it stands.
                            XmlNode xmlBusDirection = xmlseek.SelectSingleNode("//x:FDT/fdt:DtmDeviceType/fdt:BusCategories/fdt:BusCategory[@busCategory='" + xmlBusType.InnerText + "']/fdt:CommunicationTypeEntry/@communicationType");
                            if (xmlBusType.Value.ToUpper() == strProtocolId)
                            {
                                if (xmlBusDirection != null)
                                {
                                    // check if it is as supported or required and we have searched for this one
                                    if (!((bAsSupported && (xmlBusDirection.Value == "supported")) ||
                                        (!bAsSupported && (xmlBusDirection.Value == "required"))))
                                    {
                                        // otherwise ignore this protocol and go on
                                        continue;
                                    }
                                    // A match in the requested direction ends the search at once.
                                    bSupports = true;
                                    break;
                                }
                                else
                                {   // if there is no specific direction given, then it's always fine
                                    // A match that gives no direction counts as well, but the loop
                                    // goes on. The result stays true whatever later categories
                                    // hold.
                                    bSupports = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _DTMModule.Tracer.Exception(TRACE_MODULE.TM_TOPOLOGY, ex);
                    }
                    // release this parent DTM again
                    try
                    {
                        _FdtTopology.ReleaseDtmForSystemTag(strDtmSystemTag);
                    }
                    catch (Exception ex)
                    {
                        _DTMModule.Tracer.Exception(TRACE_MODULE.TM_TOPOLOGY, ex);
                    }
                }
            }
            return bSupports;
        }
        /// <summary>
        /// Has no topology check; without a container the call throws, the exception is traced and
        /// "" is returned.
        /// </summary>
        public string GetDtmInfoList()
        {
            string strXml = "";
            try
            {
                strXml = _FdtTopology.GetDtmInfoList();
            }
            catch (Exception ex)
            {
                _DTMModule.Tracer.Exception(TRACE_MODULE.TM_ERROR, ex);
            }
            return strXml;
        }

    }
}
