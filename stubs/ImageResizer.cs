// Stand-in for ImageResizer, which is not served: writes the uploaded image as a JPEG with
// System.Drawing. mode=max fits it inside width x height and never enlarges it; mode=crop fills
// the box and cuts off the overflow, anchor=top... keeping the top.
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
        {
            foreach (var pair in query.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')))
            {
                this[pair[0]] = pair[1];
            }
        }
    }

    public class ImageJob
    {
        private readonly HttpPostedFileBase source;
        private readonly string destination;
        private readonly Instructions instructions;

        public ImageJob(HttpPostedFileBase source, string destination, Instructions instructions)
        {
            this.source = source;
            this.destination = destination;
            this.instructions = instructions;
        }

        public bool CreateParentDirectory { get; set; }

        public ImageJob Build()
        {
            source.InputStream.Position = 0;
            using (var image = Image.FromStream(source.InputStream))
            {
                int width = int.Parse(instructions["width"]), height = int.Parse(instructions["height"]);
                var crop = new Rectangle(0, 0, image.Width, image.Height);
                var scale = Math.Min(1, Math.Min(width / (double)image.Width, height / (double)image.Height));
                if (instructions["mode"] == "crop")
                {
                    scale = Math.Max(width / (double)image.Width, height / (double)image.Height);
                    crop.Width = (int)(width / scale);
                    crop.Height = (int)(height / scale);
                    crop.X = (image.Width - crop.Width) / 2;
                    crop.Y = instructions["anchor"].StartsWith("top") ? 0 : (image.Height - crop.Height) / 2;
                }
                else
                {
                    width = (int)(image.Width * scale);
                    height = (int)(image.Height * scale);
                }
                using (var result = new Bitmap(width, height))
                {
                    using (var graphics = Graphics.FromImage(result))
                    {
                        graphics.DrawImage(image, new Rectangle(0, 0, width, height), crop, GraphicsUnit.Pixel);
                    }
                    if (CreateParentDirectory)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    }
                    // through a managed stream, which maps the path's backslashes as libgdiplus would not
                    using (var file = File.Create(destination))
                    {
                        result.Save(file, ImageFormat.Jpeg);
                    }
                }
            }
            return this;
        }
    }
}
