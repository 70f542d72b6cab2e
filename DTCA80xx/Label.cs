/*
 * Maps enumTLO keys to a display label, an optional help text and an optional integer value, and
 * holds the fixed message texts the driver shows for upload, download and communication results.
 * The CLabel constructor fills a private Hashtable through three Add overloads, each wrapping the
 * key and its texts in a CLabelItem. The internal Get methods then look a key up and read one
 * property of that item. Since the private Add overloads are called only from the constructor, the
 * table does not change after construction. Keys that were never added return a marker string or
 * Int32.MinValue instead of throwing.
 */
using System;
using System.Collections;

namespace DeviceDriver
{
    /// <summary>
    /// Holds the message constants and the keyed label table; an instance answers label, help and
    /// value lookups for enumTLO keys.
    /// </summary>
    public class CLabel
    {
        public const string _cstrProgressUpload="Upload";
        public const string _cstrProgressDownload="Download";
        /// <summary>
        /// Composite format string whose placeholders are filled in order with the command,
        /// response code, device status, request data, reply data and description. A second text
        /// follows after the "|de|" marker, and both texts use the same six placeholders.
        /// </summary>
        public const string _cstrCommunicationFailMessage="Command({0}) failed. Response Code {1}, Device Status {2}, Request Data({3}), Reply Data({4}). Description({5}).|de|Kommando({0}) meldet Antwortkode {1},Gerätestatus {2}. Gesendete Daten({3}), Empfangene Daten({4}). Beschreibung({5}):";
        public const string _DeviceIsLocked="Device is locked. Method execution not possible at the moment.";
        public const string _UploadFailedWith="Upload failed. Error:";
        public const string _DownloadFailedWith="Download failed. Error:";
        /// <summary>
        /// Holds two texts joined by "|de|"; nothing in this file splits them, so a caller that
        /// shows the raw constant shows both.
        /// </summary>
        public const string _NotSupportedByFirmware="This functionality is not supported by the firmware version of the device.|de|Diese Funktionalität wird von der Firmware-Version des Geräts nicht unterstützt.";
        public const string _UploadErrorLengthTooShort="Get number of bytes failed.";
        public const string _DownloadWarning="After download of the parameters the device will restart. Continue?|de|Nach dem Herunterladen der Parameter wird das Gerät einen Neustart durchführen. Fortführen?";
        public const string _UploadPreparationProgress = "Upload preparation";
        /// <summary>
        /// Preparation timeout and busy texts ask the user to retry, while the disconnect text asks
        /// them to reconnect first.
        /// </summary>
        public const string _UploadFailedPreparationTimeout = "Preparation timed out. Please try again later.";
        public const string _DeviceIsBusyMessage = "Device is busy. Please try again later.";
        public const string _UploadPreparationFailed = "Upload preparation failed. Please try again later.";
        public const string _DeviceDisconnectMessage = "Connection to device lost. Please reconnect to device and try again.";
        public const string _DeviceTestsDownload = "Device tests download";
        public const string _DownloadDataRejectedByDevice = "Data rejected by device. Please verify download and device match.";
        public const string _DeviceRebootsOnDownload = "Download successful. Device performs a restart and will be offline for about 3 minutes. Please reconnect later.";

        /// <summary>
        /// These texts end with a colon or are short fragments, so a parameter name, response code
        /// or detail is appended after them when a message is built.
        /// </summary>
        public const string _cstrDownloadFailRange = "Download not started because of an out of bounds value in parameter:";
        public const string _cstrAddCommError = "communication error";
        public const string _cstrAddCommErrorResponseCode = "command replied with response code:";
        public const string _cstrSetBurst109Failed = "Enable Burst:";
        public const string _cstrSetEvent118Failed = "Enable Event:";
        /// <summary>
        /// Text used when enabling burst fails with the response code 9 named in the constant.
        /// </summary>
        public const string _cstrBurstEnableFailedRc9 = "Either the Adapter isn't joined to a network or the Burst period is too short!";

