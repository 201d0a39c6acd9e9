/*
 * Makes the service installable through RunInstaller. The designer code sets it to run as
 * LocalSystem, start automatically and be named BrireRen. After the standard install steps,
 * OnAfterInstall edits the service's registry key to add a bit to its Type value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Collections;


namespace com.TORDATRA.BrireRen
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        private System.ComponentModel.Container components = null;

        public ProjectInstaller()
            : base()
        {
            this.InitializeComponent();
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion
        /// <summary>
        /// change service type to Interactive
        /// </summary>
        /// <param name="savedState"></param>
        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
            // The key path is built from the installer's ServiceName and opened writable. Nothing
            // changes if the key or its Type value is missing.
            using (Microsoft.Win32.RegistryKey localKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + this.serviceInstaller1.ServiceName, true))
            if (localKey != null)
            {
                if (localKey.GetValue("Type") != null)
                {
                    // Existing type bits are kept and 0x100 is ORed in, the interactive flag the
                    // summary names. The cast expects the value to be stored as a DWORD.
                    localKey.SetValue("Type", ((int)localKey.GetValue("Type")) | 0x100);
                }
            }
        }
    }
}
