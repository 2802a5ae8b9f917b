/*
 * Computes a one-time summary of a preview at construction: counts of master props, sub-props,
 * hidden props, bulbs, channels and groups, split by string type, plus LOR channel counts per
 * network. UserString turns those counts into a multi-line report. It shows a string-type section
 * only when that type has a non-zero count and lists LOR networks in ascending number order.
 */
using ZenriVel.DotNetShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ZenriVel.Preview
{
    public class PreviewStats
    {
        /// <summary>
        /// Cached enum values whose integer values index the three count arrays, so each value must
        /// lie between zero and the number of values minus one.
        /// </summary>
        static readonly Array PropStringTypeArray = Enum.GetValues(typeof(PropStringType));

        private readonly int[] cntProps;
        private readonly int[] cntChannels;
        private readonly int[] cntBulbs;
        /// <summary>
        /// Maps network number to channel count, filled only from props whose device type is LOR,
        /// and exposed read-only through LORChannelCountByNetwork.
        /// </summary>
        private readonly Dictionary<int, int> lorChannelCountByNetwork = new Dictionary<int, int>();

        public PreviewStats(PreviewClass preview)
        {
            LORChannelCountByNetwork = lorChannelCountByNetwork;
            PreviewName = preview.Name;
            GroupCount = preview.Groups.Count;


            int numItems = PropStringTypeArray.Length;
            cntProps = new int[numItems];
            cntChannels = new int[numItems];
            cntBulbs = new int[numItems];

            foreach (PropClass prop in preview.MasterProps)
            {
                // Channels come from the master prop's own total, while bulbs and sub-props are
                // summed over its PropList.
                int channelCount = prop.TotalChannels;
                int bulbCount = prop.PropList.Sum(p => p.TotalBulbs);
                SubPropCount += prop.PropList.Count(p => p.IsSubProp);
                int index = (int)prop.StringType;
                cntProps[index]++;
                cntChannels[index] += channelCount;
                cntBulbs[index] += bulbCount;
                // A master prop whose PropList holds no bulbs at all counts as hidden, for example
                // one with two list entries of 0 bulbs each.
                if (bulbCount == 0)
                    HiddenPropCount++;
                if (prop.DeviceType == LORDeviceType.LOR)
                {
                    // Each channel adds one to its network's count, and the first channel seen on
                    // a network sets it to 1. Channels on networks 1, 1 and 2 give {1: 2, 2: 1},
                    // and counts accumulate across props.
                    int lastNetwork = int.MinValue;
                    foreach (PropNodeClass node in prop.NodeList)
                    {
                        foreach (ChannelStruct currentChannel in node.Channels)
                        {
                            if (lastNetwork == currentChannel.NetworkNumber
                                || lorChannelCountByNetwork.ContainsKey(currentChannel.NetworkNumber))
                                lorChannelCountByNetwork[currentChannel.NetworkNumber]++;
                            else
                                lorChannelCountByNetwork[currentChannel.NetworkNumber] = 1;
                            lastNetwork = currentChannel.NetworkNumber;
                        }
                    }
                }
            }
        }

        public string PreviewName { get; }

        public int SubPropCount { get; }

        public int HiddenPropCount { get; }

        public int GroupCount { get; }

        public IReadOnlyDictionary<int, int> LORChannelCountByNetwork { get; }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public string UserString()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("Preview Name: " + PreviewName);

            builder.AppendLine();

            builder.AppendLine($"Number of Master Props: {cntProps.Sum():N0}");
            builder.AppendLine($"Number of Sub-props: {SubPropCount:N0}");
            builder.AppendLine($"Number of Hidden Props: {HiddenPropCount:N0}");
            builder.AppendLine($"Number of Bulbs: {cntBulbs.Sum():N0}");
            builder.AppendLine($"Number of Channels: {cntChannels.Sum():N0}");
            builder.AppendLine($"Number of Groups: {GroupCount:N0}");
            // Values with no case below are printed with an empty name.
            foreach (PropStringType value in PropStringTypeArray)
            {
                string name = string.Empty;
                switch (value)
                {
                    case PropStringType.DumbRGB:
                        name = "Dumb RGB";
                        break;
                    case PropStringType.DumbRGBW:
                        name = "Dumb RGBW";
                        break;
                    case PropStringType.RGB:
                        name = "RGB Pixel";
                        break;
                    case PropStringType.Traditional:
                        name = "Traditional";
                        break;
                }

                int index = (int)value;
                // A type is skipped only when its props, bulbs and channels are all zero.
                if (cntProps[index] <= 0 && cntBulbs[index] <= 0 && cntChannels[index] <= 0)
                    continue;
                builder.AppendLine();
                builder.AppendLine($"Number of {name} Props: {cntProps[index]:N0}");
                builder.AppendLine($"Number of {name} Bulbs: {cntBulbs[index]:N0}");
                builder.AppendLine($"Number of {name} Channels: {cntChannels[index]:N0}");
            }

            if (lorChannelCountByNetwork.Count > 0)
            {
                builder.AppendLine();
                // Sorted by network number, with GetLorNetName supplying each displayed label.
                foreach (KeyValuePair<int, int> pair in lorChannelCountByNetwork.OrderBy(e => e.Key))
                {
                    string network = NetworkPreferences.Instance.GetLorNetName(pair.Key);
                    int count = pair.Value;
                    builder.AppendLine($"Number of channels in LOR {network}: {count:N0}");
                }
            }
            return builder.ToString();
        }
    }
}
