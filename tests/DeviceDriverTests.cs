/*
 * Tests the device driver at two levels. Value tests build a bare CDataBase with default data sets
 * and feed values through Set, which reads the validation flag from the setter's callback, and
 * AssertRoundTrip, which checks byte encoding. Driver tests use RunningDriver, which initializes
 * CDeviceDriver against SdkManagerDouble and can report it ONLINE. Values are set through
 * ValueMenuItemSetValue and read back offline through TriggerObserve. Up/download tests point the
 * URI variables at a local DeviceWebServer first. A hanging upload marks the driver Stuck, so
 * Dispose skips Disconnect.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DeviceDriver;
using SDKTYPELIBLib;
using Stubs;
using Types;
using Xunit;

namespace DDFDTFrameWork.Tests
{
	/// <summary>
	/// The device driver DTCA80xx: HART value types, the DD data set saved with the DTM, reading and writing
	/// device variables and up/download, driven through CDeviceDriver as the SDK manager does.
	/// </summary>
	public class DeviceDriverTests
	{
		// ---- HART value types on the offline data set (range checks need the data base) ----------------

		[Fact]
		public void IntegersAreBigEndianAndKeptInRange()
		{
			CDataBase db = OfflineDataSet();
			CAttrVarValue busAddress = Offline(db, "__DDC__BUS_ADDRESS");		// UInt1, range 0..63
			// 63 is the top of the range and is accepted; 64 is rejected, and the stored bytes
			// still hold 63.
			Assert.True(Set(busAddress, (byte)63));
			Assert.False(Set(busAddress, (byte)64));
			Assert.Equal(new byte[] { 63 }, busAddress.GetValueBytes());
			// A string is rejected for this UInt2 variable even though it reads as a number.
			Assert.False(Set(Offline(db, "var_configuration_change_counter"), "1"));

			AssertRoundTrip(Offline(db, "var_configuration_change_counter"), 0x12, 0x34);	// UInt2
			// Bytes 0x12, 0x34 read back as 0x1234, so the first byte is the most significant.
			Assert.Equal(0x1234, ((IAttrValueUnsignedInteger2)Offline(db, "var_configuration_change_counter")).GetValue());
			AssertRoundTrip(Offline(db, "var_device_id"), 0x12, 0x34, 0x56);		// UInt3
			Assert.Equal(0x123456u, ((IAttrValueUnsignedInteger3)Offline(db, "var_device_id")).GetValue());
			CAttrVarValue locale = Offline(db, "__DDC_ADDONS.0.__DDC__HOSTLOCALE");	// Int4
			Assert.True(Set(locale, -2));
			// As Int4, -2 is stored as four big-endian two's complement bytes.
			Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }, locale.GetValueBytes());
		}

		[Fact]
		public void Real4IsIeeeBigEndian()
		{
			CAttrVarValue real = Alone(new CAttrVarValueReal4(0f));
			Assert.True(Set(real, 1.5f));
			Assert.Equal(new byte[] { 0x3F, 0xC0, 0, 0 }, real.GetValueBytes());
			AssertRoundTrip(real, 0x40, 0x49, 0x0F, 0xDB);
			Assert.Equal(3.1415927f, ((IAttrValueReal4)real).GetValue());
			// 1e39 is beyond the largest float, so it fails validation instead of becoming
			// infinity.
			Assert.False(Set(real, 1e39));
		}

		[Fact]
		public void AsciiAndPackedAsciiStringsKeepToTheirLength()
		{
			CDataBase db = OfflineDataSet();
			CAttrVarValue longTag = Offline(db, "var_long_tag");				// 32 bytes windows-1252
			Assert.True(Set(longTag, "Tank \u00e4"));
			// Windows-1252 stores ä as the single byte 0xE4, and no padding is added to the 6
			// characters.
			Assert.Equal(new byte[] { 0x54, 0x61, 0x6E, 0x6B, 0x20, 0xE4 }, longTag.GetValueBytes());
			// 33 characters exceed the 32-byte length.
			Assert.False(Set(longTag, new string('x', 33)));
			byte[] padded = new byte[32];
			Encoding.ASCII.GetBytes("TANK 7").CopyTo(padded, 0);
			int i = 0;
			longTag.SetValueBytes(padded, ref i);
			// The 32-byte value padded with zeros reads back without its trailing NULs.
			Assert.Equal("TANK 7", longTag.GetValueString());

			CAttrVarValue shortTag = Offline(db, "var_short_tag");			// packed ASCII, 6 bytes = 8 characters
			Assert.True(Set(shortTag, "abcdefgh"));
			Assert.Equal(new byte[] { 0x04, 0x20, 0xC4, 0x14, 0x61, 0xC8 }, shortTag.GetValueBytes());
			// Lower-case input is stored upper case, so it reads back as ABCDEFGH.
			Assert.Equal("ABCDEFGH", shortTag.GetValueString());
			// A ninth character does not fit into 6 packed bytes and is rejected.
			Assert.False(Set(shortTag, "ABCDEFGHI"));
			AssertRoundTrip(shortTag, 0x40, 0x88, 0x37, 0xBB, 0x08, 0x20);
			Assert.Equal("PH 7.0", shortTag.GetValueString());
			// The packed tag is also exposed through the string value interface.
			Assert.IsAssignableFrom<IParamValueString>(shortTag);
		}

		[Fact]
		public void DateIsDayMonthYearSince1900AndMustBeACalendarDay()
		{
			CAttrVarValue date = Alone(new CAttrVarValueDate(1, 1, 1900));
			// The value packs day << 16 | month << 8 | year - 1900, here 24, 12, 125, i.e. 24
			// December 2025, and is stored as the three bytes in that order.
			Assert.True(Set(date, 24 << 16 | 12 << 8 | 125));
			Assert.Equal(new byte[] { 24, 12, 125 }, date.GetValueBytes());
			// 29, 2, 124 decode to 29 February 2024, a leap day, so the round trip succeeds.
			AssertRoundTrip(date, 29, 2, 124);
			Assert.Equal(new DateTime(2024, 2, 29), ((IParamValueDate)date).GetDateValue());
			// 30 February and month 13 are both rejected, so day and month are checked against the
			// calendar, not just against a byte range.
			Assert.False(Set(date, 30 << 16 | 2 << 8 | 125));
			Assert.False(Set(date, 1 << 16 | 13 << 8 | 125));
		}

		[Fact]
		public void EnumsTakeOnlyTheirItemsAndBitEnumsAByte()
		{
			CDataBase db = OfflineDataSet();
			CAttrVarValue mode = Offline(db, "var_loop_current_mode");			// Enum1, items 0 and 1
			Assert.True(Set(mode, (byte)1));
			// 2 is not one of this enum's items and is rejected.
			Assert.False(Set(mode, (byte)2));
			Assert.Equal(new byte[] { 1 }, mode.GetValueBytes());
			// An Enum1 value can also be read through the unsigned byte interface.
			Assert.Equal(1, ((IAttrValueUnsignedInteger1)mode).GetValue());

			CAttrVarValue bits = Alone(new CAttrVarValueBitEnum1(0));
			Assert.True(Set(bits, 0x81));
			// Any byte pattern such as 0x81 is accepted, but 0x100 does not fit in one byte.
			Assert.False(Set(bits, 0x100));
			AssertRoundTrip(bits, 0x81);
			Assert.Equal(0x81, ((IAttrValueUnsignedInteger1)bits).GetValue());
		}

		// ---- through CDeviceDriver --------------------------------------------------------------------

		[Fact]
		public void DataSetSurvivesSaveAndLoadAsWindows1252Xml()
		{
			const string Uri = "http://127.0.0.1/\u00e4/";
			byte[] data;
			using (var a = new RunningDriver(false))
			{
				a.SetValue("var_upload_uri", eOnOfflineIdx.eOffline, Uri);
				a.SetValue("var_loop_current_mode", eOnOfflineIdx.eOffline, (byte)0);
				// GetPersistentData returns the saved data set as a byte array.
				data = (byte[])a.Dd.GetPersistentData();
			}
			string xml = Encoding.GetEncoding(1252).GetString(data);
			Assert.Contains("Version=\"1\"", xml);
			Assert.DoesNotContain("DATASETMODIFIED", xml);		// temporaries are not saved
			// The expected text is the lower-case hex of the URI's windows-1252 bytes, in quotes,
			// with ä as e4.
			Assert.Contains("\"" + BitConverter.ToString(Encoding.GetEncoding(1252).GetBytes(Uri)).Replace("-", "").ToLower() + "\"", xml);	// values as hex of their HART bytes

			using (var b = new RunningDriver(false))
			{
				b.Dd.SetPersistentData(data);
				tParamFlags flags;
				// A second driver loads the bytes and must return the same URI and loop current
				// mode.
				Assert.Equal(Uri, b.Value("var_upload_uri", out flags).GetValueString());
				Assert.Equal(0, ((IAttrValueEnum1)b.Value("var_loop_current_mode", out flags)).GetValue());
				// Values restored from persistent data are flagged to be written.
				Assert.NotEqual((tParamFlags)0, flags & tParamFlags.eParamFlagToBeWritten);
			}
		}

		[Fact]
		public void ReadsTheLongTagFromTheDevice()
		{
			using (var dd = new RunningDriver(true))
			{
				dd.Sdk.Device.LongTag = "TANK 7";
				var read = new BlockingCollection<string>();
				tAttributeFlags af;
				tParamFlags pf;
				// Observes the online value and keeps only notifications with the read-done flag,
				// so earlier ones without a device value are ignored.
				dd.Dd.StartObserve(dd.ValueAttr("var_long_tag"), eOnOfflineIdx.eOnline, (v, a, p, id, idx) =>
				{
					if ((p & tParamFlags.PARAM_FLAG_VAR_READ_DONE) != 0)
						read.Add(((IAttrValueSingleValueBase)v).GetValueString());
				}, out af, out pf);
				string tag;
				// Waits up to 10 s for the device read.
				Assert.True(read.TryTake(out tag, 10000));
				Assert.Equal("TANK 7", tag);
			}
		}

		[Fact]
		public void WritesLoopCurrentModeWithThePollingAddressReadBefore()
		{
			using (var dd = new RunningDriver(true))
			{
				dd.Sdk.Device.PollingAddress = 5;
				tParamFlags flags = dd.SetValue("var_loop_current_mode", eOnOfflineIdx.eOnline, (byte)0);
				// A cleared validation flag means the online write was accepted.
				Assert.Equal((tParamFlags)0, flags & tParamFlags.PARAM_FLAG_VALIDATION);
				Assert.Equal(0, dd.Sdk.Device.LoopCurrentMode);
				// The device keeps polling address 5 after the write, so the write used the
				// address read from the device and left it unchanged.
				Assert.Equal(5, dd.Sdk.Device.PollingAddress);
			}
		}

		[Fact]
		public void UploadStoresTheWholeDataSetOfTheDeviceWebServer()
		{
			using (var web = new DeviceWebServer(data: new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0xFF, 0x01 }))
			using (var dd = new RunningDriver(true))
			{
				web.Start();
				dd.SetValue("var_upload_uri", eOnOfflineIdx.eOffline, web.UrlBase + DeviceWebServer.UploadUri);
				// Runs the upload on a task, so a hang fails the test after 10 s instead of
				// blocking it.
				var upload = Task.Run(() => ((DeviceDriverAccess.IDriverManagement)dd.Dd).PerformUploadFromDevice());
				dd.Stuck = !upload.Wait(10000);
				Assert.False(dd.Stuck, "upload hangs");
				Assert.True(upload.Result);
				tParamFlags flags;
				// The 17 downloaded bytes end up as one lower-case hex string in
				// var_persistent_data.
				Assert.Equal("00112233445566778899aabbccddeeff01", dd.Value("var_persistent_data", out flags).GetValueString());
			}
		}

		[Fact]
		public void DownloadToABusyDeviceReportsDownloadFailed()
		{
			using (var web = new DeviceWebServer { ProcessingTime = TimeSpan.FromSeconds(1.5) })
			using (var dd = new RunningDriver(true))
			{
				web.Start();
				dd.SetValue("var_upload_uri", eOnOfflineIdx.eOffline, web.UrlBase + DeviceWebServer.UploadUri);
				dd.SetValue("var_download_uri", eOnOfflineIdx.eOffline, web.UrlBase + DeviceWebServer.DownloadUri);
				using (var other = new WebClient())		// another client's download keeps the device busy a while
				{
					other.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=b";
					other.UploadData(web.UrlBase + DeviceWebServer.DownloadUri, Encoding.ASCII.GetBytes("--b\r\nContent-Disposition: form-data; name=\"data\"\r\n\r\nX\r\n--b--\r\n"));
				}
				Assert.False(dd.Dd.PerformDownloadToDevice());
				tParamFlags flags;
				// Status 5 is the failed-download value named in the comment; the busy message
				// from the device must also reach the SDK messages.
				Assert.Equal(5 /* down_load_failed */, ((IAttrValueEnum1)dd.Value("var_up_down_load_status", out flags)).GetValue());
				Assert.Contains("Device is busy. Please try again later.", dd.Sdk.Messages);
				// Two downloads were posted, but the server counts only one.
				Assert.Equal(1, web.DownloadCount);
			}
		}

		// ---- helpers ----------------------------------------------------------------------------------

		static CDataBase OfflineDataSet()
		{
			CDataBase db = new CDataBase();
			db.CreateDefaultDataSets();
			return db;
		}

		static CAttrVarValue Offline(CDataBase db, string tlo)
		{
			// Maps the variable name to its id and returns the value held in the offline data set.
			return db.GetAttrVarValue(eOnOfflineIdx.eOffline, db.GetTLOId(tlo));
		}

		/// <summary>A value outside the data set, with a data base to look up (no) range attributes.</summary>
		static CAttrVarValue Alone(CAttrVarValue value)
		{
			value.DataBase = OfflineDataSet();
			return value;
		}

		/// <summary>Sets an offline value as an edit does; true if type and range were accepted.</summary>
		static bool Set(CAttrVarValue value, object newValue)
		{
			// The validation flag is preset. If the setter never calls back, the value counts as
			// rejected; otherwise the callback's flags decide.
			tParamFlags flags = tParamFlags.PARAM_FLAG_VALIDATION;
			value.SetValue(newValue, (v, f, id, idx) => flags = f);
			return (flags & tParamFlags.PARAM_FLAG_VALIDATION) == 0;
		}

		static void AssertRoundTrip(CAttrVarValue value, params byte[] bytes)
		{
			int i = 0;
			Assert.True(value.SetValueBytes(bytes, ref i));
			// All given bytes must be consumed, and encoding the value again must give the same
			// bytes.
			Assert.Equal(bytes.Length, i);
			Assert.Equal(bytes, value.GetValueBytes());
		}

		/// <summary>CDeviceDriver started by the SDK manager double, optionally online.</summary>
		sealed class RunningDriver : IDisposable
		{
			public readonly SdkManagerDouble Sdk = new SdkManagerDouble();
			public readonly CDeviceDriver Dd = new CDeviceDriver();

			public RunningDriver(bool online)
			{
				// Initializes, then starts the driver; with online set, it then reports an ONLINE
				// connection change.
				Dd.Initialize("DeviceDriver", 0, "", Sdk);
				Dd.StartDeviceDriver();
				if (online)
					Dd.OnConnectionStatusChange("", enumSDKConnectionState.ONLINE);
			}

			/// <summary>
			/// Looks up the variable id by name, then the id of its value attribute.
			/// </summary>
			public int ValueAttr(string tlo) { return Dd.GetTLOAttributeId(Dd.GetTLOId(tlo), (short)eVarAttributeTypes.eValue); }

			public tParamFlags SetValue(string tlo, eOnOfflineIdx idx, object value)
			{
				var done = new BlockingCollection<tParamFlags>();
				// The set is answered through a callback, possibly from another thread; the
				// returned flags let callers check validation.
				Dd.ValueMenuItemSetValue(ValueAttr(tlo), idx, value, (v, f, id, i) => done.Add(f));
				tParamFlags flags;
				Assert.True(done.TryTake(out flags, 10000), "no answer to setting " + tlo);
				return flags;
			}

			public IAttrValueSingleValueBase Value(string tlo, out tParamFlags flags)
			{
				tAttributeFlags af;
				// Always reads from the offline data set and returns the parameter flags through
				// flags.
				return (IAttrValueSingleValueBase)Dd.TriggerObserve(ValueAttr(tlo), eOnOfflineIdx.eOffline, out af, out flags);
			}

			public bool Stuck;	// its threads hang: leave them

			public void Dispose() { if (!Stuck) Dd.Disconnect(); }
		}
	}
}
