using System;
using System.Collections.Generic;
using DraviNor.Model.Beans;

namespace DraviNor.Model
{
    /// <summary>
    /// One full status of the panel. Reason 0 is a pushed status; a reply to a request is a copy
    /// of the last full status with Reason and the reply's own fields (Access, Users, ByteRet,
    /// Thresholds, ThermostatProfile, RollerShutters presets) filled in.
    /// </summary>
    public class NeoModel
    {
        /// <summary>
        /// Number of inputs and outputs a status carries, for Neo64 and for the other panels.
        /// </summary>
        public const int InputCount = 32;
        public const int InputCount64 = 64;
        public const int OutputCount = 32;
        public const int OutputCount64 = 48;

        /// <summary>
        /// Reply reasons: user rights of one code, change of a code's rights, a new code, and a
        /// thermostat profile. The other replies use 30 (access check), 31 (user list), 32 (codes
        /// deleted), 50 and 51 (thresholds, see NeoModelExt.SiteReasons) and 54 (shutter presets).
        /// </summary>
        public const int RES_GET_USER_MASK = 33;
        public const int RES_SET_USER_MASK = 34;
        public const int RES_ADD_USER_CODE = 35;
        public const int RES_THERMOSTAT_PROFILE = 52;

        /// <summary>
        /// ByteRet of a successful user change.
        /// </summary>
        public const int ERR_CODE_OK = 1;

        /// <summary>
        /// First argument of SiteConnection.SetRollerShutter (0 is a single shutter).
        /// </summary>
        public static class RollerShutterControlType
        {
            public const byte Group = 1;
            public const byte Common = 2;
            public const byte Composed = 3;
        }

        public int Reason;
        /// <summary>
        /// 0 while the panel is in service mode (see DeviceMode); 1 in normal work.
        /// </summary>
        public byte DeviceMode;
        /// <summary>
        /// Language key of the panel's SMS commands ("pl" or "en").
        /// </summary>
        public string DeviceLang;
        public DateTime ModuleTime;
        public string FirmwareVersion;
        public float SupplyVoltage;
        /// <summary>
        /// GSM signal in bars, 1 to 5.
        /// </summary>
        public int NetworkStatus;
        public bool ModuleAcOk;
        /// <summary>
        /// Trouble bit masks; any bit set means trouble.
        /// </summary>
        public int ModFailCodeBinary;
        public int DeviceNoConnectionsBinary;
        public int DeviceFailCodesBinary;
        public int DeviceTampersBinary;
        public int LowBatteriesBinary;
        public bool UsingBridge;
        public bool UsingBridgeGprs;
        public bool UsingLocalPort1;
        public bool UsingRms;
        public bool UsingRmsGprs;
        public bool UsingRmsWifi;
        public bool DuringEmail;
        public bool DuringSms;
        public bool DuringIncomingCall;
        public bool DuringOutgoingCall;

        public List<Zone> Zones = new List<Zone>();
        public List<Input> Inputs = new List<Input>();
        public List<Output> Outputs = new List<Output>();
        public int RollerShutterCnt;
        public List<RollerShutter> RollerShutters = new List<RollerShutter>();
        public List<RollerShutterGroup> RollerShuttersGroups = new List<RollerShutterGroup>();
        /// <summary>
        /// Wired temperature sensors of the panels other than Neo64.
        /// </summary>
        public List<Sensor> TempSensors = new List<Sensor>();
        /// <summary>
        /// Wired humidity sensors of the panels other than Neo64.
        /// </summary>
        public List<WirelessSensor> WiredHumSensors = new List<WirelessSensor>();
        public List<AnalogInput> AnalogInputs = new List<AnalogInput>();
        /// <summary>
        /// State of each macro by its number: 1, 2 and 4 running, 3 done.
        /// </summary>
        public byte[] MacroControlStates = new byte[16];

        /// <summary>
        /// Rights of the checked code (reasons 30 and RES_GET_USER_MASK).
        /// </summary>
        public Access Access;
        /// <summary>
        /// User list (reason 31).
        /// </summary>
        public List<User> Users;
        /// <summary>
        /// Result byte of a user change (reasons 32, RES_SET_USER_MASK, RES_ADD_USER_CODE).
        /// </summary>
        public int ByteRet;
        /// <summary>
        /// Thresholds of one sensor (reasons 50 and 51).
        /// </summary>
        public Thresholds Thresholds;
        public ThermostatProfile ThermostatProfile;

        /// <summary>
        /// Shallow copy: a reply built from it shares the lists of this status.
        /// </summary>
        public NeoModel Clone()
        {
            return (NeoModel)MemberwiseClone();
        }
    }
}
