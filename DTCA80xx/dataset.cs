/*
 * Builds the default offline data set by registering variables, menus, methods and commands
 * through the CDataSetBase helpers. Handle_CreateDefaultOfflineDataSet works in blocks. It
 * registers the constant ranges first, which the tag and bus address variables then name as
 * bounds. Then come tags, URIs and persistent data, the command 0, 6, 7, 20 and 22 definitions
 * with their response code lists, framework variables, and last the download and upload menus.
 * Those two menus are collected through _alUpDownloadMenuTemp, which is non-null only while one
 * menu is being filled and is read by AddUpDown. The indexed command helpers build commands 172
 * and 173 from response code arrays made in the constructor.
 */
using System;
using System.Collections;
using DeviceDriverAccess;
using Types;

namespace DeviceDriver
{
	///<summary>
	///Summary description for CDataSet.
	///</summary>
	public class CDataSet : CDataSetBase
	{
		/// <summary>
		/// Row count of 32, also used as the size argument of the tag string and matched by the
		/// range_uint1_32 bound of the long tag.
		/// </summary>
		internal const int _ciNumLinTabRows = 32;
		internal const int _ciMinNumberOfDevices = 1;
		internal const int _ciMaxNumberOfDevices = 5;
		internal const int _ciBurstDeviceVarsMax = 8;
		internal const int _ciNumBurstMessages = 10;
		internal const int _ciNumDeviceSpecStatus = 17;
		internal const int _ciNumStandardizedStatus = 4;
		internal const int _ciNumberOfCMD9DeviceVars = 8;
		private const int _ciNumVarsPerSlot = 5;
		private const int _ciNumVarsBegin = 1;
		private const int _ciNumVarsEnd = 1;

		/// <summary>
		/// Holds the items of the menu being built. It is set to a new list just before, and to
		/// null just after, each of the download and upload menus, so AddUpDown adds items only
		/// inside those windows.
		/// </summary>
		private ArrayList _alUpDownloadMenuTemp = null;

		/// <summary>
		/// Command numbers used by AddIndexedCmds: 172 for indexed reads and 173 for indexed
		/// writes.
		/// </summary>
		private ushort _cusIdxCmdRead = 172;
		private ushort _cusIdxCmdWrite = 173;

