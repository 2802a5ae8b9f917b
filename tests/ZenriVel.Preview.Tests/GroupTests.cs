using SkiaSharp;
using Xunit;
using ZenriVel.DotNetShared;

namespace ZenriVel.Preview.Tests;

/// <summary>
/// How groups arrange their members, and the circular-group error.
/// </summary>
public class GroupTests
{
    private static SKPointI PositionOf(PropGroup group, PropNodeClass node) =>
        group.NodeList.First(n => n.PropNode == node).BufferPoints[0];

    [Fact]
    public void Arrangements_PlaceEveryMemberNodeInsideTheGroupBuffer()
    {
        var a = TestSetup.Matrix("a", 4, 10);
        var b = TestSetup.Matrix("b", 2, 5);
        var bCorner = b.NodeList.Single(n => n.BufferX == 0 && n.BufferY == 0);
        var expected = new Dictionary<PropGroupArrangement, (int Wi, int Ht, int Nodes, SKPointI BCorner)>
        {
            [PropGroupArrangement.Horizontal] = (6, 10, 50, new SKPointI(4, 0)),
            [PropGroupArrangement.HorizontalTop] = (6, 10, 50, new SKPointI(4, 5)),
            [PropGroupArrangement.HstackVfill] = (6, 10, 60, new SKPointI(4, 0)),
            [PropGroupArrangement.Vertical] = (4, 15, 50, new SKPointI(0, 10)),
            [PropGroupArrangement.Nested] = (4, 15, 50, new SKPointI(0, 10)),
            [PropGroupArrangement.VstackHfill] = (4, 15, 60, new SKPointI(0, 10)),
        };

        foreach (var (arrangement, (wi, ht, nodes, corner)) in expected)
        {
            var group = TestSetup.Group(arrangement.ToString(), arrangement, a, b);
            group.UpdateGroup(false);
            Assert.Equal((wi, ht, nodes), (group.BufferWi, group.BufferHt, group.NodeCount));
            Assert.Equal(corner, PositionOf(group, bCorner));
            Assert.All(group.NodeList.SelectMany(n => n.BufferPoints), p => Assert.True(p.X < wi && p.Y < ht, arrangement.ToString()));
        }

        var custom = TestSetup.Group("custom", PropGroupArrangement.Custom);
        custom.ResetMembership(new[]
        {
            new PropGroupMember(a, GroupMemberOrientation.normal, 0, 0),
            new PropGroupMember(b, GroupMemberOrientation.normal, 2, 10)
        });
        Assert.Equal((12, 10), (custom.BufferWi, custom.BufferHt));
        Assert.Equal(new SKPointI(10, 3), PositionOf(custom, bCorner));
        custom.ResetMembership(Array.Empty<PropGroupMember>());
        Assert.Equal((0, false), (custom.NodeCount, custom.IsVisible));

        // A one-string member gives rows with one populated cell, which the fill still stretches.
        var column = TestSetup.Group("column", PropGroupArrangement.VstackHfill, a, TestSetup.Matrix("c", 1, 5));
        column.UpdateGroup(false);
        Assert.Equal(4 * 15, column.NodeCount);

        var none = TestSetup.Group("none", PropGroupArrangement.None, a, b);
        none.UpdateGroup(false);
        Assert.Equal((0, 0), (none.BufferWi, none.NodeCount));
        Assert.Equal(new[] { a, b }, none.PropList);

        var preview = TestSetup.Group("preview", PropGroupArrangement.Preview, a, b);
        preview.UpdateGroup(false);
        Assert.Equal((int)(preview.BoundaryWidth * 25) + 1, preview.BufferWi);
        Assert.Equal(50, preview.NodeCount);
    }

    [Fact]
    public void Orientations_TurnOrMirrorAMember()
    {
        var prop = TestSetup.Matrix("a", 4, 10);
        var corner = prop.NodeList.Single(n => n.BufferX == 0 && n.BufferY == 0);
        var expected = new Dictionary<GroupMemberOrientation, (int Wi, int Ht, SKPointI Corner)>
        {
            [GroupMemberOrientation.normal] = (4, 10, new SKPointI(0, 0)),
            [GroupMemberOrientation.flip_horizontal] = (4, 10, new SKPointI(3, 0)),
            [GroupMemberOrientation.flip_vertical] = (4, 10, new SKPointI(0, 9)),
            [GroupMemberOrientation.rotate_180] = (4, 10, new SKPointI(3, 9)),
            [GroupMemberOrientation.rotate_left] = (10, 4, new SKPointI(9, 0)),
            [GroupMemberOrientation.rotate_right] = (10, 4, new SKPointI(0, 3)),
        };

        foreach (var (orientation, (wi, ht, point)) in expected)
        {
            var group = TestSetup.Group(orientation.ToString(), PropGroupArrangement.Horizontal);
            group.ResetMembership(new[] { new PropGroupMember(prop, orientation, 0, 0) });
            Assert.Equal((wi, ht), (group.BufferWi, group.BufferHt));
            Assert.Equal(point, PositionOf(group, corner));
            Assert.Equal(40, group.NodeList.Select(n => n.BufferPoints[0]).Distinct().Count());
        }
    }

    [Fact]
    public void CircularGroups_FlagTheCycleAndWhatRestsOnIt()
    {
        var prop = TestSetup.Matrix("a", 2, 5);
        var first = TestSetup.Group("first", PropGroupArrangement.Horizontal, prop);
        var second = TestSetup.Group("second", PropGroupArrangement.Horizontal, first);
        var onTop = TestSetup.Group("on top", PropGroupArrangement.Vertical, second);
        var apart = TestSetup.Group("apart", PropGroupArrangement.Vertical, prop);
        first.AddMember(second);

        var error = Assert.Throws<Exception>(() => PreviewClass.UpdateGroups(new[] { apart, onTop, first, second }, false));
        Assert.Equal(new[] { "Unable to initialize these groups due to circular definitions:", "on top", "first", "second" },
            error.Message.Split(Environment.NewLine));
        Assert.True(first.HasCycle && second.HasCycle && onTop.HasCycle);
        Assert.False(apart.HasCycle);
        Assert.Equal(10, apart.NodeCount);
    }

    [Fact]
    public void OtherWarnings_ReportGroupAndNameProblems()
    {
        var prop = TestSetup.Matrix("a", 2, 5);
        var twin = TestSetup.Matrix("a", 2, 5);
        var hidden = PropClass.CreatePropHidden("hidden", LORDeviceType.LOR);
        var none = TestSetup.Group("none", PropGroupArrangement.None, prop);
        var holdsNone = TestSetup.Group("holds none", PropGroupArrangement.Horizontal, none);
        var preview = TestSetup.Group("same", PropGroupArrangement.Preview, prop, hidden);
        var sameName = TestSetup.Group("same", PropGroupArrangement.Horizontal, twin);

        Assert.Equal(new[]
        {
            "Group 'holds none' has a member that is a group with arrangement 'none'. Only groups with arrangement 'none' can have members that are groups with arrangement 'none'.",
            "Group 'same' has arrangement 'Preview' but contains the following props which are hidden: hidden",
            "The name 'a' is used for more than one prop",
            "The name 'same' is used for more than one group"
        }, TestSetup.Preview(prop, twin, hidden, none, holdsNone, preview, sameName).GetOtherWarnings());
    }
}
