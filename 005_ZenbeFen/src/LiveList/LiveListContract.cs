namespace ZenbeFen.LiveList
{
    using System.Xml.Serialization;

    /// <summary>
    /// Class of a device, written by its member name; the names are those the DTM's live list writes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public enum DeviceClass
    {
        flow, level, pressure, temperature, valve, positioner, actuator, nc_rc, encoder, speedDrive, hmi,
        analogInput, analogOutput, digitalInput, digitalOutput, electrochemicalAnalyser, dtmSpecific
    }

    /// <summary>
    /// What a live list holds: "new" the whole list of the bus, "update" devices read since.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public enum Status
    {
        update, @new, unkown
    }

    /// <summary>
    /// Reads the live-list XML the DTM writes.
    /// </summary>
    internal class LiveListXmlSerializer : XmlSerializer
    {
        public LiveListXmlSerializer() : base(typeof(LiveList))
        {
        }
    }
}
