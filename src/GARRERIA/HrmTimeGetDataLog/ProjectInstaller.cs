/*
 * Registers the service with Windows at install time. The constructor adds two installers: a
 * ServiceInstaller, whose name is read from this assembly's own App.config, and a
 * ServiceProcessInstaller, whose run account is an integer read from EmbeddedData. If the config
 * key is missing, ReadAppConfig throws, so installation stops instead of going ahead without a
 * service name.
 */
using System;
using Support;
using System.ComponentModel;

using System.Configuration.Install;
using System.ServiceProcess;


namespace GARRERIA.HrmTimeGetDataLog {
    // Run the installer
    [RunInstaller(true)]
    public class ProjectInstaller : Installer {
        private IContainer components;

        public ProjectInstaller() {
            InitializeComponent();
            Installers.Add(CreateServiceInstaller());
            Installers.Add(CreateServiceProcessInstaller());
        }

        private ServiceInstaller CreateServiceInstaller()
        {
            //Create a new instance of the class ServiceInstaller
            return new ServiceInstaller
            {
                //Get the name of the windows service from the App.Config file
                ServiceName = ReadAppConfig(StringTable.GetString(1))
            };
        }


        /// <summary>
        /// Method to read data from App.Config file
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        private string ReadAppConfig(string keyName) {
            // Opens the configuration that belongs to this assembly's file rather than the hosting
            // install process, so the key is looked up in the service's own config.
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetAssembly(typeof(ProjectInstaller)).Location);

            if (config.AppSettings.Settings[keyName] != null) {
                return config.AppSettings.Settings[keyName].Value;
            } else {
                // The exception message is a fixed prefix followed by the missing key name.
                throw new IndexOutOfRangeException(StringTable.GetString(24) + keyName);
            }

        }
        private ServiceProcessInstaller CreateServiceProcessInstaller() {
            return new ServiceProcessInstaller
            {
                Account = (ServiceAccount)EmbeddedData.ReadInt32(0)
            };
        }
        private void ServiceInstaller_AfterInstall(object sender, InstallEventArgs e) {

        }
        /// <summary>
        /// Disposes the components container only on an explicit dispose (disposing true), then
        /// always lets the base installer clean up.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if ( disposing ) {
                if ( components != null ) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
        }
    }
}
