using System;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Reflection;
using DeviceDriverAccess;
using ZenbeFen.Tracer;
using ZenbeFen.BaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// Generic base class for device driver based DTMs
	/// </summary>

	public abstract class DDDeviceDTM : CWDeviceDTM
	{
		private const string DEVICETYPE_FILEPREFIX            = "DT";
		private const string DEVICETYPE_FILESUFFIX            = ".dll";
		private const string DEVICEDRIVER_CLASSIDENTIFICATION = "DeviceDriver.CDeviceDriver";

		// Constants used to parse the Devices.dfo
		private const string DEVICELIST_FILE                    = "Devices.dfo";
		private const string DEVICELIST_ELEMENT_PATH            = "//Device";
		private const string DEVICELIST_ATTRIBUTE_DEVICENAME    = "name";
		private const string DEVICELIST_ATTRIBUTE_ASSEMBLYNAME  = "assembly";
		private const string DEVICELIST_ATTRIBUTE_MANUFACTURERID= "manufacturerid";
		private const string DEVICELIST_ATTRIBUTE_DEVICETYPEID  = "devicetypeid";
		private const string DEVICELIST_ATTRIBUTE_DEVICETYPEREV = "devicetyperev";
		private const string DEVICELIST_ATTRIBUTE_DDREV         = "ddrev";
		private const string DEVICELIST_ATTRIBUTE_CLASSIFICATIONID = "classificationid";
		
		// Constants for PersistentData/XML Resources
		private const string PERSISTENT_ASSEMBLYNAME = "_DTM_AssemblyName";
		private const string IDENTDATADAT_FILE       = "identdata.dat";
		// name of the DD SDK manager component (part of the persistence key of its data)
		private const string SDKMANAGER_COMPONENT    = "DDSDKManager";

		public IDeviceDriver DeviceDriver
		{
			get 
			{
				return _pDeviceDriver;
			}
		}

		// Data
		private IDeviceDriver _pDeviceDriver = null;
		private string        _strAssemblyName = null;
		private string        _strDeviceTypePath = null;

		/// <summary>
		/// Constructs the DDDeviceDTM object
		/// </summary>
		public DDDeviceDTM() 
		{
			Configuration.Container            = GUI_CONTAINER.UI_CONTAINER_PROCESSMANAGER;
			// Captured once, so the scan root stays fixed even after LoadDeviceTypeAssembly points
			// DtmDataPath at a loaded driver's folder.
			_strDeviceTypePath      = DtmDataPath;
		}

		/// <summary>
		/// Adds all the assemblies implemented by the template to the DeviceList
		/// </summary>
		/// <param name="DtmInfo">DTMInfo object</param>
		/// <param name="devInfoTemplate">Device d efinition template object, which is copied in the DTMInfo object</param>
		protected void AddDeviceTypeAssemblies(ref InformationInfo DtmInfo, DeviceTypeInfo devInfoTemplate)
		{
			Hashtable htDeviceList = new Hashtable();

			DirectoryInfo di = new DirectoryInfo (_strDeviceTypePath);
			DirectoryInfo[] dirs = di.GetDirectories();
         
			
			foreach(DirectoryInfo dinfo in dirs)
			{
				IDeviceType pDeviceType = null;

				// Only subfolders whose names start with "DT" (ordinal, case-sensitive) are
				// scanned. Each must hold an assembly of the same name, such as
				// <root>/DT12/DT12.dll.
				if(dinfo.Name.StartsWith(DEVICETYPE_FILEPREFIX, StringComparison.Ordinal))
				{
					string strFilePath = Path.Combine(_strDeviceTypePath, dinfo.Name, dinfo.Name + DEVICETYPE_FILESUFFIX);

					Tracer.Trace(TRACE_MODULE.TRACE_COMMON, TRACE_LEVEL.TRACE_LEVEL_1,"Checking dll '" + strFilePath + "'");

					if(File.Exists(strFilePath))
					{
						Tracer.Trace(TRACE_MODULE.TRACE_COMMON, TRACE_LEVEL.TRACE_LEVEL_1,"Found '" + strFilePath + "'");
									
						Assembly assembly = null;
						try
						{
							assembly = Assembly.LoadFrom(strFilePath);
						}
						catch(Exception e)
						{
							Tracer.Exception(TRACE_MODULE.TRACE_COMMON, e);
						}

						if(assembly != null)
						{
							Tracer.Trace(TRACE_MODULE.TRACE_COMMON, TRACE_LEVEL.TRACE_LEVEL_1,strFilePath + " successfully loaded");

							// Every driver assembly must expose a public
							// DeviceDriver.CDeviceDriver with a parameterless constructor. A class
							// that is not an IDeviceDriver leaves pDeviceType null, and the folder
							// is skipped.
							try
							{
								// Instantiate assembly object via Activator
								System.Runtime.Remoting.ObjectHandle pHandle = Activator.CreateInstance(assembly.FullName, DEVICEDRIVER_CLASSIDENTIFICATION);

								if(pHandle != null)
								{
									Tracer.Trace(TRACE_MODULE.TRACE_COMMON, TRACE_LEVEL.TRACE_LEVEL_1,"Activation successful " + strFilePath);

									pDeviceType = pHandle.Unwrap() as IDeviceDriver;
								}
								else
								{
									Tracer.Trace(TRACE_MODULE.TRACE_COMMON, TRACE_LEVEL.TRACE_LEVEL_1,"Activation failed " + strFilePath);
								}
							}
							catch(Exception e)
							{
								Tracer.Exception(TRACE_MODULE.TRACE_COMMON, e);
							}

							if(pDeviceType != null)
							{
								// If the driver enumerates types and at least one is accepted, the
								// driver object itself is not registered. If it yields nothing
								// new, or is not enumerable, the driver object is registered as
								// the single type.
								bool bFound = false;
								// Support for multiple device types in one file
								// Check for IEnumerable, if not single access
								if(pDeviceType is IEnumerable)
								{
									IEnumerable myEnum = pDeviceType as IEnumerable;
									foreach(Object myObject in myEnum)
									{
										bFound |= AddDeviceType(DtmInfo, devInfoTemplate, myObject as IDeviceType, htDeviceList, dinfo.Name, strFilePath);
									}
								}
								
								if (!bFound)
								{
									AddDeviceType(DtmInfo, devInfoTemplate, pDeviceType, htDeviceList, dinfo.Name, strFilePath);
								}
								pDeviceType = null;
							}
										
							// Dropping the references and collecting frees the driver objects
							// between folders; the loaded assemblies themselves stay loaded in the
							// application domain.
							assembly = null;
							System.GC.Collect();
						}
						else
						{
							Tracer.Trace(TRACE_MODULE.TRACE_COMMON, TRACE_LEVEL.TRACE_LEVEL_1,"Load failed: " + strFilePath);
						}
					}
					else
					{
						Tracer.Trace(TRACE_MODULE.TRACE_COMMON, TRACE_LEVEL.TRACE_LEVEL_1,"Not Found '" + strFilePath + "'");
					}
				}
			}

			//dirinfo --> All new DeviceTypes have been added to the HashList
      
			// Save the list in the file:
      
			try
			{
				// Start the file 
				string strFilePath = this.GetDFOPath();
				string strFileName = Path.Combine(strFilePath, DEVICELIST_FILE);
				if(!Directory.Exists(strFilePath))
				{
					Directory.CreateDirectory(strFilePath);
				}
				// The list is rebuilt from this scan only and replaces any existing Devices.dfo.
				// Hashtable order is not scan order, so the order of entries in the file can vary.
				StreamWriter file = File.CreateText(strFileName);
				if(file != null)
				{
					string ret =      "<?xml version=\"1.0\"?>";
					ret +=            "<Devices version=\"1.2\">";
					foreach(DictionaryEntry htEntry in htDeviceList)
					{
						string[] strEntry = (string[])htEntry.Value;
						// The attribute order follows the strDeviceInfo array built in
						// AddDeviceType: name, assembly, manufacturer, type, revision, DD
						// revision, classification.
						ret +=            "<Device name=\"" + strEntry[0] + "\" assembly=\"" + strEntry[1] + "\" manufacturerid=\"" + strEntry[2] + "\" devicetypeid=\"" + strEntry[3] + "\" devicetyperev=\"" + strEntry[4] + "\" ddrev=\"" + strEntry[5] + "\" classificationid=\"" + strEntry[6] + "\"/>\n";
					}
					ret +=            "</Devices>";
					file.Write(ret);
					file.Close();
				}
			}
			catch(Exception e)
			{
				Tracer.Exception(TRACE_MODULE.TRACE_COMMON, e);
			}
		}

		/// <summary>
		/// Loads one driver per instance, and a second call only reports an error and returns
		/// false. The name must contain a dot: "DT12.dll" resolves to &lt;root&gt;/DT12/DT12.dll.
		/// </summary>
		private bool LoadDeviceTypeAssembly(string strAssemblyName)
		{
			bool bRet = false;
			string strAssemblyPath = strAssemblyName;

			if(_pDeviceDriver == null)
			{
				strAssemblyPath = Path.Combine(_strDeviceTypePath, strAssemblyName.Substring(0,strAssemblyName.LastIndexOf('.')), strAssemblyName);
            
				if(File.Exists(strAssemblyPath))
				{
					Assembly assembly = null;
					try
					{
						assembly = Assembly.LoadFrom(strAssemblyPath);
					}
					catch(Exception e)
					{
						Tracer.Exception(TRACE_MODULE.TRACE_COMMON, e);
					}

					if(assembly != null)
					{
						Tracer.Trace(TRACE_MODULE.TRACE_COMMON, TRACE_LEVEL.TRACE_LEVEL_1,strAssemblyPath + " successfully loaded");

						try
						{
							// Instantiate assembly object via Activator
							System.Runtime.Remoting.ObjectHandle pHandle = Activator.CreateInstance(assembly.FullName, DEVICEDRIVER_CLASSIDENTIFICATION);

							// A null handle, or a class that is not an IDeviceDriver, throws here
							// and is caught below. The driver then stays null and the method
							// returns false.
							_pDeviceDriver = (IDeviceDriver)pHandle.Unwrap();
						}
						catch(Exception e)
						{
							Tracer.Exception(TRACE_MODULE.TRACE_COMMON, e);
						}

						// DtmDataPath becomes the assembly path without its extension. For
						// example, <root>/DT12/DT12.dll gives <root>/DT12/DT12, the folder
						// AddDeviceType searches for Device.ico and identdata.dat.
						if(_pDeviceDriver != null)
						{
							bRet = true;
							// Set path to DeviceType Data (for template/blocks/...)
							this.SetDtmDataPath= strAssemblyPath.Substring(0,strAssemblyPath.LastIndexOf("."));
						}
					}
				}
				else
				{
					Events.OnErrorMessage("The device type assembly \"" + strAssemblyPath + "\" was not found.");
				}
			}
			else
			{
				Events.OnErrorMessage("A device type assembly was already loaded.");
			}

			return bRet;
		}

		/// <summary>
		/// Joins the DD SDK manager, which starts the device driver and hosts the SDK modules
		/// </summary>
		protected override bool InitializeComponents(CWBaseComm CommModule, CWBaseBusinessObject BOModule)
		{
			bool bRet = base.InitializeComponents(CommModule, BOModule);
			if(bRet)
			{
				// Registered only when base initialization succeeded; otherwise false is passed on
				// and no SDK manager is added.
				Components.AddComponent(SDKMANAGER_COMPONENT, new SydaTec.DDSDK1Manager.DDSDKManager());
			}
			return bRet;
		}

		protected override bool HandleIDtm_InitNew (string strDeviceType)
		{
			bool bRet = false;
			if(base.HandleIDtm_InitNew(strDeviceType))
			{	
				// Runs only after the base InitNew succeeded. A missing list or an unknown device
				// name makes InitNew fail.
				bRet = LoadDeviceOverDeviceDFO();
			}

			return bRet;
		}

		protected internal override void Handle_LoadPersistentData (Hashtable xmlres)
		{
			if(xmlres.Contains(PERSISTENT_ASSEMBLYNAME))
			{
				_strAssemblyName = (string)xmlres[PERSISTENT_ASSEMBLYNAME];
            
				if(_pDeviceDriver == null)
				{
					// If the saved name no longer resolves, the lookup by DtmDeviceName in
					// Devices.dfo replaces _strAssemblyName, so the next save stores the name that
					// actually loaded.
					if(!LoadDeviceTypeAssembly(_strAssemblyName))
					{
						// If AssemblyName comes from old Config file, use Devices.dfo
						if (!LoadDeviceOverDeviceDFO())
						{
							System.Windows.Forms.MessageBox.Show("The device type assembly \"" +_strAssemblyName + "\" was not found.");
						}
					}
				}
			}
			else
			{
				string sMessage = "AssemblyName could not be read from persistent data set";
				Tracer.Error(TRACE_MODULE.TRACE_COMMON, TRACE_LEVEL.TRACE_LEVEL_1, sMessage);
			}

			// Base data is loaded whatever happened above, even when no driver could be loaded.
			base.Handle_LoadPersistentData (xmlres);
		}

		protected internal override void Handle_SavePersistentData (ResXResourceWriter xmlres)
		{
			xmlres.AddResource (PERSISTENT_ASSEMBLYNAME, _strAssemblyName);
			base.Handle_SavePersistentData(xmlres);    
		}

		protected virtual bool GenerateDeviceName(IDeviceType pDeviceType, ref string strDeviceName, ref string strDeviceTypeInformation)
		{
			strDeviceName = pDeviceType.DeviceName;
			strDeviceTypeInformation = pDeviceType.Information;
			return true;
		}

		private bool AddDeviceType(InformationInfo DtmInfo, DeviceTypeInfo devInfoTemplate, IDeviceType pDeviceType, Hashtable htDeviceList, string strDirectoryName, string strFilePath)
		{
			bool bRet = false;
			if(pDeviceType != null)
			{
				string strDeviceName = "";
				string strDeviceInformation = "";
				if(this.GenerateDeviceName(pDeviceType,  ref strDeviceName, ref strDeviceInformation))
				{
					// The key uses the name exactly as GenerateDeviceName returned it, before the
					// NameNotSet_ substitution below. Unnamed types of one vendor therefore share
					// a key, and only the first of them is kept.
					string strUID = pDeviceType.VendorName +  "_" + strDeviceName;
					// Check for a valid device name
					// Invalid Device types can be created as soon as the DTM is loaded and
					// are being replaced by the correct device name, pressing the download button
					// uses this for a maybe wrongly created device
					// So we are allowing it, but causing NULL wehen requesting it as invalid
					if(strDeviceName == null || strDeviceName == "the DeviceName")
					{
			
						strDeviceName = "NameNotSet_" + strDirectoryName;
					}
					if(!htDeviceList.Contains(strUID))
					{
						//
						// The cwUID is vendor_devicename, FF doesn't gives us a name, but id and vendor '-' is used for 'no vendor'
						string strVendor = pDeviceType.VendorName;
						// A placeholder vendor is passed on as null, while the hash key above
						// still contains it.
						if (strVendor == "the VendorName")
						{
							strVendor = null;
						}
						DeviceTypeInfo devInfo
							= new DeviceTypeInfo(strDeviceName,
							strVendor,
							pDeviceType.ManufacturerId.ToString(),
							(CLASSIFICATION)pDeviceType.ClassificationId,
							pDeviceType.DeviceTypeId.ToString(),
							pDeviceType.SubDeviceType,
							DTMACCESS.DTMACCESS_ALL,
							devInfoTemplate.Version,
							pDeviceType.CompileDate);
						if (strDeviceInformation != null)
						{
							devInfo.Information = strDeviceInformation;
						}
						// Set your DTM Icon to the FileType-Icon of the DeviceDriver
						// They should all use the same, cause you can (AFAIK) not change that one
						// This icon is shown in the Device-Download dialog.
						string strIconFilePath = Path.Combine(strFilePath.Substring(0, strFilePath.LastIndexOf(".")), "Device.ico");
						if(File.Exists(strIconFilePath))
						{
							devInfo.SetIcon(strIconFilePath);
						}
						string ipath = Path.Combine(strFilePath.Substring(0, strFilePath.LastIndexOf(".")), IDENTDATADAT_FILE);
						if(File.Exists(ipath))
						{
							devInfo.AddGSDFile(ipath);
						}

						// Copy template attributes for this type
						devInfo.CopyDeviceTypeInfo(devInfoTemplate);
						string[] strDeviceInfo = 
							{
								strDeviceName,
								strDirectoryName + DEVICETYPE_FILESUFFIX,
								pDeviceType.ManufacturerId.ToString(),
								pDeviceType.DeviceTypeId.ToString(),
								pDeviceType.DeviceRevisionId.ToString(),
								pDeviceType.DDRevisionId.ToString(),
								pDeviceType.ClassificationId.ToString()
							};		

						// This must stay after the Contains check, because Hashtable.Add throws on
						// a duplicate key.
						htDeviceList.Add(strUID, strDeviceInfo);

						// Add device type
						DtmInfo.AddDeviceType(devInfo);
						bRet = true;
					}
					else
					{
						Events.OnErrorMessage("The device type " + strDeviceName + " was already found in another device type assembly.\nThe device type found in " + strFilePath + " is ignored!");
					}
				}
			}

			return bRet;
		}

		/// <summary>
		/// Looks in GetDFOPath first, then in the current DtmDataPath. The error message names the
		/// last path tried.
		/// </summary>
		private bool LoadDeviceOverDeviceDFO()
		{
			bool bRet = false;

			//...1st, try Program Files path
			bool bDFOFound = false;
			string dfoFile = Path.Combine(GetDFOPath(), DEVICELIST_FILE);
			if (File.Exists(dfoFile))
			{
				bDFOFound = true;
			}
			else
			{
				//...2nd, find it where the DLL is
				dfoFile = Path.Combine(DtmDataPath, DEVICELIST_FILE);
				if(File.Exists(dfoFile))
				{
					bDFOFound = true;
				}
			}

			if(!bDFOFound)
			{
				Events.OnErrorMessage("Severe error: DeviceList not found (" + dfoFile + ")");
			}
			else
			{
				string strDeviceListContents = null;
				try
				{
					StreamReader file = File.OpenText(dfoFile);
					strDeviceListContents = file.ReadToEnd();
					file.Close();
				}
				catch(Exception err)
				{
					Tracer.Exception(TRACE_MODULE.TRACE_COMMON, err);
				}

				XmlSeeker xmlsk = new XmlSeeker(strDeviceListContents);
				// Selects the first Device element whose name attribute equals DtmDeviceName. With
				// no match nothing is loaded and false is returned.
				string uPath = DEVICELIST_ELEMENT_PATH + "[@" + DEVICELIST_ATTRIBUTE_DEVICENAME + "=" + "'" + DtmDeviceName + "'" + "]";
				XmlElement elem = xmlsk.SelectSingleNode(uPath) as XmlElement;
				if(elem != null)
				{
					_strAssemblyName = elem.Attributes[DEVICELIST_ATTRIBUTE_ASSEMBLYNAME].InnerText;
					// Use rev1.2 if available
					if(elem.Attributes.Count > 2) 
					{
						// Only fields still empty or undefined are filled, so values
						// ThisDeviceType already holds take precedence over the list.
						if(ThisDeviceType.ManufacturerId == "")
							ThisDeviceType.SetManufacturerId = elem.Attributes[DEVICELIST_ATTRIBUTE_MANUFACTURERID].InnerText;
						if(ThisDeviceType.DeviceTypeId == "")
							ThisDeviceType.SetDeviceTypeId = elem.Attributes[DEVICELIST_ATTRIBUTE_DEVICETYPEID].InnerText;
						if(ThisDeviceType.DeviceTypeRev == "")
							ThisDeviceType.SetDeviceTypeRev = elem.Attributes[DEVICELIST_ATTRIBUTE_DEVICETYPEREV].InnerText;
						if(ThisDeviceType.DDRev == "")
							ThisDeviceType.SetDDRev = elem.Attributes[DEVICELIST_ATTRIBUTE_DDREV].InnerText;
						// The classification is read back as a 16-bit integer, so the value
						// AddDeviceType writes must be in numeric form.
						if(ThisDeviceType.ClassificationId == CLASSIFICATION.CLASSIFICATION_UNDEFINED)
							ThisDeviceType.SetClassificationId = (CLASSIFICATION)Convert.ToInt16(elem.Attributes[DEVICELIST_ATTRIBUTE_CLASSIFICATIONID].InnerText);
					}
					bRet = LoadDeviceTypeAssembly(_strAssemblyName);
				}
			}

			return bRet;
		}
	}
}