        /// <summary>
        /// Texts for command response codes, grouped by the number in each name. Several constants
        /// share a number (8 has ten entries), so the number alone does not pick one text; the
        /// command decides which applies.
        /// </summary>
        internal const string _csrc0Succ = "No command-specific errors";
        internal const string _csrc2InvSel = "Wrong index position / Invalid choice in index position";
        internal const string _csrc2InvalidSelection = "Invalid selection";
        internal const string _csrc2InvalidPollAddressSelection = "Invalid poll address selection";
        internal const string _csrc3TooLarge = "Sent value is higher than allowed maximum.";
        internal const string _csrc3PassedParameterTooLarge = "Passed parameter too large";
        internal const string _csrc4TooSmall = "Sent value is lower than allowed minimum.";
        internal const string _csrc4PassedParameterTooSmall = "Passed parameter too small";
        internal const string _csrc5TooFewData = "Too few data bytes received";
        internal const string _csrc6DevSpec = "Device-specific command error";
        internal const string _csrc7WriteProt = "In write protect mode";
        internal const string _csrc8Round = "Device has rounded the input data. Output data contains the rounded value.";
        internal const string _csrc8SetNear = "Set to nearest possible value";
        internal const string _csrc8NetworkIDChangePend = "Network ID change pending. New network ID will be used next join";
        internal const string _csrc8UpdateFailure = "Update failure";
        internal const string _csrc8DeviceFamilyStatusBitNotSet = "Device family status bit not set.";
        internal const string _csrc8NearestPossibleValue = "Set to nearest possible value (upper or lower range pushed)";
        internal const string _csrc8UpdateInProgress = "Update In Progress";
        internal const string _csrc8UpdateTimesAdjusted = "Update Times Adjusted";
        internal const string _csrc8UpdatePeriodAdjusted = "Update Period or De-bounce Interval Adjusted";
        internal const string _csrc8BurstConditionConflict = "Burst condition conflict";
        internal const string _csrc8UpdatePeriodIncreased = "Update period increased";
        internal const string _csrc8SegmentLengthChanged = "Segment length changed";
        internal const string _csrc9Insufficientbandwidth = "Insufficient bandwidth";
        internal const string _csrc9NoSubDeviceFound = "No sub-device found";
        internal const string _csrc9LowerRangeValueTooHigh = "Lower range value too high";
        internal const string _csrc9InvalidBurstMessage = "Invalid burst message";
        internal const string _csrc9ConfigurationChangeCounterMismatch = "Configuration change counter mismatch";
        internal const string _csrc9IncorrectLoopCurrentMode = "Incorrect loop current mode or value";
        internal const string _csrc9PortNotFound = "Port not found";
        internal const string _csrc9PortNotOpen = "Port not open";
        internal const string _csrc10LowerRangeValueTooLow = "Lower range value too low";
        internal const string _csrc10InvalidWriteDeviceVariableCode = "Invalid write device variable code.";
        internal const string _csrc10PortInUse = "Port in use.";
        internal const string _csrc11MaximumPortsInUse = "Maximum ports in use.";
        internal const string _csrc11UpperRangeValueTooHigh = "Upper range value too high";
        internal const string _csrc11LoopCurrentNotActive = "Loop current not active (Device in multidrop mode)";
        internal const string _csrc11InvalidDeviceVariableCode = "Invalid device variable code";
        internal const string _csrc11InvalidDeviceVariableClassification = "Invalid device variable classification";
        internal const string _csrc12UpperRangeValueTooLow = "Upper range value too low";
        internal const string _csrc12InvalidModeSelection = "Invalid mode selection";
        internal const string _csrc12InvalidUnitsCode = "Invalid unit code";
        internal const string _csrc12SegementLengthTooSmall = "Segment length too short";
        internal const string _csrc13InvalidBurstTriggerModeSelectionCode = "Invalid burst trigger mode selection code";
        internal const string _csrc13UpperandLowerRangeValuesOutOfLimits = "Upper and lower range values out of limit";
        internal const string _csrc14SpanTooSmall = "Span too mmall (Device accuracy may be impaired)";
        internal const string _csrc14DynVarReturned = "Dynamic variables returned for device variables";
        internal const string _csrc14UpdateRateuncertain = "Update rate uncertain - only allowed when not connected to the network";
        internal const string _csrc16AccRestr = "Access restricted";
        internal const string _csrc17InvalidDeviceVariableIndex = "Invalid device variable index.";
        internal const string _csrc18InvalidUnitsCode = "Invalid unit code";
        internal const string _csrc19DeviceVariableIndexNotAllowedForThisCommand = "Device variable index not allowed for this command.";
        internal const string _csrc21InvalidIOcardnumber = "Invalid I/O card number";
        internal const string _csrc22InvalidChannelnumber = "Invalid channel number";
        internal const string _csrc29InvalidSpan = "Invalid span";
        internal const string _csrc30CommandResponseTruncated = "Command response truncated";
        internal const string _csrc32Busy = "Busy";
        internal const string _csrc32DrBusy = "Busy (A DR could not be started)";
        internal const string _csrc33DrInit = "DR initiated";
        internal const string _csrc34DrRun = "DR running";
        internal const string _csrc35DrDead = "DR dead";
        internal const string _csrc36DrConflict = "DR conflict";
        internal const string _csrc65DrKeyChange = "Key change failed";
        internal const string _csrc65InvalNetworkID = "Invalid network ID";

