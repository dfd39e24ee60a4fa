// Stand-in for FileTypeDetective, which is not served: tells a JPEG by its leading bytes.
using System.IO;

namespace FileTypeDetective
{
    public static class Detective
    {
        public static bool IsJpeg(this FileInfo file)
        {
            var head = new byte[3];
            using (var stream = file.OpenRead())
            {
                return stream.Read(head, 0, 3) == 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF;
            }
        }
    }
}
