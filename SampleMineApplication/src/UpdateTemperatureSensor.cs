/*
 * A dialog that shows one sensor's ID, generation and report interval, and lets the user set a new
 * interval. On Load it fills the fields from the sensor and locks editing while General_1 is
 * pending. Update parses the text, passes it to the sensor's application class through reflection,
 * and reloads the fields, which lock again once General_1 is marked dirty.
 */
using System;
using System.Windows.Forms;
using Belvador;
using Mine = Belvador.Mine;

namespace SampleMineApplication
{
    /// <summary>
    /// Shows one temperature sensor's ID and firmware generation and edits its report interval.
    /// </summary>
    public class UpdateTemperatureSensor : Form
    {
        private Mine.Sensor _Sensor;

        private Label lblSensorID;
        private Label txtSensorID;
        private Label lblGeneration;
        private Label txtGeneration;
        private Label lblHeartbeat;
        private TextBox txtHeartbeat;
        private Button btnUpdate;
        private System.ComponentModel.IContainer components = null;

        public UpdateTemperatureSensor(Mine.Sensor sensor)
        {
            InitializeComponent();

            this._Sensor = sensor;
        }

        private void UpdateTemperatureSensor_Load(object sender, EventArgs e)
        {
            // The form closes at once when it was built with a null sensor.
            if (this._Sensor == null)
            {
                MessageBox.Show("Sensor is null");
                this.Close();
                return;
            }

            this.txtSensorID.Text = this._Sensor.SensorID.ToString();
            this.txtGeneration.Text = this._Sensor.GenerationType;
            this.txtHeartbeat.Text = this._Sensor.ReportInterval.ToString();

            // Locked until the sensor acknowledges the pending general configuration.
            this.txtHeartbeat.Enabled = !(this._Sensor.GeneralConfig1Dirty);
            this.btnUpdate.Enabled = !(this._Sensor.GeneralConfig1Dirty);
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            double heartbeat;

            try
            {
                // Parsing follows the current culture; text that is not a number shows "Invalid
                // Heartbeat" and changes nothing.
                if (!double.TryParse(this.txtHeartbeat.Text, out heartbeat))
                    throw new Exception("Invalid Heartbeat");

                // Finds the class by the sensor's application ID and calls its
                // UpdateSensorHeartBeat with true, or the base one if the class declares none. An
                // unknown ID ends in the catch below.
                _ApplicationBase.GetType(Convert.ToInt64(_Sensor.BelvadorApplication)).CallStaticMethod("UpdateSensorHeartBeat", new object[] { this._Sensor, heartbeat, true });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            // Reloading redraws the new interval and applies the lock.
            UpdateTemperatureSensor_Load(this, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblSensorID = new System.Windows.Forms.Label();
            this.txtSensorID = new System.Windows.Forms.Label();
            this.lblGeneration = new System.Windows.Forms.Label();
            this.txtGeneration = new System.Windows.Forms.Label();
            this.lblHeartbeat = new System.Windows.Forms.Label();
            this.txtHeartbeat = new System.Windows.Forms.TextBox();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblSensorID
            // 
            this.lblSensorID.AutoSize = true;
            this.lblSensorID.Location = new System.Drawing.Point(12, 12);
            this.lblSensorID.Text = "SensorID";
            // 
            // txtSensorID
            // 
            this.txtSensorID.AutoSize = true;
            this.txtSensorID.Location = new System.Drawing.Point(100, 12);
            // 
            // lblGeneration
            // 
            this.lblGeneration.AutoSize = true;
            this.lblGeneration.Location = new System.Drawing.Point(12, 38);
            this.lblGeneration.Text = "Generation";
            // 
            // txtGeneration
            // 
            this.txtGeneration.AutoSize = true;
            this.txtGeneration.Location = new System.Drawing.Point(100, 38);
            // 
            // lblHeartbeat
            // 
            this.lblHeartbeat.AutoSize = true;
            this.lblHeartbeat.Location = new System.Drawing.Point(12, 67);
            this.lblHeartbeat.Text = "Heartbeat";
            // 
            // txtHeartbeat
            // 
            this.txtHeartbeat.Location = new System.Drawing.Point(100, 64);
            this.txtHeartbeat.Name = "txtHeartbeat";
            this.txtHeartbeat.Size = new System.Drawing.Size(121, 20);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(100, 94);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(121, 23);
            this.btnUpdate.Text = "Update";
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // UpdateTemperatureSensor
            // 
            this.ClientSize = new System.Drawing.Size(260, 130);
            this.Controls.AddRange(new Control[] { this.lblSensorID, this.txtSensorID, this.lblGeneration, this.txtGeneration, this.lblHeartbeat, this.txtHeartbeat, this.btnUpdate });
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateTemperatureSensor";
            this.ShowIcon = false;
            this.Text = "Update Temperature Sensor";
            this.Load += new System.EventHandler(this.UpdateTemperatureSensor_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