        /// <summary>
        /// Keyed by enumTLO with CLabelItem values; filled once in the constructor and only read
        /// afterwards.
        /// </summary>
        Hashtable _hLabels = null;

        internal CLabel()
        {
            // Entries must be added after the table exists, because every Add overload writes
            // straight into _hLabels.
            _hLabels = new Hashtable();

            // __DDC__TAG and var_short_tag carry the same label and help text but are separate
            // keys, so each must be added on its own.
            Add(enumTLO.__DDC__TAG, "Device Tag", "Device Tag help");
            Add(enumTLO.__DDC__BUS_ADDRESS, "Polling Address", "Polling Address help");

            // Menu and method entries use the two-argument Add, so their help text is empty.
            Add(enumTLO.root_menu_offline_parameterization, "Offline parameterization");
            Add(enumTLO.root_menu_online_parameterization, "Online parameterization");


            Add(enumTLO.var_long_tag, "Long Tag", "Device Long Tag help");
            Add(enumTLO.var_short_tag, "Device Tag", "Device Tag help");
            Add(enumTLO.var_online_gui_uri, "Online GUI URI", "Enter here the URI which shows the root menu of the device gui. This URI will show if you open the menu Browser.");
            Add(enumTLO.var_upload_uri, "Upload URI", "Http GET is called to this URI to load all persistent storage from the device during an upload. ");
            Add(enumTLO.var_download_uri, "Download URI", "Http POST is called to this URI to load store persistent storage into the device during a download. ");
            Add(enumTLO.var_country_code, "Country Code", "Country Code help");
            Add(enumTLO.var_si_units_only, "SI Units Only", "SI Units Only help");
            
            Add(enumTLO.menu_param_configuration, "Configuration");

            Add(enumTLO.method_persistent_data_upload, "dummy method upload label");
            Add(enumTLO.method_persistent_data_download, "dummy method download label");

            Add(enumTLO.var_lock_status, "Lock Status", "Lock Status help");
            Add(enumTLO.var_device_revision_level, "Device Revision", "Device Revision help");
            Add(enumTLO.var_software_revision_level, "Software  Revision", "Software  Revision help");
            Add(enumTLO.var_hardware_revision_level_and_physical_signaling_code, "Hardware Revision", "Hardware Revision help");
            Add(enumTLO.var_hart_protocol_major_revision, "Universal Command Revision", "Universal Command Revision help");




            // Entries added with a number get an empty help text from the CLabelItem field
            // initializer, since that constructor does not set it.
            Add(enumTLO.en_loop_current_mode_disabled, @"Disabled", 0);
            Add(enumTLO.en_loop_current_mode_enabled, @"Enabled", 1);



            // Status values run from 0 to 5 in the listed order, three for upload and then three
            // for download; GetValue returns these numbers.
            Add(enumTLO.en_up_down_load_status_up_load_started, "Upload started", 0);
            Add(enumTLO.en_up_down_load_status_up_load_succeeded, "Upload succeeded", 1);
            Add(enumTLO.en_up_down_load_status_up_load_failed, "Upload failed", 2);
            Add(enumTLO.en_up_down_load_status_down_load_started, "Download started", 3);
            Add(enumTLO.en_up_down_load_status_down_load_succeeded, "Download succeeded", 4);
            Add(enumTLO.en_up_down_load_status_down_load_failed, "Download failed", 5);
            

        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException on a key already present, so adding the same
        /// enumTLO twice makes the constructor fail.
        /// </summary>
        void Add(enumTLO etlo, string slabel, string shelp)
        {
            _hLabels.Add(etlo, new CLabelItem(etlo, slabel, shelp));
        }
        /// <summary>
        /// Stores string.Empty as the help text so that GetHelpLabel returns an empty string rather
        /// than the missing-key marker.
        /// </summary>
        void Add(enumTLO etlo, string slabel)
        {
            _hLabels.Add(etlo, new CLabelItem(etlo, slabel, string.Empty));
        }
        /// <summary>
        /// The item's help text stays at its initializer value string.Empty.
        /// </summary>
        void Add(enumTLO etlo, string slabel, int iEnumValue)
        {
            _hLabels.Add(etlo, new CLabelItem(etlo, slabel, iEnumValue));
        }

        /// <summary>
        /// Looks the key up and returns the item's Label. The "as" cast cannot yield null here,
        /// because every value stored by Add is a CLabelItem.
        /// </summary>
        internal string GetLabel(enumTLO tlo)
        {
            string sret = "";
            if (_hLabels.ContainsKey(tlo))
            {
                CLabelItem oLI = _hLabels[tlo] as CLabelItem;
                sret = oLI.Label;
            }
            else
            {
                // A missing key returns its enum name wrapped in hashes, so a key named X returns
                // "#X#". An unlabelled key therefore shows up visibly in the interface instead of
                // throwing.
                sret = "#" + ((enumTLO)tlo).ToString() + "#";
            }
            return sret;
        }
        /// <summary>
        /// Same lookup as GetLabel but returns Help. Entries added without help return an empty
        /// string, while unknown keys return the "#name#" marker, so the two cases can be told
        /// apart.
        /// </summary>
        internal string GetHelpLabel(enumTLO tlo)
        {
            string sret = "";
            if (_hLabels.ContainsKey(tlo))
            {
                CLabelItem oLI = _hLabels[tlo] as CLabelItem;
                sret = oLI.Help;
            }
            else
            {
                sret = "#" + ((enumTLO)tlo).ToString() + "#";
            }
            return sret;
        }
        /// <summary>
        /// Returns the number stored by the integer Add overload. Entries added with label or help
        /// only have Value 0, so 0 comes back both for the Disabled loop-current entry and for such
        /// entries.
        /// </summary>
        internal int GetValue(enumTLO tlo)
        {
            int iret = 0;
            if (_hLabels.ContainsKey(tlo))
            {
                CLabelItem oLI = _hLabels[tlo] as CLabelItem;
                iret = oLI.Value;
            }
            else
            {
                // Int32.MinValue marks an unknown key, since it cannot be confused with the 0 to 5
                // values stored in this table.
                iret = Int32.MinValue;
            }
            return iret;
        }
    }


