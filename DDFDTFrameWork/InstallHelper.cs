using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Runtime.InteropServices;

namespace DDFDTFrameWork
{
	/// <summary>
	/// </summary>
	[ComVisible(false)]
	[RunInstaller(true)]
	public class InstallHelper : Installer
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public InstallHelper() 
		{
		}

		/// <summary>
		/// Perform custom install processing.
		/// </summary>
		/// <param name="stateSaver">
		/// </param>
		public override void Install(IDictionary stateSaver)
		{	
			// The base install runs first; if COM registration then fails, the exception makes the
			// install fail.
			base.Install(stateSaver);

			RegistrationServices rs = new RegistrationServices();
			// SetCodeBase records the assembly path in the registry so COM clients can load the
			// assembly from its install location.
			if (!rs.RegisterAssembly(
				this.GetType().Assembly, AssemblyRegistrationFlags.SetCodeBase))
				throw new InstallException("Failed To Register for COM");
		}

		/// <summary>
		/// Perform custom uninstall processing.
		/// </summary>
		/// <param name="savedState">
		/// </param>
		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);

			RegistrationServices rs = new RegistrationServices();
			// A failed unregistration throws, so the uninstall fails.
			if (!rs.UnregisterAssembly(this.GetType().Assembly))
				throw new InstallException("Failed To Unregister for COM");
		}
	}
}
