/*
 * Windows service that picks one of two device-connection models from an app setting and calls
 * UpdateStatusOfMachine_Off_OnStop through it when it starts and again when it stops. On stop it
 * also writes a timer log entry stamped with server time. The GARRERIAMain object built in the
 * constructor is shared by every step: it supplies error logging, user info and the server clock.
 * OnStop uses only the object that OnStart created for the same branch, so the flag must read the
 * same at stop as it did at start.
 */
using System;
using System.ComponentModel;
using System.Configuration;

using System.ServiceProcess;
using System.Text;
using GARRERIA.Base.Systems;
using GARRERIA.Base.Utilities;
using GARRERIA.HRMBusiness.TimeKeeping;
using Support;

namespace GARRERIA.HrmTimeGetDataLog
{
    public class TimeGetDataLog : ServiceBase
    {
        /// <summary>
        /// Shared context created once in the constructor and used by OnStart, OnStop and every
        /// error handler.
        /// </summary>
        GARRERIAMain GARRERIAMain;
        /// <summary>
        /// Stays false unless the setting parses, so a missing or unparsable value selects the old
        /// model.
        /// </summary>
        bool _NewModelCalculate;
        Device_Remote_Connections objDevice_Remote_Connections;
         Device_Remote_Connections_New objDevice_Remote_New;
        private IContainer components;

        /// <summary>
        /// Any failure in setup is logged rather than thrown, so the service object is still
        /// created. A failure before GARRERIAMain is assigned has nowhere to be logged, so it is
        /// thrown as it is.
        /// </summary>
        public TimeGetDataLog()
        {
            try
            {
                // This name is overwritten shortly after by InitializeComponent, which assigns a
                // different table entry; the later assignment is the one that remains.
                this.ServiceName  = StringTable.GetString(361);
                // Create GARRERIA Main Object
                GARRERIAMain = new GARRERIAMain();
                GARRERIAMain.RunHrmService();

                InitializeComponent();

                try
                {
                    // The setting goes through Int16 before Boolean: "1" gives true, "0" gives
                    // false, and any other number is true. A missing key gives null, which
                    // converts to 0 and so false. Text such as "true" throws FormatException,
                    // which is logged below and leaves the flag false.
                    _NewModelCalculate = Convert.ToBoolean(Convert.ToInt16(ConfigurationSettings.AppSettings[StringTable.GetString(412)]));
                }
                catch (Exception ex)
                {
                    GARRERIAMain.ExceptionManager.LogError(StringTable.GetString(425) + ex.Message);
                }
            }
            catch (Exception exSub)
            {
                //Log Error
                if (GARRERIAMain == null) throw;
                // Any setup failure after GARRERIAMain exists is logged here, so the service
                // object is still returned, possibly only half initialized.
                GARRERIAMain.ExceptionManager.LogError(StringTable.GetString(484) + exSub.Message);
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                    // Only one of the two connection fields is assigned; the other stays null for
                    // the life of the service.
                    if (_NewModelCalculate == true)
                    {
                        //Mô hình mới
                        objDevice_Remote_New = new Device_Remote_Connections_New(GARRERIAMain);
                        objDevice_Remote_New.UpdateStatusOfMachine_Off_OnStop();
                    }
                    else
                    {
                        //Mô hình cũ
                        objDevice_Remote_Connections = new Device_Remote_Connections(GARRERIAMain);
                        objDevice_Remote_Connections.UpdateStatusOfMachine_Off_OnStop();
                    }
            }
            catch (GARRERIAException ex)
            {
                //Log Error
                GARRERIAMain.ExceptionManager.LogError(StringTable.GetString(135) + ex.Message);
            }


        }
        protected override void OnStop()
        {
            try
            {
                // If OnStart failed before assigning the branch's object, the field is null and
                // the resulting NullReferenceException is caught by the general handler below and
                // logged.
                if (_NewModelCalculate == true)
                {
                    //Mô hình mới
                    objDevice_Remote_New.UpdateStatusOfMachine_Off_OnStop();

                    // The same server time is passed as both the start and the end of the log
                    // entry.
                    DateTime CurrentDate = Functions.GetDateTimeServer(GARRERIAMain);

                    // The new model calls a static Logging that takes GARRERIAMain, while the old
                    // model below calls Logging on the connection object's own log member.
                    Hr_Calculate_Timer_Log.Logging(GARRERIAMain, CurrentDate, CurrentDate, GARRERIAMain.UserInfo.ClientMachineName, GARRERIAMain.UserInfo.ClientIP
                        , StringTable.GetString(208)
                        , StringTable.GetString(225)
                        , StringTable.GetString(250)
                        , Service_Type.Get_Data_Log);
                }
                else
                {
                    //Mô hình cũ
                    objDevice_Remote_Connections.UpdateStatusOfMachine_Off_OnStop();
                    DateTime CurrentDate = Functions.GetDateTimeServer(GARRERIAMain);

                    objDevice_Remote_Connections.mHr_Calculate_Timer_Log.Logging(CurrentDate, CurrentDate, GARRERIAMain.UserInfo.ClientMachineName, GARRERIAMain.UserInfo.ClientIP
                        , StringTable.GetString(208)
                        , StringTable.GetString(225)
                        , StringTable.GetString(250)
                        , Service_Type.Get_Data_Log);
                }
            }
            catch (Exception ex)
            {
                GARRERIAMain.ExceptionManager.LogError(StringTable.GetString(275) + ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases, and sets the final ServiceName.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = StringTable.GetString(344);
        }
    }
}
