using System;

using ZenbeFen.Tracer;

namespace CyleNor
{
    /// <summary>
    /// The base class for all DTM components.
    /// </summary>
    public abstract class BaseComponent : IComponent
    {
        /// <summary>
        /// These stay null until InitializeComponent runs. After a confirmed release the three
        /// modules are null again, but the tracer is kept.
        /// </summary>
        private CWBaseDTM _DTMModule;
        private CWBaseComm _CommModule;
        private CWBaseBusinessObject _BOModule;
        private CWTracer _Tracer;

        /// <summary>
        /// Returns the ancestor DTM module.
        /// </summary>
        protected CWBaseDTM DTMModule
        {
            get
            {
                return _DTMModule;
            }
        }

        /// <summary>
        /// Returns the ancestor Comm module.
        /// </summary>
        protected CWBaseComm CommModule
        {
            get
            {
                return _CommModule;
            }
        }

        /// <summary>
        /// Returns the ancestor Business-Object module.
        /// </summary>
        protected CWBaseBusinessObject BOModule
        {
            get
            {
                return _BOModule;
            }
        }

        /// <summary>
        /// Returns the tracer object.
        /// </summary>
        protected CWTracer Tracer
        {
            get
            {
                return _Tracer;
            }
        }
        public BaseComponent()
        {
        }

        /// <summary>
        /// Part of the ADK implementation.
        /// Cannot be called by the user!
        /// </summary>
        public void InitializeComponent(CWBaseDTM DTMModule, CWBaseComm CommModule, CWBaseBusinessObject BOModule, CWTracer Tracer)
        {
            _DTMModule = DTMModule;
            _CommModule = CommModule;
            _BOModule = BOModule;
            _Tracer = Tracer;
            try
            {
                OnInitialized();
            }
            catch (Exception ex)
            {
                Tracer.Exception(TRACE_MODULE.TRACE_COMPONENT, ex);
            }
        }

        /// <summary>
        /// Part of the ADK implementation.
        /// Cannot be called by the user!
        /// </summary>
        public bool ReleaseComponent()
        {
            // Starts false, so an OnRelease that throws counts as a refused release.
            bool fRes = false;
            // An exception from OnRelease is traced and swallowed, so the caller only ever sees
            // false.
            try
            {
                
                fRes = OnRelease();
            }
            catch(Exception ex)
            {
                Tracer.Exception(TRACE_MODULE.TRACE_COMPONENT, ex);
            }
            // Only a confirmed release drops the module references. A refusal leaves the component
            // as it was, so the release can be requested again.
            if (fRes)
            {
                _DTMModule = null;
                _CommModule = null;
                _BOModule = null;
            }
            return fRes;
        }

        /// <summary>
        /// Override this method to receive an
        /// event that the component was successfuly
        /// initialized.
        /// </summary>
        protected virtual void OnInitialized()
        {
        }

        /// <summary>
        /// Override this method to receive an
        /// event that the component is about to be released.
        /// Return true to confirm the release.
        /// </summary>
        protected virtual bool OnRelease()
        {
            // The default confirms, so a component that does not override this is always released.
            return true;
        }
   }
}
