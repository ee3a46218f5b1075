// Stand-in for the image-analysis algorithm: a frame's bright pixels raise an alarm, and the
// region is their bounding rectangle.
using System.Drawing;

namespace VideoStub
{
    public class StubAnalyze : IAnalyze.IAnalyze
    {
        public Rectangle[] Analyze(Bitmap frame)
        {
            Rectangle region = Rectangle.Empty;
            for (int y = 0; y < frame.Height; y++)
            {
                for (int x = 0; x < frame.Width; x++)
                {
                    if (frame.GetPixel(x, y).GetBrightness() > 0.8f)
                        region = region.IsEmpty ? new Rectangle(x, y, 1, 1) : Rectangle.Union(region, new Rectangle(x, y, 1, 1));
                }
            }
            return region.IsEmpty ? new Rectangle[0] : new Rectangle[] { region };
        }
    }
}
