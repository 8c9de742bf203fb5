// Stand-in for ImageCircle's CircleImage (not served here): an Image that a phone would clip to a
// circle; the phone stand-in shows it as any other image.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}
