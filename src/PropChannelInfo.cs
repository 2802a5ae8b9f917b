using ZenriVel.DotNetShared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ZenriVel.Preview
{
    /// <summary>
    /// This class contains all the properties and methods to process
    /// the prop and channel settings for a preview prop.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class PropChannelInfo
    {

        /// <summary>
        /// The LOR device type
        /// </summary>
        public LORDeviceType DeviceType { get; set; }
        /// <summary>
        /// the max number of channels allowed for this device typoe
        /// </summary>
        public int MaxChannels { get; set; } = 512;

        /// <summary>
        /// Formats for the channel grid.<br/> 
        /// Either one entry per channel or one entry per string.<br/>
        /// One entry per string, the number of channels on the string
        /// is determined from the preview's channels per node.
        /// </summary>
        public ChannelGridFormats ChannelGridFormat { get; internal set; }

        /// <summary>
        /// This list can be bound to the channel grid data source.
        /// </summary>
        public BindingList<ChannelGridItem> ChannelList { get; } = new BindingList<ChannelGridItem>();

        /// <summary>
        /// Returns the network ID depending on device type (either
        /// LOR network or unit ID).
        /// </summary>
        /// <param name="idx">Index in the ChannelList to get</param>
        /// <returns>LOR network ID or unit Id depending on device type</returns>
        public int GetNetwork(int idx)
        {
            // For non-LOR devices the network is the DMX universe held in the same column.
            if (DeviceType != LORDeviceType.LOR)
                return ChannelList[idx].StartUnitUniv;

            return ChannelList[idx].LorNetwork;
        }

        public short GetStartChannel(int idx)
        {
            // Narrowed to short without a range check; ValidateChannelGrid keeps values within
            // 1..512.
            return (short)ChannelList[idx].StartCircuit;
        }

        public byte GetUnitId(int idx)
        {
            // Non-LOR devices have no unit id, so 1 is reported for each of them.
            if (DeviceType != LORDeviceType.LOR)
                return 1;
            return (byte)ChannelList[idx].StartUnitUniv;
        }

        public string StartChannelDescription
        {
            get
            {
                string retVal = DeviceType.ToString();
                switch (DeviceType)
                {
                    case LORDeviceType.None:
                        retVal = "Not set";
                        break;

                    case LORDeviceType.DMX:
                        if (ChannelList.Count > 0)
                            retVal += $" Universe {ChannelList[0].StartUnitUniv}, Ch {ChannelList[0].StartCircuit}";
                        break;

                    case LORDeviceType.LOR:
                        if (ChannelList.Count > 0)
                            retVal += $" {NetworkPreferences.Instance.GetLorNetName(ChannelList[0].LorNetwork)}, Unit {ChannelList[0].StartUnitUniv:X2}, Ch {ChannelList[0].StartCircuit}";
                        break;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Returns the max LOR network ID and max unit ID for LOR
        /// hardware. -1 for both values means the values are
        /// uninitialized.
        /// </summary>
        /// <param name="maxNetwork">Max LOR network number</param>
        /// <param name="maxUnitNumber">Max LOR unit number</param>
        public void GetMaxNetwork(out int maxNetwork, out int maxUnitNumber)
        {
            maxNetwork = -1;
            maxUnitNumber = -1;
            for (int i = 0; i < ChannelList.Count; i++)
            {
                maxNetwork = Math.Max(maxNetwork, GetNetwork(i));
                maxUnitNumber = Math.Max(maxUnitNumber, GetUnitId(i));
            }
        }

        public void ProcessChannelGrid(string channelGrid, bool isTraditional, int channelsPerNode, int numStrings)
        {
            ChannelList.Clear();
            if (DeviceType == LORDeviceType.None || channelGrid.Length == 0)
            {
                // Without entries the format falls back to per-channel for traditional props and
                // per-string otherwise.
                ChannelGridFormat = isTraditional ? ChannelGridFormats.EntryPerChannel : ChannelGridFormats.EntryPerString;
                return;
            }
            // Number base passed to each item: 16 for LOR, where units are written in hex, and 10
            // otherwise.
            int numberBase = DeviceType == LORDeviceType.LOR ? 0x10 : 0x0A;
            foreach (string item in channelGrid.Split(';'))
            {
                string[] settings = item.Split(',');
                // Entries with fewer than four comma-separated fields are skipped silently.
                if (settings.Length < 4)
                    continue;
                ChannelList.Add(new ChannelGridItem(settings, numberBase));
            }
            ChannelGridFormat = ChannelGridFormats.EntryPerString;
            // Treated as per-channel only when the count matches exactly. For example, 3 strings
            // at 3 channels per node need 9 entries; any other count means per-string.
            if (numStrings * channelsPerNode == ChannelList.Count)
                ChannelGridFormat = ChannelGridFormats.EntryPerChannel;
        }

        /// <summary>
        /// Returns the message for the first invalid row, with rows counted from 1, or null if all
        /// rows pass. Device types other than LOR and DMX are not checked.
        /// </summary>
        public string? ValidateChannelGrid()
        {
            switch (DeviceType)
            {
                case LORDeviceType.LOR:
                    for (int idx = 0; idx < ChannelList.Count; idx++)
                    {
                        ChannelGridItem item = ChannelList[idx];
                        int unitId = item.StartUnitUniv;
                        // LOR unit ids must be between 1 and 0xF0 (240).
                        if (unitId < 1 || unitId > 0xF0)
                            return $"Invalid LOR unit id on row {idx + 1}";
                        int startChannel = item.StartCircuit;
                        if (startChannel < 1 || startChannel > 512)
                            return $"Invalid LOR start circuit on row {idx + 1}";
                        int endChannel = item.EndCircuit;
                        if (endChannel < 1 || endChannel > 512)
                            return $"Invalid LOR end circuit on row {idx + 1}";
                    }
                    break;

                case LORDeviceType.DMX:
                    for (int idx = 0; idx < ChannelList.Count; idx++)
                    {
                        ChannelGridItem item = ChannelList[idx];
                        int universeNumber = item.StartUnitUniv;
                        if (universeNumber < 1 || universeNumber > 999)
                            return $"Invalid DMX universe number on row {idx + 1}";
                        int startCircuit = item.StartCircuit;
                        if (startCircuit < 1 || startCircuit > 512)
                            return $"Invalid DMX start channel on row {idx + 1}";
                        int endCircuit = item.EndCircuit;
                        if (endCircuit < 1 || endCircuit > 512)
                            return $"Invalid DMX end channel on row {idx + 1}";
                    }
                    break;
            }
            return null;
        }
        internal string SerializeChannelEntries()
        {
            List<string> entries = new List<string>();
            // LOR units are written in two-digit hex, matching the base-16 parsing in
            // ProcessChannelGrid so that values survive a round trip.
            string format = DeviceType == LORDeviceType.LOR ? "{0},{1:X2},{2},{3},{4},{5}" : "{0},{1},{2},{3},{4},{5}";
            foreach (ChannelGridItem item in ChannelList)
            {
                entries.Add(item.SerializedString(format));
            }

            return string.Join(";", entries);
        }
    }
}
