using System;
using ZenbeFen.Communication;

namespace ZenbeFen.JobManager.FDTJob
{
   /// <summary> The FDT-Job class for the FDTActiveX-Type.
   /// </summary>
   public abstract class clsFDTJob : clsAsyncJob     
   {
      /// <summary> This constant defines the condition, that is used to awake the _AsyncJobCenterThread
      ///           if this job is done and the queue is currently empty.
      /// </summary>
      protected const int m_ciAwakeConditionEndOfJobQueue = 1;

      #region enumerations --------------------------------------------

      /// <summary> Job identifiers for FDT-jobs. After executing a job the
      ///           corresponding method from the ActiveX container will be called.
      /// </summary>
      internal enum enumJob
      {
         /// <summary>
         /// The values run from 1 to 55 without gaps and there is no member for 0, so a
         /// default-initialised enumJob has no name and its ToString yields "0". The member name,
         /// not its value, goes into every job description, so renaming a member changes the trace
         /// text.
         /// </summary>
         FDTJobGetInformation                = 1,
         FDTJobOnFunctionChanged             = 2,
         FDTJobOnPreparedToRelease           = 3,
         FDTJobOnPreparedToReleaseCommunication = 4,
         FDTJobPrepareToDelete               = 5,
         FDTJobPrepareToRelease              = 6,
         FDTJobPrepareToReleaseCommunication = 7,
         FDTJobReleaseCommunication          = 8,
         FDTJobUnlockDataset                 = 9,
         /// <summary>
         /// This identifier is shared by clsFDTJobCloseAllActiveX and clsFDTJobTriggerShutDown.
         /// JobIdentifier alone cannot tell those two jobs apart; their runtime type can.
         /// </summary>
         FDTJobTriggerShutDown               = 10,
         FDTJobSaveRequest                   = 11,
         FDTJobConfig                        = 12,
         FDTJobGetActiveXGuid                = 13,
         FDTJobGetActiveXProgId              = 14,
         FDTJobGetDocumentation              = 15,
         FDTJobGetFunctions                  = 16,
         FDTJobGetParameters                 = 17,
         FDTJobInitNew                       = 18,
         FDTJobOnAbort                       = 19,
         FDTJobOnApplicationClosed           = 20,
         FDTJobOnChildParameterChanged       = 21,
         FDTJobChannelScanRequest            = 22,
         FDTJobChannelValidateAddChild       = 23,
         FDTJobChannelAddChild               = 24,
         FDTJobChannelValidateRemoveChild    = 25,
         FDTJobChannelRemoveChild            = 26,
         FDTJobChannelOnAbort                = 27,
         FDTJobSetCommunication              = 28,
         FDTJobSetLanguage                   = 29,
         FDTJobPrivateDialogEnabled          = 30,
         FDTJobOnOnlineStateChange           = 31,
         FDTJobConnectRequest                = 32,
         FDTJobChannelConnectRequest         = 33,
         FDTJobDisconnectRequest             = 34,
         FDTJobChannelDisconnectRequest      = 35,
         FDTJobTransactionRequest            = 36,
         FDTJobChannelOnTransactionResponse  = 37,
         FDTJobInvokeFunctionRequest         = 38,
         FDTJobOnConnectResponse             = 39,
         FDTJobOnDisconnectResponse          = 40,
         FDTJobOnLockDataset                 = 41,
         FDTJobOnParameterChanged            = 42,
         FDTJobOnTransactionResponse         = 43,
         FDTJobOnUnlockDataset               = 44,
         FDTJobSetParameters                 = 45,
         FDTJobChannelTransactionRequest     = 46,
         FDTJobChannelGetParameters          = 47,
         FDTJobChannelSetParameters          = 48,
         FDTJobEnvironment                   = 49,
         FDTJobOnDownloadFinished            = 50,
         FDTJobOnUploadFinished              = 51,
         FDTJobOnInvokedFunctionFinished     = 52,
         FDTJobChannelOnConnectResponse      = 53,
         FDTJobChannelOnDisconnectResponse   = 54,
         FDTJobOnProgress                    = 55
      }

