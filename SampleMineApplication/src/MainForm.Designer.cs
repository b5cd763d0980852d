using System.Windows.Forms;
using System.Drawing;

namespace SampleMineApplication
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnStart = new System.Windows.Forms.Button();
            this.lblIPSelector = new System.Windows.Forms.Label();
            this.ddlIpSelector = new System.Windows.Forms.ComboBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.lblProtocol = new System.Windows.Forms.Label();
            this.ddlProtocol = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.pointBtn = new System.Windows.Forms.Button();
            this.reformBtn = new System.Windows.Forms.Button();
            this.ddlGatewayType = new System.Windows.Forms.ComboBox();
            this.lblGatewayType = new System.Windows.Forms.Label();
            this.btnRemoveGateway = new System.Windows.Forms.Button();
            this.btnFindGateway = new System.Windows.Forms.Button();
            this.txtGateway = new System.Windows.Forms.TextBox();
            this.lblGatewayID = new System.Windows.Forms.Label();
            this.btnRegisterGateway = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.ddlSensorGen = new System.Windows.Forms.ComboBox();
            this.lblSensorGen = new System.Windows.Forms.Label();
            this.updatebtn = new System.Windows.Forms.Button();
            this.ddlApplication = new System.Windows.Forms.ComboBox();
            this.lblApplication = new System.Windows.Forms.Label();
            this.btnRemoveSensor = new System.Windows.Forms.Button();
            this.btnFindSensor = new System.Windows.Forms.Button();
            this.txtSensor = new System.Windows.Forms.TextBox();
            this.lblSensorID = new System.Windows.Forms.Label();
            this.btnRegisterSensor = new System.Windows.Forms.Button();
            this.lbOutput = new System.Windows.Forms.ListBox();
            this.btnClear = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(273, 13);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(109, 37);
            this.btnStart.TabIndex = 0;
            this.btnStart.Text = "Start Listening";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // lblIPSelector
            // 
            this.lblIPSelector.AutoSize = true;
            this.lblIPSelector.Location = new System.Drawing.Point(13, 13);
            this.lblIPSelector.Name = "lblIPSelector";
            this.lblIPSelector.Size = new System.Drawing.Size(58, 13);
            this.lblIPSelector.TabIndex = 1;
            this.lblIPSelector.Text = "IP Address";
            // 
            // ddlIpSelector
            // 
            this.ddlIpSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlIpSelector.FormattingEnabled = true;
            this.ddlIpSelector.Location = new System.Drawing.Point(16, 29);
            this.ddlIpSelector.Name = "ddlIpSelector";
            this.ddlIpSelector.Size = new System.Drawing.Size(107, 21);
            this.ddlIpSelector.TabIndex = 2;
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(222, 13);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(26, 13);
            this.lblPort.TabIndex = 3;
            this.lblPort.Text = "Port";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(225, 29);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(42, 20);
            this.txtPort.TabIndex = 4;
            this.txtPort.Text = "3000";
            // 
            // lblProtocol
            // 
            this.lblProtocol.AutoSize = true;
            this.lblProtocol.Location = new System.Drawing.Point(126, 13);
            this.lblProtocol.Name = "lblProtocol";
            this.lblProtocol.Size = new System.Drawing.Size(46, 13);
            this.lblProtocol.TabIndex = 5;
            this.lblProtocol.Text = "Protocol";
            // 
            // ddlProtocol
            // 
            this.ddlProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlProtocol.FormattingEnabled = true;
            this.ddlProtocol.Location = new System.Drawing.Point(129, 29);
            this.ddlProtocol.Name = "ddlProtocol";
            this.ddlProtocol.Size = new System.Drawing.Size(90, 21);
            this.ddlProtocol.TabIndex = 6;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.pointBtn);
            this.groupBox1.Controls.Add(this.reformBtn);
            this.groupBox1.Controls.Add(this.ddlGatewayType);
            this.groupBox1.Controls.Add(this.lblGatewayType);
            this.groupBox1.Controls.Add(this.btnRemoveGateway);
            this.groupBox1.Controls.Add(this.btnFindGateway);
            this.groupBox1.Controls.Add(this.txtGateway);
            this.groupBox1.Controls.Add(this.lblGatewayID);
            this.groupBox1.Controls.Add(this.btnRegisterGateway);
            this.groupBox1.Location = new System.Drawing.Point(16, 57);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(238, 237);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Gateway";
            // 
            // pointBtn
            // 
            this.pointBtn.Location = new System.Drawing.Point(10, 198);
            this.pointBtn.Name = "pointBtn";
            this.pointBtn.Size = new System.Drawing.Size(213, 23);
            this.pointBtn.TabIndex = 8;
            this.pointBtn.Text = "Point to iBelvador";
            this.pointBtn.UseVisualStyleBackColor = true;
            this.pointBtn.Click += new System.EventHandler(this.pointBtn_Click);
            // 
            // reformBtn
            // 
            this.reformBtn.Location = new System.Drawing.Point(10, 169);
            this.reformBtn.Name = "reformBtn";
            this.reformBtn.Size = new System.Drawing.Size(213, 23);
            this.reformBtn.TabIndex = 7;
            this.reformBtn.Text = "Reform";
            this.reformBtn.UseVisualStyleBackColor = true;
            this.reformBtn.Click += new System.EventHandler(this.reformBtn_Click);
            // 
            // ddlGatewayType
            // 
            this.ddlGatewayType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlGatewayType.FormattingEnabled = true;
            this.ddlGatewayType.Location = new System.Drawing.Point(74, 51);
            this.ddlGatewayType.Name = "ddlGatewayType";
            this.ddlGatewayType.Size = new System.Drawing.Size(149, 21);
            this.ddlGatewayType.TabIndex = 3;
            // 
            // lblGatewayType
            // 
            this.lblGatewayType.AutoSize = true;
            this.lblGatewayType.Location = new System.Drawing.Point(7, 54);
            this.lblGatewayType.Name = "lblGatewayType";
            this.lblGatewayType.Size = new System.Drawing.Size(31, 13);
            this.lblGatewayType.TabIndex = 12;
            this.lblGatewayType.Text = "Type";
            // 
            // btnRemoveGateway
            // 
            this.btnRemoveGateway.Location = new System.Drawing.Point(10, 140);
            this.btnRemoveGateway.Name = "btnRemoveGateway";
            this.btnRemoveGateway.Size = new System.Drawing.Size(213, 23);
            this.btnRemoveGateway.TabIndex = 6;
            this.btnRemoveGateway.Text = "Remove";
            this.btnRemoveGateway.UseVisualStyleBackColor = true;
            this.btnRemoveGateway.Click += new System.EventHandler(this.btnRemoveGateway_Click);
            // 
            // btnFindGateway
            // 
            this.btnFindGateway.Location = new System.Drawing.Point(10, 111);
            this.btnFindGateway.Name = "btnFindGateway";
            this.btnFindGateway.Size = new System.Drawing.Size(213, 23);
            this.btnFindGateway.TabIndex = 5;
            this.btnFindGateway.Text = "Find";
            this.btnFindGateway.UseVisualStyleBackColor = true;
            this.btnFindGateway.Click += new System.EventHandler(this.btnFindGateway_Click);
            // 
            // txtGateway
            // 
            this.txtGateway.Location = new System.Drawing.Point(74, 25);
            this.txtGateway.Name = "txtGateway";
            this.txtGateway.Size = new System.Drawing.Size(149, 20);
            this.txtGateway.TabIndex = 2;
            // 
            // lblGatewayID
            // 
            this.lblGatewayID.AutoSize = true;
            this.lblGatewayID.Location = new System.Drawing.Point(7, 28);
            this.lblGatewayID.Name = "lblGatewayID";
            this.lblGatewayID.Size = new System.Drawing.Size(60, 13);
            this.lblGatewayID.TabIndex = 1;
            this.lblGatewayID.Text = "GatewayID";
            // 
            // btnRegisterGateway
            // 
            this.btnRegisterGateway.Location = new System.Drawing.Point(10, 82);
            this.btnRegisterGateway.Name = "btnRegisterGateway";
            this.btnRegisterGateway.Size = new System.Drawing.Size(213, 23);
            this.btnRegisterGateway.TabIndex = 4;
            this.btnRegisterGateway.Text = "Register";
            this.btnRegisterGateway.UseVisualStyleBackColor = true;
            this.btnRegisterGateway.Click += new System.EventHandler(this.btnRegisterGateway_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.ddlSensorGen);
            this.groupBox2.Controls.Add(this.lblSensorGen);
            this.groupBox2.Controls.Add(this.updatebtn);
            this.groupBox2.Controls.Add(this.ddlApplication);
            this.groupBox2.Controls.Add(this.lblApplication);
            this.groupBox2.Controls.Add(this.btnRemoveSensor);
            this.groupBox2.Controls.Add(this.btnFindSensor);
            this.groupBox2.Controls.Add(this.txtSensor);
            this.groupBox2.Controls.Add(this.lblSensorID);
            this.groupBox2.Controls.Add(this.btnRegisterSensor);
            this.groupBox2.Location = new System.Drawing.Point(262, 57);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(238, 237);
            this.groupBox2.TabIndex = 8;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Sensor";
            // 
            // ddlSensorGen
            // 
            this.ddlSensorGen.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlSensorGen.FormattingEnabled = true;
            this.ddlSensorGen.Location = new System.Drawing.Point(74, 79);
            this.ddlSensorGen.Name = "ddlSensorGen";
            this.ddlSensorGen.Size = new System.Drawing.Size(149, 21);
            this.ddlSensorGen.TabIndex = 11;
            // 
            // lblSensorGen
            // 
            this.lblSensorGen.AutoSize = true;
            this.lblSensorGen.Location = new System.Drawing.Point(7, 82);
            this.lblSensorGen.Name = "lblSensorGen";
            this.lblSensorGen.Size = new System.Drawing.Size(59, 13);
            this.lblSensorGen.TabIndex = 13;
            this.lblSensorGen.Text = "Generation";
            // 
            // updatebtn
            // 
            this.updatebtn.Location = new System.Drawing.Point(10, 198);
            this.updatebtn.Name = "updatebtn";
            this.updatebtn.Size = new System.Drawing.Size(213, 23);
            this.updatebtn.TabIndex = 15;
            this.updatebtn.Text = "Update Temperature Sensor";
            this.updatebtn.UseVisualStyleBackColor = true;
            this.updatebtn.Click += new System.EventHandler(this.updatebtn_Click);
            // 
            // ddlApplication
            // 
            this.ddlApplication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlApplication.FormattingEnabled = true;
            this.ddlApplication.Location = new System.Drawing.Point(74, 51);
            this.ddlApplication.Name = "ddlApplication";
            this.ddlApplication.Size = new System.Drawing.Size(149, 21);
            this.ddlApplication.TabIndex = 10;
            // 
            // lblApplication
            // 
            this.lblApplication.AutoSize = true;
            this.lblApplication.Location = new System.Drawing.Point(7, 54);
            this.lblApplication.Name = "lblApplication";
            this.lblApplication.Size = new System.Drawing.Size(59, 13);
            this.lblApplication.TabIndex = 5;
            this.lblApplication.Text = "Application";
            // 
            // btnRemoveSensor
            // 
            this.btnRemoveSensor.Location = new System.Drawing.Point(10, 169);
            this.btnRemoveSensor.Name = "btnRemoveSensor";
            this.btnRemoveSensor.Size = new System.Drawing.Size(213, 23);
            this.btnRemoveSensor.TabIndex = 14;
            this.btnRemoveSensor.Text = "Remove";
            this.btnRemoveSensor.UseVisualStyleBackColor = true;
            this.btnRemoveSensor.Click += new System.EventHandler(this.btnRemoveSensor_Click);
            // 
            // btnFindSensor
            // 
            this.btnFindSensor.Location = new System.Drawing.Point(10, 140);
            this.btnFindSensor.Name = "btnFindSensor";
            this.btnFindSensor.Size = new System.Drawing.Size(213, 23);
            this.btnFindSensor.TabIndex = 13;
            this.btnFindSensor.Text = "Find";
            this.btnFindSensor.UseVisualStyleBackColor = true;
            this.btnFindSensor.Click += new System.EventHandler(this.btnFindSensor_Click);
            // 
            // txtSensor
            // 
            this.txtSensor.Location = new System.Drawing.Point(74, 25);
            this.txtSensor.Name = "txtSensor";
            this.txtSensor.Size = new System.Drawing.Size(149, 20);
            this.txtSensor.TabIndex = 9;
            // 
            // lblSensorID
            // 
            this.lblSensorID.AutoSize = true;
            this.lblSensorID.Location = new System.Drawing.Point(7, 28);
            this.lblSensorID.Name = "lblSensorID";
            this.lblSensorID.Size = new System.Drawing.Size(51, 13);
            this.lblSensorID.TabIndex = 1;
            this.lblSensorID.Text = "SensorID";
            // 
            // btnRegisterSensor
            // 
            this.btnRegisterSensor.Location = new System.Drawing.Point(10, 111);
            this.btnRegisterSensor.Name = "btnRegisterSensor";
            this.btnRegisterSensor.Size = new System.Drawing.Size(213, 23);
            this.btnRegisterSensor.TabIndex = 12;
            this.btnRegisterSensor.Text = "Register";
            this.btnRegisterSensor.UseVisualStyleBackColor = true;
            this.btnRegisterSensor.Click += new System.EventHandler(this.btnRegisterSensor_Click);
            // 
            // lbOutput
            // 
            this.lbOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbOutput.FormattingEnabled = true;
            this.lbOutput.Location = new System.Drawing.Point(16, 301);
            this.lbOutput.Name = "lbOutput";
            this.lbOutput.Size = new System.Drawing.Size(484, 199);
            this.lbOutput.TabIndex = 16;
            // 
            // btnClear
            // 
            this.btnClear.Location = new System.Drawing.Point(388, 14);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(112, 37);
            this.btnClear.TabIndex = 10;
            this.btnClear.Text = "Clear Output";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(512, 516);
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.lbOutput);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.ddlProtocol);
            this.Controls.Add(this.lblProtocol);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.ddlIpSelector);
            this.Controls.Add(this.lblIPSelector);
            this.Controls.Add(this.btnStart);
            this.MaximumSize = new System.Drawing.Size(528, 1200);
            this.MinimumSize = new System.Drawing.Size(528, 400);
            this.Name = "MainForm";
            this.Text = "Sample iBelvador Mine Application";
            this.Load += new System.EventHandler(this.OnLoad);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Belvador.Mine.MineServer _Server;
        private Button btnStart;
        private Label lblIPSelector;
        private ComboBox ddlIpSelector;
        private Label lblPort;
        private TextBox txtPort;
        private Label lblProtocol;
        private ComboBox ddlProtocol;
        private GroupBox groupBox1;
        private Label lblGatewayID;
        private Button btnRegisterGateway;
        private TextBox txtGateway;
        private Button btnRemoveGateway;
        private Button btnFindGateway;
        private GroupBox groupBox2;
        private Button btnRemoveSensor;
        private Button btnFindSensor;
        private TextBox txtSensor;
        private Label lblSensorID;
        private Button btnRegisterSensor;
        private ListBox lbOutput;
        private Button btnClear;
        private ComboBox ddlApplication;
        private Label lblApplication;
        private ComboBox ddlGatewayType;
        private Label lblGatewayType;
        private Button updatebtn;
        private ComboBox ddlSensorGen;
        private Label lblSensorGen;
        private Button pointBtn;
        private Button reformBtn;
    }
}
