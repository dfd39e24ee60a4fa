// Stand-in for ExifLib, which is not served: reads EXIF tags through MetadataExtractor.
using System;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLib
{
    public enum ExifTags
    {
        Model = 0x0110,
        ExposureTime = 0x829A,
        FNumber = 0x829D,
        ISOSpeedRatings = 0x8827,
        DateTimeDigitized = 0x9004,
        FocalLength = 0x920A
    }

    public class ExifLibException(string message) : Exception(message);

    public class ExifReader : IDisposable
    {
        private readonly ExifDirectoryBase[] directories;

        public ExifReader(string path)
        {
            directories = ImageMetadataReader.ReadMetadata(path).OfType<ExifDirectoryBase>().ToArray();
            if (directories.Length == 0)
            {
                throw new ExifLibException("Soubor nemá EXIF data.");
            }
        }

        // int[] gives a rational's numerator and denominator, double its quotient
        public bool GetTagValue<T>(ExifTags tag, out T result)
        {
            var id = (int)tag;
            var directory = directories.FirstOrDefault(d => d.ContainsTag(id));
            result = default;
            if (directory == null)
            {
                return false;
            }
            result = (T)(typeof(T) == typeof(int[]) ? new[] { (int)directory.GetRational(id).Numerator, (int)directory.GetRational(id).Denominator }
                : typeof(T) == typeof(DateTime) ? directory.GetDateTime(id)
                : typeof(T) == typeof(double) ? directory.GetRational(id).ToDouble()
                : typeof(T) == typeof(string) ? directory.GetString(id)
                : Convert.ChangeType(directory.GetObject(id), typeof(T)));
            return true;
        }

        /// <summary>
        /// This stub does nothing here, because it reads all metadata in the constructor; ExifLib's
        /// reader closes its open file stream here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
