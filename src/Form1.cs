/*
 * Checks for a newer release when the button is clicked. A configured check URL is probed on a
 * worker thread, then a version string is downloaded from the configured update URL and compared
 * with CME_Version. If they differ and the user agrees, the update executable is downloaded as
 * CME_new.exe. Each WebClient is disposed in its completion handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Update
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Compared with the downloaded text after trailing whitespace is trimmed, so any
        /// difference, older or newer, counts as an update.
        /// </summary>
        public static readonly string CME_Version = "1.0.1";
        public Form1()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {

            CheckUpdates();
        }
        private async void CheckUpdates()
        {

            // Probing first lets an offline machine get a plain message instead of a download
            // error.
            if (await IsInternetConnected() == false)
            {
                MessageBox.Show("Нет подключения к интернету.", "Context Menu Editor",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            WebClient updater = new WebClient();
            updater.DownloadStringAsync(new Uri(ConfigurationManager.AppSettings["UpdateUrl"] + "Version"));
            updater.DownloadStringCompleted += ((s, a) =>
            {
                updater.Dispose();
                if (a.Error != null)
                {
                    MessageBox.Show($"Не удалось проверить обновления: {a.Error.Message}", "Context Menu Editor",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Trimming drops a trailing newline, so "1.0.1\n" still matches.
                if(CME_Version != a.Result.TrimEnd())
                {
                    // Example: "1.0.2\r\n" splits into "1", "0" and "2\r\n", which is shown as
                    // version 1.0 and build 2.
                    var parts = a.Result.Split('.');
                    string version = parts[0] + "." + parts[1];
                    string build = parts[2].TrimEnd();

                    if (MessageBox.Show($"Доступно обновление {version} (build {build}). {Environment.NewLine}Обновляемся?", "Context Menu Editor",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        UpdateProgram();
                    }
                }
                else MessageBox.Show($"У вас самая свежая версия", "Context Menu Editor",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            
            });
        }

        private void UpdateProgram()
        {
            // This is the process's current working directory, which can differ from the
            // executable's folder.
            string path = Environment.CurrentDirectory + "\\";
            WebClient updater = new WebClient();

            updater.DownloadFileAsync(new Uri(ConfigurationManager.AppSettings["UpdateUrl"] + "Update.exe"), path + "CME_new.exe");
            updater.DownloadFileCompleted += ((s, a) =>
            {
                updater.Dispose();
                return;
            });
        }
        private static async Task<bool> IsInternetConnected()
        {
            // The blocking request runs on a thread-pool thread so the UI stays responsive. Any
            // WebException, including HTTP error statuses, yields false; other exceptions
            // propagate.
            return await Task.Run(() =>
            {
                WebRequest webRequest = WebRequest.Create(new Uri(ConfigurationManager.AppSettings["CheckUrl"]));
                try
                {
                    using (var response = webRequest.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        reader.ReadToEnd();
                    }
                    return true;
                }
                catch (WebException)
                {
                    return false;
                }
            });
        }
    }
}
