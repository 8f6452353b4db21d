/*
 * Modal dialog that gathers the serial port, baud rate and instructions file path, prefilled with
 * the detected ports, the first baud rate and a local upload.instructions file if one exists.
 * MainForm reads the three properties after ShowDialog returns OK.
 */
using FlashMe.Utility;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace IppFileUpload
{
    public partial class SetupForm : Form
    {
        public string SerialPort
        {
            // Assumes a port is selected; the constructor selects index 0 when there are ports.
            get { return ((SerialPortInfo)this.comboBoxSerialPort.SelectedItem).Name; }
            // A name that matches no listed port is ignored, so the current selection stays as it
            // was.
            set
            {
                SerialPortInfo setPort = this.comboBoxSerialPort.Items.Cast<SerialPortInfo>()
                    .FirstOrDefault(item => item.Name == value);

                if (setPort != null)
                    this.comboBoxSerialPort.SelectedItem = setPort;
            }
        }
        public int BaudRate
        {
            // Reads only SelectedItem; if nothing is selected, int.Parse receives null and throws.
            get { return int.Parse(this.comboBoxBaudrate.SelectedItem?.ToString()); }
            // A value not in the list is appended first, so setting 250000 adds "250000" and
            // selects it.
            set
            {
                if (!this.comboBoxBaudrate.Items.Contains(value.ToString()))
                    this.comboBoxBaudrate.Items.Add(value.ToString());

                this.comboBoxBaudrate.SelectedIndex = this.comboBoxBaudrate.Items.IndexOf(value.ToString());
            }
        }
        public string InstructionsFile
        {
            get { return this.textBoxInstructionsFile.Text; }
            set { this.textBoxInstructionsFile.Text = value; }
        }

        public SetupForm()
        {
            this.InitializeComponent();

            var availablePorts = SerialPortInfo.GetAvailablePorts();
            this.comboBoxSerialPort.Items.AddRange(availablePorts.ToArray());
            if (availablePorts.Count > 0)
                this.comboBoxSerialPort.SelectedIndex = 0;

            // Overrides the index-0 default. && binds tighter than ||, so a port matches on
            // "elsalix" or on both "measurement" and "instrument". When several ports match, the
            // last one wins.
            foreach (SerialPortInfo port in availablePorts)
            {
                if (port.Description.ToLowerInvariant().Contains("elsalix")
                    || port.Description.ToLowerInvariant().Contains("measurement") && port.Description.ToLowerInvariant().Contains("instrument"))
                    this.comboBoxSerialPort.SelectedItem = port;
            }

            // Index 0 selects 9600, the first designer item.
            this.comboBoxBaudrate.SelectedIndex = 0;

            string file = "upload.instructions";
            if (File.Exists(file))            
                this.textBoxInstructionsFile.Text = Path.Combine(Directory.GetCurrentDirectory(), file);
        }

        private void On_ButtonInstructionsFile_Click(object sender, System.EventArgs e)
        {
            using (var openFileDialog = new OpenFileDialog())
            {
                openFileDialog.CheckFileExists = true;
                openFileDialog.DefaultExt = ".instructions";
                openFileDialog.Multiselect = false;
                openFileDialog.Title = "Select instructions file.";
                openFileDialog.InitialDirectory = Directory.GetCurrentDirectory();

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    this.InstructionsFile = openFileDialog.FileName;
                }
            }
        }

        private void On_ButtonOk_Click(object sender, System.EventArgs e)
        {
            // Setting DialogResult on a modal form closes it and makes ShowDialog return OK.
            this.DialogResult = DialogResult.OK;
        }
    }
}
