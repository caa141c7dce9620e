/*
 * Handles self-update: it asks the server about the running version, downloads the installer to a
 * fixed file in the application folder, then launches it and ends this process.
 */
using SydaTia.Service;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Net.Http;
using SydaTia.Models.Response;
using SydaTia.Models.Request;

namespace SydaTia.ServiceLogic
{
    public class AppService : BaseService
    {
        public AppService()
        {
            Bootstrap.Initialize();
        }

        public string GetAppCurrentVersion()
        {
            return Config.Version;
        }

        public CheckingVerstionResult GetNewestVersionInformation()
        {
            using (var baseService = new BaseService<CheckingVerstionResult>("clientapi/checkVersion"))
            {
                CheckingVerstionResult result = baseService.GetData(new CheckUpdateModel(Config.Version));

                // Returns null, not the failed response, when HandleResult reports a problem.
                if (result.HandleResult())
                {
                    return result;
                }

                return null;
            }
        }

        public void Download(string url, IProgress<double> progress, CancellationToken token)
        {
            using (var baseService = new BaseService<SimpleResult>(""))
            {
                string installerPath = System.IO.Path.Combine(BrisaLinInitTask.AppPath, "Installer.exe");

                // Any earlier installer is deleted so the download writes into a new file. The
                // stream is closed in finally even if the download throws.
                if (System.IO.File.Exists(installerPath))
                {
                    System.IO.File.Delete(installerPath);
                }

                FileStream destination = new FileStream(installerPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                try
                {
                    baseService.Download(url, progress, destination, token);
                }
                finally
                {
                    destination.Close();
                }
            }
        }

        public void RunNewestInstallPackage()
        {
            string installerPath = System.IO.Path.Combine(BrisaLinInitTask.AppPath, "Installer.exe");

            if (System.IO.File.Exists(installerPath))
            {
                Process installer = new Process();
                installer.StartInfo.UseShellExecute = true;
                installer.StartInfo.FileName = installerPath;
                installer.StartInfo.CreateNoWindow = false;
                installer.Start();
                // After starting the installer, the process sleeps two seconds and then exits with
                // code 1. If the installer file is missing, nothing happens.
                Thread.Sleep(2000);
                Environment.Exit(1);
            }
        }
    }
}
