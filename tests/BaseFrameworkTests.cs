/*
 * Unit tests that check the framework's base classes one at a time, each building its input in
 * memory and asserting on the result. They cover namespace prefixes in XML queries, reading user,
 * phase and parameter documents, a float that crosses cultures during export and import, a device
 * type saved and loaded back, when the tracer writes, and how the job manager orders, waits for
 * and nests jobs. No state is shared between tests. The tracer test works in its own temporary
 * directory and removes it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using Xunit;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.JobManager;
using ZenbeFen.Tracer;

namespace DDFDTFrameWork.Tests
{
    public class BaseFrameworkTests
    {
        /// <summary>
        /// The default namespace and func are bound here, but no x prefix is declared, so the query
        /// below relies on the seeker mapping x to the root's default namespace.
        /// </summary>
        const string FunctionCall = "<FDT xmlns=\"x-schema:DTMFunctionCallSchema.xml\" xmlns:func=\"x-schema:FDTFunctionCallSchema.xml\">"
            + "<FDTFunctionCall func:functionId=\"20002\"/></FDT>";

        [Fact]
        public void XmlSeekerQueriesKnowTheRootNamespacesDefaultAsXAndFdtAlways()
        {
            // Both prefixes resolve, and the attribute value "20002" comes back as a string.
            Assert.Equal("20002", new XmlSeeker(FunctionCall).SelectSingleNode("//x:FDT/x:FDTFunctionCall/@func:functionId").Value);
            // the persisted device type: fdt declared below the root only
            var type = new XmlSeeker("<FDT xmlns=\"x-schema:FDTDataTypesSchema.xml\"><fdt:DtmDeviceType xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">"
                + "<fdt:VersionInformation name=\"CA80\"/></fdt:DtmDeviceType></FDT>");
            Assert.Equal("CA80", type.SelectSingleNode("//x:FDT/fdt:DtmDeviceType/fdt:VersionInformation/@name").Value);
            // Devices.dfo has no namespace
            Assert.Single(new XmlSeeker("<Devices><Device name=\"DT1\"/></Devices>").SelectNodes("//Device[@name='DT1']"));
        }

        [Fact]
        public void UserInformationAndOperationPhaseAreReadFromFdtDocuments()
        {
            // The text "maintenance" has to map to the enum value and "1" to IsAdministrator being
            // true.
            var user = new XmlUserInformation("<FDT xmlns=\"x-schema:FDTUserInformationSchema.xml\"><FDTUserInformation userName=\"ann\" "
                + "userLevel=\"maintenance\" administrator=\"1\"/></FDT>", null, "", "");
            Assert.True(user.Validate());
            Assert.Equal("ann", user.UserName);
            Assert.Equal(USERLEVEL.USER_LEVEL_MAINTENANCE, user.UserLevel);
            Assert.True(user.IsAdministrator);
            var phase = new XmlOperationState("<FDT xmlns=\"x-schema:FDTOperationPhaseSchema.xml\" operationPhase=\"commissioning\"/>", null, "", "");
            Assert.Equal(OPERATION_STATE.COMMISSIONING, phase.OperationState);
        }

        [Fact]
        public void MalformedDocumentFailsValidation()
        {
            // The document breaks off in the middle of an element; construction must not throw,
            // and Validate must report the failure as false.
            Assert.False(new XmlUserInformation("<FDT><FDTUserInformation", null, "", "").Validate());
        }

        [Fact]
        public void ParameterDocumentVariablesAreReadTypedAndWritten()
        {
            // SlaveAddress and ExportedVariables reset the default namespace with xmlns="", so the
            // reader has to handle namespaced and un-namespaced elements in one document; V1 is an
            // int with the value 42.
            var p = new XmlParameters("<FDT xmlns=\"x-schema:DTMParameterSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">"
                + "<DtmDevice fdt:tag=\"TIC1\"><BusInformation><SlaveAddress xmlns=\"\" slaveAddress=\"3\"/></BusInformation>"
                + "<ExportedVariables xmlns=\"\"><fdt:DtmVariables name=\"OfflineParameter\"><fdt:DtmVariable name=\"V1\"><fdt:Value>"
                + "<fdt:Variant dataType=\"int\"><fdt:NumberData number=\"42\"/></fdt:Variant></fdt:Value></fdt:DtmVariable>"
                + "</fdt:DtmVariables></ExportedVariables></DtmDevice></FDT>", null, "", "");
            Assert.Equal("TIC1", p.FDTTag);
            Assert.Equal("3", p.SlaveAddress);
            // The value comes back typed (int 42, not "42"), and a name that is not declared gives
            // null.
            Assert.Equal(42, p.GetParameterValue("V1"));
            Assert.Null(p.GetParameterValue("V2"));
            p.SetParameter("V1", "43");
            // V2 was never declared, and ExportedVariables counts 2 after the reload, so setting
            // an unknown name adds a new variable next to V1.
            p.SetParameter("__DDC__TAG", "TIC2");
            p.FDTTag = "TIC2";
            // The document is parsed again from OuterXml, which proves the changes were written
            // into the XML and not only held in the object.
            var again = new XmlParameters(p.XmlDocument.OuterXml, null, "", "");
            Assert.Equal(43, again.GetParameterValue("V1"));
            Assert.Equal("TIC2", again.GetParameter("__DDC__TAG"));
            Assert.Equal("TIC2", again.FDTTag);
            Assert.Equal(2, again.ExportedVariables.Count);
        }

        [Fact]
        public void BusinessObjectFloatSurvivesExportAndImportOnMachinesOfOtherLocales()
        {
            // The value 1.5 is exported under German formatting, which uses a decimal comma, and
            // imported under US formatting, which uses a point; it survives only if neither step
            // follows the thread's culture.
            var bo = new TestBusinessObject();
            int id = bo.AddObject(new CyleNor.CWGenericDataType("Damping", 1.5f, "s"), null);
            var doc = new XmlDocument();
            var device = doc.AppendChild(doc.CreateElement("FDT", "x-schema:DTMParameterSchema.xml")).AppendChild(doc.CreateElement("DtmDevice"));
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Assert.True(bo.ExportVariables(doc, device, EXPORT.ALLVARIABLES));
                // The value is zeroed between export and import, so the final assert proves that
                // the import wrote it.
                bo.DataSet(DATASET.Offline)[id].Float = 0;
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                Assert.True(bo.ImportVariables(new XmlParameters(doc.OuterXml, null, "", ""), EXPORT.ALLVARIABLES));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Equal(1.5f, bo.DataSet(DATASET.Offline)[id].Float);
        }

        [Fact]
        public void DeviceTypeSurvivesSaveAndLoad()
        {
            var type = new DeviceTypeInfo("CSPxx", "Vendor", "17", CLASSIFICATION.ELECTROCHEMICAL_ANALYZER, "159", "",
                DTMACCESS.DTMACCESS_OPSTANDARD, "1.0.0.0", new DateTime(2019, 3, 14));
            type.Information = "info";
            type.AddLanguage(LANGUAGE_ID.LANGUAGE_ENGLISH_US);
            type.AddBusCategory("036D1498-387B-11D4-86E1-00E0987270B9", "HART", COMMTYPE.BOTH);
            type.SetIcon("Device.ico");
            string saved = Save(type);
            // After the save, the classification is an attribute string; loading that text and
            // saving again must give identical XML.
            Assert.Contains("classificationId=\"electrochemicalAnalyser\"", saved);
            Assert.Equal(saved, Save(new DeviceTypeInfo(saved)));
            // An FDT element with no content loads without throwing and gives UNDEFINED.
            Assert.Equal(CLASSIFICATION.UNDEFINED, new DeviceTypeInfo("<FDT/>").ClassificationId);
        }

        /// <summary>
        /// The non-public GetDeviceTypeInfo is called through reflection with a fresh document and
        /// an FDT root in the data-types namespace; InnerXml is returned so that two saves can be
        /// compared as plain strings.
        /// </summary>
        static string Save(DeviceTypeInfo type)
        {
            // as CWBaseDTM.SavePersistentData does
            var doc = new XmlDocument();
            var root = (XmlElement)doc.AppendChild(doc.CreateElement("FDT", "x-schema:FDTDataTypesSchema.xml"));
            typeof(DeviceTypeInfo).GetMethod("GetDeviceTypeInfo", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(type, new object[] { doc, root });
            return doc.InnerXml;
        }

        [Fact]
        public void TracerStaysSilentUntilItsConfigurationTurnsItOn()
        {
            // A unique temporary directory means the log check can only see this test's output.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string cfg = Path.Combine(dir, "DebugCfg.xml");
            var tracer = new CWTracer();
            // The configuration file does not exist yet, so the tracer stays disabled.
            tracer.Initialize("DTM", cfg);
            Assert.False(tracer.IsEnabled);
            File.WriteAllText(cfg, "<DebugCfg enabled=\"0\" file=\"t.log\"/>");
            tracer.Initialize("DTM", cfg);
            // With enabled="0", an error call creates no log file at all.
            tracer.Error(TRACE_MODULE.DTM, TRACE_LEVEL.ERROR, "hidden");
            Assert.False(File.Exists(Path.Combine(dir, "t.log")));
            File.WriteAllText(cfg, "<DebugCfg enabled=\"1\" file=\"t.log\"/>");
            tracer.Initialize("DTM", cfg);
            // This calls the int overload; the expected line shows the output layout: the name
            // given to Initialize, module/level, then ERROR and the text.
            tracer.Error((int)TRACE_MODULE.TM, (int)TRACE_LEVEL.TL_MIN, "shown");
            Assert.Contains("DTM TM/TL_MIN ERROR: shown", File.ReadAllText(Path.Combine(dir, "t.log")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void JobsRunInOrderAndAThrowingJobDoesNotStopTheWorker()
        {
            var manager = new clsJobManager(false, -1, GetType(), "test");
            var order = new List<int>();
            // Job type 1 throws; every other job records its id under the lock, because the jobs
            // run on the manager's worker thread and not on the test thread.
            delAsyncJobExecute run = (job, sync) => { if (job.JobTypeID == 1) throw new InvalidOperationException(); lock (order) order.Add(job.JobTypeID); return true; };
            for (int i = 1; i <= 4; i++)
                Assert.True(manager.QueueJob(new clsAsyncJob(i, "job", run)));
            // Once the waiting RunJob of job 5 has returned, queued jobs 2 to 4 have already run
            // in order, and job 1's exception left the worker running.
            Assert.True(manager.RunJob(new clsAsyncJob(5, "job", run), clsInvokeManager.enumSyncWaitMethod.DoWaitForJobExecution));
            Assert.Equal(new[] { 2, 3, 4, 5 }, order);
            // When a job throws, a waiting RunJob returns false.
            Assert.False(manager.RunJob(new clsAsyncJob(1, "throws", run), clsInvokeManager.enumSyncWaitMethod.DoWaitForJobExecution));
        }

        [Fact]
        public void RunJobWaitsUntilAnActivatedJobCompletes()
        {
            var manager = new clsJobManager(false, -1, GetType(), "test");
            bool completed = false;
            delAsyncJobExecute run = (job, sync) =>
            {
                // The job returns while still Activated and becomes Completed 100 ms later on
                // another thread; completed is true only if RunJob waited for that status change
                // and not just for the delegate to return.
                job.ChangeStatus(enumStatus.Activated);
                new Thread(() => { Thread.Sleep(100); completed = true; job.ChangeStatus(enumStatus.Completed); }).Start();
                return true;
            };
            Assert.True(manager.RunJob(new clsAsyncJob(0, "wait", run), clsInvokeManager.enumSyncWaitMethod.DoWaitForJobExecution));
            Assert.True(completed);
        }

        [Fact]
        public void RunJobFromInsideAJobRunsItAtOnceOnTheWorker()
        {
            var manager = new clsJobManager(false, -1, GetType(), "test");
            Thread inner = null;
            bool innerSynchronous = false;
            delAsyncJobExecute innerRun = (job, sync) => { inner = Thread.CurrentThread; innerSynchronous = sync; return true; };
            Thread outer = null;
            delAsyncJobExecute outerRun = (job, sync) =>
            {
                outer = Thread.CurrentThread;
                // This runs from inside the outer job, so the test expects the inner job to run at
                // once on the same worker thread with the sync flag set.
                return manager.RunJob(new clsAsyncJob(2, "inner", innerRun), clsInvokeManager.enumSyncWaitMethod.WAITANDSTAYALIVE);
            };
            Assert.True(manager.RunJob(new clsAsyncJob(1, "outer", outerRun), clsInvokeManager.enumSyncWaitMethod.DoWaitForJobExecution));
            Assert.Same(outer, inner);
            Assert.True(innerSynchronous);
        }
    }
}
