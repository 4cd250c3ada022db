using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CustomSmartPhoneChange
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new Form1(args.Length > 0 ? args[0] : "."));
        }

        // null when the file can't be read: Anim tries again on the next draw
        public static Image getImage(string path)
        {
            try
            {
                return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
