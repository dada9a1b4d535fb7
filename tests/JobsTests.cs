/*
 * Runs the program's main window against a python3 store script that serves a temporary folder on
 * a free loopback port, with the app config pointed at it. Tests write reg.txt (purchases) and
 * App.json (latest version) into that folder. They drive frmMain through its menus, and reach its
 * private fields and protected handlers by reflection. Wait pumps the WinForms message loop until
 * a condition holds or time runs out, and Answer clicks the message boxes that calls would
 * otherwise block on. SetUp must finish first, since frmMain contacts the store as soon as it is
 * shown.
 */
using NUnit.Framework;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace ZalriRio.Tests
{
    // The jobs of the program, through frmMain as Program.Main makes it, against the store stand-in (stubs/store.py)
    [TestFixture, Apartment(ApartmentState.STA)]
    public class JobsTests
    {
        // A copy of this assembly is the update that the update check downloads and starts: it does nothing
        static void Main() { }

        /// <summary>
        /// Temporary folder served by the store script; TearDown deletes it.
        /// </summary>
        string data;
        /// <summary>
        /// Loopback port the store listens on, picked fresh for each test.
        /// </summary>
        int port;
        /// <summary>
        /// The running store script; the offline test replaces it when it restarts the store.
        /// </summary>
        Process store;
        /// <summary>
        /// The window under test; stays null until Start or a test creates it.
        /// </summary>
        frmMain form;

        [SetUp]
        public void StartStore()
        {
            data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(data);
            WriteRegistrations();
            WriteApp("1.0", "");
            // Binding port 0 lets the system pick a free port, and the listener stops at once so
            // the store script can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            RunStore();

            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var settings = config.AppSettings.Settings;
            // Old keys are removed first, so a firstMin saved by an earlier test does not carry
            // over and each URL holds only this test's port.
            foreach (string key in new[] { "storeUrl", "serverUrl", "firstMin" })
                settings.Remove(key);
            settings.Add("storeUrl", Store(""));
            settings.Add("serverUrl", Store(""));
            // Helper reopens this file on each connection check, so the saved values reach the
            // program.
            config.Save(ConfigurationSaveMode.Modified);
        }

        [TearDown]
        public void Stop()
        {
            // Disposing the polling timer first stops its ticks from reaching a form that is being
            // disposed.
            if (form != null)
            {
                Field<Timer>("looper").Dispose();
                form.Dispose();
            }
            // The store may already be gone, as when a test killed it.
            if (!store.HasExited)
                store.Kill();
            Directory.Delete(data, true);
        }

        [Test]
        public void Start_OpensTheMainWindowWithItsMenus_AndNoMessageWhenUpToDate()
        {
            Start();
            Assert.That(form.Text, Is.EqualTo("ZalriRio"));
            Assert.That(form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text), Is.EqualTo(new[] { "Administración", "Opciones", "Ayuda" }));
            // No message box means the start-up check found nothing newer than version 1.0.
            Assert.That(MessageBox(), Is.Null);
        }

        [Test]
        public void PurchasesList_ShowsEachUnseenPurchase_WithAScrollBarThatTheWheelMoves()
        {
            Start();
            var boxes = Boxes();
            // Purchase 1 is already seen, so boxes start at id 2; the titles map vip_type 2, 4, 5,
            // 6 and 0 to the rank names shown.
            Assert.That(boxes.Select(b => b.Text), Is.EqualTo(new[] {
                "[2] El usuario user2@example.com ha comprado el rango VIP+",
                "[3] El usuario user3@example.com ha comprado el rango Golden VIP",
                "[4] El usuario user4@example.com ha comprado el rango Diamond VIP",
                "[5] El usuario user5@example.com ha comprado el rango Premium",
                "[6] El usuario user6@example.com ha comprado el rango No VIP" }));
            // The label shows id 2's date, 1785000002 epoch seconds, in local time in a day-first
            // format.
            Assert.That(boxes[0].Controls.OfType<Label>().Single().Text, Is.EqualTo(string.Join(Environment.NewLine,
                "Email: user2@example.com", "Item: VIP+",
                "Fecha del pago: " + new DateTime(2026, 7, 25, 17, 20, 2, DateTimeKind.Utc).ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss"),
                "IP: 192.0.2.2")));
            Assert.That(boxes.SelectMany(b => b.Controls.OfType<PictureBox>()).All(p => p.Image != null));

            // After a redraw by the timer one wheel step moves by 5, and the next redraw keeps the list where it was
            Wait(() => boxes[0].IsDisposed);
            var scroll = form.Controls.OfType<VScrollBar>().Single();
            Assert.That(scroll.Visible);
            // A delta of -120 is one wheel notch downward.
            Raise(form, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
            Assert.That(scroll.Value, Is.EqualTo(5));
            Assert.That(Boxes()[0].Parent.Top, Is.EqualTo(45));
            boxes = Boxes();
            Wait(() => boxes[0].IsDisposed);
            // Rebuilding the list must keep the scroll position, so the panel stays at 45.
            Assert.That(Boxes()[0].Parent.Top, Is.EqualTo(45));

            // The wheel stops at either end of a bar dragged near it
            scroll = form.Controls.OfType<VScrollBar>().Single();
            // A step of 5 from Maximum minus 2 would overshoot, so the value is clamped to
            // Maximum; likewise a step up from 2 is clamped to 0.
            scroll.Value = scroll.Maximum - 2;
            Raise(form, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
            Assert.That(scroll.Value, Is.EqualTo(scroll.Maximum));
            scroll.Value = 2;
            Raise(form, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            Assert.That(scroll.Value, Is.EqualTo(0));
        }

        [Test]
        public void NewPurchase_RaisesTheBalloon_WhoseClickBringsTheWindowBackCentred()
        {
            Start();
            // Purchase 7, unseen with vip_type 6, is added so that the next poll finds exactly one
            // new purchase.
            WriteRegistrations(Purchase(7, 6, false));
            Wait(() => Boxes().Length == 6);
            Assert.That(Field<NotifyIcon>("notifyIconMain").BalloonTipText, Is.EqualTo("El usuario user7@example.com quiere comprar Premium!"));

            form.Hide();
            // The balloon click handler is private, so it is invoked by reflection with a null
            // sender.
            form.GetType().GetMethod("notifyIconMain_BallonTipClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            var screen = Screen.PrimaryScreen.Bounds;
            Assert.That(form.Visible);
            // Centred means equal space on each side: a 1920-wide screen and a 400-wide form give
            // x = 960 - 200 = 760.
            Assert.That(form.Location, Is.EqualTo(new System.Drawing.Point(screen.Width / 2 - form.Width / 2, screen.Height / 2 - form.Height / 2)));
        }

        [Test]
        public void Accept_OpensTheConfirmatorForThatPurchase_WhichThenLeavesTheList()
        {
            Start();
            // Box 1 holds purchase 3 (uuid u3), and its accept picture is named after that box
            // index, 1.
            var accept = Boxes()[1].Controls.OfType<PictureBox>().Single(p => p.Name == "pcbAccept1");
            Raise(accept, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));

            // Mono's WebBrowser has no engine: load the page it was sent to and submit its form as it would
            var page = new Uri(Store("/success-vip/confirmator.php?uuid=u3&confirmed=1"));
            using (var browser = new WebClient())
            {
                // The GET checks that the page holds a POST form; the query is then posted as the
                // form body to the bare path, which GetLeftPart returns without the query.
                StringAssert.Contains("<form method=\"post\"", browser.DownloadString(page));
                browser.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                browser.UploadString(page.GetLeftPart(UriPartial.Path), page.Query.TrimStart('?'));
            }
            // Once the confirmation is posted, purchase 3 must leave the list on a later poll.
            Wait(() => Boxes().Length == 4);
            Assert.That(Boxes().Select(b => b.Text.Substring(0, 3)), Is.EqualTo(new[] { "[2]", "[4]", "[5]", "[6]" }));
        }

        [Test]
        public void LastPurchaseSeen_LeavesNoBox()
        {
            Start();
            string registrations = Path.Combine(data, "reg.txt");
            // Every unseen flag becomes true, so no purchase is left to show.
            File.WriteAllText(registrations, File.ReadAllText(registrations).Replace("\"seen\":false", "\"seen\":true"));
            Wait(() => Boxes().Length == 0);
        }

        [Test]
        public void Offline_PausesPolling_UntilTheStoreAnswersAgain()
        {
            // Waiting for the exit ensures the port refuses connections before the form makes its
            // first check.
            store.Kill();
            store.WaitForExit();
            form = new frmMain();
            // Started offline: the offline message, and the window still opens
            Assert.That(Answer(DialogResult.OK, form.Show), Is.EqualTo("Sin conexión a Internet"));
            Assert.That(form.Visible);
            WriteRegistrations(Purchase(7, 6, false));
            // The new purchase and the sleep give a running poll time to fail and raise a box;
            // none must appear.
            Thread.Sleep(5500);
            Application.DoEvents();
            Assert.That(MessageBox(), Is.Null, "no message box while polling is paused");

            // The store restarts on the same port and polling must resume by itself; the longer
            // 15-second wait allows for the paused check.
            RunStore();
            Wait(() => Boxes().Length == 6, 15);
        }

        [Test]
        public void CheckForUpdates_UpToDate_IgnoresALinkWithoutExe_AndUpdatesToAnExe()
        {
            Start();
            var check = Menu("Ayuda", "Comprobar actualizaciones");
            // App.json says 1.0, the same as the assembly version, so the check reports that the
            // program is up to date.
            Assert.That(Answer(DialogResult.OK, check.PerformClick), Is.EqualTo("Todo está actualizado"));

            string update = Path.Combine(Application.StartupPath, "update.exe");
            // Version 2.0 is newer but its link is not an .exe, so after Yes nothing is downloaded
            // and the form stays open.
            WriteApp("2.0", Store("/update.zip"));
            Assert.That(Answer(DialogResult.Yes, check.PerformClick), Is.EqualTo("Una nueva actualización encontrada"));
            Thread.Sleep(1000);
            Application.DoEvents();
            Assert.That(form.IsDisposed, Is.False);
            Assert.That(File.Exists(update), Is.False);

            // This test assembly, whose empty Main does nothing when started, is served as the
            // update.
            File.Copy(typeof(JobsTests).Assembly.Location, Path.Combine(data, "update.exe"));
            WriteApp("2.0", Store("/update.exe"));
            Answer(DialogResult.Yes, check.PerformClick);
            try
            {
                // Accepting an .exe update downloads it into the program's folder and closes the
                // form; the downloaded bytes must match the served file.
                Wait(() => form.IsDisposed);
                Assert.That(File.ReadAllBytes(update), Is.EqualTo(File.ReadAllBytes(Path.Combine(data, "update.exe"))));
            }
            finally
            {
                // update.exe lands in the program's own folder, outside the temporary folder, so
                // it is removed here.
                File.Delete(update);
            }
        }

        [Test]
        public void Tray_CloseToTrayHidesAndSavesFirstMin_MostrarShows_MinimizeHides_SalirQuits()
        {
            Start();
            var option = Menu("Opciones", "Minimizar a la barra de tareas al cerrar");
            // Checking the option also hides the minimize box.
            option.PerformClick();
            Assert.That(option.Checked);
            Assert.That(form.MinimizeBox, Is.False);
            // With the option on, closing hides the window instead of disposing it and saves
            // firstMin as true in the config.
            form.Close();
            Assert.That(form.IsDisposed, Is.False);
            Assert.That(form.Visible, Is.False);
            Assert.That(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["firstMin"].Value, Is.EqualTo("true"));
            TrayMenu("Mostrar");
            Assert.That(form.Visible);

            // This click unchecks the option; minimizing then hides the window once the form
            // handles the state change, hence the wait.
            option.PerformClick();
            form.WindowState = FormWindowState.Minimized;
            Wait(() => !form.Visible);
            TrayMenu("Salir");
            Assert.That(form.IsDisposed);
        }

        [Test]
        public void About_OpensTheAboutWindowWithNameAndVersion()
        {
            Start();
            Menu("Ayuda", "Acerca de...").PerformClick();
            var about = Application.OpenForms.OfType<frmAbout>().Single();
            // EquivalentTo ignores order, because the designer adds lblVersion before lblName.
            Assert.That(about.Controls.Cast<Control>().Select(c => c.Text), Is.EquivalentTo(new[] { "ZalriRio", "Versión 1.0" }));
            about.Close();
        }

        void Start()
        {
            form = new frmMain();
            form.Show();
            // At least one box means the first poll has finished.
            Wait(() => Boxes().Length > 0);
        }

        void RunStore()
        {
            // store.py is looked up in the test output folder and receives the port and the data
            // folder as arguments.
            var info = new ProcessStartInfo("python3", "store.py " + port + " \"" + data + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                WorkingDirectory = TestContext.CurrentContext.TestDirectory
            };
            store = Process.Start(info);
            // Reading stderr asynchronously keeps its pipe from filling up and stalling the
            // script.
            store.BeginErrorReadLine();
            // The store is ready once a TCP connect succeeds; refused connects are retried until
            // Wait times out.
            Wait(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
        }

        string Store(string path)
        {
            // Store("") gives the root URL that both config settings use.
            return "http://127.0.0.1:" + port + path;
        }

        static string Purchase(int id, int vipType, bool seen)
        {
            return "{\"id\":" + id + ",\"uuid\":\"u" + id + "\",\"email\":\"user" + id + "@example.com\",\"vip_type\":" + vipType +
                ",\"date\":" + (1785000000 + id) + ",\"ip\":\"192.0.2." + id + "\",\"seen\":" + (seen ? "true" : "false") + "}";
        }

        void WriteRegistrations(params string[] more)
        {
            // Purchase 1 is seen and the rest are unseen; no purchase uses vip_type 3, and
            // purchase 6 uses 0.
            var purchases = new[] { Purchase(1, 1, true), Purchase(2, 2, false), Purchase(3, 4, false), Purchase(4, 5, false), Purchase(5, 6, false), Purchase(6, 0, false) };
            // The whole file is rewritten, so any extra purchases follow the six base ones.
            File.WriteAllText(Path.Combine(data, "reg.txt"), "[" + string.Join(",", purchases.Concat(more)) + "]");
        }

        void WriteApp(string version, string link)
        {
            // Writes JSON with UpdateItem's version and link fields.
            File.WriteAllText(Path.Combine(data, "App.json"), "{\"version\":\"" + version + "\",\"link\":\"" + link + "\"}");
        }

        GroupBox[] Boxes()
        {
            // Only group boxes inside panels placed directly on the form are counted.
            return form.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<GroupBox>()).ToArray();
        }

        ToolStripMenuItem Menu(string menu, string item)
        {
            // Single throws when the menu or item is missing or duplicated, which fails the test.
            var top = (ToolStripMenuItem)form.MainMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == menu);
            return (ToolStripMenuItem)top.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == item);
        }

        void TrayMenu(string item)
        {
            // The tray menu is a ContextMenu, so its items are MenuItem objects, not ToolStrip
            // items.
            Field<NotifyIcon>("notifyIconMain").ContextMenu.MenuItems.Cast<MenuItem>().Single(i => i.Text == item).PerformClick();
        }

        T Field<T>(string name)
        {
            // Reads a private instance field of frmMain; a wrong name gives a null FieldInfo and
            // therefore an exception.
            return (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static void Raise(Control control, string method, EventArgs e)
        {
            // The method is looked up on Control but invoked virtually, so a subclass's override
            // runs.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        static Form MessageBox()
        {
            // Message boxes are matched by the form type name MessageBoxForm; the result is null
            // when none is open.
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
        }

        // Answers the message box that action opens by clicking its button as a user would; gives back its title
        static string Answer(DialogResult button, Action action)
        {
            string title = null;
            // The timer ticks on this thread's message loop, so it also runs inside a modal box's
            // loop while the action blocks.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                var box = MessageBox();
                if (box == null)
                    return;
                // Stopping the timer before the click keeps later ticks from acting on another
                // box.
                timer.Stop();
                title = box.Text;
                // The button text is the enum name, such as OK or Yes.
                box.Controls.OfType<Button>().Single(b => b.Text == button.ToString()).PerformClick();
            };
            timer.Start();
            action();
            // This covers boxes that appear only after the action returns, and times out if no box
            // ever appears.
            Wait(() => title != null);
            timer.Dispose();
            return title;
        }

        static void Wait(Func<bool> done, int seconds = 12)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                // The test fails after the given number of seconds, 12 by default.
                Assert.That(DateTime.Now, Is.LessThan(end), "timed out");
                // Pumping messages lets timers, polls and handlers run while the test waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
