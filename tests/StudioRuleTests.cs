/*
 * Checks the skin record rules of the Studio parts format using in-memory streams. Export writes a
 * type byte and an Int32 size ahead of each record. Import gets the stream just after the type
 * byte together with a version pair, reads only the fields that version has, and relies on the
 * size to land on the next record. Hit testing and handle rectangles of PartsList are checked
 * against worked coordinates.
 */
using System.Drawing;
using System.IO;
using Studio;
using Xunit;

public class StudioRuleTests
{
    /// <summary>
    /// Rewinds so callers read from the start of the record.
    /// </summary>
    static MemoryStream Export(PartsBase p)
    {
        var ms = new MemoryStream();
        p.Export(ms);
        ms.Position = 0;
        return ms;
    }

    [Fact]
    public void RecordSizeCoversNestedPagesAndSkipPassesUnknownData()
    {
        var group = new GroupPanelParts();
        group.GetPage(2).PartsList.AppendParts(PartsOnForm.CreateParts(PartsType.Keyboard));
        MemoryStream ms = Export(group);
        var raw = new BinaryReader(ms);
        Assert.Equal((byte)PartsType.GroupPanel, raw.ReadByte());
        // The size covers everything after the type byte and the size field itself, nested page
        // content included: total length minus 1 minus 4.
        Assert.Equal(ms.Length - 5, raw.ReadInt32());

        // a newer writer's extra field inside a record is passed over
        ms = new MemoryStream();
        // Builds a Button record by hand with an extra Int32 after the four rectangle values, then
        // writes a normal Button record behind it.
        var w = new PartsDataWriter(ms, PartsType.Button);
        w.Write(1); w.Write(2); w.Write(30); w.Write(40);
        w.Write(0x7777);
        w.WriteDataSize();
        new ButtonParts().Export(ms);
        // Position 1 skips the first type byte, as Import expects; afterwards the stream must
        // stand on the second record's type byte.
        ms.Position = 1;
        var b = new ButtonParts();
        b.Import(ms, PartsList.SkinVersion);
        Assert.Equal(new Rectangle(1, 2, 30, 40), b.Rectangle);
        Assert.Equal((byte)PartsType.Button, ms.ReadByte());
    }

    [Fact]
    public void OlderVersionsLeaveTheLaterFieldsAtTheirDefaults()
    {
        var k = new KeyboardParts { TextColor = Color.Red, KeyboardLayout = KeyboardLayout.English };
        var s = new ScreenParts { DisplayNumber = 4 };
        var k12 = new KeyboardParts();
        MemoryStream ms = Export(k);
        ms.ReadByte();
        // Version 1.2 data gives the text colour but leaves the layout at AppSetting, and the
        // record size still brings the stream to its end.
        k12.Import(ms, new byte[] { 1, 2 });
        Assert.Equal(Color.Red.ToArgb(), k12.TextColor.ToArgb());
        Assert.Equal(KeyboardLayout.AppSetting, k12.KeyboardLayout);
        Assert.Equal(ms.Length, ms.Position);

        var k11 = new KeyboardParts();
        ms = Export(k);
        ms.ReadByte();
        k11.Import(ms, new byte[] { 1, 1 });
        // Under 1.1 the colour keeps its Gray default.
        Assert.Equal(Color.Gray, k11.TextColor);

        var s19 = new ScreenParts();
        ms = Export(s);
        ms.ReadByte();
        s19.Import(ms, new byte[] { 1, 9 });
        Assert.Equal(0, s19.DisplayNumber);
        // True when the version is at or above the given major and minor: 2.0 passes against 2.0,
        // and 1.9 does not.
        Assert.True(PartsBase.IsUpperVersion(new byte[] { 2, 0 }, 2, 0));
        Assert.False(PartsBase.IsUpperVersion(new byte[] { 1, 9 }, 2, 0));
    }

    [Fact]
    public void ANonSkinRecordTypeIsRefused()
    {
        Assert.Throws<InvalidDataException>(() => PartsOnForm.CreateParts(PartsType.Form));
    }

    [Fact]
    public void ImageHashTextReadsBackNegativeHashes()
    {
        var st = new StickParts();
        // Image names are hex text of a hash, and "fffffffe" reads back as the signed value -2.
        st.StickImage = "fffffffe";
        Assert.Equal("fffffffe", st.StickImage);
        Assert.Equal(-2, PartsBase.StringToInt32(st.StickImage));
        Assert.Equal(0, PartsBase.StringToInt32(""));
    }

    [Fact]
    public void HitTestingFindsHandlesOfTheSelectedPartAndTheTopmostPart()
    {
        var list = new PartsList();
        PartsOnForm back = list.AppendParts(PartsType.Button, new Rectangle(0, 0, 100, 100));
        PartsOnForm front = list.AppendParts(PartsType.Button, new Rectangle(50, 50, 100, 100));
        // front was added later, so it wins at (60,60), where both parts overlap.
        Assert.Same(front, list.GetPartsState(new Point(60, 60)).parts);
        Assert.Equal(PartsStateType.Parts, list.GetPartsState(new Point(100, 100)).type);
        Assert.Equal(PartsStateType.None, list.GetPartsState(new Point(300, 300)).type);

        // With back selected, its handles are hit first: (100,0) is its top-right corner, handle
        // 1, and (101,48) falls in the square around the right-edge middle (100,50), handle 6.
        list.AddSelection(back);
        PartsStatus st = list.GetPartsState(new Point(100, 0));
        Assert.Equal(PartsStateType.PartsSize, st.type);
        Assert.Equal(1, st.index);
        Assert.Equal(6, list.GetPartsState(new Point(101, 48)).index);
        // Each handle is a 6 by 6 square centred on its point: index 3 is the bottom-right corner
        // (100,100), giving (97,97), and index 7 is the bottom middle (50,100), giving (47,97).
        Assert.Equal(new Rectangle(97, 97, 6, 6), PartsOnForm.GetNaviRect(3, back.Rectangle));
        Assert.Equal(new Rectangle(47, 97, 6, 6), PartsOnForm.GetNaviRect(7, back.Rectangle));
    }
}
