/*
 * Holds the appearance settings of a license status banner and hands them in one call to a GUI
 * license interface. The owning DTM is passed to the constructor. GUILicense is write-only and
 * must be set before SetLicenseStatus; without it, that method only performs the vendor
 * substitution. Properties can be changed at any time, and each SetLicenseStatus call sends the
 * current values. Release clears both references, so after Dispose or finalization
 * SetLicenseStatus does nothing.
 */
using System;
using System.Drawing;

namespace CyleNor
{
    public class CLicenseStatus : IDisposable
    {
        #region Constants
        /// <summary>
        /// Height and text position use -1 as a special value, which is passed through unchanged to
        /// the GUI interface.
        /// </summary>
        private const int _ciDefaultDynamicHeight = -1;
        private const int _ciCenteredTextXPos = -1;
        private const int _ciLeftTextXPos = 70;
        private const string _strDefaultText = @"The text for the license status not defined!";
        private const string _strDefaulFontName = @"Tahoma";
        private const int _ciDefaultFontHeight = 14;
        private const string _cstrVendorPatternToReplace = @"[VENDOR]";
        #endregion

        #region Attributes
        private CyleNor.CWBaseDTM _DTMModule = null;
        private CWBASEINTERFACESLib.ICWGUILicense _GUILicense = null;
        private bool _bShowStatus = false;		// show the license status dialog
        private bool _bUseExternBitmap = false;			// use an external image file for the status
        private int _iHeight = _ciDefaultDynamicHeight;					// -1 means the height is set dynamically
        private string _strImagePath = null;
        private int _iTextXPos = _ciLeftTextXPos;			// -1 means, the text appears centered in the space
        private string _strText = _strDefaultText;
        /// <summary>
        /// The colors are sent to the GUI interface as separate red, green and blue components.
        /// </summary>
        private System.Drawing.Color _ColorFg = Color.FromArgb(195, 1, 1);
        private System.Drawing.Color _ColorBg = Color.FromArgb(255, 237, 118);
        private string _strFontName = _strDefaulFontName;
        private int _iFontHeight = _ciDefaultFontHeight;
        private bool _bBoldFont = false;
        private bool _bItalicFont = false;
        private bool _bExecutedDispose = false;
        #endregion
        #region Constructor/Destructor

        public CLicenseStatus(CWBaseDTM DTMModule)
        {
            _DTMModule = DTMModule;
        }
        public void Dispose()
        {
            // Only the first Dispose runs Release; finalization is suppressed when Release
            // succeeds.
            if (!_bExecutedDispose)
            {
                _bExecutedDispose = true;
                if (Release(true))
                    GC.SuppressFinalize(this);
            }
        }

        ~CLicenseStatus()
        {
            Release(false);
        }

        /// <summary>
        /// Used by Dispose and Destructor
        /// </summary>
        /// <param name="bCalledFromDispose"></param>
        /// <returns></returns>
        private bool Release(bool bCalledFromDispose)
        {
            bool bReturnValue = false;
            try
            {
                // The Dispose and finalizer paths do the same work here: both references are
                // dropped, and nothing is released on the GUI side.
                _GUILicense = null;
                _DTMModule = null;
                bReturnValue = true;
            }
            catch
            {
                bReturnValue = false;
            }

            return bReturnValue;
        }
        #endregion
        #region Properties

        public CWBASEINTERFACESLib.ICWGUILicense GUILicense
        {
            set
            {
                _GUILicense = value;
            }
        }

        public bool ShowStatus
        {
            get
            {
                return _bShowStatus;
            }
            set
            {
                _bShowStatus = value;
            }
        }
        public bool UseExternBitmap
        {
            get
            {
                return _bUseExternBitmap;
            }
            set
            {
                _bUseExternBitmap = value;
            }
        }

        public int Height
        {
            get
            {
                return _iHeight;
            }
            set
            {
                _iHeight = value;
            }
        }

        public string ImagePath
        {
            get
            {
                return _strImagePath;
            }
            set
            {
                _strImagePath = value;
            }
        }

        public int TextXPos
        {
            get
            {
                return _iTextXPos;
            }
            set
            {
                _iTextXPos = value;
            }
        }

        public string Text
        {
            get
            {
                return _strText;
            }
            set
            {
                // Null falls back to the default text, so _strText is never null and the Replace
                // in SetLicenseStatus always has a string to work on.
                _strText = (value == null ? _strDefaultText : value);
            }
        }

        public System.Drawing.Color ColorFg
        {
            get
            {
                return _ColorFg;
            }
            set
            {
                _ColorFg = value;

            }
        }

        public System.Drawing.Color ColorBg
        {
            get
            {
                return _ColorBg;
            }
            set
            {
                _ColorBg = value;
            }
        }

        public string FontName
        {
            get
            {
                return _strFontName;
            }
            set
            {
                _strFontName = value;
            }
        }

        public int FontHeight
        {
            get
            {
                return _iFontHeight;

            }
            set
            {
                _iFontHeight = value;
            }
        }

        public bool BoldFont
        {
            get
            {
                return _bBoldFont;
            }
            set
            {
                _bBoldFont = value;
            }
        }

        public bool ItalicFont
        {
            get
            {
                return _bItalicFont;
            }
            set
            {
                _bItalicFont = value;
            }
        }
        #endregion
        #region Public Methods

        public void SetLicenseStatus()
        {
            if (_DTMModule != null)
            {
                // Replaces the pattern in the stored text itself, so after the first call the
                // pattern is gone and later calls keep the first vendor value; e.g. "Licensed by
                // [VENDOR]" with vendor V becomes "Licensed by V".
                _strText = _strText.Replace(_cstrVendorPatternToReplace, _DTMModule.Parameter.Vendor);

                if (_GUILicense != null)
                {
                    try
                    {
                        // Sends all settings at once, in this order: show flag, height, bitmap
                        // flag, image path, text position, text, foreground RGB, background RGB,
                        // font name, font height, bold, italic.
                        _GUILicense.SetLicenseStatus(_bShowStatus, _iHeight, _bUseExternBitmap, _strImagePath,
                            _iTextXPos, _strText, _ColorFg.R, _ColorFg.G, _ColorFg.B,
                            _ColorBg.R, _ColorBg.G, _ColorBg.B,
                            _strFontName, _iFontHeight, _bBoldFont, _bItalicFont);
                    }
                    catch (Exception Exc)
                    {
                        // Exceptions from the GUI side are traced under the GUI module and not
                        // rethrown.
                        if (_DTMModule != null && _DTMModule.Tracer != null)
                            _DTMModule.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.CWDTM_GUI, "Exception within handling of SetLicenseStatus", Exc);
                    }
                }
            }
        }

        #endregion
    }
}