      #endregion ------------------------------------------------------

      #region member variables -----------------------------------------

      /// <summary> The FDT job identifier.
      /// </summary>
      private enumJob m_eJob;

      #endregion ------------------------------------------------------

      #region constructing and destructing -----------------------------
      
      /// <summary> Constructor of clsFDTJob.
      /// </summary>
      /// <param name="ePriority">Job priority.</param>
      /// <param name="iJobTypeID">Job type identifier.</param>
      /// <param name="strJobTypeDescription">Job type description.</param>
      /// <param name="delExecutor">Delegation to the job executor function.</param>
      /// <param name="eJob">FDT job identifier.</param>
      internal clsFDTJob( enumPriority ePriority, int iJobTypeID, string strJobTypeDescription, delAsyncJobExecute delExecutor, enumJob eJob ) : base( ePriority, iJobTypeID, eJob.ToString() + ":" + strJobTypeDescription, delExecutor )
      {
         // The base receives the description prefixed with the enum name and a colon. For
         // FDTJobSaveRequest with "" that gives "FDTJobSaveRequest:", and with "x" it gives
         // "FDTJobSaveRequest:x".
         m_eJob = eJob;
      }

      /// <summary> Constructor of clsFDTJob.
      /// </summary>
      /// <param name="iJobTypeID">Job type identifier.</param>
      /// <param name="strJobTypeDescription">Job type description.</param>
      /// <param name="delExecutor">Delegation to the job executor function.</param>
      /// <param name="eJob">FDT job identifier.</param>
      internal clsFDTJob( int iJobTypeID, string strJobTypeDescription, delAsyncJobExecute delExecutor, enumJob eJob ) : base( iJobTypeID, eJob.ToString() + ":" + strJobTypeDescription, delExecutor )
      {
         // Same prefixing as the constructor above, but no priority is passed, so that choice is
         // left to clsAsyncJob.
         m_eJob = eJob;
      }

      #endregion ------------------------------------------------------

      #region methods %%%NOT TO BE CHANGED%%% --------------------------

      /// <summary> This property returns the FDT job identifier.
      /// </summary>
      internal enumJob JobIdentifier
      {
         // Fixed at construction, since no member writes m_eJob afterwards.
         get
         {
            return m_eJob;
         }
      }

      #endregion ------------------------------------------------------
   }

