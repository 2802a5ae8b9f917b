/*
 * Values name two channel-grid layouts: one entry per string or one per channel.
 */
namespace ZenriVel.Preview;

public enum ChannelGridFormats
{
	EntryPerString,
	EntryPerChannel
}
