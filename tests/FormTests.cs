/*
 * Drives Form1 through its public controls against a temporary folder of solid-colour PNGs,
 * checking the preview pixels, anim.xml round trips, missing-image handling, playback order and
 * the exported files. Each test gets a fresh instance, so the constructor builds a new folder and
 * form and Dispose removes both. Make and Click stand in for typing into the boxes and pressing
 * buttons, and Play steps the timer by hand.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CustomSmartPhoneChange;
using Xunit;

public class FormTests : IDisposable
{
    string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    Form1 f;

    public FormTests()
    {
        Directory.CreateDirectory(dir + "/main/anim");
        // The base is 4 pixels and the overlays 2, so an overlay covers only the top-left corner
        // and a pixel at (3,3) still shows the base.
        Png("base.png", 4, Color.Green);
        Png("a.png", 2, Color.Red);
        Png("b.png", 2, Color.Blue);
        // Show makes the buttons visible, which PerformClick needs before it raises Click.
        f = new Form1(dir);
        f.Show();
    }

    public void Dispose()
    {
        f.Dispose();
        Directory.Delete(dir, true);
    }

    void Png(string name, int size, Color c)
    {
        Bitmap b = new Bitmap(size, size);
        using (Graphics g = Graphics.FromImage(b)) g.Clear(c);
        b.Save(dir + "/main/anim/" + name);
    }

    void Click(string text)
    {
        f.Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
    }

    /// <summary>
    /// Each overlay is given as "file:frames", for example "a.png:2".
    /// </summary>
    Anim Make(string name, string basePng, params string[] overlays)
    {
        f.nameBox.Text = name;
        Click("New");
        f.fileBox.Text = basePng;
        Click("Base");
        foreach (string o in overlays)
        {
            f.fileBox.Text = o.Split(':')[0];
            f.framesBox.Value = int.Parse(o.Split(':')[1]);
            Click("Add");
        }
        return (Anim)f.list.SelectedItem;
    }

    Color At(int x, int y)
    {
        return ((Bitmap)f.picture.Image).GetPixel(x, y);
    }

    [Fact]
    public void ComposeAndStill()
    {
        Anim a = Make("one", "base.png", "a.png:2");
        Assert.Equal(4, a.GetHeight(f));
        Assert.Equal(4, f.picture.Image.Height);
        Assert.Equal(Color.Red.ToArgb(), At(0, 0).ToArgb());
        Assert.Equal(Color.Green.ToArgb(), At(3, 3).ToArgb());
        f.fileBox.Text = "b.png";
        Click("Base");
        // Giving the base the 2-pixel b.png shrinks the preview, so the height follows the base
        // image.
        Assert.Equal(2, f.picture.Image.Height);
    }

    [Fact]
    public void SaveAndLoad()
    {
        Make("one", "base.png", "a.png:2");
        f.loopBox.Value = 3;
        Make("two", "base.png");
        Click("Save");
        Anim[] loaded = new Form1(dir).list.Items.Cast<Anim>().ToArray();
        Assert.Equal(new[] { "one", "two" }, loaded.Select(l => l.ToString()));
        Assert.Equal("base.png", loaded[0].basePath);
        Assert.Equal("a.png", loaded[0].table[0].Path);
        Assert.Equal(2, loaded[0].table[0].Frame);
        Assert.Equal(3, loaded[0].loop);
        // "two" never had its loop set, so 1 is the default.
        Assert.Equal(1, loaded[1].loop);
    }

    [Fact]
    public void MissingImages()
    {
        Anim a = Make("one", "none.png");
        Assert.Equal(0, a.GetHeight(f));
        Assert.Null(f.picture.Image);
        a.Start();
        Assert.False(a.Draw(Graphics.FromImage(new Bitmap(4, 4)), f));

        // The missing c.png is skipped, so the corner stays green; once the file exists, clicking
        // Base again redraws it red.
        Make("two", "base.png", "c.png:1");
        Assert.Equal(Color.Green.ToArgb(), At(0, 0).ToArgb());
        Png("c.png", 2, Color.Red);
        f.fileBox.Text = "base.png";
        Click("Base");
        Assert.Equal(Color.Red.ToArgb(), At(0, 0).ToArgb());

        Make("three", "base.png");
        Assert.Equal(Color.Green.ToArgb(), At(0, 0).ToArgb());
    }

    string Play()
    {
        Click("Play");
        string shown = "";
        while (f.timer.Enabled)
        {
            // Calling the protected OnTick by reflection runs each tick at once, and the loop ends
            // when the tick handler stops the timer.
            typeof(Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f.timer, new object[] { EventArgs.Empty });
            // Only the red overlay has a red channel, so "A" means a.png is on top and "B" means
            // blue or green.
            shown += At(0, 0).R > 0 ? "A" : "B";
        }
        return shown;
    }

    [Fact]
    public void PlayLoops()
    {
        Make("one", "base.png", "a.png:2", "b.png:1").loop = 2;
        // Two frames of a.png, one of b.png and loop 2 give one letter per tick over two passes.
        Assert.Equal("AABAAB", Play());
    }

    /// <summary>
    /// Zero and one frames both show a single tick.
    /// </summary>
    [Theory, InlineData(0, "A"), InlineData(1, "A"), InlineData(3, "AAA")]
    public void LastEntryFrames(int frames, string shown)
    {
        Make("one", "base.png", "a.png:" + frames);
        Assert.Equal(shown, Play());
    }

    [Fact]
    public void Export()
    {
        Make("one", "base.png", "a.png:2", "b.png:1");
        Make("two", "base.png");
        Timer close = new Timer();
        // This timer ticks while Export's message box is open and closes the last open form, so
        // the click can return.
        close.Tick += (s, e) => { close.Stop(); Application.OpenForms.Cast<Form>().Last().Close(); };
        close.Start();
        Click("Export");
        string o = dir + "/out/main_";
        // A leading '1' shows the file was written without a byte order mark.
        Assert.Equal((byte)'1', File.ReadAllBytes(o + "res.csv")[0]);
        Assert.Equal("1,main_one_image_0.png|2,main_one_image_1.png|3,main_one_image_2.png||4,main_two_image_0.png|", string.Join("|", File.ReadAllLines(o + "res.csv")));
        Assert.Equal("1|1,1|2,2|3,1", string.Join("|", File.ReadAllLines(o + "one_anim.csv")));
        Assert.Equal("1|4,1", string.Join("|", File.ReadAllLines(o + "two_anim.csv")));
        foreach (string copy in new[] { "one_image_0:base", "one_image_1:a", "one_image_2:b", "two_image_0:base" })
            Assert.Equal(File.ReadAllBytes(dir + "/main/anim/" + copy.Split(':')[1] + ".png"), File.ReadAllBytes(o + copy.Split(':')[0] + ".png"));
    }
}
