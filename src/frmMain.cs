/*
 * Keeps a window of pending purchase registrations in step with a web store and lets the user
 * confirm or reject each one. A five-second timer fetches a JSON list from the store, stores it in
 * buyItems and rebuilds a scrolling panel of unseen entries. The accept and decline icons look
 * their row up in shownBuyItems and send the answer through a hidden WebBrowser that submits the
 * page's forms. The timer state is shared by several flags: lastBuyItems drives the tray balloon
 * for a change in count, falseHandle mutes that balloon once after the user's own answer, and
 * offlineMode pauses polling until a connection is back. Settings such as serverUrl, storeUrl and
 * firstMin are read and written in the executable's appSettings, and an update check compares the
 * server's version string and can download and run an update before closing.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace ZalriRio
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Appended to the storeUrl setting to form the address of the registration list fetched on
        /// each Buy tick.
        /// </summary>
        public const string regTxt = "/success-vip/reg.txt";
        /// <summary>
        /// Pixels the scrollbar moves per wheel event; only the sign of the wheel delta is used,
        /// not its size.
        /// </summary>
        const int scrollChange = 5;
        /// <summary>
        /// Compared as plain text to the server's version in CheckUpdates, so any difference,
        /// higher or lower, is offered as an update.
        /// </summary>
        const string version = "1.0";

        /// <summary>
        /// Chooses what looper_Tick refreshes; the Ticket case does nothing. Buy is the default
        /// because it is the first member.
        /// </summary>
        enum AppMenu
        {
            Buy,
            Ticket
        };

        /// <summary>
        /// Values come from a cast of BuyRegItem.vip_type, so the order is the mapping: 0 is NoVIP
        /// and 6 is Premium. A number outside 0 to 6 gives null from GetVIPIcon and GetVIPName.
        /// </summary>
        enum VIPType
        {
            NoVIP,
            VIP,
            VIP_,
            VIP__,
            GVIP,
            DVIP,
            Premium
        };

        /// <summary>
        /// Latest registrations from the store. lastBuyItems keeps the previous tick's array so
        /// their lengths can be compared.
        /// </summary>
        BuyRegItem[] buyItems;
        BuyRegItem[] lastBuyItems;
        /// <summary>
        /// The filtered array that was drawn. Click handlers index it with the number at the end of
        /// the clicked control's name, so it must be the array those controls were built from.
        /// </summary>
        BuyRegItem[] shownBuyItems;
        System.ComponentModel.Container bpcomponents;
        NotifyIcon notifyIconMain;
        /// <summary>
        /// Set by the tray exit item and after an update download so that FormClosing lets the form
        /// close instead of hiding it.
        /// </summary>
        bool closeMenu;
        /// <summary>
        /// When true, closing the window hides it to the tray and the minimize box is removed.
        /// </summary>
        bool closeToMinimize;
        /// <summary>
        /// Set after an accept or decline so the next Buy tick does not announce the changed count
        /// as a new purchase.
        /// </summary>
        bool falseHandle;
        /// <summary>
        /// Set once the user acknowledges the offline message; while it is set, each tick only
        /// probes the connection.
        /// </summary>
        bool offlineMode;
        /// <summary>
        /// Primary screen bounds, used to center the window when it is restored from the tray.
        /// </summary>
        Rectangle screenArea;
        AppMenu curMenu;
        /// <summary>
        /// Scroll position saved by DisposeAll before the old scrollbar is destroyed, so a redraw
        /// keeps the view.
        /// </summary>
        int lastScrollValue;
        WebBrowser wbRequester;

        /// <summary>
        /// Hold the most recently created controls. buyPanel and buyScroll are disposed on each
        /// redraw, and the rest are overwritten row by row.
        /// </summary>
        Panel buyPanel;
        GroupBox buyGroup;
        PictureBox vipBox;
        PictureBox acceptBox;
        PictureBox declineBox;
        VScrollBar buyScroll;
        Label buyInfo;

        Timer looper;

        /// <summary>
        /// Builds the tray icon and its menu before InitializeComponent. The icon stays hidden
        /// until ToTray or NotifyBaloon makes it visible.
        /// </summary>
        public frmMain()
        {
            bpcomponents = new System.ComponentModel.Container();

            // NotifyIcon
            ContextMenu notifyContext = new ContextMenu();
            MenuItem showMenu = new MenuItem();
            showMenu.Index = 1;
            showMenu.Text = "Mostrar";
            showMenu.Click += showMenu_Click;
            MenuItem exitMenu = new MenuItem();
            exitMenu.Index = 3;
            exitMenu.Text = "Salir";
            exitMenu.Click += exitMenu_Click;

            notifyContext.MenuItems.AddRange(new MenuItem[] { showMenu, exitMenu });

            // Passing bpcomponents puts the icon in that container.
            notifyIconMain = new NotifyIcon(bpcomponents);
            notifyIconMain.ContextMenu = notifyContext;
            notifyIconMain.Icon = Properties.Resources.AppIco;
            notifyIconMain.MouseClick += notifyIconMain_Click;
            notifyIconMain.BalloonTipClicked += notifyIconMain_BallonTipClicked;

            InitializeComponent();

            // Window Area
            screenArea = Screen.PrimaryScreen.Bounds;

            // WebBrowser
            wbRequester = new WebBrowser();
        }

        /// <summary>
        /// Rebuilds the purchase list from scratch: it drops the old panel and scrollbar, filters
        /// out seen entries and lays out 150-pixel rows inside one panel. The panel moves up by the
        /// scroll value.
        /// </summary>
        void DrawBuyGUI()
        {
            Console.WriteLine("Drawing Buy GUI...");

            DisposeAll();

            // If every entry is seen, the old controls are already gone and nothing is drawn, and
            // shownBuyItems keeps its earlier contents.
            BuyRegItem[] buyItemsFiltered = buyItems.Where(x => !x.seen).ToArray();
            if (buyItemsFiltered == null || buyItemsFiltered.Length == 0)
                return;

            shownBuyItems = buyItemsFiltered;

            // The count sets the scroll range. With 6 items the maximum is 150*6-600 = 300, which
            // brings the last row into the 600-pixel view. With 4 or fewer items the bar is hidden
            // and its maximum is 1.
            int items = buyItemsFiltered.Length;

            // Scroll
            buyScroll = new VScrollBar()
            {
                Top = 50,
                Left = 460,
                Width = 23,
                Height = 600,
                Maximum = items > 4 ? (150*items) - 600 : 1,
                Visible = items > 4
            };
            Controls.Add(buyScroll);
            buyScroll.ValueChanged += buyScroll_ValueChanged;
            // Restores the saved position, clamped to the new range: a saved 450 with a maximum of
            // 300 becomes 300. The new panel's Top is computed from this value next.
            if (lastScrollValue != 0)
                buyScroll.Value = Math.Min(lastScrollValue, buyScroll.Maximum);

            // Its Top starts 50 pixels down, below the menu strip and panel1, minus the scroll
            // offset.
            buyPanel = new Panel()
            {
                Top = -buyScroll.Value + 50,
                Left = 0,
                Width = 465,
                Height = 150 * items
            };
            Controls.Add(buyPanel);
            // Removing the handler before adding it leaves one wheel handler no matter how many
            // times the list is redrawn.
            MouseWheel -= frmMain_MouseWheel;
            MouseWheel += frmMain_MouseWheel;

            for (int i = 0; i < items; i++)
            {
                var item = buyItemsFiltered[i];
                VIPType type = (VIPType)item.vip_type;

                // Buy Object
                buyGroup = new GroupBox()
                {
                    Name = "gbBuyGroup" + i,
                    Text = String.Format("[{0}] El usuario {1} ha comprado el rango {2}", item.id, item.email, GetVIPName(type)),
                    Left = 5,
                    Top = 150 * i,
                    Width = 450,
                    Height = 150,
                    Tag = "Antes de aceptar o declinar el pedido debes ir a PayPal y comprobar si el pago se ha efectuado correctamente."
                };
                // The suffix i is the index into buyItemsFiltered, which is also shownBuyItems.
                // The click handlers parse it back from the name.
                buyPanel.Controls.Add(buyGroup);

                vipBox = new PictureBox()
                {
                    Name = "pcbVIPBox" + i,
                    Left = 5,
                    Top = 17,
                    Width = 128,
                    Height = 128,
                    Image = GetVIPIcon(type)
                };
                buyGroup.Controls.Add(vipBox);

                // Shows the email, the rank name, the payment time formatted day/month/year with a
                // 24-hour clock, and the IP.
                buyInfo = new Label()
                {
                    Name = "txtBuyInfo" + i,
                    Left = 140,
                    Top = 25,
                    Width = 200,
                    Height = 120,
                    Text = "Email: " + item.email + Environment.NewLine +
                            "Item: " + GetVIPName(type) + Environment.NewLine +
                            "Fecha del pago: " + Helper.UnixTimeStampToDateTime(item.date).ToString("dd/MM/yyyy HH:mm:ss") + Environment.NewLine +
                            "IP: " + item.ip
                };
                buyGroup.Controls.Add(buyInfo);

                acceptBox = new PictureBox()
                {
                    Name = "pcbAccept" + i,
                    Top = 25,
                    Left = 400,
                    Width = 32,
                    Height = 32,
                    Image = Properties.Resources.accept
                };
                buyGroup.Controls.Add(acceptBox);
                acceptBox.MouseClick += acceptBox_MouseClick;

                declineBox = new PictureBox()
                {
                    Name = "pcbDecline" + i,
                    Top = 70,
                    Left = 400,
                    Width = 32,
                    Height = 32,
                    Image = Properties.Resources.decline
                };
                buyGroup.Controls.Add(declineBox);
                declineBox.MouseClick += declineBox_MouseClick;
            }

            // Puts the panel lowest in the form's z-order so the scrollbar and menu stay drawn
            // over it as it scrolls.
            buyPanel.SendToBack();
        }

        /// <summary>
        /// Saves the scroll value before disposing the scrollbar, since the value is lost with it.
        /// The fields still point at the disposed controls afterwards.
        /// </summary>
        void DisposeAll()
        {
            if (buyScroll != null)
            {
                lastScrollValue = buyScroll.Value;
                buyScroll.Dispose();
            }
            if (buyPanel != null)
                buyPanel.Dispose();
        }

        /// <summary>
        /// Shows the tray icon first, since a balloon needs a visible icon. time is in
        /// milliseconds.
        /// </summary>
        void NotifyBaloon(string title, string tooltip, int time = 1000)
        {
            notifyIconMain.Visible = true;
            notifyIconMain.BalloonTipText = tooltip;
            notifyIconMain.BalloonTipTitle = title;
            notifyIconMain.ShowBalloonTip(time);
        }

        Bitmap GetVIPIcon(VIPType type)
        {
            switch (type)
            {
                case VIPType.NoVIP: return Properties.Resources.novip;
                case VIPType.VIP: return Properties.Resources.vip;
                case VIPType.VIP_: return Properties.Resources.vip_;
                case VIPType.VIP__: return Properties.Resources.vip__;
                case VIPType.GVIP: return Properties.Resources.gvip;
                case VIPType.DVIP: return Properties.Resources.dvip;
                case VIPType.Premium: return Properties.Resources.premium;
                default: return null;
            }
        }

        string GetVIPName(VIPType type)
        {
            switch (type)
            {
                case VIPType.NoVIP: return "No VIP";
                case VIPType.VIP: return "VIP";
                case VIPType.VIP_: return "VIP+";
                case VIPType.VIP__: return "VIP++";
                case VIPType.GVIP: return "Golden VIP";
                case VIPType.DVIP: return "Diamond VIP";
                case VIPType.Premium: return "Premium";
                default: return null;
            }
        }

        /// <summary>
        /// Adds the key to the executable's appSettings or overwrites it, then saves.
        /// RefreshSection lets later ConfigurationManager reads see the new value. Configuration
        /// errors are written to the console and the value is not stored.
        /// </summary>
        void UpdateSettings(string key, string value)
        {
            try
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                    settings.Add(key, value);
                else
                    settings[key].Value = value;
                configFile.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Opens the config file on every call. Returns null for a missing key or a configuration
        /// error. Callers that concatenate the result then get only the path part.
        /// </summary>
        string GetValue(string key)
        {
            try
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                return settings[key] == null ? null : settings[key].Value;
            }
            catch (ConfigurationErrorsException ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Called with null from Resize and with the event args from FormClosing. A Windows
        /// shutdown is let through, so the system is not blocked. Cancelling the close keeps the
        /// form alive while it is hidden.
        /// </summary>
        void ToTray(FormClosingEventArgs e)
        {
            if (e != null && e.CloseReason == CloseReason.WindowsShutDown)
                return;

            notifyIconMain.Visible = true;
            Hide();

            // firstMin is stored once, so the explanatory balloon appears only the first time with
            // a given config file.
            if (GetValue("firstMin") == null)
            {
                UpdateSettings("firstMin", "true");
                NotifyBaloon("ZalriRio", "El programa se ha minimizado a la barra de tareas de Windows.", 1000);
            }

            if(e != null)
                e.Cancel = true;
        }

        /// <summary>
        /// A WebException ends the check silently, even when notify is true. A null deserialization
        /// result is ignored. Load passes false, so a prompt appears only when the versions differ.
        /// </summary>
        void CheckUpdates(bool notify = true)
        {
            string json;
            try
            {
                json = Helper.MakeRequest(GetValue("serverUrl") + "/database.php?get=store&array=App");
            }
            catch (WebException)
            {
                return;
            }
            var upd = JsonConvert.DeserializeObject<UpdateItem>(json);

            if(upd != null)
                if (upd.version == version)
                {
                    if(notify)
                        MessageBox.Show("Esta aplicación utiliza la última versión", "Todo está actualizado", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    if (MessageBox.Show("Se ha detectado una nueva actualización (v" + upd.version + ") para esta aplicación, ¿desea actualizar?", "Una nueva actualización encontrada", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
                        StartUpdate(upd.link);
                }
        }

        void StartUpdate(string url)
        {
            // Goes on only if the link contains "exe" anywhere in it.
            if (!url.Contains("exe"))
                return;

            // Downloads asynchronously to update.exe beside the executable. DownloadCompleted
            // handles the end of the download.
            using (WebClient client = new WebClient())
            {
                client.DownloadFileCompleted += DownloadCompleted;
                client.DownloadFileAsync(new Uri(url), Application.StartupPath + "\\update.exe");
            }
        }

        /// <summary>
        /// On success, starts the downloaded file and closes the form. closeMenu is set first so
        /// FormClosing does not hide it to the tray instead. On error it does nothing.
        /// </summary>
        void DownloadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
                return;

            Process.Start(Application.StartupPath + "\\update.exe");
            closeMenu = true;
            Close();
        }

        #region Events
        /// <summary>
        /// Creates the polling timer, runs one tick at once so the list appears without a
        /// five-second wait, then checks for updates without the up-to-date message.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            looper = new Timer()
            {
                Interval = 5000,
                Enabled = true
            };
            looper.Tick += looper_Tick;
            looper.Start();

            looper_Tick(null, null);

            CheckUpdates(false);
        }

        /// <summary>
        /// Restoring hides the tray icon. Minimizing sends the form to the tray unless
        /// closeToMinimize is set, in which case the minimize box is hidden anyway.
        /// </summary>
        private void frmMain_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Normal)
                notifyIconMain.Visible = false;
            else if (WindowState == FormWindowState.Minimized)
                if(!closeToMinimize)
                    ToTray(null);
        }

        /// <summary>
        /// Only a left click restores; the right button opens the context menu. Centering example:
        /// a screen 1920 wide and a window 500 wide give X = 960-250 = 710.
        /// </summary>
        private void notifyIconMain_Click(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Show();
                WindowState = FormWindowState.Normal;
                Location = new Point(screenArea.Width / 2 - Width / 2, screenArea.Height / 2 - Height / 2);
            }
        }

        /// <summary>
        /// Restores without re-centering, unlike the left click and the balloon click.
        /// </summary>
        private void showMenu_Click(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
        }

        private void exitMenu_Click(object sender, EventArgs e)
        {
            closeMenu = true;
            Close();
        }

        /// <summary>
        /// The close goes ahead unless it did not come from closeMenu and minimize-on-close is on.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!closeMenu)
                if(closeToMinimize)
                    ToTray(e);
        }

        /// <summary>
        /// The flag and the check mark are flipped separately. Both start false, so they stay in
        /// step.
        /// </summary>
        private void optionsMenuItem1_Click(object sender, EventArgs e)
        {
            closeToMinimize = !closeToMinimize;
            ((ToolStripMenuItem)sender).Checked = !((ToolStripMenuItem)sender).Checked;

            MinimizeBox = !closeToMinimize;
        }

        /// <summary>
        /// Each tick either probes the connection while offline or, on the Buy view, fetches, draws
        /// and announces changes. Any exception goes to the catch below.
        /// </summary>
        private void looper_Tick(object sender, EventArgs e)
        {
            try
            {
                // Modo sin conexión

                if (offlineMode)
                {
                    // Comprueba si hay conexión...
                    if (Helper.CheckForInternetConnection())
                        offlineMode = false;

                    return;
                }

                // Solo actualiza retodo si el menú está activo
                switch (curMenu)
                {
                    // COMPRAS
                    case AppMenu.Buy:
                        // Fetches the text at storeUrl plus regTxt, which is parsed as an array of
                        // registrations.
                        string json = BuyRegItem.GetRegistration(GetValue("storeUrl") + regTxt);
                        buyItems = JsonConvert.DeserializeObject<BuyRegItem[]>(json);

                        if (buyItems != null)
                            DrawBuyGUI();

                        // Announces a purchase when the count differs from the last tick, whether
                        // it rose or fell. The message names the array's last element.
                        if (buyItems != null && lastBuyItems != null)
                            if (lastBuyItems.Length != buyItems.Length)
                                if (!falseHandle)
                                    NotifyBaloon("ZalriRio", "El usuario " + buyItems[buyItems.Length - 1].email + " quiere comprar " + GetVIPName((VIPType)buyItems[buyItems.Length - 1].vip_type) + "!", 1000);

                        // Cleared after one Buy tick, so only the tick after the user's own click
                        // is muted.
                        if (falseHandle)
                            falseHandle = false;

                        lastBuyItems = buyItems;

                        break;

                    // TICKETS
                    case AppMenu.Ticket:

                        break;
                }
            }
            catch
            {
                // The timer is stopped while a message box is open so further ticks cannot stack
                // more boxes. It restarts afterwards in both branches.
                looper.Stop();
                if(!Helper.CheckForInternetConnection())
                {
                    if (MessageBox.Show("Estás sin conexión a internet, por ello se ha deshabilitado la actualización automática para evitar errores, cuando recuperes la conexión automáticamente la aplicación volverá a actualizarse sola.", "Sin conexión a Internet", MessageBoxButtons.OK, MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.OK)
                        offlineMode = true;
                }
                else
                    if (MessageBox.Show("Ha ocurrido una excepción, esto puede significar varias cosas, una de ellas es que quizás esta aplicación está anticuada, ¿desea comprobar si hay nuevas actualizaciones?", "Una excepción ha ocurrido", MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == System.Windows.Forms.DialogResult.Yes)
                        CheckUpdates();
                looper.Start();
            }
        }

        /// <summary>
        /// Moves the panel opposite to the scroll value while keeping the 50-pixel offset.
        /// </summary>
        private void buyScroll_ValueChanged(object sender, EventArgs e)
        {
            buyPanel.Top = -buyScroll.Value + 50;
        }

        /// <summary>
        /// A negative delta scrolls down. Example: value 298 with a maximum of 300 becomes min(303,
        /// 300) = 300.
        /// </summary>
        private void frmMain_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta < 0 && buyScroll.Value < buyScroll.Maximum)
                buyScroll.Value = Math.Min(buyScroll.Value + scrollChange, buyScroll.Maximum);
            else if (e.Delta > 0 && buyScroll.Value > 0)
                buyScroll.Value = Math.Max(buyScroll.Value - scrollChange, 0);
        }

        /// <summary>
        /// A name such as "pcbAccept3" yields 3, which selects shownBuyItems[3]. The answer is sent
        /// with confirmed=1, and falseHandle mutes the next count-change balloon.
        /// </summary>
        private void acceptBox_MouseClick(object sender, MouseEventArgs e)
        {
            int id = int.Parse(((PictureBox)sender).Name.Replace("pcbAccept", ""));
            BuyRegItem item = shownBuyItems[id];

            wbRequester.Navigate(GetValue("serverUrl") + "/success-vip/confirmator.php?uuid=" + item.uuid + "&confirmed=1");
            // Removing the handler before adding it keeps one DocumentCompleted handler across
            // repeated clicks.
            wbRequester.DocumentCompleted -= wbRequester_BuyPart_DocumentCompleted;
            wbRequester.DocumentCompleted += wbRequester_BuyPart_DocumentCompleted;

            falseHandle = true;
        }

        /// <summary>
        /// Same as accept, but parses the "pcbDecline" suffix and sends confirmed=0.
        /// </summary>
        private void declineBox_MouseClick(object sender, MouseEventArgs e)
        {
            int id = int.Parse(((PictureBox)sender).Name.Replace("pcbDecline", ""));
            BuyRegItem item = shownBuyItems[id];

            wbRequester.Navigate(GetValue("serverUrl") + "/success-vip/confirmator.php?uuid=" + item.uuid + "&confirmed=0");
            wbRequester.DocumentCompleted -= wbRequester_BuyPart_DocumentCompleted;
            wbRequester.DocumentCompleted += wbRequester_BuyPart_DocumentCompleted;

            falseHandle = true;
        }

        /// <summary>
        /// Submits every form on each page the hidden browser finishes loading, including pages
        /// reached by those submissions.
        /// </summary>
        private void wbRequester_BuyPart_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            foreach (HtmlElement _form in wbRequester.Document.Forms)
                _form.InvokeMember("submit");
        }

        /// <summary>
        /// Behaves like a left click on the tray icon: shows, restores and centers the window.
        /// </summary>
        private void notifyIconMain_BallonTipClicked(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
            Location = new Point(screenArea.Width / 2 - Width / 2, screenArea.Height / 2 - Height / 2);
        }
        #endregion

        #region MenuDrop
        /// <summary>
        /// Only switches the view. The list is redrawn on the next timer tick.
        /// </summary>
        private void comprasToolStripMenuItem_Click(object sender, EventArgs e)
        {
            curMenu = AppMenu.Buy;
        }

        private void comprobarActualizacionesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CheckUpdates();
        }

        /// <summary>
        /// Opens a new, non-modal About window on every click.
        /// </summary>
        private void acercaDeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            frmAbout about = new frmAbout();
            about.Show();
        }
        #endregion
    }
}
