// Stand-in for the Unity engine's image conversion module, in its own assembly
// (UnityEngine.ImageConversionModule) as in Unity, since the plug-in finds it by that name. It reads
// only a PNG's header: the stand-in textures keep their size, not their pixels.
using System.Linq;

namespace UnityEngine
{
    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>
        ///   Sets the texture to the width and height in the PNG's header; false for data that is no
        ///   PNG, which leaves the texture as it was.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            if (data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature))
                return false;

            // The header chunk comes first: its width and height follow the chunk's length and type.
            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            return true;
        }

        private static int BigEndian(byte[] data, int at) =>
            data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
    }
}
