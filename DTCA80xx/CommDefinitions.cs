/*
 * Declares the enumerations shared across the driver: data types with fixed XML names, value and
 * logic comparison operators, FTP result codes, and the identifiers of known top-level objects.
 * None of the enumerations assign explicit values, so each member's numeric value comes from its
 * position, starting at 0. Adding or reordering members shifts the numbers of all later ones. Some
 * object identifiers also carry a Description holding their dotted path name.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DeviceDriver
{
    #region ENUMERATIONS
    [Serializable()]
    public enum DDType
    {
        /// <summary>
        /// XmlEnum fixes the serialized text, so renaming a member does not change its XML form.
        /// </summary>
        [XmlEnum("INTEGER")]
        INTEGER,
        [XmlEnum("UNSIGNED_INTEGER")]
        UNSIGNED_INTEGER,
        [XmlEnum("FLOAT")]
        FLOAT,
        [XmlEnum("ASCII")]
        ASCII,
    }
    #endregion

    /// <summary>
    /// Enumeration's
    /// </summary>
    #region ENUMERATIONS
    public enum enumValueComparison
    {
        /// <summary>
        /// Less is 0 and IsUnlisted is 11, following declaration order.
        /// </summary>
        enLess,
        enLessOrEqual,
        enEqual,
        enGreaterOrEqual,
        enGreater,
        enUnequal,
        enEqualIgnoreCaseTrim,
        enUnequalIgnoreCaseTrim,
        enAndIsNull,
        enAndIsNotNull,
        enIsListed,
        enIsUnlisted
    }

    public enum enumLogicComparison
    {
        enAnd,
        enNand,
        enOr,
        enNor,
        enXor,
        enNot
    }
    public enum enumFtpResult
    {
        /// <summary>
        /// Zero is success, the default value of this enum.
        /// </summary>
        enFtpOk,
        enFtpServerSocketConnectFailure,
        enFtpServerSocketCloseFailure,
        enFtpServerSocketFailure,
        enFtpDataSocketFailure,
        enFtpServerLoginFailure,
        enFtpResponseParseError,
        enFtpServerFailure, 				// received unknown response code from server 
                                            //  which is not a valid ftp response code
                                            //  but neither an indicator to an error
        enFtpSocketClosed
    }
    #endregion
    
    /// <summary>
    /// TLO's
    /// </summary>
    #region TLO
    enum enumTLO
    {
        /// <summary>
        /// Zero, the default value of an uninitialized enumTLO.
        /// </summary>
        empty,
        /// <summary>
        /// C# identifiers cannot contain dots, so the dotted path is kept in the
        /// DescriptionAttribute and read through reflection; members without one have no dotted
        /// form.
        /// </summary>
        [Description("__DDC_ADDONS.0.__DDC__DATASETMODIFIED")]
        __DDC_ADDONS_0___DDC__DATASETMODIFIED,
        [Description("__DDC_ADDONS.0.__DDC__IDENTCHECKRESULT")]
        __DDC_ADDONS_0___DDC__IDENTCHECKRESULT,
        [Description("__DDC_ADDONS.0.DDC_MENU_TOP")]
        __DDC_ADDONS_0_DDC_MENU_TOP,
        [Description("__DDC_ADDONS.0.__DDC__HOSTLOCALE")]
        __DDC_ADDONS_0___DDC__HOSTLOCALE,
        __DDC__DOWNLOAD_MENU,
        __DDC__CONNECTION_MENU,
        __DDC__ROOT_MENU,
        __DDC__OFFLINE_ROOT_MENU,
        __DDC__FDTUserLevel,
        __DDC__DATASETLOCKSTATE,
        __DDC__BUS_ADDRESS,
        __DDC__TAG,
        __DDC__DYNAMIC_REFRESHTIME,
        var_online_gui_uri,
        var_upload_uri,
        var_download_uri,
        root_menu_offline_parameterization,
        root_menu_online_parameterization,
        range_uint1_0,
        range_uint1_8,
        range_uint1_32,
        range_uint1_63,
        const_uint1_254,
        var_method_value_dummy,
        var_loop_current_mode,
        var_country_code,
        var_si_units_only,
        var_short_tag,
        var_long_tag,
        var_persistent_data,
        method_persistent_data_upload,
        method_persistent_data_download,
        menu_param_configuration,
        var_device_revision_level,
        var_software_revision_level,
        var_hardware_revision_level_and_physical_signaling_code,
        var_hart_protocol_major_revision,
        var_configuration_change_counter,
        var_lock_status,
        var_expanded_device_type,
        var_minimum_number_of_preambles_requ,
        var_flags,
        var_device_id,
        var_minimum_number_of_preambles_resp,
        var_maximum_number_of_device_variables,
        var_extended_field_device_status,
        var_manufacturer_identification_code,
        var_private_label_distributor,
        var_device_profile,
        var_ip_address,
        var_ip_port,
        var_up_down_load_status,
        en_up_down_load_status_up_load_started,
        en_up_down_load_status_up_load_succeeded,
        en_up_down_load_status_up_load_failed,
        en_up_down_load_status_down_load_started,
        en_up_down_load_status_down_load_succeeded,
        en_up_down_load_status_down_load_failed,
        en_loop_current_mode_disabled,
        en_loop_current_mode_enabled,
	    }
    #endregion

    /// <summary>
    /// Declarations
    /// </summary>
    public struct Declarations
	{
		/// <summary>
		/// A const is copied into each assembly that reads it at compile time.
		/// </summary>
		public const string SchemaVersion = "";
	}
}