		/// <summary>
		/// Response code descriptors: the number is the code, the action classifies it, and the
		/// text describes it. Codes 2, 3, 4, 8, 32 and 65 each have more than one descriptor with
		/// different wording, and each command picks the one it lists.
		/// </summary>
		internal readonly CResponseCode _crc0Succ = new CResponseCode(0, CResponseCode.enResponseAction.Success, "No command-specific errors");
		private readonly CResponseCode _crc2InvSel = new CResponseCode(2, CResponseCode.enResponseAction.Error, "Wrong index position / Invalid choice in index position");
		private readonly CResponseCode _crc2InvSelAccepted = new CResponseCode(2, CResponseCode.enResponseAction.Success, "No command-specific errors");
		private readonly CResponseCode _crc2InvalidSelection = new CResponseCode(2, CResponseCode.enResponseAction.Error, "Invalid selection");
		private readonly CResponseCode _crc2InvalidPollAddressSelection = new CResponseCode(2, CResponseCode.enResponseAction.Error, "Invalid poll address selection");
		private readonly CResponseCode _crc3TooLarge = new CResponseCode(3, CResponseCode.enResponseAction.Error, "Sent value is higher than allowed maximum.");
		private readonly CResponseCode _crc3PassedParameterTooLarge = new CResponseCode(3, CResponseCode.enResponseAction.Error, "Passed parameter too large");
		private readonly CResponseCode _crc4TooSmall = new CResponseCode(4, CResponseCode.enResponseAction.Error, "Sent value is lower than allowed minimum.");
		private readonly CResponseCode _crc4PassedParameterTooSmall = new CResponseCode(4, CResponseCode.enResponseAction.Error, "Passed parameter too small");
		private readonly CResponseCode _crc5TooFewData = new CResponseCode(5, CResponseCode.enResponseAction.Error, "Too few data bytes received");
		private readonly CResponseCode _crc6DevSpec = new CResponseCode(6, CResponseCode.enResponseAction.Error, "Device-specific command error");
		private readonly CResponseCode _crc7WriteProt = new CResponseCode(7, CResponseCode.enResponseAction.Error, "In write protect mode");
		private readonly CResponseCode _crc8Round = new CResponseCode(8, CResponseCode.enResponseAction.Warning, "Device has rounded the input data. Output data contains the rounded value.");
		private readonly CResponseCode _crc8SetNear = new CResponseCode(8, CResponseCode.enResponseAction.Warning, "Set to nearest possible value");
		private readonly CResponseCode _crc8NetworkIDChangePend = new CResponseCode(8, CResponseCode.enResponseAction.Warning, "Network ID change pending. New network ID will be used next join");
		private readonly CResponseCode _crc8UpdateFailure = new CResponseCode(8, CResponseCode.enResponseAction.Warning, "Update failure");
		private readonly CResponseCode _crc8DeviceFamilyStatusBitNotSet = new CResponseCode(8, CResponseCode.enResponseAction.Warning, "Device family status bit not set.");
		private readonly CResponseCode _crc9InvalidBurstMessage = new CResponseCode(9, CResponseCode.enResponseAction.Error, "Invalid burst message");
		private readonly CResponseCode _crc10InvalidWriteDeviceVariableCode = new CResponseCode(8, CResponseCode.enResponseAction.Error, "Invalid write device variable code.");
		private readonly CResponseCode _crc12InvalidModeSelection = new CResponseCode(12, CResponseCode.enResponseAction.Error, "Invalid mode selection");
		private readonly CResponseCode _crc16AccRestr = new CResponseCode(16, CResponseCode.enResponseAction.Error, "Access restricted");
		private readonly CResponseCode _crc17InvalidDeviceVariableIndex = new CResponseCode(17, CResponseCode.enResponseAction.Error, "Invalid device variable index.");
		private readonly CResponseCode _crc18InvalidUnitsCode = new CResponseCode(18, CResponseCode.enResponseAction.Error, "Invalid unit code");
		private readonly CResponseCode _crc19DeviceVariableIndexNotAllowedForThisCommand = new CResponseCode(19, CResponseCode.enResponseAction.Error, "Device variable index not allowed for this command.");
		private readonly CResponseCode _crc32Busy = new CResponseCode(32, CResponseCode.enResponseAction.Error, "Busy");
		private readonly CResponseCode _crc32DrBusy = new CResponseCode(32, CResponseCode.enResponseAction.Error, "Busy (A DR could not be started)");
		private readonly CResponseCode _crc33DrInit = new CResponseCode(33, CResponseCode.enResponseAction.Error, "DR initiated");
		private readonly CResponseCode _crc34DrRun = new CResponseCode(34, CResponseCode.enResponseAction.Error, "DR running");
		private readonly CResponseCode _crc35DrDead = new CResponseCode(35, CResponseCode.enResponseAction.Error, "DR dead");
		private readonly CResponseCode _crc36DrConflict = new CResponseCode(36, CResponseCode.enResponseAction.Error, "DR conflict");
		private readonly CResponseCode _crc65DrKeyChange = new CResponseCode(65, CResponseCode.enResponseAction.Error, "Key change failed");
		private readonly CResponseCode _crc65InvalNetworkID = new CResponseCode(65, CResponseCode.enResponseAction.Error, "Invalid network ID");

		/// <summary>
		/// Response code lists for the indexed commands, filled in the constructor because C# field
		/// initializers cannot reference the instance descriptors above.
		/// </summary>
		private readonly CResponseCode[] _cCmd172RspCodes = null;
		private readonly CResponseCode[] _cCmd173RspCodes = null;

		public CDataSet()
		{
			// Indexed read: success, invalid index selection, or too few data bytes.
			_cCmd172RspCodes = new CResponseCode[]
			{
				_crc0Succ,
				_crc2InvSel,
				_crc5TooFewData
			};

			// Indexed write adds range errors, write protection, a rounding warning and access
			// restriction to the read codes.
			_cCmd173RspCodes = new CResponseCode[]
			{
				_crc0Succ,
				_crc2InvSel,
				_crc3TooLarge,
				_crc4TooSmall,
				_crc5TooFewData,
				_crc7WriteProt,
				_crc8Round,
				_crc16AccRestr
			};
		}

