/*
 * Runs a small editor for layered animations stored as a list in anim.xml under the folder given
 * to the constructor. Each button acts on the selected list entry, then redraws a still preview
 * through Preview. Play keeps the chosen animation in playing and lets a 50 ms timer draw one
 * frame per tick, restarting it until played reaches its loop count. Export writes one shared
 * main_res.csv into an out folder and shows what each animation's Write returned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace CustomSmartPhoneChange
{
    public class Form1 : Form
    {
        private static XmlSerializer xml = new XmlSerializer(typeof(List<Anim>));
        private string folder;
        /// <summary>
        /// Left edge for the next control Put places: each control is 75 wide and x grows by 78, so
        /// the third control starts at 156.
        /// </summary>
        private int x = 0;
        public TextBox nameBox = new TextBox();
        public TextBox fileBox = new TextBox();
        public NumericUpDown framesBox = new NumericUpDown();
        public NumericUpDown loopBox = new NumericUpDown();
        public ListBox list = new ListBox();
        public PictureBox picture = new PictureBox();
        public Timer timer = new Timer();
        /// <summary>
        /// The timer uses this captured animation, so changing the selection during playback does
        /// not switch what is drawn.
        /// </summary>
        private Anim playing;
        private int played;

        private Anim Sel { get { return list.SelectedItem as Anim; } }

        public Form1(string folder)
        {
            this.folder = folder;
            Text = "CustomSmartPhoneChange";
            SetBounds(0, 0, 800, 500);
            try
            {
                // Only a missing anim.xml is tolerated, which leaves the list empty; any other
                // read or deserialize error leaves the constructor.
                using (FileStream s = File.OpenRead(folder + "\\anim.xml"))
                    list.Items.AddRange(((List<Anim>)xml.Deserialize(s)).ToArray());
            }
            catch (FileNotFoundException) { }
            // The order of these calls is the left-to-right order of the toolbar, with each input
            // box just before the button that reads it.
            Put(nameBox);
            Button("New", () => { Anim a = new Anim(); a.name = nameBox.Text; list.Items.Add(a); list.SelectedItem = a; });
            Put(fileBox);
            Button("Base", () => { if (Sel != null) { Sel.SetBase(fileBox.Text); Still(); } });
            Put(framesBox);
            Button("Add", () => { if (Sel != null) { Sel.AddFrame(fileBox.Text, (int)framesBox.Value); Still(); } });
            Put(loopBox);
            loopBox.ValueChanged += (s, e) => { if (Sel != null) Sel.loop = (int)loopBox.Value; };
            Button("Save", () => { using (FileStream s = File.Create(folder + "\\anim.xml")) xml.Serialize(s, list.Items.Cast<Anim>().ToList()); });
            Button("Play", () => { if (Sel != null) { playing = Sel; played = 0; playing.Start(); timer.Start(); } });
            Button("Export", () =>
            {
                string dir = folder + "\\out";
                Directory.CreateDirectory(dir);
                Encoding enc = new UTF8Encoding(false);
                int id = 1;
                string names = "";
                using (StreamWriter res = new StreamWriter(dir + "\\main_res.csv", false, enc))
                    foreach (Anim a in list.Items) names += a.Write(res, dir, enc, "main", ref id, this) + "\n";
                MessageBox.Show(names);
            });
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                // Preview gives false both for an animation with no height and when Draw reports
                // no more frames, and either case ends a pass.
                if (!Preview(playing, g => playing.Draw(g, this)))
                {
                    // With loop 2, the first end gives played 1 and a restart, and the second
                    // gives 2 and stops the timer.
                    if (++played < playing.loop) playing.Start();
                    else timer.Stop();
                }
            };
            list.SetBounds(0, 30, 150, 430);
            picture.SetBounds(160, 30, 620, 430);
            Controls.Add(list);
            Controls.Add(picture);
            // Still also clears the picture when nothing is selected, because Preview empties it
            // for a null animation.
            list.SelectedIndexChanged += (s, e) => { if (Sel != null) loopBox.Value = Sel.loop; Still(); };
        }

        public string GetImagePath(string dir, string name)
        {
            return folder + "\\" + dir + "\\" + name;
        }

        private void Put(Control c)
        {
            c.SetBounds(x, 0, 75, 24);
            x += 78;
            Controls.Add(c);
        }

        private void Button(string text, Action click)
        {
            Button b = new Button();
            b.Text = text;
            b.Click += (s, e) => click();
            Put(b);
        }

        private void Still()
        {
            // The lambda's true result is thrown away here; only Play uses what draw returns.
            Preview(Sel, g => { Sel.DrawLast(g, this); return true; });
        }

        // Draws into a new preview picture as high as the animation; empty when it can't be drawn.
        private bool Preview(Anim a, Func<Graphics, bool> draw)
        {
            int h = a == null ? 0 : a.GetHeight(this);
            if (h == 0)
            {
                picture.Image = null;
                return false;
            }
            // The width always follows the picture box, so only the height depends on the
            // animation.
            Bitmap b = new Bitmap(picture.Width, h);
            bool more;
            using (Graphics g = Graphics.FromImage(b)) more = draw(g);
            picture.Image = b;
            return more;
        }
    }
}
