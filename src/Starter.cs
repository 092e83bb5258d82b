/*
 * When the web check passes, sends machine data to the download manager once, guarded by a
 * registry flag, and starts a thread that rewrites the log file every two seconds until
 * Global.OperationsCompleted is set. Without web access it only sets Global.NoInternet.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Windows;

namespace GrapeCity.Installers.Ultimate
{
  class Starter
  {
    internal void Start()
    {
      if (Check.Misc.CheckIfCanGoToWeb())
      {
        SendStartServerData();
        // A new Thread is a foreground thread by default, so it keeps the process alive until the
        // completion flag ends its loop or the process is exited.
        var operationsThread = new System.Threading.Thread(WriteLog);
        operationsThread.Start();
      }
      else
      {
        Variables.Global.NoInternet = true;
      }
    }

    private void SendStartServerData()
    {
      string pcInfo = Operations.CommonOps.CreateBaseServerTag();
      string encodedPcInfo = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(pcInfo));
      var downloadManagerUrl = Application.Current.Resources["DownloadManager"].ToString();
      // The registry flag is set only after a reply that does not contain "exception" in any
      // letter case, so a failed send is tried again on a later run.
      if (!Operations.RegistryOperations.CheckInitInfoSent())
      {
        Operations.CommonOps.AddToLog(Operations.CommonOps.GetResourceString("InfoSend"), pcInfo);
        if (!PrinoNex.WebClientEx.SendRequest(downloadManagerUrl, new[] { "installdata=" + encodedPcInfo }).ToLower().Contains("exception"))
        {
          Operations.CommonOps.AddToLog(Operations.CommonOps.GetResourceString("ErrorInfoSend"), pcInfo);
          Operations.RegistryOperations.SetInitInfoSent();
        }
      }
    }

    private void WriteLog()
    {
      string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
        Application.Current.Resources["Logfile"].ToString());
      while (!Variables.Global.OperationsCompleted)
      {
        // Each pass overwrites the whole file with the full log text, so the file holds the
        // snapshot from the last pass.
        File.WriteAllText(filePath, Variables.Global.InstallLog, System.Text.Encoding.UTF8);
        System.Threading.Thread.Sleep(2000);
      }
    }

    private void InstallProducts()
    {
    }
  }
}
