/*
 * Builds one shared environment and the helpers that drive Form1 through it. The static
 * constructor runs before any member is used. It empties the work folder, points Mono's registry
 * and AppData into it, prepares the package bytes and serves them over HTTP on a free loopback
 * port. Tests write a fresh ini folder through Args, show the form with StartWith and poll it with
 * Until, which pumps the message loop while it waits. The assembly attribute runs tests one at a
 * time, since they all share this state.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrariRel.Model;
using Microsoft.CSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrariRel.Tests
{
    /// <summary>
    /// Drives Form1 as Program does, under Xvfb. Form1's own IniSettings parses the test host's
    /// command line, so the installer's arguments are parsed before it (Form1 asks for the country)
    /// and again before it loads. Packages come from an HttpListener on 127.0.0.1.
    /// </summary>
    public static class Installer
    {
        public static readonly string Work = Path.Combine(Directory.GetCurrentDirectory(), "work");
        public static readonly string AppData = Path.Combine(Work, "appdata");
        /// <summary>
        /// Package bytes keyed by URL path without slashes; the server answers from here, and tests
        /// compare their downloads with it.
        /// </summary>
        public static readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public static readonly string Url;
        /// <summary>
        /// Raised by each Args call; StartWith reads it afterwards, so the ini and download folders
        /// share a number, e.g. INI3 and download3.
        /// </summary>
        static int _count;

        /// <summary>
        /// Args fills {0} with the server URL. [Country] numbers are package sections: DE offers
        /// NVDA, Magnifier and USA, and a country that is not listed gets Unknown, which is only
        /// Future tool.
        /// </summary>
        public const string Ini = @"[Default]
Version = 7.1
[Package1]
Url = {0}/nvda.exe
Name = NVDA
ProgramName = nvda.exe
HasMandatory = -1
Group = 1
isHidden = -1
isMandatory = 0
[Package2]
Url = {0}/nvda-beta.exe
Name = NVDA beta
ProgramName = nvda-beta.exe
HasMandatory = -1
Group = 1
[Package3]
Url = {0}/magnifier.nvda-addon
Name = Magnifier
ProgramName = magnifier.nvda-addon
HasMandatory = -1
[Package4]
Url = {0}/future.exe
Name = Future tool
ProgramName = future.exe
HasMandatory = -1
WinVersion = 99
[Package5]
Url = {0}/usa.nvda-addon
Name = USA
ProgramName = usa.nvda-addon
HasMandatory = -1
isMandatory = -1
[Package7]
Name = After a gap
HasMandatory = -1
[Country]
NL = 1, 2, 3, 4
DE = 1,3,5
Unknown = 4
";

        static Installer()
        {
            if (Directory.Exists(Work)) Directory.Delete(Work, true);
            Directory.CreateDirectory(Path.Combine(AppData, "nvda"));
            // Mono reads both once, at first use
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Work, "registry"));
            Environment.SetEnvironmentVariable("AppData", AppData);

            // When run, it waits half a second and then writes nvda-ran.txt in its working
            // directory, so a test can tell that it ran and was waited for.
            var exe = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(Work, "nvda.exe") },
                "class Setup { static void Main() { System.Threading.Thread.Sleep(500); System.IO.File.WriteAllText(\"nvda-ran.txt\", \"\"); } }");
            Assert.Empty(exe.Errors);
            Files["nvda.exe"] = File.ReadAllBytes(exe.PathToAssembly);
            // One array of zeros, which is not a zip, for packages that are only downloaded or
            // that must fail as add-ons.
            Files["nvda-beta.exe"] = Files["future.exe"] = new byte[100000];
            Files["magnifier.nvda-addon"] = AddOn("magnifier");
            Files["usa.nvda-addon"] = AddOn("USA");

            // Port 0 makes the system choose a free port; the probe is stopped so that
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    byte[] body;
                    context.Response.KeepAlive = false;
                    if (Files.TryGetValue(context.Request.Url.AbsolutePath.Trim('/'), out body))
                    {
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        static byte[] AddOn(string name)
        {
            var zip = new MemoryStream();
            // The archive is disposed before ToArray so that its central directory gets written; a
            // closed MemoryStream still gives ToArray.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
            using (var manifest = new StreamWriter(archive.CreateEntry("manifest.ini").Open()))
                manifest.Write("summary = An add-on\nname = \"" + name + "\"\nversion = 1.0\n");
            return zip.ToArray();
        }

        /// <summary>Writes the ini into an upper-case folder, since -I upper-cases its value.</summary>
        public static string[] Args(string ini, params string[] args)
        {
            string folder = "INI" + (++_count);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "BrariRel.ini"), string.Format(ini, Url));
            // E.g. the second call of Args(Ini, "-C", "NL") gives BRARIREL.EXE -C NL -I INI2.
            return new[] { "BRARIREL.EXE" }.Concat(args).Concat(new[] { "-I", folder }).ToArray();
        }

        public static IniSettings Read(string ini)
        {
            var settings = new IniSettings(Args(ini));
            settings.Read();
            return settings;
        }

        /// <summary>Shows Form1 with these arguments and waits until its ini is read.</summary>
        public static Form1 Start(params string[] args)
        {
            return StartWith(Ini, args);
        }

        public static Form1 StartWith(string ini, params string[] args)
        {
            args = Args(ini, args);
            MethodLib.ParseParameters(args);
            var form = new Form1();
            MethodLib.ParseParameters(args);
            form.downloadPathName = Path.Combine(Work, "download" + _count) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(form.downloadPathName);
            form.Show();
            Until(() => Get<Button>(form, "btnContinue").Enabled);
            return form;
        }

        public static T Get<T>(Control form, string name) where T : Control
        {
            // Searches nested controls too; Single fails the test if no control, or more than one,
            // of type T has the name.
            return form.Controls.Find(name, true).OfType<T>().Single();
        }

        public static void Until(Func<bool> done)
        {
            // Polls every 10 ms for up to 30 seconds and pumps window messages each round; a
            // timeout fails and names the open forms.
            for (var end = DateTime.Now.AddSeconds(30); !done(); Thread.Sleep(10))
            {
                Assert.True(DateTime.Now < end, "timed out; open: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.Text)));
                Application.DoEvents();
            }
        }

        /// <summary>Runs open, and reads and closes the message box that it shows.</summary>
        public static string MessageText(Action open)
        {
            // Text stays null if open returns without showing a box.
            string text = null;
            // A Forms timer ticks on the UI thread even inside a message box's modal loop, so it
            // can close the box while open is still blocked.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null) return;
                timer.Stop();
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            };
            timer.Start();
            open();
            return text;
        }

        /// <summary>
        /// Waits by size until the installer has rewritten the file, then reads it. Polling its text
        /// would hold it open, and under Mono the installer's write then fails with a sharing violation.
        /// </summary>
        public static string[] LinesOnceLonger(string path, long length)
        {
            // Compared with the size before the installer ran, so only a write that grew the file
            // ends the wait.
            Until(() => new FileInfo(path).Length > length);
            string[] lines = null;
            Until(() => { try { lines = File.ReadAllLines(path); return true; } catch (IOException) { return false; } });
            return lines;
        }

        public static IEnumerable<string> Downloaded(Form1 form)
        {
            return Directory.GetFiles(form.downloadPathName).Select(Path.GetFileName).OrderBy(f => f);
        }
    }
}
