/*
 * Runs a Windows Forms front end for a mine server: on load it fills the pickers with local IPv4
 * addresses and enum values, and Start builds a MineServer from the chosen protocol, address and
 * port, starts it and subscribes to its events. Until Start succeeds, _Server is null, and every
 * gateway and sensor button goes through ValidateGateway or ValidateSensor, which refuse to
 * continue in that state. The buttons register, find, remove and reconfigure gateways and sensors
 * by the numeric IDs typed in the text boxes, and find opens a detail window. Server events and
 * button results are written through PrintOutput, which marshals onto the UI thread and keeps the
 * newest lines at the top of the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using BaseApplication;
using Belvador;
using Belvador.Mine;
using Gateway = Belvador.Mine.Gateway;
using Sensor = Belvador.Mine.Sensor;
using SensorMessage = Belvador.Mine.SensorMessage;

namespace SampleMineApplication
{
    public partial class MainForm : Form

    {
        public MainForm()
        {
            // Creates the controls and wires the Click and Load handlers, so OnLoad and the button
            // handlers only run after this call.
            InitializeComponent();
        }

        private void OnLoad(object sender, EventArgs e)
        {
            // The address list is filled first; the remaining pickers are bound to every value of
            // their enum, so their SelectedValue always parses back with Enum.TryParse.
            LoadIPAddresses();
            ddlProtocol.DataSource = Enum.GetValues(typeof(eMineListenerProtocol));
            ddlGatewayType.DataSource = Enum.GetValues(typeof(eGatewayType));
            ddlApplication.DataSource = Enum.GetValues(typeof(eSensorApplication));
            ddlSensorGen.DataSource = Enum.GetValues(typeof(eFirmwareGeneration));
            
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            int port;
            // The port text is only checked to be an integer here; nothing on this form limits its
            // range.
            if (!Int32.TryParse(txtPort.Text, out port))
            {
                MessageBox.Show("Invalid Port");
                return;
            }
        
            eMineListenerProtocol protocol = new eMineListenerProtocol();
            // If the parse fails, protocol keeps its default value, which is the enum's zero
            // value.
            Enum.TryParse(ddlProtocol.SelectedValue.ToString(), out protocol);

            // The connection inputs are locked, so the port text stays the one the server was
            // started with; gateway registration later reads it again.
            btnStart.Enabled = false;
            ddlIpSelector.Enabled = false;
            ddlProtocol.Enabled = false;
            txtPort.Enabled = false;

            // SelectedItem is an IPAddress object because LoadIPAddresses adds addresses rather
            // than strings, which makes the cast valid.
            _Server = new MineServer(protocol,(IPAddress)ddlIpSelector.SelectedItem, port);
            _Server.StartServer();

            PrintOutput("Server has been started");

            // Every handler below funnels into PrintOutput, which uses BeginInvoke, so these
            // events may be raised on threads other than the UI thread.
            _Server.LogException += Handle_LogException;
            _Server.PersistGateway  +=Handle_PersistGateway;   
            _Server.PersistSensor += Handle_PersistSensor;

            _Server.SensorMessage += Handle_SensorMessage;
            _Server.GatewayMessage += Handle_GatewayMessage;

            _Server.UnknownGateway += Handle_UnknownGateway;
            _Server.UnknownSensor += Handle_UnknownSensor;

        }

        private void btnRegisterGateway_Click(object sender, EventArgs e)
        {
            // A return value of 0 means validation failed and a message box has already been
            // shown; a typed ID of 0 is therefore ignored without any message.
            uint gatewayID = ValidateGateway();
            if (gatewayID != 0)
            {
                try
                {
                    eGatewayType type = new eGatewayType();
                    Enum.TryParse(ddlGatewayType.SelectedValue.ToString(), out type);
         
                    // The gateway is built with fixed version strings and the loopback address,
                    // plus the port from txtPort; a conversion failure there lands in the catch
                    // below.
                    Gateway gateway = new Gateway(gatewayID, type, "3.2.1.0", "2.3.0.0", "127.0.0.1", Convert.ToInt32(txtPort.Text));
                    // Any exception from construction or registration is shown to the user instead
                    // of ending the click handler.
                    _Server.RegisterGateway(gateway);

                    PrintOutput(String.Format("GatewayID {0} has been registered", gatewayID));
                }
                catch (Exception ex)
                {

                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void btnFindGateway_Click(object sender, EventArgs e)
        {
            uint gatewayID = ValidateGateway();
            if (gatewayID != 0)
            {
                Gateway gateway = _Server.FindGateway(gatewayID);
                if (gateway == null)
                {
                  
                    // This inserts into the list directly, so the 500-line trim that PrintOutput
                    // applies is not run here.
                    lbOutput.Items.Insert(0, String.Format("GatewayID {0} has not been registered", gatewayID));
                    return;
                }

                MineGateway window = new MineGateway(gateway);
                window.Show();
            }
        }

        private void btnRemoveGateway_Click(object sender, EventArgs e)
        {
            uint gatewayID = ValidateGateway();
            if (gatewayID != 0)
            {
                // Checking first avoids calling RemoveGateway for an ID the server does not know.
                if (_Server.FindGateway(gatewayID) == null)
                {
                    MessageBox.Show(String.Format("Gateway {0} has not been registered", gatewayID));
                    return;
                }

                _Server.RemoveGateway(gatewayID);
                PrintOutput(String.Format("GatewayID {0} has been removed", gatewayID));
            }
        }

        private void btnRegisterSensor_Click(object sender, EventArgs e)
        {
            // With no server running, both validators show "Server not started", so the user sees
            // two boxes.
            uint sensorID = ValidateSensor();
            uint gatewayID = ValidateGateway();
            // Only the sensor ID decides whether to continue; gatewayID is passed on as it is,
            // including 0 when the gateway field fails to parse.
            if (sensorID != 0)
            {
                try
                {
                    string firmwareGeneration = ddlSensorGen.SelectedValue.ToString();
                    // Converts the selected enum name into the generation string the Sensor
                    // constructor takes, e.g. "Alta" becomes "GEN2"; "Commercial" and any name not
                    // listed become "GEN1".
                    switch (firmwareGeneration)
                    {
                        case "POEX":
                            firmwareGeneration = "POEX";
                            break;
                        case "Alta":
                            firmwareGeneration = "GEN2";
                            break;
                        case "Wifi":
                            firmwareGeneration = "WIFI";
                            break;
                        case "Commercial":
                        default:
                            firmwareGeneration = "GEN1";
                            break;
                    }

                    eSensorApplication app = new eSensorApplication();
                    Enum.TryParse(ddlApplication.SelectedValue.ToString(), out app);
                    Sensor sensor = new Sensor(sensorID, app, "2.3.0.0", firmwareGeneration);

                    //64 hex characters
                    String printValue = "1234123412341234123412341234123412341234123412341234123412341234";                   
                    // StringToByteArray is an extension method brought in by one of the using
                    // directives; its result is stored as the sensor's print before registration.
                    byte[] sensorPrint = printValue.StringToByteArray();
                    sensor.SensorPrint = sensorPrint;
  
                    _Server.RegisterSensor(gatewayID, sensor);
                    PrintOutput(String.Format("SensorID {0} has been registered", sensorID));
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void btnFindSensor_Click(object sender, EventArgs e)
        {
            uint sensorID = ValidateSensor();
            if (sensorID != 0)
            {
                Sensor sensor = _Server.FindSensor(sensorID);
                if (sensor == null)
                {

                    PrintOutput(String.Format("SensorID {0} has not been registered", sensorID));
                    return;
                }

                // The found Sensor object is handed to the detail window, which is shown
                // non-modally so several can be open together.
                MineSensor window = new MineSensor(sensor);
                window.Show();
            }
        }

        private void btnRemoveSensor_Click(object sender, EventArgs e)
        {
            uint sensorID = ValidateSensor();
            if (sensorID != 0)
            {
                // Mirrors gateway removal: an unknown ID gets a message box and RemoveSensor is
                // never called.
                if (_Server.FindSensor(sensorID) == null)
                {
                    MessageBox.Show(String.Format("SensorID {0} has not been registered", sensorID));
                    return;
                }

                _Server.RemoveSensor(sensorID);
                PrintOutput(String.Format("SensorID {0} has been removed", sensorID));
            }
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            lbOutput.Items.Clear();
        }

        private void reformBtn_Click(object sender, EventArgs e)
        {
            uint gatewayID = ValidateGateway();
            if (gatewayID != 0)
            {  
                Gateway gateway = _Server.FindGateway(gatewayID);
                if (gateway != null)
                {
                    // ReformNetwork is invoked on the gateway object; the printed "pending" text
                    // only states that the request was made.
                    gateway.ReformNetwork();
                    PrintOutput("Reform pending.");
                }
                else
                {
                    PrintOutput("Gateway does not exist.");
                }
            }
        }

        private void pointBtn_Click(object sender, EventArgs e)
        {
            uint gatewayID = ValidateGateway();
            if (gatewayID != 0)
            {
                Gateway gateway = _Server.FindGateway(gatewayID);
                if (gateway != null)
                {
                    // The server information is set first and ForceConfiguration follows, so the
                    // forced configuration sees the new host and port.
                    gateway.UpdateServerInformation("u1.sensorsgateway.com", 3000);
                    gateway.ForceConfiguration();
                    PrintOutput("update pending.");
                }
                else
                {
                    PrintOutput("Gateway does not exist.");
                }
            }
        }

        private void LoadIPAddresses()

        {
            // IPAddress.Any is always the first entry and is preselected, so SelectedItem is never
            // null when Start is pressed.
            ddlIpSelector.Items.Clear();
            ddlIpSelector.Items.Add(IPAddress.Any);
            ddlIpSelector.SelectedIndex = 0;


            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            IPHostEntry localEntry = Dns.GetHostEntry(Dns.GetHostName());
            foreach (NetworkInterface nic in nics)
            {
                // Only interfaces that are up and of Ethernet, Wi-Fi or Gigabit type are scanned;
                // loopback and tunnel interfaces are skipped.
                if (nic.OperationalStatus == OperationalStatus.Up && (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet || nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || nic.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet))
                {

                    IPInterfaceProperties props = nic.GetIPProperties();


                    foreach (UnicastIPAddressInformation ip in props.UnicastAddresses)
                    {
                        // Only IPv4 addresses are offered; IPv6 unicast addresses on the same
                        // interface are skipped.
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ddlIpSelector.Items.Add(ip.Address);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The server check comes first, so with no server the ID text is not parsed at all.
        /// </summary>
        private uint ValidateGateway()
        {
            if (_Server == null)
            {
                MessageBox.Show("Server not started");
                return 0;
            }

            uint gatewayID;
            if (!UInt32.TryParse(txtGateway.Text, out gatewayID))
            {
                MessageBox.Show("Invalid GatewayID");
                return 0;
            }
            return gatewayID;
        }

        private uint ValidateSensor()
        {
            if (_Server == null)
            {
                MessageBox.Show("Server not started");
                return 0;
            }

            uint sensorID;
            if (!UInt32.TryParse(txtSensor.Text, out sensorID))
            {
                MessageBox.Show("Invalid SensorID");
                return 0;
            }
            return sensorID;
        }

        /// <summary>
        /// The loop runs from the last element to the first, each time inserting at index 0, so the
        /// array keeps its order at the top: for {"a","b"}, "b" goes in first and "a" lands above
        /// it.
        /// </summary>
        private void PrintOutput(String[] output)
        {
            BeginInvoke(new Action(() =>
            {
                for (int i = output.Length - 1; i >= 0; i--)
                {
                    lbOutput.Items.Insert(0, output[i]);
                }
                // Keeps at most 500 lines by dropping from index 500, the oldest end; with 502
                // items, index 500 is removed twice.
                while (lbOutput.Items.Count > 500)
                    lbOutput.Items.RemoveAt(500);
            }));

        }

        /// <summary>
        /// BeginInvoke queues the update on the form's UI thread without waiting, so event handlers
        /// raised on other threads can call this.
        /// </summary>
        private void PrintOutput(String output)
        {
            BeginInvoke(new Action(() =>
            {
                lbOutput.Items.Insert(0, output);
                while (lbOutput.Items.Count > 500)
                    lbOutput.Items.RemoveAt(500);
            }));

        }


        private void Handle_UnknownGateway(object sender, UnknownGatewayEventArgs e)
        {
            PrintOutput(String.Format("Unknown  GatewayID: {0}, GatewayType: {1}", e.GatewayID, e.GatewayType.ToString()));
        }

        private void Handle_GatewayMessage(object sender, GatewayMessageEventArgs e)
        {
            // MessageType is cast to eGatewayMessageType so the line shows the enum name rather
            // than the raw number.
            PrintOutput(String.Format("{0} GatewayID: {1} Type:{2} MessageCount: {3}", e.GatewayMessage.ReceivedDate, e.GatewayMessage.GatewayID, (eGatewayMessageType)e.GatewayMessage.MessageType, e.GatewayMessage.MessageCount));
        }

        private void Handle_UnknownSensor(object sender, UnknownSensorEventArgs e)
        {
            PrintOutput(String.Format("Unknown SensorID: {0}, Application: {1}", e.SensorID, e.Application.ToString()));
        }

        private void Handle_SensorMessage(object sender, SensorMessagesEventArgs e)
        {
            // All lines for the batch are gathered first and printed in one PrintOutput call, so
            // each header stays directly above its data lines.
            List<String> printout = new List<string>();
            foreach (SensorMessage message in e.SensorMessages)
            {
               
                // The format slots are numbered out of order on purpose, so the date ({1}) prints
                // first although SensorID is argument 0.
                printout.Add(String.Format("{1} SensorID: {0} State: {4} Signal: {3}% Battery: {2}v", message.SensorID, message.MessageDate, message.Voltage, message.SignalStrengthPercent(), message.State));
                
                // Each datum becomes an indented line under its message's header.
                foreach (Datum datum in message.Data)
                    printout.Add(String.Format("     {0}: {1}", datum.Description, datum.Data));

            }
            PrintOutput(printout.ToArray());
        }

        private void Handle_PersistSensor(object sender, HandlePersistSensorEventArgs e)
        {
            PrintOutput(String.Format("SensorID {0} was updated in memory.", e.Sensor.SensorID));
        }

        private void Handle_PersistGateway(object sender, HandlePersistGatewayEventArgs e)
        {
            PrintOutput(String.Format("GatewayID {0} was updated in memory.", e.Gateway.GatewayID));
        }

        private void Handle_LogException(object sender, HandleLogExceptionEventArgs e)
        {
            PrintOutput(String.Format("Exception - {0}", e.Exception.Message));
        }

        private void updatebtn_Click(object sender, EventArgs e)
        {
            
            // A blank sensor box is treated as ID 0, which then goes to FindSensor like any other
            // ID.
            string sid = string.IsNullOrWhiteSpace(txtSensor.Text)? "0":txtSensor.Text;
            Int32 sensorID = Convert.ToInt32(sid);
            if (_Server != null)
            {
                Sensor sensor = _Server.FindSensor(Convert.ToUInt32(sensorID));
                if (sensor != null)
                {
                    string firmwareGeneration = ddlSensorGen.SelectedValue.ToString();
                    // Unlike registration, this switch has no "POEX" case, so POEX maps to "GEN1"
                    // here.
                    switch (firmwareGeneration)
                    {
                        case "Alta":
                            firmwareGeneration = "GEN2";
                            break;
                        case "Wifi":
                            firmwareGeneration = "WIFI";
                            break;
                        case "Commercial":
                        default:
                            firmwareGeneration = "GEN1";
                            break;
                    }
                    // The generation chosen in the picker overwrites the registered sensor's
                    // GenerationType before the update window opens on that same object.
                    sensor.GenerationType = firmwareGeneration;
                    UpdateTemperatureSensor window = new UpdateTemperatureSensor(sensor);
                    window.Show();
                }
                else
                {
                    MessageBox.Show("Could not find sensor using sensorID. Make sure Temperature Sensor is registered");
                }
            }
            else
            {
                MessageBox.Show("please create your server and register sensors before updating.");
            }
        }
        
    }

}
