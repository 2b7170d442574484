/*
 * Starts the Windows Forms application on an STA thread and runs MainForm until that form closes.
 */
using System;
using System.Windows.Forms;

namespace DorbeTro
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());   // ← 啟動主選單
        }
    }
}
