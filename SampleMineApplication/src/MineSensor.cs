/*
 * Shows a sensor's ID, application and report interval, and changes the interval. Load fills the
 * fields and locks editing while the sensor's first configuration is dirty. The Update button
 * parses the interval and passes the sensor, interval and true to the static UpdateSensorHeartBeat
 * method. It then runs Load again.
 */
using System;
using System.Windows.Forms;
using Belvador;
using Mine = Belvador.Mine;

namespace SampleMineApplication
{
    public class MineSensor : Form
    {
        /// <summary>
        /// Set once by the constructor and may be null; Load closes the form when it is.
        /// </summary>
        private Mine.Sensor _Sensor;

        private TextBox txtReportInterval;
        private Label lblReportInterval;
        private GroupBox boxGen1;
        private Label txtSensorID;
        private Label lblSensorID;
        private Label txtSensorType;
        private System.Windows.Forms.Button btnUpdateConfig1;
        private System.ComponentModel.IContainer components = null;

        public MineSensor(Mine.Sensor sensor)
        {
            InitializeComponent();

            this._Sensor = sensor;
        }

        private void MineSensor_Load(object sender, EventArgs e)
        {
            if (this._Sensor == null)
            {
                MessageBox.Show("Sensor is null");
                this.Close();
                return;
            }

            this.txtSensorID.Text = this._Sensor.SensorID.ToString();
            this.txtSensorType.Text = this._Sensor.BelvadorApplication.ToString();
            this.txtReportInterval.Text = this._Sensor.ReportInterval.ToString();

            // While GeneralConfig1Dirty is set, the box and the button are both disabled, so no
            // further change can be entered until the flag clears and Load runs again.
            this.txtReportInterval.Enabled = !(this._Sensor.GeneralConfig1Dirty);
            this.btnUpdateConfig1.Enabled = !(this._Sensor.GeneralConfig1Dirty);
        }

        private void btnUpdateConfig1_Click(object sender, EventArgs e)
        {
            double reportInterval = 0;

            try
            {
                // double.TryParse uses the current culture, so "1,5" and "1.5" may parse
                // differently depending on the locale.
                if (!double.TryParse(this.txtReportInterval.Text, out reportInterval))
                    throw new Exception("Invalid Report Interval");

                // The application type is looked up from the sensor's BelvadorApplication value;
                // errors from the lookup or the static call are caught and shown.
                long applicationType = Convert.ToInt64(_Sensor.BelvadorApplication);
                _ApplicationBase.GetType(applicationType).CallStaticMethod("UpdateSensorHeartBeat", new object[] { this._Sensor, reportInterval, true });
            }
            catch (Exception debug)
            {
                MessageBox.Show(debug.Message);
                return;
            }

            // Reloading reads the interval and the dirty flag again; if the update set the flag,
            // editing is locked.
            MineSensor_Load(this, null);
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
            this.txtReportInterval = new System.Windows.Forms.TextBox();
            this.lblReportInterval = new System.Windows.Forms.Label();
            this.boxGen1 = new System.Windows.Forms.GroupBox();
            this.btnUpdateConfig1 = new System.Windows.Forms.Button();
            this.txtSensorID = new System.Windows.Forms.Label();
            this.lblSensorID = new System.Windows.Forms.Label();
            this.txtSensorType = new System.Windows.Forms.Label();
            this.boxGen1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtReportInterval
            // 
            this.txtReportInterval.Location = new System.Drawing.Point(90, 19);
            this.txtReportInterval.Name = "txtReportInterval";
            this.txtReportInterval.Size = new System.Drawing.Size(121, 20);
            this.txtReportInterval.TabIndex = 3;
            // 
            // lblReportInterval
            // 
            this.lblReportInterval.AutoSize = true;
            this.lblReportInterval.Location = new System.Drawing.Point(6, 22);
            this.lblReportInterval.Name = "lblReportInterval";
            this.lblReportInterval.Size = new System.Drawing.Size(77, 13);
            this.lblReportInterval.TabIndex = 2;
            this.lblReportInterval.Text = "Report Interval";
            // 
            // boxGen1
            // 
            this.boxGen1.Controls.Add(this.btnUpdateConfig1);
            this.boxGen1.Controls.Add(this.lblReportInterval);
            this.boxGen1.Controls.Add(this.txtReportInterval);
            this.boxGen1.Location = new System.Drawing.Point(12, 71);
            this.boxGen1.Name = "boxGen1";
            this.boxGen1.Size = new System.Drawing.Size(295, 102);
            this.boxGen1.TabIndex = 17;
            this.boxGen1.TabStop = false;
            this.boxGen1.Text = "Configuration 1";
            // 
            // btnUpdateConfig1
            // 
            this.btnUpdateConfig1.Location = new System.Drawing.Point(90, 71);
            this.btnUpdateConfig1.Name = "btnUpdateConfig1";
            this.btnUpdateConfig1.Size = new System.Drawing.Size(121, 23);
            this.btnUpdateConfig1.TabIndex = 31;
            this.btnUpdateConfig1.Text = "Update";
            this.btnUpdateConfig1.UseVisualStyleBackColor = true;
            this.btnUpdateConfig1.Click += new System.EventHandler(this.btnUpdateConfig1_Click);
            // 
            // txtSensorID
            // 
            this.txtSensorID.AutoSize = true;
            this.txtSensorID.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSensorID.Location = new System.Drawing.Point(95, 9);
            this.txtSensorID.Name = "txtSensorID";
            this.txtSensorID.Size = new System.Drawing.Size(54, 20);
            this.txtSensorID.TabIndex = 14;
            this.txtSensorID.Text = "12345";
            // 
            // lblSensorID
            // 
            this.lblSensorID.AutoSize = true;
            this.lblSensorID.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSensorID.Location = new System.Drawing.Point(12, 9);
            this.lblSensorID.Name = "lblSensorID";
            this.lblSensorID.Size = new System.Drawing.Size(77, 20);
            this.lblSensorID.TabIndex = 0;
            this.lblSensorID.Text = "SensorID";
            // 
            // txtSensorType
            // 
            this.txtSensorType.AutoSize = true;
            this.txtSensorType.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSensorType.Location = new System.Drawing.Point(12, 41);
            this.txtSensorType.Name = "txtSensorType";
            this.txtSensorType.Size = new System.Drawing.Size(100, 20);
            this.txtSensorType.TabIndex = 16;
            this.txtSensorType.Text = "Temperature";
            this.txtSensorType.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // MineSensor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(318, 293);
            this.Controls.Add(this.boxGen1);
            this.Controls.Add(this.txtSensorType);
            this.Controls.Add(this.txtSensorID);
            this.Controls.Add(this.lblSensorID);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MineSensor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Mine Sensor";
            this.Load += new System.EventHandler(this.MineSensor_Load);
            this.boxGen1.ResumeLayout(false);
            this.boxGen1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