   /// <summary> FDT specific job class "Close all ActiveX". It closes all
   ///           ActiveX controls currently open. It is used to close plug-ins,
   ///           that are not EXE-servers, if the EXE-server (container)
   ///           is terminating or when the application quits.
   /// </summary>
   internal class clsFDTJobCloseAllActiveX : clsFDTJob
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      /// <summary>
      /// Uses the shutdown identifier rather than one of its own, with job type 5 like most FDT
      /// jobs here.
      /// </summary>
      internal clsFDTJobCloseAllActiveX
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor
       ) : base( 
                 5, // the current value as they should be - can be adjusted before
                 strJobTypeDescription, 
                 delExecutor, 
                 clsFDTJob.enumJob.FDTJobTriggerShutDown )
      {
      }
      /// <summary>
      /// The short form passes an empty description, so the full description is just the enum name
      /// followed by a colon.
      /// </summary>
      internal clsFDTJobCloseAllActiveX( delAsyncJobExecute delExecutor ) : this( "", delExecutor )
      {
      }
   #endregion ---------------------------------------------------
   }

   /// <summary> FDT specific job class "OnConnectRequest" used by the FDT
   ///           specific function OnConnectRequest (communication) or
   ///           ChannelOnConnectRequest (channel). It is used to execute the 
   ///           ActiveX container method OnConnectRequest or
   ///           ChannelOnConnectRequest within the extra thread FDTCommSafety.
   /// </summary>
   internal class clsFDTJobConnectRequest : clsFDTJob
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      /// <summary> Method parameter for function OnConnectRequest.
      /// </summary>
      private BaseCommConnectInfo m_uCommConnectInfo = null;
      /// <summary> Method parameter for function ChannelOnConnectRequest.
      /// </summary>
      private BaseChannelConnectInfo m_uChannelConnectInfo = null; 

      /// <summary> Type identifier of the connection info.
      /// </summary>
      internal enum enumType
      {
         /// <summary>
         /// Type tells which of the two info fields was set. The other field is always null,
         /// because each constructor assigns only one of them.
         /// </summary>
         enTypeChannel = 0,
         enTypeComm = 1
      }
      /// <summary> The type identifier.
      /// </summary>
      private enumType m_enType = enumType.enTypeComm;
      /// <summary> The result of the method OnConnectRequest or ChannelOnConnectRequest
      /// </summary>
      private bool m_bResult = false;
      
      /// <summary>
      /// Communication form: only the comm info is stored, the channel info stays null, and Type
      /// becomes enTypeComm. The info is stored as given, null included.
      /// </summary>
      internal clsFDTJobConnectRequest
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor,
         BaseCommConnectInfo uConnectInfo
       ) : base( 
                 5, // the current value as they should be - can be adjusted before
                 strJobTypeDescription, 
                 delExecutor, 
                 clsFDTJob.enumJob.FDTJobConnectRequest )
      {
         m_uCommConnectInfo = uConnectInfo;
         m_enType = enumType.enTypeComm;
      }
      /// <summary>
      /// Short form with an empty description. Overload resolution on the info type picks the comm
      /// or the channel path.
      /// </summary>
      internal clsFDTJobConnectRequest( delAsyncJobExecute delExecutor, BaseCommConnectInfo uConnectInfo ) : this( "", delExecutor, uConnectInfo )
      {
      }

      /// <summary>
      /// Channel form: only the channel info is stored, the comm info stays null, and Type becomes
      /// enTypeChannel.
      /// </summary>
      internal clsFDTJobConnectRequest
         ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor,
         BaseChannelConnectInfo uConnectInfo
         ) : base( 
         5, // the current value as they should be - can be adjusted before
         strJobTypeDescription, 
         delExecutor, 
         clsFDTJob.enumJob.FDTJobConnectRequest )
      {
         m_uChannelConnectInfo = uConnectInfo;
         m_enType = enumType.enTypeChannel;
      }
      internal clsFDTJobConnectRequest( delAsyncJobExecute delExecutor, BaseChannelConnectInfo uConnectInfo ) : this( "", delExecutor, uConnectInfo )
      {
      }

      /// <summary>
      /// Null for a channel job. Check Type first and read ChannelConnectInfo when it is
      /// enTypeChannel.
      /// </summary>
      internal BaseCommConnectInfo ConnectInfo
      {
         get
         {
            return m_uCommConnectInfo;
         }
      }

      /// <summary>
      /// Null for a communication job.
      /// </summary>
      internal BaseChannelConnectInfo ChannelConnectInfo
      {
         get
         {
            return m_uChannelConnectInfo;
         }
      }

      /// <summary>
      /// False until SetResult is called. The finished trace shows the same value, so it reads
      /// "False" if SetResult never runs.
      /// </summary>
      internal bool Result
      {
         get { return m_bResult; }
      }
      
      internal enumType Type
      {
         get { return m_enType; }
      }

      /// <summary> see clsAsyncJob
      /// </summary>
      protected override string GetAdditionalFinishedDebugTrace()
      {
         // bool.ToString gives "True" or "False", so this appends for example " Result: False".
         return " Result: " + m_bResult.ToString();
      }

      /// <summary>
      /// This is the only writer of m_bResult after construction. Here the outcome is recorded
      /// after the job is created, unlike the finished jobs below, whose result is fixed by their
      /// constructor.
      /// </summary>
      internal void SetResult( bool bResult )
      {
         m_bResult = bResult;
      }
   #endregion ---------------------------------------------------
   }

   /// <summary> FDT specific job class "OnDisconnectRequest" used by the FDT
   ///           specific function DisconnectRequest. It is used to execute the 
   ///           ActiveX container method OnDisconnectRequest within the 
   ///           extra thread FDTCommSafety.
   /// </summary>
   internal class clsFDTJobDisconnectRequest : clsFDTJob
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      private BaseDisconnectInfo m_uDisconnectInfo = null; 
      private bool m_bResult = false;      
      /// <summary>
      /// Job type 5. The disconnect info is stored as given, null included, and has no setter.
      /// </summary>
      internal clsFDTJobDisconnectRequest
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor,
         BaseDisconnectInfo uDisconnectInfo
       ) : base( 
                 5, // the current value as they should be - can be adjusted before
                 strJobTypeDescription, 
                 delExecutor, 
                 clsFDTJob.enumJob.FDTJobDisconnectRequest )
      {
         m_uDisconnectInfo = uDisconnectInfo;
      }
      internal clsFDTJobDisconnectRequest( delAsyncJobExecute delExecutor, BaseDisconnectInfo uDisconnectInfo ) : this( "", delExecutor, uDisconnectInfo )
      {
      }

      internal BaseDisconnectInfo DisconnectInfo
      {
         get
         {
            return m_uDisconnectInfo;
         }
      }

      /// <summary>
      /// False until SetResult is called, following the same rule as the connect job.
      /// </summary>
      internal bool Result
      {
         get { return m_bResult; }   
      }

      /// <summary> see clsAsyncJob
      /// </summary>
      protected override string GetAdditionalFinishedDebugTrace()
      {
         return " Result: " + m_bResult.ToString();
      }

      internal void SetResult( bool bResult )
      {
         m_bResult = bResult;
      }
   #endregion ---------------------------------------------------
   }

   /// <summary> Base job class for two string parameters. Additional parameters may
   ///           be introduced in derived classes.
   /// </summary>
   internal abstract class clsFDTJobTwoStringParameter : clsFDTJob
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      /// <summary> Hold the first string parameter of this job (InvokeId).
      /// </summary>
      protected string m_strParameterOne;
      /// <summary> Hold the second parameter of this job.
      /// </summary>
      protected string m_strParameterTwo;

      /// <summary>
      /// Both strings are stored without any check, so null or empty values reach the executor
      /// unchanged. Derived classes give the two slots their own names; in every class here, slot
      /// one holds the invoke id.
      /// </summary>
      internal clsFDTJobTwoStringParameter( int iJobTypeID, string strJobTypeDescription, delAsyncJobExecute delExecutor, clsFDTJob.enumJob eJob, string strParameterOne, string strParameterTwo ) : base( iJobTypeID, strJobTypeDescription, delExecutor, eJob)
      {
         m_strParameterOne = strParameterOne;
         m_strParameterTwo = strParameterTwo;
      }
   #endregion ---------------------------------------------------
   }

   /// <summary> FDT specific job class "OnConnectResponse" used by the FDT specific
   ///           function OnConnectResponse. It is used to execute the ActiveX container 
   ///           method OnConnectResponse within the extra thread FDTCommSafety.
   /// </summary>
   internal class clsFDTJobOnConnectResponse : clsFDTJobTwoStringParameter
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      /// <summary>
      /// Job type 4, which is shared by the three two-string jobs in this file; the other FDT jobs
      /// here use 5.
      /// </summary>
      internal clsFDTJobOnConnectResponse
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor,
         string strInvokeId,
         string strResponse
       ) : base( 
                 4, // the current value as they should be - can be adjusted before
                 strJobTypeDescription,
                 delExecutor, 
                 clsFDTJob.enumJob.FDTJobOnConnectResponse,
                 strInvokeId,
                 strResponse )
      {
      }
      /// <summary>
      /// Short form with an empty description, so the description becomes
      /// "FDTJobOnConnectResponse:".
      /// </summary>
      internal clsFDTJobOnConnectResponse( delAsyncJobExecute delExecutor, string strInvokeId, string strResponse ) : this( "", delExecutor, strInvokeId, strResponse )
      {
      }


      /// <summary> First string function input parameter (InvokeId).
      /// </summary>
      internal string InvokeId
      {
         get 
         {
            return m_strParameterOne; 
         }
      }
      /// <summary> Second string function input parameter.
      /// </summary>
      internal string Response
      {
         // Returned exactly as passed to the constructor, so it may be null or empty.
         get 
         { 
            return m_strParameterTwo; 
         }
      }
      /// <summary> see clsAsyncJob
      /// </summary>
      protected override string GetAdditionalFinishedDebugTrace()
      {
         // Concatenating a null string adds nothing, so a null InvokeId shows up as a blank value
         // after the label instead of failing.
         return " InvokeId: " + InvokeId + " Response: " + Response;
      }
   #endregion ---------------------------------------------------
   }

   /// <summary> FDT specific job class "OnDisconnectResponse" used by the FDT specific
   ///           function OnDisconnectResponse. It is used to execute the ActiveX container 
   ///           method OnDisconnectResponse within the extra thread FDTCommSafety.
   /// </summary>
   internal class clsFDTJobOnDisconnectResponse : clsFDTJobTwoStringParameter
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      /// <summary>
      /// Job type 4, like the other two-string jobs; slot one is the invoke id and slot two the
      /// response text.
      /// </summary>
      internal clsFDTJobOnDisconnectResponse
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor,
         string strInvokeId,
         string strResponse
       ) : base( 
                 4, // the current value as they should be - can be adjusted before
                 strJobTypeDescription, 
                 delExecutor, 
                 clsFDTJob.enumJob.FDTJobOnDisconnectResponse,
                 strInvokeId,
                 strResponse )
      {
      }
      internal clsFDTJobOnDisconnectResponse( delAsyncJobExecute delExecutor, string strInvokeId, string strResponse ) : this( "", delExecutor, strInvokeId, strResponse )
      {
      }

      /// <summary> First string function input parameter (InvokeId).
      /// </summary>
      internal string InvokeId
      {
         get 
         {
            return m_strParameterOne; 
         }
      }
      /// <summary> Second string function input parameter.
      /// </summary>
      internal string Response
      {
         get 
         { 
            return m_strParameterTwo; 
         }
      }
      /// <summary> see clsAsyncJob
      /// </summary>
      protected override string GetAdditionalFinishedDebugTrace()
      {
         return " InvokeId: " + InvokeId + " Response: " + Response;
      }
   #endregion ---------------------------------------------------
   }

   /// <summary> FDT specific job class "OnDownloadFinished". It is used to execute
   ///           the ActiveX container method OnDownloadFinished within the extra
   ///           thread FDTCommSafety.
   /// </summary>
   internal class clsFDTJobOnDownloadFinished : clsFDTJob
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      /// <summary>
      /// Both values come only from the constructor and cannot change afterwards. InvokeId is null
      /// if the caller passes null.
      /// </summary>
      private string m_strInvokeId = null;
      private bool m_bResult = false;
      
      /// <summary>
      /// Unlike the request jobs, the result is passed in here and there is no setter, so the
      /// finished trace always shows the constructor value.
      /// </summary>
      internal clsFDTJobOnDownloadFinished
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor,
         string strInvokeId,
         bool bResult
       ) : base( 
                 5, // the current value as they should be - can be adjusted before
                 strJobTypeDescription,
                 delExecutor,
                 clsFDTJob.enumJob.FDTJobOnDownloadFinished )
      {
         m_strInvokeId = strInvokeId;
         m_bResult = bResult;
      }
      internal clsFDTJobOnDownloadFinished( delAsyncJobExecute delExecutor, string strInvokeId, bool bResult ) : this( "", delExecutor, strInvokeId, bResult )
      {
      }

      internal string InvokeId
      {
         get
         {
            return m_strInvokeId;
         }
      }
      
      internal bool Result
      {
         get
         {
            return m_bResult;
         }
      }

      /// <summary> see clsAsyncJob
      /// </summary>
      protected override string GetAdditionalFinishedDebugTrace()
      {
         return " Result: " + m_bResult.ToString();
      }
   #endregion ---------------------------------------------------
   }

   /// <summary> FDT specific job class "OnInvokedFunctionFinished". It is used to execute
   ///           the ActiveX container method OnInvokedFunctionFinished within the extra
   ///           thread FDTCommSafety.
   /// </summary>
   internal class clsFDTJobOnInvokedFunctionFinished : clsFDTJob
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      private string m_strInvokeId = null;
      private bool m_bResult = false;
      
      /// <summary>
      /// Job type 5. The result is fixed by the constructor, as for the download and upload jobs.
      /// </summary>
      internal clsFDTJobOnInvokedFunctionFinished
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor,
         string strInvokeId,
         bool bResult
       ) : base( 
                 5, // the current value as they should be - can be adjusted before
                 strJobTypeDescription,
                 delExecutor,
                 clsFDTJob.enumJob.FDTJobOnInvokedFunctionFinished )
      {
         m_strInvokeId = strInvokeId;
         m_bResult = bResult;
      }
      internal clsFDTJobOnInvokedFunctionFinished( delAsyncJobExecute delExecutor, string strInvokeId, bool bResult ) : this( "", delExecutor, strInvokeId, bResult )
      {
      }

      internal string InvokeId
      {
         get
         {
            return m_strInvokeId;
         }
      }
      
      internal bool Result
      {
         get
         {
            return m_bResult;
         }
      }

      /// <summary> see clsAsyncJob
      /// </summary>
      protected override string GetAdditionalFinishedDebugTrace()
      {
         return " Result: " + m_bResult.ToString();
      }
   #endregion ---------------------------------------------------
   }

   /// <summary>
   /// Unlike the other data-carrying jobs here, this one does not override
   /// GetAdditionalFinishedDebugTrace.
   /// </summary>
   internal class clsFDTJobOnParameterChanged : clsFDTJob
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      private string m_strParameters = null;
      private bool m_bTryUnlock = false;
      /// <summary>
      /// Both values are stored as given; TryUnlock defaults to false only through the field
      /// initializer, which the constructor always overwrites.
      /// </summary>
      internal clsFDTJobOnParameterChanged
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor,
         string strParameters,
         bool bTryUnlock
       ) : base( 
                 5, // the current value as they should be - can be adjusted before
                 strJobTypeDescription,
                 delExecutor,
                 clsFDTJob.enumJob.FDTJobOnParameterChanged )
      {
         m_strParameters = strParameters;
         m_bTryUnlock = bTryUnlock;
      }
      /// <summary>
      /// The second argument becomes Parameters and the third becomes TryUnlock.
      /// </summary>
      internal clsFDTJobOnParameterChanged( delAsyncJobExecute delExecutor, string strInvokeId, bool bResult ) : this( "", delExecutor, strInvokeId, bResult )
      {
      }

      internal string Parameters
      {
         get
         {
            return m_strParameters;
         }
      }

      internal bool TryUnlock
      {
         get
         {
            return m_bTryUnlock;
         }
      }
   #endregion ---------------------------------------------------
   }

   /// <summary> FDT specific job class "OnPreparedToReleaseCommunication" used by the FDT specific
   ///           function OnPreparedToReleaseCommunication. It is used to 
   ///           execute the ActiveX container method OnPreparedToReleaseCommunication
   ///           within the extra thread FDTCommSafety.
   /// </summary>
   internal class clsFDTJobOnPreparedToReleaseCommunication : clsFDTJob
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      /// <summary>
      /// Carries no data beyond the job identifier; job type 5.
      /// </summary>
      internal clsFDTJobOnPreparedToReleaseCommunication
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor
       ) : base( 
                 5, // the current value as they should be - can be adjusted before
                 strJobTypeDescription,
                 delExecutor,
                 clsFDTJob.enumJob.FDTJobOnPreparedToReleaseCommunication )
      {
      }
      internal clsFDTJobOnPreparedToReleaseCommunication( delAsyncJobExecute delExecutor ) : this( "", delExecutor )
      {
      }
   #endregion ---------------------------------------------------
   }

   /// <summary> FDT specific job class "OnUploadFinished" used by the FDT specific
   ///           function OnUploadFinished. It is used to execute the ActiveX container 
   ///           method OnUploadFinished within the extra thread FDTCommSafety.
   /// </summary>
   internal class clsFDTJobOnUploadFinished : clsFDTJob
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      private string m_strInvokeId = null;
      private bool m_bResult = false;
      /// <summary>
      /// Job type 5. The result is fixed at construction and there is no SetResult.
      /// </summary>
      internal clsFDTJobOnUploadFinished
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor,
         string strInvokeId,
         bool bResult
       ) : base( 
                 5, // the current value as they should be - can be adjusted before
                 strJobTypeDescription,
                 delExecutor,
                 clsFDTJob.enumJob.FDTJobOnUploadFinished )
      {
         m_strInvokeId = strInvokeId;
         m_bResult = bResult;
      }
      internal clsFDTJobOnUploadFinished( delAsyncJobExecute delExecutor, string strInvokeId, bool bResult ) : this( "", delExecutor, strInvokeId, bResult )
      {
      }

      internal string InvokeId
      {
         get
         {
            return m_strInvokeId;
         }
      }
      
      internal bool Result
      {
         get
         {
            return m_bResult;
         }
      }

      /// <summary> see clsAsyncJob
      /// </summary>
      protected override string GetAdditionalFinishedDebugTrace()
      {
         return " Result: " + m_bResult.ToString();
      }
   #endregion ---------------------------------------------------
   }

   /// <summary> FDT specific job class "OnPrepareToRelease" used by the FDT specific
   ///           function OnPrepareToRelease. It is used to execute the ActiveX container 
   ///           method OnPrepareToRelease within the extra thread FDTCommSafety.
   /// </summary>
   internal class clsFDTJobPrepareToRelease : clsFDTJob
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      /// <summary>
      /// Carries no data beyond the job identifier; job type 5.
      /// </summary>
      internal clsFDTJobPrepareToRelease
         (
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor
         ) : base( 
         5, // the current value as they should be - can be adjusted before
         strJobTypeDescription,
         delExecutor, 
         clsFDTJob.enumJob.FDTJobPrepareToRelease )
      {
      }
      internal clsFDTJobPrepareToRelease( delAsyncJobExecute delExecutor ) : this( "", delExecutor )
      {
      }
   #endregion ---------------------------------------------------
   }

   /// <summary> FDT specific job class "PrepareToReleaseCommunication" used by the FDT specific
   ///           function OnPrepareToReleaseCommunication. It is used to execute the ActiveX container 
   ///           method OnPrepareToReleaseCommunication within the extra thread FDTCommSafety.
   /// </summary>
   public class clsFDTJobPrepareToReleaseCommunication : clsFDTJob
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      /// <summary>
      /// The class is public but both constructors are internal, so only this assembly can create
      /// instances.
      /// </summary>
      internal clsFDTJobPrepareToReleaseCommunication
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor
       ) : base( 
                 5, // the current value as they should be - can be adjusted before
                 strJobTypeDescription,
                 delExecutor,
                 clsFDTJob.enumJob.FDTJobPrepareToReleaseCommunication )
      {
      }
      internal clsFDTJobPrepareToReleaseCommunication( delAsyncJobExecute delExecutor ) : this( "", delExecutor )
      {
      }
   #endregion ---------------------------------------------------
   }
   /// <summary> FDT specific job class "OnSaveRequest" used by the FDT specific
   ///           function OnSaveRequest. It is used to execute the ActiveX container 
   ///           method OnSaveRequest within the extra thread FDTCommSafety.
   /// </summary>
   internal class clsFDTJobSaveRequest : clsFDTJob
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      /// <summary>
      /// Carries no data beyond the job identifier; job type 5.
      /// </summary>
      internal clsFDTJobSaveRequest
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor 
       ) : base( 
                 5, // the current value as they should be - can be adjusted before
                 strJobTypeDescription,
                 delExecutor, 
                 clsFDTJob.enumJob.FDTJobSaveRequest )
      {
      }
      internal clsFDTJobSaveRequest( delAsyncJobExecute delExecutor ) : this( "", delExecutor )
      {
      }
   #endregion ---------------------------------------------------
   }

   /// <summary> FDT specific job class "OnTransactionRequest" used by the FDT specific
   ///           function OnTransactionRequest. It is used to execute the ActiveX container 
   ///           method OnTransactionRequest within the extra thread FDTCommSafety.
   /// </summary>
   internal class clsFDTJobTransactionRequest : clsFDTJobTwoStringParameter
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------

      /// <summary>
      /// Job type 4, like the response jobs. Slot two holds the fieldbus frame text exactly as
      /// given.
      /// </summary>
      internal clsFDTJobTransactionRequest
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor,
         string strInvokeId,
         string strFieldbusFrame
       ) : base( 
                 4, // the current value as they should be - can be adjusted before
                 strJobTypeDescription,
                 delExecutor, 
                 clsFDTJob.enumJob.FDTJobTransactionRequest,
                 strInvokeId,
                 strFieldbusFrame )
      {
      }
      /// <summary>
      /// Short form with an empty description, so the description becomes
      /// "FDTJobTransactionRequest:".
      /// </summary>
      internal clsFDTJobTransactionRequest( delAsyncJobExecute delExecutor, string strInvokeId, string strFieldbusFrame ) : this( "", delExecutor, strInvokeId, strFieldbusFrame )
      {
      }

      /// <summary> First string function input parameter (InvokeId).
      /// </summary>
      internal string InvokeId
      {
         get 
         {
            return m_strParameterOne; 
         }
      }
      /// <summary> Second string function input parameter.
      /// </summary>
      internal string FieldbusFrame
      {
         get 
         { 
            return m_strParameterTwo; 
         }
      }
      /// <summary> see clsAsyncJob
      /// </summary>
      protected override string GetAdditionalFinishedDebugTrace()
      {
         // The whole frame text goes into the trace under the label "Response", so long frames
         // give long trace lines.
         return " InvokeId: " + InvokeId + " Response: " + FieldbusFrame;
      }
   #endregion ---------------------------------------------------
   }
   /// <summary> FDT specific job class "Trigger ActiveX Shutdown". It is used to
   ///           terminate the ActiveX container.
   /// </summary>
   internal class clsFDTJobTriggerShutDown : clsFDTJob
   {
   #region %%%NOT TO BE CHANGED%%% -----------------------------
      /// <summary>
      /// Shares FDTJobTriggerShutDown with clsFDTJobCloseAllActiveX; use the runtime type to tell
      /// them apart.
      /// </summary>
      internal clsFDTJobTriggerShutDown
       ( 
         string strJobTypeDescription,
         delAsyncJobExecute delExecutor 
       ) : base( 
                 5, // the current value as they should be - can be adjusted before
                 strJobTypeDescription,
                 delExecutor, 
                 clsFDTJob.enumJob.FDTJobTriggerShutDown )
      {
      }
      internal clsFDTJobTriggerShutDown( delAsyncJobExecute delExecutor ) : this( "", delExecutor )
      {
      }
   #endregion ---------------------------------------------------
   }
}
