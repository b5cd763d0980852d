/*
 * Carries the payload of each server event: a logged exception with where it happened, a gateway
 * or sensor to persist, a gateway message, a batch of sensor messages with the ID of the gateway
 * that delivered them, and an unknown gateway or sensor ID. Every value is set once in the
 * constructor and is read-only afterwards.
 */
using System;
using System.Collections.Generic;
using BaseApplication;

namespace Belvador.Mine
{
    public class HandleLogExceptionEventArgs : EventArgs
    {
        public HandleLogExceptionEventArgs(Exception exception, string location)
        {
            Exception = exception;
            Location = location;
        }

        public Exception Exception { get; private set; }
        public string Location { get; private set; }
    }

    public class HandlePersistGatewayEventArgs : EventArgs
    {
        public HandlePersistGatewayEventArgs(Gateway gateway)
        {
            Gateway = gateway;
        }

        public Gateway Gateway { get; private set; }
    }

    /// <summary>
    /// Inside Belvador.Mine the name Sensor binds to Belvador.Mine.Sensor, not to
    /// BaseApplication.Sensor, so handlers get the sensor ID, firmware and command queue as well as
    /// the settings.
    /// </summary>
    public class HandlePersistSensorEventArgs : EventArgs
    {
        public HandlePersistSensorEventArgs(Sensor sensor)
        {
            Sensor = sensor;
        }

        public Sensor Sensor { get; private set; }
    }

    public class GatewayMessageEventArgs : EventArgs
    {
        public GatewayMessageEventArgs(GatewayMessage gatewayMessage)
        {
            GatewayMessage = gatewayMessage;
        }

        public GatewayMessage GatewayMessage { get; private set; }
    }

    public class SensorMessagesEventArgs : EventArgs
    {
        /// <summary>
        /// The list is stored as given, so a handler sees the same instance the raiser built.
        /// </summary>
        public SensorMessagesEventArgs(List<SensorMessage> sensorMessages, uint gatewayID)
        {
            SensorMessages = sensorMessages;
            GatewayID = gatewayID;
        }

        public List<SensorMessage> SensorMessages { get; private set; }
        public uint GatewayID { get; private set; }
    }

    public class UnknownGatewayEventArgs : EventArgs
    {
        public UnknownGatewayEventArgs(uint gatewayID)
        {
            GatewayID = gatewayID;
        }

        public uint GatewayID { get; private set; }
        // A gateway packet does not carry its type, so it stays unset until one is registered.
        public eGatewayType? GatewayType { get; private set; }
    }

    public class UnknownSensorEventArgs : EventArgs
    {
        public UnknownSensorEventArgs(uint sensorID, eSensorApplication application)
        {
            SensorID = sensorID;
            Application = application;
        }

        public uint SensorID { get; private set; }
        public eSensorApplication Application { get; private set; }
    }
}
