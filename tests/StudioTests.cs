/*
 * Drives the Studio editor window the way a user would, but without real input. Each test gets a
 * fresh MainForm, shows it, works through its PartsBox and disposes it afterwards. Mouse and key
 * handlers are called by reflection with constructed event args, tools are picked from the toolbox
 * by their PartsType tag, and commands run through PerformClick on toolbar and context-menu items.
 * Parts are made by dragging a rectangle with a tool and then read back from the box's parts list.
 * Image data lives in the static PartsBase.resource table, which all tests share, and test
 * parallelization is turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Studio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StudioTests : IDisposable
{
    MainForm form = new MainForm();
    PartsBox box;

    public StudioTests()
    {
        form.Show();
        box = form.partsbox;
    }

    public void Dispose()
    {
        form.Dispose();
    }

    /// <summary>
    /// Looks up the non-public instance handler by name and by exact argument type, so
    /// OnMouseMove(MouseEventArgs) is found, and invokes it directly on the box.
    /// </summary>
    void Call(string name, EventArgs e)
    {
        typeof(PartsBox).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(box, new object[] { e });
    }

    void Mouse(string name, int x, int y, MouseButtons b = MouseButtons.Left)
    {
        Call(name, new MouseEventArgs(b, 1, x, y, 0));
    }

    /// <summary>
    /// A move with no button comes first and last, around a press, a move and a release, so the box
    /// sees the pointer before the press and after the release.
    /// </summary>
    void Drag(int x1, int y1, int x2, int y2)
    {
        Mouse("OnMouseMove", x1, y1, MouseButtons.None);
        Mouse("OnMouseDown", x1, y1);
        Mouse("OnMouseMove", x2, y2);
        Mouse("OnMouseUp", x2, y2);
        Mouse("OnMouseMove", x2, y2, MouseButtons.None);
    }

    void Click(int x, int y)
    {
        Drag(x, y, x, y);
    }

    /// <summary>
    /// Toolbox items carry their PartsType as Tag, and First throws if a type has no item.
    /// </summary>
    void Tool(PartsType t)
    {
        form.toolbox.Items.Cast<ToolStripItem>().First(i => (PartsType)i.Tag == t).PerformClick();
    }

    /// <summary>
    /// Returns to Pointer and then reads the single selected part, which is the one just drawn.
    /// </summary>
    PartsOnForm Create(PartsType t, int x, int y, int w, int h)
    {
        Tool(t);
        Drag(x, y, x + w, y + h);
        Tool(PartsType.Pointer);
        return (PartsOnForm)box.partslist.OnlySelectedParts;
    }

    List<PartsOnForm> Parts()
    {
        return box.partslist.Cast<PartsOnForm>().ToList();
    }

    static byte[] Png()
    {
        var ms = new MemoryStream();
        new Bitmap(8, 6).Save(ms, ImageFormat.Png);
        return ms.ToArray();
    }

    /// <summary>
    /// Skip(2) drops the first two bytes of the encoded file, and the prefix takes their place.
    /// </summary>
    static byte[] CameraJpeg()
    {
        var ms = new MemoryStream();
        new Bitmap(8, 6).Save(ms, ImageFormat.Jpeg);
        // An Exif segment first, as a camera writes it, then the rest of the file
        byte[] exif = { 0xff, 0xd8, 0xff, 0xe1, 0, 8, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 };
        return exif.Concat(ms.ToArray().Skip(2)).ToArray();
    }

    [Fact]
    public void StartShowsTheFormInTheBoxAndTheGrid()
    {
        // The box starts at 640 by 480, with the form itself in the grid, eight toolbox items and
        // Pointer as the current tool.
        Assert.Equal(new Size(640, 480), box.ClientSize);
        Assert.IsType<FormParts>(form.pgrid.SelectedObject);
        Assert.Equal(8, form.toolbox.Items.Count);
        Assert.Equal(PartsType.Pointer, form.SelectedParts);
    }

    [Fact]
    public void EachToolCreatesItsPartByRectangleAndByDrop()
    {
        var types = new[] { PartsType.Button, PartsType.Stick, PartsType.Keyboard, PartsType.TouchPad, PartsType.Screen, PartsType.GroupPanel, PartsType.FloatPanel };
        foreach (PartsType t in types)
        {
            // Spacing parts by 60 times the enum value keeps them apart, as long as the values
            // differ.
            PartsOnForm p = Create(t, 60 * (int)t, 20, 50, 30);
            Assert.Equal(t, p.Type);
            Assert.Equal(new Rectangle(60 * (int)t, 20, 50, 30), p.Rectangle);
        }
        Point screen = box.PointToScreen(new Point(200, 100));
        // A drop carries the PartsType in a DataObject at screen coordinates; the part lands at
        // box point (200,100) with the 100 by 50 size a dropped Stick gets.
        Call("OnDragDrop", new DragEventArgs(new DataObject(PartsType.Stick), 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.Move));
        Assert.Equal(types.Length + 1, box.partslist.Count);
        Assert.Equal(new Rectangle(200, 100, 100, 50), ((PartsOnForm)box.partslist.OnlySelectedParts).Rectangle);
    }

    [Fact]
    public void SelectionByClickAndRubberBandFollowsInTheGrid()
    {
        PartsOnForm a = Create(PartsType.Button, 10, 10, 40, 40);
        PartsOnForm b = Create(PartsType.Button, 100, 10, 40, 40);
        Create(PartsType.Button, 300, 300, 40, 40);
        // A click on empty space clears the selection and puts the form back in the grid, and a
        // click on a part shows that part there.
        Click(400, 400);
        Assert.Equal(0, box.partslist.SelectedCount);
        Assert.IsType<FormParts>(form.pgrid.SelectedObject);
        Click(20, 20);
        Assert.Same(a, form.pgrid.SelectedObject);
        // The band from (5,5) to (150,60) encloses a and b but not the part at (300,300); with two
        // parts selected the grid shows nothing.
        Drag(5, 5, 150, 60);
        Assert.Equal(new[] { a, b }, box.partslist.SelectionList.OrderBy(p => p.Rectangle.X).ToArray());
        Assert.Null(form.pgrid.SelectedObject);
    }

    [Fact]
    public void MoveAndResizeByMouseAndKeys()
    {
        PartsOnForm p = Create(PartsType.Button, 100, 100, 60, 40);
        // Dragging from inside the part moves it by the pointer offset (20,10), so (100,100)
        // becomes (120,110).
        Drag(110, 110, 130, 120);
        Assert.Equal(new Rectangle(120, 110, 60, 40), p.Rectangle);
        // (180,150) is the bottom-right corner of (120,110,60,40), so this drag grows the part by
        // (10,5) to 70 by 45.
        Drag(180, 150, 190, 155);
        Assert.Equal(new Rectangle(120, 110, 70, 45), p.Rectangle);
        // Dragging the left edge from 120 towards 185 would leave a width of 5, yet the part ends
        // at 180 with width 10.
        Drag(120, 130, 185, 130);
        Assert.Equal(new Rectangle(180, 110, 10, 45), p.Rectangle);

        // Right moves the part by one pixel and Control with Down grows its height by one, giving
        // (181,110,10,46). One undo then restores the state before both keys, read back from the
        // list instead of through p.
        Call("OnKeyDown", new KeyEventArgs(Keys.Right));
        Call("OnKeyDown", new KeyEventArgs(Keys.Down | Keys.Control));
        Call("OnKeyUp", new KeyEventArgs(Keys.Down));
        Assert.Equal(new Rectangle(181, 110, 10, 46), p.Rectangle);
        form.tsUndo.PerformClick();
        Assert.Equal(new Rectangle(180, 110, 10, 45), Parts()[0].Rectangle);
    }

    [Fact]
    public void AlignAndSameSizeFromToolbarAndContextMenu()
    {
        PartsOnForm a = Create(PartsType.Button, 10, 10, 60, 40);
        // The smaller window and the scroll offset do not change alignment: Right and Bottom place
        // the part against the 640 by 480 box, at 640 - 60 and 480 - 40.
        form.ClientSize = new Size(500, 400);
        ((Panel)box.Parent).AutoScrollPosition = new Point(100, 100);
        form.tsRight.PerformClick();
        form.tsBottom.PerformClick();
        Assert.Equal(new Point(580, 440), a.Rectangle.Location);
        PartsOnForm b = Create(PartsType.Button, 100, 80, 30, 20);
        // The band covers the whole box and selects both parts; Left and Top then move a to b's
        // edges at x 100 and y 80, the smallest values in the selection.
        Drag(5, 5, 639, 479);
        form.tsLeft.PerformClick();
        Assert.Equal(100, a.Rectangle.X);
        form.cmTop.PerformClick();
        Assert.Equal(80, a.Rectangle.Y);
        form.tsBoth.PerformClick();
        Assert.Equal(a.Rectangle.Size, b.Rectangle.Size);
    }

    [Fact]
    public void MultipleSelectionCentresOnTheMiddleOfItsSpan()
    {
        PartsOnForm a = Create(PartsType.Button, 10, 10, 100, 20);
        PartsOnForm b = Create(PartsType.Button, 30, 50, 20, 20);
        Drag(5, 5, 200, 100);
        // a spans 10 to 110 and b spans 30 to 50, so the middle of the whole span is 60. Centring
        // keeps a at 10 and moves b to 60 - 10 = 50.
        form.tsHCenter.PerformClick();
        Assert.Equal(10, a.Rectangle.X);
        Assert.Equal(50, b.Rectangle.X);
        // Bottom aligns to the lowest bottom edge, b's 70, so a moves to 70 as well.
        form.tsBottom.PerformClick();
        Assert.Equal(70, a.Rectangle.Bottom);
        Assert.Equal(70, b.Rectangle.Bottom);
    }

    [Fact]
    public void CopyCutPasteAndDelete()
    {
        Create(PartsType.Stick, 50, 60, 40, 40);
        form.tsCopy.PerformClick();
        // The paste lands at (0,0) with the copied size and becomes the selection, so the cut that
        // follows removes the copy.
        form.tsPaste.PerformClick();
        Assert.Equal(2, box.partslist.Count);
        Assert.Equal(new Rectangle(0, 0, 40, 40), ((PartsOnForm)box.partslist.OnlySelectedParts).Rectangle);
        form.tsCut.PerformClick();
        Assert.Equal(1, box.partslist.Count);
        // The context-menu paste brings back what the cut took.
        form.cmPaste.PerformClick();
        Assert.Equal(2, box.partslist.Count);
        Assert.Equal(PartsType.Stick, box.partslist.OnlySelectedParts.Type);
        form.tsDelete.PerformClick();
        Assert.Equal(1, box.partslist.Count);
    }

    [Fact]
    public void UndoAfterAnEditThatFollowedAnUndoGoesBackBeforeThatEdit()
    {
        Create(PartsType.Button, 10, 10, 40, 40);
        Create(PartsType.Stick, 100, 10, 40, 40);
        form.tsUndo.PerformClick();
        Assert.Equal(1, box.partslist.Count);
        form.tsRedo.PerformClick();
        Assert.Equal(2, box.partslist.Count);
        // A new edit after an undo clears the redo step, and the next undo removes the Screen,
        // leaving only the Button.
        form.tsUndo.PerformClick();
        Create(PartsType.Screen, 200, 10, 40, 40);
        Assert.False(box.partslist.CanRedo);
        form.tsUndo.PerformClick();
        Assert.Equal(new[] { PartsType.Button }, Parts().Select(p => p.Type).ToArray());
    }

    [Fact]
    public void SendToBackPutsTheSelectionFirst()
    {
        Create(PartsType.Button, 10, 10, 40, 40);
        PartsOnForm b = Create(PartsType.Stick, 30, 30, 40, 40);
        // b was added last, and sending it back moves it to index 0 of the list.
        form.cmSendBack.PerformClick();
        Assert.Same(b, Parts()[0]);
    }

    [Fact]
    public void SaveThenOpenGivesBackTheSkinWithPagesAndImages()
    {
        byte[] png = Png();
        // Images are keyed by hash and named by the hex text of that key, so "1234" refers to this
        // entry.
        PartsBase.resource[0x1234] = new ResImage(png);
        foreach (PartsType t in new[] { PartsType.Button, PartsType.Stick, PartsType.Keyboard, PartsType.TouchPad, PartsType.Screen })
            Create(t, 40 * (int)t, 20, 30, 30);
        // The indexes used here and below rely on the list keeping creation order.
        var stick = (StickParts)Parts()[1];
        stick.SlideType = SlideType.Vertical;
        stick.StickImage = "1234";
        ((KeyboardParts)Parts()[2]).KeyboardLayout = KeyboardLayout.Japanese;
        ((ScreenParts)Parts()[4]).DisplayNumber = 3;
        var group = (GroupPanelParts)Create(PartsType.GroupPanel, 100, 100, 200, 100);
        group.GetPage(0).PartsList.AppendParts(PartsOnForm.CreateParts(PartsType.Button));
        group.GetPage(0).BackImage = "1234";
        var fpanel = (FloatPanelParts)Create(PartsType.FloatPanel, 300, 300, 50, 50);
        fpanel.FloatPageParts.PartsList.AppendParts(PartsOnForm.CreateParts(PartsType.Keyboard));
        fpanel.Scaling = true;
        box.formparts.Name = "Round trip";
        var saved = new MemoryStream();
        // The list is serialized before saving to give reference bytes for the round trip.
        box.partslist.Serialize(saved);

        string path = Path.Combine(Path.GetTempPath(), "studio-test.wcs");
        FileUtility.LastSavePath = path;
        form.tsSave.PerformClick();
        // Clearing the shared table before loading shows that the image comes back from the saved
        // file.
        PartsBase.resource.Clear();
        box.LoadParts(path);

        Assert.Equal("Round trip", box.formparts.Name);
        var loaded = new MemoryStream();
        box.partslist.Serialize(loaded);
        // Equal bytes mean every part and property in the list survived the save and the load.
        Assert.Equal(saved.ToArray(), loaded.ToArray());
        Assert.Equal(png, PartsBase.resource[0x1234].rawdata);
        Assert.Equal(1, ((GroupPanelParts)Parts()[5]).GetPage(0).PartsList.Count);

        string dir = Path.Combine(Path.GetTempPath(), "studio-export");
        Directory.CreateDirectory(dir);
        byte[] jpeg = CameraJpeg();
        PartsBase.resource[0x5678] = new ResImage(jpeg);
        box.formparts.BackgroundImage = "5678";
        // Each image is exported byte for byte as its hex key plus an extension that matches the
        // data, so the JPEG with its Exif prefix becomes .jpg.
        box.formparts.ExportResources(dir);
        Assert.Equal(png, File.ReadAllBytes(Path.Combine(dir, "1234.png")));
        Assert.Equal(jpeg, File.ReadAllBytes(Path.Combine(dir, "5678.jpg")));
    }

    [Fact]
    public void GroupPanelPagesAndFloatPanelPage()
    {
        var group = (GroupPanelParts)Create(PartsType.GroupPanel, 10, 10, 200, 100);
        // Double-clicking the group, still selected after it was created, opens its page for
        // editing: the box takes the panel's 200 by 100 size and the page selector is enabled.
        Call("OnDoubleClick", EventArgs.Empty);
        Assert.True(form.tsPage.Enabled);
        Assert.Equal(new Size(200, 100), box.ClientSize);
        Create(PartsType.Button, 5, 5, 20, 20);
        // Page 1 starts empty, and of the Stick and the Screen drawn on it only one stays, so the
        // count is 1.
        form.tsPage.SelectedIndex = 1;
        Assert.Equal(0, box.partslist.Count);
        Create(PartsType.Stick, 5, 5, 20, 20);
        Create(PartsType.Screen, 50, 5, 20, 20);
        Assert.Equal(1, box.partslist.Count);
        // tsBack returns to the form's own list, and each page keeps its own part.
        form.tsBack.PerformClick();
        Assert.Same(box.formparts.PartsList, box.partslist);
        Assert.Equal(1, group.GetPage(0).PartsList.Count);
        Assert.Equal(1, group.GetPage(1).PartsList.Count);

        var fpanel = (FloatPanelParts)Create(PartsType.FloatPanel, 300, 10, 50, 50);
        // A float panel opens onto its single page, so the page selector stays disabled.
        Call("OnDoubleClick", EventArgs.Empty);
        Assert.Same(fpanel.FloatPageParts.PartsList, box.partslist);
        Assert.False(form.tsPage.Enabled);
    }

    [Fact]
    public void ImagePropertiesAndTheBorderButtonShowInTheBox()
    {
        var ms = new MemoryStream();
        var red = new Bitmap(8, 6);
        using (Graphics g = Graphics.FromImage(red))
            g.Clear(Color.Red);
        // The image is a red JPEG, and the check below only asks for R above 200 because JPEG does
        // not keep colours exact.
        red.Save(ms, ImageFormat.Jpeg);
        PartsBase.resource[0x77] = new ResImage(ms.ToArray());
        var fpanel = (FloatPanelParts)Create(PartsType.FloatPanel, 100, 100, 40, 40);
        fpanel.DefaultImage = "77";
        // Clicking empty space deselects the panel before the shots are taken.
        Click(400, 400);
        Func<Bitmap> shot = () =>
        {
            var bmp = new Bitmap(640, 480);
            box.DrawToBitmap(bmp, new Rectangle(0, 0, 640, 480));
            return bmp;
        };
        Bitmap on = shot();
        // (120,120) is the middle of the panel at (100,100,40,40). Row 100 is its top edge, and
        // some pixel between x 104 and 115 must differ from black there until tsBorder is clicked,
        // after which all of them are black.
        Assert.True(on.GetPixel(120, 120).R > 200);
        Assert.Contains(Enumerable.Range(104, 12), x => on.GetPixel(x, 100).ToArgb() != Color.Black.ToArgb());
        form.tsBorder.PerformClick();
        Bitmap off = shot();
        Assert.DoesNotContain(Enumerable.Range(104, 12), x => off.GetPixel(x, 100).ToArgb() != Color.Black.ToArgb());
    }

    [Fact]
    public void PanelsGiveTheirCommandText()
    {
        // Child controls are reached by their index in the Controls collection, so these tests
        // depend on the order in which each panel adds them.
        var g = new GroupPanel();
        ((NumericUpDown)g.Controls[1]).Value = 3;
        ((ComboBox)g.Controls[0]).SelectedIndex = 2;
        ((NumericUpDown)g.Controls[2]).Value = 2;
        Assert.Equal("3 +2", g.Value);
        var e = new EnablePanel();
        ((CheckBox)e.Controls[0]).Checked = true;
        ((NumericUpDown)e.Controls[1]).Value = 5;
        Assert.Equal("5 enable", e.Value);
        var c = new CommandPanel();
        c.Controls[0].Text = "open notepad";
        Assert.Equal("open notepad", c.Value);
    }
}
