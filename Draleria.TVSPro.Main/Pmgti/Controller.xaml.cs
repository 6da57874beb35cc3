/*
 * Drives a programming device through multi-step read and write jobs from a WPF window, using the
 * static ProgrammingDevice calls. Each job entry point opens the device, fills a queue of steps
 * paired with progress weights, and starts a 500 ms DispatcherTimer whose Process handler polls
 * the device status and error. Process runs at most one step per tick, and only while the device
 * reports idle, so a step that starts a device action is followed by the next step only after that
 * action has finished. Device errors seen by Process, errors caught inside the steps, and the
 * Cancel button all stop the timer and close the window, while write jobs end with a step that
 * sets DialogResult to true. Read results reach the caller through the ReaderDataRead,
 * ReceiverDataRead, TransmitterDataRead and TransponderDataRead events and the two public result
 * fields.
 */
#region

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.VisualBasic;
using Draleria.TVSPro.Controller;
using Draleria.TVSPro.Pmgti;
using Draleria.TVSPro.Pmgti.IRP;
using Draleria.TVSPro.Pmgti.Rfid;
using Draleria.TVSPro.Lib;
using Draleria.TVSPro.Main.Resources;

#endregion

namespace Draleria.TVSPro.Main.Pmgti
{
    /// <summary>
    ///   Interaction logic for Controller.xaml
    /// </summary>
    public partial class Controller : Window
    {
        /// <summary>
        /// All four handler types share the (sender, EventArgs) shape. Receiver and reader reads
        /// carry their payload in a derived EventArgs, while transmitter and transponder reads pass
        /// the result object as the sender and an empty EventArgs.
        /// </summary>
        public delegate void ReaderDataReadHandler(object sender, EventArgs e);

        public delegate void ReceiverDataReadHandler(object sender, EventArgs e);

        public delegate void TransmitterDataReadHandler(object sender, EventArgs e);

        public delegate void TransponderDataReadHandler(object sender, EventArgs e);

        /// <summary>
        /// Parameterless step type stored in TaskAndEffort and invoked by Process when the step's
        /// turn comes.
        /// </summary>
        internal delegate void TaskDelegate();

        /// <summary>
        /// Set by WriteReceiverDataToPmgti before the queue starts and read on a later tick by the
        /// WriteReceiver step, so it must be assigned before the timer runs.
        /// </summary>
        private Receiver currentReceiver;

        /// <summary>
        /// Set by WriteReaderDataToPmgti and read on a later tick by the WriteReader step.
        /// </summary>
        private Reader currentReader;
        /// <summary>
        /// Copied from SetTransponderAndTransmitterData and handed to the device in two steps,
        /// SetAnlagenschluesselPart1 and SetAnlagenschluesselPart2.
        /// </summary>
        private string anlagenSchluessel;
        private bool IsUseKey;
        /// <summary>
        /// The plain pair (lostIndex, serialNumber) is used by WriteTransmitterData and the Rfid
        /// pair by WriteTransponderData; both are copied in by SetTransponderAndTransmitterData.
        /// </summary>
        private int lostIndex;
        private int lostIndexRfid;
        /// <summary>
        /// Cast to int by WriteTransmitterData, so it must have a value whenever a regular write is
        /// queued.
        /// </summary>
        private int? serialNumber;
        /// <summary>
        /// Cast to int by WriteTransponderData, so it must have a value whenever a transponder
        /// write is queued.
        /// </summary>
        private int? serialNumberRfid;
        /// <summary>
        /// Pending steps of the current job. Each entry point builds a new queue, Process dequeues
        /// one step per idle tick, a device error clears it, and Cancel or unloading the window
        /// sets it to null.
        /// </summary>
        private Queue<TaskAndEffort> tasks;

        /// <summary>
        /// Created anew by each job and null until one starts. Besides driving Process, its
        /// IsEnabled flag is the run flag checked by the polling loop in WriteTransponderData.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Makes sure a password exists before any password step runs; the default is only applied
        /// when no password is present yet, and callers may replace it afterwards.
        /// </summary>
        public Controller()
        {
            InitializeComponent();
            if (CurrentPassword == null)
            {
                SetCurrentPassword("0000");
            }
        }

        /// <summary>
        /// Filled by the GetTransmitterData step and also passed as the sender of
        /// TransmitterDataRead; callers can read it after the window closes.
        /// </summary>
        public Transmitter TransmitterDataRetrieved;
        /// <summary>
        /// Reset to null at the start of each transponder write and filled by its polling loop.
        /// </summary>
        public RfidTransponder TransponderDataRetrieved;

        /// <summary>
        /// Tried first by ProvidePassword and sent by SetPassword for write jobs; ProvidePassword
        /// replaces it with a user-entered password once the device accepts that one.
        /// </summary>
        public Password CurrentPassword { get; set; }

        /// <summary>
        /// The Password constructor rejects bad input with InvalidPasswordException; this turns
        /// that into a message box and a false return, leaving the previous CurrentPassword in
        /// place.
        /// </summary>
        public bool SetCurrentPassword(String password)
        {
            try
            {
                CurrentPassword = new Password(password);
                return true;
            }
            catch (InvalidPasswordException)
            {
                App.log.Info("PMGTI user provided invalid password");
                MessageBox.Show(I18n.V4PasswordInvalid, I18n.WrongPasswordTitle, MessageBoxButton.OK,
                                MessageBoxImage.Information);
                return false;
            }
        }


