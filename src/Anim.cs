/*
 * Holds a layered animation: one background image plus an ordered list of foreground images, each
 * shown for a set number of ticks. Callers call Start, then call Draw once per tick until it
 * returns false. DrawIndex paints the background and then one foreground image, loading both
 * through Program.getImage on first use and caching them. Write exports the animation as a CSV of
 * resource ids and tick counts, copies every image into the output directory, and adds id-to-file
 * lines to a shared resource stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace CustomSmartPhoneChange
{
    public class Anim
    {
        public string name;
        public string basePath;

        [XmlIgnore]
        private Image baseImage = null;
        public class Table
        {
            private String path;
            private int frame;
            /// <summary>
            /// Cache filled by DrawIndex on first draw and left out of XML serialization.
            /// </summary>
            [XmlIgnore]
            public Image image = null;
            public string orgPath;

            public string Path
            {
                set { this.path = value; }
                get { return path; }
            }

            public int Frame
            {
                set { this.frame = value; }
                get { return frame; }
            }
        }

        // animation repeat count (1 is once)
        public int loop = 1;

        // animation
        public List<Table> table = new List<Table>();

        // loading & drawing
        private int index;
        private int frame;
        
        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// The image is cached only on success, so a failed load is retried on the next call.
        /// </summary>
        private bool loadBaseImage(Form1 form)
        {
            if (baseImage == null)
            {
                baseImage = Program.getImage(form.GetImagePath("main\\anim", basePath));
                if (baseImage == null) return false;
            }
            return true;
        }

        public int GetHeight(Form1 form)
        {
            if (!loadBaseImage(form)) return 0;
            return baseImage.Height;
        }

        /// <summary>
        /// Clearing the cached image makes the next draw or GetHeight reload it from the new path.
        /// </summary>
        public void SetBase(String path)
        {
            this.basePath = path;
            this.baseImage = null;
        }

        public void AddFrame(String path, int frame)
        {
            Table t = new Table();
            t.Path = path;
            t.Frame = frame;
            table.Add(t);
        }

        public void Start()
        {
            index = 0;
            frame = 0;
        }

        /// <summary>
        /// With an empty table the index is -1, so only the background is drawn.
        /// </summary>
        public void DrawLast(Graphics g, Form1 form)
        {
            DrawIndex(g, table.Count - 1, form);
        }

        /// <summary>
        /// Returns false if the background can't load or i is out of range; in the latter case the
        /// background has already been painted. A missing foreground image is skipped but still
        /// counts as success.
        /// </summary>
        public bool DrawIndex(Graphics g, int i, Form1 form)
        {
            if (baseImage == null)
            {
                baseImage = Program.getImage(form.GetImagePath("main\\anim", basePath));
                if (baseImage == null) return false;
            }

            // draw background
            g.DrawImage(baseImage, 0, 0, baseImage.Width, baseImage.Height);
            // check next animation
            if (i < 0 || i >= table.Count) return false;
            // draw foreground
            Image image = table[i].image;
            if (image == null)
            {
                image = Program.getImage(form.GetImagePath("main\\anim", table[i].Path));
                table[i].image = image;
            }
            if (image != null)
            {
                g.DrawImage(image, 0, 0, image.Width, image.Height);
            }
            return true;
        }
    
        // ret = need more animation
        public bool Draw(Graphics g, Form1 form)
        {
            // Example with tick counts [2,3]: entry 0 is drawn for two calls, then entry 1 for
            // three, and the fifth call returns false.
            bool ret = DrawIndex(g, index, form);
            if (!ret) return false; // error
            // end judgment
            if (index == table.Count - 1)
            {
                // The last entry stops here before advancing, so index never moves past it.
                if (frame >= table[index].Frame - 1)
                    return false;
            }
            // advance
            frame++;
            if (frame >= table[index].Frame)
            {
                frame = 0;
                index++;
            }
            return index < table.Count; // continue
        }

        /// <summary>
        /// Unlike GetHeight, this never loads the image and returns 0 until a draw or GetHeight has
        /// loaded it.
        /// </summary>
        public int getHeight()
        {
            if (baseImage != null)
            {
                return baseImage.Height;
            }
            return 0;
        }

        /// <summary>
        /// The CSV holds the loop count, then one "id,ticks" line per image, with the background
        /// first at 1 tick. Example: startId 100 with two frames writes ids 100 to 102 and leaves
        /// startId at 103. Returns the CSV name relative to dir.
        /// </summary>
        public string Write(StreamWriter resStream, string dir, Encoding enc, string prefix, ref int startId, Form1 form)
        {
            string resName = prefix + "_" + this.name + "_anim.csv";
            String datPath = dir + "\\" + resName;
            using (StreamWriter writer = new StreamWriter(datPath, false, enc))
            {
                writer.WriteLine(loop);

                int cnt = 0;
                string ext = Path.GetExtension(this.basePath);
                // The post-increment makes the background image_0 and the frames image_1 onward,
                // each keeping its source extension.
                string imgName = prefix + "_" + this.name + "_image_" + cnt++ + ext;
                writer.WriteLine(startId + "," + 1);
                string baseSrcPath = form.GetImagePath("main\\anim", this.basePath);
                // Overwrites any existing file of the same name.
                File.Copy(baseSrcPath, dir + "\\" + imgName, true);
                resStream.WriteLine(startId + "," + imgName);
                startId++;

                foreach (Table t in this.table)
                {
                    ext = Path.GetExtension(t.Path);
                    imgName = prefix + "_" + this.name + "_image_" + cnt++ + ext;
                    writer.WriteLine(startId + "," + t.Frame);
                    string srcPath = form.GetImagePath("main\\anim", t.Path);
                    File.Copy(srcPath, dir + "\\" + imgName, true);
                    resStream.WriteLine(startId + "," + imgName);
                    startId++;
                }

                // A blank line ends this animation's block in the resource stream.
                resStream.WriteLine();
            }
            return resName;
        }

    }
}