		/// <summary>
		/// Overrides the base hook that fills the default offline data set; the menus at the end
		/// refer to variables and methods registered earlier in this method.
		/// </summary>
		protected override void Handle_CreateDefaultOfflineDataSet()
		{
			// The two validity objects are created and not kept; only their constructors run here.
			new CAttrVarValidity(true);
			new CAttrVarValidity(false);

			// ranges
			AddVariable(enumTLO.range_uint1_0, new CAttrVarValueUInt1(0));
			// These constant ranges serve as min and max bounds below: 0..32 for the long tag and
			// __DDC__TAG, 0..8 for the short tag, and 0..63 for the bus address.
			AddVariable(enumTLO.range_uint1_8, new CAttrVarValueUInt1(8));
			AddVariable(enumTLO.range_uint1_32, new CAttrVarValueUInt1(_ciNumLinTabRows));
			AddVariable(enumTLO.range_uint1_63, new CAttrVarValueUInt1(63));
			GetAttrVarValue(enumTLO.range_uint1_0).Constant = true;
			GetAttrVarValue(enumTLO.range_uint1_8).Constant = true;
			GetAttrVarValue(enumTLO.range_uint1_32).Constant = true;
			GetAttrVarValue(enumTLO.range_uint1_63).Constant = true;

			// Shared handling objects; every variable that uses READ or READ_WRITE handling
			// receives the same instance.
			CAttrVarHandling readHandling = new CAttrVarHandling(eHandling.READ);
			CAttrVarHandling readWriteHandling = new CAttrVarHandling(eHandling.READ_WRITE);

			// tags and bus address
			CAttrVarValue tagValue = new CAttrVarValueAsciiString("Liquiline CA80xx".Replace(" / ", " "), _ciNumLinTabRows);
			// The short tag starts empty in a packed ASCII value of size 6, bounded by range 0..8.
			CAttrVarValue shortTagValue = new CAttrVarValuePackedAsciiString(string.Empty, 6);

			AddVariable(enumTLO.var_long_tag, readWriteHandling, null, tagValue,
				enumTLO.range_uint1_0, enumTLO.range_uint1_32);
			AddVariable(enumTLO.var_short_tag, readWriteHandling, null, shortTagValue,
				enumTLO.range_uint1_0, enumTLO.range_uint1_8);
			// __DDC__TAG is given the very same tagValue object as var_long_tag, not a second one.
			AddVariable(enumTLO.__DDC__TAG, readWriteHandling, null, tagValue,
				enumTLO.range_uint1_0, enumTLO.range_uint1_32);

			CAttrVarValueUInt1 busAddressValue = new CAttrVarValueUInt1(0);
			AddVariable(enumTLO.__DDC__BUS_ADDRESS, readWriteHandling, busAddressValue,
				enumTLO.range_uint1_0, enumTLO.range_uint1_63);
			// The flag is set through the local busAddressValue reference after AddVariable; the
			// URI and IP values below get it by looking their value up by enum id instead.
			busAddressValue.UnsynchronizedStorages = true;

			AddVariable(enumTLO.__DDC_ADDONS_0___DDC__HOSTLOCALE, readWriteHandling, new CAttrVarValueInt4(1033));

			// The connection menu shows the bus address and the tag.
			AddMenu(enumTLO.__DDC__CONNECTION_MENU, enumTLO.__DDC__BUS_ADDRESS, enumTLO.__DDC__TAG);

			// uris and persistent data
			AddVariable(enumTLO.var_online_gui_uri, new CAttrVarValueAsciiString("", 0));
			GetAttrVarValue(enumTLO.var_online_gui_uri).UnsynchronizedStorages = true;
			AddVariable(enumTLO.var_upload_uri, new CAttrVarValueAsciiString("", 0));
			GetAttrVarValue(enumTLO.var_upload_uri).UnsynchronizedStorages = true;
			AddVariable(enumTLO.var_download_uri, new CAttrVarValueAsciiString("", 0));
			GetAttrVarValue(enumTLO.var_download_uri).UnsynchronizedStorages = true;

			// A persistent data string plus its upload and download methods; these methods become
			// the only items of the download and upload menus at the end.
			AddVariable(enumTLO.var_persistent_data, new CAttrVarValueAsciiString(string.Empty, 0));
			AddMethod(enumTLO.method_persistent_data_upload);
			AddMethod(enumTLO.method_persistent_data_download);

			// The parameter configuration menu is placed under both __DDC__ROOT_MENU and
			// __DDC__OFFLINE_ROOT_MENU.
			AddMenu(enumTLO.menu_param_configuration,
				enumTLO.var_long_tag,
				enumTLO.var_short_tag,
				enumTLO.__DDC__BUS_ADDRESS,
				enumTLO.var_online_gui_uri,
				enumTLO.var_upload_uri,
				enumTLO.var_download_uri);

			AddMenu(enumTLO.__DDC__ROOT_MENU, enumTLO.menu_param_configuration);

			// command 0
			CResponseCode[] cmd0RspCodes = new CResponseCode[] { _crc0Succ };

			// The fixed value 254, marked constant, is the first field in the command 0 response
			// list.
			AddVariable(enumTLO.const_uint1_254, new CAttrVarValueUInt1(254));
			GetAttrVarValue(enumTLO.const_uint1_254).Constant = true;
			AddVariable(enumTLO.var_expanded_device_type, new CAttrVarValueUInt2(0));
			AddVariable(enumTLO.var_minimum_number_of_preambles_requ, new CAttrVarValueUInt1(0));
			AddVariable(enumTLO.var_hart_protocol_major_revision, new CAttrVarValueUInt1(0));
			// Only the device revision, the hardware revision and the configuration change counter
			// get explicit read handling; the other command 0 fields are added without a handling
			// argument.
			AddVariable(enumTLO.var_device_revision_level, readHandling, new CAttrVarValueUInt1(0));
			AddVariable(enumTLO.var_software_revision_level, new CAttrVarValueUInt1(0));
			AddVariable(enumTLO.var_hardware_revision_level_and_physical_signaling_code, readHandling, new CAttrVarValueUInt1(0));
			AddVariable(enumTLO.var_flags, new CAttrVarValueUInt1(0));
			AddVariable(enumTLO.var_device_id, new CAttrVarValueUInt3(0));
			AddVariable(enumTLO.var_minimum_number_of_preambles_resp, new CAttrVarValueUInt1(0));
			AddVariable(enumTLO.var_maximum_number_of_device_variables, new CAttrVarValueUInt1(0));
			AddVariable(enumTLO.var_configuration_change_counter, readHandling, new CAttrVarValueUInt2(0));
			// The counter is also set dynamic, unlike the other command 0 fields.
			GetAttrVarValue(enumTLO.var_configuration_change_counter).SetDynamic();
			AddVariable(enumTLO.var_extended_field_device_status, new CAttrVarValueUInt1(0));
			AddVariable(enumTLO.var_manufacturer_identification_code, new CAttrVarValueUInt2(0));
			AddVariable(enumTLO.var_private_label_distributor, new CAttrVarValueUInt2(0));
			AddVariable(enumTLO.var_device_profile, new CAttrVarValueUInt1(0));

			// The IP address and port are set local and unsynchronized; no command defined here
			// uses them.
			AddVariable(enumTLO.var_ip_address, new CAttrVarValueAsciiString("0.0.0.0", 0));
			GetAttrVarValue(enumTLO.var_ip_address).SetLocal();
			GetAttrVarValue(enumTLO.var_ip_address).UnsynchronizedStorages = true;
			AddVariable(enumTLO.var_ip_port, new CAttrVarValueAsciiString("80", 0));
			GetAttrVarValue(enumTLO.var_ip_port).SetLocal();
			GetAttrVarValue(enumTLO.var_ip_port).UnsynchronizedStorages = true;

			// Command 0 has a null request list and returns the sixteen variables below in this
			// listed order.
			AddCmd(0, null, GetVarArr(
				enumTLO.const_uint1_254,
				enumTLO.var_expanded_device_type,
				enumTLO.var_minimum_number_of_preambles_requ,
				enumTLO.var_hart_protocol_major_revision,
				enumTLO.var_device_revision_level,
				enumTLO.var_software_revision_level,
				enumTLO.var_hardware_revision_level_and_physical_signaling_code,
				enumTLO.var_flags,
				enumTLO.var_device_id,
				enumTLO.var_minimum_number_of_preambles_resp,
				enumTLO.var_maximum_number_of_device_variables,
				enumTLO.var_configuration_change_counter,
				enumTLO.var_extended_field_device_status,
				enumTLO.var_manufacturer_identification_code,
				enumTLO.var_private_label_distributor,
				enumTLO.var_device_profile), cmd0RspCodes);

			// command 6
			CResponseCode[] cmd6RspCodes = new CResponseCode[]
			{
				_crc0Succ,
				_crc2InvalidPollAddressSelection,
				_crc5TooFewData,
				_crc6DevSpec,
				_crc7WriteProt,
				_crc12InvalidModeSelection,
				_crc16AccRestr,
				_crc32DrBusy
			};

			// Loop current mode is an enum value starting at 0, with disabled and enabled items.
			AddVariable(enumTLO.var_loop_current_mode, readWriteHandling, new CAttrVarValueEnum1(0),
				CreateEnumItems(enumTLO.en_loop_current_mode_disabled, enumTLO.en_loop_current_mode_enabled));

			AddCmd(6,
				GetVarArr(enumTLO.__DDC__BUS_ADDRESS, enumTLO.var_loop_current_mode),
				GetVarArr(enumTLO.__DDC__BUS_ADDRESS, enumTLO.var_loop_current_mode),
				cmd6RspCodes);

			// command 7
			CResponseCode[] cmd7RspCodes = new CResponseCode[]
			{
				_crc0Succ,
				_crc16AccRestr
			};

			// Command 7 reads back the same two variables that command 6 writes, with no request
			// data.
			AddCmd(7, null, GetVarArr(enumTLO.__DDC__BUS_ADDRESS, enumTLO.var_loop_current_mode), cmd7RspCodes);

			// command 20
			CResponseCode[] cmd20RspCodes = new CResponseCode[]
			{
				_crc0Succ,
				_crc16AccRestr,
				_crc32DrBusy
			};

			// Commands 20 and 22 read and write var_long_tag. Command 22 echoes the tag in its
			// response and lists the DR codes 32 to 36.
			AddCmd(20, null, GetVarArr(enumTLO.var_long_tag), cmd20RspCodes);

			// command 22
			CResponseCode[] cmd22RspCodes = new CResponseCode[]
			{
				_crc0Succ,
				_crc5TooFewData,
				_crc6DevSpec,
				_crc7WriteProt,
				_crc16AccRestr,
				_crc32DrBusy,
				_crc33DrInit,
				_crc34DrRun,
				_crc35DrDead,
				_crc36DrConflict
			};

			AddCmd(22, GetVarArr(enumTLO.var_long_tag), GetVarArr(enumTLO.var_long_tag), cmd22RspCodes);

			AddMenu(enumTLO.__DDC__OFFLINE_ROOT_MENU, enumTLO.menu_param_configuration);

			// framework variables
			AddVariable(enumTLO.__DDC__FDTUserLevel, readWriteHandling, new CAttrVarValueInt4(0));
			GetAttrVarValue(enumTLO.__DDC__FDTUserLevel).SetTemporary();
			AddVariable(enumTLO.__DDC__DATASETLOCKSTATE, readWriteHandling, new CAttrVarValueInt4(0));
			GetAttrVarValue(enumTLO.__DDC__DATASETLOCKSTATE).SetTemporary();
			AddVariable(enumTLO.__DDC_ADDONS_0___DDC__IDENTCHECKRESULT, readWriteHandling, new CAttrVarValueInt4(0));
			GetAttrVarValue(enumTLO.__DDC_ADDONS_0___DDC__IDENTCHECKRESULT).SetTemporary();
			AddVariable(enumTLO.__DDC_ADDONS_0___DDC__DATASETMODIFIED, readWriteHandling, new CAttrVarValueInt4(0));
			GetAttrVarValue(enumTLO.__DDC_ADDONS_0___DDC__DATASETMODIFIED).SetTemporary();
			AddVariable(enumTLO.__DDC__DYNAMIC_REFRESHTIME, readWriteHandling, new CAttrVarValueInt4(10));
			GetAttrVarValue(enumTLO.__DDC__DYNAMIC_REFRESHTIME).SetLocal();

			// The up/download status enum is built from the items given by the two enum ids and
			// starts at 0.
			AddVariable(enumTLO.var_up_down_load_status, readWriteHandling, new CAttrVarValueEnum1(0),
				CreateEnumItems(enumTLO.en_up_down_load_status_up_load_started, enumTLO.en_up_down_load_status_down_load_failed));
			GetAttrVarValue(enumTLO.var_up_down_load_status).SetTemporary();

			// download menu
			_alUpDownloadMenuTemp = new ArrayList();
			AddUpDownSharedParams();
			AddUpDown(enumTLO.method_persistent_data_download);
			CTLO[] downloadItems = new CTLO[_alUpDownloadMenuTemp.Count];
			_alUpDownloadMenuTemp.CopyTo(downloadItems);
			_alUpDownloadMenuTemp = null;
			AddTlo(new CTLOmenu("__DDC__DOWNLOAD_MENU", new CAttrMenuLabel("__DDC__DOWNLOAD_MENU"), new CAttrMenuItems(downloadItems)));

			// upload menu
			_alUpDownloadMenuTemp = new ArrayList();
			AddUpDownSharedParams();
			AddUpDown(enumTLO.method_persistent_data_upload);
			CTLO[] uploadItems = new CTLO[_alUpDownloadMenuTemp.Count];
			_alUpDownloadMenuTemp.CopyTo(uploadItems);
			_alUpDownloadMenuTemp = null;
			AddTlo(new CTLOmenu("__DDC__UPLOAD_MENU", new CAttrMenuLabel("__DDC__UPLOAD_MENU"), new CAttrMenuItems(uploadItems)));
		}

