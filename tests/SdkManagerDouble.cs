/*
 * Answers the device driver's SDK manager and user-interaction calls, sending each HART
 * transaction to an in-process HartDevice and recording message texts. CreateCommunicationObject
 * returns a new CommServer around the one shared Device. Its AsynchronousTransaction returns at
 * once and finishes on a thread-pool thread: it fills the protocol object's reply, error code and
 * device status, then sets the status to completed. Messages can be written from several threads,
 * so every add locks the list. The remaining members either do nothing or throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SDKTYPELIBLib;
using Stubs;

namespace DDFDTFrameWork.Tests
{
	/// <summary>
	/// The SDK manager as the device driver sees it: its communication server hands each HART transaction
	/// (ISDKHProtocol, data bytes only) to the HART device stand-in and completes the async status on another
	/// thread, as the transaction manager would; message boxes are answered OK and recorded.
	/// </summary>
	class SdkManagerDouble : ISDKManager, ISDKUserInteraction
	{
		/// <summary>
		/// Every CommServer created here shares this one device, so a value written by one
		/// transaction is seen by later ones.
		/// </summary>
		public readonly HartDevice Device = new HartDevice();
		/// <summary>
		/// MessageBox and ErrorMessage add to this list under a lock on the list itself, so readers
		/// on other threads should take the same lock.
		/// </summary>
		public readonly List<string> Messages = new List<string>();

		public ISDKCommServer CreateCommunicationObject() { return new CommServer(Device); }

		class CommServer : ISDKCommServer
		{
			readonly HartDevice _device;
			public CommServer(HartDevice device) { _device = device; }

			public void AsynchronousTransaction(ISDKAsyncStatus pAsyncStatus, object protocolData)
			{
				ISDKHProtocol p = (ISDKHProtocol)protocolData;
				// The reply fields are set before Status because setting a final status is what
				// releases a waiter; reading ReplyData after the wait depends on that order.
				ThreadPool.QueueUserWorkItem(_ =>
				{
					byte rc, status;
					// RequestData must hold a byte array; the command and data are passed to the
					// device, which returns the reply and sets the response code and device
					// status.
					p.ReplyData = _device.Transaction(p.Command, (byte[])p.RequestData, out rc, out status);
					p.ErrorCode = rc;
					p.DeviceStatus = status;
					pAsyncStatus.Status = enumSDKAsyncStatus.enumSDKRequestCompleted;
				});
			}
		}

		public enumSDKMessageBoxButton MessageBox(string moduleID, string text, enumSDKMessageBoxTypes type, enumSDKMessageBoxButtonGroup group, enumSDKMessageBoxButton defaultButton)
		{
			lock (Messages) Messages.Add(text);
			// Every box is answered OK, whatever the button group or default button.
			return enumSDKMessageBoxButton.OK;
		}
		public void ErrorMessage(string moduleID, string text) { lock (Messages) Messages.Add(text); }
		public void ProgressBar(string moduleID, string title, short sValue, bool bShow) { }
		public bool PrivateDialogEnabled() { return false; }
		public enumSDKMessageBoxButton InputBox(string moduleID, string text, enumSDKMessageBoxTypes type, enumSDKMessageBoxButtonGroup group, enumSDKMessageBoxButton defaultButton, object varDefault, out object varResult) { throw new NotSupportedException(); }

		public ISDKDDInformation DDInformation { get { throw new NotSupportedException(); } }
		public ISDKDDProcessing DDProcessing { get { throw new NotSupportedException(); } }
		public void FdtPrint(string xmlDocument, ISDKAsyncStatus pAsyncStatus) { throw new NotSupportedException(); }
		public void LockGUI() { }
		public void UnlockGUI() { }
		public ISDKDDObjectID GetObjectID(enumSDKAccessType enAccessType, string bstrVarName) { throw new NotSupportedException(); }
		public void RequestModule(string moduleID, ISDKAsyncStatus pAsyncStatus) { throw new NotSupportedException(); }
		public void Print(object PrintData, int lType, ISDKAsyncStatus pAsyncStatus) { throw new NotSupportedException(); }
		public string GetInstanceRelatedPath() { throw new NotSupportedException(); }
		public string GetProjectRelatedPath() { throw new NotSupportedException(); }
		public ISDKObjectObserver GetObjectObserver(ISDKDDObjectID pDDObject) { throw new NotSupportedException(); }
		public enumSDKQueryDisconnectResult DestroyModule(string moduleID) { throw new NotSupportedException(); }
	}
}
