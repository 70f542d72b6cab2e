/*
 * Holds HART addressing and connection settings for an outgoing connect. It is built either from a
 * short address alone or from a short address plus the five long-address parts. The constructor
 * chosen fixes whether LongAddress yields a five-byte array and whether long frames are required.
 * Preamble count, primary master and tag keep their initial values (3, true, ""), since neither
 * constructor changes them and no setters exist.
 */
using ZenbeFen.Communication;

namespace ZenbeFen.Communication.Hart
{
    //
    // HART protocol specific information
    //
    public class CWHartCommConnectInfo : BaseCommConnectInfo
    {
	    //
	    // Public properties
	    //
	    public byte			ShortAddress		{ get { return _byShortAddress; } }
	    public byte			ManufacturerId		{ get { return _byManufacturerId; } }
	    public byte			DeviceTypeId		{ get { return _byDeviceTypeId; } }
	    public byte			LongAddress1		{ get { return _byLongAddress1; } }
	    public byte			LongAddress2		{ get { return _byLongAddress2; } }
	    public byte			LongAddress3		{ get { return _byLongAddress3; } }
	    /// <summary>
	    /// Returns null after the short-address constructor.
	    /// CWHartCommXmlConverter.ConvertConnectRequest passes this value on, and a null omits the
	    /// LongAddress element from the request.
	    /// </summary>
	    public byte[] LongAddress
	    {
		    get
		    {
		    byte[]	byLongAddress;
			    byLongAddress				= null;
			    if ( _bLongAddressUsed)
			    {
				    byLongAddress				= new byte[5];
				    byLongAddress[0]			= _byManufacturerId;
				    byLongAddress[1]			= _byDeviceTypeId;
				    byLongAddress[2]			= _byLongAddress1;
				    byLongAddress[3]			= _byLongAddress2;
				    byLongAddress[4]			= _byLongAddress3;
			    }
			    return byLongAddress;
		    }
	    }
	    public byte			PreambleCount		{ get { return _byPreambleCount; } }
	    public bool			PrimaryMaster		{ get { return _bPrimaryMaster; } }
	    public bool			LongFrameRequired	{ get { return _bLongFrameRequired; } }
	    public string		Tag					{ get { return _strTag; } }


        //
	    // Private variables
	    //
	    private byte				    _byShortAddress;
	    private byte				    _byManufacturerId;
	    private byte				    _byDeviceTypeId;
	    private byte				    _byLongAddress1;
	    private byte				    _byLongAddress2;
	    private byte				    _byLongAddress3;


	    //
	    // Private variables with default values
	    //
	    private bool					_bLongAddressUsed	= false;
	    /// <summary>
	    /// No member assigns these three, so every instance reports preamble count 3, primary
	    /// master true and tag "".
	    /// </summary>
	    private byte					_byPreambleCount	= 3;
	    private bool					_bPrimaryMaster		= true;
	    private bool					_bLongFrameRequired = false;
	    private string					_strTag				= "";

	    public CWHartCommConnectInfo(byte shortAddress, string strConnectRequestDoc,string strInvokeId ) : base(strConnectRequestDoc, strInvokeId)
	    {
		    _bLongAddressUsed			= false;
		    _byShortAddress				= shortAddress;
		    _bLongFrameRequired			= false;
	    }
	    public CWHartCommConnectInfo(byte shortAddress,
										byte byManufacturerId,
										byte byDeviceTypeId,
										byte byLongAddress1,
										byte byLongAddress2,
										byte byLongAddress3,
										string strConnectRequestDoc,
										string strInvokeId) : base(strConnectRequestDoc, strInvokeId)
	    {
		    // Long addressing and long frames are switched on together; the short-address
		    // constructor leaves both false.
		    _bLongAddressUsed			= true;
		    _byShortAddress				= shortAddress;
		    _byManufacturerId			= byManufacturerId;
		    _byDeviceTypeId				= byDeviceTypeId;
		    _byLongAddress1				= byLongAddress1;
		    _byLongAddress2				= byLongAddress2;
		    _byLongAddress3				= byLongAddress3;
		    _bLongFrameRequired			= true;
	    }
    }
}