		/// <summary>
		/// Called before each menu's method is added; its body is empty, so it contributes no
		/// items.
		/// </summary>
		private void AddUpDownSharedParams()
		{
		}

		/// <summary>
		/// Registers indexed commands for one variable under the given index. The read command
		/// (172, variable in the response only) is added when handling is missing, has the Read
		/// bit, or is not constant. The write command (173, variable in request and response) uses
		/// the same test with the Write bit. Example: constant handling with only Read set yields
		/// just command 172; non-constant handling yields both.
		/// </summary>
		private void AddIndexedCmds(ushort index, CTLOvariable var)
		{
			CAttrVarHandling handling = var.GetAttr((short)tAttributeIds.enAttrVarHandling) as CAttrVarHandling;

			if (handling == null || (handling.GetValue() & eHandling.Read) != 0 || !handling.Constant)
			{
				AddCmd(new CCmdIndexed(_cusIdxCmdRead, index, null, new CTLOvariable[] { var }, _cCmd172RspCodes));
			}

			if (handling == null || (handling.GetValue() & eHandling.Write) != 0 || !handling.Constant)
			{
				AddCmd(new CCmdIndexed(_cusIdxCmdWrite, index, new CTLOvariable[] { var }, new CTLOvariable[] { var }, _cCmd173RspCodes));
			}
		}

