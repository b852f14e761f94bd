/*
 * Keeps a game folder up to date from a remote patch list. When the form is shown it checks the
 * folder and starts a worker thread that downloads an XML list and compares each patch number with
 * the last one stored in rebpatch.inf. Each newer patch is applied in list order by deleting,
 * replacing, merging into or pruning GRF archives, and the number is saved after every patch, so
 * an interrupted run resumes at the next one. The worker never touches controls directly: every UI
 * change goes through small helpers that re-invoke themselves on the UI thread. Errors end in
 * ProcessException, which shows them in the embedded browser, copies them to the clipboard and
 * appends them to a log.
 */
namespace Patcher
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Management;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// The form is both the UI and the patch engine. Its fields root, settings, aktualizuj and
    /// ThrMain are shared between the UI thread and the worker thread started in formPatcher_Shown,
    /// and the worker changes root when it falls back.
    /// </summary>
    [ComVisible(true)]
    public class formPatcher : Form
    {
        private IContainer components;
        private Button btnClose;
        private Button btnReplay;
        private Button btnSettings;
        private Button btnStart;
        /// <summary>
        /// Numeric patch kinds produced by typeToInt from the XML type attribute. PatchClient
        /// switches on them; PATCH_TEXT and PATCH_INVALID have no action of their own, so such
        /// patches only advance the stored patch number.
        /// </summary>
        public const int PATCH_DELETE = 2;
        public const int PATCH_INVALID = -1;
        public const int PATCH_PATCH = 3;
        public const int PATCH_REMOVE = 5;
        public const int PATCH_REWRITE = 1;
        public const int PATCH_TEXT = 4;
        /// <summary>
        /// Set by PatchClient when the XML lists a patcher version above VERSION, then handed to
        /// UpdateCheck.
        /// </summary>
        private bool aktualizuj;
        private WebBrowser browser;
        private Panel browserPanel;
        /// <summary>
        /// Backup base address. PatchClient copies it into both root and wc.BaseAddress when the
        /// list cannot be downloaded from root, so every later download in that run uses it too.
        /// </summary>
        public string fallback = ConfigurationManager.AppSettings["fallback"] ?? "http://patcher.example/";
        /// <summary>
        /// Folder, relative to the game directory, where rewrite and patch downloads are stored
        /// before they are copied or merged; DownloadFile creates it on demand.
        /// </summary>
        public string patchdir = @"RebornPatch\";
        /// <summary>
        /// Holds the system default proxy; PatchClient sets credentials on it after a 407 reply and
        /// then retries.
        /// </summary>
        private IWebProxy proxy;
        private ToolStripStatusLabel lblDownPrg;
        private ToolStripStatusLabel lblStatus;
        private ProgressBar progBar;
        /// <summary>
        /// Primary base for relative paths. DownloadFile prefixes it for the size request, while wc
        /// resolves the same relative path through BaseAddress.
        /// </summary>
        public string root = ConfigurationManager.AppSettings["root"] ?? "https://patcher.example/";
        /// <summary>
        /// One byte per SET_* index, loaded from byte 4 onward of rebpatch.inf by LoadSettings. All
        /// entries stay 0, the first value of each group, when the file is missing.
        /// </summary>
        private byte[] settings = new byte[SETTINGS_COUNT];
        private StatusStrip statusBar;
        private formSettings setForm;
        /// <summary>
        /// SET_EFF, SET_PETS, SET_MF, SET_HKCU, SET_ANTISHAKE and SET_SCREEN are indices into
        /// settings. The constants after each index name the byte values stored there; this class
        /// itself reads only SET_ANTISHAKE and SET_HKCU.
        /// </summary>
        public const int SET_ANTISHAKE = 4;
        public const int SET_ANTISHAKE_OFF = 0;
        public const int SET_ANTISHAKE_ON = 1;
        public const int SET_EFF = 0;
        public const int SET_EFF_GW = 2;
        public const int SET_EFF_MINIMAL = 1;
        public const int SET_EFF_STANDARD = 0;
        public const int SET_HKCU = 3;
        public const int SET_HKCU_HKCU = 1;
        public const int SET_HKCU_HKLM = 0;
        public const int SET_MF = 2;
        public const int SET_MF_DLL = 2;
        public const int SET_MF_EXE = 1;
        public const int SET_MF_EXT = 0;
        /// <summary>
        /// Number of setting bytes that follow the 4-byte patch number in rebpatch.inf;
        /// LoadSettings reads exactly this many.
        /// </summary>
        private const int SETTINGS_COUNT = 6;
        public const int SET_PETS = 1;
        public const int SET_PETS_CZECH = 0;
        public const int SET_PETS_OFF = 1;
        public const int SET_SCREEN = 5;
        public const int SET_SCREEN_FULLSCREEN = 1;
        public const int SET_SCREEN_WINDOW = 0;
        /// <summary>
        /// Worker thread running PatchClient; the close button, Escape, form closing and the update
        /// path abort it.
        /// </summary>
        public Thread ThrMain;
        /// <summary>
        /// Compared with the version attribute of patch_definition; VERSIONS is its text form for
        /// the title and has to match it.
        /// </summary>
        public const float VERSION = 2.21f;
        public const string VERSIONS = "2.21";
        /// <summary>
        /// Shared client for the XML list and file bodies; its BaseAddress lets callers pass paths
        /// relative to root.
        /// </summary>
        public WebClient wc = new WebClient();

        /// <summary>
        /// Builds the controls, then points wc at root and sets wc.Proxy to null so WebClient
        /// requests use no proxy. The default proxy is kept in proxy for credential handling.
        /// </summary>
        public formPatcher()
        {
            this.InitializeComponent();
            base.Text = "Reborn Patcher " + VERSIONS + " - (c) 2009-2016 Xander, Milo & Orwin, Teodor";
            this.wc.BaseAddress = this.root;
            this.wc.Proxy = null;
            this.proxy = WebRequest.DefaultWebProxy;
        }

        /// <summary>
        /// Merges an optional custom.grf into reborn.grf. It runs when -custom is given, when
        /// custom.grf was created after reborn.grf was last written, or when custom.grf was last
        /// written before reborn.grf. After a merge the custom file's write time is set to now, so
        /// the third test stays false until something writes reborn.grf again. Example: merge at
        /// time t, custom stamped t+1; a patch writes reborn.grf at t+60, custom is now older, so
        /// the next call merges again.
        /// </summary>
        public void CustomPatche()
        {
            if (File.Exists("custom.grf"))
            {
                // "-custom" forces a merge and, after success, deletes custom.grf so it is merged
                // only once.
                string[] commandLineArgs = Environment.GetCommandLineArgs();
                int custom = 0;
                foreach (string str in commandLineArgs)
                {
                    if (string.Compare(str, "-custom") == 0)
                    {
                        custom = 1;
                    }
                }
                if ((custom == 1) || (File.GetCreationTime("custom.grf") > File.GetLastWriteTime("reborn.grf")) || (File.GetLastWriteTime("custom.grf") < File.GetLastWriteTime("reborn.grf")))
                {
                    try
                    {
                        // Opening reborn.grf with FileShare.None fails while another process holds
                        // it. In that case the merge is skipped without any message and is tried
                        // again on a later call.
                        FileStream stream = new FileStream("reborn.grf", FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        stream.Close();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    try
                    {
                        // PatchFile shows its own error and returns 1. The empty exception turns
                        // that into the merge message below, which the caller's handler shows as
                        // well.
                        if (this.PatchFile("custom.grf", "reborn.grf") > 0)
                        {
                            throw new Exception();
                        }
                        File.SetLastWriteTime("custom.grf", DateTime.Now);
                    }
                    catch
                    {
                        throw new Exception("Nelze spojit GRF soubor 'custom.grf' do 'reborn.grf'");
                    }
                    if (custom == 1)
                    {
                        try
                        {
                            File.Delete("custom.grf");
                        }
                        catch
                        {
                            throw new Exception("Nelze smazat soubor 'custom.grf'. Restartuj počítač, a zkus to znova.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies text to the clipboard on the UI thread. When called from the worker it re-invokes
        /// itself through Invoke and waits, because the clipboard needs the STA UI thread.
        /// </summary>
        private void DoSchranky(string text)
        {
            DoSchrankyCallback method = new DoSchrankyCallback(this.DoSchranky);
            if (base.InvokeRequired)
            {
                base.Invoke(method, new object[] { text });
            }
            else
            {
                try
                {
                    Clipboard.SetText(text);
                }
                catch (Exception ex)
                {
                    this.ProcessException(ex);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread, re-invoking itself when needed. When aktualizuj is true it tells
        /// the user, aborts the worker so patching does not go on, downloads Updater.exe into the
        /// game folder and starts it; formPatcher_Shown deletes that file on the next launch.
        /// Failures here are shown through ProcessException rather than thrown back to the worker.
        /// </summary>
        private void UpdateCheck(bool aktualizuj)
        {
            UpdateCheckCallback method = new UpdateCheckCallback(this.UpdateCheck);
            if (base.InvokeRequired)
            {
                base.Invoke(method, new object[] { aktualizuj });
            }
            else
            {
                try
                {
                    if (aktualizuj)
                    {
                        this.setStatus("Byla nalezena nová verze Reborn Patcheru!");
                    }
                    if (aktualizuj && (MessageBox.Show(this, "Je k dispozici nová verze Reborn Patcheru! Bude provedena aktualizace.", "Aktualizace Reborn patcheru", MessageBoxButtons.OK, MessageBoxIcon.Question) == DialogResult.OK))
                    {
                        // This method is normally reached from ThrMain through Invoke, so the
                        // abort targets the very thread waiting on this call. The resulting
                        // ThreadAbortException is caught in PatchClient, which then only sets a
                        // status.
                        if (this.ThrMain.IsAlive)
                        {
                            this.ThrMain.Abort();
                        }
                        this.setStatus("Stahuju aktuální updater..");
                        // DownloadFile returns 1 on failure after it has already shown the cause
                        // itself.
                        if (this.DownloadFile("update/Updater.exe", "Updater.exe") > 0)
                        {
                            throw new Exception("Nepodařilo se stáhnout updater z webu... Zkontroluj připojení k internetu a zkus to znova.");
                        }
                        if (!File.Exists("Updater.exe"))
                        {
                            throw new Exception("Chyba! Nepodařilo se stáhnout aktualizační soubor (updater.exe).");
                        }
                        try
                        {
                            Process.Start("Updater.exe");
                        }
                        catch (Exception exception)
                        {
                            throw new Exception("Nelze spustit updater! (" + exception.Message + ")");
                        }
                    }
                }
                catch (Exception exception2)
                {
                    this.ProcessException(exception2);
                }
            }
        }

        /// <summary>
        /// Downloads src, an absolute http URL or a path relative to root, into dest. Returns 0 on
        /// success or 1 after the error has been shown through ProcessException. It first makes one
        /// request only to learn the length for the progress display, then streams the body through
        /// wc in chunks while updating the kB and speed counters. Streams are closed in finally
        /// whatever happens, and a partial dest may remain after a failure.
        /// </summary>
        public int DownloadFile(string src, string dest)
        {
            int num = 0;
            BinaryReader reader = null;
            BinaryWriter writer = null;
            FileStream output = null;
            int bps = 0;
            try
            {
                try
                {
                    try
                    {
                        // Path.GetDirectoryName of a bare name such as "Updater.exe" is empty, so
                        // no folder is needed. For a name under patchdir, that folder is created
                        // first.
                        if (!Path.GetDirectoryName(dest).Equals("") && !Directory.Exists(Path.GetDirectoryName(dest)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(dest));
                        }
                    }
                    catch (Exception exception)
                    {
                        throw new Exception("Nelze vytvořit adresář " + Path.GetDirectoryName(dest) + " (" + exception.Message + ")");
                    }
                    this.setStatus("Stahování souboru '" + src + "'...");
                    // When classic.grf is present, two named files are fetched from their -classic
                    // variants on the server. dest keeps the name the caller gave, so the local
                    // file name does not change.
                    if (File.Exists("classic.grf"))
                    {
                        if (string.Compare(src, "itemInfo.lub") == 0)
                        {
                            src = "itemInfo-classic.lub";
                        }
                        if (string.Compare(src, "data.ini") == 0)
                        {
                            src = "data-classic.ini";
                        }
                    }
                    // This separate request only reads Content-Length and is closed at once. The
                    // bytes come from wc.OpenRead below, which resolves a relative src against the
                    // same root through BaseAddress.
                    HttpWebRequest request = (HttpWebRequest) (src.StartsWith("http") ? WebRequest.Create(src) : WebRequest.Create(this.root + src));
                    request.Credentials = CredentialCache.DefaultCredentials;
                    HttpWebResponse response = (HttpWebResponse) request.GetResponse();
                    // ContentLength is -1 when the server sends no length. contentLength then
                    // stays non-positive and the progress update below is skipped, but the
                    // download still runs.
                    int contentLength = (int) response.ContentLength;
                    response.Close();
                    reader = new BinaryReader(this.wc.OpenRead(src));
                    output = new FileStream(dest, FileMode.Create, FileAccess.Write, FileShare.None);
                    writer = new BinaryWriter(output);
                    int count = 0;
                    byte[] buffer = new byte[0x1000];
                    int lastTick = Environment.TickCount;
                    int lastLength = 0;
                    int speedTime = 0;
                    // A sample is taken when at least 100 ms have passed. Once the samples add up
                    // to a second, bps is recomputed as the bytes written in the latest sample
                    // interval divided by its milliseconds; bytes per millisecond is shown as
                    // kB/s. Example: 30 000 bytes in a 120 ms interval gives bps 250.
                    while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, count);
                        int elapsed = Environment.TickCount - lastTick;
                        if (elapsed >= 100)
                        {
                            speedTime += elapsed;
                            if (speedTime >= 1000)
                            {
                                bps = ((int) writer.BaseStream.Length - lastLength) / elapsed;
                                speedTime = 0;
                            }
                            lastTick = Environment.TickCount;
                            lastLength = (int) writer.BaseStream.Length;
                            // The buffer is enlarged to about 100 ms of data once it holds less
                            // than 50 ms at the current speed, and it never shrinks. Example:
                            // starting at 4096 bytes, bps 100 exceeds 81, so the buffer becomes 10
                            // 000 bytes; it grows again only once bps exceeds 200.
                            if (bps > (buffer.Length / 50))
                            {
                                buffer = new byte[bps * 100];
                            }
                            if (contentLength > 0)
                            {
                                // Values are passed in kB, and UpdateDownloadProgress uses the
                                // total as the bar maximum.
                                this.UpdateDownloadProgress(((int) writer.BaseStream.Length) / 1024, contentLength / 1024, bps);
                            }
                        }
                    }
                    // Resets the label and bar to zero once the body is complete.
                    this.UpdateDownloadProgress(0, 0, 0);
                }
                catch (Exception exception2)
                {
                    this.ProcessException(exception2);
                    num = 1;
                }
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
                if (output != null)
                {
                    output.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }
            // 0 means success; callers test for a value greater than zero.
            return num;
        }

        /// <summary>
        /// Toggles close, start and settings together; replay is not included and is handled
        /// separately by PatchClient.
        /// </summary>
        public void EnableButtons()
        {
            this.EnableButton(this.btnClose, true);
            this.EnableButton(this.btnStart, true);
            this.EnableButton(this.btnSettings, true);
        }

        public void DisableButtons()
        {
            this.EnableButton(this.btnClose, false);
            this.EnableButton(this.btnStart, false);
            this.EnableButton(this.btnSettings, false);
        }

        /// <summary>
        /// Re-invokes itself on the UI thread when called from the worker, so PatchClient can
        /// toggle buttons from ThrMain; Invoke waits until the change is made.
        /// </summary>
        private void EnableButton(Button button, bool enabled)
        {
            EnableButtonCallback method = new EnableButtonCallback(this.EnableButton);
            if (base.InvokeRequired)
            {
                base.Invoke(method, new object[] { button, enabled });
            }
            else
            {
                button.Enabled = enabled;
            }
        }

        /// <summary>
        /// Byte-by-byte comparison of GRF entry names. It returns false when either array is null,
        /// so two null names never match.
        /// </summary>
        private bool ArraysEqual(byte[] ba1, byte[] ba2)
        {
            if ((ba1 != null) && (ba2 != null))
            {
                if (ba1.Length != ba2.Length)
                {
                    return false;
                }
                for (int i = 0; i < ba1.Length; i++)
                {
                    if (ba1[i] != ba2[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the opening of an HTML document with the styling for messages in the embedded
        /// browser. It stops inside BODY and has no closing tags, so callers append the body
        /// content.
        /// </summary>
        private string getHtmlHeader()
        {
            return "<HTML>\r\n                <HEAD>\r\n                  <TITLE>\r\n                    Reborn Patcher\r\n                  </TITLE>\r\n\r\n                  <meta http-equiv='Content-Type' content='text/html; charset=UTF-8'></meta>\r\n\r\n                  <STYLE>\r\n                    BODY\r\n                    {\r\n                      scrollbar-arrow-color: #C0C0C0;\r\n                      scrollbar-track-color: #FFFFFF;\r\n                      scrollbar-face-color: #FFFFFF;\r\n                      scrollbar-highlight-color: #C0C0C0;\r\n                      scrollbar-3dlight-color: #FFFFFF;\r\n                      scrollbar-darkshadow-color: #FFFFFF;\r\n                      scrollbar-shadow-color: #C0C0C0;\r\n                      background-color:#FFFFFF;\r\n                    }\r\n                      A:link { \r\n                        color: black;\r\n                      }\r\n                      \r\n                      A:visited {\r\n                        color: black;\r\n                      }\r\n\r\n                      A:active {\r\n                        color: black;\r\n                      }\r\n\r\n                      A:hover {\r\n                        color: #34498B;\r\n                      }\r\n                      \r\n                      body {\r\n                        font-size: 11px;\r\n                        FONT-FAMILY: Tahoma;\r\n                      }\r\n                  </STYLE>\r\n                </HEAD>\r\n\r\n                <BODY>\r\n                ";
        }

        /// <summary>
        /// Creates the status strip, progress bar, browser panel and four buttons, and takes their
        /// layout and texts from the form's resources. It also wires the click, closing, load and
        /// shown handlers; the Shown handler starts patching, so the form appears before any work
        /// begins.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(formPatcher));
            this.statusBar = new StatusStrip();
            this.lblStatus = new ToolStripStatusLabel();
            this.lblDownPrg = new ToolStripStatusLabel();
            this.progBar = new ProgressBar();
            this.browserPanel = new Panel();
            this.browser = new WebBrowser();
            this.btnClose = new Button();
            this.btnSettings = new Button();
            this.btnStart = new Button();
            this.btnReplay = new Button();
            this.statusBar.SuspendLayout();
            this.browserPanel.SuspendLayout();
            base.SuspendLayout();
            this.statusBar.Items.AddRange(new ToolStripItem[] { this.lblStatus, this.lblDownPrg });
            manager.ApplyResources(this.statusBar, "statusBar");
            this.statusBar.Name = "statusBar";
            this.statusBar.SizingGrip = false;
            this.lblStatus.Name = "lblStatus";
            manager.ApplyResources(this.lblStatus, "lblStatus");
            this.lblStatus.Spring = true;
            this.lblDownPrg.Name = "lblDownPrg";
            manager.ApplyResources(this.lblDownPrg, "lblDownPrg");
            manager.ApplyResources(this.progBar, "progBar");
            this.progBar.Name = "progBar";
            this.browserPanel.BorderStyle = BorderStyle.Fixed3D;
            this.browserPanel.Controls.Add(this.browser);
            manager.ApplyResources(this.browserPanel, "browserPanel");
            this.browserPanel.Name = "browserPanel";
            this.browser.AllowWebBrowserDrop = false;
            manager.ApplyResources(this.browser, "browser");
            this.browser.Name = "browser";
            this.browser.ScriptErrorsSuppressed = true;
            this.browser.Url = new Uri(@"", UriKind.Relative);
            this.btnClose.FlatAppearance.BorderColor = Color.FromArgb(0xc0, 0xc0, 0xff);
            this.btnClose.FlatAppearance.MouseDownBackColor = Color.FromArgb(0xf4, 0xf4, 0xff);
            this.btnClose.FlatAppearance.MouseOverBackColor = Color.FromArgb(0xde, 0xde, 0xff);
            manager.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            manager.ApplyResources(this.btnSettings, "btnSettings");
            this.btnSettings.FlatAppearance.BorderColor = Color.FromArgb(0xc0, 0xc0, 0xff);
            this.btnSettings.FlatAppearance.MouseDownBackColor = Color.FromArgb(0xf4, 0xf4, 0xff);
            this.btnSettings.FlatAppearance.MouseOverBackColor = Color.FromArgb(0xde, 0xde, 0xff);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.UseVisualStyleBackColor = true;
            this.btnSettings.Click += new EventHandler(this.btnSettings_Click);
            manager.ApplyResources(this.btnStart, "btnStart");
            this.btnStart.FlatAppearance.BorderColor = Color.FromArgb(0xc0, 0xc0, 0xff);
            this.btnStart.FlatAppearance.MouseDownBackColor = Color.FromArgb(0xf4, 0xf4, 0xff);
            this.btnStart.FlatAppearance.MouseOverBackColor = Color.FromArgb(0xde, 0xde, 0xff);
            this.btnStart.Name = "btnStart";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new EventHandler(this.btnStart_Click);
            this.btnStart.Paint += new PaintEventHandler(this.btnStart_Paint);
            manager.ApplyResources(this.btnReplay, "btnReplay");
            this.btnReplay.FlatAppearance.BorderColor = Color.FromArgb(0xc0, 0xc0, 0xff);
            this.btnReplay.FlatAppearance.MouseDownBackColor = Color.FromArgb(0xf4, 0xf4, 0xff);
            this.btnReplay.FlatAppearance.MouseOverBackColor = Color.FromArgb(0xde, 0xde, 0xff);
            this.btnReplay.Name = "btnReplay";
            this.btnReplay.UseVisualStyleBackColor = true;
            this.btnReplay.Click += new EventHandler(this.btnReplay_Click);
            manager.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.btnReplay);
            base.Controls.Add(this.btnStart);
            base.Controls.Add(this.btnSettings);
            base.Controls.Add(this.btnClose);
            base.Controls.Add(this.browserPanel);
            base.Controls.Add(this.progBar);
            base.Controls.Add(this.statusBar);
            base.DoubleBuffered = true;
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.Name = "formPatcher";
            base.FormClosing += new FormClosingEventHandler(this.formPatcher_FormClosing);
            base.Load += new EventHandler(this.formPatcher_Load);
            base.Shown += new EventHandler(this.formPatcher_Shown);
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
            this.browserPanel.ResumeLayout(false);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// rebpatch.inf begins with the 4-byte patch number written by PatchClient, followed by one
        /// byte per setting. Reading starts at byte 4. In a file shorter than 10 bytes, ReadByte
        /// throws at end of stream and each slot catches its own error, so the missing settings
        /// become 0. If the file cannot be opened, settings keep their earlier values.
        /// </summary>
        public void LoadSettings()
        {
            BinaryReader reader = null;
            int index = 0;
            try
            {
                reader = new BinaryReader(new FileStream("rebpatch.inf", FileMode.Open, FileAccess.Read, FileShare.Read));
                reader.BaseStream.Seek(4L, SeekOrigin.Begin);
                for (index = 0; index < SETTINGS_COUNT; index++)
                {
                    try
                    {
                        this.settings[index] = reader.ReadByte();
                    }
                    catch (Exception)
                    {
                        this.settings[index] = 0;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Opens the URL with the shell only when it parses as an absolute http, https or mailto
        /// address; anything else is ignored without a message.
        /// </summary>
        public void OpenURL(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && ((uri.Scheme == Uri.UriSchemeHttp) || (uri.Scheme == Uri.UriSchemeHttps) || (uri.Scheme == Uri.UriSchemeMailto)))
            {
                Process.Start(uri.AbsoluteUri);
            }
        }

        /// <summary>
        /// Body of ThrMain. It reads the last applied patch number, downloads the patch list (root
        /// first, then fallback), and parses and validates every patch element. It then shows the
        /// news page, offers a patcher update and applies only patches numbered above the stored
        /// one, recording each in rebpatch.inf at once. Errors go to ProcessException, and a 407
        /// proxy reply asks for credentials and runs the whole method again.
        /// </summary>
        [STAThread]
        public void PatchClient()
        {
            this.EnableButton(this.btnSettings, true);
            MemoryStream input = null;
            BinaryReader br = null;
            FileStream stream2 = null;
            XmlTextReader src = null;
            try
            {
                // The number is read as the Int32 that BitConverter.GetBytes wrote further down. A
                // missing or short file means 0, so every listed patch counts as new.
                int lastPatch = 0;
                try
                {
                    br = new BinaryReader(new FileStream("rebpatch.inf", FileMode.Open, FileAccess.Read, FileShare.Read));
                    lastPatch = br.ReadInt32();
                    br.Close();
                }
                catch (Exception)
                {
                    lastPatch = 0;
                }
                this.setStatus("Informace staženy. Načítám nové patche..");
                // Counts sound devices through WMI. With none present the user is only warned, and
                // patching continues.
                if (new ManagementObjectSearcher("Select ProductName from Win32_SoundDevice").Get().Count == 0)
                {
                    MessageBox.Show("Na tvém počítači není nainstalovaná žádná zvuková karta. Spusť Setup.exe a vypni tam nastavení zvuku, jinak se hra vůbec nespustí.", "Chybí zvuková karta", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                // Settings must be loaded before the apply loop, because rewrite patches of
                // reexe.exe and setup.exe read SET_ANTISHAKE and SET_HKCU.
                this.LoadSettings();
                byte[] array = new byte[1];
                bool useFallback = false;
                try
                {
                    string[] commandLineArgs = Environment.GetCommandLineArgs();
                    int development = 0;
                    // "-vyvoj" on the command line selects patch-vyvoj.xml instead of patch2.xml;
                    // the fallback below always fetches patch2.xml.
                    foreach (string str in commandLineArgs)
                    {
                        if (string.Compare(str, "-vyvoj") == 0)
                        {
                            development = 1;
                        }
                    }
                    this.setStatus("Stahování XML souboru s aktualizacemi...");
                    if (development == 1)
                    {
                        array = this.wc.DownloadData("patch-vyvoj.xml");
                    }
                    else
                    {
                        array = this.wc.DownloadData("patch2.xml");
                    }
                    this.setStatus("Soubor s definicí aktualizací byl stažen.");
                }
                catch (Exception)
                {
                    useFallback = true;
                }
                // Any failure of the first download switches root and wc.BaseAddress to fallback
                // for the rest of the run, so later file downloads and size requests use it too. A
                // second failure ends the run with a message that includes the cause.
                if (useFallback)
                {
                    this.wc.BaseAddress = this.fallback;
                    this.root = this.fallback;
                    try
                    {
                        this.setStatus("Stahování XML - HTTP fallback...");
                        array = this.wc.DownloadData("patch2.xml");
                        this.setStatus("Soubor s definicí aktualizací byl stažen.");
                    }
                    catch (Exception exception4)
                    {
                        throw new Exception("Nepodařilo se stáhnout soubor s aktualizacemi! Zkontroluj připojení k internetu. (" + exception4.Message + ").");
                    }
                }
                input = new MemoryStream(array);
                src = new XmlTextReader(input);
                // A null XmlResolver keeps the reader from fetching external resources named in
                // the document.
                src.XmlResolver = null;
                List<PatchInfo> list = new List<PatchInfo>();
                int newPatches = 0;
                float result = 0f;
                while (src.Read())
                {
                    if (src.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    string element = src.Name.ToLower();
                    if (element == "patch_definition")
                    {
                        while (src.MoveToNextAttribute())
                        {
                            if (src.Name.ToLower().Equals("version"))
                            {
                                // The comma becomes a dot and the number is parsed with the
                                // invariant culture, so "2,3" and "2.3" both give 2.3, which is
                                // above VERSION and sets aktualizuj. Text that does not parse ends
                                // the run.
                                string s = src.Value.Replace(",", ".");
                                if (float.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                                {
                                    if (result > VERSION)
                                    {
                                        this.aktualizuj = true;
                                    }
                                }
                                else
                                {
                                    throw new Exception("Chybná definice verze patcheru v XML. Kontaktuj prosím Xander.");
                                }
                            }
                        }
                    }
                    else if (element == "patch")
                    {
                        // A patch element may only carry number, type, patch_file and file; any
                        // other attribute ends the run. A missing type leaves type at 0, which
                        // matches no PATCH_ constant.
                        PatchInfo item = new PatchInfo();
                        while (src.MoveToNextAttribute())
                        {
                            switch (src.Name.ToLower())
                            {
                                case "number":
                                    if (!int.TryParse(src.Value, out item.num))
                                    {
                                        throw new Exception("Chybné číslo patche. Řádek: " + src.LineNumber + ", sloupec: " + src.LinePosition);
                                    }
                                    break;

                                case "type":
                                    // The value is lower-cased before typeToInt. An unknown word
                                    // becomes PATCH_INVALID, which passes the checks below and is
                                    // later only recorded as applied.
                                    item.type = this.typeToInt(src.Value.ToLower());
                                    item.type_str = this.typeToStr(item.type);
                                    break;

                                case "patch_file":
                                    item.patch_file = src.Value;
                                    break;

                                case "file":
                                    item.dest_file = src.Value;
                                    break;

                                default:
                                    throw new Exception("Neznámý atribut v definici patchu. Řádek: " + src.LineNumber + "; sloupec: " + src.LinePosition);
                            }
                        }
                        // The number must be positive, every kind except text needs file, and
                        // rewrite and patch also need patch_file. Example: number 7, type delete,
                        // file x passes; the same with type patch fails for lack of patch_file.
                        if ((item.num <= 0) || ((item.dest_file == null) && (item.type != PATCH_TEXT)) || (((item.type == PATCH_REWRITE) || (item.type == PATCH_PATCH)) && (item.patch_file == null)))
                        {
                            throw new Exception("Chybná definice patche. Řádek: " + src.LineNumber);
                        }
                        list.Add(item);
                        // Only counts new entries. Every valid entry is kept in list and is
                        // filtered again by number in the apply loop.
                        if (item.num > lastPatch)
                        {
                            newPatches++;
                        }
                    }
                }
                this.UpdateProgress(100, 100);
                src.Close();
                // The navigation is run through Invoke because the WebBrowser control belongs to
                // the UI thread.
                base.Invoke(new MethodInvoker(delegate { this.browser.Navigate("https://patcher.example/index.php"); }));
                // Called before any file is changed, so a newer patcher can abort this thread
                // before patching starts.
                this.UpdateCheck(this.aktualizuj);
                // With nothing new, only the custom archive merge runs and the play buttons are
                // enabled.
                if (newPatches == 0)
                {
                    this.CustomPatche();
                    this.setStatus("Žádné nové patche k dispozici. Můžeš spustit hru!");
                    this.EnableButton(this.btnStart, true);
                    this.EnableButton(this.btnReplay, true);
                }
                else
                {
                    try
                    {
                        // Exclusive opens of reborn.grf and palette.grf show whether another
                        // process holds them before anything is changed; both handles are closed
                        // at once. On failure the buttons are re-enabled, and the message's
                        // line-break tags are kept as breaks by ProcessException.
                        FileStream stream3 = new FileStream("reborn.grf", FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        stream3.Close();
                        stream3 = new FileStream("palette.grf", FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        stream3.Close();
                    }
                    catch (Exception)
                    {
                        this.EnableButton(this.btnStart, true);
                        this.EnableButton(this.btnReplay, true);
                        this.EnableButton(this.btnClose, true);
                        this.EnableButton(this.btnSettings, true);
                        throw new Exception("Máš spuštěný Reborn! Pokud ho chceš opatchovat, musíš nejdřív vypnout hru a znova pustit patcher!<br/><br/>(Nelze otevřít soubory palety.grf a reborn.grf pro zápis)");
                    }
                    // The buttons stay disabled during patching. They are re-enabled on success,
                    // and close and settings also by ProcessException.
                    this.EnableButton(this.btnStart, false);
                    this.EnableButton(this.btnReplay, false);
                    this.EnableButton(this.btnClose, false);
                    this.EnableButton(this.btnSettings, false);
                    // Patches are applied in document order and lastPatch rises after each one, so
                    // the list must be in ascending order. Example: with 5 stored and entries 6,
                    // 8, 7, patches 6 and 8 are applied and 7 is skipped, because 7 is not above
                    // 8.
                    foreach (PatchInfo info2 in list)
                    {
                        if (info2.num > lastPatch)
                        {
                            switch (info2.type)
                            {
                                case PATCH_DELETE:
                                    // A file that cannot be deleted is renamed to its name plus
                                    // ".old" instead; a file that does not exist is not an error.
                                    if (File.Exists(info2.dest_file))
                                    {
                                        try
                                        {
                                            File.Delete(info2.dest_file);
                                        }
                                        catch
                                        {
                                            try
                                            {
                                                File.Move(info2.dest_file, info2.dest_file + ".old");
                                            }
                                            catch
                                            {
                                                throw new Exception("Nelze smazat ani přejmenovat soubor '" + info2.dest_file + "'. Restartuj počítač, a zkus to znova.");
                                            }
                                        }
                                    }
                                    break;

                                case PATCH_REWRITE:
                                {
                                    string fileName;
                                    // For an absolute URL the local name is the part from the last
                                    // slash on, slash included, so a URL ending in /a/b.exe is
                                    // stored as patchdir plus "/b.exe". A relative patch_file is
                                    // kept whole under patchdir, subfolders included.
                                    if (info2.patch_file.StartsWith("http"))
                                    {
                                        fileName = info2.patch_file.Substring(info2.patch_file.LastIndexOf('/'));
                                    }
                                    else
                                    {
                                        fileName = info2.patch_file;
                                    }
                                    if (this.DownloadFile(info2.patch_file, this.patchdir + fileName) > 0)
                                    {
                                        throw new Exception("Chyba při stahování souboru '" + info2.patch_file + "'");
                                    }
                                    if (!File.Exists(this.patchdir + fileName))
                                    {
                                        throw new Exception("Nenalezen soubor '" + this.patchdir + fileName + "' - asi se nestáhl správně.");
                                    }
                                    // The old target is deleted first, because File.Copy without
                                    // overwrite fails when the destination exists.
                                    if (File.Exists(info2.dest_file))
                                    {
                                        try
                                        {
                                            File.Delete(info2.dest_file);
                                        }
                                        catch
                                        {
                                            throw new Exception("Nelze smazat soubor '" + info2.dest_file + "'. Restartuj počítač, a zkus to znova.");
                                        }
                                    }
                                    try
                                    {
                                        File.Copy(this.patchdir + fileName, info2.dest_file);
                                    }
                                    catch
                                    {
                                        throw new Exception("Nelze zkopírovat soubor '" + this.patchdir + fileName + "' na soubor '" + info2.dest_file + "'. Restartuj počítač, a zkus to znova.");
                                    }
                                    // When a fresh reexe.exe or setup.exe is copied in, the byte
                                    // edits chosen in settings are applied again to the new copy.
                                    if (info2.dest_file.Equals("reexe.exe") && (this.settings[SET_ANTISHAKE] == SET_ANTISHAKE_ON))
                                    {
                                        this.setAntishake(true);
                                    }
                                    if (info2.dest_file.Equals("reexe.exe") && (this.settings[SET_HKCU] == SET_HKCU_HKCU))
                                    {
                                        // registryPatch changes every occurrence of its five-byte
                                        // pattern whose second byte is 2 to 1; its return value is
                                        // ignored here.
                                        this.registryPatch("reexe.exe", 2, 1);
                                    }
                                    if (info2.dest_file.Equals("setup.exe") && (this.settings[SET_HKCU] == SET_HKCU_HKCU))
                                    {
                                        this.registryPatch("setup.exe", 2, 1);
                                    }
                                    break;
                                }
                                case PATCH_PATCH:
                                    // The merge archive is saved under patchdir by its relative
                                    // name. When the target does not exist yet, the downloaded
                                    // archive is first copied to it and then still merged into
                                    // that copy.
                                    if (this.DownloadFile(info2.patch_file, this.patchdir + info2.patch_file) > 0)
                                    {
                                        throw new Exception("Chyba při stahování souboru '" + info2.patch_file + "'");
                                    }
                                    if (!File.Exists(this.patchdir + info2.patch_file))
                                    {
                                        throw new Exception("Chybí soubor '" + this.patchdir + info2.patch_file + "' - asi se nestáhl správně.");
                                    }
                                    if (!File.Exists(info2.dest_file))
                                    {
                                        try
                                        {
                                            File.Copy(this.patchdir + info2.patch_file, info2.dest_file);
                                        }
                                        catch
                                        {
                                            throw new Exception("Nelze zkopírovat soubor '" + this.patchdir + info2.patch_file + "' na soubor '" + info2.dest_file + "'. Restartuj počítač, a zkus to znova.");
                                        }
                                    }
                                    try
                                    {
                                        // PatchFile shows its own error and returns 1; the empty
                                        // exception is turned into the merge message below.
                                        if (this.PatchFile(this.patchdir + info2.patch_file, info2.dest_file) > 0)
                                        {
                                            throw new Exception();
                                        }
                                    }
                                    catch
                                    {
                                        throw new Exception("Nelze spojit GRF soubor '" + this.patchdir + info2.patch_file + "' do '" + info2.dest_file + "'");
                                    }
                                    break;

                                // For remove patches, file is the archive and patch_file is a name
                                // fragment; every entry whose name contains it is dropped from the
                                // archive's table.
                                case PATCH_REMOVE:
                                    try
                                    {
                                        if (this.RemoveFileDirectory(info2.dest_file, info2.patch_file) > 0)
                                        {
                                            throw new Exception();
                                        }
                                    }
                                    catch
                                    {
                                        throw new Exception("Nelze smazat GRF soubor/adresar '" + info2.patch_file + "'");
                                    }
                                    break;
                            }
                            // The number is written right after each patch with OpenOrCreate, as 4
                            // bytes at the start, so the setting bytes after it in rebpatch.inf
                            // are kept. If the program stops after a patch but before this write,
                            // that patch is applied again on the next run.
                            lastPatch = info2.num;
                            try
                            {
                                stream2 = new FileStream("rebpatch.inf", FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                                stream2.Seek(0L, SeekOrigin.Begin);
                                stream2.Write(BitConverter.GetBytes(lastPatch), 0, 4);
                                stream2.Close();
                            }
                            catch (Exception exception)
                            {
                                throw new Exception("Nelze zapsat aktuální číslo patche do souboru rebpatch.inf! (" + exception.Message + ").");
                            }
                        }
                    }
                    // The custom archive is merged after the regular patches, so its entries
                    // replace same-named entries written by them.
                    this.CustomPatche();
                    this.setStatus("Reborn byl úspěšně opatchován. Můžeš spustit hru.");
                    // lblDownPrg belongs to the UI thread, so it is cleared through Invoke.
                    base.Invoke(new MethodInvoker(delegate { this.lblDownPrg.Text = ""; }));
                    this.EnableButton(this.btnStart, true);
                    this.EnableButton(this.btnReplay, true);
                    this.EnableButton(this.btnClose, true);
                    this.EnableButton(this.btnSettings, true);
                }
            }
            catch (WebException exception2)
            {
                // A 407 reply asks for proxy credentials, stores them on proxy and runs the whole
                // method again on this thread; declining shows the original error. Streams from
                // the outer run are closed in finally only after the nested run ends.
                if ((exception2.Response != null) && (((HttpWebResponse) exception2.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired))
                {
                    LoginDialog dialog = new LoginDialog();
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        NetworkCredential credential = new NetworkCredential(dialog.login, dialog.password);
                        this.proxy.Credentials = credential;
                        this.PatchClient();
                    }
                    else
                    {
                        this.ProcessException(exception2);
                    }
                }
                else
                {
                    this.ProcessException(exception2);
                }
                this.EnableButton(this.btnStart, true);
                this.EnableButton(this.btnReplay, true);
            }
            catch (ThreadAbortException)
            {
                this.setStatus("Patchovací proces byl přerušen.");
            }
            catch (Exception exception3)
            {
                // The form may already be gone if the user closed it while the worker ran; in that
                // case the process exits instead of showing the error.
                if (base.IsDisposed)
                {
                    this.ThrMain.Abort();
                    Application.Exit();
                }
                this.ProcessException(exception3);
            }
            finally
            {
                // Closes every stream still open; those already closed on the normal path are
                // closed again without error.
                if (input != null)
                {
                    input.Close();
                }
                if (br != null)
                {
                    br.Close();
                }
                if (stream2 != null)
                {
                    stream2.Close();
                }
                if (src != null)
                {
                    src.Close();
                }
            }
        }

        /// <summary>
        /// Central error display, callable from any thread because it only uses the invoking
        /// helpers. While the form is alive it re-enables close and settings, copies message and
        /// stack trace to the clipboard, shows them in the browser and status bar, and appends a
        /// line to Reborn.log in the game folder, ignoring a failed log write. If the form is
        /// disposed or disposing, it aborts ThrMain and exits the application.
        /// </summary>
        [STAThread]
        public void ProcessException(Exception ex)
        {
            if (!base.IsDisposed && !base.Disposing)
            {
                this.EnableButton(this.btnClose, true);
                this.EnableButton(this.btnSettings, true);
                this.DoSchranky("Objevil se problém: [" + ex.Message + "] Stacktrace: [" + ex.StackTrace + "]");
                // The message is HTML-encoded and then encoded line-break tags are turned back
                // into real ones, so messages can carry line breaks on purpose while any other
                // markup shows as text.
                string text = this.getHtmlHeader() + "\r\n            <h3>Objevil se problém:</h3><font color='red'><b>" + WebUtility.HtmlEncode(ex.Message).Replace("&lt;br/&gt;", "<br/>") + "</b></font><br><br><u>Stacktrace:</u><br/>" + ex.StackTrace + "<br/><br/>Chyba byla zkopírována do schránky. Pokud problém přetrvává i po několika pokusech, nahlaš prosím tento problém na mail <a href='mailto:xander@patcher.example'>xander@patcher.example</a>.";
                this.setBrowserText(text);
                this.setStatus("Objevil se problém. Nahlaš ho prosím na mail xander@patcher.example");
                try
                {
                    StreamWriter writer = File.AppendText("Reborn.log");
                    writer.WriteLine(DateTime.Now + ": Objevil se problém: [" + ex.Message + "] Stacktrace: [" + ex.StackTrace + "] Zdroj: [" + ex.Source + "]");
                    writer.Close();
                }
                catch
                {
                }
            }
            else
            {
                this.ThrMain.Abort();
                Application.Exit();
            }
        }

        /// <summary>
        /// Merges GRF archive source into dest in place and returns 0, or 1 after showing the
        /// error. It finds a cut offset in dest: data below it stays untouched, same-named entries
        /// above it are dropped, and the other entries above it are held in memory and rewritten
        /// compactly from the cut. All source data is appended after them, then a new file table is
        /// written at the end, and the header is rewritten last.
        /// </summary>
        public int PatchFile(string source, string dest)
        {
            int num = 0;
            FileStream destin = null;
            BinaryWriter writer = null;
            BinaryReader reader = null;
            MemoryStream stream4 = null;
            FileStream input = null;
            byte[] data = null;
            try
            {
                this.setStatus("Čtení hlaviček souborů...");
                GRFFileTable fileTable = GRF.GetFileTable(dest);
                if (fileTable.errcode > 0)
                {
                    throw new Exception(fileTable.errtext);
                }
                GRFFileTable table2 = GRF.GetFileTable(source);
                if (table2.errcode > 0)
                {
                    throw new Exception(table2.errtext);
                }
                // The cut starts at the table offset, and the loop lowers it to the smallest
                // offset of a dest entry with flag 1 whose name also appears in source. Every such
                // entry therefore lies at or above the cut and is dropped below. If no names
                // match, the cut stays at the table offset and nothing is moved.
                uint offset = fileTable.offset;
                this.setStatus("Hledání počátečního offsetu patche...");
                foreach (GRFFileInfo info in fileTable.fileinfo)
                {
                    if ((info.offset <= offset) && (info.flags == 1))
                    {
                        foreach (GRFFileInfo info2 in table2.fileinfo)
                        {
                            if ((info.flags == 1) && this.ArraysEqual(info.filename, info2.filename))
                            {
                                if (info.offset >= offset)
                                {
                                    break;
                                }
                                offset = info.offset;
                                break;
                            }
                        }
                    }
                }
                List<GRFFileInfo> list = new List<GRFFileInfo>();
                List<GRFFileInfo> list2 = new List<GRFFileInfo>();
                bool flag = false;
                this.setStatus("Sestavování nové tabulky souborů...");
                int num4 = 0;
                int num5 = 0;
                // Progress is reported about every tenth of the dest entry count, or after every
                // entry for fewer than ten. The same step is reused for the later loops over the
                // new table.
                int num3 = fileTable.fileinfo.Length / 10;
                if (num3 == 0)
                {
                    num3 = 1;
                }
                // Sorts dest entries into three groups. Entries below the cut, or without flag 1,
                // go to list and keep their offsets; entries above the cut with flag 1 and a name
                // not in source go to list2 to be moved; the same-named rest are dropped. Example:
                // table at 1000, A at 100, B at 400 named in source, C at 600 with 200 bytes: cut
                // 400, A in list, C in list2, B dropped.
                foreach (GRFFileInfo info3 in fileTable.fileinfo)
                {
                    if ((info3.offset >= offset) && (info3.flags == 1))
                    {
                        foreach (GRFFileInfo info4 in table2.fileinfo)
                        {
                            if (this.ArraysEqual(info3.filename, info4.filename))
                            {
                                flag = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        list.Add(info3);
                        flag = true;
                    }
                    if (!flag)
                    {
                        list2.Add(info3);
                    }
                    else
                    {
                        flag = false;
                    }
                    num5++;
                    if ((num5 % num3) == 0)
                    {
                        this.UpdateProgress(num5, fileTable.fileinfo.Length);
                    }
                }
                this.setStatus("Zálohování přepsaných dat...");
                // Copies the whole data region from the cut to the old table into memory, because
                // the file is truncated at the cut before that data is written back. With cut 400
                // and table 1000 this is 600 bytes. A short read means dest is damaged and ends
                // the merge before anything is written.
                byte[] buffer = new byte[fileTable.offset - offset];
                destin = new FileStream(dest, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                destin.Seek(GRF.HEADER_SIZE + offset, SeekOrigin.Begin);
                int count = destin.Read(buffer, 0, (int) (fileTable.offset - offset));
                if (count != (fileTable.offset - offset))
                {
                    throw new Exception("Chyba! Cílový soubor " + dest + " je nejspíše poškozen.");
                }
                input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read);
                writer = new BinaryWriter(destin);
                reader = new BinaryReader(input);
                stream4 = new MemoryStream(buffer);
                this.setStatus("Zapisování dat souboru...");
                GRFFileTable table3 = new GRFFileTable();
                num4 = 0;
                // The new table holds the kept, moved and all source entries, in that order, which
                // is also the order of their data on disk.
                int num6 = (list.Count + list2.Count) + table2.fileinfo.Length;
                table3.fileinfo = new GRFFileInfo[num6];
                foreach (GRFFileInfo info5 in list)
                {
                    table3.fileinfo[num4] = info5;
                    num4++;
                    if ((num4 % num3) == 0)
                    {
                        this.UpdateProgress(num4, num6);
                    }
                }
                // Truncating at the cut discards the old moved data and the old table; the file is
                // whole again only after the new table and header are written at the end.
                writer.BaseStream.SetLength(GRF.HEADER_SIZE + offset);
                writer.BaseStream.Seek(offset + GRF.HEADER_SIZE, SeekOrigin.Begin);
                foreach (GRFFileInfo info6 in list2)
                {
                    data = new byte[info6.complen];
                    // A moved entry's bytes lie at its old offset minus the cut inside the backup,
                    // and its new offset is the writer position minus the header size. In the
                    // example C is read from backup position 200 and gets offset 400.
                    stream4.Seek(info6.offset - offset, SeekOrigin.Begin);
                    count = stream4.Read(data, 0, (int) info6.complen);
                    if (count != info6.complen)
                    {
                        throw new Exception("Chyba při zápisu souboru. GRF bude pravděpodobně poškozen.");
                    }
                    table3.fileinfo[num4] = info6;
                    table3.fileinfo[num4].offset = ((uint) writer.BaseStream.Position) - GRF.HEADER_SIZE;
                    writer.Write(data);
                    num4++;
                    if ((num4 % num3) == 0)
                    {
                        this.UpdateProgress(num4, num6);
                    }
                }
                stream4.Close();
                // Source data is read at each entry offset plus the header size, because GRF
                // offsets are counted from the end of the header. Each entry takes the offset
                // where its data lands in dest.
                foreach (GRFFileInfo info7 in table2.fileinfo)
                {
                    data = new byte[info7.complen];
                    reader.BaseStream.Seek(info7.offset + GRF.HEADER_SIZE, SeekOrigin.Begin);
                    count = reader.Read(data, 0, (int) info7.complen);
                    if (count != info7.complen)
                    {
                        throw new Exception("Chyba při zápisu souboru. GRF bude pravděpodobně poškozen.");
                    }
                    table3.fileinfo[num4] = info7;
                    table3.fileinfo[num4].offset = ((uint) writer.BaseStream.Position) - GRF.HEADER_SIZE;
                    writer.Write(data);
                    writer.Flush();
                    num4++;
                    if ((num4 % num3) == 0)
                    {
                        this.UpdateProgress(num4, num6);
                    }
                }
                this.UpdateProgress(100, 100);
                reader.Close();
                input.Close();
                // The table begins right after the last data, so its offset is the end of the
                // data. The header written last at position 0 records that offset and the entry
                // count.
                table3.offset = ((uint) writer.BaseStream.Position) - GRF.HEADER_SIZE;
                writer.Write(GRF.MakeFileTable(table3));
                writer.Seek(0, SeekOrigin.Begin);
                writer.Write(GRF.MakeFileHeader((int) table3.offset, table3.fileinfo.Length));
            }
            catch (Exception exception)
            {
                this.ProcessException(exception);
                num = 1;
            }
            finally
            {
                // writer wraps destin, so closing both covers either order.
                if (destin != null)
                {
                    destin.Close();
                }
                if (input != null)
                {
                    input.Close();
                }
                if (writer != null)
                {
                    writer.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
                if (stream4 != null)
                {
                    stream4.Close();
                }
            }
            return num;
        }

        /// <summary>
        /// Searches reexe.exe in the game folder for one fixed byte sequence and overwrites its
        /// first occurrence with another of the same length. enable and disable swap the two
        /// sequences, so each call undoes the other. Returns true when a match was found and
        /// written, and false when none was found or on an error, which is shown through
        /// ProcessException. The whole file is read into memory, and the write goes through the
        /// same buffered stream at the match position.
        /// </summary>
        public bool setAntishake(bool enable)
        {
            try
            {
                byte[] pattern;
                byte[] replacement;
                if (enable)
                {
                    pattern = new byte[] { 
                        0xd9, 0x44, 0x24, 4, 0xd9, 0x59, 4, 0xd9, 0x44, 0x24, 12, 0xd9, 0x59, 12, 0xd9, 0x44, 
                        0x24, 8, 0xd9, 0x59, 8, 0xc2, 12, 0, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 
                        0x8b, 0x44, 0x24, 4
                     };
                    replacement = new byte[] { 
                        0xc2, 12, 0, 0x90, 0xd9, 0x59, 4, 0xd9, 0x44, 0x24, 12, 0xd9, 0x59, 12, 0xd9, 0x44, 
                        0x24, 8, 0xd9, 0x59, 8, 0xc2, 12, 0, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 
                        0xc2, 20, 0, 0x90
                     };
                }
                else
                {
                    replacement = new byte[] { 
                        0xd9, 0x44, 0x24, 4, 0xd9, 0x59, 4, 0xd9, 0x44, 0x24, 12, 0xd9, 0x59, 12, 0xd9, 0x44, 
                        0x24, 8, 0xd9, 0x59, 8, 0xc2, 12, 0, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 
                        0x8b, 0x44, 0x24, 4
                     };
                    pattern = new byte[] { 
                        0xc2, 12, 0, 0x90, 0xd9, 0x59, 4, 0xd9, 0x44, 0x24, 12, 0xd9, 0x59, 12, 0xd9, 0x44, 
                        0x24, 8, 0xd9, 0x59, 8, 0xc2, 12, 0, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 0xcc, 
                        0xc2, 20, 0, 0x90
                     };
                }
                FileStream input = new FileStream("reexe.exe", FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                BufferedStream stream2 = new BufferedStream(input);
                byte[] buffer = new byte[stream2.Length];
                int num = 0;
                int start = 0;
                bool flag = false;
                int length = stream2.Read(buffer, 0, buffer.Length);
                // On a mismatch i steps back by the matched length, so the scan resumes one byte
                // after the start of the failed partial match. Example: 3 bytes matched from 50
                // and a mismatch at 53: i becomes 50 and the loop goes on at 51.
                for (int i = 0; i < length; i++)
                {
                    if (buffer[i] == pattern[num])
                    {
                        num++;
                    }
                    else
                    {
                        i -= num;
                        num = 0;
                    }
                    // Only the first match is written; later bytes are still scanned, but flag
                    // blocks further writes.
                    if (!flag && (num == pattern.Length))
                    {
                        flag = true;
                        num = 0;
                        // i is the index of the last matched byte, so the match starts
                        // pattern.Length minus one bytes earlier: 36 bytes ending at 1035 start at
                        // 1000.
                        start = (i - pattern.Length) + 1;
                        stream2.Seek(start, SeekOrigin.Begin);
                        stream2.Write(replacement, 0, replacement.Length);
                    }
                }
                stream2.Close();
                return flag;
            }
            catch (Exception exception)
            {
                this.ProcessException(exception);
                return false;
            }
        }

        /// <summary>
        /// Replaces the browser page with an HTML string on the UI thread, and does nothing once
        /// the browser is disposed.
        /// </summary>
        private void setBrowserText(string text)
        {
            BrowserCallback method = new BrowserCallback(this.setBrowserText);
            if (base.InvokeRequired)
            {
                base.Invoke(method, new object[] { text });
            }
            else if (!this.browser.IsDisposed)
            {
                this.browser.DocumentText = text;
                this.browser.Update();
            }
        }

        /// <summary>
        /// Sets a label's color from any thread, with the same Invoke pattern as EnableButton.
        /// </summary>
        private void setLabelColor(Label label, Color color)
        {
            LabelColorCallback method = new LabelColorCallback(this.setLabelColor);
            if (base.InvokeRequired)
            {
                base.Invoke(method, new object[] { label, color });
            }
            else
            {
                label.ForeColor = color;
            }
        }

        /// <summary>
        /// Sets a label's text from any thread, with the same Invoke pattern as EnableButton.
        /// </summary>
        private void setLabelText(Label label, string text)
        {
            LabelTextCallback method = new LabelTextCallback(this.setLabelText);
            if (base.InvokeRequired)
            {
                base.Invoke(method, new object[] { label, text });
            }
            else
            {
                label.Text = text;
            }
        }

        /// <summary>
        /// Sets the status bar text from any thread. The worker waits on Invoke until the label is
        /// set, so status messages appear in call order.
        /// </summary>
        public void setStatus(string text)
        {
            StatusTextCallback method = new StatusTextCallback(this.setStatus);
            if (base.InvokeRequired)
            {
                base.Invoke(method, new object[] { text });
            }
            else
            {
                this.lblStatus.Text = text;
            }
        }

        /// <summary>
        /// Maps the lower-cased type attribute to a PATCH_ code by exact match; null or any other
        /// word gives PATCH_INVALID.
        /// </summary>
        private int typeToInt(string type)
        {
            if (type != null)
            {
                if (type == "rewrite")
                {
                    return PATCH_REWRITE;
                }
                if (type == "delete")
                {
                    return PATCH_DELETE;
                }
                if (type == "patch")
                {
                    return PATCH_PATCH;
                }
                if (type == "text")
                {
                    return PATCH_TEXT;
                }
                if (type == "remove")
                {
                    return PATCH_REMOVE;
                }
            }
            return PATCH_INVALID;
        }

        /// <summary>
        /// Inverse of typeToInt; any other code, including the struct default 0, gives "invalid".
        /// </summary>
        private string typeToStr(int type)
        {
            switch (type)
            {
                case PATCH_REWRITE:
                    return "rewrite";

                case PATCH_DELETE:
                    return "delete";

                case PATCH_PATCH:
                    return "patch";

                case PATCH_TEXT:
                    return "text";

                case PATCH_REMOVE:
                    return "remove";
            }
            return "invalid";
        }

        /// <summary>
        /// Shows read and total kB, with kB/s added when speed is nonzero. Maximum is set before
        /// Value because ProgressBar throws ArgumentOutOfRangeException for a value above its
        /// maximum; (0, 0, 0) resets the bar.
        /// </summary>
        private void UpdateDownloadProgress(int read, int total, int speed)
        {
            DownloadProgressCallback method = new DownloadProgressCallback(this.UpdateDownloadProgress);
            if (base.InvokeRequired)
            {
                base.Invoke(method, new object[] { read, total, speed });
            }
            else
            {
                if (speed == 0)
                {
                    this.lblDownPrg.Text = string.Format("{0} / {1} kB", read, total);
                }
                else
                {
                    this.lblDownPrg.Text = string.Format("{0} / {1} kB ({2} kB/s)", read, total, speed);
                }
                this.progBar.Maximum = total;
                this.progBar.Value = read;
            }
        }

        /// <summary>
        /// Follows the same order rule as UpdateDownloadProgress; callers finish with (100, 100) to
        /// show a full bar.
        /// </summary>
        private void UpdateProgress(int value, int maximum)
        {
            UpdateProgressCallback method = new UpdateProgressCallback(this.UpdateProgress);
            if (base.InvokeRequired)
            {
                base.Invoke(method, new object[] { value, maximum });
            }
            else
            {
                this.progBar.Maximum = maximum;
                this.progBar.Value = value;
            }
        }

        /// <summary>
        /// Drops from dest's table every entry whose name, decoded as EUC-KR, contains filename,
        /// and returns 0, or 1 after showing the error. The cut is the table offset itself, so the
        /// backup is empty and the data region stays as it is; only entries at or past the old
        /// table would be moved. The dropped entries' bytes stay in the file but are no longer
        /// listed. The old table is cut off, and a new table and header are written as in
        /// PatchFile.
        /// </summary>
        public int RemoveFileDirectory(string dest, string filename)
        {
            int num = 0;
            FileStream destin = null;
            BinaryWriter writer = null;
            MemoryStream stream4 = null;
            byte[] data = null;
            try
            {
                this.setStatus("Čtení hlaviček souborů...");
                GRFFileTable fileTable = GRF.GetFileTable(dest);
                if (fileTable.errcode > 0)
                {
                    throw new Exception(fileTable.errtext);
                }
                int offset = (int) fileTable.offset;
                List<GRFFileInfo> list = new List<GRFFileInfo>();
                List<GRFFileInfo> list2 = new List<GRFFileInfo>();
                bool flag2 = false;
                this.setStatus("Sestavování nové tabulky souborů...");
                int num7 = 0;
                int num6 = 0;
                int num5 = fileTable.fileinfo.Length / 10;
                if (num5 == 0)
                {
                    num5 = 1;
                }
                foreach (GRFFileInfo info in fileTable.fileinfo)
                {
                    // The fragment matches anywhere in the name, so a folder path removes every
                    // entry whose path contains it.
                    if (Encoding.GetEncoding("euc-kr").GetString(info.filename).IndexOf(filename) == -1)
                    {
                        if ((info.offset < offset) || (info.flags != 1))
                        {
                            list.Add(info);
                            flag2 = true;
                        }
                        if (!flag2)
                        {
                            list2.Add(info);
                        }
                        else
                        {
                            flag2 = false;
                        }
                    }
                    num6++;
                    if ((num6 % num5) == 0)
                    {
                        this.UpdateProgress(num6, fileTable.fileinfo.Length);
                    }
                }
                // fileTable.offset minus offset is zero here, so the buffer and the read are empty
                // and the length check passes.
                byte[] buffer = new byte[fileTable.offset - offset];
                destin = new FileStream(dest, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                destin.Seek(GRF.HEADER_SIZE + offset, SeekOrigin.Begin);
                int count = destin.Read(buffer, 0, (int) (fileTable.offset - offset));
                if (count != (fileTable.offset - offset))
                {
                    throw new Exception("Chyba! Cílový soubor " + dest + " je nejspíše poškozen.");
                }
                writer = new BinaryWriter(destin);
                stream4 = new MemoryStream(buffer);
                GRFFileTable table2 = new GRFFileTable();
                int length = list.Count + list2.Count;
                table2.fileinfo = new GRFFileInfo[length];
                foreach (GRFFileInfo info2 in list)
                {
                    table2.fileinfo[num7] = info2;
                    num7++;
                    if ((num7 % num5) == 0)
                    {
                        this.UpdateProgress(num7, length);
                    }
                }
                // Cuts the old table off at the end of the data region; the new table is written
                // from that point.
                writer.BaseStream.SetLength(GRF.HEADER_SIZE + offset);
                writer.BaseStream.Seek(offset + GRF.HEADER_SIZE, SeekOrigin.Begin);
                foreach (GRFFileInfo info3 in list2)
                {
                    data = new byte[info3.complen];
                    stream4.Seek(info3.offset - offset, SeekOrigin.Begin);
                    count = stream4.Read(data, 0, (int) info3.complen);
                    if (count != info3.complen)
                    {
                        throw new Exception("Chyba při zápisu souboru. GRF bude pravděpodobně poškozen.");
                    }
                    table2.fileinfo[num7] = info3;
                    table2.fileinfo[num7].offset = ((uint) writer.BaseStream.Position) - GRF.HEADER_SIZE;
                    writer.Write(data);
                    num7++;
                    if ((num7 % num5) == 0)
                    {
                        this.UpdateProgress(num7, length);
                    }
                }
                stream4.Close();
                this.UpdateProgress(100, 100);
                // The new table follows the data, then the header at position 0 is rewritten with
                // its offset and count.
                table2.offset = ((uint) writer.BaseStream.Position) - GRF.HEADER_SIZE;
                writer.Write(GRF.MakeFileTable(table2));
                writer.Seek(0, SeekOrigin.Begin);
                writer.Write(GRF.MakeFileHeader((int) table2.offset, table2.fileinfo.Length));
            }
            catch (Exception exception)
            {
                this.ProcessException(exception);
                num = 1;
            }
            finally
            {
                if (destin != null)
                {
                    destin.Close();
                }
                if (writer != null)
                {
                    writer.Close();
                }
                if (stream4 != null)
                {
                    stream4.Close();
                }
            }
            return num;
        }

        /// <summary>
        /// Scans filename for every five-byte sequence of 0x68, searchbyte, two zero bytes and
        /// 0x80, and writes replacebyte over the searchbyte in each. Returns true when at least one
        /// was replaced; errors are shown through ProcessException and give false. PatchClient
        /// calls it on reexe.exe and setup.exe with 2 and 1 when SET_HKCU is SET_HKCU_HKCU.
        /// </summary>
        public bool registryPatch(string filename, byte searchbyte, byte replacebyte)
        {
            bool flag;
            try
            {
                FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                BufferedStream stream2 = new BufferedStream(stream);
                byte[] buffer = new byte[stream2.Length];
                int num = 0;
                int replaced = 0;
                byte[] pattern = new byte[] { 0x68, searchbyte, 0, 0, 0x80 };
                int length = stream2.Read(buffer, 0, buffer.Length);
                for (int i = 0; i < length; i++)
                {
                    if (buffer[i] == pattern[num])
                    {
                        num++;
                    }
                    else
                    {
                        i -= num;
                        num = 0;
                    }
                    // At the fifth matched byte i points at the 0x80, so the searchbyte is at i
                    // minus 3. Example: a match from 200 to 204 writes replacebyte at 201.
                    // Scanning continues on the in-memory copy, which still holds the old bytes.
                    if (num == 5)
                    {
                        num = 0;
                        replaced++;
                        stream2.Seek(i - 3, SeekOrigin.Begin);
                        stream2.WriteByte(replacebyte);
                    }
                }
                stream2.Close();
                flag = replaced > 0;
            }
            catch (Exception exception)
            {
                this.ProcessException(exception);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Aborts a running patch thread, which may stop in the middle of a patch, then exits the
        /// application.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            if ((this.ThrMain != null) && this.ThrMain.IsAlive)
            {
                this.ThrMain.Abort();
            }
            Application.Exit();
        }

        /// <summary>
        /// Toggles the settings window. The first click opens formSettings beside this form and
        /// passes it this form and the settings array; a second click closes it. FormClosed clears
        /// setForm, so the next click creates a new window.
        /// </summary>
        private void btnSettings_Click(object sender, EventArgs e)
        {
            if (this.setForm == null)
            {
                this.setForm = new formSettings(this, this.settings);
                this.setForm.StartPosition = FormStartPosition.Manual;
                this.setForm.SetDesktopLocation(base.Location.X + base.Size.Width, base.Location.Y);
                this.setForm.FormClosed += (closedSender, closedArgs) => this.setForm = null;
                if (!this.setForm.Visible)
                {
                    this.setForm.Visible = true;
                }
                if (this.setForm.WindowState == FormWindowState.Minimized)
                {
                    this.setForm.WindowState = FormWindowState.Normal;
                }
                this.setForm.BringToFront();
            }
            else
            {
                this.setForm.Close();
            }
        }

        /// <summary>
        /// Starts reexe.exe from the current directory set in formPatcher_Shown and exits. If
        /// starting fails, the error text is shown in the browser and the button is enabled again.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            try
            {
                this.btnStart.Enabled = false;
                Process.Start("reexe.exe");
                Application.Exit();
            }
            catch (Exception exception)
            {
                this.btnStart.Enabled = true;
                this.browser.DocumentText = exception.Message;
            }
        }

        private void btnStart_Paint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Aborts the worker whenever the form closes, including during Application.Exit.
        /// </summary>
        private void formPatcher_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.ThrMain != null)
            {
                this.ThrMain.Abort();
            }
        }

        /// <summary>
        /// Exposes a ScriptingObject to pages shown in the browser; their scripts reach it as
        /// window.external.
        /// </summary>
        private void formPatcher_Load(object sender, EventArgs e)
        {
            this.browser.ObjectForScripting = new ScriptingObject(this);
        }

        /// <summary>
        /// All relative paths in this class depend on the current directory, so it is set to the
        /// program's folder first. Then a leftover Updater.exe is removed, with failures ignored.
        /// data.grf or sdata.grf, reexe.exe and setup.exe must exist, data/ is created if missing,
        /// and ThrMain starts PatchClient. Any failure here is shown through ProcessException, and
        /// no patching starts.
        /// </summary>
        private void formPatcher_Shown(object sender, EventArgs e)
        {
            try
            {
                this.lblStatus.Text = "";
                try
                {
                    Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));
                }
                catch (Exception exception)
                {
                    throw new Exception("Nelze nastavit cestu k aktuálnímu adresáři! (" + exception.Message + ").");
                }
                if (File.Exists("Updater.exe"))
                {
                    try
                    {
                        File.Delete("Updater.exe");
                    }
                    catch (Exception)
                    {
                    }
                }
                if (!File.Exists("data.grf") && !File.Exists("sdata.grf"))
                {
                    throw new Exception("Chybí ti soubor data.grf/sdata.grf. Patcher se zřejmě nenachází v adresáři s hrou. Zkopíruj ho do složky kde máš nainstalovaný Ragnarok.");
                }
                if (!File.Exists("reexe.exe"))
                {
                    throw new Exception("Chybí ti soubor reexe.exe. Patcher se zřejmě nenachází v adresáři s hrou. Zkopíruj ho do složky kde máš nainstalovaný Ragnarok.");
                }
                if (!File.Exists("setup.exe"))
                {
                    throw new Exception("Chybí ti soubor setup.exe. Patcher se zřejmě nenachází v adresáři s hrou. Zkopíruj ho do složky kde máš nainstalovaný Ragnarok.");
                }
                if (!Directory.Exists("data/"))
                {
                    this.setStatus("Vytvářím složku data/...");
                    try
                    {
                        Directory.CreateDirectory("data/");
                    }
                    catch (Exception exception2)
                    {
                        throw new Exception("Nelze vytvořit adresář data/ v adresáři hry! (" + exception2.Message + ").");
                    }
                }
                try
                {
                    this.ThrMain = new Thread(new ThreadStart(this.PatchClient));
                    this.ThrMain.Start();
                }
                catch (Exception exception3)
                {
                    throw new Exception("Objevil se problém s patchovacím threadem (" + exception3.Message + ").");
                }
            }
            catch (Exception exception4)
            {
                this.ProcessException(exception4);
            }
        }

        /// <summary>
        /// Same as btnStart_Click, but passes "-Replay" to reexe.exe.
        /// </summary>
        private void btnReplay_Click(object sender, EventArgs e)
        {
            try
            {
                this.btnStart.Enabled = false;
                Process.Start("reexe.exe", "-Replay");
                Application.Exit();
            }
            catch (Exception exception)
            {
                this.btnStart.Enabled = true;
                this.browser.DocumentText = exception.Message;
            }
        }

        /// <summary>
        /// Takes the key code from msg.WParam. Escape aborts the worker and exits; Enter clicks
        /// Start only while it is enabled. Both then also reach the base handler through the final
        /// return, and any other key goes straight to the base.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            try
            {
                if (msg.WParam.ToInt32() == (int) Keys.Escape)
                {
                    if (this.ThrMain != null)
                    {
                        this.ThrMain.Abort();
                    }
                    Application.Exit();
                }
                else
                {
                    if (msg.WParam.ToInt32() == (int) Keys.Enter)
                    {
                        if (this.btnStart.Enabled)
                        {
                            this.btnStart_Click(null, null);
                        }
                    }
                    else
                    {
                        return base.ProcessCmdKey(ref msg, keyData);
                    }
                }
            }
            catch (Exception exception)
            {
                this.ProcessException(exception);
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Disposes the form's component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// One parsed patch element: num from number, type from type via typeToInt, dest_file from
        /// file, and patch_file as the download or the name fragment for remove. Unset fields stay
        /// 0 or null, which the validation in PatchClient checks.
        /// </summary>
        private struct PatchInfo
        {
            public int num;
            public int type;
            public string patch_file;
            public string dest_file;
            public string type_str;
        }

        /// <summary>
        /// Delegates the thread helpers use to re-invoke themselves on the UI thread through
        /// Control.Invoke; each matches its helper's parameters.
        /// </summary>
        private delegate void BrowserCallback(string text);

        private delegate void DoSchrankyCallback(string text);

        private delegate void DownloadProgressCallback(int read, int total, int speed);

        private delegate void EnableButtonCallback(Button button, bool enabled);

        private delegate void LabelColorCallback(Label label, Color color);

        private delegate void LabelTextCallback(Label label, string text);

        private delegate void StatusTextCallback(string text);

        private delegate void UpdateCheckCallback(bool aktualizuj);

        private delegate void UpdateProgressCallback(int value, int maximum);
    }
}
