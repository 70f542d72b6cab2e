/*
 * Hooks COM registration into installer runs. Installing registers the assembly that contains this
 * installer type and records its code base. Uninstalling removes that registration. Either run
 * fails if the registration step reports failure.
 */
using System.Collections;
using Microsoft.Win32;
using System.Reflection;
using System.ComponentModel;
using System.Configuration.Install;
using System.Runtime.InteropServices;

namespace PrisaLio
{
    [ComVisible(false)]
    [RunInstaller(true)]
    public class CInstallHelper : Installer
    {
	    public CInstallHelper()
	    {
	    }

	    public override void Install(IDictionary stateSaver)
	    {
		    // The base step runs first, so a COM failure afterwards throws an InstallException and
		    // the installer framework treats the whole run as failed.
		    base.Install(stateSaver);
            RegistrationServices regService = new RegistrationServices();
            // SetCodeBase records the assembly's file path, so COM clients can load it from its
            // install folder and not only from the global assembly cache.
            if (!regService.RegisterAssembly(base.GetType().Assembly, AssemblyRegistrationFlags.SetCodeBase))
            {
                throw new InstallException("Failed To Register for COM");
            }
	    }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            RegistrationServices regService = new RegistrationServices();
            if (!regService.UnregisterAssembly(base.GetType().Assembly))
            {
                throw new InstallException("Failed To Unregister for COM");
            }
        }
    }
}
