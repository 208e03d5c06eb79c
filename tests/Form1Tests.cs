/*
 * Drives Form1 end to end. Each test starts a loopback HttpListener that serves a version text and
 * fixed build bytes, then runs a fresh form on the shared STA thread and clicks button1. It
 * answers the first dialog that opens, then checks the dialog's buttons, the requested paths and
 * the downloaded file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Update.Tests
{
    public class Form1Tests
    {
        static readonly byte[] NewBuild = { 0x4D, 0x5A, 0x00, 0x01, 0xFF, 0x0A };
        /// <summary>
        /// Paths the listener received in this test; the listener thread adds to it, so writes are
        /// locked.
        /// </summary>
        readonly List<string> requests = new List<string>();

        // Under Mono, Windows Forms posts await continuations to the first thread that ran a
        // message loop, so every test's form runs on this one STA thread.
        static readonly BlockingCollection<Action> UiJobs = StartUiThread();

        static BlockingCollection<Action> StartUiThread()
        {
            var jobs = new BlockingCollection<Action>();
            // Runs queued jobs one at a time in order, so the tests' forms never overlap; as a
            // background thread it does not keep the process alive.
            var ui = new Thread(() => { foreach (var job in jobs.GetConsumingEnumerable()) job(); }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            return jobs;
        }

        // Presses the button against a loopback update host serving `version` (null: 404), answers the first
        // dialog with `answer`, waits for `done`, and returns the dialog's button texts.
        string[] Press(string version, bool online, DialogResult answer, Func<bool> done)
        {
            var host = new HttpListener();
            host.Prefixes.Add("http://127.0.0.1:8765/update/");
            // Without this prefix, requests under /check/ are not served by this listener, which
            // models a missing connection.
            if (online) host.Prefixes.Add("http://127.0.0.1:8765/check/");
            host.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = host.GetContext();
                        var path = context.Request.Url.AbsolutePath;
                        lock (requests) requests.Add(path);
                        // A path ending in /Version gets the version text and any other path gets
                        // the NewBuild bytes; a null version sends an empty body with status 404.
                        var body = path.EndsWith("/Version") ? Encoding.ASCII.GetBytes(version ?? "") : NewBuild;
                        if (version == null && path.EndsWith("/Version")) context.Response.StatusCode = 404;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();

            // A fresh random working directory per test keeps one test's CME_new.exe from
            // satisfying another test.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Form1 form = null;
            string[] buttons = null;
            var closed = new ManualResetEventSlim();
            UiJobs.Add(() =>
            {
                form = new Form1();
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // The first dialog is any open form other than the main one; the timer keeps
                    // polling every 100 ms until one appears.
                    var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                    if (dialog == null) return;
                    timer.Stop();
                    buttons = dialog.Controls.OfType<Button>().Select(b => b.Text).ToArray();
                    // Setting DialogResult closes the modal dialog, so the form's await can
                    // continue.
                    dialog.DialogResult = answer;
                };
                // Clicking in Shown means the message loop is already running when the dialog
                // opens.
                form.Shown += (s, e) => { ((Button)form.Controls["button1"]).PerformClick(); timer.Start(); };
                Application.Run(form);
                closed.Set();
            });
            // Waits at most 200 × 100 ms = 20 s for a dialog and for `done`.
            for (var i = 0; i < 200 && (buttons == null || !done()); i++) Thread.Sleep(100);
            // Close must run on the UI thread; ending Application.Run then signals `closed`.
            form.Invoke(new Action(form.Close));
            closed.Wait();
            // Closing the listener makes GetContext throw, which ends the server loop through its
            // catch.
            host.Close();
            return buttons;
        }

        [Fact]
        public void UpdateAvailable_AsksAndDownloadsTheNewBuild()
        {
            // The download may still hold the file open while it is polled.
            Func<bool> downloaded = () => { try { return File.ReadAllBytes("CME_new.exe").SequenceEqual(NewBuild); } catch (IOException) { return false; } };
            Assert.Equal(new[] { "Yes", "No" }, Press("1.0.2\n", true, DialogResult.Yes, downloaded));
            Assert.True(downloaded());
        }

        [Fact]
        public void CurrentVersion_SaysSoAndDownloadsNothing()
        {
            Assert.Equal(new[] { "OK" }, Press("1.0.1\n", true, DialogResult.OK, () => true));
            Assert.DoesNotContain("/update/Update.exe", requests);
        }

        [Fact]
        public void VersionDownloadFails_SaysSoAndDownloadsNothing()
        {
            Assert.Equal(new[] { "OK" }, Press(null, true, DialogResult.OK, () => true));
            Assert.DoesNotContain("/update/Update.exe", requests);
        }

        [Fact]
        public void NoConnection_SaysSoAndReadsNoVersion()
        {
            Assert.Equal(new[] { "OK" }, Press("1.0.2\n", false, DialogResult.OK, () => true));
            Assert.DoesNotContain("/update/Version", requests);
        }
    }
}
