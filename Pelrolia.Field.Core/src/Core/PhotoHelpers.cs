/*
 * Shrinks a captured photo in place: ExtractPhoto reads the file into memory, CompressImage halves
 * its width and height and re-encodes it as JPEG, and the result overwrites the file at the
 * photo's full path. Quality starts at 100 and falls by 10 per attempt until the output is at most
 * 2 MiB. If even quality 10 is too large, an exception is thrown.
 */
using SkiaSharp;
using Microsoft.Maui.Storage;

namespace Pelrolia.Field.Core.Core
{
    public static class PhotoHelpers
    {
        public static async Task ExtractPhoto(this FileResult photo)
        {
            using var memoryStream = new MemoryStream();
            await using (var stream = await photo.OpenReadAsync())
                await stream.CopyToAsync(memoryStream);

            // Compress the image
            var compressedImage = CompressImage(memoryStream.ToArray(), 2 * 1024 * 1024);

            // Save compressed image back to the original file
            await File.WriteAllBytesAsync(photo.FullPath, compressedImage);
        }

        private static byte[] CompressImage(byte[] input, int targetSizeInBytes)
        {
            using var inputStream = new MemoryStream(input);
            using var originalBitmap = SKBitmap.Decode(inputStream);

            int quality = 100;
            byte[] compressedData;

            do
            {
                using var outputStream = new MemoryStream();
                // Each attempt resizes from the original, so a 4000x3000 photo is always encoded
                // at 2000x1500; only the JPEG quality changes between passes.
                using var resizedBitmap = originalBitmap.Resize(new SKImageInfo(originalBitmap.Width / 2, originalBitmap.Height / 2), SKFilterQuality.Medium);
                using var image = SKImage.FromBitmap(resizedBitmap);
                compressedData = image.Encode(SKEncodedImageFormat.Jpeg, quality).ToArray();

                if (compressedData.Length <= targetSizeInBytes)
                    return compressedData;

                // The loop tries qualities 100, 90 and so on down to 10, ten encodings at most.
                quality -= 10;
            } while (quality >= 10);

            throw new InvalidOperationException("Could not compress image to desired size");
        }
    }
}
