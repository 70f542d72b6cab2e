/*
 * Shows user dialogs and message boxes for the DTM, either through the frame application's
 * IFdtDialog or through a local PrivateUserForm. The shorter FdtMessageBox overloads fill in the
 * assembly name as the caption or a null edit value, then call the full overload. That overload
 * uses the local form when an edit value is given and private dialogs are enabled. Otherwise it
 * builds an FDT user message as XML, sends it through IFdtDialog and maps the reply back to a
 * MSGBOXBTN. Release clears both references.
 */
using System;
using Jigfdt.Fdt100;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Tracer;
using System.Windows.Forms;

namespace CyleNor
{
	/// <summary>  This class provides easy to use function to access dialog process. </summary>
	public class PacDialog
	{
		/// <summary>
		/// Null when the container passed to the constructor does not implement IFdtDialog. In that
		/// case UserDialog leaves strResult unchanged, and FdtMessageBox returns btnDefault unless
		/// it uses the local form.
		/// </summary>
		private IFdtDialog _FdtDialog;
		private CWBaseDTM _DTMModule;

		internal PacDialog(CWBaseDTM DTMModule, IFdtContainer pContainer)
		{
			if (pContainer is IFdtDialog)
			{
				_FdtDialog = (IFdtDialog)pContainer;
			}
			_DTMModule = DTMModule;
		}

		internal void Release()
		{
			_FdtDialog = null;
			_DTMModule = null;
		}

		/// <summary>
		/// Returns true whether or not a dialog was available; without one, strResult is left
		/// unchanged.
		/// </summary>
		public bool UserDialog(string strDialogData, ref string strResult)
		{
			bool retVal = false;

			if (_FdtDialog != null)
			{
				strResult = _FdtDialog.UserDialog(_DTMModule.SystemTag, strDialogData);
			}

			retVal = true;
			return retVal;
		}

		/// <summary>  Displays a message box in a FDT compilant way. </summary>
		public MSGBOXBTN FdtMessageBox(string strText, MSGBOXTYPE msgBoxType, MSGBOXBTNGROUP msgBoxBtnGroup, MSGBOXBTN btnDefault)
		{
			object resultEditValue;
			return FdtMessageBox(_DTMModule.AssemblyName, strText, msgBoxType, msgBoxBtnGroup, btnDefault, null, out resultEditValue);
		}

		/// <summary>  Displays a message box in a FDT compilant way. </summary>
		public MSGBOXBTN FdtMessageBox(string strCaption, string strText, MSGBOXTYPE msgBoxType, MSGBOXBTNGROUP msgBoxBtnGroup, MSGBOXBTN btnDefault)
		{
			// Passes null as the edit value, so this overload never uses the local form, and the
			// edit result is discarded.
			object resultEditValue = null;
			return FdtMessageBox(strCaption, strText, msgBoxType, msgBoxBtnGroup, btnDefault, resultEditValue, out resultEditValue);
		}

        /// <summary>  Displays a message box in a FDT compilant way. </summary>
		public MSGBOXBTN FdtMessageBox(string strText, MSGBOXTYPE msgBoxType, MSGBOXBTNGROUP msgBoxBtnGroup, MSGBOXBTN btnDefault, object defaultEditValue, out object resultEditValue)
		{
			return FdtMessageBox(_DTMModule.AssemblyName, strText, msgBoxType, msgBoxBtnGroup, btnDefault, defaultEditValue, out resultEditValue);
		}

