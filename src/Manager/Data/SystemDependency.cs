using System;
using System.ComponentModel;

namespace zenroTia.Manager.Data
{
    /// <summary>Class to represent information of a component.</summary>
    public class Component
    {
        /// <summary>
        /// All five fields start as null, and the setters store values unchanged, so readers must
        /// handle null for any property never assigned.
        /// </summary>
        private string name, type, systemName, ip, port;

        /// <summary>Name of the component.</summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>Type of the component.</summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>System name of the component.</summary>
        public string SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }

        /// <summary>IP address of the component.</summary>
        public string IP
        {
            // No address format check is made; IPv4, IPv6, host names or empty text all pass
            // through unchanged.
            get { return ip; }
            set { ip = value; }
        }

        /// <summary>Port at which the agent is configured to monitor the component.</summary>
        public string Port
        {
            // Port is a string with no range or numeric check, so "0", "70000" or non-digit text
            // are all stored as given.
            get { return port; }
            set { port = value; }
        }
    }

    /// <summary>Class that contains the details of a measure.</summary>
    public class Measure
    {
        /// <summary>
        /// Every field starts as null; ServiceName in particular stays null unless a caller sets
        /// it.
        /// </summary>
        private string name;
        private string testName;
        private string descriptorName;
        private string componentName;
        private string componentType;
        private string state;
        private string serviceName;
        /// <summary>
        /// StartTime is kept as plain text, so sorting or computing durations needs parsing by the
        /// caller, and nothing here fixes its format.
        /// </summary>
        private string startTime;
        private string alertDescription;

        /// <summary>Name of the measure.</summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>Name of the test to which the measure belongs.</summary>
        public string TestName
        {
            get { return testName; }
            set { testName = value; }
        }

        /// <summary>Name of the descriptor to which the measure is associated in the test.</summary>
        public string DescriptorName
        {
            get { return descriptorName; }
            set { descriptorName = value; }
        }

        /// <summary>Name of the component to which the measure belongs.</summary>
        public string ComponentName
        {
            get { return componentName; }
            set { componentName = value; }
        }

        /// <summary>Type of the component to which the measure belongs.</summary>
        public string ComponentType
        {
            get { return componentType; }
            set { componentType = value; }
        }

        /// <summary>Current state of the measure.</summary>
        public string State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>Service key, if the measure belongs to a service.</summary>
        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        /// <summary>Time at which the measure went down.</summary>
        public string StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        /// <summary>Alert description.</summary>
        public string AlertDescription
        {
            get { return alertDescription; }
            set { alertDescription = value; }
        }
    }
}
