using System;
using System.Windows.Forms;

namespace TestGPIO
{
    /// <summary>
    /// Entry point that hosts the single test form on the UI thread.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        
        [MTAThread]
        static void Main()
        {           
            // Blocks until the form closes; the form does all GPIO setup and polling itself. On an
            // unsupported board the constructor has already closed and disposed the form.
            GPIO_Main form = new GPIO_Main();
            if (!form.IsDisposed)
                Application.Run(form);
        }
        
      
    }
}
