/*
 * Finds device driver assemblies in the subfolders of the DTM data path whose names start with
 * "DT" and creates each one's DeviceDriver class. It registers every device type those drivers
 * expose into an InformationInfo and writes the registered entries into a Devices.dfo XML list.
 * When a new instance is initialized, or persisted data is loaded, the stored assembly name or
 * that list is used to load the one driver assembly for the chosen device, which then backs the
 * DeviceDriver property. The assembly name is the state shared by discovery, initialization and
 * persistence. It is saved with the project so a reopened project can find its driver again.
 */
using System;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Collections;
using System.Xml;
using ZenbeFen.Tracer;
using ZenbeFen.BaseDefinitions;
using DeviceDriverAccess;
using System.Xml.XPath;

namespace CyleNor
{
	/// <summary>
	/// DDGatewayDTM represents the DTM for any device type of the unmanaged ACCESS world.
	/// </summary>
	public abstract class DDGatewayDTM : CWGatewayDTM
	{
		#region Constants
		/// <summary>
		/// Folders must begin with this prefix, and the driver inside must carry the folder name
		/// plus the suffix, e.g. folder DT0007 holds DT0007\DT0007.dll.
		/// </summary>
		private const string DEVICETYPE_FILEPREFIX			= "DT";
		private const string DEVICETYPE_FILESUFFIX			= ".dll";
		/// <summary>
		/// Full type name handed to Activator.CreateInstance; every driver assembly must expose a
		/// type of exactly this name.
		/// </summary>
		private const string DEVICEDRIVER_CLASSIDENTIFICATION = "DeviceDriver.CDeviceDriver";
		private const string DEVICELIST_FILE				= "Devices.dfo";
		private const string DEVICELIST_ELEMENT_PATH		= "//Device";
		/// <summary>
		/// The reader looks attributes up by these names, so they must match the literal names
		/// written into Devices.dfo by AddDeviceTypeAssemblies.
		/// </summary>
		private const string DEVICELIST_ATTRIBUTE_DEVICENAME = "name";
		private const string DEVICELIST_ATTRIBUTE_ASSEMBLYNAME = "assembly";
		private const string DEVICELIST_ATTRIBUTE_MANUFACTURERID = "manufacturerid";
		private const string DEVICELIST_ATTRIBUTE_DEVICETYPEID = "devicetypeid";
		private const string DEVICELIST_ATTRIBUTE_DEVICETYPEREV = "devicetyperev";
		private const string DEVICELIST_ATTRIBUTE_DDREV		   = "ddrev";
		private const string DEVICELIST_ATTRIBUTE_CLASSIFICATIONID   = "classificationid";

		//Persistent
		private const string PERSISTENT_ASSEMBLYNAME		= "_DTM_AssemblyName";
		/// <summary>
		/// Looked for in the driver's folder and, when present, registered on the device type
		/// through AddGSDFile.
		/// </summary>
		private const string IDENTDATADAT_FILE				= "identdata.dat";
		#endregion

		#region public properties
		/// <summary>
		/// return initialized device driver object.
		/// </summary>
		public IDeviceDriver DeviceDriver { get { return _pDeviceDriver; } }
		#endregion
		
		#region Private variables
		/// <summary>
		/// Set only by LoadDeviceTypeAssembly; once it is non-null, later load attempts are
		/// refused.
		/// </summary>
		private IDeviceDriver _pDeviceDriver				= null;
		/// <summary>
		/// Driver file name such as "DT0007.dll", as stored in Devices.dfo; persisted under
		/// PERSISTENT_ASSEMBLYNAME.
		/// </summary>
		private string _strAssemblyName						= null;		//holds the Name of the loaded device driver assembly
		/// <summary>
		/// Copied from DtmDataPath at construction, so it keeps the root folder even after
		/// LoadDeviceTypeAssembly changes DtmDataPath.
		/// </summary>
		private string _strDeviceTypePath					= null;	//path to the device type assemblies
		#endregion
		
		#region Constructor
		public DDGatewayDTM() : base()
		{
			Configuration.Container = GUI_CONTAINER.WindowsContainer;
			_strDeviceTypePath = DtmDataPath;
		}
		#endregion
		
