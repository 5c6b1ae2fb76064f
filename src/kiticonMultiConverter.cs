/*
 * Builds a recolored icon for a WPF multi-binding, where the first bound value picks a numbered
 * PNG resource and the next two supply colors. Convert normalizes the inputs. ProcessColors
 * decodes the image's first frame and replaces opaque dark pixels with the first color and opaque
 * light pixels with the second. ToPNGBitmapImage then re-encodes the result as a frozen
 * BitmapImage. Conversion works one way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Kit_Studio_2018 {
    class kiticonMultiConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // A value that is not a boxed byte, such as an int, falls back to icon 0 rather than
            // being converted.
            byte aIconType = (values[0] is byte ? System.Convert.ToByte(values[0]) : (byte)0);
            // A missing or non-Color input defaults to opaque white, here and for the second
            // color.
            Color color1 = (values[1] is Color ? (Color)values[1] : new Color() { R = 0xFF, G = 0xFF, B = 0xFF, A = 0xFF } );
            Color color2 = (values[2] is Color ? (Color)values[2] : new Color() { R = 0xFF, G = 0xFF, B = 0xFF, A = 0xFF } );

            return ProcessColors(aIconType, color1, color2);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }

        private System.Windows.Media.Imaging.BitmapImage ProcessColors(byte aIconType, Color aColor1, Color aColor2) {
            var frame = System.Windows.Media.Imaging.BitmapDecoder.Create(
                System.Windows.Application.GetResourceStream(new Uri(String.Format(@"/Kit%20Studio%202018;component/resources/{0}.png", aIconType), UriKind.RelativeOrAbsolute)).Stream,
                System.Windows.Media.Imaging.BitmapCreateOptions.None,
                System.Windows.Media.Imaging.BitmapCacheOption.Default
            ).Frames[0];

            // Each pixel takes four bytes in B, G, R, A order, so a 16x16 icon needs 1024 bytes
            // and a 64-byte row stride.
            byte[] pixels = new byte[frame.PixelWidth * frame.PixelHeight << 2];
            frame.CopyPixels(pixels, frame.PixelWidth << 2, 0);

            for (int i = 0; i < pixels.Length / 4; ++i) {
                byte B = pixels[(i << 2)];
                byte G = pixels[(i << 2) + 1];
                byte R = pixels[(i << 2) + 2];
                byte A = pixels[(i << 2) + 3];

                // Only fully opaque pixels are recolored, with all channels below 128 taking the
                // first color and all above 128 the second. A pixel with any channel exactly 128,
                // or with partial alpha, keeps its value, and alpha is never changed.
                if (((R == 0 && G == 0 && B == 0 && A == 255)) || (A == 255 && R < 128 && G < 128 && B < 128)) {
                    R = aColor1.R;
                    G = aColor1.G;
                    B = aColor1.B;

                    pixels[(i << 2) + 2] = R;
                    pixels[(i << 2) + 1] = G;
                    pixels[(i << 2)] = B;
                } else if (((R == 255 && G == 255 && B == 255 && A == 255)) || (A == 255 && R > 128 && G > 128 && B > 128)) {
                    R = aColor2.R;
                    G = aColor2.G;
                    B = aColor2.B;

                    pixels[(i << 2) + 2] = R;
                    pixels[(i << 2) + 1] = G;
                    pixels[(i << 2)] = B;
                }
            }

            var bmp = new System.Windows.Media.Imaging.WriteableBitmap(frame.PixelWidth, frame.PixelHeight, frame.DpiX, frame.DpiY, PixelFormats.Pbgra32, null);
            bmp.WritePixels(new System.Windows.Int32Rect(0, 0, frame.PixelWidth, frame.PixelHeight), pixels, frame.PixelWidth << 2, 0);
            
            return ToPNGBitmapImage(bmp);
        }

        private System.Windows.Media.Imaging.BitmapImage ToPNGBitmapImage(System.Windows.Media.Imaging.WriteableBitmap wbm) {
            var pbmi = new System.Windows.Media.Imaging.BitmapImage();

            using (var ms = new System.IO.MemoryStream()) {
                new System.Windows.Media.Imaging.PngBitmapEncoder() { Frames = { System.Windows.Media.Imaging.BitmapFrame.Create(wbm) } }.Save(ms);
                pbmi.BeginInit();
                pbmi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad; // Therefore we can dispose the MemoryStream
                // Save leaves the stream at its end, so it is rewound before being read.
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                pbmi.StreamSource = ms;
                pbmi.EndInit();
                // Freezing makes the image read-only so it can be used from other threads.
                pbmi.Freeze();
            }

            return pbmi;
        }
    }
}
