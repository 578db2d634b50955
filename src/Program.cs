/*
 * Starts the application: it requires a delay argument in milliseconds, waits that long, then uses
 * a named system mutex so only one instance runs the main form, passing an optional second
 * argument to it.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace WelvaTro
{
	static class Program
	{
		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
        static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length == 0)
            {
                cMessageBox.Show(LanguageManager.DefaultMessages["_Invalid_operation_"].GetString(), LanguageManager.Translate("Message", "English:en"), LanguageManager.Translate("OK", "English:en"));
                return;
            }
            // int.Parse throws if the first argument is not an integer; "500" waits half a second
            // before the mutex is requested.
            System.Threading.Thread.Sleep( int.Parse(args[0]));

            Mutex mutex;
			bool createNew;
			string mutexName = "Mutex_LANNOTRA_Main";

			mutex = new Mutex(true, mutexName, out createNew);

			try
			{
			    // createNew is false when another process already holds the mutex name, so a
			    // second launch only shows a message.
			    if (createNew == false )
			    {
                    cMessageBox.Show(LanguageManager.DefaultMessages["_Repeated_Execution_"].GetString(), LanguageManager.Translate("Message", "English:en"),LanguageManager.Translate("OK", "English:en"));
			    }
			    else
				{
					MainForm mainForm;
					if (args.Length ==2){
						mainForm = new MainForm(args[1]);
					}else{
						mainForm = new MainForm("");
					}
					Application.Run(mainForm);

				}
			}
			finally
			{
				// The finally block closes the mutex handle whether or not the form ran.
				if (mutex != null)
					mutex.Dispose();
			}
		}
    }
}
