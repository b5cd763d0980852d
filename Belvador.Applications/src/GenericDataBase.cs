/*
 * Wraps an opaque byte array as an application payload. Data exposes it as a single named Datum,
 * and the static members give the application ID, a fixed Interval profile type and default
 * settings, most of them forwarded from _ApplicationBase.
 */
using System.Collections.Generic;

namespace Belvador
{
  public class GenericDataBase : _ApplicationBase
  {
    /// <summary>
    /// Stores the caller's array reference as given; the setter makes no copy, so later changes to
    /// that array appear in Data.
    /// </summary>
    private byte[] _rawData;

    public static long BelvadorApplicationID => 44;

    public override List<Datum> Data
    {
      get
      {
        // A new list is built on every read, so editing the returned list never alters this
        // object; it always holds exactly one entry, built from the current RawData.
        var data = new List<Datum>();
        data.Add(new Datum("Data", this.RawData));
        return data;
      }
    }
    public static eApplicationProfileType ProfileType
    {
      get
      {
        return eApplicationProfileType.Interval;
      }
    }

    public byte[] RawData
    {
      get { return _rawData; }
      set { _rawData = value; }
    }

    public static GenericDataBase Create(int state, byte[] rawData)
    {
      // The object initializer sets RawData through its setter, so rawData is stored by reference.
      return new GenericDataBase { RawData = rawData };
    }
    // Application defaults
    public static long DefaultChannelMask => _ApplicationBase.DefaultChannelMask;

    /// <summary>
    /// These re-expose the matching _ApplicationBase defaults under this class's name, so they
    /// follow any change to the base values.
    /// </summary>
    public static int DefaultStandardMessageDelay => _ApplicationBase.DefaultStandardMessageDelay;

    public static int DefaultTransmitIntervalLink => _ApplicationBase.DefaultTransmitIntervalLink;

    public static int DefaultTransmitIntervalTest => _ApplicationBase.DefaultTransmitIntervalTest;

    public static int DefaultTestTransmitCount => _ApplicationBase.DefaultTestTransmitCount;

    public static int DefaultRetryCount => _ApplicationBase.DefaultRetryCount;

    public static int DefaultRecovery => _ApplicationBase.DefaultRecovery;

    public static byte[] DefaultTimeOfDayActive => _ApplicationBase.DefaultTimeOfDayActive;

    public static int DefaultMeasurementsPerTransmission => _ApplicationBase.DefaultMeasurementsPerTransmission;

    // Sensor defaults
    public static int DefaultTransmitOffset => _ApplicationBase.DefaultTransmitOffset;

    public static long DefaultHysteresis => _ApplicationBase.DefaultHysteresis;

    public static long DefaultMinimumThreshold => _ApplicationBase.DefaultMinimumThreshold;

    public static long DefaultMaximumThreshold => _ApplicationBase.DefaultMaximumThreshold;

    public static long DefaultCalibration1 => _ApplicationBase.DefaultCalibration1;

    public static long DefaultCalibration2 => _ApplicationBase.DefaultCalibration2;

    public static long DefaultCalibration3 => _ApplicationBase.DefaultCalibration3;

    public static long DefaultCalibration4 => _ApplicationBase.DefaultCalibration4;

    // Custom defaults
    public static int DefaultEventDetectionType => 0;

    /// <summary>
    /// Unlike the members above, this and the other custom defaults are literals fixed in this
    /// class rather than read from _ApplicationBase.
    /// </summary>
    public static int DefaultEventDetectionPeriod => 50;

    public static int DefaultEventDetectionCount => 6;

    public static int DefaultRearmTime => 1;

    public static int DefaultBiStable => 1;
  }
}
