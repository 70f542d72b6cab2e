/*
 * Drives the SDK progress bar for a database's module from a percent range and a step counter.
 * Start, Set and the RangeStart overloads set the bottom and top percent and the step count.
 * RangePosition and RangeStep move within the range, and Stop hides the bar. Each ends in
 * ProgressCall, which computes the percent and calls the SDK only when the text or the value
 * differs from the last call.
 */
namespace DeviceDriver
{
	/// <summary>
	/// Summary description for CProgress.
	/// </summary>
	public class CProgress
	{
		internal const int _ciPercent = 100;

		private CDataBase _db = null;

		public CProgress(CDataBase dataBase)
		{
			_db = dataBase;
		}

		private string _sProgressText				= string.Empty;
		private int _iProgressPercentBottom			= 0;
		private int _iProgressPercentTop			= 0;
		
		private int _iProgressCounter				= 0;
		private int _iProgressCounterSteps			= 0;

		private string _sProgressLastText			= null;
		private short _shProgressLastValue			= _ciPercent;

		public void Start(string sText)
		{
			_iProgressPercentBottom		= 1;
			_sProgressText				= sText;
			ProgressCall(false);
		}
		public void Set(int iPercent)
		{
			_iProgressPercentBottom		= iPercent;
			_iProgressPercentTop		= iPercent;
			_iProgressCounterSteps		= 0;
			_iProgressCounter			= 0;
			ProgressCall(false);
		}
		//--------
		public void RangeStart(int iBottom, int iTop, int iSteps)
		{
			_iProgressPercentBottom		= iBottom;
			_iProgressPercentTop		= iTop;
			_iProgressCounterSteps		= iSteps;
			_iProgressCounter			= 0;
			ProgressCall(false);
		}
		/// <summary>
		/// Keeps the current bottom, so the new range starts from the bottom left by the previous
		/// Start, Set or RangeStart.
		/// </summary>
		public void RangeStart(int iTop, int iSteps)
		{
			_iProgressPercentTop		= iTop;
			_iProgressCounterSteps		= iSteps;
			_iProgressCounter			= 0;
			ProgressCall(false);
		}
		public void RangePosition(int iCounter)
		{
			_iProgressCounter			= iCounter;
			// Clamping keeps the counter at or below the step count, so a positive counter implies
			// a positive step count and ProgressCall never divides by zero.
			if (_iProgressCounter > _iProgressCounterSteps)
			{
				_iProgressCounter		= _iProgressCounterSteps;
			}
			ProgressCall(false);
		}
		public void RangeStep()
		{
			if (++_iProgressCounter > _iProgressCounterSteps)
			{
				_iProgressCounter		= _iProgressCounterSteps;
			}
			ProgressCall(false);
		}
		//--------
		public void Stop()
		{
			// Bottom becomes 101 and top 0, which puts the computed percent out of range and hides
			// the bar.
			_iProgressPercentBottom		= _ciPercent;
			_iProgressPercentTop		= 0;
			++_iProgressPercentBottom;
			ProgressCall(false);
		}

		public void ProgressRecall()
		{
			ProgressCall(true);
		}

		//--------
		// hardcore call
		//--------
		private void ProgressCall(bool bForce)
		{
			//----
			// calc sum of process range
			int iSum		= _iProgressPercentTop - _iProgressPercentBottom -1;
			int iValue		= 0;

			// The range leaves one point below top unused. Example: bottom 10, top 50, 4 steps,
			// counter 2: sum 39, then 100*2/4 = 50, then 50*39/100 = 19 in integer math, so 29
			// percent. Set makes top equal to bottom, so the sum is -1 and the bottom itself is
			// shown.
			if ((iSum >0) && (_iProgressCounter>0))
			{
				iValue	= _ciPercent * _iProgressCounter / _iProgressCounterSteps;
				iValue	= iValue * iSum / _ciPercent;
			}

			int iPercent	= _iProgressPercentBottom + iValue;
			// 101 marks a value out of range; it is cached like any other value and later sent as
			// 0 with the bar hidden.
			short shPercent = _ciPercent + 1;
			if ((iPercent >=0) && (iPercent <= _ciPercent))
			{
				shPercent = (short) iPercent;
			}

			CDataBase db = _db;
			if (db != null)
			{
				SDKTYPELIBLib.ISDKManager sdk = db.SDKManager;
				if (sdk != null)
				{
					// ProgressRecall passes bForce so that an unchanged state is sent again.
					if (_sProgressLastText != _sProgressText ||
						_shProgressLastValue != shPercent ||
						bForce)
					{
						_sProgressLastText = _sProgressText;
						_shProgressLastValue = shPercent;

						bool bVisible = (shPercent >= 0) &&
							!(shPercent > _ciPercent);

						if (!bVisible)
						{
							shPercent = 0;
						}
						(sdk as SDKTYPELIBLib.ISDKUserInteraction).ProgressBar(db.ModuleID,
							CAttrVarLabel.LangText(_sProgressText, db.LanguageId),
							shPercent,
							bVisible);
					}
				}
			}
		}
	}
}
