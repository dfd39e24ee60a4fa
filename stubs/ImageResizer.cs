// Stand-in for ImageResizer, which is not served: writes the uploaded image as a JPEG with System.Drawing.
// mode=max fits it in width x height, never enlarging it; mode=crop fills the box, anchor=top... keeps the top.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;

namespace ImageResizer
{
    public class Instructions : Dictionary<string, string>
    {
        public Instructions(string query)
            : base(query.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]))
        {
        }
    }

    public class ImageJob(HttpPostedFileBase source, string destination, Instructions instructions)
    {
        public bool CreateParentDirectory { get; set; }

        public ImageJob Build()
        {
            source.InputStream.Position = 0;
            using var image = Image.FromStream(source.InputStream);
            int width = int.Parse(instructions["width"]), height = int.Parse(instructions["height"]);
            var crop = instructions["mode"] == "crop";
            double x = width / (double)image.Width, y = height / (double)image.Height, scale = crop ? Math.Max(x, y) : Math.Min(1, Math.Min(x, y));
            var area = new Rectangle(0, 0, (int)Math.Round(image.Width * scale), (int)Math.Round(image.Height * scale));
            if (crop)
            {
                area.X = (width - area.Width) / 2;
                area.Y = instructions["anchor"].StartsWith("top") ? 0 : (height - area.Height) / 2;
            }
            using var result = crop ? new Bitmap(width, height) : new Bitmap(area.Width, area.Height);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.DrawImage(image, area);
            }
            if (CreateParentDirectory)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
            }
            // through a managed stream, which maps the path's backslashes as libgdiplus would not
            using var file = File.Create(destination);
            result.Save(file, ImageFormat.Jpeg);
            return this;
        }
    }
}