        /// <summary>
        ///   For user interactivity, load the Controller and then call RetrieveReaderOrReceiverDataFromPmgti()
        /// </summary>
        public Boolean RetrieveReaderOrReceiverDataFromPmgti(SystemParams system, Boolean isRfid)
        {
            // Returns true once the steps are scheduled, not once data has been read; the data
            // arrives later through ReaderDataRead or ReceiverDataRead. False is returned only
            // when IsPmgtiConnected reports no device.
            App.log.Info("PMGTI retrieving receiver data...");

            if (!IsPmgtiConnected(system))
            {
                Close();
                return false;
            }
            try
            {
                brdPressButtonNotice.Visibility = Visibility.Visible;
                lblHeader.Content = I18n.ReadReceiverDataCaption;
                tblDescription2.Text = I18n.DoNotInterruptPmgtiReceiverCommunication;

                // Errors left over from earlier device use are reset before the timer starts, so
                // the first Process tick does not abort the new job because of a stale error.
                ProgrammingDevice.Open(system);
                ProgrammingDevice.ResetError();
                ProgrammingDevice.Cancel();

                // Steps run in queue order: the password check must be accepted before the data
                // read. The last step only closes the device; nothing in this queue closes the
                // window after a successful read.
                tasks = new Queue<TaskAndEffort>();
                if (isRfid)
                {
                    tasks.Enqueue(new TaskAndEffort(ProvideReaderPassword, 2));
                    tasks.Enqueue(new TaskAndEffort(ReadReaderData, 32));
                }
                else
                {
                    tasks.Enqueue(new TaskAndEffort(ProvideReceiverPassword, 2));
                    tasks.Enqueue(new TaskAndEffort(ReadReceiverData, 32));
                }
                tasks.Enqueue(new TaskAndEffort(ClosePmgti, 1));
                // Process adds each step's effort to the bar's value after the step returns, so
                // the bar advances step by step.
                progressBar.Minimum = 0;
                progressBar.Maximum = 33;

                // DispatcherTimer raises Tick on this UI thread, so attaching Process after
                // enabling the timer still happens before the first tick can fire.
                timer = new DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                timer.IsEnabled = true;
                timer.Tick += Process;
            }
            catch (ProgrammingDevice.PmgtiErrorException e)
            {
                App.log.WarnFormat("PMGTI error {0} retrieving data: {1} - {2}",
                                   e.ErrorCode,
                                   e.InnerException != null ? e.InnerException.Message : "",
                                   e.InnerException != null ? e.InnerException.StackTrace : "");
                MessageBox.Show(String.Format(I18n.PmgtiErrorReadingReceiverData,
                                              GetPmgtiErrorDescriptionFromErrorNo(e.ErrorCode)),
                                I18n.PmgtiErrorReadingReceiverDataCaption, MessageBoxButton.OK,
                                MessageBoxImage.Error);
                // The timer is assigned only after the device calls above succeed, so it may
                // still be null here.
                if (timer != null)
                {
                    timer.Stop();
                }
                Close();
            }
            finally
            {
                // Runs on the success and the error path alike.
                Cursor = Cursors.Arrow;
            }
            return true;
        }

        /// <summary>
        /// Final step of the write jobs. Setting DialogResult reports success to a ShowDialog
        /// caller and is only valid when the window was shown with ShowDialog.
        /// </summary>
        private void CloseSuccess()
        {
            DialogResult = true;
            Close();
        }

        public Boolean WriteReaderDataToPmgti(Reader r, SystemParams system)
        {
            // Unlike the read path, the password is sent to the device with RfidSetPassword rather
            // than checked, and the device is not cancelled before queueing.
            App.log.Info("PMGTI writing reader data ...");

            // Stored before queueing because the WriteReader step reads it on a later tick.
            currentReader = r;
            brdPressButtonNotice.Visibility = Visibility.Visible;
            lblHeader.Content = @"Readerdaten schreiben";
            tblDescription2.Text = I18n.DoNotInterruptPmgtiReceiverCommunication;

            if (!IsPmgtiConnected(system))
            {
                Close();
                return false;
            }
            try
            {
                // Opening or resetting can throw PmgtiErrorException before the timer exists,
                // which is why the catch block tests the timer for null.
                ProgrammingDevice.Open(system);
                ProgrammingDevice.ResetError();

                tasks = new Queue<TaskAndEffort>();

                // Queue: password (2), reader write (32), CloseSuccess (1). If the password or
                // write step fails, it closes the window first and CloseSuccess never runs, so
                // DialogResult stays unset.
                tasks.Enqueue(new TaskAndEffort(RfidSetPassword, 2));
                    tasks.Enqueue(new TaskAndEffort(WriteReader, 32));

                tasks.Enqueue(new TaskAndEffort(CloseSuccess, 1));
                progressBar.Minimum = 0;
                progressBar.Maximum = 33;

                timer = new DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                timer.IsEnabled = true;
                timer.Tick += Process;
            }
            catch (ProgrammingDevice.PmgtiErrorException e)
            {
                App.log.WarnFormat("PMGTI error {0} writing data: {1} - {2}",
                                   e.ErrorCode,
                                   e.InnerException != null ? e.InnerException.Message : "",
                                   e.InnerException != null ? e.InnerException.StackTrace : "");
                MessageBox.Show(String.Format("Leider ist beim Schreiben der Readerdaten ein Fehler aufgetreten.\n\nBitte überprüfen Sie, ob das Programmiergerät korrekt mit Ihrem Computer \nverbunden ist und ob Sie ein Speichermodul in das Programmiergerät gesteckt\nhaben.\n\nSollte das Problem weiter bestehen, beenden Sie bitte dieses Programm, \ntrennen das Programmiergerät von dem Computer, verbinden es erneut mit dem \nComputer und starten dieses Programm neu.\n\nFehlermeldung: {0}\n\nSollte der Fehler fortbestehen, wenden Sie sich bitte an den Hersteller.",
                                              GetPmgtiErrorDescriptionFromErrorNo(e.ErrorCode)),
                                I18n.PmgtiErrorWritingReaderOrReceiverDataCaption, MessageBoxButton.OK,
                                MessageBoxImage.Error);
                if (timer != null)
                {
                    timer.Stop();
                }
                Close();
                return false;
            }
            return true;
        }