		/// <summary>
		/// Overload taking an enum id; it does nothing when the id does not resolve to a
		/// CTLOvariable, because the as cast yields null.
		/// </summary>
		private void AddIndexedCmds(ushort index, enumTLO etlo)
		{
			CTLOvariable var = GetTlo(etlo) as CTLOvariable;

			if (var != null)
			{
				AddIndexedCmds(index, var);
			}
		}

		/// <summary>
		/// Attaches cmd to the read list of the value found by etlo and optional element indices;
		/// AddWriteCmd does the same for writes.
		/// </summary>
		private void AddReadCmd(CCmd cmd, enumTLO etlo, params int[] index)
		{
			CAttrVarValue value = GetAttrVarValue(etlo, index);
			value.AddReadCmd(cmd);
		}

		private void AddWriteCmd(CCmd cmd, enumTLO etlo, params int[] index)
		{
			CAttrVarValue value = GetAttrVarValue(etlo, index);
			value.AddWriteCmd(cmd);
		}

		/// <summary>
		/// Adds the TLO found by entlo and indices to the menu being collected; outside a
		/// collection window the field is null and the call is ignored.
		/// </summary>
		private void AddUpDown(enumTLO entlo, params int[] index)
		{
			if (_alUpDownloadMenuTemp != null)
			{
				CTLO tlo = GetTlo(entlo, index);
				_alUpDownloadMenuTemp.Add(tlo);
			}
		}
	}
}
