using Xunit;
using ZenriVel.DotNetShared;

namespace ZenriVel.Preview.Tests;

/// <summary>
/// The channel grid rules the prop's channels rest on.
/// </summary>
public class ChannelTests
{
    private static string[] Channels(PropNodeClass node) => node.Channels.Select(TextUtils.Channel2String).ToArray();

    [Fact]
    public void Grid_ReadsNamedNetworksHexUnitsCarryAndColorBack()
    {
        var lor = TestSetup.Matrix("lor", 1, 50);
        lor.ChannelGrid = "Aux B,0A,1,150,2,Red";
        lor.Update();
        Assert.Equal("Aux B,0A,1,150,2,Red", lor.ChannelGrid);
        Assert.Equal("L2.0A.1", TextUtils.Channel2String(lor.FirstChannel));

        var dmx = TestSetup.Matrix("dmx", 1, 50, LORDeviceType.DMX);
        dmx.ChannelGrid = "Regular,12,7,156,,";
        dmx.Update();
        Assert.Equal("Regular,12,7,156,,", dmx.ChannelGrid);
        Assert.Equal("D12.01.7", TextUtils.Channel2String(dmx.FirstChannel));

        lor.ChannelGrid = "Nowhere,01,1,150,,";
        Assert.Throws<Exception>(() => lor.Init());
    }

    [Fact]
    public void ValidateChannelGrid_NamesTheFirstBadRow()
    {
        var info = new PropChannelInfo { DeviceType = LORDeviceType.LOR };
        string? Validate(string grid)
        {
            info.ProcessChannelGrid(grid, false, 3, 2);
            return info.ValidateChannelGrid();
        }

        Assert.Null(Validate("Regular,01,1,150,,;Regular,F0,1,512,,"));
        Assert.Equal("Invalid LOR unit id on row 2", Validate("Regular,01,1,150,,;Regular,F1,1,150,,"));
        Assert.Equal("Invalid LOR start circuit on row 1", Validate("Regular,01,0,150,,"));
        Assert.Equal("Invalid LOR end circuit on row 1", Validate("Regular,01,1,513,,"));
        info.DeviceType = LORDeviceType.DMX;
        Assert.Null(Validate("Regular,999,1,512,,"));
        Assert.Equal("Invalid DMX universe number on row 1", Validate("Regular,1000,1,150,,"));
        Assert.Equal("Invalid DMX start channel on row 1", Validate("Regular,1,513,150,,"));
        Assert.Equal("Invalid DMX end channel on row 2", Validate("Regular,1,1,150,,;Regular,1,151,0,,"));
    }

    [Fact]
    public void Rows_RollIntoTheNextUnitOrUniverseAtMaxChannels()
    {
        var lor = TestSetup.Matrix("lor", 4, 100);
        Assert.Equal("Regular,01,1,300,,;Regular,01,301,88,,;Regular,02,89,388,,;Regular,02,389,176,,", lor.ChannelGrid);
        var crossing = lor.NodeList.Single(n => n.StringNum == 1 && n.Channels[0].Circuit == 511);
        Assert.Equal(new[] { "L0.01.511", "L0.01.512", "L0.02.1" }, Channels(crossing));
        Assert.Equal(("L0.03.177", 2, 2), (TextUtils.Channel2String(lor.NextAvailableChannel()), lor.ChannelInfo.ChannelList[2].StartUnitUniv, lor.ChannelInfo.ChannelList[1].EndUnitUniv));

        var dmx = TestSetup.Matrix("dmx", 2, 100, LORDeviceType.DMX);
        Assert.Equal("Regular,1,1,300,,;Regular,1,301,88,,", dmx.ChannelGrid);
        crossing = dmx.NodeList.Single(n => n.StringNum == 1 && n.Channels[0].Circuit == 511);
        Assert.Equal(new[] { "D1.01.511", "D1.01.512", "D2.01.1" }, Channels(crossing));
    }

    [Fact]
    public void SeparateIds_StartEachPixelStringOnANewUnit()
    {
        var prop = TestSetup.Matrix("m", 3, 10);
        prop.SeparateIds = true;
        prop.UpdateChannelGrid(true);
        prop.Update();
        Assert.Equal("Regular,01,1,30,,;Regular,02,1,30,,;Regular,03,1,30,,", prop.ChannelGrid);
        Assert.Equal("L0.04.1", TextUtils.Channel2String(prop.NextAvailableChannel()));

        prop.RenumberChannels(ChannelStruct.FromChannelString("L1.05.7"), 512, true);
        Assert.Equal("Aux A,06,1,30,,;Aux A,07,1,30,,;Aux A,08,1,30,,", prop.ChannelGrid);
        Assert.False(prop.IndividualChannels);
    }

    [Fact]
    public void IndividualChannels_KeepEachRowsOwnStart()
    {
        var arch = TestSetup.Prop("arch", "Arch", PropStringType.Traditional, LORDeviceType.LOR, 3);
        arch.IndividualChannels = true;
        arch.ChannelGrid = "Regular,01,5,5,,;Regular,03,1,1,,;Regular,01,9,9,,";
        arch.Update();
        Assert.Equal(new[] { "L0.01.5", "L0.03.1", "L0.01.9" }, arch.NodeList.SelectMany(Channels));

        arch.IndividualChannels = false;
        arch.UpdateChannelGrid(true);
        arch.Update();
        Assert.Equal(new[] { "L0.01.5", "L0.01.6", "L0.01.7" }, arch.NodeList.SelectMany(Channels));
    }

    [Fact]
    public void SubProps_OutsideTheMastersChannelsAreReported()
    {
        var master = TestSetup.Matrix("master", 2, 10);
        var sub = TestSetup.Matrix("sub", 1, 10);
        sub.MasterPropId = master.Id;
        sub.ChannelGrid = PropClass.LORChannelString(0, 1, 61, 30);
        sub.Update();
        var preview = TestSetup.Preview(master, sub);

        Assert.False(master.HasAllChannels(sub));
        Assert.All(sub.SubPropChannelMap, index => Assert.Equal(-1, index));
        Assert.Equal(new[] { "sub does not match the channels in its master prop" }, preview.GetOtherWarnings());
    }
}