		#region DeviceType forming functions
		// encapsulates the most part of the general flow for the toplevel devicedriver part of DTM world
		protected void AddDeviceTypeAssemblies(ref InformationInfo	DtmInfo, DeviceTypeInfo devInfoTemplate)
		{	
			// Keyed by vendor name plus "_" plus device name, with a seven-string array as each
			// value; it drops duplicate types across assemblies and is the source for Devices.dfo.
			Hashtable htDeviceList = new Hashtable();
			DirectoryInfo d		= new DirectoryInfo(_strDeviceTypePath);
			DirectoryInfo[] t	= d.GetDirectories();
			
			foreach (DirectoryInfo i in t)
			{
				IDeviceType pDeviceType = null;
				
				//Check Directory naming convention: DTxxxx
				if (i.Name.Length >= DEVICETYPE_FILEPREFIX.Length && i.Name.Substring(0, DEVICETYPE_FILEPREFIX.ToString().Length) == DEVICETYPE_FILEPREFIX)
				{
					// E.g. root\DT0007\DT0007.dll.
					string strFilePath = Path.Combine(_strDeviceTypePath, i.Name, i.Name + DEVICETYPE_FILESUFFIX);
					Tracer.Trace(TRACE_MODULE.UNKNOWN, TRACE_LEVEL.DEBUG, "Checking dll '" + strFilePath + "'");
					if (File.Exists(strFilePath))
					{
						Tracer.Trace(TRACE_MODULE.UNKNOWN, TRACE_LEVEL.DEBUG, "Found '" + strFilePath + "'");

						//Load the assembly
						Assembly ThisAssembly = null;
						try 
						{
							// A load failure is traced, ThisAssembly stays null and the folder is
							// skipped.
							ThisAssembly = Assembly.LoadFrom(strFilePath);
						}
						catch (Exception e) 
						{
							Tracer.Exception(TRACE_MODULE.UNKNOWN, e);
						}

						if (ThisAssembly != null)
						{
							Tracer.Trace(TRACE_MODULE.UNKNOWN, TRACE_LEVEL.DEBUG, strFilePath + " successfully loaded");

							//Get instance of the ClassID "DeviceDriver"
							ObjectHandle oHandle = null;
							try 
							{
								// The result is cast with "as", so an object that is not an
								// IDeviceDriver leaves pDeviceType null and the assembly is
								// skipped.
								oHandle = Activator.CreateInstance( ThisAssembly.FullName, DEVICEDRIVER_CLASSIDENTIFICATION );
								if (oHandle != null)
								{
									Tracer.Trace(TRACE_MODULE.UNKNOWN, TRACE_LEVEL.DEBUG, "Activation successful " + strFilePath);
									pDeviceType = oHandle.Unwrap() as IDeviceDriver;
								}
								else
								{
									Tracer.Trace(TRACE_MODULE.UNKNOWN, TRACE_LEVEL.DEBUG, "Activation failed " + strFilePath);
								}
							}
							catch (Exception e) 
							{
								Tracer.Exception(TRACE_MODULE.UNKNOWN, e);
							}
							if (pDeviceType != null)
							{
								bool bMultiple = false;
								// An enumerable driver is treated as a container of several device
								// types, and each element is registered separately. If none of
								// them registers (empty, elements that are not IDeviceType, or all
								// duplicates), the driver itself is registered as a single type.
								if (pDeviceType is System.Collections.IEnumerable)
								{
									System.Collections.IEnumerable enu = pDeviceType as System.Collections.IEnumerable;
									foreach(object o in enu)
									{
										bMultiple |= AddDeviceType(DtmInfo, devInfoTemplate, o as IDeviceType, htDeviceList, i.Name, strFilePath);
									}
								}
								if (bMultiple == false)
								{
									AddDeviceType(DtmInfo, devInfoTemplate, pDeviceType, htDeviceList, i.Name, strFilePath);
								}
								pDeviceType = null;
							}
							ThisAssembly = null;
							// Only the references are dropped; an assembly loaded with LoadFrom
							// stays loaded in the application domain.
							GC.Collect();
						}
						else
						{
							Tracer.Trace(TRACE_MODULE.UNKNOWN, TRACE_LEVEL.DEBUG, "Load failed: " + strFilePath);
						}
					}
					else
					{
						Tracer.Trace(TRACE_MODULE.UNKNOWN, TRACE_LEVEL.DEBUG, "Not Found '" + strFilePath + "'");
					}

				}
			}

			//create Devices.dfo file in DFOPaths
			#region create Devices.dfo

			try
			{
				// The file is recreated on every run, so it lists exactly the types found now, or
				// holds an empty Devices element when none were found.
				string path = GetDFOPath();
				string DFOFile = Path.Combine(path, DEVICELIST_FILE);
				if(!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				StreamWriter wr = File.CreateText(DFOFile);
				if (wr != null)
				{
					string xmlData = @"<?xml version=""1.0""?>";
					xmlData += @"<Devices version=""1.2"">";
					// Entries come out in Hashtable order, not discovery order; array slots 0 to 6
					// map to name, assembly, manufacturerid, devicetypeid, devicetyperev, ddrev
					// and classificationid.
					foreach (DictionaryEntry d2 in htDeviceList)
					{
						string[] val = (string[])d2.Value;
						xmlData += "<Device name=\"" + val[0] + "\" assembly=\"" + val[1] + "\" manufacturerid=\"" + val[2] 
							+ "\" devicetypeid=\"" + val[3] + "\" devicetyperev=\"" + val[4]  
							+ "\" ddrev=\"" + val[5] + "\" classificationid=\"" + val[6] + "\"/>\n";
					}
					xmlData += "</Devices>";
					wr.Write(xmlData);
					wr.Close();
				}
			}
			catch (Exception e) 
			{
				Tracer.Exception(TRACE_MODULE.UNKNOWN, e);
			}
			#endregion create Devices.dfo
		}
		#endregion DeviceType forming functions
		#region SubFunctions
		/// <summary>
		/// Returns false when neither location holds the list (an error message is raised), when no
		/// Device element matches DtmDeviceName, or when the named assembly fails to load.
		/// </summary>
		private bool LoadDeviceOverDeviceDFO()
		{
			#region functions
			bool bLoaded = false;
			bool bFound	 = false;
			string strFilePath = Path.Combine(GetDFOPath(), DEVICELIST_FILE);
			if( File.Exists(strFilePath) )
				bFound = true;
			else
			{	
				// Falls back to a copy of the list kept in the DTM data path.
				strFilePath = Path.Combine(DtmDataPath, DEVICELIST_FILE);
				if( File.Exists(strFilePath) )
					bFound = true;
			}

			if (!bFound)
			{
				// The path shown is the fallback path, because strFilePath was last set there.
				Events.OnErrorMessage("Severe error: DeviceList not found (" + strFilePath + ")");
			}
			else
			{
				//get DeviceList
				string strData = null;
				try
				{
					StreamReader sr = File.OpenText(strFilePath);
					strData = sr.ReadToEnd();
					sr.Close();
				}
				catch (Exception e) 
				{
					Tracer.Exception(TRACE_MODULE.UNKNOWN, e);
				}
				XmlSeeker xmlSeeker			= new XmlSeeker(strData);
				// Matches the name attribute, which AddDeviceType wrote from the possibly
				// substituted device name.
				string strExpression		= "//Device[@name='" + DtmDeviceName + "']";
				XmlElement xeDevice			= xmlSeeker.SelectSingleNode(strExpression) as XmlElement;
				if (xeDevice != null)
				{
					_strAssemblyName		= xeDevice.Attributes[DEVICELIST_ATTRIBUTE_ASSEMBLYNAME].InnerText;
					// Entries that carry only name and assembly skip this block. Only identity
					// fields that are still empty, or still NonClassified, are filled, so values
					// already set on ThisDeviceType win.
					if (xeDevice.Attributes.Count > 2)
					{
						if (ThisDeviceType.ManufacturerId == "") ThisDeviceType.SetManufacturerId = xeDevice.Attributes[DEVICELIST_ATTRIBUTE_MANUFACTURERID].InnerText;
						if (ThisDeviceType.DeviceTypeId == "")   ThisDeviceType.SetDeviceTypeId   = xeDevice.Attributes[DEVICELIST_ATTRIBUTE_DEVICETYPEID].InnerText;
						if (ThisDeviceType.DeviceTypeRev == "")	 ThisDeviceType.SetDeviceTypeRev  = xeDevice.Attributes[DEVICELIST_ATTRIBUTE_DEVICETYPEREV].InnerText;
						if (ThisDeviceType.DDRev == "")			 ThisDeviceType.SetDDRev		= xeDevice.Attributes[DEVICELIST_ATTRIBUTE_DDREV].InnerText;
						// The classification attribute is parsed as a 16-bit number before the
						// cast to the enum.
						if (ThisDeviceType.ClassificationId == CLASSIFICATION.NonClassified) ThisDeviceType.SetClassificationId = (CLASSIFICATION)Convert.ToInt16(xeDevice.Attributes[DEVICELIST_ATTRIBUTE_CLASSIFICATIONID].InnerText);
					}
					bLoaded					= LoadDeviceTypeAssembly(_strAssemblyName);
				}
			}
			return bLoaded;
			#endregion
		}

		/// <summary>
		/// Maps "X.dll" to root\X\X.dll, e.g. "DT0007.dll" gives root\DT0007\DT0007.dll; the name
		/// must contain a dot for the folder part to be cut.
		/// </summary>
		private bool LoadDeviceTypeAssembly(string strAssemblyName)
		{
			bool bSuccess	   = false;
			string strFileName = strAssemblyName;
			// Only one driver per instance: a second call raises an error message and returns
			// false.
			if (_pDeviceDriver == null)
			{	
				strFileName = Path.Combine(_strDeviceTypePath, strAssemblyName.Substring(0, strAssemblyName.LastIndexOf('.')), strAssemblyName);
				if (File.Exists (strFileName) )
				{
					Assembly ThisAssembly = null;
					try 
					{
						ThisAssembly = Assembly.LoadFrom(strFileName);
					}
					catch (Exception e) 
					{
						Tracer.Exception(TRACE_MODULE.UNKNOWN, e);
					}
					if (ThisAssembly != null)
					{
						Tracer.Trace(TRACE_MODULE.UNKNOWN, TRACE_LEVEL.DEBUG, strFileName + " successfully loaded");
						ObjectHandle oHandle = null;
						try 
						{
							oHandle = Activator.CreateInstance
								( ThisAssembly.FullName, DEVICEDRIVER_CLASSIDENTIFICATION );

							// The direct cast throws on a wrong type; the exception is traced and
							// _pDeviceDriver stays null, giving false.
							_pDeviceDriver = (IDeviceDriver)oHandle.Unwrap();
						}
						catch (Exception e) 
						{
							Tracer.Exception(TRACE_MODULE.UNKNOWN, e);
						}
						if (_pDeviceDriver != null)
						{
							bSuccess = true;
							//save path to dll for later usage
							SetDtmDataPath = strFileName.Substring(0, strFileName.LastIndexOf("."));
						}
					}
				}
				else
				{
					Events.OnErrorMessage("The device type assembly \"" + strFileName + "\" was not found.");
				}
			}
			else
			{
				Events.OnErrorMessage("A device type assembly was already loaded.");
			}
			return bSuccess;
		}
		#endregion SubFunctions
		#region override EAM functions
		protected override bool HandleIDtm_InitNew(string strDeviceType)
		{
			bool bSuccess = false;
			// The driver is resolved only after the base initialization succeeds; otherwise false
			// is returned without touching the list.
			if (base.HandleIDtm_InitNew(strDeviceType)) 
			{
				bSuccess = LoadDeviceOverDeviceDFO();
			}
			return bSuccess;
		}
		#endregion override EAM functions

		#region Persistent Handling
		/// <summary>
		/// Tries the stored assembly name directly first, and the device list only if that fails; a
		/// message box appears only when both fail. An already present driver is kept, and the base
		/// handler runs in every case afterwards.
		/// </summary>
		protected internal override void Handle_LoadPersistentData(Hashtable xmlres)
		{	
			if (xmlres.Contains(PERSISTENT_ASSEMBLYNAME)) 
			{
				_strAssemblyName = (string)xmlres[PERSISTENT_ASSEMBLYNAME];
				//get device driver object from assembly: it is needed because of maybe project structure changes
				if (_pDeviceDriver == null)
				{
					if	(!LoadDeviceTypeAssembly(_strAssemblyName)
						&& !LoadDeviceOverDeviceDFO())
					{
						MessageBox.Show("The device type assembly \"" + _strAssemblyName + "\" was not found.");
					}
				}
			}
			else
			{
				string sMessage = "AssemblyName could not be read from persistent data set";
				Tracer.Error(TRACE_MODULE.UNKNOWN, TRACE_LEVEL.DEBUG, sMessage);
			}
			
			base.Handle_LoadPersistentData(xmlres);
		}

		protected internal override void Handle_SavePersistentData(ResXResourceWriter xmlres)
		{
			// May be null when no driver was ever resolved; the value is written as is.
			xmlres.AddResource(PERSISTENT_ASSEMBLYNAME, _strAssemblyName);
			base.Handle_SavePersistentData (xmlres);
		}
		#endregion Persistent Handling

		#region Miscellaneous
		/// <summary>
		/// If you have to manipulate the DeviceName or TypeInformation then overload this function.
		/// </summary>
		protected virtual bool GenerateDeviceName(IDeviceType pDeviceType, ref string strDeviceName, ref string strDeviceTypeInformation)
		{
			// The default takes both values unchanged from the driver and always accepts the type.
			strDeviceName = pDeviceType.DeviceName;
			strDeviceTypeInformation = pDeviceType.Information;
			return true;
		}
		#endregion Miscellaneous

		/// <summary>
		/// Returns true only when a new type was registered; null input, a false result from
		/// GenerateDeviceName, or an already seen key give false.
		/// </summary>
		private bool AddDeviceType(InformationInfo	 DtmInfo, DeviceTypeInfo devInfoTemplate, IDeviceType pDeviceType, Hashtable htDeviceList, string strDirectoryName, string strFilePath)
		{
			bool bSuccess = false;
			if (pDeviceType != null)
			{	
				#region new DeviceType
				DeviceTypeInfo diType;

				string deviceName = string.Empty;
				string typeInformation = string.Empty;
				if (GenerateDeviceName(pDeviceType, ref deviceName, ref typeInformation))
				{
					// The key is built before the placeholder substitution, so it uses the
					// unchanged name. E.g. vendor "V" and name "Pump" give "V_Pump", while a
					// placeholder name in folder DT0007 is listed as "NameNotSet_DT0007".
					string sDevTypeName = pDeviceType.VendorName + "_" + deviceName;
					if (deviceName == null || deviceName == "the DeviceName")
					{
						deviceName =  "NameNotSet_" + strDirectoryName;
					}
					if (!htDeviceList.Contains(sDevTypeName))	//check if device type was found before
					{
						string vendorName = pDeviceType.VendorName;
						// The placeholder vendor text counts as no vendor.
						if (vendorName == "the VendorName") vendorName = null;
						//create a device type information object
						diType = new DeviceTypeInfo(
							deviceName,
							vendorName, 
							pDeviceType.ManufacturerId.ToString(), 
							//ClassificationId added
							(CLASSIFICATION)pDeviceType.ClassificationId,
							pDeviceType.DeviceTypeId.ToString(),
							pDeviceType.SubDeviceType,
							DTMACCESS.User,
							devInfoTemplate.Version,
							pDeviceType.CompileDate);
						if(typeInformation != null) diType.Information = typeInformation;

						//check for Device Icon for later usage
						string strIconFile = strFilePath.Substring(0, strFilePath.LastIndexOf("."));
						strIconFile = Path.Combine(strIconFile, "Device.ico");
						if (File.Exists(strIconFile))
						{
							diType.SetIcon(strIconFile);
						}

						//check for EDD-File for later usage
						string strEDDFile = strFilePath.Substring(0, strFilePath.LastIndexOf("."));
						strEDDFile = Path.Combine(strEDDFile, IDENTDATADAT_FILE);
						if (File.Exists(strEDDFile))
						{
							diType.AddGSDFile(strEDDFile);
						}

						diType.CopyDeviceTypeInfo(devInfoTemplate);
						//all informations to write them into Devices.dfo file: if switching between
						//	different project has caches and the device will not be loaded over the assembly
						//	then load assembly over this file!
						string[] sArray = new string[7];
						sArray[0]		= deviceName;
						// Stores the folder name plus ".dll", which LoadDeviceTypeAssembly maps
						// back to the same folder.
						sArray[1]		= strDirectoryName + DEVICETYPE_FILESUFFIX;
						sArray[2]		= pDeviceType.ManufacturerId.ToString();
						sArray[3]		= pDeviceType.DeviceTypeId.ToString();
						// The device revision is written to the devicetyperev attribute and read
						// back into DeviceTypeRev.
						sArray[4]		= pDeviceType.DeviceRevisionId.ToString();
						sArray[5]		= pDeviceType.DDRevisionId.ToString();
						//ClassificationId added
						sArray[6]		= pDeviceType.ClassificationId.ToString();
						htDeviceList.Add(sDevTypeName, sArray);
						DtmInfo.AddDeviceType(diType);
						bSuccess = true;
					}
					else	//device type was already found: create a Info-Message
					{
						// The first assembly in directory enumeration order keeps the type, and
						// later ones only raise this message.
						Events.OnErrorMessage
							(
							"The device type " + deviceName + " was already found in another device type assembly." 
							+ "\nThe device type found in " + strFilePath + " is ignored!"
							);
					}
				}
				#endregion new DeviceType
			}
			return bSuccess;
		}
	}
}