    /// <summary>
    /// Read-only record of one table entry; its fields are set only by its constructors.
    /// </summary>
    class CLabelItem
    {
        enumTLO _eTlo;
        string _sLabel = string.Empty;
        string _sHelp = string.Empty;
        /// <summary>
        /// Defaults matter because each constructor sets only some fields: the text constructor
        /// leaves _iValue at 0, and the value constructor leaves _sHelp at string.Empty.
        /// </summary>
        int _iValue = 0;

        internal CLabelItem(enumTLO etlo, string slabel, string shelp)
        {
            _eTlo = etlo;
            _sLabel = slabel;
            _sHelp = shelp;
        }
        /// <summary>
        /// Used for enumeration entries: label plus numeric value, with no help text.
        /// </summary>
        internal CLabelItem(enumTLO etlo, string slabel, int iEnumValue)
        {
            _eTlo = etlo;
            _sLabel = slabel;
            _iValue = iEnumValue;
        }


        /// <summary>
        /// Returns the key the item was created with, the same one it is stored under in _hLabels.
        /// </summary>
        internal enumTLO TLO
        {
            get { return _eTlo; }
        }
        internal string Label
        {
            get { return _sLabel; }
        }
        internal string Help
        {
            get
            {
                return _sHelp;
            }
        }
        internal int Value
        {
            get
            {
                return _iValue;
            }
        }
    }
}
