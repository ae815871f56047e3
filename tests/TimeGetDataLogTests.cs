/*
 * Exercises the built service end to end. Each test copies the test output folder into a fresh
 * temporary folder, leaves hr_machine with two machines that are on, and empties
 * hr_calculate_timer_log. Start and stop tests launch the copy under mono-service, stop it with
 * SIGTERM, and then check the database rows and whether the error log appeared. Configuration
 * tests edit the copy's App.config first, then build the service's classes inside a new
 * application domain that reads that file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;
using Npgsql;
using Xunit;

namespace GARRERIA.HrmTimeGetDataLog.Tests
{
    /// <summary>
    /// Runs the built service from a copy of its folder, whose App.config a test may change,
    /// against the PostgreSQL database that App.config names, with two machines that are on.
    /// </summary>
    public class TimeGetDataLogTests : IDisposable
    {
        // The database's clock runs in a zone far from this machine's, so its time can be told apart.
        const string ServerZone = "Pacific/Kiritimati";
        static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["HrmDatabase"].ConnectionString;
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets its own random folder and its
        /// own copy of the binaries.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Process service;

        string LogFile => Path.Combine(folder, "HrmTimeGetDataLog.log");

        public TimeGetDataLogTests()
        {
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            // Leaves both machines on, so a test can see the service turn them off, and leaves no
            // log rows to upset Assert.Single.
            Query("DELETE FROM hr_calculate_timer_log; DELETE FROM hr_machine; "
                + "INSERT INTO hr_machine (machine_name, status) VALUES ('M1', true), ('M2', true)");
        }

        public void Dispose()
        {
            // A test that fails between StartService and StopService leaves the process running,
            // so it is killed here before its folder is deleted.
            if (service != null && !service.HasExited)
            {
                service.Kill();
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Start_MarksEveryMachineOff()
        {
            StartService();
            // Starting alone is expected to turn both seeded machines off, and a clean run writes
            // no error log.
            WaitFor(() => MachinesOn() == 0);
            StopService();
            Assert.False(File.Exists(LogFile));
        }

        [Theory]
        [InlineData("0")]
        [InlineData("1")]
        public void Stop_MarksMachinesOffAndLogsOneRowAtServerTime(string model)
        {
            // Both the model flag and the server time zone are set in the copy's config before
            // start, so the service reads them on launch.
            EditConfig(config =>
            {
                Setting(config, "Model").SetAttributeValue("value", model);
                Setting(config, "HrmDatabase").SetAttributeValue("connectionString", ConnectionString + ";Timezone=" + ServerZone);
            });
            StartService();
            WaitFor(() => MachinesOn() == 0);
            // Turns the machines back on, so a zero count after stop shows that the stop path
            // marked them off.
            Query("UPDATE hr_machine SET status = true");

            StopService();

            Assert.Equal(0L, MachinesOn());
            object[] row = Assert.Single(Query("SELECT start_time, end_time, LOCALTIMESTAMP, machine_name, ip, service_type FROM hr_calculate_timer_log"));
            DateTime start = (DateTime)row[0];
            Assert.Equal(start, row[1]);
            // The row's time must lie within a minute before the database's own LOCALTIMESTAMP,
            // read in the same zone, yet be over an hour from this machine's clock, so it was
            // taken from the database's clock.
            Assert.InRange(((DateTime)row[2] - start).TotalMinutes, 0, 1);
            Assert.True(Math.Abs((DateTime.Now - start).TotalHours) > 1, "the row holds this machine's clock");
            Assert.Equal(Environment.MachineName, row[3]);
            // RunHrmService picks an IPv4 address from this machine's interfaces, so the stored ip
            // must be one of the unicast addresses listed here.
            Assert.Contains(row[4], NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                .Select(unicast => unicast.Address.ToString()));
            Assert.Equal("Get_Data_Log", row[5]);
        }

        [Fact]
        public void Start_DatabaseDown_LogsTheFailureAndKeepsRunning()
        {
            // Port 1 makes every connection attempt fail. The test expects the failure to reach
            // the error log, the process to stay alive, and both machines to stay on because no
            // update could run.
            EditConfig(config => Setting(config, "HrmDatabase").SetAttributeValue("connectionString", ConnectionString + ";Port=1"));
            StartService();
            WaitFor(() => File.Exists(LogFile));
            Assert.False(service.HasExited);
            StopService();
            Assert.Equal(2L, MachinesOn());
        }

        /// <summary>
        /// "0" picks the old model and "1" the new one. A value such as "true" is expected to leave
        /// the old model chosen and to write an error log.
        /// </summary>
        [Theory]
        [InlineData("0", false, false)]
        [InlineData("1", true, false)]
        [InlineData("true", false, true)]
        public void ModelFlag_ChoosesTheModel(string model, bool newModel, bool logsError)
        {
            EditConfig(config => Setting(config, "Model").SetAttributeValue("value", model));
            // NewModel builds the service in a domain that reads the edited copy, so the flag is
            // parsed from that file.
            Assert.Equal(newModel, InServiceDomain().NewModel());
            Assert.Equal(logsError, File.Exists(LogFile));
        }

        [Fact]
        public void Installer_TakesTheServiceNameFromAppConfigAndTheAccountFromThePayload()
        {
            ServiceDriver driver = InServiceDomain();
            string serviceName = driver.ServiceName();
            // The installer's name must match the service's own name, and its account must be
            // LocalSystem. The expected name is read from the test process's own configuration.
            Assert.Equal(Tuple.Create(serviceName, ServiceAccount.LocalSystem), driver.Installer());
            Assert.Equal(ConfigurationManager.AppSettings["ServiceName"], serviceName);
        }

        [Fact]
        public void Installer_MissingServiceNameKey_RefusesNamingTheKey()
        {
            // Removing the appSettings entry must make the installer throw an
            // IndexOutOfRangeException whose message ends with the missing key's name.
            EditConfig(config => Setting(config, "ServiceName").Remove());
            IndexOutOfRangeException error = Assert.Throws<IndexOutOfRangeException>(() => InServiceDomain().Installer());
            Assert.EndsWith("ServiceName", error.Message);
        }

        /// <summary>
        /// Runs the service's classes in an application domain whose base and App.config are the copy's.
        /// </summary>
        public class ServiceDriver : MarshalByRefObject
        {
            public bool NewModel()
            {
                // Reflection reads the private _NewModelCalculate field of a freshly built
                // service. Building it in this domain makes its constructor read the copy's
                // config.
                return (bool)typeof(TimeGetDataLog).GetField("_NewModelCalculate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .GetValue(new TimeGetDataLog());
            }

            public string ServiceName()
            {
                return new TimeGetDataLog().ServiceName;
            }

            public Tuple<string, ServiceAccount> Installer()
            {
                ProjectInstaller installer = new ProjectInstaller();
                // The first installer must be the ServiceInstaller and the second the
                // ServiceProcessInstaller; any other order throws InvalidCastException.
                return Tuple.Create(((ServiceInstaller)installer.Installers[0]).ServiceName, ((ServiceProcessInstaller)installer.Installers[1]).Account);
            }
        }

        ServiceDriver InServiceDomain()
        {
            // ConfigurationManager loads a domain's config once, so a new domain per call is what
            // lets an edit made by EditConfig be seen.
            AppDomain domain = AppDomain.CreateDomain(folder, null, new AppDomainSetup
            {
                ApplicationBase = folder,
                ConfigurationFile = Path.Combine(folder, "HrmTimeGetDataLog.exe.config")
            });
            // ServiceDriver derives from MarshalByRefObject, so this returns a proxy and every
            // call on it runs inside the new domain.
            return (ServiceDriver)domain.CreateInstanceAndUnwrap(typeof(ServiceDriver).Assembly.FullName, typeof(ServiceDriver).FullName);
        }

        void EditConfig(Action<XDocument> edit)
        {
            string path = Path.Combine(folder, "HrmTimeGetDataLog.exe.config");
            XDocument config = XDocument.Load(path);
            edit(config);
            config.Save(path);
        }

        static XElement Setting(XDocument config, string name)
        {
            // Matches appSettings entries by key and connectionStrings entries by name. Single
            // throws if the name is absent or appears twice.
            return config.Descendants("add").Single(add => (string)add.Attribute("key") == name || (string)add.Attribute("name") == name);
        }

        void StartService()
        {
            // --no-daemon keeps mono-service in the foreground, so the returned Process is the
            // service host. The lock file and the working directory given by -d both lie inside
            // the copy.
            service = Run("mono-service", "--no-daemon -l:" + Path.Combine(folder, "service.lock") + " -d:" + folder + " " + Path.Combine(folder, "HrmTimeGetDataLog.exe"));
        }

        /// <summary>
        /// SIGTERM runs OnStop, as `kill` on the lock file's pid does. mono-service sets up its
        /// handler only after OnStart has returned, so the test gives it a second for that first.
        /// </summary>
        void StopService()
        {
            Thread.Sleep(1000);
            // Waits only for the kill command; the service itself then gets thirty seconds to
            // finish OnStop and exit.
            Run("kill", "-TERM " + service.Id).WaitForExit();
            Assert.True(service.WaitForExit(30000));
        }

        static Process Run(string fileName, string arguments)
        {
            return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls every 100 ms for up to 300 tries, about 30 seconds. The final check asserts,
            // so a timeout fails the test.
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        static long MachinesOn()
        {
            // count(*) is a bigint, which Npgsql returns as long.
            return (long)Query("SELECT count(*) FROM hr_machine WHERE status")[0][0];
        }

        static List<object[]> Query(string sql)
        {
            // Uses the same Timezone that the stop test gives the service, so LOCALTIMESTAMP here
            // can be compared with the times the service stored.
            using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString + ";Timezone=" + ServerZone))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    return rows;
                }
            }
        }
    }
}
