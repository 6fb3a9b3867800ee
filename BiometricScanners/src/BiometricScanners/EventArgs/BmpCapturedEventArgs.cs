/*
 * Carries one captured fingerprint image to BitmapCaptured handlers. Unlike the other argument
 * types, it does not derive from System.EventArgs.
 */
using System;
using System.Drawing;

namespace BiometricScanners.EventArgs
{
    public class BmpCapturedEventArgs
    {
        public Bitmap Image { get; private set; }

        public BmpCapturedEventArgs(Bitmap image)
        {
            Image = image;
        }
    }
}
