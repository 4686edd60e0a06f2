/*
 * Starts the application as a single instance by trying a named mutex without waiting. Only the
 * owner starts Media Foundation, runs MainForm on the STA thread and shuts Media Foundation down
 * after the form closes. A second instance just shows a message; any exception is shown in a
 * message box, and the mutex is released only if it was owned.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DeskController
{
    static class Program
    {
        #region DLL 

        public const int MF_SDK_VERSION = 0x0002;
        public const int MF_API_VERSION = 0x0070;
        /// <summary>
        /// The SDK version goes in the high word and the API version in the low word: (0x0002
        /// &lt;&lt; 16) | 0x0070 = 0x00020070.
        /// </summary>
        public const int MF_VERSION = (MF_SDK_VERSION << 16 | MF_API_VERSION);

        [DllImport("mfplat.dll", PreserveSig = false)]
        public extern static void MFStartup(int version, int dwFlags = 0);

        [DllImport("mfplat.dll", PreserveSig = false)]
        public extern static void MFShutdown();
        #endregion

        /// <summary>
        /// 해당 애플리케이션의 주 진입점입니다.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Mutex mutex = new Mutex(false, "DeskPCControllerMutex");
            bool hasHandle = false;
            try
            {
                try
                {
                    // A zero timeout makes this a non-blocking check, so a second instance fails
                    // at once instead of waiting for the first to exit.
                    hasHandle = mutex.WaitOne(0, false);
                }
                catch (AbandonedMutexException)
                {
                    // The previous owner ended without releasing the mutex, so ownership passes to
                    // this process and startup continues.
                    hasHandle = true;
                }

                if (!hasHandle)
                    MessageBox.Show("Client software already exists.");
                else
                {
                    MFStartup(MF_VERSION);
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new MainForm());
                    MFShutdown();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (hasHandle)
                    mutex.ReleaseMutex();
                mutex.Close();
            }
        }
    }
}