        public Boolean WriteReceiverDataToPmgti(Receiver r, SystemParams system)
        {
            // Receiver counterpart of WriteReaderDataToPmgti, with IrpSetPassword in place of
            // RfidSetPassword and WriteReceiver in place of WriteReader.
            App.log.Info("PMGTI writing receiver data ...");

            // Stored before queueing because WriteReceiver reads it on a later tick.
            currentReceiver = r;
            brdPressButtonNotice.Visibility = Visibility.Visible;
            lblHeader.Content = I18n.WritingReceiverDataCaption;
            tblDescription2.Text = I18n.DoNotInterruptPmgtiReceiverCommunication;

            if (!IsPmgtiConnected(system))
            {
                Close();
                return false;
            }
            try
            {
                ProgrammingDevice.Open(system);
                ProgrammingDevice.ResetError();

                tasks = new Queue<TaskAndEffort>();

                tasks.Enqueue(new TaskAndEffort(IrpSetPassword, 2));
                tasks.Enqueue(new TaskAndEffort(WriteReceiver, 32));

                tasks.Enqueue(new TaskAndEffort(CloseSuccess, 1));
                progressBar.Minimum = 0;
                progressBar.Maximum = 33;

                timer = new DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                timer.IsEnabled = true;
                timer.Tick += Process;
            }
            catch (ProgrammingDevice.PmgtiErrorException e)
            {
                App.log.WarnFormat("PMGTI error {0} writing data: {1} - {2}",
                                   e.ErrorCode,
                                   e.InnerException != null ? e.InnerException.Message : "",
                                   e.InnerException != null ? e.InnerException.StackTrace : "");
                MessageBox.Show(
                    String.Format(I18n.PmgtiErrorWritingReceiverData,
                                  GetPmgtiErrorDescriptionFromErrorNo(e.ErrorCode)),
                    I18n.PmgtiErrorWritingReaderOrReceiverDataCaption, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                if (timer != null)
                {
                    timer.Stop();
                }
                Close();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps ProgrammingDevice.Close so it fits TaskDelegate and can be the last step of a read
        /// job.
        /// </summary>
        private static void ClosePmgti()
        {
            ProgrammingDevice.Close();
        }

        private void ReadReceiverData()
        {
            // The read runs synchronously on the UI thread inside a timer tick, and StatusChanged
            // receives its progress reports to update the status text and bar.
            try
            {
                Receiver receiver = ProgrammingDevice.ReadAllReceiverData(StatusChanged);
                App.log.Info("PMGTI success reading receiver data");
                // The event is raised without a null check, so a ReceiverDataRead handler must be
                // attached before the queue reaches this step.
                ReceiverDataRead(this, new ReceiverReadEventArgs {Receiver = receiver});
            }
            catch (ProgrammingDevice.PmgtiErrorException e)
            {
                App.log.WarnFormat("PMGTI error {0} reading receiver data: {1} - {2}",
                                   e.ErrorCode,
                                   e.InnerException != null ? e.InnerException.Message : "",
                                   e.InnerException != null ? e.InnerException.StackTrace : "");
                MessageBox.Show(String.Format(I18n.PmgtiErrorReadingReceiverData,
                                              GetPmgtiErrorDescriptionFromErrorNo(e.ErrorCode)),
                                I18n.PmgtiErrorReadingReceiverDataCaption, MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                // Stopping the timer first keeps Process from dequeuing the remaining close step;
                // the device and then the window are closed here directly.
                timer.Stop();
                ClosePmgti();
                Close();
            }
        }

        private void ReadReaderData()
        {
            try
            {
                // Reader counterpart of ReadReceiverData; a ReaderDataRead handler must be
                // attached before this step runs, since the event is raised without a null check.
                Reader reader = ProgrammingDevice.RfidReadAllReceiverData(StatusChanged);
                App.log.Info("PMGTI success reading reader data");
                ReaderDataRead(this, new ReaderReadEventArgs {Reader = reader});
            }
            catch (ProgrammingDevice.PmgtiErrorException e)
            {
                App.log.WarnFormat("PMGTI error {0} reading reader data: {1} - {2}",
                                   e.ErrorCode,
                                   e.InnerException != null ? e.InnerException.Message : "",
                                   e.InnerException != null ? e.InnerException.StackTrace : "");
                MessageBox.Show(String.Format(I18n.PmgtiErrorReadingReceiverData,
                                              GetPmgtiErrorDescriptionFromErrorNo(e.ErrorCode)),
                                I18n.PmgtiErrorReadingReceiverDataCaption, MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                timer.Stop();
                ClosePmgti();
                Close();
            }
        }

        /// <summary>
        /// Maps device error codes to localized text; any code not listed falls back to the generic
        /// PmgtiError0 text.
        /// </summary>
        private static string GetPmgtiErrorDescriptionFromErrorNo(ProgrammingDevice.Errors errorCode)
        {
            switch (errorCode)
            {
                case ProgrammingDevice.Errors.TOO_MANY_PMGTIS: return I18n.PmgtiError_too_many_pmgtis;
                case ProgrammingDevice.Errors.NO_LICENCE: return I18n.PmgtiError_no_licence;
                case ProgrammingDevice.Errors.COULD_NOT_OPEN_PMGTI: return I18n.PmgtiError_could_not_open_pmgti;
                case ProgrammingDevice.Errors.CONNECTION_LOST: return I18n.PmgtiError_connection_lost;
                case ProgrammingDevice.Errors.ERROR_READING_TRANSMITTER: return I18n.PmgtiError_error_reading_transmitter;
                case ProgrammingDevice.Errors.ERROR_WRITING_TRANSMITTER: return I18n.PmgtiError_error_writing_transmitter_;
                case ProgrammingDevice.Errors.ERROR_CHECKING: return I18n.PmgtiError_error_checking;
                case ProgrammingDevice.Errors.ERROR_READING_EEPROM: return I18n.PmgtiError_error_reading_eeprom;
                case ProgrammingDevice.Errors.ERROR_WRITING_EEPROM: return I18n.PmgtiError_error_writing_eeprom;
                case ProgrammingDevice.Errors.RFID_ERROR: return I18n.ErrorAccessingRfid;
                case ProgrammingDevice.Errors.ERROR_CREATING_LOG_FILE: return I18n.ErrorCreatingLogfile;
                case ProgrammingDevice.Errors.RFID_NOT_SUPPORTED: return I18n.RfidNotSupported;
                case ProgrammingDevice.Errors.RFID_NO_TAG: return I18n.NoRfidTag;
                case ProgrammingDevice.Errors.RFID_INVALID_TAG: return I18n.InvalidRfidTag;
            }
            return I18n.PmgtiError0;
        }

        /// <summary>
        /// Receiver and reader wrappers exist so ProvidePassword can be queued as a parameterless
        /// TaskDelegate.
        /// </summary>
        private void ProvideReceiverPassword()
        {
            ProvidePassword(false);
        }

        private void ProvideReaderPassword()
        {
            ProvidePassword(true);
        }

        private void ProvidePassword(Boolean isRfid)
        {
            // Tries CurrentPassword first without asking. If the device rejects it, the user is
            // prompted until a password is accepted or the prompt is left empty.
            try
            {
                App.log.Info("PMGTI provide default password...");
                var passwordCorrect = CheckPassword(CurrentPassword, isRfid);
                if (passwordCorrect)
                {
                    App.log.Info("PMGTI default password accepted");
                    return;
                }
                // The prompt is prefilled with the last tried text, starting with the rejected
                // current password.
                var password = CurrentPassword.password;
                while (!passwordCorrect)
                {
                    password = Interaction.InputBox(I18n.V4PleaseProvidePassword, I18n.V4PleaseProvidePasswordTitle,
                                                    password, 200, 200);
                    // Interaction.InputBox returns an empty string when the user cancels, so both
                    // cancel and blank input end the job: timer stopped, device closed, window
                    // closed.
                    if (string.IsNullOrEmpty(password))
                    {
                        timer.Stop();
                        ClosePmgti();
                        Close();
                        return;
                    }

                    try
                    {
                        // Malformed input throws InvalidPasswordException here before the device
                        // is asked, and the loop prompts again after the message.
                        var pwd = new Password(password);

                        App.log.Info("PMGTI checking user provided password...");
                        passwordCorrect = CheckPassword(pwd, isRfid);
                        if (passwordCorrect)
                        {
                            App.log.Info("PMGTI user provided password accepted");
                            // Kept so later jobs in the same window start with the password that
                            // worked.
                            CurrentPassword = pwd;
                            return;
                        }
                        App.log.Info("PMGTI user provided password wrong");
                        // A well-formed but rejected password shows this message and the loop
                        // prompts again.
                        MessageBox.Show(I18n.V4WrongPmgtiReceiverPassword, I18n.V4WrongPmgtiReceiverPasswordTitle,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation);
                    }
                    catch (InvalidPasswordException)
                    {
                        App.log.Info("PMGTI user provided invalid password");
                        MessageBox.Show(I18n.V4PasswordInvalid, I18n.WrongPasswordTitle,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);
                    }
                }
            }
            catch (ProgrammingDevice.PmgtiErrorException e)
            {
                App.log.WarnFormat("PMGTI error {0} providing password for receiver: {1} - {2}",
                                   e.ErrorCode,
                                   e.InnerException != null ? e.InnerException.Message : "",
                                   e.InnerException != null ? e.InnerException.StackTrace : "");
                MessageBox.Show(
                    String.Format(I18n.V4PmgtiErrorValidatingPassword, GetPmgtiErrorDescriptionFromErrorNo(e.ErrorCode)),
                    I18n.V4PasswordInvalidTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                // Stopping the timer keeps Process from running the read step after a failed
                // password check.
                timer.Stop();
                Close();
            }
        }

        /// <summary>
        /// Selects the receiver check or the RFID check of the device according to the flag.
        /// </summary>
        private static bool CheckPassword(Password password, bool rfid)
        {
            if (!rfid)
            {
                return ProgrammingDevice.PasswordCheck(password);
            }
            return ProgrammingDevice.RfidPasswordCheck(password);
        }

        private void IrpSetPassword()
        {
            SetPassword(false);
        }

        private void RfidSetPassword()
        {
            SetPassword(true);
        }

        /// <summary>
        /// Sends CurrentPassword to the device as the password, using the RFID or the receiver
        /// call. A device error stops the timer and closes the window, so the following write step
        /// never runs.
        /// </summary>
        private void SetPassword(Boolean rfid)
        {
            try
            {
                App.log.Info("PMGTI setting password...");
                var result = rfid
                                 ? ProgrammingDevice.RfidPasswordSet(CurrentPassword)
                                 : ProgrammingDevice.PasswordSet(CurrentPassword);
                if (result)
                {
                    App.log.Info("PMGTI password set");
                    return;
                }
            }
            catch (ProgrammingDevice.PmgtiErrorException e)
            {
                App.log.WarnFormat("PMGTI error {0} providing password for {1}: {2} - {3}", e.ErrorCode,
                                   rfid ? "Reader" : "Receiver",
                                   e.InnerException != null ? e.InnerException.Message : "",
                                   e.InnerException != null ? e.InnerException.StackTrace : "");
                MessageBox.Show(
                    String.Format(I18n.V4PmgtiErrorValidatingPassword, GetPmgtiErrorDescriptionFromErrorNo(e.ErrorCode)),
                    I18n.V4PasswordInvalidTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                timer.Stop();
                Close();
            }
        }

        private void WriteReceiver()
        {
            // Writes currentReceiver synchronously on the UI thread, reporting progress through
            // StatusChanged.
            try
            {
                App.log.Info("PMGTI write receiver data...");
                ProgrammingDevice.WriteAllReceiverData(currentReceiver, StatusChanged);
                App.log.Info("PMGTI success writing receiver data");
            }
            catch (ProgrammingDevice.PmgtiErrorException e)
            {
                App.log.WarnFormat("PMGTI error {0} writing receiver data: {1} - {2}",
                                   e.ErrorCode,
                                   e.InnerException != null ? e.InnerException.Message : "",
                                   e.InnerException != null ? e.InnerException.StackTrace : "");
                MessageBox.Show(
                    String.Format(I18n.PmgtiErrorWritingReceiverData,
                                  GetPmgtiErrorDescriptionFromErrorNo(e.ErrorCode)),
                    I18n.PmgtiErrorWritingReaderOrReceiverDataCaption, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                // Stopping the timer and closing here keeps CloseSuccess from running, so
                // DialogResult is not set to true after a failed write.
                timer.Stop();
                Close();
            }
        }

        private void WriteReader()
        {
            // Reader counterpart of WriteReceiver, writing currentReader through the RFID call.
            try
            {
                App.log.Info("PMGTI write reader data...");
                ProgrammingDevice.RfidWriteAllReaderData(currentReader, StatusChanged);
                App.log.Info("PMGTI success writing reader data");
            }
            catch (ProgrammingDevice.PmgtiErrorException e)
            {
                App.log.WarnFormat("PMGTI error {0} writing reader data: {1} - {2}",
                                   e.ErrorCode,
                                   e.InnerException != null ? e.InnerException.Message : "",
                                   e.InnerException != null ? e.InnerException.StackTrace : "");
                MessageBox.Show(String.Format("Leider ist beim Schreiben der Readerdaten ein Fehler aufgetreten.\n\nBitte überprüfen Sie, ob das Programmiergerät korrekt mit Ihrem Computer \nverbunden ist und ob Sie ein Speichermodul in das Programmiergerät gesteckt\nhaben.\n\nSollte das Problem weiter bestehen, beenden Sie bitte dieses Programm, \ntrennen das Programmiergerät von dem Computer, verbinden es erneut mit dem \nComputer und starten dieses Programm neu.\n\nFehlermeldung: {0}\n\nSollte der Fehler fortbestehen, wenden Sie sich bitte an den Hersteller.",
                                              GetPmgtiErrorDescriptionFromErrorNo(e.ErrorCode)),
                                I18n.PmgtiErrorWritingReaderOrReceiverDataCaption, MessageBoxButton.OK,
                                MessageBoxImage.Error);
                // As in WriteReceiver, this keeps CloseSuccess from running after a failed write.
                timer.Stop();
                Close();
            }
        }

        public event ReceiverDataReadHandler ReceiverDataRead;

        public event ReaderDataReadHandler ReaderDataRead;

        /// <summary>
        /// Progress callback passed to the long read and write calls. CurrentTaskId is used as a
        /// resource key; when a format string exists it is filled with Param1 and Param2, otherwise
        /// the status text stays unchanged.
        /// </summary>
        public void StatusChanged(Progress progress)
        {
            string format = I18n.ResourceManager.GetString(progress.CurrentTaskId, I18n.Culture);
            if (format != null)
                tbStatus.Text = string.Format(format, progress.Param1, progress.Param2);
            // The device's own step counts replace the effort-based range while a long step runs;
            // for example StepsTotal 200 and StepsDone 50 put the bar at a quarter. Process then
            // adds the step's effort to this value.
            progressBar.Minimum = 0;
            progressBar.Maximum = progress.StepsTotal;
            progressBar.Value = progress.StepsDone;
        }

        /// <summary>
        ///   For user interactivity, load the Controller and then call RetrieveTransmitterData()
        /// </summary>
        public event TransmitterDataReadHandler TransmitterDataRead;

        public event TransponderDataReadHandler TransponderDataRead;


        /// <summary>
        /// No try block here, so a PmgtiErrorException from opening the device propagates to the
        /// caller.
        /// </summary>
        public bool RetrieveTransmitterData(SystemParams system)
        {
            App.log.Info("PMGTI retrieve transmittter data...");
            brdPressButtonNotice.Visibility = Visibility.Visible;
            tblDescription2.Text = I18n.PlaceTransmitterOnPmgti;

            if (!IsPmgtiConnected(system))
            {
                Close();
                return false;
            }

            ProgrammingDevice.Open(system);
            ProgrammingDevice.ResetError();
            ProgrammingDevice.Cancel();

            tasks = new Queue<TaskAndEffort>();
            // Queue efforts 1 + 4 + 1 match the maximum of 6. The read started by the first step
            // must leave the device idle before Process runs GetTransmitterData on a later tick.
            tasks.Enqueue(new TaskAndEffort(ReadTransmitterData, 1));
            tasks.Enqueue(new TaskAndEffort(GetTransmitterData, 4));
            tasks.Enqueue(new TaskAndEffort(CloseSuccess, 1));

            progressBar.Minimum = 0;
            progressBar.Maximum = 6;

            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            timer.IsEnabled = true;
            timer.Tick += Process;
            return true;
        }


        public bool SetTransponderAndTransmitterData(int lostIndex, int lostIndexRfid, int? serialNumber,
                                                     int? serialNumberRfid, string anlagenSchluessel,
                                                     SystemParams system, bool writeRegular, bool writeRfid)
        {
            App.log.Info("PGMTI: write transmitter/transponder data...");
            brdPressButtonNotice.Visibility = Visibility.Visible;

            // When both flags are set, the regular caption is applied last and overwrites the
            // transponder caption.
            if (writeRfid)
            {
                SetRfidCaption();
            }
            if (writeRegular)
            {
                SetRegularCaption();
            }

            this.lostIndex = lostIndex;
            this.lostIndexRfid = lostIndexRfid;
            this.serialNumber = serialNumber;
            this.serialNumberRfid = serialNumberRfid;
            this.anlagenSchluessel = anlagenSchluessel;

            ProgrammingDevice.Open(system);
            ProgrammingDevice.ResetError();
            ProgrammingDevice.Cancel();

            tasks = new Queue<TaskAndEffort>();
            // The two key halves go out as separate steps, so Process waits for the device to be
            // idle between them.
            tasks.Enqueue(new TaskAndEffort(SetAnlagenschluesselPart1, 1));
            tasks.Enqueue(new TaskAndEffort(SetAnlagenschluesselPart2, 1));
            if (writeRegular)
            {
                // The regular write is followed by a read-back that raises TransmitterDataRead
                // with the transmitter as written.
                tasks.Enqueue(new TaskAndEffort(WriteTransmitterData, 4));
                tasks.Enqueue(new TaskAndEffort(GetTransmitterData, 4));
            }
            if (writeRfid)
            {
                tasks.Enqueue(new TaskAndEffort(WriteTransponderData, 4));
            }
            tasks.Enqueue(new TaskAndEffort(CloseSuccess, 1));

            progressBar.Minimum = 0;
            // Example: writeRegular true and writeRfid false gives 3 + 8 = 11, matching the queued
            // efforts 1 + 1 + 4 + 4 + 1.
            progressBar.Maximum = 3 + (writeRegular ? 4 + 4 : 0) + (writeRfid ? 9 : 0);

            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            timer.IsEnabled = true;
            timer.Tick += Process;

            return true;
        }

        private void SetRfidCaption()
        {
            tblDescription2.Text = I18n.PlaceTransponderOnPmgti;
            lblHeader.Content = I18n.WriteToTransponder;
        }

        private void SetRegularCaption()
        {
            tblDescription2.Text = I18n.PlaceTransmitterOnPmgti;
            lblHeader.Content = I18n.WriteToRegularTransmitter;
        }

        /// <summary>
        /// Only starts the read on the device; the data is fetched by GetTransmitterData once the
        /// device is idle again.
        /// </summary>
        private static void ReadTransmitterData()
        {
            App.log.Debug("PMGTI read transmitter data...");
            ProgrammingDevice.ReadTransmitterData();
            App.log.Debug("PMGTI success reading transmitter data");
        }

        private void GetTransmitterData()
        {
            App.log.Debug("PMGTI get transmitter data...");
            // Stored in the public field and raised as the event sender, but only when a handler
            // is attached.
            TransmitterDataRetrieved = ProgrammingDevice.GetTransmitterData();
            App.log.Debug("PMGTI success getting transmitter data");
            if (TransmitterDataRead != null)
            {
                TransmitterDataRead(TransmitterDataRetrieved, new EventArgs());
            }
        }

        private void SetAnlagenschluesselPart1()
        {
            App.log.Debug("PMGTI set anlagenSchluessel low part...");
            // Both halves take the full stored string; splitting it is left to the two device
            // calls.
            ProgrammingDevice.SetAnlagenschluesselLowPart(anlagenSchluessel);
            App.log.Debug("PMGTI success setting anlagenSchluessel part 1");
        }

        private void SetAnlagenschluesselPart2()
        {
            App.log.Debug("PMGTI set anlagenSchluessel high part...");
            ProgrammingDevice.SetAnlagenschluesselHighPart(anlagenSchluessel);
            App.log.Debug("PMGTI success setting anlagenSchluessel part 2");
        }

        private void WriteTransmitterData()
        {
            App.log.Debug("PMGTI write transmitter data...");
            // Throws InvalidOperationException if serialNumber has no value.
            ProgrammingDevice.WriteSerialNoAndLostIndex((int) serialNumber, lostIndex);
            App.log.Debug("PMGTI success writing transmitter data");
        }


        private void WriteTransponderData()
        {
            // Requires a TransponderDataRead handler, since the event is raised without a null
            // check, and a value in serialNumberRfid for the cast.
            App.log.Debug("PMGTI write transponder data...");
            TransponderDataRetrieved = null;
            // Polls the reader in a loop until a transponder with a nonzero original serial
            // answers. The loop also ends when the timer is disabled, for example by cancel.
            // Because this runs on the UI thread, pending input such as a click on Cancel is
            // handled between two polls; the timer's own ticks, of lower priority, wait.
            while (timer.IsEnabled && (TransponderDataRetrieved == null || TransponderDataRetrieved.OriginalSerialNo == 0))
            {
                TransponderDataRetrieved = ProgrammingDevice.GetRfidData();
                Dispatcher.Invoke(DispatcherPriority.Input, new Action(delegate { }));
            }
            // A disabled timer here means the loop was left by Cancel or by unloading the window,
            // so nothing is written to the transponder.
            if (!timer.IsEnabled)
            {
                return;
            }
            if (TransponderDataRetrieved != null)
            {
                TransponderDataRead(TransponderDataRetrieved, new EventArgs());
            }

            // Written only after a transponder with a nonzero original serial has been seen by the
            // loop above.
            ProgrammingDevice.WriteRfidSerialNoAndLostIndex((int) serialNumberRfid, lostIndexRfid);
            App.log.Debug("PMGTI success writing transponder data");
        }

        public bool ReadVirtualSerialsFromPmgti(SystemParams system)
        {
            App.log.Info("PMGTI reading virtual serials ...");
            lblHeader.Content = I18n.PmgtiReadingVirtualSerialsTitle;
            tblDescription2.Text = I18n.PmgtiReadingVirtualSerials;

            if (!IsPmgtiConnected(system))
            {
                Close();
                return false;
            }

            try
            {
                ProgrammingDevice.Open(system);
                ProgrammingDevice.ResetError();

                tasks = new Queue<TaskAndEffort>();

                // Both steps weigh 10 against a maximum of 10, and the bar starts at 5, so it sits
                // halfway while the device is read.
                tasks.Enqueue(new TaskAndEffort(ReadVirtualSerials, 10));
                tasks.Enqueue(new TaskAndEffort(CloseSuccess, 10));
                progressBar.Minimum = 0;
                progressBar.Maximum = 10;
                progressBar.Value = 5;

                timer = new DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                timer.IsEnabled = true;
                timer.Tick += Process;
            }
            catch (ProgrammingDevice.PmgtiErrorException e)
            {
                showPmgtiVirtualSerialExeptionAndStop(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shared by the scheduling catch and the ReadVirtualSerials step. The timer can still be
        /// null when the exception comes from Open or ResetError before it was created.
        /// </summary>
        private void showPmgtiVirtualSerialExeptionAndStop(ProgrammingDevice.PmgtiErrorException ex)
        {
            App.log.WarnFormat("PMGTI error {0} reading virtual serials: {1} - {2}",
                               ex.ErrorCode,
                               ex.InnerException != null ? ex.InnerException.Message : "",
                               ex.InnerException != null ? ex.InnerException.StackTrace : "");
            MessageBox.Show(String.Format(I18n.V4ErrorReadingVirtualSerialsFromPmgti,
                                          GetPmgtiErrorDescriptionFromErrorNo(ex.ErrorCode)),
                            I18n.V4ErrorReadingVirtualSerialsFromPmgtiTitle, MessageBoxButton.OK,
                            MessageBoxImage.Error);
            if (timer != null)
            {
                timer.Stop();
            }
            Close();
        }

        private void ReadVirtualSerials()
        {
            // Reads the serial range stored on the device, checks it against the allowed bounds,
            // creates the serials locally and only then deletes them from the device.
            try
            {
                var virtualSerials = ProgrammingDevice.GetVirtualSerials();
                if (virtualSerials == null)
                {
                    App.log.Warn("PMGTI hat keine virtuellen Seriennummern zurückgegeben.");
                    MessageBox.Show(String.Format(I18n.V4ErrorReadingVirtualSerialsFromPmgti, string.Empty),
                                    I18n.V4ErrorReadingVirtualSerialsFromPmgtiTitle, MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                    timer.Stop();
                    Close();
                    return;
                }

                int numberOfCreatedSerials = 0;
                var firstVirtualSerial = (int) virtualSerials.VirtualSerialStart;
                var count = (int) virtualSerials.Count;
                // The range is inclusive: start 1000 with count 50 gives 1000 to 1049 as the last
                // serial.
                var lastVirtualSerial = firstVirtualSerial + count - 1;

                // The global:: prefix is needed because this window class is also named Controller
                // and would otherwise hide the other Controller class.
                if (firstVirtualSerial < global::Draleria.TVSPro.Controller.Controller.VIRTUAL_SERIAL_MIN_VALUE ||
                    lastVirtualSerial > global::Draleria.TVSPro.Controller.Controller.VIRTUAL_SERIAL_MAX_VALUE)
                {
                    MessageBox.Show(I18n.V4InvalidVirtualSerialsOnEEprom, I18n.V4InvalidVirtualSerialsOnEEpromTitle,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Exclamation);
                    App.log.ErrorFormat("Pgmti Ungültige Seriennummern: Start={0}, Anzahl={1}.", firstVirtualSerial, count);
                    timer.Stop();
                    Close();
                    return;
                }

                // Creation reports how many serials were actually added. The shortfall from count is
                // shown as duplicates. For example, 50 requested and 47 created reports 3
                // duplicates.
                numberOfCreatedSerials = global::Draleria.TVSPro.Controller.Controller.CreateVirtualSerialNumbers(firstVirtualSerial, count);
                // Deletion follows local creation, so when the range check or the null check
                // fails, the serials stay on the device.
                ProgrammingDevice.DeleteVirtualSerials();
                string doppelteSerialnummern = numberOfCreatedSerials < count?string.Format(I18n.duplicateVirtualSerialError,count - numberOfCreatedSerials):"";
                MessageBox.Show(string.Format(I18n.createdVirtualSerialCount, numberOfCreatedSerials) + doppelteSerialnummern,
                    I18n.importVirtualSerialTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            catch (ProgrammingDevice.PmgtiErrorException e)
            {
                showPmgtiVirtualSerialExeptionAndStop(e);
            }
        }


        /// <summary>
        /// Timer tick handler and sole consumer of the queue. It checks for a device error first,
        /// then runs at most one step when the device is idle.
        /// </summary>
        private void Process(object sender, EventArgs e)
        {
            ProgrammingDevice.Status status = ProgrammingDevice.GetStatus();
            ProgrammingDevice.Error error = ProgrammingDevice.GetError();
            tbStatus.Text = String.Format(I18n.pmgtiState, GetStatusDescription(status.StatusCode));
            if (error.IsError)
            {
                App.log.WarnFormat("PMGTI exception {0} ({1})", error.ErrorCode, error.ErrorDescription);
                timer.IsEnabled = false;
                // Clearing the queue makes the step block below find nothing to run, since this
                // branch does not return.
                tasks.Clear();
                ProgrammingDevice.ResetError();
                ProgrammingDevice.Close();
                MessageBox.Show(
                    String.Format(I18n.PmgtiGeneralError,
                                  GetPmgtiErrorDescriptionFromErrorNo(
                                      (ProgrammingDevice.Errors) error.ErrorCode)),
                    I18n.PmgtiGeneralErrorMsgboxTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                Close();
            }
            if (status.IsIdle && tasks.Count > 0)
            {
                // Button_Click takes the same lock before it discards the queue.
                lock (tasks)
                {
                    TaskAndEffort te = tasks.Dequeue();
                    App.log.DebugFormat("PMGTI invoking '{0}'...", te.ToString());
                    // Steps run synchronously on the UI thread, so a long step holds back further
                    // ticks until it returns.
                    te.Task();
                    progressBar.Value = progressBar.Value + te.Effort;
                }
            }
        }

        /// <summary>
        /// Statuses not listed, including the idle one, map to the idle text.
        /// </summary>
        private string GetStatusDescription(ProgrammingDevice.Statuus code)
        {
            switch (code)
            {
                    
                case ProgrammingDevice.Statuus.READING_DATA: return I18n.PmgtiStatusReadingData;                    
                case ProgrammingDevice.Statuus.SENDING_BLOCK: return I18n.PmgtiStatusSendingBlock;                    
                case ProgrammingDevice.Statuus.SENDING_COMMAND: return I18n.PmgtiStatusSendingCommand;                    
                case ProgrammingDevice.Statuus.WAITING_SYNC: return I18n.PmgtiStatusWaitingSync;                    
                case ProgrammingDevice.Statuus.WRITING_DATA: return I18n.PmgtiStatusWritingData;                
            }
            return I18n.PmgtiStatusIdle;
        }


        /// <summary>
        /// Runs on every close path. The timer stays null if no operation was started.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                // Disabling the timer stops Process and also ends the polling loop in
                // WriteTransponderData, which checks IsEnabled.
                timer.IsEnabled = false;
            }
            tasks = null;
            // Closes the device on every exit, whether the job finished, failed or was cancelled.
            ProgrammingDevice.Close();
        }

        /// <summary>
        /// Cancel button: disables the timer and drops the queue, so no further step runs. A click
        /// during the transponder polling loop is handled inside that loop's input pumping and ends
        /// it.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (tasks != null)
            {
                lock (tasks)
                {
                    timer.IsEnabled = false;
                    tasks = null;
                }
            }
            else if (timer != null)
            {
                timer.IsEnabled = false;
            }
            // The device is cancelled before the window closes, so the device operation is stopped
            // as well.
            ProgrammingDevice.Cancel();
            Close();
        }

        public static MemoryType GetMemoryType(SystemParams system)
        {
            // The error is reset before Open so that GetError reflects only the open attempt.
            // Returns null when opening reports an error, otherwise the memory type with the
            // device closed again.
            ProgrammingDevice.ResetError();
            ProgrammingDevice.Open(system);
            ProgrammingDevice.Error error = ProgrammingDevice.GetError();
            if (error.IsError)
            {
                return null;
            }
            MemoryType memoryType = ProgrammingDevice.GetMemoryType();
            ProgrammingDevice.Close();
            return memoryType;
        }

        public static bool IsPmgtiFound(SystemParams system)
        {
            // Returns false when opening reports an error; otherwise it reads the first serial as
            // a probe, closes the device and returns true.
            ProgrammingDevice.ResetError();
            ProgrammingDevice.Open(system);
            ProgrammingDevice.Error error = ProgrammingDevice.GetError();
            if (error.IsError)
                return false;
            ProgrammingDevice.GetPmgtiSerial1();
            error = ProgrammingDevice.GetError();
            ProgrammingDevice.Close();
            return true;
        }

        public static bool IsPmgtiConnected(SystemParams system)
        {
            // A ProgrammingDevice value of uint.MaxValue counts as not found without probing. Each
            // OK in the message box retries, Cancel returns false, and any exception is reported
            // as a possible driver problem with false.
            try
            {
                while (system.ProgrammingDevice == uint.MaxValue || !IsPmgtiFound(system ))
                {
                    App.log.Info("The PMGTI was not found.");
                    if (MessageBoxResult.Cancel ==
                        MessageBox.Show(I18n.PmgtiNotFound, I18n.PmgtiNotFoundTitle, MessageBoxButton.OKCancel,
                                        MessageBoxImage.Warning))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                App.log.WarnFormat("Error accessing PMGTI - are the drivers installed? {0}", e.Message);
                MessageBox.Show(I18n.PmgtiNotFoundCheckDrivers, I18n.PmgtiNotFoundTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
        }

        /// <summary>
        /// Payload of ReceiverDataRead, set by ReadReceiverData.
        /// </summary>
        public class ReceiverReadEventArgs : EventArgs
        {
            public Receiver Receiver { get; set; }
        }

        /// <summary>
        /// Payload of ReaderDataRead, set by ReadReaderData.
        /// </summary>
        public class ReaderReadEventArgs : EventArgs
        {
            public Reader Reader { get; set; }
        }

        /// <summary>
        /// Pairs a queued step with the amount Process adds to the progress bar after the step
        /// runs.
        /// </summary>
        internal class TaskAndEffort
        {
            public TaskAndEffort(TaskDelegate task, int effort)
            {
                Effort = effort;
                Task = task;
            }

            public TaskDelegate Task { get; set; }
            public int Effort { get; set; }
        }
    }
}