        /// <summary>  Displays a message box in a FDT compilant way which allows the definition of an editable value. </summary>
		public MSGBOXBTN FdtMessageBox(string strCaption, string strText, MSGBOXTYPE msgBoxType, MSGBOXBTNGROUP msgBoxBtnGroup, MSGBOXBTN btnDefault, object defaultEditValue, out object resultEditValue)
		{
			// btnDefault is returned when no button is mapped or no dialog is shown.
			// resultEditValue stays the default unless the entered text converts successfully.
			MSGBOXBTN retVal = btnDefault;
            resultEditValue = defaultEditValue;
			if (defaultEditValue != null && _DTMModule.IsPrivateDialogEnabled)
			{
				PrivateUserForm dlg = new PrivateUserForm();

				// Each SetDialogData call passes three DialogResult slots, with None where the
				// group has no button. defaultIndex, from 1 to 3, names the slot of btnDefault, or
				// is 0 when btnDefault is not in the group. For example, the OK-only group places
				// OK in slot 2.
				int defaultIndex = 0;
				switch (msgBoxBtnGroup)
				{
					case MSGBOXBTNGROUP.CODE_BUTTONS_ABORT_RETRY_IGNORE:
						switch (btnDefault)
						{
							case MSGBOXBTN.CODE_BUTTON_ABORT:
								defaultIndex = 1;
								break;
							case MSGBOXBTN.CODE_BUTTON_RETRY:
								defaultIndex = 2;
								break;
							case MSGBOXBTN.CODE_BUTTON_IGNORE:
								defaultIndex = 3;
								break;
						}
						dlg.SetDialogData(strText, defaultEditValue.ToString(), DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore, defaultIndex);
						break;
					case MSGBOXBTNGROUP.CODE_BUTTONS_OK:
						if (btnDefault == MSGBOXBTN.CODE_BUTTON_OK)
							defaultIndex = 2;
						dlg.SetDialogData(strText, defaultEditValue.ToString(), DialogResult.None, DialogResult.OK, DialogResult.None, defaultIndex);
						break;
					case MSGBOXBTNGROUP.CODE_BUTTONS_OKCANCEL:
						switch (btnDefault)
						{
							case MSGBOXBTN.CODE_BUTTON_OK:
								defaultIndex = 1;
								break;
							case MSGBOXBTN.CODE_BUTTON_CANCEL:
								defaultIndex = 3;
								break;
						}
						dlg.SetDialogData(strText, defaultEditValue.ToString(), DialogResult.OK, DialogResult.None, DialogResult.Cancel, defaultIndex);
						break;
					case MSGBOXBTNGROUP.CODE_BUTTONS_RETRYCANCEL:
						switch (btnDefault)
						{
							case MSGBOXBTN.CODE_BUTTON_RETRY:
								defaultIndex = 1;
								break;
							case MSGBOXBTN.CODE_BUTTON_CANCEL:
								defaultIndex = 3;
								break;
						}
						dlg.SetDialogData(strText, defaultEditValue.ToString(), DialogResult.Retry, DialogResult.None, DialogResult.Cancel, defaultIndex);
						break;
					case MSGBOXBTNGROUP.CODE_BUTTONS_YESNO:
						switch (btnDefault)
						{
							case MSGBOXBTN.CODE_BUTTON_YES:
								defaultIndex = 1;
								break;
							case MSGBOXBTN.CODE_BUTTON_NO:
								defaultIndex = 3;
								break;
						}
						dlg.SetDialogData(strText, defaultEditValue.ToString(), DialogResult.Yes, DialogResult.None, DialogResult.No, defaultIndex);
						break;
					case MSGBOXBTNGROUP.CODE_BUTTONS_YESNOCANCEL:
						switch (btnDefault)
						{
							case MSGBOXBTN.CODE_BUTTON_YES:
								defaultIndex = 1;
								break;
							case MSGBOXBTN.CODE_BUTTON_NO:
								defaultIndex = 2;
								break;
							case MSGBOXBTN.CODE_BUTTON_CANCEL:
								defaultIndex = 3;
								break;
						}
						dlg.SetDialogData(strText, defaultEditValue.ToString(), DialogResult.Yes, DialogResult.No, DialogResult.Cancel, defaultIndex);
						break;
				}
                // The local form is captioned with the device name, not with strCaption.
                dlg.Text = _DTMModule.DtmDeviceName;
                bool bFinished = false;
                DialogResult returnValue = DialogResult.None;
                // Repeats until the entered text converts to the type of defaultEditValue. For
                // example, with a default of int 5 and the input "abc", Convert.ToInt32 throws,
                // the input is reset to "5" and the form is shown again. The conversion is
                // attempted whatever button was pressed, and types not listed leave
                // resultEditValue at the default.
                while (!bFinished)
                {
				    returnValue = dlg.ShowDialog();
                    bFinished = true;
				    dlg.ShowWarning(true);
                    try
                    {
                        if (defaultEditValue is byte)
                            resultEditValue = Convert.ToByte(dlg.GetDialogData());
                        else if (defaultEditValue is sbyte)
						    resultEditValue = Convert.ToSByte(dlg.GetDialogData());
					    else if (defaultEditValue is ushort)
						    resultEditValue = Convert.ToUInt16(dlg.GetDialogData());
					    else if (defaultEditValue is uint)
						    resultEditValue = Convert.ToUInt32(dlg.GetDialogData());
					    else if (defaultEditValue is ulong)
						    resultEditValue = Convert.ToUInt64(dlg.GetDialogData());
					    else if (defaultEditValue is short)
						    resultEditValue = Convert.ToInt16(dlg.GetDialogData());
					    else if (defaultEditValue is int)
						    resultEditValue = Convert.ToInt32(dlg.GetDialogData());
					    else if (defaultEditValue is long)
						    resultEditValue = Convert.ToInt64(dlg.GetDialogData());
					    else if (defaultEditValue is float)
						    resultEditValue = Convert.ToSingle(dlg.GetDialogData());
					    else if (defaultEditValue is double)
						    resultEditValue = Convert.ToDouble(dlg.GetDialogData());
					    else if (defaultEditValue is string)
						    resultEditValue = dlg.GetDialogData();
                    }
                    catch (Exception e)
                    {
                        _DTMModule.Tracer.Exception((int)TRACE_MODULE.TRACE_DTM, e);
                        dlg.SetInputData(defaultEditValue.ToString());
                        bFinished = false;
                    }
                }
				// DialogResult.None or any unlisted result leaves retVal at btnDefault.
				switch (returnValue)
				{
					case DialogResult.Abort:
						retVal = MSGBOXBTN.CODE_BUTTON_ABORT;
						break;
					case DialogResult.Cancel:
						retVal = MSGBOXBTN.CODE_BUTTON_CANCEL;
						break;
					case DialogResult.Ignore:
						retVal = MSGBOXBTN.CODE_BUTTON_IGNORE;
						break;
					case DialogResult.No:
						retVal = MSGBOXBTN.CODE_BUTTON_NO;
						break;
					case DialogResult.OK:
						retVal = MSGBOXBTN.CODE_BUTTON_OK;
						break;
					case DialogResult.Retry:
						retVal = MSGBOXBTN.CODE_BUTTON_RETRY;
						break;
					case DialogResult.Yes:
						retVal = MSGBOXBTN.CODE_BUTTON_YES;
						break;
				}
			}
			else if (_FdtDialog != null)
			{
				// The caption and the default edit value are escaped with SecurityElement.Escape
				// before they go into XML attributes.
				string strMessageXsdToSend = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
				strMessageXsdToSend += "<FDT xmlns=\"x-schema:FDTUserMessageSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">";
				strMessageXsdToSend += "<FDTUserMessage messageType=\"";
				// An unknown message type falls back to messageInformation, an unknown button
				// group to buttonsOk, and an unknown default button to buttonAbort.
				switch (msgBoxType)
				{
					case MSGBOXTYPE.CODE_BOX_EXCLAMATION:
						strMessageXsdToSend += "messageExclamation";
						break;
					case MSGBOXTYPE.CODE_BOX_INFORMATION:
						strMessageXsdToSend += "messageInformation";
						break;
					case MSGBOXTYPE.CODE_BOX_QUESTION:
						strMessageXsdToSend += "messageQuestion";
						break;
					case MSGBOXTYPE.CODE_BOX_STOP:
						strMessageXsdToSend += "messageStop";
						break;
					default:
						strMessageXsdToSend += "messageInformation";
						break;
				}
				strMessageXsdToSend += "\" ";
				strMessageXsdToSend += "messageButtons=\"";
				switch (msgBoxBtnGroup)
				{
					case MSGBOXBTNGROUP.CODE_BUTTONS_ABORT_RETRY_IGNORE:
						strMessageXsdToSend += "buttonsAbortRetryIgnore";
						break;
					case MSGBOXBTNGROUP.CODE_BUTTONS_OK:
						strMessageXsdToSend += "buttonsOk";
						break;
					case MSGBOXBTNGROUP.CODE_BUTTONS_OKCANCEL:
						strMessageXsdToSend += "buttonsOkCancel";
						break;
					case MSGBOXBTNGROUP.CODE_BUTTONS_RETRYCANCEL:
						strMessageXsdToSend += "buttonsRetryCancel";
						break;
					case MSGBOXBTNGROUP.CODE_BUTTONS_YESNO:
						strMessageXsdToSend += "buttonsYesNo";
						break;
					case MSGBOXBTNGROUP.CODE_BUTTONS_YESNOCANCEL:
						strMessageXsdToSend += "buttonsYesNoCancel";
						break;
					default:
						strMessageXsdToSend += "buttonsOk";
						break;
				}
				strMessageXsdToSend += "\" ";
				strMessageXsdToSend += "messageDefault=\"";
				switch (btnDefault)
				{
					case MSGBOXBTN.CODE_BUTTON_ABORT:
						strMessageXsdToSend += "buttonAbort";
						break;
					case MSGBOXBTN.CODE_BUTTON_RETRY:
						strMessageXsdToSend += "buttonRetry";
						break;
					case MSGBOXBTN.CODE_BUTTON_IGNORE:
						strMessageXsdToSend += "buttonIgnore";
						break;
					case MSGBOXBTN.CODE_BUTTON_OK:
						strMessageXsdToSend += "buttonOk";
						break;
					case MSGBOXBTN.CODE_BUTTON_CANCEL:
						strMessageXsdToSend += "buttonCancel";
						break;
					case MSGBOXBTN.CODE_BUTTON_YES:
						strMessageXsdToSend += "buttonYes";
						break;
					case MSGBOXBTN.CODE_BUTTON_NO:
						strMessageXsdToSend += "buttonNo";
						break;
					default:
						strMessageXsdToSend += "buttonAbort";
						break;
				}
				strMessageXsdToSend += "\" ";
				strMessageXsdToSend += "title=\"" + System.Security.SecurityElement.Escape(strCaption) + "\">";

			    strMessageXsdToSend += "<TextLine fdt:string=\""+ strText +"\"/>";

				// With an edit value, a DtmVariable named strUser carries its text to the frame.
				// The reply is read only for the pressed button, so on this path resultEditValue
				// stays the default.
				if (defaultEditValue != null)
				{
					strMessageXsdToSend += "<fdt:DtmVariable name=\"strUser\"" +
						   ">   <fdt:Value>     <fdt:Variant dataType=\"ascii\"" +
						   ">        <fdt:StringData string=\"Value\"/>     </fdt:Variant>   </fdt:Value>" +
						   "   <TextLine fdt:string=\"" + System.Security.SecurityElement.Escape(defaultEditValue.ToString()) + "\"/></fdt:DtmVariable>";
				}
                strMessageXsdToSend += "</FDTUserMessage> </FDT>";

				string strResult = _FdtDialog.UserDialog(_DTMModule.SystemTag, strMessageXsdToSend);

				XmlSeeker FdtCall = new XmlSeeker(strResult);
				System.Xml.XmlNode pFdtNode;
				pFdtNode = FdtCall.SelectSingleNode("//x:FDT/x:FDTUserMessage/@resultStatus");
				// A reply without resultStatus counts as ok. Any other status keeps btnDefault,
				// and an unknown resultMessage maps to Abort.
				if (pFdtNode == null || (pFdtNode != null && pFdtNode.Value == "ok"))
				{
					pFdtNode = FdtCall.SelectSingleNode("//x:FDT/x:FDTUserMessage/@resultMessage");
					if (pFdtNode != null)
					{
						switch (pFdtNode.Value)
						{
							case "buttonOk":
								retVal = MSGBOXBTN.CODE_BUTTON_OK;
								break;
							case "buttonCancel":
								retVal = MSGBOXBTN.CODE_BUTTON_CANCEL;
								break;
							case "buttonAbort":
								retVal = MSGBOXBTN.CODE_BUTTON_ABORT;
								break;
							case "buttonRetry":
								retVal = MSGBOXBTN.CODE_BUTTON_RETRY;
								break;
							case "buttonIgnore":
								retVal = MSGBOXBTN.CODE_BUTTON_IGNORE;
								break;
							case "buttonYes":
								retVal = MSGBOXBTN.CODE_BUTTON_YES;
								break;
							case "buttonNo":
								retVal = MSGBOXBTN.CODE_BUTTON_NO;
								break;
							default:
								retVal = MSGBOXBTN.CODE_BUTTON_ABORT;
								break;
						}
					}
				}
			}
			return retVal;
		}
	}

}
