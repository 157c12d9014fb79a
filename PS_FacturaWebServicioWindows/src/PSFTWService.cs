using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using LorroRo;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace PS_FacturaWebServicioWindows
{
    /// <summary>
    /// Runs a one-second System.Threading.Timer. Each tick reloads the schedule from
    /// tblServiciosElec, fires uploads at each interval boundary of the day, and sends the activity
    /// records every iLocal_TIMER_BITACORA ticks.
    /// </summary>
    public class PSFTWService : ServiceBase
    {
        private IContainer components = null;
        private System.Windows.Forms.Timer tmrWindowsService;
        // The setting CarpetaLogFacturaWeb, where given, names the log folder (FacturaElectronica8 and FacturacionWeb read it too).
        private string strPath = ConfigurationSettings.AppSettings["CarpetaLogFacturaWeb"] ?? @"C:\temp\PSFTWService";
        private string fileNameLog = string.Empty;
        private FacturaElectronica8 psFac = null;
       
        private System.Threading.Timer IntervalTimer;

        private string _conectionString = string.Empty; 
       
        private clsBaseDatos clsConexion = new clsBaseDatos();
        private String strFACTWEB_ACTIVO = "0";
        private String strFACTWEB_TIMER = "60";

       
        private bool boolRunning = false;

        private bool boolRunningBitacora = false;
        private int iLocal_TIMER_SECONDS = 0;
        private int iLocal_TIMER_BITACORA = 60;

        private String strDB_ACTIVO = "0";
        private String strDB_TIMER = "60";

        // The tickets' pre-invoices are CFDI 4.0 (FacturaElectronica8 "v4": CFDiBuilderV4).
        private const String strVersionCFDi = "v4";

        public PSFTWService()
        {   
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmrWindowsService = new System.Windows.Forms.Timer(this.components);
            this.tmrWindowsService.Interval = 10000;
            this.tmrWindowsService.Tag = "10 Segundos";
            this.tmrWindowsService.Tick += new EventHandler(this.tmrServicioWindows_Tick);

            ServiceName = "Service1";
        }

        #endregion


        // When the Windows service starts a one-second timer is set
        // that checks the configuration and triggers the service events
        protected override void OnStart(string[] args)
        {
            if (!Directory.Exists(strPath))
                Directory.CreateDirectory(strPath);

            // The first tick comes one second after start and then one every second. Callbacks run
            // on pool threads and can overlap, which is why the tick checks its busy flags.
            TimeSpan span2 = new TimeSpan(0, 0, 0, 1);
               IntervalTimer = new System.Threading.Timer(IntervalTimer_Elapsed, null, span2, span2); 

            // There is one log per day, named Events_ followed by the date as yyyyMMdd. The name
            // is rebuilt before each write so that writes after midnight go to the new day's file.
            fileNameLog = strPath + "\\Events_" + DateTime.Now.ToString("yyyyMMdd") + ".TXT";
            File.AppendAllText(fileNameLog, "OnStart: " + DateTime.Now.ToString("HH:mm:ss") + Environment.NewLine);
            Stablish_ObjFact();
        }

        void Stablish_ObjFact()
        {
            // AppSettings must hold "DSN". A missing key throws NullReferenceException here,
            // inside OnStart.
            File.AppendAllText(fileNameLog, "DSN=:" + ConfigurationSettings.AppSettings["DSN"].ToString() + "_" + DateTime.Now.ToString("HH:mm:ss") + Environment.NewLine);
                       _conectionString = "DSN=" + ConfigurationSettings.AppSettings["DSN"].ToString();
            psFac = new FacturaElectronica8(_conectionString, "");
        }

        protected override void OnStop()
        {
            // Change(-1, -1) stops further callbacks before the timer is disposed.
            IntervalTimer.Change(-1, -1);
            IntervalTimer.Dispose();
            IntervalTimer = null;
            fileNameLog = strPath + "\\Events_" + DateTime.Now.ToString("yyyyMMdd") + ".TXT";
            File.AppendAllText(fileNameLog, "OnStop: " + DateTime.Now.ToString("HH:mm:ss") + Environment.NewLine);
          
        }


        private void IntervalTimer_Elapsed(Object state)
        {
            // An error of a tick is logged, as the upload's are: on this pool thread it would end the service.
            try
            {
                tmrServicioWindows_Tick(null, null);
            }
            catch (Exception ex)
            {
                fileNameLog = strPath + "\\Events_" + DateTime.Now.ToString("yyyyMMdd") + ".TXT";
                File.AppendAllText(fileNameLog, "  Error no controlado: " + DateTime.Now.ToString("HH:mm:ss") + Environment.NewLine
                    + ex.Message + Environment.NewLine
                    + "-------" + Environment.NewLine
                    + ex.StackTrace + Environment.NewLine);
            }
        }

        /// <summary>
        /// Runs one tick on the caller's thread, under the same busy-flag guards.
        /// </summary>
        public void ThrowTimerEvent()
        {
            tmrServicioWindows_Tick(null, null);
        }
        
       // When event is raised do  the next methods
       // 1. Find change in Time Timer Event from Database
       // 2. If change is foud it set the time in the windows service timer
       // 3. Every iLocal_TIMER_BITACORA ticks the pending log is sent
        private void tmrServicioWindows_Tick(object sender, EventArgs e)
        {
            bool boolReturn;

            // A tick is skipped while an earlier tick is still uploading or still sending the
            // activity records.
            if (boolRunningBitacora)
                return;

            if (boolRunning)
                return;

            boolRunning = true;
            // The busy flags are cleared even when a step throws, so later ticks still run.
            try
            {
                // Find changes in table tblServiciosElec
                if (FindChangeInServiceConfigurationAndTrigger())
                {
                    TriggerServiceEvent();
                }
                else
                {
                    // When the service is switched off or the timer is "0", the schedule falls back to
                    // a 180-minute interval, so uploads still run.
                    strFACTWEB_TIMER = "180"; 
                    TriggerServiceEvent();
                }
            }
            finally
            {
                boolRunning = false;
            }

            // This counts ticks, not seconds. With a one-second timer and a limit of 60, the
            // records go out roughly once a minute, plus the time the ticks take.
            iLocal_TIMER_SECONDS++;
            if (!boolRunningBitacora) { 
                if(iLocal_TIMER_SECONDS >= iLocal_TIMER_BITACORA)
                {
                    boolRunningBitacora = true;
                    iLocal_TIMER_SECONDS = 0;
                    try
                    {
                        if(psFac == null)
                            Stablish_ObjFact();

                        // Bitacora pendiente por enviar
                        boolReturn = psFac.EnviarBitacora_FacturaWeb(strVersionCFDi);

                        // Services
                        psFac.WindowsService_TriggerDownload(); 
                    }
                    finally
                    {
                        boolRunningBitacora = false;
                    }

                }
                    

            }


        }

        private bool FindChangeInServiceConfigurationAndTrigger()
        {
            DataTable tableReturn = clsConexion.datatableBD("SELECT FACTWEB_ACTIVO, FACTWEB_TIMER FROM tblServiciosElec;");

            // If the table is empty, the previous values stay in force.
            if (tableReturn.Rows.Count > 0)
            {
                strDB_ACTIVO = tableReturn.Rows[0]["FACTWEB_ACTIVO"].ToString();
                String strTIMER_Leido = tableReturn.Rows[0]["FACTWEB_TIMER"].ToString();
                strFACTWEB_ACTIVO = strDB_ACTIVO;

                // The list of passed moments is rebuilt only when the interval in the database changes
                // (not when the tick replaced it with the 180-minute fallback).
                if (strDB_TIMER != strTIMER_Leido)
                {
                    strDB_TIMER = strTIMER_Leido;
                    ClearListOfTriggerMomentsByDay();
                }
                strFACTWEB_TIMER = strDB_TIMER;
                

            }

            // Returns true only when neither value is exactly "0". Any other text, including an
            // empty string, counts as on.
            if ((strFACTWEB_ACTIVO.Equals("0") ? 0 : 1) * (strFACTWEB_TIMER.Equals("0") ? 0 : 1) == 1)
                return true;
            else
                return false;

        }


        private List<DateTime> listOfTriggerMomentsByDay = new List<DateTime>();


        #region Trigger Event Using Timers is Developed here

        // Clean the list of DateTime if DataBase has set configuration
        private void ClearListOfTriggerMomentsByDay()
        {
            listOfTriggerMomentsByDay.Clear();
        }

       
        // Verify the dates for trigger events
        // If a moment of the day already passed and is not included in the list then Add it
        // and trigger the event when it is within the last interval
        private void TriggerServiceEvent()
        {
            // Walks the day from midnight in steps of strFACTWEB_TIMER minutes. A moment that has
            // passed and is not yet recorded is added, but the upload fires only if now is within
            // about half a minute after it. Convert.ToInt32 rounds the elapsed minutes. Example
            // with 60: the step starts at 02:00 and the moment is 03:00. At 03:00:20 the elapsed
            // 60.33 rounds to 60 and the upload fires. At 03:00:40 it rounds to 61 and the moment
            // is only recorded. After a restart, earlier moments are therefore recorded without
            // firing.
            DateTime dia = DateTime.Today;
            DateTime diaManana = DateTime.Today.AddDays(1);
            DateTime dtNow = DateTime.Now;

            if (listOfTriggerMomentsByDay.Count > 0)
            {
                // Entry 0 is always that day's midnight. A different day of the month starts a new
                // list.
                if (listOfTriggerMomentsByDay[0].Day != dia.Day)
                {
                    ClearListOfTriggerMomentsByDay();
                }
            }

            if (listOfTriggerMomentsByDay.Count.Equals(0))
            {
                listOfTriggerMomentsByDay.Add(dia);
            }

            while (dia < diaManana)
            {
                // A non-numeric interval throws FormatException. "0" never arrives here, because
                // the tick replaces it with 180.
                DateTime _dateTimeVal = dia.AddMinutes( Convert.ToInt32(strFACTWEB_TIMER) );

                if ( !listOfTriggerMomentsByDay.Contains(_dateTimeVal) )
                {
                    if (dtNow > _dateTimeVal)
                    {
                        listOfTriggerMomentsByDay.Add(_dateTimeVal);

                        int iTimeLoaded = Convert.ToInt32( (dtNow - dia).TotalMinutes );

                        if ( iTimeLoaded <= Convert.ToInt32(strFACTWEB_TIMER) )
                        {
                            Trigger_UploadDownload();
                        }

                    }

                }

               
                dia = _dateTimeVal;

            }
        }


        #endregion

        // Developer Event 
        private void Trigger_UploadDownload()
        {
            DoActionsOfUploadAndDownload();
        }

        // Show the list moments if event are not triggered
        private void ShowListOfMoments()
        {
            string strMessage = string.Empty;
            foreach ( var item in listOfTriggerMomentsByDay ) 
                strMessage += item.ToString() + Environment.NewLine;

            MessageBox.Show(strMessage);
        }


        #region Venta, Devoluciones y Ajustes
        
        // Here the service try to send or to update invoices for the las date time by Days
        private void DoActionsOfUploadAndDownload()
        {
            // Delete the LOG file that pass certains time 
            fileNameLog = strPath + "\\Events_" + DateTime.Now.ToString("yyyyMMdd") + ".TXT";
            File.AppendAllText(fileNameLog, "  Buscando archivos LOG de más de 6 meses..." + Environment.NewLine);

            DirectoryInfo di = new DirectoryInfo(strPath);
            FileInfo[] Files = di.GetFiles("Events_*.TXT");
            for (int i = 0; i < Files.Length; i++)
            {
                FileInfo fileToDelete = Files[i];
                // Age is judged by the file's creation time, not by the date in its name.
                if (fileToDelete.CreationTime < DateTime.Now.AddMonths(-6)) // Borrar los archivos de log de más de 6 meses
                {
                    fileToDelete.Delete();
                    File.AppendAllText(fileNameLog, "  -> Borrado archivo : " + fileToDelete.Name);
                }
            }

            Boolean _serviceStatus = true;
            Boolean _expensesStatus = true;
            Boolean _downloadStatus = true;

            File.AppendAllText(fileNameLog, "->Inicia evento  a: " + DateTime.Now.ToString("HH:mm:ss") + Environment.NewLine);

            // Exceptions from upload or download are logged and not rethrown, so later ticks keep
            // running.
            try
            {
                if(psFac == null)
                    Stablish_ObjFact();

                _serviceStatus = psFac.WindowsService_TriggerUpload(strVersionCFDi);

                // The download runs only when the database timer itself is not "0". Before the
                // first read from the database, the default "60" allows it.
                if ((strDB_TIMER.Equals("0") ? 0 : 1) == 1)
                {

                    // Download Inventory Information or any docs, for daily report and others data
                    _downloadStatus = psFac.WindowsService_TriggerDownload();
                }

            }
            catch (Exception ex)
            {
                File.AppendAllText(fileNameLog, "  Error no controlado: " + DateTime.Now.ToString("HH:mm:ss") + Environment.NewLine
                    + ex.Message + Environment.NewLine
                    + "-------" + Environment.NewLine
                    + ex.StackTrace);
            }

            File.AppendAllText(fileNameLog, "<-Termina evento a: " + DateTime.Now.ToString("HH:mm:ss") + Environment.NewLine + Environment.NewLine);

        }

        #endregion

    }
}
