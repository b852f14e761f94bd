namespace Patcher
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Each settings byte holds the index of the checked button in one group. Group i is stored in
    /// settings[i].
    /// </summary>
    public class formSettings : Form
    {
        private Button btnSave;
        private GroupBox grpEffects;
        private GroupBox grpPets;
        private GroupBox grpMF;
        private GroupBox grpRegistry;
        private GroupBox grpAntishake;
        private GroupBox grpScreen;
        private formPatcher patcher;
        private RadioButton rbEffStandard;
        private RadioButton rbEffMinimal;
        private RadioButton rbEffGW;
        private RadioButton rbPetsCzech;
        private RadioButton rbPetsOff;
        private RadioButton rbMfExt;
        private RadioButton rbMfExe;
        private RadioButton rbMfDll;
        private RadioButton rbHklm;
        private RadioButton rbHkcu;
        private RadioButton rbAntishakeOff;
        private RadioButton rbAntishakeOn;
        private RadioButton rbScreenWindow;
        private RadioButton rbScreenFullscreen;
        private byte[] settings;
        private RadioButton[][] choices;

        public formSettings(formPatcher patcher, byte[] settings)
        {
            this.InitializeComponent();
            this.patcher = patcher;
            this.settings = settings;
            // The group order fixes each byte's position in the settings and in rebpatch.inf. It
            // must match formPatcher.SET_ANTISHAKE and SET_HKCU.
            this.choices = new RadioButton[][] {
                new RadioButton[] { this.rbEffStandard, this.rbEffMinimal, this.rbEffGW },
                new RadioButton[] { this.rbPetsCzech, this.rbPetsOff },
                new RadioButton[] { this.rbMfExt, this.rbMfExe, this.rbMfDll },
                new RadioButton[] { this.rbHklm, this.rbHkcu },
                new RadioButton[] { this.rbAntishakeOff, this.rbAntishakeOn },
                new RadioButton[] { this.rbScreenWindow, this.rbScreenFullscreen }
            };
            for (int i = 0; i < this.choices.Length; i++)
            {
                // A stored byte that is out of range leaves its group with nothing checked. Saving
                // then writes 0 for that group.
                if (this.settings[i] < this.choices[i].Length)
                {
                    this.choices[i][this.settings[i]].Checked = true;
                }
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            this.patcher.DisableButtons();
            // Bytes beyond the groups, and groups with no button checked, are saved as 0.
            byte[] values = new byte[this.settings.Length];
            for (int i = 0; i < this.choices.Length; i++)
            {
                for (int j = 0; j < this.choices[i].Length; j++)
                {
                    if (this.choices[i][j].Checked)
                    {
                        values[i] = (byte) j;
                    }
                }
            }
            // The game is patched only when a value changes. The comparison uses the old settings,
            // so it must run before the copy below.
            if (values[formPatcher.SET_ANTISHAKE] != this.settings[formPatcher.SET_ANTISHAKE])
            {
                this.patcher.setAntishake(values[formPatcher.SET_ANTISHAKE] == formPatcher.SET_ANTISHAKE_ON);
            }
            if (values[formPatcher.SET_HKCU] != this.settings[formPatcher.SET_HKCU])
            {
                // The byte 1 or 2 is swapped: switching to HKCU replaces 2 with 1, and switching
                // back replaces 1 with 2.
                byte searchbyte = (values[formPatcher.SET_HKCU] == formPatcher.SET_HKCU_HKCU) ? ((byte) 2) : ((byte) 1);
                this.patcher.registryPatch("reexe.exe", searchbyte, (byte) (3 - searchbyte));
                this.patcher.registryPatch("setup.exe", searchbyte, (byte) (3 - searchbyte));
            }
            // The caller's array is updated in place, so a window opened later shows the saved
            // choices.
            values.CopyTo(this.settings, 0);
            try
            {
                // OpenOrCreate does not truncate, so the patch number in bytes 0 to 3 is kept. A
                // new file gets zeros there.
                FileStream stream = new FileStream("rebpatch.inf", FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                stream.Seek(4L, SeekOrigin.Begin);
                stream.Write(this.settings, 0, this.settings.Length);
                stream.Close();
                this.patcher.setStatus("Nastavení bylo uloženo.");
            }
            catch (Exception exception)
            {
                this.patcher.ProcessException(new Exception("Nelze uložit nastavení do souboru rebpatch.inf! (" + exception.Message + ")."));
            }
            this.patcher.EnableButtons();
        }

        private void InitializeComponent()
        {
            this.grpEffects = new GroupBox();
            this.rbEffStandard = new RadioButton();
            this.rbEffMinimal = new RadioButton();
            this.rbEffGW = new RadioButton();
            this.grpPets = new GroupBox();
            this.rbPetsCzech = new RadioButton();
            this.rbPetsOff = new RadioButton();
            this.grpMF = new GroupBox();
            this.rbMfExt = new RadioButton();
            this.rbMfExe = new RadioButton();
            this.rbMfDll = new RadioButton();
            this.grpRegistry = new GroupBox();
            this.rbHklm = new RadioButton();
            this.rbHkcu = new RadioButton();
            this.grpAntishake = new GroupBox();
            this.rbAntishakeOff = new RadioButton();
            this.rbAntishakeOn = new RadioButton();
            this.grpScreen = new GroupBox();
            this.rbScreenWindow = new RadioButton();
            this.rbScreenFullscreen = new RadioButton();
            this.btnSave = new Button();
            this.grpEffects.SuspendLayout();
            this.grpPets.SuspendLayout();
            this.grpMF.SuspendLayout();
            this.grpRegistry.SuspendLayout();
            this.grpAntishake.SuspendLayout();
            this.grpScreen.SuspendLayout();
            base.SuspendLayout();
            this.grpEffects.Controls.AddRange(new Control[] { this.rbEffStandard, this.rbEffMinimal, this.rbEffGW });
            this.grpEffects.Location = new Point(12, 12);
            this.grpEffects.Name = "grpEffects";
            this.grpEffects.Size = new Size(170, 95);
            this.grpEffects.TabIndex = 0;
            this.grpEffects.TabStop = false;
            this.grpEffects.Text = "Efekty";
            this.rbEffStandard.AutoSize = true;
            this.rbEffStandard.Location = new Point(10, 19);
            this.rbEffStandard.Name = "rbEffStandard";
            this.rbEffStandard.TabIndex = 0;
            this.rbEffStandard.Text = "Standardní";
            this.rbEffMinimal.AutoSize = true;
            this.rbEffMinimal.Location = new Point(10, 42);
            this.rbEffMinimal.Name = "rbEffMinimal";
            this.rbEffMinimal.TabIndex = 1;
            this.rbEffMinimal.Text = "Minimální";
            this.rbEffGW.AutoSize = true;
            this.rbEffGW.Location = new Point(10, 65);
            this.rbEffGW.Name = "rbEffGW";
            this.rbEffGW.TabIndex = 2;
            this.rbEffGW.Text = "GW";
            this.grpPets.Controls.AddRange(new Control[] { this.rbPetsCzech, this.rbPetsOff });
            this.grpPets.Location = new Point(188, 12);
            this.grpPets.Name = "grpPets";
            this.grpPets.Size = new Size(170, 95);
            this.grpPets.TabIndex = 1;
            this.grpPets.TabStop = false;
            this.grpPets.Text = "Mazlíčci";
            this.rbPetsCzech.AutoSize = true;
            this.rbPetsCzech.Location = new Point(10, 19);
            this.rbPetsCzech.Name = "rbPetsCzech";
            this.rbPetsCzech.TabIndex = 0;
            this.rbPetsCzech.Text = "České";
            this.rbPetsOff.AutoSize = true;
            this.rbPetsOff.Location = new Point(10, 42);
            this.rbPetsOff.Name = "rbPetsOff";
            this.rbPetsOff.TabIndex = 1;
            this.rbPetsOff.Text = "Vypnuté";
            this.grpMF.Controls.AddRange(new Control[] { this.rbMfExt, this.rbMfExe, this.rbMfDll });
            this.grpMF.Location = new Point(12, 113);
            this.grpMF.Name = "grpMF";
            this.grpMF.Size = new Size(170, 95);
            this.grpMF.TabIndex = 2;
            this.grpMF.TabStop = false;
            this.grpMF.Text = "MF";
            this.rbMfExt.AutoSize = true;
            this.rbMfExt.Location = new Point(10, 19);
            this.rbMfExt.Name = "rbMfExt";
            this.rbMfExt.TabIndex = 0;
            this.rbMfExt.Text = "EXT";
            this.rbMfExe.AutoSize = true;
            this.rbMfExe.Location = new Point(10, 42);
            this.rbMfExe.Name = "rbMfExe";
            this.rbMfExe.TabIndex = 1;
            this.rbMfExe.Text = "EXE";
            this.rbMfDll.AutoSize = true;
            this.rbMfDll.Location = new Point(10, 65);
            this.rbMfDll.Name = "rbMfDll";
            this.rbMfDll.TabIndex = 2;
            this.rbMfDll.Text = "DLL";
            this.grpRegistry.Controls.AddRange(new Control[] { this.rbHklm, this.rbHkcu });
            this.grpRegistry.Location = new Point(188, 113);
            this.grpRegistry.Name = "grpRegistry";
            this.grpRegistry.Size = new Size(170, 95);
            this.grpRegistry.TabIndex = 3;
            this.grpRegistry.TabStop = false;
            this.grpRegistry.Text = "Registry";
            this.rbHklm.AutoSize = true;
            this.rbHklm.Location = new Point(10, 19);
            this.rbHklm.Name = "rbHklm";
            this.rbHklm.TabIndex = 0;
            this.rbHklm.Text = "HKLM";
            this.rbHkcu.AutoSize = true;
            this.rbHkcu.Location = new Point(10, 42);
            this.rbHkcu.Name = "rbHkcu";
            this.rbHkcu.TabIndex = 1;
            this.rbHkcu.Text = "HKCU";
            this.grpAntishake.Controls.AddRange(new Control[] { this.rbAntishakeOff, this.rbAntishakeOn });
            this.grpAntishake.Location = new Point(12, 214);
            this.grpAntishake.Name = "grpAntishake";
            this.grpAntishake.Size = new Size(170, 95);
            this.grpAntishake.TabIndex = 4;
            this.grpAntishake.TabStop = false;
            this.grpAntishake.Text = "Antishake";
            this.rbAntishakeOff.AutoSize = true;
            this.rbAntishakeOff.Location = new Point(10, 19);
            this.rbAntishakeOff.Name = "rbAntishakeOff";
            this.rbAntishakeOff.TabIndex = 0;
            this.rbAntishakeOff.Text = "Vypnuto";
            this.rbAntishakeOn.AutoSize = true;
            this.rbAntishakeOn.Location = new Point(10, 42);
            this.rbAntishakeOn.Name = "rbAntishakeOn";
            this.rbAntishakeOn.TabIndex = 1;
            this.rbAntishakeOn.Text = "Zapnuto";
            this.grpScreen.Controls.AddRange(new Control[] { this.rbScreenWindow, this.rbScreenFullscreen });
            this.grpScreen.Location = new Point(188, 214);
            this.grpScreen.Name = "grpScreen";
            this.grpScreen.Size = new Size(170, 95);
            this.grpScreen.TabIndex = 5;
            this.grpScreen.TabStop = false;
            this.grpScreen.Text = "Obrazovka";
            this.rbScreenWindow.AutoSize = true;
            this.rbScreenWindow.Location = new Point(10, 19);
            this.rbScreenWindow.Name = "rbScreenWindow";
            this.rbScreenWindow.TabIndex = 0;
            this.rbScreenWindow.Text = "V okně";
            this.rbScreenFullscreen.AutoSize = true;
            this.rbScreenFullscreen.Location = new Point(10, 42);
            this.rbScreenFullscreen.Name = "rbScreenFullscreen";
            this.rbScreenFullscreen.TabIndex = 1;
            this.rbScreenFullscreen.Text = "Celá obrazovka";
            this.btnSave.Location = new Point(12, 315);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(346, 28);
            this.btnSave.TabIndex = 6;
            this.btnSave.Text = "Uložit";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            base.ClientSize = new Size(370, 355);
            base.Controls.Add(this.btnSave);
            base.Controls.Add(this.grpScreen);
            base.Controls.Add(this.grpAntishake);
            base.Controls.Add(this.grpRegistry);
            base.Controls.Add(this.grpMF);
            base.Controls.Add(this.grpPets);
            base.Controls.Add(this.grpEffects);
            base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "formSettings";
            base.ShowInTaskbar = false;
            base.Text = "Nastavení";
            this.grpEffects.ResumeLayout(false);
            this.grpEffects.PerformLayout();
            this.grpPets.ResumeLayout(false);
            this.grpPets.PerformLayout();
            this.grpMF.ResumeLayout(false);
            this.grpMF.PerformLayout();
            this.grpRegistry.ResumeLayout(false);
            this.grpRegistry.PerformLayout();
            this.grpAntishake.ResumeLayout(false);
            this.grpAntishake.PerformLayout();
            this.grpScreen.ResumeLayout(false);
            this.grpScreen.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
